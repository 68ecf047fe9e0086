/*
 * Drives a flying enemy that wanders at a fixed height and chases the player once the player
 * enters its trigger. Each physics step, whichever coroutine is in currentAction hands a motion
 * vector to a StraightProjectile: Patrol turns in alternating directions at random intervals, and
 * Chase steers toward the target. Collisions record the nearest contact point, FixedUpdate
 * reflects the motion away from it, and bouncing then pauses for nonBounceTime. A hit flashes the
 * damage material; two hits or an instant hit shrink the bird to nothing before it is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LORMEZA
{
    public class ABird : MonoBehaviour, IDamageable, IHoldable, IImpactable
    {
        private Rigidbody rb;
        private Animator anim;
        public float wanderSpeed = 1f;
        public float chaseSpeed = 4f;
        public float wanderTurn = 60f;
        public float attackTurn = 3f;
        public float startStraightTime; // the time we will start off moving in a straight line at the beginning (so we aren't stuck in walls or something)
        private System.Collections.IEnumerator currentAction;
        /// <summary>
        /// Turn direction and strength from -1 to 1; 0 means fly along transform.forward.
        /// </summary>
        private float turnMult = 1f;
        public StraightProjectile projectile;
        public float nonBounceTime = 0.1f;
        private bool canBounce = true;
        public float yDeadZone = 0.1f; // if we're above or below this deadzone relative to the origin, correct back to it
        private Transform target;
        private int hp = 2;
        public Material damageMat;
        public SkinnedMeshRenderer rend;
        /// <summary>
        /// Nearest contact point since the last FixedUpdate; Vector3.zero means none is pending.
        /// </summary>
        public Vector3 closestClosest = Vector3.zero;
        private float canBounceTimer;
        private float yPos;
        private bool held;
        private bool takingDamage;
        public MultiEventTrigger killTriggerEvent;
        private Vector3 startPos;
        public float maxDistFromSpawn; // if we're moving away from the spawnpoint when we're this distance away, negate our motion

        private void Start()
        {
            rb = GetComponent<Rigidbody>();
            anim = GetComponent<Animator>();
            // currentAction keeps the running coroutine so OnTriggerStay and DoDamage can stop it.
            currentAction = Patrol();
            projectile.SetMotion(transform.forward * wanderSpeed);
            StartCoroutine(currentAction);
            yPos = transform.position.y;
            killTriggerEvent?.Register();
            startPos = transform.position;
        }

        /// <summary>
        /// timer has each interval subtracted rather than being reset, so leftover time carries
        /// over. Each turn interval lasts 0.5 to 3 seconds and flips the turn direction. With
        /// startStraightTime 0, the first step flips turnMult from 1 to -1 at once.
        /// </summary>
        private IEnumerator Patrol()
        {
            float timer = 0f;
            float timeToNextTurn = 0f;
            anim.SetBool("attacking", false);
            bool goingStraight = startStraightTime > 0f;
            yield return new WaitForFixedUpdate();
            while (true)
            {
                // if waiting at the start, wait at the start
                if (goingStraight)
                {
                    if (timer > startStraightTime)
                    {
                        timer -= startStraightTime;
                        goingStraight = false;
                        turnMult = 1f;
                    }
                    else
                    {
                        turnMult = 0f;
                    }
                }
                // if we're normal time
                else
                {
                    if (timer >= timeToNextTurn)
                    {
                        timer -= timeToNextTurn;
                        timeToNextTurn = Random.Range(0.5f, 3f);
                        turnMult *= -1f;
                    }
                }
                // While held, the bird keeps steering but at speed 0.
                AdjustMotion(held ? 0f : wanderSpeed, wanderTurn);
                yield return new WaitForFixedUpdate();
                timer += Time.fixedDeltaTime;
            }
        }

        /// <summary>
        /// Switches to Chase only once; later trigger contacts are ignored while target is set.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (!target && other.GetComponent<PlayerController>())
            {
                StopCoroutine(currentAction);
                target = other.transform;
                currentAction = Chase();
                StartCoroutine(currentAction);
            }
        }

        /// <summary>
        /// Keeps the closest contact for FixedUpdate to bounce off; contacts are ignored while
        /// canBounce is false.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            if (!collision.collider.isTrigger && canBounce)
            {
                var closestColliderPoint = collision.collider.ClosestPoint(transform.position);
                if (Vector3.Distance(closestColliderPoint, transform.position) < Vector3.Distance(closestClosest, transform.position))
                {
                    closestClosest = closestColliderPoint;
                }
            }
        }

        private IEnumerator Chase()
        {
            anim.SetBool("attacking", true);
            while (true)
            {
                Vector3 targetPos = transform.InverseTransformPoint(target.transform.position);
                // The target's local x is mapped and clamped from -1..1 to turnMult -1..1.
                // Example: x 0.5 gives InverseLerp 0.75 and turnMult 0.5; anything more than 1
                // unit to the side turns at full rate.
                turnMult = Mathf.InverseLerp(-1f, 1f, targetPos.x) * 2f - 1f;
                AdjustMotion(held ? 0f : chaseSpeed, attackTurn);
                yield return new WaitForFixedUpdate();
            }
        }

        private void FixedUpdate()
        {
            if (closestClosest != Vector3.zero)
            {
                // Reflects along the direction from the contact toward the bird, then blocks new
                // bounces until AdjustMotion's timer reaches nonBounceTime.
                Vector3 dir = (transform.position - closestClosest).normalized;
                projectile.Reflect(dir);
                canBounce = false;
                closestClosest = Vector3.zero;
            }
        }

        /// <summary>
        /// Rotates the current velocity direction about up by turnMult × turnSpeed × fixedDeltaTime
        /// degrees. Example: wanderTurn 60, turnMult -1 and fixedDeltaTime 0.02 give 1.2 degrees
        /// per step.
        /// </summary>
        private void AdjustMotion(float moveSpeed, float turnSpeed)
        {
            if (!canBounce)
            {
                canBounceTimer += Time.deltaTime;
                if (canBounceTimer >= nonBounceTime)
                {
                    canBounceTimer = 0f;
                    canBounce = true;
                }
            }
            Vector3 newDir;
            if (turnMult != 0f)
            {
                newDir = Quaternion.AngleAxis(turnMult * turnSpeed * Time.fixedDeltaTime, Vector3.up) * rb.linearVelocity.normalized;
                // A stationary body has no velocity direction, so it starts moving along +x.
                if (newDir.magnitude == 0f)
                {
                    newDir = Vector3.right;
                }
                newDir.y = 0f;
                newDir *= moveSpeed;
            }
            else
            {
                newDir = transform.forward * moveSpeed;
            }
            if (transform.position.y > yPos + yDeadZone)
            {
                newDir.y = -5f;
            }
            else if (transform.position.y < yPos - yDeadZone)
            {
                newDir.y = 5f;
            }
            // Once beyond maxDistFromSpawn, a step that would move the bird further out is
            // reversed. Example: max 10, now 12 away, and the step would reach 12.5, so it is
            // reversed. 0 disables the check.
            if (maxDistFromSpawn > 0f)
            {
                float startDistFromCenter = Vector3.Distance(transform.position, startPos);
                float endDistFromCenter = Vector3.Distance(transform.position + newDir, startPos);
                if (startDistFromCenter > maxDistFromSpawn && endDistFromCenter > startDistFromCenter)
                {
                    newDir *= -1f;
                }
            }
            
            newDir.y = 0f;
            // Height is pinned to the spawn height on every step.
            transform.position = new Vector3(transform.position.x, startPos.y, transform.position.z);
            projectile.SetMotion(newDir);
        }

        /// <summary>
        /// Trigger hits are ignored, and so is any hit during the damage flash.
        /// </summary>
        public void TakeHit(Chara damager, DamageType damageType, bool trigger)
        {
            if (!takingDamage && !trigger)
                StartCoroutine(DoDamage(damageType));
        }

        /// <summary>
        /// Example: hp starts at 2, the first Blunt hit leaves 1 and the second leaves 0 and kills;
        /// an Instant hit sets 0 at once.
        /// </summary>
        IEnumerator DoDamage(DamageType damageType)
        {
            takingDamage = true;
            Material oldMat = rend.material;
            rend.material = damageMat;
            hp--;
            if (damageType == DamageType.Instant)
                hp = 0;
            if (hp == 0) {
                StopCoroutine(currentAction);
                anim.SetTrigger("die");
                killTriggerEvent?.Fulfill();
                // Waits for the shrink to finish before spawning the poof and destroying the bird.
                yield return DecayVelocity();
                VFXManager.instance.MonsterPoofAt(transform.position);
                Destroy(gameObject);
            }
            yield return new WaitForSeconds(0.3f);
            rend.material = oldMat;
            takingDamage = false;
        }

        public void Restrict()
        {
            held = true;
        }
        public void Unrestrict()
        {
            held = false;
        }

        /// <summary>
        /// Scales speed and size linearly from full to zero over about one second of physics steps.
        /// </summary>
        private IEnumerator DecayVelocity()
        {
            float startSpeed = rb.linearVelocity.magnitude;
            for (float t = 1f; t > 0f; t -= Time.fixedDeltaTime)
            {
                rb.linearVelocity = rb.linearVelocity.normalized * startSpeed * t;
                transform.localScale = Vector3.one * t;
                yield return new WaitForFixedUpdate();
            }
        }

        /// <summary>
        /// The push never points down, since a negative y is flipped. It is applied as a velocity
        /// change of 4 × force, and damage routes through TakeHit as a Blunt, non-trigger hit.
        /// </summary>
        public void AddImpact(Vector3 dir, float force, bool damage = true)
        {
            dir.Normalize();
            if (dir.y < 0)
                dir.y = -dir.y;
            rb.AddForce(dir.normalized * force * 4f, ForceMode.VelocityChange);
            if (damage)
                TakeHit(null, DamageType.Blunt, false);
        }

        public bool BlockEffects()
        {
            return false;
        }
    }
}
