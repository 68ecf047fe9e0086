/*
 * Cuts grass on slash hits: it drops loot, swaps to a non-swaying material, explodes the mesh and
 * deactivates the exploder, so later hits do nothing.
 */
using UnityEngine;

namespace LORMEZA {
	public class TallGrass : MonoBehaviour, IDamageable {
		public MeshExploder exploder;
		public Material noSwayMat;
		public MeshRenderer rend;
		public LootTable loot;

		public void TakeHit(Chara damager, DamageType damageType, bool trigger) {
			if (exploder.gameObject.activeSelf && damageType == DamageType.Slash) {
				loot.SpawnLoot(transform.position);
				rend.material = noSwayMat;
				exploder.Explode();
				exploder.gameObject.SetActive(false);
			}
		}

		public bool BlockEffects() {
			return true;
		}
	}
}
