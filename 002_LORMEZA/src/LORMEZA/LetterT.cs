/*
 * Runs a spinning melee attack. The first T used by a character moves in front of it, parents
 * itself to the character and spins the whole character for spinTime, pushing whatever its box
 * collider touches. It then slides back to its place in the name text. A T used while another T is
 * held becomes an extender instead: it stacks on that T, takes its scale and rotation, turns its
 * collider and trail on once that T sets attackStarted, and leaves when it sets returning. Any
 * other held letter makes a new T return at once.
 */
namespace LORMEZA
{
    using DG.Tweening;
    using Febucci.UI.Core.Parsing;
    using TMPro;
    using UnityEngine;
    using System.Collections.Generic;
    using System.Collections;
    using Febucci.UI;
    using System;
    using UnityEngine.Events;
    using MoreMountains.Feedbacks;

    public class LetterT : Letter
    {
        public float lerpToTime = 0.1f;
        public float spinTime = 0.413f;
        public float impact = 10f;
        public float extenderSpace = 0.07f;
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public TrailRenderer trail;
        public BoxCollider col;
        public AnimationCurve spinSpeedCurve;
        public Damager damager;
        public Transform leftHandGoal;
        public Transform rightHandGoal;
        public UnityEvent onHit;
        public bool reverseDirection;
        public MMF_Player feedbacks;
        [System.NonSerialized]
        public int extensionCount;
        /// <summary>
        /// The character this letter acts for. OnTriggerEnter uses it to skip the character's own
        /// colliders and to aim pushes.
        /// </summary>
        Chara chara;
        /// <summary>
        /// Extenders read these flags on the primary: attackStarted turns their hit colliders on,
        /// and returning sends them home.
        /// </summary>
        [System.NonSerialized]
        public bool attackStarted;
        [System.NonSerialized]
        public bool returning;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            var startPos = transform.position;
            var localStartPos = nameText.transform.InverseTransformPoint(startPos);
            if (nameText.chara.heldLetters.Count > 0)
            {
                // Only the first held letter is checked. If it is a T, this letter becomes its
                // extender.
                LetterT otherLetter = nameText.chara.heldLetters[0] as LetterT;
                if (otherLetter != null)
                {
                    otherLetter.extensionCount += 1;
                    yield return DoExtender(nameText, otherLetter, otherLetter.extensionCount, localStartPos, pos);
                    yield break;
                }
                else
                {
                    nameText.chara.ReturnLetter(this, pos);
                    yield break;
                }
            }
            else
            {
                nameText.chara.heldLetters.Add(this);
                returning = false;
                attackStarted = false;
                // Resetting the count makes the first extender stack at slot 1.
                extensionCount = 0;
                chara = nameText.chara;
                damager.source = nameText.chara.gameObject;
                nameText.chara.blockExceptLetters = true;
                var time = 0f;
                var endPos = nameText.chara.transform.TransformPoint(lerpPos);
                // This resting scale is the target of the return lerp. The approach also starts
                // from it rather than from the current scale.
                var startScale = nameText.transform.localScale*0.45f;
                var startRot = transform.rotation;
                var endRot = (nameText.chara.transform.rotation) * Quaternion.Euler(lerpRot);
                var charaAnim = nameText.chara.GetComponent<Animator>();
                charaAnim.SetBool("handsInFront", true);
                while (time < lerpToTime)
                {
                    // Lerp clamps t at 1, so the last step lands exactly on the end pose even when
                    // time overshoots lerpToTime.
                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                    transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                    transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                    transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
                }
                nameText.chara.StartIK(leftHandGoal, rightHandGoal);
                col.enabled = true;
                time = 0;
                trail.gameObject.SetActive(true);
                // Parenting the letter to the character makes the spin below carry it around.
                transform.SetParent(nameText.chara.transform, true);
                var dir = reverseDirection ? Vector3.down : Vector3.up;
                attackStarted = true;
                while (time < spinTime)
                {
                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                    // The character turns about its up axis at 1080 degrees per second scaled by
                    // the curve. With a curve flat at 1 and spinTime 0.413, that is about 446
                    // degrees, just over one turn. reverseDirection flips the sense.
                    nameText.chara.transform.Rotate(1080 * Time.deltaTime * spinSpeedCurve.Evaluate(time) * dir);
                }
                nameText.chara.ClearIK(true);
                charaAnim.SetBool("handsInFront", false);
                col.enabled = false;
                nameText.chara.blockExceptLetters = false;
                // After this removal, if no other letters are held, a T used next starts its own
                // attack instead of joining this one.
                nameText.chara.heldLetters.Remove(this);
                trail.gameObject.SetActive(false);
                transform.SetParent(null, true);
                time = 0f;
                returning = true;

                while (time < lerpToTime)
                {
                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                    // The target is re-read each frame because the name text may have moved during
                    // the attack.
                    var newPos = nameText.transform.TransformPoint(localStartPos);
                    transform.position = Vector3.Lerp(endPos, newPos, time / lerpToTime);
                    transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                    transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
                }
                nameText.chara.ReturnLetter(this, pos);
            }
            yield break;
        }
        void OnTriggerEnter(Collider other)
        {
            // Triggers and anything under the owner's root are skipped, so the letter never pushes
            // its own character.
            if (other.isTrigger || other.transform.root == chara.transform)
                return;
            IImpactable impactable = other.GetComponentInParent<IImpactable>();
            if (impactable != null)
            {
                // y is zeroed before normalizing, so targets above or below the character still
                // get a level push away from it.
                var impactDir = other.transform.position - chara.transform.position;
                impactDir.y = 0;
                impactDir.Normalize();
                impactable.AddImpact(impactDir, impact, true);
                onHit.Invoke();
                if (feedbacks != null)
                {
                    // Particles appear at the point on the box nearest the target, sampled at the
                    // box's center height.
                    var testPoint = new Vector3(other.transform.position.x, col.bounds.center.y, other.transform.position.z);
                    var collPoint = col.ClosestPoint(testPoint);
                    feedbacks.GetFeedbackOfType<MMF_ParticlesInstantiation>().TargetWorldPosition = collPoint;
                    feedbacks.PlayFeedbacks();
                }
            }
        }

        IEnumerator DoExtender(NameText nameText, LetterT prevLetter, int extNum, Vector3 localStartPos, int letterPos)
        {
            var restRot = transform.rotation;
            chara = nameText.chara;
            damager.source = nameText.chara.gameObject;
            // The extender sits extenderSpace × extNum along the primary's local up, so slot 2
            // with 0.07 lands 0.14 units out in the primary's space, and stacked Ts line up one
            // after another.
            transform.localScale = prevLetter.transform.localScale;
            transform.SetParent(prevLetter.transform, true);
            transform.localPosition = Vector3.up * extenderSpace * extNum;
            transform.rotation = prevLetter.transform.rotation;
            // The loop also ends if the primary is destroyed. Once the attack starts, the collider
            // and trail stay on until the primary returns.
            while (prevLetter != null && !prevLetter.returning)
            {
                if (prevLetter.attackStarted)
                {
                    col.enabled = true;
                    trail.gameObject.SetActive(true);
                }
                yield return null;
            }
            col.enabled = false;
            trail.gameObject.SetActive(false);
            var time = 0f;
            var startPos = transform.position;
            var startRot = transform.rotation;

            var startScale = nameText.transform.localScale*0.45f;

            // Unparenting before the return stops the primary's movement from dragging the
            // extender along.
            transform.SetParent(null, true);
            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                var newPos = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(startPos, newPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, restRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }
            nameText.chara.ReturnLetter(this, letterPos);
            yield break;
        }
    }




}
