/*
 * Persistent switch that moves its object by lerpAmount when switched and back to its first
 * recorded position when unswitched. Switching during play tweens over lerpTime; with a
 * transitionCamera the move is shown through that camera while SetBlock is on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using DG.Tweening;
using Cinemachine;

namespace LORMEZA
{
    public class LerpPos : PersistentSwitch
    {
        public Vector3 lerpAmount;
        public float lerpTime;
        
        public CinemachineVirtualCamera transitionCamera;
        
        private Vector3? startPos;

        public override void SetToSwitched(bool sceneLoad) {
            // The start is recorded only on the first switch, so later switches offset from
            // wherever the object then is, and unswitching before any switch does nothing.
            if (startPos == null) {
                startPos = transform.position;
            }
            if (sceneLoad) {
                transform.position += lerpAmount;
            } else {
                if (transitionCamera == null) {
                    Vector3 newPos = transform.position + lerpAmount;
                    transform.DOMove(newPos, lerpTime);
                } else {
                    StartCoroutine(ObservedOpen());
                }
            }
        }

        private IEnumerator ObservedOpen() {
            GameManager.instance.SetBlock(true);
            yield return GameManager.CameraTo(transitionCamera.gameObject, 1, -1);
            // The target is computed after the camera move, from the position at that moment.
            Vector3 newPos = transform.position + lerpAmount;
            transform.DOMove(newPos, lerpTime);
            yield return new WaitForSeconds(lerpTime);
            yield return GameManager.CameraDefault(1);
            GameManager.instance.SetBlock(false);
        }

        public override void SetToUnswitched(bool sceneLoad) {
            if (startPos != null) {
                if (sceneLoad) {
                    transform.position = (Vector3)startPos;
                } else {
                    transform.DOMove((Vector3)startPos, lerpTime);
                }
            }
        }
    }
}
