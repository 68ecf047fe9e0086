/*
 * Asset listing prefabs with drop chances; each entry is rolled on its own.
 */
using UnityEngine;

[CreateAssetMenu(fileName="LootTable", menuName = "Scriptable Objects/LootTable")]
public class LootTable : ScriptableObject {
	[System.Serializable]
	public struct LootChance {
		public GameObject prefab;
		public float chance;
	}

	public LootChance[] loot;

	public void SpawnLoot(Vector3 position) {
		foreach (LootChance lootItem in loot) {
			// With chance 0.25, an entry drops about a quarter of the time; with 0 it never drops.
			if (Random.value < lootItem.chance) {
				Instantiate(lootItem.prefab, position, Quaternion.identity);
			}
		}
	}
}
