/*
 * Runs a boss fight. After a falling entrance with a lantern slam, one coroutine loops through a
 * slam, a dash and a lantern throw, and a second drops lanterns or occasional enemies into the
 * arena on a fixed interval. Idle time between attacks scales with remaining health through a
 * curve, and the slam is only chosen when the player is within meleeRange. Update ends the fight
 * once health falls to 1: it sets the defeated flag both loops check, destroys the tracked spawned
 * and gate enemies, and fires onDefeat. A hit that leaves health at 5 lowers a gate and releases a
 * group of enemies.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA
{
    public class Lanternman : MonoBehaviour
    {
        public float lanternForce = 500.0f;
        public float lanternForceTime = 1.5f;
        public int fallingLanternCount = 10;

        public float startIdleTime = 2.0f;

        public Animator anim;
        public Rigidbody lantern1;
        public Rigidbody lantern2;
        public MMF_Player feedbacks;
        public BoxCollider jumpBounds;
        public Vector3 fallingLanternSpawnMin;
        public Vector3 fallingLanternSpawnMax;
        public GameObject fallingLanternPrefab;
        public GameObject fallingEnemy;

        /// <summary>
        /// Only enemies from the falling-lantern loop are recorded here so they can be destroyed on
        /// defeat; ordinary lanterns are not tracked.
        /// </summary>
        private List<GameObject> spawnedMonsters = new List<GameObject>();
        /// <summary>
        /// Sampled with health as a 0 to 1 fraction to scale startIdleTime; e.g. 5 of 10 HP
        /// evaluates the curve at 0.5, and a result of 0.5 gives a 1 s pause with the default 2 s.
        /// </summary>
        public AnimationCurve idleMultiplier;
        public Transform gate1;
        public GameObject[] gate1Enemies;
        /// <summary>
        /// Per spawn, the chance a falling enemy replaces a lantern; 0.1 makes about one spawn in
        /// ten an enemy.
        /// </summary>
        public float fallingEnemyChance = 0.1f;

        public float meleeRange = 6.0f;

        public Collider dashCollider;
        public Collider lantern1Collider;
        public Collider lantern2Collider;

        public float throwSpeed = 5.0f;
        public StraightProjectile thrownLantern1;
        public StraightProjectile thrownLantern2;

        public UnityEvent onDefeat;

        public Chara chara;

        public float groundHeight = 1.0f;
        public float fallTime = 1.0f;

        Vector3 startPos;

        public float timeBetweenLanterns = 8.0f;

        public float dashSpeed = 7.0f;

        public Renderer[] disableWhileThrowing;

        public Light[] lights;

        public AudioSource slamSfx;

        void Start()
        {
            startPos = transform.position;
            chara.onHit.AddListener(OnHit);

            StartCoroutine(DoActions());
            StartCoroutine(FallingLanterns());
        }

        /// <summary>
        /// One-way flag set by Update; DoActions and FallingLanterns test it after each wait and
        /// stop.
        /// </summary>
        bool defeated = false;

        // Update is called once per frame
        void Update()
        {
            // The fight ends at 1 HP, not 0, and the flag makes this block run once.
            if (!defeated && chara.currentHP <= 1)
            {
                chara.hittable = false;

                defeated = true;

                // Clear spawned monsters
                foreach (GameObject monster in spawnedMonsters)
                {
                    // Unity's null comparison also catches objects already destroyed, such as an
                    // enemy the player killed.
                    if (monster != null)
                    {
                        Destroy(monster);
                    }
                }
                // Clear spawned monsters
                foreach (GameObject monster in gate1Enemies)
                {
                    if (monster != null)
                    {
                        Destroy(monster);
                    }
                }

                onDefeat.Invoke();
            }
        }

        IEnumerator DoActions()
        {
            yield return Fall();

            int oldAttack = -1;
            while (!defeated)
            {
                // The cast makes the health ratio a float division rather than integer division.
                float startWaitTime = startIdleTime * idleMultiplier.Evaluate((float)chara.currentHP / chara.MaxHP);
                yield return new WaitForSeconds(startWaitTime);

                if (defeated)
                    break;

                // While restricted, the attack is skipped and oldAttack kept, so the loop just
                // waits another idle period.
                if (!chara.isRestricted)
                {
                    float dist = Vector3.Distance(transform.position, GameManager.instance.playerInst.transform.position);

                    int attack;
                    // The first attack may be any of three; afterwards only two choices remain,
                    // since the previous one is stepped over.
                    int numChoices = oldAttack == -1 ? 3 : 2;
                    // Out of range the slam (0) is never picked: the first roll gives dash (1) or
                    // throw (2), later rolls always give 1, and the repeat check below turns that
                    // into a throw after a dash.
                    if (dist > meleeRange)
                    {
                        // Only anim and dash
                        attack = Random.Range(1, numChoices);
                    }
                    else
                    {
                        // In range, a roll at or above oldAttack is bumped by one, so after a slam
                        // the pick is 1 or 2, after a dash 0 or 2, and after a throw 0 or 1.
                        attack = Random.Range(0, numChoices);
                        // Step past the previous attack so the other two are equally likely.
                        if (oldAttack != -1 && attack >= oldAttack)
                        {
                            attack++;
                        }
                    }

                    // Only the far-range roll can still equal the previous attack here.
                    if (attack == oldAttack)
                    {
                        attack++;
                    }
                    oldAttack = attack;

                    switch (attack)
                    {
                        case 0:
                            anim.SetTrigger("sideGroundSlam");
                            yield return AddLanternForce(lanternForceTime);
                            break;
                        case 1:
                            yield return Dash();
                            break;
                        case 2:
                            yield return ThrowLanterns();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the held lanterns, their lights and the listed renderers, fires two projectiles
        /// outward along the level direction from the boss to each lantern, and restores everything
        /// after 3 seconds.
        /// </summary>
        IEnumerator ThrowLanterns()
        {
            anim.SetTrigger("throw");

            yield return new WaitForSeconds(0.1f);

            GameObject l1 = lantern1.transform.parent.gameObject;
            GameObject l2 = lantern2.transform.parent.gameObject;

            foreach (Renderer rend in disableWhileThrowing)
            {
                rend.enabled = false;
            }

            foreach (Light light in lights)
            {
                light.enabled = false;
            }

            l1.SetActive(false);
            l2.SetActive(false);

            Vector3 dir1 = lantern1.transform.position - transform.position;
            Vector3 dir2 = lantern2.transform.position - transform.position;

            // Flattening before Normalize keeps the throw level; the projectiles start at height
            // 2.5, half a unit outward from each lantern.
            dir1.y = 0;
            dir2.y = 0;
            dir1.Normalize();
            dir2.Normalize();

            thrownLantern1.transform.position = new Vector3(lantern1.transform.position.x, 2.5f, lantern1.transform.position.z) + dir1 * 0.5f;
            thrownLantern2.transform.position = new Vector3(lantern2.transform.position.x, 2.5f, lantern2.transform.position.z) + dir2 * 0.5f;
            thrownLantern1.gameObject.SetActive(true);
            thrownLantern2.gameObject.SetActive(true);
            thrownLantern1.SetMotion(dir1 * throwSpeed);
            thrownLantern2.SetMotion(dir2 * throwSpeed);

            yield return new WaitForSeconds(3.0f);

            foreach (Renderer rend in disableWhileThrowing)
            {
                rend.enabled = true;
            }

            foreach (Light light in lights)
            {
                light.enabled = true;
            }

            thrownLantern1.gameObject.SetActive(false);
            thrownLantern2.gameObject.SetActive(false);
            l1.SetActive(true);
            l2.SetActive(true);
        }

        IEnumerator AddLanternForce(float time)
        {
            // Add force to the lanterns towards the back
            for (float i = 0; i < time; i += Time.deltaTime)
            {
                // Force grows with each lantern's offset from the boss and is scaled by frame
                // time; an offset of 2 with lanternForce 500 at 0.016 s adds 16.
                Vector3 delta = lantern1.transform.position - transform.position;
                lantern1.AddForce(delta * lanternForce * Time.deltaTime);

                delta = lantern2.transform.position - transform.position;
                lantern2.AddForce(delta * lanternForce * Time.deltaTime);

                // The lantern colliders are on only across the yield, one frame per step, and are
                // off once the loop ends.
                lantern1Collider.enabled = true;
                lantern2Collider.enabled = true;
                yield return null;
                lantern1Collider.enabled = false;
                lantern2Collider.enabled = false;
            }
        }

        IEnumerator Dash()
        {
            // Turn towards player
            Vector3 dest = GameManager.instance.playerInst.transform.position;
            // The target is read once; the dash then follows transform.forward after this 0.3 s
            // turn, so a player who moves is not tracked.
            transform.DOLookAt(dest, 0.3f);

            yield return new WaitForSeconds(0.5f);

            // Dash towards player
            chara.movement = transform.forward * dashSpeed;

            anim.SetLayerWeight(1, 1.0f);
            float timer = 0.0f;
            // Waits up to 3 s for the body to reach speed 2 before arming the hit collider, so a
            // slow start is not taken as having stopped.
            while (timer < 3.0f && chara.rb.linearVelocity.magnitude < 2.0f)
            {
                yield return new WaitForFixedUpdate();
                timer += Time.fixedDeltaTime;
            }


            // Only allow collision attacks when dashing towards the player
            dashCollider.gameObject.SetActive(true);

            float oldAcc = chara.accelerate;
            chara.accelerate = float.MaxValue; // So that it stops immediately at the wall

            // No time limit: the dash ends only when speed drops to 1 or below, such as on
            // reaching a wall.
            while (chara.rb.linearVelocity.magnitude > 1.0f)
            {
                yield return new WaitForFixedUpdate();
            }

            dashCollider.gameObject.SetActive(false);
            anim.SetLayerWeight(1, 0.0f);

            chara.movement = Vector3.zero;
            Vector3 lookTarget = new Vector3(startPos.x, transform.position.y, startPos.z);
            // The turn is skipped only when startPos x and z and the current height are all zero.
            if (lookTarget.magnitude > 0.0f)
            {
                transform.DOLookAt(lookTarget, 0.4f);
            }
            yield return new WaitForSeconds(0.5f);
            chara.accelerate = oldAcc;
        }

        IEnumerator FallingLanterns()
        {
            while (!defeated)
            {
                // The first wave comes a full interval after Start, while the entrance and attacks
                // run alongside.
                yield return new WaitForSeconds(timeBetweenLanterns);

                if (defeated)
                {
                    yield break;
                }

                // Falling lanterns
                for (int i = 0; i < fallingLanternCount; i++)
                {
                    bool found = false;
                    Vector3 spawnPos = Vector3.zero;
                    // Up to 10 random points in the spawn box are tried; if all fail, this spawn
                    // is skipped, so a wave can hold fewer than fallingLanternCount items.
                    for (int j = 0; !found && j < 10; j++)
                    {
                        spawnPos = new Vector3(
                        Random.Range(fallingLanternSpawnMin.x, fallingLanternSpawnMax.x),
                        Random.Range(fallingLanternSpawnMin.y, fallingLanternSpawnMax.y),
                        Random.Range(fallingLanternSpawnMin.z, fallingLanternSpawnMax.z));

                        // A point is accepted only when no collider lies within 1.5 of its column
                        // at 2 above the boss's height and none within 0.9 of the point itself.
                        if (!Physics.CheckSphere(new Vector3(spawnPos.x, transform.position.y + 2.0f, spawnPos.z), 1.5f)
                            && !Physics.CheckSphere(spawnPos, 0.9f))
                        {
                            found = true;
                        }
                    }

                    if (found)
                    {
                        if (Random.value < fallingEnemyChance)
                        {
                            // Spawn enemy
                            GameObject spawned = Instantiate(fallingEnemy, spawnPos, Quaternion.identity);
                            spawnedMonsters.Add(spawned);
                        }
                        else
                        {
                            Instantiate(fallingLanternPrefab, spawnPos, Quaternion.identity);
                        }
                    }
                }
            }
        }
        
        IEnumerator Fall()
        {
            // The tween runs on its own; the slam starts 0.3 s into the 1 s descent.
            transform.DOMoveY(groundHeight, 1.0f).SetEase(Ease.InCubic);
            yield return new WaitForSeconds(0.3f);
            anim.SetTrigger("sideGroundSlam");
            yield return AddLanternForce(lanternForceTime);
        }

        /// <summary>
        /// Receives a message string; only slamLanterns plays the boss feedbacks, the GameManager
        /// shaker and the slam sound, and other messages are ignored.
        /// </summary>
        public void AnimEvent(string message)
        {
            if (message == "slamLanterns")
            {
                feedbacks.PlayFeedbacks();
                GameManager.instance.shaker.PlayFeedbacks();
                slamSfx.Play();
            }
        }

        void OnHit()
        {
            // Equality test: only a hit that leaves health reading exactly 5 when onHit fires
            // lowers the gate 2.9 units over 0.2 s and activates its enemies.
            if (chara.currentHP == 5)
            {
                gate1.DOMoveY(gate1.position.y - 2.9f, 0.2f);
                foreach (GameObject en in gate1Enemies)
                {
                    en.SetActive(true);
                }
            }
        }
    }
}
