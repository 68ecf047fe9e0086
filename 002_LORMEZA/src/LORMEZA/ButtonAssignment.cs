/*
 * Lets the player bind the letters of their name to seven quick-action slots. Set shows the name,
 * moves a cursor under its first letter and enables the Gameplay input map. Update turns
 * directional input into one cursor step per push. Each QuickAction1–7 press made while activated
 * assigns the letter under the cursor to slot 0–6 through the player's PlayerController, then
 * redraws buttonMap. ChooseLetter keeps the cursor's x lined up with the chosen letter and fills
 * letterDescription from shared letter data, while Hide stops both navigation and assignment.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

namespace LORMEZA
{
    public class ButtonAssignment : SubMenu
    {
        public ButtonMap buttonMap;
        public Transform cursor;
        public Button backBtn;
        public TextMeshProUGUI nameDisplay;
        public TMP_Text letterDescription;
        public Canvas canvas;

        /// <summary>
        /// Created once by InitActions, from Awake or Set, whichever runs first; Hide needs it to
        /// exist already.
        /// </summary>
        private PlayerActions playerActions;
        /// <summary>
        /// Index into the displayed name's characters; Set resets it to 0, and CursorLeft and
        /// CursorRight wrap it within textInfo.characterCount.
        /// </summary>
        private int cursorPos;
        /// <summary>
        /// Gate read by Update and by every quick-action handler; it is true between Set and Hide.
        /// </summary>
        private bool activated = false;
        private Camera cam;
        /// <summary>
        /// Latch so a held direction moves the cursor only once: it is cleared on a step and set
        /// again only when the input returns inside the ±0.1 dead zone on both axes.
        /// </summary>
        bool inputReady = true;

        void InitActions()
        {
            // The handlers subscribe to the started phase, so there is one assignment per press;
            // actions 1–7 map to slot indices 0–6 in the handlers below.
            playerActions = new PlayerActions();
            cam = Camera.main;
            playerActions.Gameplay.QuickAction1.started += QuickAction1;
            playerActions.Gameplay.QuickAction2.started += QuickAction2;
            playerActions.Gameplay.QuickAction3.started += QuickAction3;
            playerActions.Gameplay.QuickAction4.started += QuickAction4;
            playerActions.Gameplay.QuickAction5.started += QuickAction5;
            playerActions.Gameplay.QuickAction6.started += QuickAction6;
            playerActions.Gameplay.QuickAction7.started += QuickAction7;
        }

        private void Awake()
        {
            // Set repeats this check because it may run before Awake; the null test keeps the
            // callbacks from being attached twice.
            if (playerActions == null)
                InitActions();
        }

        private void QuickAction1(InputAction.CallbackContext ctx)
        {
            if (activated)
                MakeAssignment(0);
        }

        private void QuickAction2(InputAction.CallbackContext ctx)
        {
            if (activated)
                MakeAssignment(1);
        }

        private void QuickAction3(InputAction.CallbackContext ctx)
        {
            if (activated)
                MakeAssignment(2);
        }

        private void QuickAction4(InputAction.CallbackContext ctx)
        {
            if (activated)
                MakeAssignment(3);
        }

        private void QuickAction5(InputAction.CallbackContext ctx)
        {
            if (activated)
                MakeAssignment(4);
        }

        private void QuickAction6(InputAction.CallbackContext ctx)
        {
            if (activated)
                MakeAssignment(5);
        }

        private void QuickAction7(InputAction.CallbackContext ctx)
        {
            if (activated)
                MakeAssignment(6);
        }

        /// <summary>
        /// The slot index comes from the handler (QuickAction3 gives 2) and the letter index from
        /// cursorPos; assigning first means buttonMap.Set redraws from the updated
        /// quickActionAssignments.
        /// </summary>
        void MakeAssignment(int quickAction)
        {
            var playerCtrl = GameManager.instance.playerInst.GetComponent<PlayerController>();
            playerCtrl.AssignQuickAction(quickAction, cursorPos);
            buttonMap.Set(GameManager.instance.playerName, playerCtrl.quickActionAssignments);
        }

        // Update is called once per frame
        void Update()
        {
            if (activated == false)
                return;


            Vector2 inputDir = playerActions.Gameplay.Movement.ReadValue<Vector2>();
            if (inputReady)
            {
                // x is tested before y, so a diagonal such as (0.5, 0.9) steps right rather than
                // up.
                if (inputDir.x > 0.1f)
                {
                    CursorRight();
                    inputReady = false;
                }
                else if (inputDir.x < -0.1f)
                {
                    CursorLeft();
                    inputReady = false;
                }
                else if (inputDir.y > 0.1f)
                {
                    CursorUp();
                    inputReady = false;
                }
                else if (inputDir.y < -0.1f)
                {
                    CursorDown();
                    inputReady = false;
                }
            } else if (inputDir.x < 0.1f && inputDir.x > -0.1f && inputDir.y < 0.1f && inputDir.y > -0.1f) { inputReady = true; }
        }

        public void Set()
        {
            if (playerActions == null)
                InitActions();

            // Only the Gameplay map is enabled here; Hide disables it again.
            playerActions.Gameplay.Enable();

            activated = true;

            buttonMap.Set(GameManager.instance.playerName,
                GameManager.instance.playerInst.GetComponent<PlayerController>().quickActionAssignments);

            nameDisplay.SetText(GameManager.instance.playerName);

            //force the text to calculate and set the box colliders
            nameDisplay.ForceMeshUpdate();

            cursor.gameObject.SetActive(true);

            // Relies on the mesh update above, since ChooseLetter reads characterInfo at index 0,
            // which is filled only once the text has been generated.
            cursorPos = 0;
            ChooseLetter();
        }

        public void Hide()
        {
            activated = false;
            playerActions.Gameplay.Disable();
        }

        public void CursorRight()
        {
            cursorPos++;
            // Wraps past the last character: with 5 characters, 4 becomes 5 and then 0.
            if (cursorPos >= nameDisplay.textInfo.characterCount)
                cursorPos = 0;

            ChooseLetter();
        }

        public void CursorLeft()
        {
            cursorPos--;
            // Wraps before the first character: 0 becomes -1 and then characterCount - 1.
            if (cursorPos < 0)
                cursorPos = nameDisplay.textInfo.characterCount - 1;

            ChooseLetter();
        }

        public void CursorUp()
        {
            // Moves focus to the back button and hides the cursor; cursorPos and activated stay
            // unchanged, so quick-action presses still assign the last chosen letter.
            cursor.gameObject.SetActive(false);
            backBtn.Select();
        }

        public void CursorDown()
        {
            cursor.gameObject.SetActive(true);
            // Clearing the UI selection leaves the directional input to the letter cursor.
            EventSystem.current.SetSelectedGameObject(null);
        }

        void ChooseLetter()
        {
            // Midpoint of the letter's bottom edge in the text's local units, scaled by
            // canvas.scaleFactor before it is added to the text's x; for example, corners at x 10
            // and 30 with scaleFactor 2 give an offset of 40.
            Vector3 charPos = (nameDisplay.textInfo.characterInfo[cursorPos].bottomLeft +
                               nameDisplay.textInfo.characterInfo[cursorPos].bottomRight) / 2f * canvas.scaleFactor;

            // Only x follows the letter; the cursor keeps its own y and z.
            Vector3 newPos = new Vector3(nameDisplay.transform.position.x + charPos.x, cursor.position.y, cursor.position.z);

            cursor.position = newPos;

            // Maps the letter to a row of letterDescriptions, so 'C' (67) gives 2; the name must
            // hold uppercase A–Z for the index to fall in range.
            int descriptionIndex = GameManager.instance.playerName[cursorPos] - 65; // A = 65 in ASCII
            var letterInfo = GameManager.instance.sharedData.letterDescriptions[descriptionIndex];
            var desString = string.Format("Letter: {0}\n" +
                "Damage: {1}\n" +
                "Can Pass Through Walls: {2}\n\n" +
                "{3}", 
                letterInfo.letter, letterInfo.damageType,
                letterInfo.canPassThroughWalls ? "Yes" : "No",
                letterInfo.description);

            letterDescription.SetText(desString);
        }
    }
}
