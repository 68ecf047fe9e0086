/*
 * Runs one use of the L letter as a turret. It flies to a point in front of the character and
 * tracks it until lerpToTime has passed and released is set, then checks for colliders around a
 * point above it. If there are none, it rotates on a detached pivot for fireTime seconds while
 * firing StraightProjectiles from bulletSpawn at a fixed interval. If anything is there, it
 * flashes red instead. Either way it then flies back to its slot and calls ReturnLetter.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace LORMEZA
{
    public class LetterL : Letter
    {
        public float lerpToTime = 0.5f;
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public StraightProjectile bullet;
        public float fireSpeed = 10f;
        public float fireTime = 3f;
        public float rotateSpeed = 120f;
        public Transform pivot;
        public Transform bulletSpawn;
        public Collider col;
        public AudioSource audioSource;
        public Renderer rend;
        public Material redMat;
        /// <summary>
        /// The interval, with leftover time carried over, so with 0.3 s and a fireTime of 3 about
        /// ten shots are fired.
        /// </summary>
        public float timeBetweenBullets = 0.3f;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            // The collider stays off except during firing.
            col.enabled = false;
            float time = 0;
            var startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            var startScale = nameText.transform.localScale * 0.45f;
            var startRot = transform.rotation;
            var endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);
            // Tracks the character's moving frame on each physics step and holds after the lerp
            // until released is set.
            while (time < lerpToTime || !released)
            {
                yield return new WaitForFixedUpdate();
                time += Time.deltaTime;
                endPos = nameText.chara.transform.TransformPoint(lerpPos);
                endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
            }

            // A zero-length sphere cast of radius 0.5 centred one world unit above the letter.
            // Hits on the letter's own object are filtered out.
            var hits = Physics.SphereCastAll(transform.position + Vector3.up, 0.5f, Vector3.up, 0f).Where(x => x.collider.gameObject != gameObject).ToArray();
            if (hits.Length == 0)
            {
                // The pivot is unparented and made the letter's parent, so rotating it swings the
                // letter around it. The parenting is reversed after firing.
                pivot.SetParent(null);
                transform.SetParent(pivot);
                col.enabled = true;
                float timeSinceLastBullet = 0;
                time = 0;
                while (time < fireTime)
                {
                    yield return new WaitForFixedUpdate();
                    time += Time.deltaTime;
                    timeSinceLastBullet += Time.deltaTime;
                    if (timeSinceLastBullet >= timeBetweenBullets)
                    {
                        audioSource.Play();
                        // Subtracting rather than zeroing keeps the leftover time, so the firing
                        // rate does not drift with step length.
                        timeSinceLastBullet -= timeBetweenBullets;
                        var newBullet = Instantiate(bullet, bulletSpawn.position, bulletSpawn.rotation);
                        // Each bullet records this letter as its source.
                        newBullet.source = gameObject;
                        newBullet.SetMotion(fireSpeed * newBullet.transform.forward);
                    }
                    // A world-space turn about the down axis; at the default 120 degrees per
                    // second over 3 s, that is one full turn.
                    pivot.transform.Rotate(Vector3.down * rotateSpeed * Time.deltaTime, Space.World);
                }
                transform.SetParent(null);
                pivot.SetParent(transform);
                col.enabled = false;
            } else
            {
                // Started on this object so the flash runs alongside the fly-back.
                StartCoroutine(FlashRed());
            }
            endPos = transform.position;
            endRot = transform.rotation;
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

        IEnumerator FlashRed()
        {
            // The current material is saved and put back after 0.1 s of red.
            var oldMat = rend.material;
            rend.material = redMat;
            yield return new WaitForSeconds(0.1f);
            rend.material = oldMat;
        }
    }
}
