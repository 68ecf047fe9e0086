/*
 * Each frame counts lit lanterns, unlocks the LightEntrance achievement the first time all are on,
 * and scales the lights with the fraction lit.
 */
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA
{
    public class LanternGroupChecker : MonoBehaviour
    {
        public Lantern[] lanterns;
        public Light[] lights;

        public float minIntensity = 1;
        public float maxIntensity = 45;

        private bool achieved;

        private void Update() {
            int onCount = 0;
            foreach (var lantern in lanterns) {
                if (lantern.on) {
                    onCount++;
                }
            }

            // achieved limits this to one request per component.
            if (!achieved && onCount == lanterns.Length) {
                achieved = true;
                GameManager.instance.achievementManager.TryUnlock(AchievementType.LightEntrance);
            }

            foreach (var light in lights) {
                // Example: 2 of 4 lit with the defaults 1 and 45 gives 1 + 0.5 × 44 = 23.
                light.intensity = Mathf.Lerp(minIntensity, maxIntensity, (float)onCount / lanterns.Length);
            }
        }
    }
}
