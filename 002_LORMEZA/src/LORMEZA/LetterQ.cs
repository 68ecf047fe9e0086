/*
 * Defines IImpactable, a push that takes a direction, a force and a damage flag, and a bomb letter
 * that implements it. The Q letter moves to a pose by the character. If the space above is clear,
 * it drops under gravity, sparks for delay seconds, spawns an explosion, enables its damager for
 * damageableTime seconds and then hides its mesh; if the space is blocked, it flashes red.
 * Afterwards it travels back from wherever it ended up and is returned.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace LORMEZA
{
    public interface IImpactable
    {
        public void AddImpact(Vector3 dir, float force, bool damage = true);
    }

    public class LetterQ : Letter, IImpactable
    {
        public float lerpToTime = 0.5f;
        public float damageableTime = 0.2f;
        public float fireSpeed = 10f;
        public float delay = 3f;
        public Rigidbody rb;
        public Collider col;

        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public GameObject sparks;
        public GameObject explosion;
        public Renderer rend;
        public Material redMat;
        public GameObject damager;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            float time = 0;
            Vector3 startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            Vector3 startScale = nameText.transform.localScale * 0.45f;
            Quaternion startRot = transform.rotation;

            Quaternion endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);


            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                endPos = nameText.chara.transform.TransformPoint(lerpPos);
                // The end rotation is lerpRot in world space, not relative to the character, while
                // the position follows the character every frame.
                endRot = Quaternion.Euler(lerpRot);
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
            }

            // Clearance test: a sphere of radius 0.5 cast upward from one unit above, ignoring
            // this object.
            if(Physics.SphereCastAll(transform.position + Vector3.up, 0.5f, Vector3.up).Where(x => x.collider.gameObject != gameObject).ToArray().Length == 0)
            {
                col.enabled = true;
                rb.isKinematic = false;
                rb.useGravity = true;
                sparks.SetActive(true);
                time = 0;
                while (time < delay)
                {
                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                }
                sparks.SetActive(false);
                Instantiate(explosion, transform.position, Quaternion.identity);
                // Waits for the damager window to close before going on.
                yield return ActivateDamager();
                col.enabled = false;
                // The return trip starts from where the bomb came to rest, not from the held pose.
                endPos = transform.position;
                endRot = transform.rotation;
                GetComponent<MeshRenderer>().enabled = false;
            }
            else
            {
                StartCoroutine(FlashRed());
            }
            time = 0;
            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                Vector3 adjustedStart = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(endPos, adjustedStart, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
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

        IEnumerator ActivateDamager()
        {
            damager.SetActive(true);
            yield return new WaitForSeconds(damageableTime);
            damager.SetActive(false);
        }

        public void AddImpact(Vector3 dir, float force, bool damage = true)
        {
            // Pushes as an instant velocity change of dir times force, ignoring mass. An N letter
            // with impact 10 adds 10 units/s along its right axis.
            rb.AddForce(dir * force, ForceMode.VelocityChange);
        }
    }
}
