/*
 * Runs one throw of a letter. If the character already holds a letter, it returns at once;
 * otherwise it flies from its name-text slot to a hold pose, hands go to it by IK, and it waits
 * until released. A short box cast then checks the launch path: if clear, the letter becomes a
 * physics projectile for fireTime, bouncing off solid colliders; either way it lerps back and is
 * returned to slot pos. OnTriggerEnter records the nearest contact, and FixedUpdate turns that
 * contact into a reflection.
 */
using System.Collections;
using System.Linq;
using LORMEZA;
using UnityEngine;

namespace LORMEZA
{
    public class LetterA : Letter
    {
        public float lerpToTime = 0.5f;
        public float fireSpeed = 10;
        public float fireTime = 3;
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public StraightProjectile projectile;
        public GameObject trails;
        public BoxCollider trigger;
        public Collider col;
        public Transform leftHandGoal;
        public Transform rightHandGoal;

        private Rigidbody rb;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            // If the character holds any letter, this one goes straight back to slot pos and
            // nothing else happens.
            if(nameText.chara.heldLetters.Count > 0) { nameText.chara.ReturnLetter(this, pos); yield break; }

            nameText.chara.heldLetters.Add(this);

            projectile.source = nameText.chara.gameObject;
            // Turned back on only if the letter is fired.
            col.enabled = false;

            rb = GetComponent<Rigidbody>();

            var time = 0f;

            var startPos = transform.position;
            var localStartPos = nameText.transform.InverseTransformPoint(startPos);
            var endPos = nameText.chara.transform.TransformPoint(lerpPos);
            // The slot scale is 0.45 of the NameText scale; the return trip lerps back to this
            // value.
            var startScale = nameText.transform.localScale * 0.45f;
            var startRot = transform.rotation;
            var endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);
            var charaAnim = nameText.chara.GetComponent<Animator>();
            charaAnim.SetBool("handsInFront", true);
            bool IKStarted = false;
                

            // The carry phase lasts at least lerpToTime and then runs until released is set; with
            // lerpToTime 0.5 and release at 0.2 s it still runs to 0.5 s. Lerp factors clamp at 1,
            // so after the approach the letter just tracks the hold point.
            while (time < lerpToTime || !released)
            {
                yield return new WaitForFixedUpdate();
                time += Time.deltaTime;
                // The target is recomputed each step, so the letter follows the character as it
                // moves and turns.
                endPos = nameText.chara.transform.TransformPoint(lerpPos);
                endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);

                // IK starts once, when the approach finishes.
                if (time >= lerpToTime && !IKStarted)
                {
                    nameText.chara.StartIK(leftHandGoal, rightHandGoal);

                    IKStarted = true;
                }
            }

            nameText.chara.heldLetters.Remove(this);
            // A 0.6 by 0.6 by 0.05 box swept 0.5 units along the letter's up axis, ignoring the
            // letter itself, checks the launch path; any hit skips firing and goes straight to the
            // return trip.
            var letterHits = Physics.BoxCastAll(transform.position, new Vector3(0.3f, 0.3f, 0.025f), transform.up, transform.rotation, 0.5f).Where(x => x.collider.gameObject != this.gameObject).ToArray();

            // The IK and the animation flag are cleared whether or not the letter fires.
            nameText.chara.ClearIK(true);
            charaAnim.SetBool("handsInFront", false);
            if (letterHits.Length == 0)
            {


                col.enabled = true;
                rb.isKinematic = false;
                trails.SetActive(true);
                trigger.enabled = true;
                time = 0f;
                var canBounceTimer = 0f;
                // Fires along the up axis, the same axis the box cast checked.
                projectile.SetMotion(transform.up * fireSpeed);
                while (time < fireTime)
                {
                    yield return new WaitForFixedUpdate();
                    time += Time.fixedDeltaTime;
                    // After a bounce, canBounce stays false for nonBounceTime, for example 0.1 s
                    // or five steps at a 0.02 s fixed step, so contacts in that window are not
                    // recorded as bounce points.
                    if (!canBounce)
                    {
                        canBounceTimer += Time.fixedDeltaTime;
                        if (canBounceTimer >= nonBounceTime)
                        {
                            canBounceTimer = 0f;
                            canBounce = true;
                        }
                    }
                }
            }

            trigger.enabled = false;
            
            col.enabled = false;
            trails.SetActive(false);
            // The return starts from wherever the letter ended up, fired or not.
            endPos = transform.position;
            endRot = transform.rotation;
            rb.isKinematic = true;
            time = 0f;
            while (time < lerpToTime)
            {
                yield return new WaitForFixedUpdate();
                time += Time.fixedDeltaTime;
                // The slot is resolved from the NameText each step, so the letter lands where the
                // slot is now.
                var realStartPos = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(endPos, realStartPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }

            nameText.chara.ReturnLetter(this, pos);
        }

        /// <summary>
        /// Nearest contact point seen since the last FixedUpdate; Vector3.zero is used as the empty
        /// marker.
        /// </summary>
        public Vector3 closestClosest = Vector3.zero;
        private bool canBounce = true;
        public float nonBounceTime = 0.1f;

        private void OnTriggerEnter(Collider other)
        {
            if (!other.isTrigger && canBounce)
            {
                var closestPoint = other.ClosestPoint(transform.position);
                // Among several contacts before the next FixedUpdate, only the one closest to the
                // letter's centre is kept.
                if (closestClosest == Vector3.zero || Vector3.Distance(closestPoint, transform.position) < Vector3.Distance(closestClosest, transform.position))
                {
                    closestClosest = closestPoint;
                }
            }

            // Damage goes to any entered collider with an IDamageable parent, trigger or not,
            // apart from bouncing.
            other.GetComponentInParent<IDamageable>()?.TakeHit(owner, damageType, other.isTrigger);
        }

        private void FixedUpdate()
        {
            if (closestClosest != Vector3.zero)
            {
                // The normal points from the contact to the letter's centre; clearing the marker
                // afterwards makes each recorded contact reflect once.
                var refl = (transform.position - closestClosest).normalized;
                projectile.Reflect(refl);

                canBounce = false;
                closestClosest = Vector3.zero;
            }
        }
    }
}
