/*
 * Drives a NavMesh enemy that walks after the Chara on the object tagged Player. On a random timer
 * it also takes an available letter from its own chara.nameText and passes it to chara.TryLetter.
 * Each frame, knockback from chara.impact takes over if present; otherwise the agent is steered to
 * the target, snapped to nearby ground and the animator speed synced. DoAttacks runs HandleLetter
 * nested, so letter attempts never overlap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

namespace LORMEZA
{
    public class AI : MonoBehaviour
    {
        /// <summary>
        /// Longest downward ray used for ground snapping; ground further below than this is left
        /// alone.
        /// </summary>
        private float snapDistance = 1.1f;

        /// <summary>
        /// Bounds for the float Random.Range wait before each letter attempt; with the defaults
        /// plus HandleLetter's 3 s, a cycle lasts roughly 6 to 9 seconds.
        /// </summary>
        public float minTimeBetweenAttacks = 3.0f;
        public float maxTimeBetweenAttacks = 6.0f;
        public bool spotPlayerAtStart = true;

        Chara chara;
        CharacterController controller;
        NavMeshAgent agent;
        Animator anim;

        Chara target = null;

        // Start is called before the first frame update
        void Start()
        {
            chara = GetComponent<Chara>();
            controller = GetComponent<CharacterController>();
            agent = GetComponent<NavMeshAgent>();
            anim = GetComponent<Animator>();

            if (spotPlayerAtStart)
            {
                // Looked up once at Start, so a player object created later is not picked up.
                target = GameObject.FindGameObjectWithTag("Player").GetComponent<Chara>();
            }

            StartCoroutine(DoAttacks());
        }

        // Update is called once per frame
        void Update()
        {
            Vector3 movement = Vector3.zero;
            // Knockback wins: while chara.impact exceeds 0.2 the frame only moves by it, skipping
            // SetDestination, the ground snap and the animator update.
            if (chara.impact.magnitude > 0.2f)
            {
                movement += chara.impact;
                controller.Move(movement * Time.deltaTime);
                return;
            }

            if (target)
            {
                agent.SetDestination(target.transform.position);
            }

            // Snap to ground if we're close
            RaycastHit info;
            // The ray points straight down, so info.point minus the position is purely vertical; a
            // hit 0.8 below moves the controller down 0.8.
            if (!controller.isGrounded && Physics.Raycast(new Ray(transform.position, Vector3.down), out info, snapDistance))
            {
                controller.Move(info.point - transform.position);
            }
            anim.SetFloat("speed", agent.velocity.magnitude);
        }

        IEnumerator DoAttacks()
        {
            while (true)
            {
                // Wait some time before attempting an attack
                yield return new WaitForSeconds(Random.Range(minTimeBetweenAttacks, maxTimeBetweenAttacks));

                int letterPos = chara.nameText.GetRandomAvailableLetter();

                // Yielding the IEnumerator waits for HandleLetter to finish before the next random
                // wait begins.
                yield return HandleLetter(letterPos);
            }
        }

        IEnumerator HandleLetter(int letterPos)
        {
            // A null result fails the R comparison and takes the idle branch.
            LetterType? type = chara.GetLetter(letterPos);
            // An R walks toward the target when there is one (none with spotPlayerAtStart off).
            if (type == LetterType.R)
            {
                // Kill player on r's
                if (target)
                    agent.SetDestination(target.transform.position);
                // Trigger walk animation
                anim.SetFloat("speed", agent.velocity.magnitude);

                chara.TryLetter(letterPos);
                
                // Wait until we are dead
                yield return new WaitForSeconds(3.0f);
            }
            else
            {
                // A few sec idle
                agent.isStopped = true;
                anim.SetFloat("speed", 0.0f);

                chara.TryLetter(letterPos);

                yield return new WaitForSeconds(3.0f);
            }

            // Only the idle branch stopped the agent; the R branch leaves it moving throughout.
            agent.isStopped = false;
            yield return null;
        }
    }
}
