using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LORMEZA
{
    /// <summary>
    /// The player's input, beside its Chara: walking, interacting, the seven quick actions (each a
    /// letter of the name) and the pause menu. Nothing acts while the game or the chara is blocked,
    /// except that a held letter is always let go.
    /// </summary>
    public class PlayerController : MonoBehaviour
    {
        public float speed = 4f;
        /// <summary>
        /// The name-letter index each of QuickAction1 to 7 uses.
        /// </summary>
        public int[] quickActionAssignments = { 0, 1, 2, 3, 4, 5, 6 };

        private PlayerActions playerActions;
        private Chara chara;
        private readonly List<InteractionTrigger> inRange = new List<InteractionTrigger>();
        private InteractionTrigger target;
        /// <summary>
        /// The letter each quick action started, while it is out.
        /// </summary>
        private readonly Letter[] started = new Letter[7];
        private bool wasBlocked;

        private bool Blocked => GameManager.instance.GetBlock() || chara.GetBlock();

        private void Awake()
        {
            chara = GetComponent<Chara>();
            playerActions = new PlayerActions();
            var gameplay = playerActions.Gameplay;
            gameplay.Interact.started += Interact;
            gameplay.Menu.started += Menu;
            InputAction[] quickActions = { gameplay.QuickAction1, gameplay.QuickAction2, gameplay.QuickAction3, gameplay.QuickAction4, gameplay.QuickAction5, gameplay.QuickAction6, gameplay.QuickAction7 };
            for (int i = 0; i < quickActions.Length; i++)
            {
                int slot = i;
                quickActions[i].started += ctx => QuickActionPressed(slot);
                quickActions[i].canceled += ctx => QuickActionReleased(slot);
            }
        }

        private void OnEnable()
        {
            playerActions.Gameplay.Enable();
        }

        private void OnDisable()
        {
            playerActions.Gameplay.Disable();
        }

        private void Update()
        {
            bool blocked = Blocked;
            if (!blocked)
            {
                Vector2 stick = playerActions.Gameplay.Movement.ReadValue<Vector2>();
                chara.movement = new Vector3(stick.x, 0, stick.y) * speed;
                ChooseInteract();
            }
            else if (!wasBlocked)
            {
                chara.movement = Vector3.zero;
            }
            wasBlocked = blocked;
        }

        private void OnTriggerEnter(Collider other)
        {
            InteractionTrigger trigger = other.GetComponent<InteractionTrigger>();
            if (trigger != null && !inRange.Contains(trigger))
                inRange.Add(trigger);
        }

        private void OnTriggerExit(Collider other)
        {
            inRange.Remove(other.GetComponent<InteractionTrigger>());
        }

        /// <summary>
        /// Targets the nearest enabled trigger in range, showing its prompt unless showPrompt is off.
        /// </summary>
        public void ChooseInteract()
        {
            InteractionTrigger nearest = inRange.Where(t => t != null && t.enabled)
                .OrderBy(t => Vector3.Distance(t.transform.position, transform.position)).FirstOrDefault();
            if (nearest == target)
                return;
            target = nearest;
            UI ui = GameManager.instance.ui;
            if (target != null && target.showPrompt)
            {
                ui.interactPrompt.Set(target.transform, target.promptLabel, target.promptHeight);
                ui.buttonMap.SetInteractContext(target.promptLabel);
            }
            else
            {
                ui.interactPrompt.Hide();
            }
        }

        /// <summary>
        /// Not while a dialogue runs: the same press would start the trigger's dialogue again.
        /// </summary>
        private void Interact(InputAction.CallbackContext ctx)
        {
            if (!Blocked && target != null && !GameManager.instance.dialogueRunner.IsDialogueRunning)
                target.Interact();
        }

        /// <summary>
        /// Open menus close again although they block the game; a scripted sequence (MenuClaw) takes
        /// the press itself.
        /// </summary>
        private void Menu(InputAction.CallbackContext ctx)
        {
            GameManager gm = GameManager.instance;
            if (gm.doingSpecialAction)
                return;
            if (gm.ui.menus.IsOpen())
                gm.ui.CloseMenus();
            else if (!Blocked)
                gm.ui.OpenMenus();
        }

        public void AssignQuickAction(int slot, int letterIndex)
        {
            quickActionAssignments[slot] = letterIndex;
        }

        /// <summary>
        /// A press while the slot's letter is still out is a new key event for it, not a new action.
        /// </summary>
        private void QuickActionPressed(int slot)
        {
            if (GameManager.instance.GetBlock())
                return;
            if (started[slot] != null)
                started[slot].newKeyEvent = true;
            else
                started[slot] = chara.TryLetter(quickActionAssignments[slot]);
        }

        private void QuickActionReleased(int slot)
        {
            if (started[slot] != null)
                started[slot].released = true;
        }
    }
}
