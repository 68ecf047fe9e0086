/*
 * Drives a ground enemy that wanders at random until a PlayerController enters its trigger, then
 * chases it and attacks by growing, hovering and slamming down. Patrol and Chase are coroutines
 * swapped through currentAction, TryAggro is the only switch between them, and Chase runs until
 * the target is gone. The coroutine waits on currentState during the slam while outside calls move
 * it on: GotBig ends Growing and OnHitSomething ends Dropping. Walking comes from root motion that
 * OnAnimatorMove applies to the rigidbody, and two hits, or one Instant hit, kill it through
 * DoDamage.
 */
using DG.Tweening;
using MoreMountains.Feedbacks;
using System;
using System.Collections;
using UnityEngine;
using Yarn.Unity;

namespace LORMEZA
{
    /// <summary>
    /// Attack phases; Default covers patrolling, chasing outside a slam, and dying.
    /// </summary>
    enum DoombaState
    {
        Default,
        Growing,
        Hovering,
        Dropping,
        Dropped
    }

    public class Doomba : MonoBehaviour, IDamageable, IHoldable, IImpactable
    {
        //Config
        public bool canAttack = true;
        public Laser[] lasers;
        public SkinnedMeshRenderer rend;
        public Material damageMat;
        public MMF_Player feedbacks;
        public float turnInPlaceTime = 0.1f;
        public float crushAcceleration = 20.0f;
        public float hoverTime = 0.3f;
        public float afterDropTime = 1.0f;
        public GameObject damager;

        public BoxCollider patrolBounds;
        float walkTime = 2.0f;
        float idleTime = 2.0f;

        /// <summary>
        /// Turn rate in radians per second: 120 degrees is about 2.09, so a 0.02 s step turns at
        /// most about 2.4 degrees.
        /// </summary>
        public float maxTurn = (120.0f * Mathf.PI) / 180.0f;
        public float stopDistance = 2.0f;
        public float minTimeBetweenDrops = 2.0f;

        public Rigidbody rb;

        /// <summary>
        /// Hits left; each accepted hit removes one, so two ordinary hits kill.
        /// </summary>
        private int hp = 2;
        public LootTable loot;

        public MultiEventTrigger killTriggerEvent;
        Animator anim;

        /// <summary>
        /// Stays true for the 0.3 s damage flash and through the whole death delay; TakeHit ignores
        /// hits meanwhile, so hp cannot drop below zero.
        /// </summary>
        bool takingDamage;
        bool dead;

        public Collider footCollider;

        //Runtime
        Transform target;
        /// <summary>
        /// Coroutine to stop before another starts, so Patrol and Chase never run together.
        /// </summary>
        IEnumerator currentAction;
        DoombaState currentState = DoombaState.Default;

        /// <summary>
        /// Set by Restrict and Unrestrict; it zeroes the walk animation speed, which stops
        /// root-motion movement.
        /// </summary>
        bool restricted = false;

        void Start()
        {
            anim = GetComponent<Animator>();
            currentAction = Patrol();
            StartCoroutine(currentAction);

            killTriggerEvent?.Register();
        }

        /// <summary>
        /// DOTween turns the object to face lookPos, and waiting the same duration resumes the
        /// caller once the turn has finished.
        /// </summary>
        IEnumerator Turn(Vector3 lookPos)
        {
            transform.DODynamicLookAt(lookPos, turnInPlaceTime);
            yield return new WaitForSeconds(turnInPlaceTime);
            yield break;
        }

        /// <summary>
        /// Each cycle picks a random flat unit direction, retrying once per frame until the point
        /// one unit that way lies inside patrolBounds. It then turns that way, walks for up to
        /// walkTime and idles for idleTime. Without patrolBounds any direction is accepted.
        /// </summary>
        IEnumerator Patrol()
        {
            while (true)
            {
                Vector2 random2D = UnityEngine.Random.insideUnitCircle.normalized;
                Vector3 randomDir3D = new Vector3(random2D.x, 0, random2D.y);
                while (patrolBounds != null && !patrolBounds.bounds.Contains(transform.position + randomDir3D))
                {
                    random2D = UnityEngine.Random.insideUnitCircle.normalized;
                    randomDir3D = new Vector3(random2D.x, 0, random2D.y);
                    yield return null;
                }

                //Make start moving
                yield return Turn(transform.position + randomDir3D);
                // Movement is root motion, so this speed alone makes it walk; restricted is
                // checked only when a walk starts.
                anim.SetFloat("speed", restricted? 0: 0.5f);

                float timer = 0.0f;
                // The walk ends early once the point one unit ahead leaves the bounds.
                while (timer < walkTime && (patrolBounds == null || patrolBounds.bounds.Contains(transform.position + transform.forward)))
                {
                    timer += Time.deltaTime;
                    yield return null;
                }
                //Stop moving
                anim.SetFloat("speed", 0);
                yield return new WaitForSeconds(idleTime);
            }
        }

