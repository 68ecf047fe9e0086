using UnityEngine.InputSystem;

// The wrapper the Input System generates from the game's input actions asset, written by hand: two maps
// (Gameplay, Menu), each enabled and disabled as a whole.
public class PlayerActions
{
    public GameplayActions Gameplay { get; } = new GameplayActions(new InputActionMap("Gameplay"));
    public MenuActions Menu { get; } = new MenuActions(new InputActionMap("Menu"));

    public struct GameplayActions
    {
        readonly InputActionMap map;
        // Movement and SecondaryMovement are Vector2 values; the rest are buttons.
        public readonly InputAction Movement, SecondaryMovement, Interact, Cancel, Menu,
            QuickAction1, QuickAction2, QuickAction3, QuickAction4, QuickAction5, QuickAction6, QuickAction7;

        public GameplayActions(InputActionMap map)
        {
            this.map = map;
            Movement = map.AddAction("Movement");
            SecondaryMovement = map.AddAction("SecondaryMovement");
            Interact = map.AddAction("Interact");
            Cancel = map.AddAction("Cancel");
            Menu = map.AddAction("Menu");
            QuickAction1 = map.AddAction("QuickAction1");
            QuickAction2 = map.AddAction("QuickAction2");
            QuickAction3 = map.AddAction("QuickAction3");
            QuickAction4 = map.AddAction("QuickAction4");
            QuickAction5 = map.AddAction("QuickAction5");
            QuickAction6 = map.AddAction("QuickAction6");
            QuickAction7 = map.AddAction("QuickAction7");
        }

        public void Enable() => map.Enable();
        public void Disable() => map.Disable();
    }

    public struct MenuActions
    {
        readonly InputActionMap map;
        // Select is a button, Navigation a Vector2 value.
        public readonly InputAction Select, Navigation;

        public MenuActions(InputActionMap map)
        {
            this.map = map;
            Select = map.AddAction("Select");
            Navigation = map.AddAction("Navigation");
        }

        public void Enable() => map.Enable();
        public void Disable() => map.Disable();
    }
}
