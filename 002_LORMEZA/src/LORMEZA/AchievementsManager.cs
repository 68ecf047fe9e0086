/*
 * Unlocks Steam achievements through SteamUserStats, mapping each AchievementType to a Steam id
 * and committing changes with StoreStats. Unlocks only work after Start has set the shared static
 * flag. A fresh unlock also briefly turns every character's head toward achievementPos.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;

namespace LORMEZA
{
    public class AchievementsManager : MonoBehaviour
    {
        public bool clearOnStart;
        public Transform achievementPos;
        public GenericDictionary<AchievementType, string> steamAchievementId = new GenericDictionary<AchievementType, string>();
        /// <summary>
        /// Static and shared by all instances; until some Start sets it, every unlock request is
        /// dropped.
        /// </summary>
        public static bool achievementsInitialized;

        private void Start() {
            achievementsInitialized = true;
            if (clearOnStart) {
                Clear();
            }
        }

        public void Clear() {
            foreach (string id in steamAchievementId.Values) {
                SteamUserStats.ClearAchievement(id);
            }
            SteamUserStats.StoreStats();
        }

        public void TryUnlock(AchievementType achievement) {
            // Types with no mapped id are ignored.
            if (steamAchievementId.ContainsKey(achievement)) {
                TryUnlock(steamAchievementId[achievement]);
            }
        }

        /// <summary>
        /// Unlocks once; an achievement already unlocked changes nothing.
        /// </summary>
        public void TryUnlock(string id) {
            // A false result from GetAchievement, such as for an unknown id, also skips the unlock
            // and the head-turn.
            if (achievementsInitialized && SteamUserStats.GetAchievement(id, out bool achieved) && !achieved) {
                SteamUserStats.SetAchievement(id);
                SteamUserStats.StoreStats();
                StartCoroutine(LookAtAchievement());
            }
        }

        /// <summary>
        /// The character list is captured once, so characters spawned during the 0.5 s delay or the
        /// 1.5 s hold are not turned.
        /// </summary>
        private IEnumerator LookAtAchievement() {
            yield return new WaitForSeconds(0.5f);
            Chara[] charas = FindObjectsByType<Chara>(FindObjectsSortMode.None);
            foreach (Chara c in charas) {
                if (c.headLook != null) {
                    c.headLook.SetManualLookChara(achievementPos);
                }
            }

            yield return new WaitForSeconds(1.5f);

            foreach (Chara c in charas) {
                // Skips characters destroyed during the hold.
                if (c != null && c.headLook != null) {
                    c.headLook.StopManualLookChara();
                }
            }
        }

        public Item[] weirdItems;

        public void CheckItemBasedAchievements(ItemInstance item) {
            string tvn = "$datagaveFrenkFirstTriangles";
            if (GameManager.instance.sharedData.items.ContainsKey("triangle")) {
                Item triangleItem = GameManager.instance.sharedData.items["triangle"];
                if (item.item == triangleItem) {
                    // Unlocks when the dialogue variable is true and HasItem passes with count 1,
                    // or when HasItem passes with count 4 whatever the variable.
                    if ((GameManager.instance.dialogueRunner.VariableStorage.TryGetValue(tvn, out bool gaveFrenk) && gaveFrenk && GameManager.instance.playerData.HasItem(triangleItem, 1))
                        || GameManager.instance.playerData.HasItem(triangleItem, 4)) {
                        TryUnlock(AchievementType.FourthTriangle);
                    }
                }
            }


            if (weirdItems.Contains(item.item)) {
                TryUnlock(AchievementType.Weird);
            }
        }
    }
}
