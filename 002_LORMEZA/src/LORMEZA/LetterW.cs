/*
 * Runs the letter's action as a coroutine. The letter claims the character's shared heldLetters
 * slot and eases from its place in the name text to a pose in front of the character. Hand IK then
 * holds it there until released is set. After release, its two halves turn apart and are fired for
 * fireTime seconds, and the rejoined letter eases back before it is handed to ReturnLetter. If any
 * letter is already held, this one is returned at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace LORMEZA
{
    public class LetterW : Letter
    {
        public float lerpToTime = 0.5f;

        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;

        public float fireSpeed = 10f;
        public float fireTime = 3f;

        public WHalf leftHalf;
        public WHalf rightHalf;
        public GameObject leftTrail;
        public GameObject rightTrail;

        public float angleBetween = 0f;

        public Transform leftHandGoal, rightHandGoal;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            // A held letter of any type blocks this one, and it leaves before the animator or IK
            // is touched.
            if ( nameText.chara.heldLetters.Count > 0 ) //if someone is already holding
            {
                nameText.chara.ReturnLetter(this, pos);
                yield break;
            }
            
            nameText.chara.heldLetters.Add(this);

            // The halves take this letter's owner before they are fired.
            leftHalf.owner = owner;
            rightHalf.owner = owner;

            //lerp to position
            float time = 0;
            Vector3 startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            // The start scale is 45% of the name text's scale, not the letter's own scale, and the
            // return ease ends on this same value.
            Vector3 startScale = nameText.transform.localScale*0.45f;
            Quaternion startRot = transform.rotation;
            Quaternion endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);

            bool IKStarted = false;

            Animator charaAnim = nameText.chara.GetComponent<Animator>();
            charaAnim.SetBool("handsInFront", true);

            // The loop runs for at least lerpToTime seconds, then keeps holding while released
            // stays false. Time keeps growing past lerpToTime, and Lerp clamps its factor at 1, so
            // the letter stays pinned to the end pose, which is recomputed each step as the
            // character moves. Example: with lerpToTime 0.5 and release after 2 s, there is about
            // 0.5 s of easing and 1.5 s of holding.
            while ( time < lerpToTime || !released )
            {
                yield return new WaitForFixedUpdate();
                time += Time.deltaTime;
                endPos = nameText.chara.transform.TransformPoint(lerpPos);
                endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);

                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);

                // IK starts once, on the first step at or past lerpToTime, when the letter has
                // reached the pose.
                if ( time >= lerpToTime && !IKStarted )
                {
                    nameText.chara.StartIK(leftHandGoal, rightHandGoal);
                    IKStarted = true;
                }
            }
            nameText.chara.heldLetters.Remove(this);

            charaAnim.SetBool("handsInFront", false);

            nameText.chara.ClearIK(true);
            // The halves turn by half of angleBetween each, in opposite directions about z, so
            // with angleBetween 30 they end 30 degrees apart.
            leftHalf.transform.Rotate(Vector3.back, angleBetween/2);
            rightHalf.transform.Rotate(Vector3.forward, angleBetween/2);

            leftTrail.SetActive(true);
            rightTrail.SetActive(true);
            leftHalf.Set(fireSpeed);
            rightHalf.Set(fireSpeed);

            yield return new WaitForSeconds(fireTime);

            leftHalf.Unset();
            rightHalf.Unset();

            leftTrail.SetActive(false);
            rightTrail.SetActive(false);

            // The return starts from wherever the halves landed, using the current rotation.
            endRot = transform.rotation;

            time = 0;
            // World positions are read before the letter moves to the halves' midpoint, so their
            // offsets below are measured from that new centre.
            Vector3 leftWorld = leftHalf.transform.position, rightWorld = rightHalf.transform.position;
            transform.position = (leftHalf.transform.position + rightHalf.transform.position) / 2;
            endPos = transform.position;

            Vector3 leftStart = transform.InverseTransformPoint(leftWorld);
            Vector3 rightStart = transform.InverseTransformPoint(rightWorld);
            // The halves close up side by side at plus and minus 0.044 on local x.
            Vector3 leftEnd = new Vector3(-0.044f, 0, 0);
            Vector3 rightEnd = new Vector3(0.044f, 0, 0);

            while ( time < lerpToTime )
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                // The target slot is re-read from the name text every frame, so the letter lands
                // in place even if the name text has moved.
                transform.position = Vector3.Lerp(endPos, nameText.transform.TransformPoint(localStartPos), time / lerpToTime);
                leftHalf.transform.localPosition = Vector3.Lerp(leftStart, leftEnd, time / lerpToTime);
                rightHalf.transform.localPosition = Vector3.Lerp(rightStart, rightEnd, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }
            nameText.chara.ReturnLetter(this, pos);
        }
    }
}
