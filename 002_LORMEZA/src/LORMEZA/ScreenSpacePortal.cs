/*
 * Opens or closes a portal by tweening the _Threshold float on the other room plane's material to
 * maxThreshold or to 0 with an InOutCubic ease. GameManager's doingSpecialAction stays set for
 * openingTime plus timeAfterOpening, which is 1.5 seconds by default.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace LORMEZA
{
    public class ScreenSpacePortal : MonoBehaviour
    {
        public Renderer otherRoomPlane;
        public float maxThreshold = 0.84f;
        public float openingTime = 1f;
        public float timeAfterOpening = 0.5f;

        public void OpenPortal()
        {
            StartCoroutine(DoPortalEffect());
        }

        private IEnumerator DoPortalEffect(bool close = false)
        {
            GameManager.instance.doingSpecialAction = true;
            // Renderer.material gives this renderer its own material instance, so other objects
            // sharing the material are not changed.
            otherRoomPlane.material.DOFloat(close ? 0f : maxThreshold, "_Threshold", openingTime).SetEase(Ease.InOutCubic);
            yield return new WaitForSeconds(openingTime);
            yield return new WaitForSeconds(timeAfterOpening);
            GameManager.instance.doingSpecialAction = false;
        }

        public void ClosePortal()
        {
            StartCoroutine(DoPortalEffect(true));
        }
    }
}
