/*
 * Picks one of three meshes and one of three materials from a seed built from the player's name,
 * so the same name gives the same look.
 */
using UnityEngine;

namespace LORMEZA {
	public class TriangleItem : MonoBehaviour {
		public Material[] matOptions;
		public Mesh[] meshOptions;
		public MeshFilter meshFilter;
		public MeshRenderer meshRenderer;

		void Start() {
			Random.InitState(GetNameNum(GameManager.instance.playerName));
			Set(Random.Range(0, 3), Random.Range(0, 3));
		}

		void Set(int mesh, int mat) {
			meshFilter.mesh = meshOptions[mesh];
			meshRenderer.material = matOptions[mat];
		}

		int GetNameNum(string name) {
			int total = 0;

			foreach (char c in name) {
				// This is a base-26 fold: "AB" gives 0 × 26 + 1 = 1. Long names wrap the int.
				total *= 26;
				total += (c - 'A');
			}

			return total;
		}
	}
}
