/*
 * Moves an M letter from the name text to a pose in front of the character, holds it there until
 * both its lerp time has passed and released is set, then sends it back and returns it to the
 * character. Several M letters held at once form a row: each one's groupIndex and groupSize set a
 * sideways offset. Only the letter at index 0 records and pins the hand goals, drives hand IK and
 * clears it on exit. The character's heldLetters list is the row's shared state, and every held M
 * is renumbered whenever a letter joins or leaves.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA
{
    public class LetterM : Letter
    {
        public float lerpToTime = 0.5f;
        public Vector3 lerpPos;
        public Vector3 lerpRot;
        public Vector3 lerpScale;
        public Transform spikes;
        public Damager damager;
        public Vector3 spikePos = Vector3.down * 0.06f;
        /// <summary>
        /// Count and position of this letter within the current row of held M letters. Whichever
        /// letter joins or leaves the row rewrites these, not only this letter.
        /// </summary>
        [NonSerialized] public int groupSize = 1;
        [NonSerialized] public int groupIndex;
        private float spaceBetweenDupes = 1;
        private Vector3 localLeftHandPos = Vector3.zero;
        private Vector3 localRightHandPos = Vector3.zero;
        public Transform leftHandGoal;
        public Transform rightHandGoal;
        public UnityEvent onHit;
        private bool recordedHandPos;

        /// <summary>
        /// Takes hand-goal positions in character-local space from a departing lead letter. It
        /// marks them as recorded so this letter does not sample its own goal transforms.
        /// </summary>
        public void PassHandPos(Vector3 left, Vector3 right)
        {
            localLeftHandPos = left;
            localRightHandPos = right;
            recordedHandPos = true;
        }

        public override IEnumerator DoActionAsync(NameText nameText, int pos)
        {
            groupSize = 1;
            groupIndex = 0;
            // If a letter of another kind is already held, this one is returned at once without
            // moving. Otherwise every held M is renumbered 0..n-1 with size n+1, and this letter
            // takes the last index, n.
            if (nameText.chara.heldLetters.Count > 0)
            {
                if (nameText.chara.heldLetters[0] is LetterM)
                {
                    for (int i = 0; i < nameText.chara.heldLetters.Count; i++)
                    {
                        LetterM m = nameText.chara.heldLetters[i] as LetterM;
                        m.groupSize = nameText.chara.heldLetters.Count + 1;
                        m.groupIndex = i;
                    }
                    groupIndex = nameText.chara.heldLetters.Count;
                    groupSize = nameText.chara.heldLetters.Count + 1;
                }
                else
                {
                    nameText.chara.ReturnLetter(this, pos);
                    yield break;
                }
            }
            nameText.chara.heldLetters.Add(this);
            
            Animator charaAnim = nameText.chara.GetComponent<Animator>();
			damager.source = nameText.chara.gameObject;
            
            float time = 0;
            Vector3 startPos = transform.position;
            // Kept in name-text space so the return trip ends where that slot is now, even if the
            // name text has moved.
            Vector3 localStartPos = nameText.transform.InverseTransformPoint(startPos);
            Vector3 endPos = nameText.chara.transform.TransformPoint(lerpPos);
            Vector3 startScale = nameText.transform.localScale * 0.45f;
            Quaternion startRot = transform.rotation;

            Quaternion endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);


            charaAnim.SetBool("handsInFront", true);

            bool IKStarted = false;
            // Past lerpToTime, t exceeds 1, but Vector3.Lerp and Quaternion.Lerp clamp it, so the
            // letter stays on the tracked end pose until released is set.
            while (time < lerpToTime || !released)
            {
                yield return new WaitForFixedUpdate();
                // This runs after WaitForFixedUpdate, so Time.deltaTime here is the fixed step.
                time += Time.deltaTime;

                // Centres the row on lerpPos. With spacing 1 and groupSize 3, indices 0, 1 and 2
                // get x offsets of -1, 0 and 1; a lone letter gets 0.
                Vector3 offset = Vector3.right * (-spaceBetweenDupes * (groupSize - 1) / 2 + spaceBetweenDupes * groupIndex);

                if (time >= lerpToTime)
                {
                    // Hand-goal positions are sampled once in character space, then re-applied
                    // every tick so the goals follow the character as it moves and turns.
                    if (!recordedHandPos)
                    {
                        localLeftHandPos = nameText.chara.transform.InverseTransformPoint(leftHandGoal.position);
                        localRightHandPos = nameText.chara.transform.InverseTransformPoint(rightHandGoal.position);
                        recordedHandPos = true;
                    }
                    if(groupIndex == 0)
                    {
                        leftHandGoal.position = nameText.chara.transform.TransformPoint(localLeftHandPos);
                        rightHandGoal.position = nameText.chara.transform.TransformPoint(localRightHandPos);
                    }
                }

                endPos = nameText.chara.transform.TransformPoint(lerpPos + offset);
                endRot = nameText.chara.transform.rotation * Quaternion.Euler(lerpRot);
                transform.rotation = Quaternion.Lerp(startRot, endRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(startScale, lerpScale, time / lerpToTime);
                transform.position = Vector3.Lerp(startPos, endPos, time / lerpToTime);
                spikes.localPosition = Vector3.Lerp(Vector3.zero, spikePos, time / lerpToTime);

                // IK starts once, only for the lead letter, and only after the letter has arrived.
                if (time >= lerpToTime && !IKStarted)
                {
                    if(groupIndex == 0)
                    {
                        nameText.chara.StartIK(leftHandGoal, rightHandGoal);
                        IKStarted = true;
                    }
                }
            }
            // Only the lead letter owns the IK and the handsInFront flag, so only it resets them.
            if (groupIndex == 0)
            {
                nameText.chara.ClearIK(true);
                charaAnim.SetBool("handsInFront", false);
            }
            
            nameText.chara.heldLetters.Remove(this);
            // After this letter leaves, the remaining M letters close up. If the leader left, the
            // new first letter inherits its recorded hand positions. All letters are renumbered
            // with the smaller size, which shifts their offsets on the next tick.
            if (nameText.chara.heldLetters.Count > 0)
            {
                if (nameText.chara.heldLetters[0] is LetterM)
                {
                    if (groupIndex == 0)
                    {
                        (nameText.chara.heldLetters[0] as LetterM).PassHandPos(localLeftHandPos, localRightHandPos);
                    }
                    for (int i = 0; i < nameText.chara.heldLetters.Count; i++)
                    {
                        LetterM m = nameText.chara.heldLetters[i] as LetterM;
                        m.groupSize = nameText.chara.heldLetters.Count;
                        m.groupIndex = i;
                    }
                    
                }
            }



            time = 0;
            while (time < lerpToTime)
            {
                yield return new WaitForFixedUpdate();
                time += Time.deltaTime;
                // The return starts from the last tracked endPos and aims at the slot, which is
                // re-read from the name text each tick.
                Vector3 adjustedStart = nameText.transform.TransformPoint(localStartPos);
                transform.position = Vector3.Lerp(endPos, adjustedStart, time / lerpToTime);
                transform.rotation = Quaternion.Lerp(endRot, startRot, time / lerpToTime);
                transform.localScale = Vector3.Lerp(lerpScale, startScale, time / lerpToTime);
                spikes.localPosition = Vector3.Lerp(spikePos, Vector3.zero, time / lerpToTime);
            }
            nameText.chara.ReturnLetter(this, pos);
        }


        private void OnTriggerEnter(Collider other)
        {
            // Any solid collider fires onHit, except one whose exact type is MeshCollider;
            // triggers never do.
            if(!other.isTrigger && other.GetType() != typeof(MeshCollider))
            {
                onHit.Invoke();
            }
        }
    }
}
