/*
 * Fires a projectile on a fixed schedule while enabled. Restrict pauses the shots without
 * cancelling the schedule, and any hit destroys the turret unless immortal is set.
 */
using UnityEngine;

namespace LORMEZA
{
    public class Turret : MonoBehaviour, IDamageable, IHoldable
    {
        public float timeBetweenShots = 0.5f;
        /// <summary>
        /// Prefab cloned for each shot; its velocity magnitude sets the shot's speed.
        /// </summary>
        public StraightProjectile bullet;
        public Transform bulletSource;
        public float startDelay;

        public bool immortal;

        bool blocked = false;

        void OnEnable()
        {
            // Shoot is called by name every timeBetweenShots seconds after startDelay; renaming
            // Shoot silently stops firing. Changing the interval takes effect on the next enable.
            InvokeRepeating("Shoot", startDelay, timeBetweenShots);
        }

        void Shoot()
        {
            if (!blocked)
            {
                StraightProjectile newBullet = Instantiate(bullet, bulletSource.position, bulletSource.rotation);
                // Aims along the new bullet's forward, which matches bulletSource, and keeps the
                // prefab's speed.
                newBullet.SetMotion(newBullet.transform.forward * newBullet.velocity.magnitude);
                newBullet.source = gameObject;
            }
        }
        public void TakeHit(Chara damager, DamageType damageType, bool trigger)
        {
            if(!immortal)
                Destroy(gameObject);
        }

        public bool BlockEffects() { return false; }
        public void Restrict()
        {
            blocked = true;
        }

        public void Unrestrict()
        {
            blocked = false;
        }

        private void OnDisable()
        {
            // Pairs with the InvokeRepeating in OnEnable, so enabling again does not stack a
            // second schedule.
            CancelInvoke("Shoot");
        }
    }
}
