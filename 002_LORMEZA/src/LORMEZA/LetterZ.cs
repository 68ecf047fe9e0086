/*
 * Holds the letter before the character as a spring that knocks back whatever it touches. Several
 * Z letters can be held together, and each one offsets itself along the character's right axis by
 * groupIndex so the group stays centred. Only the letter at index 0 drives hand IK and the
 * animator flag. On leaving, it passes its captured hand positions to the next Z. While
 * springActive is set, OnTriggerEnter reflects trigger projectiles and pushes IImpactable objects
 * along the letter's up axis.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

namespace LORMEZA
{
    public class LetterZ : Letter
    {
        public float lerpToTime = 0.5f;

        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;

        public float impact = 10f;

        public Animator anim; 

        public UnityEvent onBounce;

        public Transform leftHandGoal, rightHandGoal;

        private bool springActive;

        /// <summary>
        /// Unity does not serialize these, so each letter starts as a lone group of one. The fields
        /// are rewritten whenever a Z joins or leaves.
        /// </summary>
        [System.NonSerialized]
        public int groupIndex = 0;
        [System.NonSerialized]
        public int groupSize = 1;
        private float spaceBetweenDupes = 0.95f;

        /// <summary>
        /// Hand goal positions in the character's local space, captured on arrival or received
        /// through PassHandPos.
        /// </summary>
        private Vector3 localLeftHandPos = Vector3.zero, localRightHandPos = Vector3.zero;
        private bool recordedHandPos = false;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            if ( nameText.chara.heldLetters.Count > 0 ) //if someone is already holding
            {
                if ( nameText.chara.heldLetters[0] is LetterZ ) //if they're holding another letter Z, set their size
                {
                    for ( int i = 0; i < nameText.chara.heldLetters.Count; i++ )
                    {
                        // Held Zs are renumbered in list order and the size grows by one, with
                        // this letter taking the last index. Example: two held Zs become indices 0
                        // and 1 with size 3, and this letter takes index 2.
                        LetterZ heldZ = nameText.chara.heldLetters[i] as LetterZ;
                        heldZ.groupSize = nameText.chara.heldLetters.Count+1;
                        heldZ.groupIndex = i;
                    }
                    groupIndex = nameText.chara.heldLetters.Count;
                    groupSize = nameText.chara.heldLetters.Count+1;
                }
                else
                {
                    // A held letter that is not a Z blocks this one.
                    nameText.chara.ReturnLetter(this, pos);
                    yield break;
                }
            }

            nameText.chara.heldLetters.Add(this);

            Animator charaAnim = nameText.chara.GetComponent<Animator>();

            //lerp to position
            float time = 0;
            Vector3 startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            Vector3 startScale = nameText.transform.localScale*0.45f;
            Quaternion startRot = transform.rotation;
            Quaternion endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);

            charaAnim.SetBool("handsInFront", true);

            bool IKStarted = false;

            // Like the other held letters, the loop eases for lerpToTime seconds, then holds, with
            // Lerp clamped, until released is set.
            while ( time < lerpToTime || !released )
            {
                yield return new WaitForFixedUpdate();
                time += Time.deltaTime;
                // This centres the group on lerpPos. With spacing 0.95 and group size 3, indices
                // 0, 1 and 2 sit at x offsets of -0.95, 0 and 0.95.
                Vector3 offset = Vector3.right * (-spaceBetweenDupes*(groupSize-1)/2 + (spaceBetweenDupes*groupIndex));
                if ( time >= lerpToTime )
                {
                    // Hand goals are captured once, relative to the character. The index-0 letter
                    // then re-places them there every step, keeping the grip fixed to the
                    // character while group offsets change.
                    if ( !recordedHandPos )
                    {
                        localLeftHandPos = nameText.chara.transform.InverseTransformPoint(leftHandGoal.position);
                        localRightHandPos = nameText.chara.transform.InverseTransformPoint(rightHandGoal.position);
                        recordedHandPos = true;
                    }
                    if ( groupIndex == 0 )
                    {
                        leftHandGoal.position = nameText.chara.transform.TransformPoint(localLeftHandPos);
                        rightHandGoal.position = nameText.chara.transform.TransformPoint(localRightHandPos);
                    }
                }
                endPos = nameText.chara.transform.TransformPoint(lerpPos+offset);
                endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);

                if ( time >= lerpToTime && !IKStarted && groupIndex == 0 )
                {
                    nameText.chara.StartIK(leftHandGoal, rightHandGoal);
                    IKStarted = true;
                }
                // The spring arms once the letter reaches its pose and stays armed until release.
                if ( time >= lerpToTime && !springActive )
                {
                    springActive = true;
                }

                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
            }

            // Only the letter driving the hands lowers them.
            if ( groupIndex == 0 )
            {
                nameText.chara.ClearIK(true);
                charaAnim.SetBool("handsInFront", false);
            }

            nameText.chara.heldLetters.Remove(this);
            // The remaining Zs are renumbered from 0. If this letter was index 0, its hand
            // positions go to the letter that becomes the new index 0 first, and that letter
            // starts IK on its next step.
            if ( nameText.chara.heldLetters.Count > 0 && nameText.chara.heldLetters[0] is LetterZ) //update all held Zs
            {
                if ( groupIndex == 0 )
                    (nameText.chara.heldLetters[0] as LetterZ).PassHandPos(localLeftHandPos, localRightHandPos);
                for (int i = 0; i < nameText.chara.heldLetters.Count; i++)
                {
                    LetterZ heldZ = nameText.chara.heldLetters[i] as LetterZ;
                    heldZ.groupSize = nameText.chara.heldLetters.Count;
                    heldZ.groupIndex = i;
                }
            }
            
            springActive = false;
            // Only the Z that drove the hands clears IK, so the others leaving keep the grip.
            if ( groupIndex == 0 )
                nameText.chara.ClearIK(true);

            //lerp back
            time = 0;
            while ( time < lerpToTime )
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                // The slot is re-read from the name text each frame, in case the name text has
                // moved.
                Vector3 newPos = nameText.transform.TransformPoint(localStartPos);

                transform.position = Vector3.Lerp(endPos, newPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }
            nameText.chara.ReturnLetter(this, pos); 
        }

        /// <summary>
        /// Overwrites any positions this letter captured, and setting recordedHandPos stops it from
        /// capturing its own goals again.
        /// </summary>
        public void PassHandPos(Vector3 left, Vector3 right)
        {
            localLeftHandPos = left;
            localRightHandPos = right;
            recordedHandPos = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            if ( springActive )
            {
                StraightProjectile projectile = other.GetComponent<StraightProjectile>();
                // Projectiles that move by trigger are reflected about the letter's up axis.
                if ( projectile && projectile.useTrigger ) //bound off a straight projectile
                {
                    anim.SetTrigger("Spring");
                    onBounce.Invoke();
                    projectile.Reflect(transform.up);
                }
                else if ( !other.isTrigger )
                {
                    // Solid colliders are pushed if a parent carries IImpactable, with strength
                    // impact along the letter's up axis.
                    IImpactable impactable = other.GetComponentInParent<IImpactable>();
                    if ( impactable != null && springActive )
                    {
                        anim.SetTrigger("Spring");
                        onBounce.Invoke();
                        impactable.AddImpact(transform.up, impact, false);
                        if ( impactable is Chara )
                        {
                            //funky instant acceleration in right direction
                            Chara chara = (Chara)impactable;
                            // Movement is mirrored across the plane whose normal is the owner's
                            // forward. Example: movement (0,0,5) with forward (0,0,1) becomes
                            // (0,0,-5).
                            chara.movement = Vector3.Reflect(chara.movement, owner.transform.forward);
                        }
                    }
                }
            }

        }
    }
}
