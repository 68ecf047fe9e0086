// Stand-in for InputIcons (InputIcons): the manager keeps the current device and the icon set shown; the host switches devices.
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using Icons = InputIcons.InputIconSetConfiguratorSO.InputIconsDevice;

namespace InputIcons
{
    public class InputIconSetConfiguratorSO : ScriptableObject
    {
        public enum InputIconsDevice { KEYBOARD, GAMEPAD }
    }

    public class InputIconsManagerSO : ScriptableObject
    {
        static InputDevice device;
        static bool updating = true;
        public static Icons displayedIcons { get; private set; }
        public static event Action<InputDevice> onControlsChanged;

        static InputIconsManagerSO() => Engine.onReset += () =>
        {
            device = null; updating = true; displayedIcons = Icons.KEYBOARD; onControlsChanged = null;
        };

        public static InputDevice GetCurrentInputDevice() => device;
        public static bool CurrentInputDeviceIsKeyboard() => device is Keyboard;
        public static void StopUpdatingIconsBehaviour() => updating = false;
        public static void StartUpdatingIconsBehaviour() => updating = true;
        public static void SetDeviceAndRefreshDisplayedIcons(InputDevice d)
        {
            device = d;
            displayedIcons = d is Gamepad ? Icons.GAMEPAD : Icons.KEYBOARD;
        }
        public static void SetDeviceAndRefreshDisplayedIcons(Icons icons) => displayedIcons = icons;

        // Host's part: the player switches to another device; the icons follow unless stopped; onControlsChanged is raised.
        public static void SwitchDevice(InputDevice d)
        {
            if (updating) SetDeviceAndRefreshDisplayedIcons(d); else device = d;
            if (onControlsChanged != null) Engine.Guard(() => onControlsChanged(d));
        }
    }
}
