/*
 * Implements a spinning turret enemy on top of EnemyAI's action picking. Move starts a move
 * coroutine, replacing any running one: the turret spins and slides along a direction that turns a
 * fixed step each frame, both scaled by spinCurve. Meanwhile DoShots fires shotCount volleys, and
 * after idleTime it calls NextAction. Trigger contacts with solid non-character colliders are
 * gathered in closestClosest and turned into a reflection of the move direction in the next
 * Update. OutOfControl raises the speeds and disables shooting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LORMEZA
{
    public class TopTurret : EnemyAI
    {
        /// <summary>
        /// With the default curve, spin and speed start at 0 and reach their full values only as
        /// the move ends.
        /// </summary>
        public AnimationCurve spinCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

        [Header("TopTurret Settings")]
        public StraightProjectile bullet;
        public Transform[] cannons;

        public float moveMinTime = 2.0f;
        public float moveMaxTime = 4.0f;

        public float maxSpin = 400.0f;
        public Vector2 moveDir = Vector2.down;
        public float maxSpeed = 5.0f;
        public float turnSpeed = 30.0f;
        public int shotCount = 5;
        public float idleTime = 2.0f;

        private Coroutine currentMoveCoroutine;

        bool canShoot = true;

        private Vector3 currentMove;

        public void Move()
        {
            if (currentMoveCoroutine != null)
            {
                StopCoroutine(currentMoveCoroutine);
            }
            currentMoveCoroutine = StartCoroutine(MoveCoroutine());
        }

        IEnumerator MoveCoroutine()
        {
            float moveTime = Random.Range(moveMinTime, moveMaxTime);

            // moveDir maps x to x and y to z and is not normalized; Vector2.down gives (0, 0, -1),
            // and a longer vector moves faster.
            currentMove = new Vector3(moveDir.x, 0.0f, moveDir.y);

            Quaternion randTurn;
            if (Random.value > 0.5)
            {
                // Time.deltaTime is read once here, so the per-frame turn stays fixed for the
                // whole move; turnSpeed 30 with a 0.02 s first frame turns 0.6 degrees each frame.
                randTurn = Quaternion.Euler(0.0f, turnSpeed * Time.deltaTime, 0.0f);
            }
            else
            {
                randTurn = Quaternion.Euler(0.0f, -turnSpeed * Time.deltaTime, 0.0f);
            }

            // DoShots is a separate coroutine, so stopping currentMoveCoroutine in Move does not
            // cancel its remaining shots.
            StartCoroutine(DoShots(moveTime));
            for (float timer = 0.0f; timer < moveTime; timer += Time.deltaTime)
            {
                float t = timer / moveTime;

                // Turn
                transform.Rotate(Vector3.up * maxSpin * Time.deltaTime * spinCurve.Evaluate(t));
                // Move forward
                currentMove = randTurn * currentMove;
                transform.position += currentMove * Time.deltaTime * maxSpeed * spinCurve.Evaluate(t);
                yield return null;
            }

            yield return new WaitForSeconds(idleTime);

            NextAction();
        }

        public void Reflect(Vector3 normal)
        {
            // A purely vertical normal flattens to zero, and reflecting off a zero normal leaves
            // currentMove unchanged.
            normal = new Vector3(normal.x, 0.0f, normal.z).normalized;
            currentMove = Vector3.Reflect(currentMove, normal);
        }

        public void OutOfControl()
        {
            turnSpeed = 3000.0f;
            maxSpin = 1500.0f;
            maxSpeed = 30.0f;
            NextAction();
            // Shoot tests canShoot at firing time, so volleys already scheduled are suppressed
            // too.
            canShoot = false;
        }

        /// <summary>
        /// Vector3.zero means no pending contact, so a contact point exactly at the world origin is
        /// ignored.
        /// </summary>
        Vector3 closestClosest = Vector3.zero;

        private void OnTriggerEnter(Collider other)
        {
            if (!other.isTrigger && other.GetType() != typeof(MeshCollider) && !other.GetComponent<Chara>())
            {
                Vector3 closestPoint = other.ClosestPoint(transform.position);
                // Several contacts in one frame keep only the one nearest the turret.
                if (closestClosest == Vector3.zero || Vector3.Distance(closestPoint, transform.position) <
                    Vector3.Distance(closestClosest, transform.position))
                {
                    closestClosest = closestPoint;
                }
            }
        }

        private void Update()
        {
            if (closestClosest != Vector3.zero)
            {
                Vector3 normal = (transform.position - closestClosest).normalized;
                Reflect(normal);
                closestClosest = Vector3.zero;
            }
        }

        private void Shoot()
        {
            if (canShoot)
            {
                foreach (Transform barrelEnd in cannons)
                {
                    StraightProjectile projectile = Instantiate(bullet, barrelEnd.position, barrelEnd.rotation);
                    projectile.SetMotion(projectile.transform.forward * projectile.velocity.magnitude);
                    projectile.source = gameObject;
                }
            }
        }

        IEnumerator DoShots(float time)
        {
            // Dividing by shotCount + 1 spreads the shots evenly; a 3 s move with 5 shots fires
            // every 0.5 s, the last at 2.5 s.
            float timeBetweenShots = time / (shotCount + 1);
            for (int i = 0; i < shotCount; i++)
            {
                yield return new WaitForSeconds(timeBetweenShots);
                Shoot();
            }
        }
    }
}
