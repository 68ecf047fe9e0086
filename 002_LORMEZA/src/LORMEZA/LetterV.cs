/*
 * Implements a thrown letter. When no other letter is held, it moves to a pose in front of the
 * character and holds there until release. It then flies along its own local down axis for
 * fireTime seconds with its collider and trails on, hitting damageables it touches. Finally it
 * slides back to its place in the name text.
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
    using UnityEngine.Events;

    public class LetterV : Letter
    {
        public float lerpToTime = 0.5f;
        public float fireSpeed = 10;
        public float fireTime = 3;
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public GameObject trails;
        public Transform leftHandGoal;
        public Transform rightHandGoal;
        public BoxCollider col;
        public UnityEvent onHit;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            // If any other letter is held, this one returns at once without acting.
            if (nameText.chara.heldLetters.Count > 0)
            {
                nameText.chara.ReturnLetter(this, pos);
                yield break;
            }
            else
            {
                nameText.chara.heldLetters.Add(this);
                var startPos = transform.position;
                var localStartPos = nameText.transform.InverseTransformPoint(startPos);
                float time = 0f;
                var endPos = nameText.chara.transform.TransformPoint(lerpPos);
                var startScale = nameText.transform.localScale*0.45f;
                var startRot = transform.rotation;
                var endRot = (nameText.chara.transform.rotation) * Quaternion.Euler(lerpRot);
                var charaAnim = nameText.chara.GetComponent<Animator>();
                charaAnim.SetBool("handsInFront", true);
                bool IKStarted = false;
                // The approach completes even after an early release, then the letter follows the
                // character's pose each fixed step until release.
                while (time < lerpToTime || !released)
                {
                    yield return new WaitForFixedUpdate();
                    time += Time.deltaTime;
                    endPos = nameText.chara.transform.TransformPoint(lerpPos);
                    endRot = (nameText.chara.transform.rotation) * Quaternion.Euler(lerpRot);
                    transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                    transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                    transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
                    if(time >= lerpToTime && !IKStarted)
                    {
                        // Hand IK starts only once, on arrival.
                        nameText.chara.StartIK(leftHandGoal, rightHandGoal);
                        IKStarted = true;
                    }
                }
                nameText.chara.heldLetters.Remove(this);
                // Leaving heldLetters before the flight lets another letter act while this one is
                // still travelling.
                col.enabled = true;
                nameText.chara.ClearIK(true);
                charaAnim.SetBool("handsInFront", false);
                trails.SetActive(true);
                time = 0;
                while (time < fireTime)
                {
                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                    // The letter moves fireSpeed units per second along its local down axis; the
                    // defaults give 10 · 3 = 30 units in all.
                    transform.Translate(Vector3.down * fireSpeed * Time.deltaTime, Space.Self);
                }

                col.enabled = false;
                trails.SetActive(false);
                // The return starts from wherever the flight ended.
                endPos = transform.position;
                endRot = (transform.rotation);
                time = 0;
                while (time < lerpToTime)
                {
                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                    // The rest position is re-read each frame because the name text may have
                    // moved.
                    var newPos = nameText.transform.TransformPoint(localStartPos);
                    transform.position = Vector3.Lerp(endPos, newPos, time / lerpToTime);
                    transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                    transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
                }
                nameText.chara.ReturnLetter(this, pos);
            }
        }

        void OnTriggerEnter(Collider other)
        {
            // MeshColliders are ignored, and only the collider's own GameObject is searched for
            // IDamageable, not its parents.
            if (other.GetType() != typeof(MeshCollider))
            {
                IDamageable damageable = other.GetComponent<IDamageable>();
                if (damageable != null)
                {
                    // The trigger flag is passed on to TakeHit, and onHit fires only for
                    // non-trigger colliders.
                    damageable.TakeHit(owner, damageType, other.isTrigger);
                    if (!other.isTrigger)
                    {
                        onHit.Invoke();
                    }
                }
            }
        }
    }




}
