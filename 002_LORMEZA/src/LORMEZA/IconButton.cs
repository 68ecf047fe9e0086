/*
 * Selecting the button starts DOTween scale and colour tweens on the icon and, if one is set, the
 * glow, and shows the label. Deselecting reverses them. Every tween uses SetUpdate(true), so they
 * run on unscaled time and still animate when Time.timeScale is 0. OnDisable snaps the icon back
 * to full size, so a button hidden while selected doesn't come back enlarged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DG.Tweening;

namespace LORMEZA
{
    /// <summary>
    /// A Selectable that scales its icon and glow when selected and fires onPress on both click and
    /// submit while it is active and interactable.
    /// </summary>
    public class IconButton : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public GameObject label;
        public Transform icon;
        public Image glow;
        public float selectScale = 1.2f;
        public float lerpTime = 0.4f;
        public UnityEvent onPress;

        public void OnPointerClick(PointerEventData eventData)
        {
            // A disabled or non-interactable button ignores clicks even if it still receives the
            // event.
            if (isActiveAndEnabled && IsInteractable()) onPress.Invoke();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) onPress.Invoke();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            icon.DOScale(selectScale, lerpTime).SetUpdate(true);
            // The null-conditionals let the button work in scenes with no GameManager or no nav
            // sound.
            GameManager.instance?.navSound?.Play();

            if (glow != null)
            {
                glow.transform.DOScale(selectScale, lerpTime).SetUpdate(true);
                glow.DOColor(Color.white, lerpTime).SetUpdate(true);
            }
            if (label != null) label.SetActive(true);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            icon.DOScale(1, lerpTime).SetUpdate(true);

            if (glow != null)
            {
                glow.transform.DOScale(1, lerpTime).SetUpdate(true);
                // Only the alpha fades to 0, so the glow stays white and fades in cleanly on the
                // next select.
                glow.DOColor(new Color(1, 1, 1, 0), lerpTime).SetUpdate(true);
            }
            if (label != null) label.SetActive(false);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            icon.localScale = Vector3.one;
        }
    }
}
