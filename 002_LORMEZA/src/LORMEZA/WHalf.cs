/*
 * Makes a hitbox riding on a projectile bounce and deal damage. While set, OnTriggerEnter records
 * the nearest point on any solid collider it enters and damages that collider's root IDamageable.
 * The next FixedUpdate reflects the projectile away from the recorded point and stops new points
 * being recorded for nonBounceTime. Unset halts the projectile and disables this component.
 */
using UnityEngine;

namespace LORMEZA
{
    public class WHalf : MonoBehaviour
    {
        public StraightProjectile projectile;
        public DamageType damageType;
        public BoxCollider col;

        public float nonBounceTime = 0.1f;
        /// <summary>
        /// Pending bounce point; Vector3.zero means none.
        /// </summary>
        public Vector3 closestClosest = Vector3.zero;
        bool canBounce = true;
        float canBounceTimer = 0.0f;
        [System.NonSerialized]
        public Chara owner;
        bool isSet = false;

        public void Set(float speed)
        {
            // Launches along the object's local down axis.
            projectile.SetMotion(-transform.up * speed);
            col.enabled = true;
            isSet = true;
            projectile.enabled = true;
        }

        public void Unset()
        {
            projectile.velocity = Vector3.zero;
            col.enabled = false;
            isSet = false;
            enabled = false;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!isSet) return;

            // Trigger colliders never cause a bounce, and of several solid contacts before the
            // next FixedUpdate only the closest is kept.
            if (!other.isTrigger && canBounce)
            {
                Vector3 otherClosest = other.ClosestPoint(transform.position);
                if (Vector3.Distance(otherClosest, transform.position) < Vector3.Distance(closestClosest, transform.position))
                {
                    closestClosest = otherClosest;
                }
            }

            // Damage
            other.transform.root.GetComponent<IDamageable>()?.TakeHit(owner, damageType, other.isTrigger);
        }

        private void FixedUpdate()
        {
            if (!isSet) return;

            // Counts physics steps: with 0.1 s and a 0.02 s step, recording resumes after five
            // steps.
            if (!canBounce)
            {
                canBounceTimer += Time.deltaTime;
                if (canBounceTimer >= nonBounceTime)
                {
                    canBounceTimer = 0.0f;
                    canBounce = true;
                }
            }

            if (closestClosest != Vector3.zero)
            {
                // Unit vector from the contact point toward this object, passed to Reflect as the
                // surface normal.
                Vector3 direction = (transform.position - closestClosest).normalized;

                projectile.Reflect(direction);

                canBounce = false;

                closestClosest = Vector3.zero;
            }
        }
    }
}
