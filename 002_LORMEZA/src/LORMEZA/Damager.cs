using UnityEngine;

namespace LORMEZA
{
    /// <summary>
    /// While enabled, hits the IDamageable it touches, except its source's. The hit comes from the
    /// source's Chara with the damage type of the letter it belongs to (blunt otherwise).
    /// </summary>
    public class Damager : MonoBehaviour
    {
        public GameObject source;

        public static IDamageable FindDamageable(GameObject hit)
        {
            return hit.GetComponentInParent<IDamageable>();
        }

        private void OnTriggerEnter(Collider other)
        {
            Hit(other);
        }

        private void OnCollisionEnter(Collision collision)
        {
            Hit(collision.collider);
        }

        /// <summary>
        /// Unity sends contact messages to a disabled component too, so enabled is checked here.
        /// </summary>
        private void Hit(Collider other)
        {
            IDamageable damageable = FindDamageable(other.gameObject);
            if (!enabled || damageable == null || source != null && ((Component)damageable).gameObject == source)
                return;
            Letter letter = GetComponentInParent<Letter>();
            damageable.TakeHit(source != null ? source.GetComponent<Chara>() : null, letter != null ? letter.damageType : DamageType.Blunt, other.isTrigger);
        }
    }
}
