// Stand-in for UnityEngine.EventSystems (uGUI): selection with select/deselect events; the input module's submit
// and click are host methods.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface ISelectHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler { void OnSubmit(BaseEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 delta { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        // Enabled event systems in the order they were enabled; the first is current.
        static readonly List<EventSystem> systems = new List<EventSystem>();
        static EventSystem() => Engine.onReset += systems.Clear;
        [NonSerialized] GameObject selected;
        [NonSerialized] internal bool selecting;

        public static EventSystem current => systems.Count > 0 ? systems[0] : null;
        public GameObject currentSelectedGameObject => selected;

        void OnEnable() => systems.Add(this);
        void OnDisable() => systems.Remove(this);

        public void SetSelectedGameObject(GameObject go)
        {
            if (selecting) { Debug.LogError("Attempting to select " + go + " while already selecting an object."); return; }
            if (go == selected) return;
            selecting = true;
            var data = new BaseEventData(this);
            Execute<IDeselectHandler>(selected, h => h.OnDeselect(data));
            selected = go;
            Execute<ISelectHandler>(go, h => h.OnSelect(data));
            selecting = false;
        }

        // Sends to the object's active handlers (as ExecuteEvents); tells whether any took it.
        static bool Execute<T>(GameObject go, Action<T> call)
        {
            if (!go) return false;
            var handlers = go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
            foreach (var h in handlers) Engine.Guard(() => call(h));
            return handlers.Count > 0;
        }

        // ---- the host's part (stand-in only): what the input module would send ----
        // The submit button: OnSubmit on the selected object.
        public void Submit()
        {
            if (isActiveAndEnabled) Execute<ISubmitHandler>(selected, h => h.OnSubmit(new BaseEventData(this)));
        }
        // A pointer click on go: goes up to the first object with a click handler; blocked by a CanvasGroup that does
        // not block raycasts.
        public void Click(GameObject go)
        {
            if (!isActiveAndEnabled || go.GetComponentsInParent<CanvasGroup>().Any(g => g.enabled && !g.blocksRaycasts)) return;
            for (var t = go.transform; t && !Execute<IPointerClickHandler>(t.gameObject, h => h.OnPointerClick(new PointerEventData(this))); t = t.parent) { }
        }
    }
}
