// Stand-in for the Unity Input System (UnityEngine.InputSystem): devices; the host types on the keyboard.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputDevice { }

    // A device the host can hand to InputIcons (new Gamepad()).
    public class Gamepad : InputDevice { }

    public class Keyboard : InputDevice
    {
        static Keyboard() => Engine.onReset += () => current = new Keyboard();
        public static Keyboard current { get; private set; } = new Keyboard();
        public event Action<char> onTextInput;
        public ButtonControl anyKey { get; } = new ButtonControl();

        // Host's part: a key is typed: onTextInput gets the character, then the key is released (anyKey).
        public static void Type(char c)
        {
            var k = current;
            if (k.onTextInput != null) Engine.Guard(() => k.onTextInput(c));
            k.anyKey.releaseFrame = InputAction.ThisFrame;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal int releaseFrame = -1;
        public bool wasReleasedThisFrame => releaseFrame == InputAction.ThisFrame;
    }
}
