/*
 * Turns an R letter into a gun held in both hands. It moves to a pose in front of the character,
 * drives hand IK to its effectors, fires shotCount hitscan shots timeBetweenShots apart, then goes
 * back to the name text. It claims the character's heldLetters list for the whole action and only
 * starts when that list is empty. Each shot raycasts from the gunpoint, damages what it hits, and
 * draws a line that thins out over falloffTime.
 */
using System.Collections;
using UnityEngine;

namespace LORMEZA
{
    public class LetterR : Letter
    {
        public float lerpToTime = 0.2f;
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public LayerMask raycastMask;
        public Transform leftHandEffector;
        public Transform rightHandEffector;
        public Transform gunpoint;
        public LineRenderer lr;
        public MoreMountains.Feedbacks.MMF_Player feedbacks;
        public float shotCount = 3;
        public float timeBetweenShots = 1;
        public float falloffTime = 0.1f;
        public float maxLineWidth = 0.1f;

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            // If any letter is already held, this one is returned immediately without moving.
            if(nameText.chara.heldLetters.Count > 0)
            {
                nameText.chara.ReturnLetter(this, pos);
                yield break;
            }
            nameText.chara.heldLetters.Add(this);
            Animator charaAnim = nameText.chara.GetComponent<Animator>();

            float time = 0;
            Vector3 startPos = transform.position;
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            Vector3 startScale = nameText.transform.localScale * 0.45f;
            Quaternion startRot = transform.rotation;

            Quaternion endRot = Quaternion.Euler(lerpRot);

            charaAnim.SetBool("handsTogether", true);
            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                transform.position = Vector3.Lerp(startPos, nameText.chara.transform.TransformPoint(lerpPos), time / lerpToTime);
                // The position and rotation targets are re-read from the character each frame, so
                // the letter follows a moving character during the lerp.
                transform.rotation = Quaternion.Lerp(startRot, nameText.chara.transform.rotation * endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
            }

            nameText.chara.StartIK(leftHandEffector, rightHandEffector);

            // Parenting while keeping the world pose makes the gun follow the character between
            // shots without per-frame tracking.
            transform.SetParent(nameText.chara.transform,true);
            // Each shot runs as its own coroutine, so the line fade overlaps the wait. With
            // shotCount 3 and timeBetweenShots 1, the gun is held for about 3 seconds, including
            // the wait after the last shot. A fractional shotCount such as 2.5 still gives 3
            // shots.
            for (int i = 0; i < shotCount; i++)
            {
                StartCoroutine(Shoot());
                yield return new WaitForSeconds(timeBetweenShots);
            }

            nameText.chara.ClearIK(true);
            nameText.chara.heldLetters.Remove(this);

            transform.SetParent(null, true);
            charaAnim.SetBool("handsTogether", false);
            time = 0;
            while (time < lerpToTime)
            {
                yield return new WaitForEndOfFrame();
                time += Time.deltaTime;
                Vector3 adjustedStart = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(nameText.chara.transform.TransformPoint(lerpPos), adjustedStart, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(nameText.chara.transform.rotation * endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
            }
            nameText.chara.ReturnLetter(this, pos);
        }

        IEnumerator Shoot()
        {
            feedbacks.PlayFeedbacks();
            lr.enabled = true;
            lr.SetPosition(0, gunpoint.position);
            // The ray starts half a unit behind the gunpoint along its local axis, reaches 50
            // units and is limited to raycastMask.
            if (Physics.Raycast(new Ray(gunpoint.TransformPoint(Vector3.back * 0.5f), gunpoint.forward), out RaycastHit hit, 50f, raycastMask))
            {
                // Damage is skipped when no damageable is found for the hit object.
                Damager.FindDamageable(hit.collider.gameObject)?.TakeHit(owner, damageType, false);
                lr.SetPosition(1, hit.point);
                VFXManager.instance.PierceAt(hit.point + hit.normal * 0.02f, hit.normal);
            }
            else
            {
                // A miss draws the line to the full 50-unit range.
                lr.SetPosition(1, gunpoint.TransformPoint(Vector3.forward * 50f));
            }
            for (float time = 0; time < falloffTime; time += Time.deltaTime)
            {
                // The width shrinks linearly from maxLineWidth to 0 over falloffTime.
                float width = maxLineWidth * (1 - time / falloffTime);
                lr.startWidth = width;
                lr.endWidth = width;
                yield return new WaitForEndOfFrame();
            }
            lr.enabled = false;
        }
    }
}
