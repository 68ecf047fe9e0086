/*
 * Makes a Chara wander around its spawn point by setting chara.movement each physics step. It
 * alternates between pausing for a random time and walking toward a random point within
 * maxWanderDistance. A walk ends on arrival or when something blocks the way ahead. Any block from
 * GameManager or the Chara halts movement and freezes the pause timer.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

namespace LORMEZA
{
    public class NPCWander : MonoBehaviour
    {
        public float maxWanderDistance = 4.0f;
        public float walkSpeed = 0.5f;
        public float minPauseTime = 0.5f;
        public float maxPauseTime = 3.0f;
        public float threshold = 0.05f;

        Vector3 wanderCenter;
        Vector3 nextDest;
        Chara chara;

        float timeUntilNextGo;

        /// <summary>
        /// Starts true with timeUntilNextGo and timer at 0, so the first step already picks a
        /// destination.
        /// </summary>
        bool stopped = true;

        float timer = 0.0f;

        // Start is called before the first frame update
        void Start()
        {
            wanderCenter = transform.position;
            chara = GetComponent<Chara>();
        }

        private void FixedUpdate()
        {
            if (GameManager.instance.GetBlock() || chara.GetBlock())
            {
                chara.movement = Vector3.zero;
                return;
            }

            if (stopped)
            {
                chara.movement = Vector3.zero;

                if (timer >= timeUntilNextGo)
                {
                    timer = 0;
                    stopped = false;

                    Vector2 circle = Random.insideUnitCircle * maxWanderDistance;
                    nextDest = wanderCenter + new Vector3(circle.x, 0, circle.y);

                    return;
                }
                else
                {
                    // Inside FixedUpdate Time.deltaTime returns the fixed step, so the pause
                    // counts physics time.
                    timer += Time.deltaTime;
                }
                return;
            }
            else
            {
                Vector3 move2D = nextDest - transform.position;
                // The offset is full 3D, so a height difference counts toward threshold; the
                // radius 0.3 sphere at 0.4 up and one unit ahead ignores the Character layer, so
                // only other colliders end the walk.
                if (move2D.magnitude < threshold ||
                    Physics.CheckSphere(transform.position + Vector3.up * 0.4f + move2D.normalized, 0.3f, ~LayerMask.GetMask("Character")))
                {
                    chara.movement = Vector3.zero;
                    stopped = true;

                    timeUntilNextGo = Random.Range(minPauseTime, maxPauseTime);

                    return;
                }
                else
                {
                    chara.movement = move2D.normalized * walkSpeed;
                    return;
                }
            }

        }
    }
}
