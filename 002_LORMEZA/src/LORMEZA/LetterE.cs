/*
 * Moves the letter from its slot in the name text to a pose in front of the character. If the
 * space above it is clear, it buries itself as a trap and waits until something enters its trigger
 * or maxTime passes, then pops up solid for two seconds. If the space is blocked, the letter only
 * flashes red. Either way it glides back to its slot, following the name text as it moves, and
 * hands itself back through ReturnLetter. OnTriggerEnter sets the activated flag that the waiting
 * loop polls and pushes any IImpactable it hit.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA
{
    public class LetterE : Letter
    {
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public float lerpToTime = 0.5f;
        public float maxTime = 10f;
        public Animator anim;
        public BoxCollider boxCollider;
        public UnityEvent onHit;
        public AudioSource noHitAud;
        public AudioSource hitAud;
        public Renderer rend;
        public Material redMat;
        private bool activated;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            float time = 0;
            Vector3 startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            // The slot scale is taken as 0.45 of the name text's scale rather than read from the
            // letter, and the return glide ends at that scale.
            Vector3 startScale = nameText.transform.localScale * (0.45f);
            Quaternion startRot = transform.rotation;
            Quaternion endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);

            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                // Vector3.Lerp and Quaternion.Lerp clamp t to 1, so the frame that pushes time
                // past lerpToTime lands exactly on the end pose; with lerpToTime 0.5, time 0.25
                // gives t 0.5 and puts the letter halfway.
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
            }

            // Any hit other than the letter's own collider, in a 0.3 radius sphere 1.5 units above
            // it, counts as the spot being occupied, and the trap is skipped.
            if (Physics.SphereCastAll(transform.position + Vector3.up * 1.5f, 0.3f, Vector3.up, 0).Where(x => x.collider.gameObject != gameObject).ToArray().Length == 0)
            {
                anim.SetTrigger("Bury");
                activated = false;
                boxCollider.enabled = true;
                // As a trigger, the collider lets bodies pass into it so OnTriggerEnter can fire;
                // it turns solid at the Activate step.
                boxCollider.isTrigger = true;
                time = 0;
                while (!activated && time < maxTime)
                {
                    yield return new WaitForEndOfFrame();
                    time += Time.deltaTime;
                }

                // Only a timeout gets here, since a hit ends the loop with time still below
                // maxTime.
                if (time >= maxTime)
                {
                    noHitAud.Play();
                }

                anim.SetTrigger("Activate");
                boxCollider.isTrigger = false;
                yield return new WaitForSeconds(2);
            }
            else
            {
                StartCoroutine(FlashRed());
            }
            boxCollider.enabled = false;
            time = 0;
            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                // The slot is recomputed from the name text each frame, so the letter lands where
                // the slot is now rather than where it was at the start.
                Vector3 newPos = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(endPos, newPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }
            nameText.chara.ReturnLetter(this, pos);
        }

        private void OnTriggerEnter(Collider other)
        {
            // Other triggers are ignored, so only solid colliders spring the trap.
            if (other.isTrigger)
            {
                return;
            }
            activated = true;
            hitAud.Play();
            IImpactable impactable = other.GetComponentInParent<IImpactable>();

            if (impactable != null)
            {
                // The push direction is flattened to the ground plane and points from the letter
                // toward the hit object.
                Vector3 direction = new Vector3(other.transform.position.x - transform.position.x, 0,
                    other.transform.position.z - transform.position.z).normalized;
                impactable.AddImpact(direction, 10f, true);
                onHit.Invoke();
            }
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
