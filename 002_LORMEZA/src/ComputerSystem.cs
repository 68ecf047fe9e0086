/*
 * Runs an in-game desktop. Activate switches to its camera, event system and virtual mouse, hides
 * the main UI, blocks the player and listens for the Menu action. That action calls Deactivate,
 * which reverses each step. AddWindow brings an open copy of a window to the front rather than
 * opening a second one. RemoveWindow forgets a window and destroys it.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using LORMEZA;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ComputerSystem : MonoBehaviour {
	public RectTransform windowHolder;
	public CinemachineVirtualCamera virtualCamera;
	public CustomVirtualMouseInput customMouse;
	public Vector2 randomOffset = new Vector2(200f, 100f);
	private PlayerActions playerActions;
	public EventSystem eventSystem;
	private List<DragWindow> windows = new List<DragWindow>();

	private void Awake() {
		eventSystem.enabled = false;
		playerActions = new PlayerActions();
	}

	public void AddWindow(DragWindow window) {
		// Instantiated copies get "(Clone)" appended to their name, so stripping it lets an open
		// copy match the prefab's name.
		DragWindow existingWindow = windows.Where(x => x.name.Replace("(Clone)", "").Trim() == window.name).FirstOrDefault(); 
		if (existingWindow != null) {
			existingWindow.transform.SetAsLastSibling();
			return;
		}
		DragWindow newWindow = Instantiate(window, windowHolder);
		newWindow.computerSystem = this;
		// Scatters each new window by up to randomOffset on each axis, ±200 by ±100 at the
		// defaults.
		newWindow.GetComponent<RectTransform>().anchoredPosition += new Vector2(
			Random.Range(-randomOffset.x, randomOffset.x), Random.Range(-randomOffset.y, randomOffset.y));
		windows.Add(newWindow);
	}

	public void RemoveWindow(DragWindow window) {
		windows.Remove(window);
		Destroy(window.gameObject);
	}

	public void Activate() {
		virtualCamera.Priority = 10;
		GameManager.instance.eventSystem.enabled = false;
		eventSystem.enabled = true;
		GameManager.instance.playerInst.SetBlock(this, true);
		customMouse.enabled = true;
		GameManager.instance.ui.gameObject.SetActive(false);
		playerActions.Gameplay.Enable();
		// Activate and Deactivate must alternate, because each subscription here is removed only
		// once in Deactivate.
		playerActions.Gameplay.Menu.started += Deactivate;
	}

	public void Deactivate(InputAction.CallbackContext ctx) {
		virtualCamera.Priority = 0;
		eventSystem.enabled = false;
		GameManager.instance.eventSystem.enabled = true;
		GameManager.instance.playerInst.SetBlock(this, false);
		customMouse.enabled = false;
		GameManager.instance.ui.gameObject.SetActive(true);
		playerActions.Gameplay.Menu.started -= Deactivate;
		playerActions.Gameplay.Disable();
	}
}
