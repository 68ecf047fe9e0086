/*
 * A hit moves the target from idle (0) to pending (1) and asks its registered group to check
 * completion. It reverts to idle after pendingTime unless Complete set it to 2 in the meantime.
 * Impacts count as hits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LORMEZA {
	public class Target : MonoBehaviour, IDamageable, IImpactable {
		public float pendingTime = 2;

		public MeshRenderer targetRend;
		public Material normalMat;
		public Material pendingMat;
		public Material completeMat;

		int hitState = 0;
		TargetGroup group;

		public void RegisterToGroup(TargetGroup group) {
			this.group = group;
		}

		public void ResetState() {
			hitState = 0;
			targetRend.material = normalMat;
		}

		public void Complete() {
			hitState = 2;
			targetRend.material = completeMat;
		}

		public void TakeHit(Chara damager, DamageType damageType, bool trigger) {
			if (hitState == 0) {
				hitState = 1;
				targetRend.material = pendingMat;
				StartCoroutine(StartReset());
				// RegisterToGroup must have been called first. The target already reports pending
				// when the group checks.
				group.CheckComplete();
			}
		}

		public bool IsPending() {
			return hitState == 1;
		}

		IEnumerator StartReset() {
			yield return new WaitForSeconds(pendingTime);
			if (hitState == 1) {
				ResetState();
			}
		}

		public bool BlockEffects() {
			return true;
		}

		public void AddImpact(Vector3 dir, float force, bool damage = true) {
			TakeHit(null, DamageType.None, false);
		}
	}
}
