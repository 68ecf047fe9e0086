/*
 * Keeps a control legend matched to the player's input device, tweening its elements and
 * background between keyboard and gamepad layouts when InputIcons reports a device change. In
 * Start, each instance joins the static maps list and subscribes to onControlsChanged, and
 * OnDestroy undoes both. OnEnable rechecks the device each time the legend is shown. Set fills the
 * ability labels with single letters picked from a name.
 */
using System.Collections.Generic;
using DG.Tweening;
using LORMEZA;
using UnityEngine;
using UnityEngine.InputSystem;
using InputIcons;
using UnityEngine.UI;
using TMPro;
using UnityEngine.TextCore.Text;
/// <summary>
/// Pairs a moving object with one target transform per layout; only the targets' world positions
/// are used.
/// </summary>
[System.Serializable]
public class ButtonMapElement {
	public Transform ob;
	public Transform KeyboardPos;
	public Transform GamepadPos;
}
public class ButtonMap : MonoBehaviour {
	/// <summary>
	/// Every ButtonMap adds itself here in Start and leaves at destroy.
	/// </summary>
	public static List<ButtonMap> maps = new List<ButtonMap>();
	public TextMeshProUGUI actionBtn;
	public TextMeshProUGUI[] abilityBtns;
	public ButtonMapElement[] movingElements;
	public RectTransform bg;
	public RectTransform keyboardBg;
	public RectTransform gamepadBg;
	public float transitionTime = 0.5f;
	/// <summary>
	/// Starts true, so a first call that reports a keyboard animates nothing; tweens run only when
	/// this flag changes.
	/// </summary>
	private bool keyboard = true;

	void Start() {
		maps.Add(this);
		InputIconsManagerSO.onControlsChanged += CheckKeyboardSwitch;
	}

	/// <summary>
	/// Each quickActions entry indexes into name: "ABC" with {2, 5} shows "C" and then a blank,
	/// because 5 is past the end. abilityBtns needs at least as many labels as quickActions has
	/// entries.
	/// </summary>
	public void Set(string name, int[] quickActions) {
		for (int i = 0; i < quickActions.Length; i++) {
			if (quickActions[i] < name.Length) {
				abilityBtns[i].SetText(name[quickActions[i]].ToString());
			} else {
				abilityBtns[i].SetText("");
			}
		}
	}
	
	public void SetInteractContext(string context) {
        actionBtn.SetText(context);
	}

    void OnEnable()
    {
	    CheckKeyboardSwitch(null);
    }

    void OnDestroy() {
		maps.Remove(this);
		InputIconsManagerSO.onControlsChanged -= CheckKeyboardSwitch;
	}

	/// <summary>
	/// Does nothing while forced glyphs are on in the settings; with no current device it falls
	/// back to the keyboard layout.
	/// </summary>
	void CheckKeyboardSwitch(InputDevice inputDevice) {
		if (gameObject == null || GameManager.instance.ui.settings.forceGlyphs.isOn) {
			return;
		}
		bool shouldBeKeyboard = (InputIconsManagerSO.GetCurrentInputDevice() == null || InputIconsManagerSO.CurrentInputDeviceIsKeyboard());
		UpdateKeyboardState(shouldBeKeyboard);
	}

	/// <summary>
	/// SetUpdate(true) runs the tweens on unscaled time, so they still move while timeScale is
	/// zero.
	/// </summary>
	public void UpdateKeyboardState(bool isKeyboard) {
		if (isKeyboard && !keyboard) {
			foreach (ButtonMapElement element in movingElements) {
				if (element != null && element.ob != null && element.KeyboardPos != null) {
					element.ob.DOMove(element.KeyboardPos.position, transitionTime).SetUpdate(true);
				}
			}

			if (bg != null && keyboardBg != null){
				bg.DOSizeDelta(keyboardBg.sizeDelta, transitionTime).SetUpdate(true);
				bg.DOMove(keyboardBg.position, transitionTime).SetUpdate(true);
			}
			
			keyboard = true;
		} else if (!isKeyboard && keyboard) {
			foreach (ButtonMapElement element in movingElements) {
				if (element != null && element.ob != null && element.GamepadPos != null) {
					element.ob.DOMove(element.GamepadPos.position, transitionTime).SetUpdate(true);
				}
			}

			if (bg != null && gamepadBg != null) {
				bg.DOSizeDelta(gamepadBg.sizeDelta, transitionTime).SetUpdate(true);
				bg.DOMove(gamepadBg.position, transitionTime).SetUpdate(true);
			}
			keyboard = false;
		}
	}

}
