using System.Collections;
using UnityEngine;

namespace LORMEZA
{
    public class LetterI : Letter
    {
        /// <summary>
        /// Seconds for each fly-in and fly-out lerp. The fraction time / lerpToTime can pass 1 on
        /// the last frame; Lerp clamps it, so the pose ends exactly on target.
        /// </summary>
        public float lerpToTime = 0.1f;
        public Vector3 lerpPos;
        /// <summary>
        /// Euler offset applied after the hand's rotation, giving the letter's grip angle.
        /// </summary>
        public Vector3 lerpRot;
        /// <summary>
        /// Scale while held. The fly-back goes from it to 0.45 of the name text's scale.
        /// </summary>
        public Vector3 lerpScale;
        public GameObject trail;
        public AnimationCurve spinSpeedCurve;
        /// <summary>
        /// Grip point. Its offset from the letter's position is subtracted from the hand position,
        /// so this point, not the letter's origin, lands in the hand.
        /// </summary>
        public Transform handPos;
        /// <summary>
        /// Spacing along the held letter's local up for each stacked extender. The nth extender
        /// sits at n * extenderSpace, so with the default the third is at 0.21.
        /// </summary>
        public float extenderSpace = 0.07f;
        public Damager damager;
        public AudioSource aud;
        public AudioClip swing1Aud;
        public AudioClip swing2Aud;

        /// <summary>
        /// Seconds after the Attack state begins during which the collider and trail are on;
        /// outside this window both are off.
        /// </summary>
        public float trailStart1;
        public float trailStop1;

        /// <summary>
        /// Same window for the chained second swing, timed from the end of Attack.
        /// </summary>
        public float trailStart2;
        public float trailStop2;

        /// <summary>
        /// Set once the held letter starts flying back; stacked extenders poll it to know when to
        /// detach.
        /// </summary>
        [System.NonSerialized] public bool returning;
        /// <summary>
        /// Number of extenders stacked on this letter. Each new extender increments it first and
        /// uses the new value as its slot.
        /// </summary>
        [System.NonSerialized] public int extensionCount;

        public MoreMountains.Feedbacks.MMF_Player feedbacks;
        
        public Collider col;
        /// <summary>
        /// Wielder for the current use, assigned before the collider can be enabled.
        /// </summary>
        private Chara chara;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            var startPos = transform.position;
            // The slot is stored in the name text's local space, so the fly-back aims at where the
            // slot is now, even if the name text has moved.
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);

            // Only the first held letter attacks. A use made while another letter is held either
            // stacks onto it or gives up.
            if (nameText.chara.heldLetters.Count > 0)
            {
                if (nameText.chara.heldLetters[0] is LetterI otherLetter)
                {
                    // Incremented before passing, so the first extender gets slot 1, not 0, and
                    // sits one space above the held letter.
                    otherLetter.extensionCount++;
                    // Waits for the whole extender run, including its fly-back, before returning
                    // this letter.
                    yield return DoExtender(nameText, otherLetter, otherLetter.extensionCount, localStartPos);
                    nameText.chara.ReturnLetter(this, pos);
                    yield break;
                }
                else
                {
                    nameText.chara.ReturnLetter(this, pos);
                    yield break;
                }
            }
            else
            {
                nameText.chara.heldLetters.Add(this);
            }

            // The collider stays off during the fly-in, so nothing is hit on the way to the hand.
            col.enabled = false;
            chara = nameText.chara;
            damager.source = nameText.chara.gameObject;

