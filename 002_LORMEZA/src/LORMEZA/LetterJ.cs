/*
 * Runs one use of the J letter as a grappling hook. It flies to a point in front of the character
 * while its extender grows, and holds there until released is set. It then reels in over
 * reelInTime, trying on each physics step to catch one Hookable, drops anything caught, and flies
 * back to its slot before calling ReturnLetter. A use made while another letter is held either
 * stacks this J onto a held J as an extender or returns at once. The held J shares returning,
 * hooking and its extender's transform with stacked copies, which poll them each frame and can
 * catch Hookables of their own.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

namespace LORMEZA
{
    public class LetterJ : Letter
    {
        public Hook hook;

        public float lerpToTime = 0.5f;
        /// <summary>
        /// Offset in the character's space where the letter sits when fully extended.
        /// </summary>
        public Vector3 lerpPos;
        /// <summary>
        /// Offset in the character's space that the letter is pulled back to during reel-in.
        /// </summary>
        public Vector3 unextendedPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        /// <summary>
        /// The part whose local position and scale lerp toward extendedPostion and extendedScale.
        /// Stacked copies follow its transform.
        /// </summary>
        public Transform extender;
        public Transform extendedPostion;
        public Vector3 extendedScale;
        /// <summary>
        /// Target local rotation for a caught object. TryHook uses either this or the same rotation
        /// turned 180 degrees about X, whichever is closer.
        /// </summary>
        public Vector3 goalRotation = new Vector3(90,0,0);
        /// <summary>
        /// Switched on once the extension completes and off after reel-in.
        /// </summary>
        public Collider[] colliders;
        public float reelInTime = 1f;
        public float extenderSpace = 0.07f;
        [System.NonSerialized] public bool returning;
        [System.NonSerialized] public int extensionCount;
        /// <summary>
        /// True only during reel-in. Stacked copies call TryHook only while it is set.
        /// </summary>
        [System.NonSerialized] public bool hooking;

        /// <summary>
        /// The one object caught during this use. TryHook does nothing while it is set.
        /// </summary>
        Hookable hooked;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            var startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);

            if (nameText.chara.heldLetters.Count > 0)
            {
                if (nameText.chara.heldLetters[0] is LetterJ otherLetter)
                {
                    otherLetter.extensionCount++;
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
                // Per-use state is reset here because stacked copies read it from this leader.
                nameText.chara.heldLetters.Add(this);
                returning = false;
                extensionCount = 0;
            }

            float time = 0;
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            var startScale = nameText.transform.localScale * 0.45f;
            var startRot = transform.rotation;
            var endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);

            Vector3 extenderStartPos = extender.localPosition;
            Vector3 extenderStartScale = extender.localScale;

            // Both offsets are fixed as world vectors once, so the letter follows the character's
            // position but not its later turns.
            var posOffset = nameText.chara.transform.TransformPoint(lerpPos) - nameText.chara.transform.position;
            var unextendedPosOffset = nameText.chara.transform.TransformPoint(unextendedPos) - nameText.chara.transform.position;

            bool extended = false;

            // After the lerp, the letter holds at full extension until released is set; fractions
            // above 1 are clamped, so the pose stays put.
            while (time < lerpToTime || !released)
            {
                // Advances on physics steps, where Time.deltaTime reports the fixed timestep.
                yield return new WaitForFixedUpdate();
                time += Time.deltaTime;

                endPos = nameText.chara.transform.position + posOffset;

                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);

                extender.localPosition = Vector3.Lerp(extenderStartPos, extendedPostion.localPosition, time / lerpToTime);
                extender.localScale = Vector3.Lerp(extenderStartScale, extendedScale, time / lerpToTime);
                // The colliders come on once the extension lerp has completed.
                if (!extended && time >= lerpToTime)
                {
                    foreach (var c in colliders)
                    {
                        c.enabled = true;
                    }
                }
            }

            // Dropped from the held list at release, so another use can start during reel-in.
            nameText.chara.heldLetters.Remove(this);

            foreach (var c in colliders)
            {
                c.enabled = true;
            }
            // Reel-in starts from wherever the letter stopped.
            endPos = transform.position;
            endRot = transform.rotation;

            hooking = true;
            time = 0;
            // Example: with reelInTime at 1 and 0.02 s steps, about 50 steps move the letter from
            // the extended offset to the unextended one while the extender shrinks back.
            while (time < reelInTime)
            {
                // TryHook runs before the move on each step, so a catch can happen on the very
                // first step.
                TryHook();
                time += Time.deltaTime;

                endPos = nameText.chara.transform.position + posOffset;
                Vector3 newEndPos = nameText.chara.transform.position + unextendedPosOffset;

                transform.position = Vector3.Lerp(endPos, newEndPos, time / reelInTime);

                extender.localPosition = Vector3.Lerp(extendedPostion.localPosition, extenderStartPos, time / reelInTime);
                extender.localScale = Vector3.Lerp(extendedScale, extenderStartScale, time / reelInTime);
                yield return new WaitForFixedUpdate();
            }

            hooking = false;
            endPos = transform.position;
            foreach (var c in colliders)
            {
                c.enabled = false;
            }

            // Lets go of the catch. Its tweens are killed so they stop moving it, it is unparented
            // in world space, and any rigidbody is handed back to physics with gravity.
            if (hooked != null)
            {
                DOTween.Kill(hooked.root);
                hooked.root.SetParent(null, true);
                if (hooked.rb != null)
                {
                    hooked.rb.isKinematic = false;
                    hooked.rb.useGravity = true;
                }
                hooked = null;
            }

            time = 0;
            nameText.chara.heldLetters.Remove(this);
            // Tells stacked copies to let go and fly home.
            returning = true;
            while (time < lerpToTime)
            {
                yield return new WaitForFixedUpdate();
                time += Time.deltaTime;
                Vector3 newPos = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(endPos, newPos, time / lerpToTime);
                // Rotation goes from the pose captured at release back to the slot's.
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }

            nameText.chara.ReturnLetter(this, pos);
        }

        /// <summary>
        /// Catches at most one Hookable per use, reparents it to the hook, and tweens it over
        /// 0.3 s so that its hook point lands on the hook.
        /// </summary>
        void TryHook()
        {
            if (hooked != null)
            {
                return;
            }

            // Nothing is caught on a step with no candidate; the next step tries again.
            var closestHookable = hook.ClosestHookable();

            if (closestHookable == null)
            {
                return;
            }

            hooked = closestHookable;
            // Parented to the hook while keeping its world pose, so the tweens below work in
            // hook-local space.
            closestHookable.root.SetParent(hook.transform, true);
            if (closestHookable.rb != null)
            {
                // Kinematic and without gravity, so physics does not move it against the parenting
                // and tweens.
                closestHookable.rb.isKinematic = true;
                closestHookable.rb.useGravity = false;
            }
            // The root-to-hook-point vector in hook-local space, negated, is the local position
            // that puts the hook point on the hook. Example: with an unscaled hook and the hook
            // point 0.2 along the hook's up from the root, the result is (0, -0.2, 0).
            var newPos = -hook.transform.InverseTransformVector(closestHookable.transform.position - closestHookable.root.position);

            var altGoalRotation = goalRotation + (Vector3.right * 180);
            var rootLocalRot = closestHookable.root.localRotation;
            // Example: the default (90,0,0) gives an alternative of (270,0,0). A root already near
            // 270 on X tweens to 270, so it turns less.
            var newRot = Quaternion.Angle(rootLocalRot, Quaternion.Euler(goalRotation)) < Quaternion.Angle(rootLocalRot, Quaternion.Euler(altGoalRotation)) ?
             goalRotation : altGoalRotation;

            closestHookable.root.DOLocalMove(newPos, 0.3f);
            closestHookable.root.DOLocalRotate(newRot, 0.3f);
        }

        private IEnumerator DoExtender(NameText nameText, LetterJ prevLetter, int extNum, Vector3 localStartPos)
        {
            // Rotation in the slot, restored on the fly-back.
            var restRot = transform.rotation;
            transform.SetParent(prevLetter.transform, true);
            transform.localScale = Vector3.one;
            // The first copy sits one extenderSpace step above the leader, the second two steps,
            // and so on.
            transform.localPosition = Vector3.up * extenderSpace * extNum;
            transform.rotation = prevLetter.transform.rotation;
            while (prevLetter != null && !prevLetter.returning)
            {
                // Copies catch their own Hookables only while the leader is reeling in.
                if (prevLetter.hooking)
                {
                    TryHook();
                }
                extender.localScale = prevLetter.extender.localScale;
                extender.localPosition = prevLetter.extender.localPosition;
                // Spacing scales with the leader's extender stretch. At half of extendedScale.y,
                // slot 1 with extenderSpace 0.07 sits at 0.035.
                transform.localPosition = Vector3.up * extenderSpace * extNum * (prevLetter.extender.localScale.y / extendedScale.y);
                yield return null;
            }

            // Lets go of what this copy caught, as the leader does at the reel-in point.
            if (hooked != null)
            {
                DOTween.Kill(hooked.root);
                hooked.root.SetParent(null, true);
                if (hooked.rb != null)
                {
                    hooked.rb.isKinematic = false;
                    hooked.rb.useGravity = true;
                }
                hooked = null;
            }

            float time = 0;
            var startPos = transform.position;
            var startRot = transform.rotation;
            // The scale returns to 0.45 of the name text's, starting from lerpScale.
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
