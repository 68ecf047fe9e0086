/*
 * Builds the player's name one letter slot at a time. Interact commits the active slot and moves
 * on, Cancel steps back, Menu confirms, vertical movement cycles the active slot, and a typed A–Z
 * sets the slot to that letter and moves on. activeLetter can reach letterSelects.Count, which
 * means every slot is filled, and that confirms at once. Confirming builds the name and sets
 * reviewing, which blocks every handler until CancelReview.
 */
using Cinemachine;
using LORMEZA;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace LORMEZA
{
    public class NameSelectController : MonoBehaviour
    {
        public NewNameSelectLine nameLine;
        public List<LetterSelect> letterSelects;
        public GameObject finishInstructions;

        public UnityEvent onLetterSelect;
        public UnityEvent onLetterRevert;
        public UnityEvent onNameComplete;

        int activeLetter = 0;
        PlayerActions playerActions;

        bool reviewing = false;

        /// <summary>
        /// Set after a typed letter so Update doesn't also move the next slot. Cleared once any key
        /// is released.
        /// </summary>
        bool eatInput = false;

        public void CancelReview()
        {
            StartCoroutine(DelayedReviewCancel());
        }

        IEnumerator DelayedReviewCancel()
        {
            // Waiting a frame keeps reviewing true for the rest of the current frame, so handlers
            // that run in that frame still return early.
            yield return null;
            finishInstructions.SetActive(true);
            reviewing = false;
            // After an auto-confirm on a full name, stepping back makes activeLetter a valid slot
            // again.
            if (activeLetter >= letterSelects.Count)
            {
                PrevLetter(new InputAction.CallbackContext());
            }
        }

        private void Awake()
        {
            playerActions = new PlayerActions();
            playerActions.Gameplay.Interact.started += NextLetter;
            playerActions.Gameplay.Cancel.started += PrevLetter;
            playerActions.Gameplay.Menu.started += ConfirmName;

            // At start slot 0 is Active and the rest are Hidden.
            UpdateLetterVisuals();
        }

        void GetKeyInput(char letter)
        {
            if (reviewing) return;
            char c = char.ToUpper(letter);
            if (c >= 'A' && c <= 'Z' && activeLetter < letterSelects.Count)
            {
                JumpToLetter(c);
                eatInput = true;
            }
        }

        private void OnEnable()
        {
            playerActions.Gameplay.Enable();
            // Subscribed here and removed in OnDisable, so typed text reaches this controller only
            // while it is enabled.
            Keyboard.current.onTextInput += GetKeyInput;
        }

        private void OnDisable()
        {
            playerActions.Gameplay.Disable();
            Keyboard.current.onTextInput -= GetKeyInput;
        }

        private void Update()
        {
            if (reviewing) return;

            if (activeLetter < letterSelects.Count && !eatInput)
            {
                Vector2 moveInput = playerActions.Gameplay.Movement.ReadValue<Vector2>();
                // MoveUp and MoveDown are called on every frame the input is held, and the name
                // line's highlight follows the slot's index.
                if (moveInput.y > 0)
                {
                    letterSelects[activeLetter].MoveUp();
                    nameLine.ChangeHighlight(letterSelects[activeLetter].letterIndex);
                }
                else if (moveInput.y < 0)
                {
                    letterSelects[activeLetter].MoveDown();
                    nameLine.ChangeHighlight(letterSelects[activeLetter].letterIndex);
                }
                
            }

            if (Keyboard.current.anyKey.wasReleasedThisFrame)
            {
                eatInput = false;
            }
        }

        void JumpToLetter(char letter)
        {
            letterSelects[activeLetter].JumpToLetter(letter);
            NextLetter(new InputAction.CallbackContext());
        }

        void NextLetter(InputAction.CallbackContext ctx)
        {
            if (reviewing) return;
            // The slot's letter is added to the name line before activeLetter moves on.
            nameLine.Branch(letterSelects[activeLetter].letter);
            activeLetter++;
            UpdateLetterVisuals();
            onLetterSelect.Invoke();
            if (activeLetter >= letterSelects.Count)
            {
                ConfirmName(ctx);
            }
        }

        void PrevLetter(InputAction.CallbackContext ctx)
        {
            if (reviewing) return;

            if (activeLetter > 0)
            {
                // When every slot is filled there is no slot at activeLetter to reset.
                if (activeLetter < letterSelects.Count)
                {
                    letterSelects[activeLetter].Reset();
                }
                activeLetter--;
                nameLine.BackUp(letterSelects[activeLetter].letter);
                UpdateLetterVisuals();
                onLetterRevert.Invoke();
            }
        }

        void ConfirmName(InputAction.CallbackContext ctx)
        {
            if (reviewing) return;

            finishInstructions.SetActive(false);
            string name = "";
            // Only committed slots count, so the active slot is left out.
            for (int i = 0; i < activeLetter; i++)
            {
                name += letterSelects[i].letter;
            }

            // Runs of whitespace collapse to one space before trimming, so "A", " ", " ", "B", " "
            // gives "A B".
            name = Regex.Replace(name, @"\s+", " ").Trim();

            GameManager.instance.SetPlayerName(name);
            reviewing = true;
            onNameComplete.Invoke();

        }


        void UpdateLetterVisuals()
        {
            for (int i = 0; i < letterSelects.Count; i++)
            {
                // With activeLetter at 2, slots 0 and 1 are Complete, slot 2 is Active and the
                // rest are Hidden. At Count, every slot is Complete.
                LetterSelectState state = i < activeLetter ? LetterSelectState.Complete : (i == activeLetter ? LetterSelectState.Active : LetterSelectState.Hidden);
                letterSelects[i].SetState(state);
            }
        }
    }
}
