/*
 * Throws the letter forward from in front of the character as a spinning trap that can catch one
 * IHoldable other than the character itself. The flight stops after moveDistance or on a catch. A
 * catch runs HoldInPlace, which restricts the target, centres the letter over it and frees it
 * after holdTime. The letter then waits for release or for the hold to end, homes back toward a
 * point above the character, and glides to its name text slot before ReturnLetter. The spinning,
 * canTrap, heldObject and alreadyHeld fields link the main coroutine with Update, OnTriggerEnter
 * and HoldInPlace.
 */
using System.Collections;
using UnityEngine;

namespace LORMEZA
{
    public class LetterG : Letter
    {
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public float lerpToTime = 0.1f;
        public float moveSpeed = 8;
        public float moveDistance = 5;
        public float holdTime = 2;
        public float spinSpeed = 360;
        public float centerTime = 0.2f;
        private bool spinning;
        private GameObject heldObject;
        private Vector3 heldVelocity = Vector3.zero;
        /// <summary>
        /// Set when a throw starts and cleared on the first catch or once the letter is back near
        /// the character, so one throw holds at most one object.
        /// </summary>
        private bool canTrap;
        /// <summary>
        /// Marks a finished hold, which lets the main coroutine move on without waiting for
        /// release.
        /// </summary>
        private bool alreadyHeld;
        private GameObject source;
        private Vector3 relPos;
        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            // The thrower's GameObject, which OnTriggerEnter refuses to trap.
            source = nameText.chara.gameObject;
            float time = 0;
            Vector3 startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            Vector3 startScale = nameText.transform.localScale * (0.45f);
            Quaternion startRot = transform.rotation;
            Quaternion endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);

            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
            }

            spinning = true;
            float distance = 0;
            Vector3 dir = nameText.chara.transform.forward;
            Vector3 startingPos = transform.position;
            canTrap = true;
            alreadyHeld = false;
            // Direction is the character's facing at launch, and distance is measured straight
            // from the launch point; with moveSpeed 8 and moveDistance 5 the flight lasts about
            // 0.625 seconds unless a catch sets heldObject.
            while (distance < moveDistance && !heldObject)
            {
                yield return null;
                transform.Translate(dir * moveSpeed * Time.deltaTime, Space.World);
                distance = Vector3.Distance(transform.position, startingPos);
            }

            IHoldable holdable = heldObject?.GetComponent<IHoldable>();

            // Without a catch this waits for release; with one it waits until HoldInPlace clears
            // heldObject, after which alreadyHeld lets it continue even if release never came.
            while ((!released && !alreadyHeld) || heldObject)
            {
                yield return null;
            }

            Vector3 centerPt =
                nameText.chara.transform.position + Vector3.up * lerpPos.y;

            // While an object is held the letter stays put; after that it homes toward a point
            // lerpPos.y above the character, recomputed each frame, and stops once within 1.5
            // units.
            while (Vector3.Distance(transform.position, centerPt) > 1.5f || heldObject)
            {
                yield return null;
                if (!heldObject)
                {
                    centerPt = nameText.chara.transform.position + Vector3.up * lerpPos.y;
                    transform.position = Vector3.MoveTowards(transform.position, centerPt, moveSpeed * Time.deltaTime);
                }
            }

            canTrap = false;
            // The return glide starts from where homing left the letter, not from the outbound
            // target.
            endPos = transform.position;
            endRot = transform.rotation;

            spinning = false;

            time = 0;
            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                Vector3 newPos = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(endPos, newPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }
            nameText.chara.ReturnLetter(this, pos);
        }



        private void Update()
        {
            if (spinning)
            {
                // Spins around the letter's local forward axis at spinSpeed degrees per second, so
                // 360 gives one turn each second.
                transform.Rotate(Vector3.forward * spinSpeed * Time.deltaTime);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            IHoldable holdable = other.GetComponent<IHoldable>();
            // Comparing the holdable's GameObject with source keeps the thrower from trapping its
            // own character.
            if (holdable != null && canTrap && ((MonoBehaviour)holdable).gameObject != source)
            {
                heldObject = other.gameObject;
                canTrap = false;
                StartCoroutine(HoldInPlace(holdable));
            }
        }

        private IEnumerator HoldInPlace(IHoldable holdable = null)
        {
            holdable.Restrict();

            float time = 0;
            // The letter slides horizontally onto the target over centerTime and keeps its own
            // height.
            Vector3 centerPt = new Vector3(heldObject.transform.position.x, transform.position.y, heldObject.transform.position.z);
            Vector3 startPos = transform.position;
            while (time < centerTime)
            {
                yield return null;
                time += Time.deltaTime;
                transform.position = Vector3.Lerp(startPos, centerPt, time / centerTime);
            }

            yield return new WaitForSeconds(holdTime);
            // Clearing heldObject and setting alreadyHeld together releases both waits in the main
            // coroutine on its next frame.
            heldObject = null;
            alreadyHeld = true;
            holdable.Unrestrict();
        }
    }
}
