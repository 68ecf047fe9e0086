/*
 * Flies the letter out to a pose tied to the character and keeps tracking the character until the
 * inherited released flag is set. If the space above is then free, the letter becomes a rotating
 * turret for fireTime seconds. Each time the inherited newKeyEvent flag is raised during that
 * window, it fires one StraightProjectile from bulletSpawn and clears the flag. A blocked spot
 * flashes red instead. Afterwards it glides back from wherever it ended up to its slot in the name
 * text and returns itself through ReturnLetter.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace LORMEZA
{
    public class LetterF : Letter
    {
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public float lerpToTime = 0.5f;
        public float fireSpeed = 10f;
        public float fireTime = 3f;
        public float rotateSpeed = 120f;
        public StraightProjectile bullet;
        public Transform pivot;
        public Transform bulletSpawn;
        public AudioSource audioSource;
        public Renderer rend;
        public Material redMat;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            float time = 0;
            Vector3 startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 startScale = nameText.transform.localScale * (0.45f);
            Quaternion startRot = transform.rotation;


            // The target pose is recomputed every step and Lerp clamps t at 1, so once lerpToTime
            // has passed, the letter sits on the character-relative pose and follows it until
            // released.
            while (time < lerpToTime || !released)
            {
                // After WaitForFixedUpdate, Time.deltaTime reports the fixed timestep, so time
                // advances in physics steps.
                yield return new WaitForFixedUpdate();
                time += Time.deltaTime;
                Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
                Quaternion endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
            }

            if (Physics.SphereCastAll(transform.position + Vector3.up, 0.5f, Vector3.up, 0).Where(x => x.collider.gameObject != gameObject).ToArray().Length == 0)
            {
                // The pivot is detached from the letter first so the letter can become its child;
                // rotating the pivot then turns the whole letter.
                pivot.SetParent(null);
                transform.SetParent(pivot);
                time = 0;
                while (time < fireTime)
                {
                    yield return new WaitForFixedUpdate();
                    if (newKeyEvent)
                    {
                        audioSource.Play();
                        StraightProjectile newBullet = Instantiate(bullet, bulletSpawn.position, bulletSpawn.rotation);
                        newBullet.source = gameObject;
                        // Velocity points along the new bullet's forward, which comes from
                        // bulletSpawn's rotation at the moment of firing.
                        newBullet.SetMotion(fireSpeed * newBullet.transform.forward);
                        newKeyEvent = false;
                    }
                    time += Time.deltaTime;
                    pivot.transform.Rotate(Vector3.down * rotateSpeed * Time.deltaTime, Space.Self);
                }
                // Restores the pivot as a child of the letter before the letter travels home.
                transform.SetParent(null);
                pivot.SetParent(transform);
            }
            else
            {
                StartCoroutine(FlashRed());
            }

            // The return starts from the current pose, which the turret spin has changed, rather
            // than from the outbound target.
            Vector3 returnStartPos = transform.position;
            Quaternion returnStartRot = transform.rotation;
            time = 0;
            while (time < lerpToTime)
            {
                yield return new WaitForFixedUpdate();
                time += Time.deltaTime;
                Vector3 newPos = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(returnStartPos, newPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(returnStartRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }


            nameText.chara.ReturnLetter(this, pos);
        }

        IEnumerator FlashRed()
        {
            Material oldMat = rend.material;
            rend.material = redMat;
            yield return new WaitForSeconds(0.1f);
            rend.material = oldMat;
        }
    }
}
