/*
 * Drives an H-shaped letter that flies out in front of the character and spreads its two sides
 * apart. As the sides spread, spikes rise and a middle collider stretches across the gap. The
 * letter then closes again and glides back to its slot in the name text. StopSide is the outside
 * hook: before the letter is fully out it cancels the whole move, and afterwards it freezes one
 * side at the current spread. The fullyOut, dist, cancelMove and stop-distance fields carry that
 * state between StopSide and the DoActionAsync coroutine.
 */
using System.Collections;
using UnityEngine;

namespace LORMEZA
{
    public class LetterH : Letter
    {
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public float lerpToTime = 0.5f;
        public float openSpeed = 3f;
        public float maxOpenDistance = 5f;
        public float maxSpikeDist = 0.5f;
        public float holdTime = 0.25f;

        public Knockback knockback1;
        public Knockback knockback2;
        public Collider leftBone;
        public Collider rightBone;
        public Collider leftDamager;
        public Collider rightDamager;
        public Transform leftSpike;
        public Transform rightSpike;
        public BoxCollider middleCollider;
        public float colliderActivationDelay = 0.1f;
        private Collider[] colliders;

        /// <summary>
        /// A negative value means that side has not been stopped; StopSide stores the spread at
        /// which it was.
        /// </summary>
        private float stopLeftDist = -1;
        private float stopRightDist = -1;
        private float dist;

        private bool fullyOut;

        private bool cancelMove;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {

            middleCollider.enabled = false;
            float time = 0;
            Vector3 startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            Vector3 startScale = nameText.transform.localScale * (0.45f);
            Quaternion startRot = transform.rotation;
            Quaternion endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);

            // Child colliders start disabled so the letter does not collide while still inside the
            // name text, and they are switched back on once colliderActivationDelay has passed on
            // the way out.
            colliders = GetComponentsInChildren<Collider>();
            foreach (Collider col in colliders)
            {
                col.enabled = false;
            }
            // cancelMove from StopSide ends the outbound glide early and leaves the letter where
            // it is; it also skips the opening and closing below.
            while (time < lerpToTime && !cancelMove)
            {
                if (time > colliderActivationDelay)
                {
                    foreach (Collider col in colliders)
                    {
                        col.enabled = true;
                    }
                }
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
            }

            fullyOut = true;
            knockback1.gameObject.SetActive(true);
            knockback2.gameObject.SetActive(true);
            middleCollider.enabled = true;
            leftBone.enabled = true;
            rightBone.enabled = true;


            // Bone start positions are captured in world space after the glide, and each bone
            // slides along its own up axis from there.
            Vector3 leftStartPos = leftBone.transform.position;
            Vector3 rightStartPos = rightBone.transform.position;

            Vector3 leftSpikeStartPos = leftSpike.localPosition;
            Vector3 rightSpikeStartPos = rightSpike.localPosition;

            dist = 0f;
            // This is the time needed to open fully; with openSpeed 3 and maxOpenDistance 5 it is
            // about 1.67 seconds.
            float maxTime = maxOpenDistance / openSpeed;

            if (!cancelMove)
            {
                time = 0;
                while (dist < maxOpenDistance)
                {
                    dist = time * openSpeed;
                    // A side already frozen by StopSide stays where it stopped while the other
                    // keeps opening.
                    if (stopLeftDist < 0)
                    {
                        leftBone.transform.position = leftStartPos + leftBone.transform.up * dist;
                    }

                    if (stopRightDist < 0)
                    {
                        rightBone.transform.position = rightStartPos + rightBone.transform.up * dist;
                    }

                    // Spikes rise in proportion to elapsed opening time and reach maxSpikeDist,
                    // 0.5 by default, at full spread.
                    float spikeDist = maxSpikeDist * (time / maxTime);
                    leftSpike.localPosition = leftSpikeStartPos + Vector3.up * spikeDist;
                    rightSpike.localPosition = rightSpikeStartPos + Vector3.up * spikeDist;
                    // The middle box spans both bones, which each moved dist, so its local depth
                    // is 6 plus twice dist converted out of world scale; at dist 5 and lossy scale
                    // 2 that gives 6 + 10 / 2 = 11.
                    middleCollider.size = new Vector3(middleCollider.size.x, middleCollider.size.y, 6f + dist * 2 / middleCollider.transform.lossyScale.z);
                    yield return null;
                    time += Time.deltaTime;
                }
                yield return new WaitForSeconds(holdTime);
                leftBone.enabled = false;
                rightBone.enabled = false;
                rightDamager.enabled = false;
                leftDamager.enabled = false;
                // Counting time down replays the opening in reverse, so dist, spike height and the
                // middle box all shrink back toward their starting values.
                while (dist > 0)
                {

                    dist = time * openSpeed;
                    // A stopped side stays frozen until the closing spread drops below its stop
                    // distance, then moves back with the other side.
                    if (stopLeftDist < 0 || dist < stopLeftDist)
                    {
                        leftBone.transform.position = leftStartPos + leftBone.transform.up * dist;
                    }

                    if (stopRightDist < 0 || dist < stopRightDist)
                    {
                        rightBone.transform.position = rightStartPos + rightBone.transform.up * dist;
                    }

                    float spikeDist = maxSpikeDist * (time / maxTime);
                    leftSpike.localPosition = leftSpikeStartPos + Vector3.up * spikeDist;
                    rightSpike.localPosition = rightSpikeStartPos + Vector3.up * spikeDist;
                    middleCollider.size = new Vector3(middleCollider.size.x, middleCollider.size.y, 6f + dist * 2 / middleCollider.transform.lossyScale.z);
                    yield return null;
                    time -= Time.deltaTime;
                }
            }

            leftBone.enabled = false;
            rightBone.enabled = false;
            rightDamager.enabled = false;
            leftDamager.enabled = false;
            middleCollider.enabled = false;

            // The return glide starts from the current pose, which a cancelled move may have left
            // short of the outbound target.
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

        /// <summary>
        /// With rightSide true it stops the right bone and with false the left, but only once
        /// fullyOut is set; before that, either call cancels the whole move.
        /// </summary>
        public void StopSide(bool rightSide)
        {
            if (fullyOut)
            {
                if (rightSide)
                {
                    stopRightDist = dist;
                }
                else
                {
                    stopLeftDist = dist;
                }
            }
            else
            {
                cancelMove = true;
            }
        }
    }
}
