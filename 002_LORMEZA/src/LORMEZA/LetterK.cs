/*
 * Runs one use of the K letter as an orbiting blade. It flies to lerpPos in front of the
 * character, then circles the character on a spiral whose radius grows by outSpeed per second,
 * while Update spins it about its own forward axis. It stops after totalAngle degrees or the first
 * hit, then flies back to its slot and calls ReturnLetter. OnTriggerEnter sets hitSomething, which
 * the orbit loop polls to end early.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA
{
    public class LetterK : Letter
    {
        public float lerpToTime = 0.1f;
        public float moveSpeed = 8f;
        /// <summary>
        /// Degrees of orbit before stopping. At circleSpeed 360, the default gives two seconds of
        /// orbit if nothing is hit.
        /// </summary>
        public float totalAngle = 720f;
        public float spinSpeed = 360f;
        public float circleSpeed = 360f;
        /// <summary>
        /// Radius growth per second: with lerpPos.z at 1, the radius after two seconds is 1 + 3 * 2
        /// = 7.
        /// </summary>
        public float outSpeed = 3f;
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public Damager damager;
        public Collider damageCollider;
        public UnityEvent onHit;

        /// <summary>
        /// On only during the orbit; it gates the self-spin in Update.
        /// </summary>
        bool spinning;
        bool hitSomething;
        Chara chara;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            chara = nameText.chara;
            damager.source = nameText.chara.gameObject;
            damageCollider.enabled = true;
            hitSomething = false;
            float time = 0;
            var startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            var startScale = nameText.transform.localScale * 0.45f;
            var startRot = transform.rotation;
            var endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);
            // Character's yaw at the start. The orbit angle is added to it, so the circle begins
            // in front of the character at radius lerpPos.z.
            var startSpinRot = nameText.chara.transform.rotation.eulerAngles.y;
            // The target is kept relative to the name text's position, so the fly-in follows the
            // name text as it moves.
            var relativePos = endPos - nameText.transform.position;
            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                transform.position = Vector3.Lerp(startPos, nameText.transform.position + relativePos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
            }

            spinning = true;
            var angleTraveled = 0f;
            time = 0;
            while (angleTraveled < totalAngle && !hitSomething)
            {
                yield return null;
                time += Time.deltaTime;
                angleTraveled += Time.deltaTime * circleSpeed;
                // The circle point is rebuilt each frame around the character's current position,
                // so the orbit follows the character at height lerpPos.y.
                var circleOutPos = nameText.chara.transform.position
                    + (Quaternion.AngleAxis(angleTraveled + startSpinRot, Vector3.up) * Vector3.forward) * (lerpPos.z + (outSpeed * time))
                    + Vector3.up * lerpPos.y;
                transform.position = circleOutPos;
            }
            // Damage is switched off before the fly-back.
            damageCollider.enabled = false;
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

        void Update()
        {
            if (spinning)
            {
                transform.Rotate(Vector3.forward * spinSpeed * Time.deltaTime);
            }
        }

        void OnTriggerEnter(Collider other)
        {
            if (other.isTrigger)
            {
                return;
            }
            // While released is not set, only the first hit counts. Once it is set, later contacts
            // invoke onHit again.
            if (!released && hitSomething)
            {
                return;
            }
            // Skips contacts whose own object carries the wielder's Chara.
            if (other.GetComponent<Chara>() == chara)
            {
                return;
            }
            onHit.Invoke();
            hitSomething = true;
        }
    }
}
