/*
 * Drags a window by its header. The pointer delta is scaled from the virtual mouse's size to a
 * 1920×1080 reference and added to the window's anchored position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragWindowHeader : MonoBehaviour, IDragHandler {
	public DragWindow window;
	public void OnDrag(PointerEventData data) {
		SetDraggedPosition(data);
	}

	private void SetDraggedPosition(PointerEventData data) {
		window.GetComponent<RectTransform>().anchoredPosition +=
			new Vector2(
				data.delta.x * (1920f / CustomVirtualMouseInput.size.x),
				data.delta.y * (1080f / CustomVirtualMouseInput.size.y));
	}
}