        /// <summary>
        /// Each fixed step turns toward the target on the XZ plane, then either walks or performs a
        /// full slam. A slam happens only within stopDistance and after at least
        /// minTimeBetweenDrops of walking since the chase began or since the last slam, so a player
        /// met at close range is still followed for 2 s before the first slam.
        /// </summary>
        IEnumerator Chase()
        {
            float timer = 0.0f;
            // Destroyed transforms compare equal to null in Unity, so the chase ends when the
            // target object is gone.
            while (target != null)
            {
                Vector3 lookTargetWithoutY = new Vector3(target.position.x, transform.position.y, target.position.z);

                // A magnitude delta of zero keeps dir a unit vector while limiting the turn to
                // maxTurn times the step time.
                Vector3 dir = Vector3.RotateTowards(transform.forward, lookTargetWithoutY - transform.position, maxTurn * Time.deltaTime, 0.0f);

                transform.LookAt(transform.position + dir);

                if (timer < minTimeBetweenDrops || Vector3.Distance(transform.position, target.position) > stopDistance)
                {
                    // Holds still, checking again each fixed step until Unrestrict is called.
                    while (restricted)
                    {
                        anim.SetFloat("speed", 0);
                        yield return new WaitForFixedUpdate();
                    }

                    anim.SetFloat("speed", 1);
                    // Counts walking time only and is reset after each slam.
                    timer += Time.deltaTime;
                }
                else
                {
                    //Grow and prepare to drop
                    anim.SetBool("attack", true);

                    // Off for the whole attack and back on at the end, or in DoDamage if it dies
                    // mid-attack.
                    footCollider.enabled = false;

                    //1. Grow
                    currentState = DoombaState.Growing;
                    rb.useGravity = false;
                    // Waits for GotBig to end this phase; gravity stays off through growing and
                    // hovering.
                    while(currentState == DoombaState.Growing)
                    {
                        yield return new WaitForFixedUpdate();
                    }

                    //2. Hover
                    currentState = DoombaState.Hovering;
                    float t = 0;
                    while (t < hoverTime)
                    {
                        yield return new WaitForFixedUpdate();
                        t += Time.deltaTime;
                    }

                    //3. Drop
                    rb.useGravity = true;
                    currentState = DoombaState.Dropping;
                    while (currentState == DoombaState.Dropping)
                    {
                        damager.SetActive(true);
                        // Extra downward velocity change each step: 20 times a 0.02 s step adds
                        // 0.4 units per second.
                        rb.AddForce(Vector3.down * crushAcceleration * Time.deltaTime, ForceMode.VelocityChange);
                        yield return new WaitForFixedUpdate();

                        // A vertical velocity that is no longer negative means it has stopped or
                        // bounced, which ends the drop even if OnHitSomething is never called.
                        if(rb.linearVelocity.y >= 0)
                        {
                            break;
                        }
                    }

                    feedbacks.PlayFeedbacks();
                    damager.SetActive(false);

                    //4. Wait after drop
                    t = 0;
                    // Keeps adding downward velocity for afterDropTime before returning to
                    // Default.
                    while (t < afterDropTime)
                    {
                        rb.AddForce(Vector3.down * crushAcceleration * Time.deltaTime, ForceMode.VelocityChange);
                        yield return new WaitForFixedUpdate();

                        t += Time.deltaTime;
                    }

                    currentState = DoombaState.Default;

                    footCollider.enabled = true;

                    //reset
                    anim.SetBool("attack", false);

                    timer = 0.0f;
                }

                yield return new WaitForFixedUpdate();
            }
        }

        /// <summary>
        /// Called each physics step while a collider stays inside a trigger on this object;
        /// TryAggro filters for the player.
        /// </summary>
        void OnTriggerStay(Collider other)
        {
            TryAggro(other.gameObject);
        }

