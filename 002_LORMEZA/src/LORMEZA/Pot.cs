/*
 * A breakable pot that breaks once on a strong enough collision, a hit or a damaging impact,
 * scattering its part rigidbodies, showing fx and spawning loot.
 */
using UnityEngine;

namespace LORMEZA
{
public class Pot : MonoBehaviour, IDamageable, IImpactable, IHoldable
    {
		public Rigidbody[] parts;
		public GameObject fx;
		public Rigidbody rb;
		public float explosionForce = 500f;
		public float breakImpulse = 1f;
		public LootTable loot;

		/// <summary>
		/// destroyed stops a second break when a collision and a hit both arrive before the
		/// deferred Destroy.
		/// </summary>
		bool destroyed;

		public void AddImpact(Vector3 dir, float force, bool damage = true)
		{
			rb.AddForce(dir * force, ForceMode.Impulse);

			if(damage)
			{
				TakeHit(null, DamageType.Instant, false);
			}
		}

		public void Restrict()
		{

		}

		public void TakeHit(Chara damager, DamageType damageType, bool trigger)
		{
			if(destroyed)
				return;

			destroyed = true;
			foreach(var part in parts)
			{
				part.transform.SetParent(null);
				part.gameObject.SetActive(true);

				// A radius of 0 applies the full explosion force whatever the distance from the
				// pot's centre. The parts were detached first so they outlive the pot, and they
				// are removed after 10 seconds.
				part.AddExplosionForce(explosionForce, transform.position, 0f);
				Destroy(part.gameObject, 10f);
			}


			fx.transform.SetParent(null);
			fx.SetActive(true);

			loot.SpawnLoot(transform.position);

			Destroy(fx, 10f);
			Destroy(gameObject);
		}

		public void Unrestrict()
		{
			
		}

		void OnCollisionEnter(Collision collision)
		{
			// Example: with breakImpulse 1, a collision impulse of 1.5 breaks the pot and 0.8 does
			// not.
			if(collision.impulse.magnitude > breakImpulse)
			{
				TakeHit(null, DamageType.Blunt, false);
			}
		}

		public bool BlockEffects()
		{
			return false;
		}
    }
}
