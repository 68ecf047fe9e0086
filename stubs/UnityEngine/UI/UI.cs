// Stand-in for UnityEngine.UI (uGUI): widgets keep their state and fire their events (no layout or drawing).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public float scaleFactor = 1;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true;
    }

    [Serializable] public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }
        public Mode mode;
        public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
    }

    public class Selectable : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        bool m_Interactable = true;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                m_Interactable = value;
                var es = EventSystem.current;
                if (!value && es && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }
        // Interactable itself and under no CanvasGroup that turns interaction off.
        public bool IsInteractable() => m_Interactable && !GetComponentsInParent<CanvasGroup>().Any(g => g.enabled && !g.interactable);

        public void Select()
        {
            var es = EventSystem.current;
            if (es && !es.selecting) es.SetSelectedGameObject(gameObject);
        }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
        protected virtual void OnDisable() { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        void Press() { if (isActiveAndEnabled && IsInteractable()) onClick.Invoke(); }
        public void OnPointerClick(PointerEventData eventData) => Press();
        public void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn
        {
            get => m_IsOn;
            set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
        }
        void Press() { if (isActiveAndEnabled && IsInteractable()) isOn = !isOn; }
        public void OnPointerClick(PointerEventData eventData) => Press();
        public void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float m_Value;
        /// <summary>
        /// Changing these limits leaves the current value as it is and fires nothing, whereas
        /// Unity's minValue and maxValue setters re-clamp the value.
        /// </summary>
        public float minValue = 0, maxValue = 1;
        public SliderEvent onValueChanged = new SliderEvent();
        public float value
        {
            get => m_Value;
            set
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
    }
    public class VerticalLayoutGroup : LayoutGroup { }
}