        /// <summary>
        /// Starts a chase only if attacking is allowed, it is alive and it has no target yet, so
        /// the first PlayerController found stays the target.
        /// </summary>
        void TryAggro(GameObject ob)
        {
            if (canAttack && !dead && target == null)
            {
                if (ob.GetComponent<PlayerController>())
                {
                    StopCoroutine(currentAction);
                    target = ob.transform;
                    currentAction = Chase();
                    StartCoroutine(currentAction);
                }
            }
        }

        /// <summary>
        /// Dialogue command: sets canAttack and at once tries to aggro on the game's player
        /// instance, wherever that player is.
        /// </summary>
        [YarnCommand("setViolence")]
        public void setViolence(bool canAttack, bool aggro)
        {
            this.canAttack = canAttack;
            TryAggro(GameManager.instance.playerInst.gameObject);
        }

        /// <summary>
        /// Ignores hits during the damage window and hits reported on trigger colliders; a hit with
        /// a known attacker also aggros on that attacker's root object.
        /// </summary>
        public void TakeHit(Chara damager, DamageType damageType, bool trigger)
        {
            if(!takingDamage && !trigger)
            {
                StartCoroutine(DoDamage(damageType));

                //Angry at the attacker
                if(damager != null)
                {
                    TryAggro(damager.transform.root.gameObject);
                }
            }
        }

        IEnumerator DoDamage(DamageType damageType)
        {
            takingDamage = true;

            // rend.material returns this renderer's own material instance, which is put back after
            // the flash.
            Material oldMat = rend.material;
            rend.material = damageMat;

            hp--;

            if(damageType == DamageType.Instant)
            {
                hp = 0;
            }

            // Death stops the running coroutine, plays the die trigger and fulfils the kill event,
            // then after one second spawns loot and a poof and destroys the object. The coroutine
            // stops with the object, so the restore below runs only for hits that did not kill.
            if (hp == 0)
            {
                dead = true;
                anim.animatePhysics = false;

                StopCoroutine(currentAction);
                // Undo what an interrupted attack left on.
                damager.SetActive(false);
                rb.useGravity = true;
                footCollider.enabled = true;

                anim.SetTrigger("die");

                killTriggerEvent?.Fulfill();

                yield return new WaitForSeconds(1.0f);

                if(loot!= null)
                    loot.SpawnLoot(transform.position); // Loot belongs to enemy

                VFXManager.instance.MonsterPoofAt(transform.position);

                Destroy(gameObject);
            }

            // Length of the damage flash and of the window in which TakeHit ignores new hits.
            yield return new WaitForSeconds(0.3f);

            rend.material = oldMat;

            takingDamage = false;
        }

        public void Restrict()
        {
            restricted = true;
        }

        public void Unrestrict()
        {
            restricted = false;
        }

        /// <summary>
        /// Ends the Dropping phase when called during it; other states are left unchanged.
        /// </summary>
        public void OnHitSomething()
        {
            if(currentState == DoombaState.Dropping)
            {
                currentState = DoombaState.Dropped;
            }
        }

        /// <summary>
        /// Moves the rigidbody by the animator's root-motion displacement, except while dropping,
        /// when forces move it, and after death.
        /// </summary>
        private void OnAnimatorMove()
        {
            if (!dead && currentState != DoombaState.Dropping && rb != null && anim != null)
            {
                rb.MovePosition(rb.position + anim.deltaPosition);
            }
        }

        /// <summary>
        /// Ends Growing so Chase moves on to hovering; calls in any other state change nothing.
        /// </summary>
        public void GotBig(int x)
        {
            if (currentState == DoombaState.Growing)
            {
                currentState = DoombaState.Hovering;
            }
        }

        /// <summary>
        /// No knockback or damage while Growing. Otherwise it flips any downward push upward,
        /// applies twice force as a velocity change and, by default, counts as a Blunt hit.
        /// </summary>
        public void AddImpact(Vector3 dir, float force, bool damage = true)
        {
            if (currentState != DoombaState.Growing)
            {
                dir.Normalize();
                if (dir.y < 0) dir.y = -dir.y; // reflect down forces on the Y axis
                rb.AddForce(dir.normalized * force * 2f, ForceMode.VelocityChange);

                if (damage)
                {
                    TakeHit(null, DamageType.Blunt, false);
                }
            }
        }
        public bool BlockEffects() { return false; }
    }
}
