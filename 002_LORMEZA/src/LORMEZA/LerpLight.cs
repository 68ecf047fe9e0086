/*
 * Persistent switch that drives a light between onIntensity and offIntensity, jumping instantly
 * when restoring state on scene load and tweening over tweenTime otherwise.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UIElements;

namespace LORMEZA
{
    public class LerpLight : PersistentSwitch
    {
        public Light dirLight;
        public float onIntensity = 1;
        public float offIntensity;
        public float tweenTime = 0.5f;

        public override void SetToSwitched(bool sceneLoad) {
            // Scene-load restores set the value directly so the light shows its saved state
            // without a visible fade.
            if (sceneLoad) {
                dirLight.intensity = onIntensity;
            } else {
                dirLight.DOIntensity(onIntensity, tweenTime);
            }
        }

        public override void SetToUnswitched(bool sceneLoad) {
            if (sceneLoad) {
                dirLight.intensity = offIntensity;
            } else {
                dirLight.DOIntensity(offIntensity, tweenTime);
            }
        }
    }
}
