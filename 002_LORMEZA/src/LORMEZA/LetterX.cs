/*
 * Throws the letter as a spinning projectile. It eases to a pose in front of the character, then
 * flies along the character's forward direction until it covers moveDistance or hits something. It
 * then waits for release or a hit, homes back toward the character, and eases into its name-text
 * slot before ReturnLetter. Unlike the held letters, it neither checks nor uses heldLetters. The
 * coroutine sets spinning for Update, and OnTriggerEnter sets hitSomething for the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

namespace LORMEZA
{
    public class LetterX : Letter
    {
        public float lerpToTime = 0.1f;

        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;

        public float moveSpeed = 8f;
        public float moveDistance = 5f;
        public float spinSpeed = 360f;

        /// <summary>
        /// Read by Update. It is true only from launch until the letter is back near the character.
        /// </summary>
        private bool spinning;
        /// <summary>
        /// Cleared at the start of each action and set by OnTriggerEnter. It ends the outbound
        /// flight early and skips the wait for release.
        /// </summary>
        private bool hitSomething;

        public Collider trigger;
        public Damager damager;

        public UnityEvent onHit;

        private Chara chara;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            // Cached so that OnTriggerEnter can ignore the thrower.
            chara = nameText.chara;

            damager.source = chara.gameObject;

            // The trigger stays off while the letter moves into place, so no contact is registered
            // during that leg.
            trigger.enabled = false;
            hitSomething = false;

            //lerp to position
            float time = 0;
            Vector3 startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            Vector3 startScale = nameText.transform.localScale*0.45f;
            Quaternion startRot = transform.rotation;
            Quaternion endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);

            while ( time < lerpToTime )
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
            }

            trigger.enabled = true;
            spinning = true;

            //move forward
            float currentMovedDistance = 0f;
            Vector3 launchDir = nameText.chara.transform.forward;
            Vector3 launchStartPos = transform.position;
            
            // Distance is taken from the launch point each frame rather than summed. With
            // moveSpeed 8 and moveDistance 5, the flight lasts about 0.625 s unless a hit ends it.
            while ( currentMovedDistance < moveDistance && !hitSomething )
            {
                yield return null;

                transform.Translate(launchDir * moveSpeed * Time.deltaTime, Space.World);
                currentMovedDistance = Vector3.Distance(transform.position, launchStartPos);
            }
            
            // After the flight, the letter hangs where it stopped until released is set, unless it
            // has already hit something.
            while ( !(released || hitSomething) )
                yield return null;
            
            //lerp back
            Vector3 returnLineTowards = nameText.chara.transform.position + Vector3.up * lerpPos.y;
            // The target is the character's position raised by lerpPos.y, refreshed each frame so
            // a moving character is chased. Homing stops within 0.8 units, and the last ease
            // covers the rest.
            while ( Vector3.Distance(transform.position, returnLineTowards) > 0.8f )
            {
                yield return null;
                returnLineTowards = nameText.chara.transform.position + Vector3.up * lerpPos.y;
                transform.position = Vector3.MoveTowards(transform.position, returnLineTowards, moveSpeed * Time.deltaTime);
            }

            endPos = transform.position;
            endRot = transform.rotation;

            // The trigger goes off before the final ease, so the trip into the name text registers
            // no hits.
            trigger.enabled = false;
            spinning = false;

            time = 0;
            while ( time < lerpToTime )
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                transform.position = Vector3.Lerp(endPos, nameText.transform.TransformPoint(localStartPos), time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }
            nameText.chara.ReturnLetter(this, pos);
        }

        /// <summary>
        /// The letter spins about local z at spinSpeed degrees per second; the default of 360 is
        /// one turn per second.
        /// </summary>
        private void Update()
        {
            if ( spinning )
                transform.Rotate(Vector3.forward * spinSpeed * Time.deltaTime);
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only solid colliders count, excluding the thrower, and a collider without a Chara
            // compares as null, which differs from chara. Before release only the first contact
            // counts. Once released is set, every further contact invokes onHit again.
            if ( !other.isTrigger && (released || !hitSomething) && other.GetComponent<Chara>() != chara )
            {
                hitSomething = true;
                onHit.Invoke();
            }
        }
    }
}