            float time = 0;
            Vector3 endPos = nameText.chara.rightHand.position;
            var startScale = nameText.transform.localScale * 0.45f;
            var startRot = transform.rotation;
            var endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);

            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();

                // The target is re-read from the hand every frame because the hand moves with the
                // animation.
                endRot = nameText.chara.rightHand.rotation * Quaternion.Euler(lerpRot);

                time += Time.deltaTime;
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
                // Recomputed each frame so the grip point, not the letter's origin, ends up at the
                // hand.
                var offset = (handPos.position - transform.position);
                endPos = nameText.chara.rightHand.position - offset;
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
            }

            time = 0;
            trail.gameObject.SetActive(true);
            // Parenting to the hand keeps the reached world pose and lets the animation carry the
            // letter through the swing.
            transform.SetParent(nameText.chara.rightHand, true);

            // Stays set for the whole combo and is cleared only after the last attack state ends.
            nameText.chara.blockExceptLetters = true;
            var anim = nameText.chara.GetComponent<Animator>();
            anim.SetBool("attack", true);
            aud.clip = swing1Aud;
            aud.Play();
            // Cleared here. If it is true while Attack plays, the combo continues into Attack2.
            newKeyEvent = false;
            // Waits for Attack to become the current state; the bool is reset only after that.
            while (!anim.GetCurrentAnimatorStateInfo(0).IsName("Attack"))
            {
                yield return null;
            }

            anim.SetBool("attack", false);

            var timer = 0f;
            while (anim.GetCurrentAnimatorStateInfo(0).IsName("Attack"))
            {
                // Feeding newKeyEvent into the bool each frame keeps a second-swing request alive
                // while Attack plays.
                anim.SetBool("attack", newKeyEvent);
                yield return null;
                timer += Time.deltaTime;
                // Example: with trailStart1 at 0.1 and trailStop1 at 0.3, the collider and trail
                // are on only on frames where 0.1 < timer < 0.3.
                var colEnabled = timer > trailStart1 && timer < trailStop1;
                col.enabled = colEnabled;
                trail.gameObject.SetActive(colEnabled);
            }
            timer = 0;
            // The second swing runs only if newKeyEvent was true when Attack ended.
            if (newKeyEvent)
            {
                col.enabled = true;
 
                while (anim.GetCurrentAnimatorStateInfo(0).IsName("Attack"))
                {
                    yield return null;
                }

                // The second swing sound starts once Attack has ended.
                aud.clip = swing2Aud;
                aud.Play();

                anim.SetBool("attack", false);
                while (anim.GetCurrentAnimatorStateInfo(0).IsName("Attack2"))
                {
                    yield return null;
                    timer += Time.deltaTime;
                    if (timer > trailStop2)
                    {
                        col.enabled = false;
                    }
                    // Same window logic as the first swing, timed from the end of Attack.
                    var colEnabled = timer > trailStart2 && timer < trailStop2;
                    col.enabled = colEnabled;
                    trail.gameObject.SetActive(colEnabled);
                }
            }

            // After the combo, the wielder is unblocked, the trail is hidden and the letter is
            // unparented from the hand in world space.
            anim.SetBool("attack", false);
            nameText.chara.blockExceptLetters = false;
            trail.gameObject.SetActive(false);
            transform.SetParent(null, true);

            // Final return
            time = 0;
            // Raised before the fly-back so stacked extenders detach and head home too.
            returning = true;
            var offset2 = (handPos.position - transform.position);
            endRot = nameText.chara.rightHand.rotation * Quaternion.Euler(lerpRot);
            endPos = nameText.chara.rightHand.position - offset2;

            // Removed before the fly-back, so another letter can be taken up while this one is
            // still returning.
            nameText.chara.heldLetters.Remove(this);
            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                // The slot target is rebuilt each frame from the stored local point, so it follows
                // the name text.
                Vector3 newPos = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(endPos, newPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }

            nameText.chara.ReturnLetter(this, pos);
        }

        /// <summary>
        /// Plays the impact feedback when the letter touches a non-trigger collider that lies
        /// outside the wielder's hierarchy and has an IImpactable on itself or a parent.
        /// </summary>
        void OnTriggerEnter(Collider other)
        {
            if (other.isTrigger)
            {
                return;
            }
            // Compares root transforms, so colliders anywhere under the wielder's root are
            // skipped.
            if (other.transform.root == chara.transform)
            {
                return;
            }
            bool isImpactable = other.GetComponentInParent<IImpactable>() != null;
            if (isImpactable && feedbacks != null)
            {
                // Probe point at the target's horizontal position but at the letter collider's
                // mid-height. The closest point on this collider to it is where the particles
                // spawn.
                Vector3 colPos = new Vector3(other.transform.position.x, col.bounds.center.y, other.transform.position.z);
                Vector3 closestPoint = col.ClosestPoint(colPos);
                feedbacks.GetFeedbackOfType<MoreMountains.Feedbacks.MMF_ParticlesInstantiation>().TargetWorldPosition = closestPoint;
                feedbacks.PlayFeedbacks();
            }
        }

        /// <summary>
        /// Runs a stacked I. It is parented above the held letter at its slot distance and mirrors
        /// that letter's collider and trail each frame until the held letter is gone or starts
        /// returning. It then flies back to its own slot by itself.
        /// </summary>
        private IEnumerator DoExtender(NameText nameText, LetterI prevLetter, int extNum, Vector3 localStartPos)
        {
            // Rotation in the slot, restored on the fly-back, because startRot below holds the
            // stacked pose.
            var restRot = transform.rotation;
            chara = nameText.chara;
            damager.source = nameText.chara.gameObject;
            transform.SetParent(prevLetter.transform, true);
            // A scale of one relative to the held letter makes the stacked copy match it.
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.up * extenderSpace * extNum;
            transform.rotation = prevLetter.transform.rotation;
            // The null check ends the loop if the held letter is destroyed while this one is
            // stacked.
            while (prevLetter != null && !prevLetter.returning)
            {
                col.enabled = prevLetter.col.enabled;
                trail.gameObject.SetActive(prevLetter.trail.activeSelf);
                yield return null;
            }
            if (col != null) { col.enabled = false; }
            if (trail != null) { trail.gameObject.SetActive(false); }
            float time = 0;
            var startPos = transform.position;
            var startRot = transform.rotation;
            // As with the held letter, the scale returns to 0.45 of the name text's, starting from
            // lerpScale.
            var startScale = nameText.transform.localScale * 0.45f;

            transform.SetParent(null, true);
            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                Vector3 newPos = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(startPos, newPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, restRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }
        }
    }
}
