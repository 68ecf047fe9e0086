// Stand-in for the Unity Input System (UnityEngine.InputSystem): action maps and actions; the host presses actions by path.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputActionMap
    {
        readonly string name;
        readonly List<InputAction> actions = new List<InputAction>();
        public InputActionMap(string name) { this.name = name; }
        public InputAction AddAction(string name)
        {
            var a = new InputAction(this.name + "/" + name);
            actions.Add(a);
            return a;
        }
        public void Enable() { foreach (var a in actions) a.Enable(); }
        public void Disable() { foreach (var a in actions) a.Disable(); }
    }

    // Every action is registered by its "Map/Action" path: one press reaches the actions of all wrapper instances,
    // as the devices are shared. Only enabled actions call back or read their state.
    public class InputAction
    {
        static readonly List<InputAction> all = new List<InputAction>();
        static bool inFrame;
        static InputAction()
        {
            Engine.frameStart += () => inFrame = true;
            Engine.frameEnd += () => inFrame = false;
            Engine.onReset += () => { all.Clear(); inFrame = false; };
        }
        // A press between two frames belongs to the next one.
        internal static int ThisFrame => inFrame ? Time.frameCount : Time.frameCount + 1;

        readonly string path;
        bool enabled, pressed;
        int pressFrame = -1;
        Vector2 value;

        public event Action<CallbackContext> started, performed, canceled;

        internal InputAction(string path) { this.path = path; all.Add(this); }

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
        public T ReadValue<T>() where T : struct => enabled && value is T v ? v : default;
        public bool WasPressedThisFrame() => enabled && pressFrame == ThisFrame;

        // Host's part: a button is pressed and held until Release (started, then performed).
        public static void Press(string path)
        {
            foreach (var a in all.FindAll(x => x.path == path && !x.pressed))
            {
                a.pressed = true;
                a.pressFrame = ThisFrame;
                a.Raise(a.started);
                a.Raise(a.performed);
            }
        }

        // Host's part: a held button is let go (canceled).
        public static void Release(string path)
        {
            foreach (var a in all.FindAll(x => x.path == path && x.pressed))
            {
                a.pressed = false;
                a.Raise(a.canceled);
            }
        }

        // Host's part: a stick or keys give a Vector2 (started on leaving zero, performed on change, canceled at zero).
        public static void SetValue(string path, Vector2 v)
        {
            foreach (var a in all.FindAll(x => x.path == path && x.value != v))
            {
                var old = a.value;
                a.value = v;
                if (old == Vector2.zero) a.Raise(a.started);
                a.Raise(v == Vector2.zero ? a.canceled : a.performed);
            }
        }

        void Raise(Action<CallbackContext> e)
        {
            if (enabled && e != null) Engine.Guard(() => e(new CallbackContext(this)));
        }

        public struct CallbackContext
        {
            internal CallbackContext(InputAction action) { this.action = action; }
            public InputAction action { get; }
        }
    }
}
