/*
 * Runs one drop of a letter. If the character holds another letter it returns at once; otherwise
 * the letter is steered by velocity toward the lerpPos point in the character's space while the
 * hands-up animation plays, until released after at least minSetupTime. It is then driven straight
 * down at fallSpeed for fallTime with the damager and damage collider on, firing feedback and
 * onImpact on the first sharp slowdown. Finally it goes kinematic, lerps back and returns to slot
 * pos.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using LORMEZA;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA
{
    public class LetterD : Letter
    {
        public float minSetupTime = 0.5f;
        public float fallTime = 0.1f;
        public float holdTime = 5;
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public Rigidbody rb;
        public float setupSpeed = 3;
        public float fallSpeed = 10;
        float maxSpeedDist = 1;
        public float colliderActivationDelay = 0.1f;
        public MMF_Player feedback;
        public UnityEvent onImpact;
        public Damager damager;
        private bool playedFeedBacks;
        public Collider mainCollider;
        public BoxCollider damageCollider;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            // If the character holds any letter, this one goes straight back to slot pos.
            if(nameText.chara.heldLetters.Count > 0) { nameText.chara.ReturnLetter(this, pos); yield break;}

            nameText.chara.heldLetters.Add(this);
            rb.isKinematic = false;

            damageCollider.enabled = false;

            var charaAnim = nameText.chara.GetComponent<Animator>();
            mainCollider.enabled = false;
            var time = 0f;

            var startPos = transform.position;
            var localStartPos = nameText.transform.InverseTransformPoint(startPos);
            var startScale = nameText.transform.localScale * 0.45f;
            var startRot = transform.rotation;
            charaAnim.SetBool("handsUp", true);
            while (time < minSetupTime || !released)
            {
                // The main collider switches on once time passes colliderActivationDelay, 0.1 s by
                // default, and stays on.
                if(time > colliderActivationDelay) 
                { 
                    mainCollider.enabled = true;
                }
                time += Time.deltaTime;
                var endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);
                var toGoalVector = nameText.chara.transform.TransformPoint(lerpPos) - transform.position;
                // Speed scales with distance up to maxSpeedDist: at 0.5 units away with setupSpeed
                // 3 it moves at 1.5, and from 1 unit or more at the full 3.
                rb.linearVelocity = toGoalVector.normalized * (setupSpeed * Mathf.Clamp(toGoalVector.magnitude / maxSpeedDist, 0, 1));
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / minSetupTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / minSetupTime);
                // Yielding null steps once per frame, so the velocity is re-aimed every frame.
                yield return null;
            }

            nameText.chara.heldLetters.Remove(this);

            charaAnim.SetBool("handsUp", false);

            // The fall and the return start from the rotation reached during setup.
            startRot = transform.rotation;

            mainCollider.enabled = true;

            time = 0f;
            var lastSpeed = 0f;
            playedFeedBacks = false;
            damager.enabled = true;
            damageCollider.enabled = true;
            while (time < fallTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                if (!playedFeedBacks)
                {
                    // A drop of more than 5 in speed between frames counts as hitting something.
                    // Feedback and onImpact fire once per drop.
                    if (lastSpeed - rb.linearVelocity.magnitude > 5)
                    {
                        playedFeedBacks = true;
                        feedback.PlayFeedbacks();
                        onImpact.Invoke();
                    }
                }

                lastSpeed = rb.linearVelocity.magnitude;
                // lastSpeed holds the speed physics left before this reset, so with fallSpeed 10 a
                // collision that cuts speed from 10 to 3 gives a drop of 7 and counts as an
                // impact.
                rb.linearVelocity = Vector3.down * fallSpeed;
            }

            damageCollider.enabled = false;
            // The damager is disabled here and turned back on at the next drop.
            damager.enabled = false;
            // Going kinematic stops physics from moving the letter during the return lerp.
            rb.isKinematic = true;
            startPos = transform.position;
            mainCollider.enabled = false;

            time = 0f;
            while (time < minSetupTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                var realStartPos = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(startPos, realStartPos, time / minSetupTime);
                // Rotation returns to identity, not to the rotation it started with.
                transform.rotation = Quaternion.Lerp(startRot, Quaternion.identity, time / minSetupTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / minSetupTime);
            }

            nameText.chara.ReturnLetter(this, pos);
        }
    }
}
