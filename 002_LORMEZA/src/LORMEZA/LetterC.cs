/*
 * Moves the letter from its name-text slot to a pose in front of the character, enables its box
 * colliders and plays the Unravel animation for holdTime seconds. It then plays Ravel, waits half
 * a second, disables the colliders, lerps back to the slot and returns to slot pos.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

namespace LORMEZA
{
    public class LetterC : Letter
    {
        public float lerpToTime = 0.5f;
        public float holdTime = 5;
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public Animator anim;
        public BoxCollider[] colliders;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            var time = 0f;

            var startPos = transform.position;
            var localStartPos = nameText.transform.InverseTransformPoint(startPos);
            // The hold pose is fixed from the character's transform at the start; the approach
            // does not follow the character if it moves.
            var endPos = nameText.chara.transform.TransformPoint(lerpPos);
            var startScale = nameText.transform.localScale * 0.45f;
            var startRot = transform.rotation;
            var endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);
            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
            }

            foreach (var col in colliders)
            {
                col.enabled = true;
            }

            anim.SetTrigger("Unravel");

            // The colliders stay on for holdTime plus the 0.5 s after Ravel, 5.5 s with the
            // default values.
            yield return new WaitForSeconds(holdTime);

            anim.SetTrigger("Ravel");

            yield return new WaitForSeconds(0.5f);

            foreach (var col in colliders)
            {
                col.enabled = false;
            }


            time = 0f;
            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                // The slot is re-read from the name text each frame, so the return lands on its
                // current position.
                var realStartPos = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(endPos, realStartPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }

            nameText.chara.ReturnLetter(this, pos);
        }
    }
}
