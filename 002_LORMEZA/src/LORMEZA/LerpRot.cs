/*
 * Persistent switch that turns its object by lerpAmount Euler degrees when switched and back to
 * the first recorded rotation when unswitched, instantly on scene load and tweened otherwise.
 */
using UnityEngine;
using UnityEngine.UIElements;
using DG.Tweening;

namespace LORMEZA
{
    public class LerpRot : PersistentSwitch
    {
        public Vector3 lerpAmount;
        public float lerpTime;
        private Quaternion? startRot;

        public override void SetToSwitched(bool sceneLoad) {
            if (startRot == null) {
                startRot = transform.rotation;
            }
            if (sceneLoad) {
                // Multiplying on the right applies the turn about the object's own axes, so (0,
                // 90, 0) turns it 90 degrees around its local up.
                transform.rotation *= Quaternion.Euler(lerpAmount);
            } else {
                Quaternion newRot = transform.rotation * Quaternion.Euler(lerpAmount);
                transform.DORotateQuaternion(newRot, lerpTime);
            }
        }

        public override void SetToUnswitched(bool sceneLoad) {
            if (startRot != null) {
                if (sceneLoad) {
                    transform.rotation = (Quaternion)startRot;
                } else {
                    transform.DORotateQuaternion((Quaternion)startRot, lerpTime);
                }
            }
        }
    }
}
