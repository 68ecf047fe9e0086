using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Yarn;
using Yarn.Unity;
using static Yarn.Unity.Effects;
using Random = UnityEngine.Random;

namespace LORMEZA
{
    /// <summary>
    /// Presents only narration, meaning lines with no character name. Lines with a speaker are
    /// reported finished at once so that the speech bubble view can show them.
    /// </summary>
    public class YarnBottomText : DialogueViewBase
    {
        public Febucci.UI.Core.TypewriterCore typewriter;
        [SerializeField] internal CanvasGroup canvasGroup;
        [SerializeField] internal TextMeshProUGUI lineText;
        [SerializeField] internal TextMeshProUGUI characterNameText;
        [SerializeField] internal bool useFadeEffect = true;
        [SerializeField, Min(0)] internal float fadeInTime = 0.25f;
        [SerializeField, Min(0)] internal float fadeOutTime = 0.05f;
        [SerializeField, FormerlySerializedAs("showCharacterName")] internal bool showCharacterNameInLineView = true;
        [SerializeField, Min(0)] internal float holdTime = 1f;
        [SerializeField] internal bool useTypewriterEffect;
        [SerializeField] internal UnityEvent onCharacterTyped;
        [SerializeField, Min(0)] internal float typewriterEffectSpeed;
        [SerializeField] internal bool autoAdvance;

        private LocalizedLine currentLine;
        private CoroutineInterruptToken currentStopToken = new CoroutineInterruptToken();

        private void Awake()
        {
            // The panel starts hidden and does not catch clicks until a line is presented.
            canvasGroup.alpha = 0f;
            canvasGroup.blocksRaycasts = false;
        }
        
        private void Reset()
        {
            // attempt to autowire
            canvasGroup = GetComponentInParent<CanvasGroup>();
        }

        public override void DismissLine(Action onDismissalComplete)
        {
            // There is no line to dismiss when it was already dismissed or was skipped for having
            // a speaker, so the caller is released immediately.
            if (currentLine == null)
            {
                onDismissalComplete();
                return;
            }

            // This is cleared before the fade starts, so a second dismissal during the fade
            // completes at once instead of starting another fade.
            currentLine = null;

            StartCoroutine(DismissLineInternal(onDismissalComplete));
        }

        private IEnumerator DismissLineInternal(Action onDismissalComplete)
        {
            // Interaction is blocked during the fade-out so the same line can't be advanced twice.
            // The earlier state is restored afterwards.
            bool wasInteractable = canvasGroup.interactable;
            canvasGroup.interactable = false;
            
            GameManager.instance.confirmSound.Play();

            if (useFadeEffect)
            {
                yield return StartCoroutine(CustomDialogueEffects.FadeAlpha(canvasGroup, 1f, 0f, fadeOutTime, currentStopToken));
                currentStopToken.Complete();
            }

            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = wasInteractable;
            // The runner is released before alpha is forced to zero. HideAfterFade still hides the
            // panel when the fade was disabled or cut short.
            onDismissalComplete();
            StartCoroutine(HideAfterFade());

        }


        public override void InterruptLine(LocalizedLine dialogueLine, Action onInterruptLineFinished)
        {
            // Speaker lines belong to the speech bubble view.
            if (dialogueLine.CharacterName is not null && dialogueLine.CharacterName != "")
            {
                onInterruptLineFinished();
                return;
            }
            
            
            currentLine = dialogueLine;

            // This stops the running presentation, so it can no longer type or auto-advance after
            // the interrupt.
            StopAllCoroutines();

            lineText.gameObject.SetActive(true);
            canvasGroup.gameObject.SetActive(true);

            // If the typewriter has already finished, the close-up and text are cleared and the
            // interrupt completes. Otherwise the rest of the line is revealed at once and the
            // panel is made fully visible and clickable.
            if (!typewriter.isShowingText)
            {
                StopAllCoroutines();
                GameManager.instance.CancelCloseUp();

                lineText.SetText("");
                lineText.ClearMesh(true);
                onInterruptLineFinished();
            }
            else
            {
                // The typewriter effect is currently running. Interrupt it, and the run line
                // coroutine as well.
                
                typewriter.SkipTypewriter();
                lineText.maxVisibleCharacters = int.MaxValue;
                canvasGroup.alpha = 1;
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
            }
        }

        public void HideInstantly()
        {
            canvasGroup.alpha = 0f;
        }
        
        private IEnumerator HideAfterFade()
        {
            // The wait uses scaled time, so with Time.timeScale at zero the panel stays visible.
            yield return new WaitForSeconds(fadeOutTime);
            canvasGroup.alpha = 0f;
        }


        public override void RunLine(LocalizedLine dialogueLine, Action onDialogueLineFinished)
        {
            if (dialogueLine.CharacterName is not null && dialogueLine.CharacterName != "")
            {
                onDialogueLineFinished();
                return;
            }
            
            // This also stops a HideAfterFade left over from the previous dismissal, which would
            // otherwise zero the alpha partway through this line.
            StopAllCoroutines();
            StartCoroutine(RunLineInternal(dialogueLine, onDialogueLineFinished));
        }
        
        private IEnumerator RunLineInternal(LocalizedLine dialogueLine, Action onDialogueLineFinished)
        {
            IEnumerator PresentLine()
            {
                lineText.gameObject.SetActive(true);
                canvasGroup.gameObject.SetActive(true);

                // If we are using a separate built-in character name text
                // view, set that view's text to the character ID or name.
                if (characterNameText != null)
                {
                    characterNameText.text = dialogueLine.CharacterName;
                }
                else if (showCharacterNameInLineView)
                {
                    // The player wants to show the character name in the
                    // line. Present the entire text, including any
                    // character name markup. (This matches the behaviour
                    // of Yarn Spinner 1.x.)
                    lineText.text = dialogueLine.Text.Text;
                }
                else
                {
                    // We don't want to show the character name. Show only the
                    // text of the line, and not the character name.
                    lineText.text = dialogueLine.TextWithoutCharacterName.Text;
                }
                
                
                // Tags are handled before the text appears, so the camera close-up matches the
                // line from its first frame.
                HandleTags(dialogueLine);

                lineText.text = dialogueLine.TextWithoutCharacterName.Text;
                typewriter.StartShowingText(false);
                
                // Show the text
                // We need to show the text slowly
                if (useTypewriterEffect)
                {
                    lineText.maxVisibleCharacters = 0;
                }
                else
                {
                    lineText.maxVisibleCharacters = int.MaxValue;
                }
                
                // All characters are hidden during the fade-in so no text shows before the panel
                // does.
                lineText.maxVisibleCharacters = 0;
                lineText.ClearMesh(true);
                
                // Fade it in first
                if (useFadeEffect)
                {
                    // The fade shares currentStopToken, so an advancement request during the
                    // fade-in ends the presentation here.
                    yield return StartCoroutine(CustomDialogueEffects.FadeAlpha(canvasGroup, 0f, 1f, fadeInTime, currentStopToken));
                    
                    // If we have been interrupted during the fade, bail out here
                    if (currentStopToken.WasInterrupted)
                    {
                        yield break;
                    }
                }
                
                // Characters are revealed only after the fade has finished.
                lineText.maxVisibleCharacters = int.MaxValue;
                lineText.ClearMesh(true);
                
                if (useTypewriterEffect)
                {
                    canvasGroup.alpha = 1;
                    canvasGroup.interactable = true;
                    canvasGroup.blocksRaycasts = true;

                    // And reveal the text one character at a time.
                    yield return StartCoroutine(CustomDialogueEffects.Typewriter(lineText, typewriterEffectSpeed, () =>
                    {
                        onCharacterTyped.Invoke();
                    }, currentStopToken));                
                }
            }

            // currentLine is set one frame late. Until then, advancement requests are ignored and
            // dismissal completes immediately.
            yield return null;

            currentLine = dialogueLine;

            yield return StartCoroutine(PresentLine());

            // Marking the token complete makes CanInterrupt false, so a later advancement only
            // requests the interrupt.
            currentStopToken.Complete();
            
            // We have finished showing the text. We should be in
            // either the UserRequestedViewAdvancement or
            // UserInterrupted state.
            
            lineText.maxVisibleCharacters = int.MaxValue;
            
            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;
            
            if (holdTime > 0f)
            {
                // Realtime is used so that the hold is unaffected by Time.timeScale.
                yield return new WaitForSecondsRealtime(holdTime);
            }

            // Without autoAdvance, the line ends only when the user advances and the runner
            // interrupts it.
            if (autoAdvance)
            {
                onDialogueLineFinished();
            }
            
            yield break;
        }

        public override void UserRequestedViewAdvancement()
        {
            if (currentLine is null)
            {
                return;
            }

            // The first request while text is animating finishes the animation. Either way, the
            // runner is then asked to interrupt.
            if (currentStopToken.CanInterrupt)
            {
                // If the text is currently animating, finish it
                currentStopToken.Interrupt();
            }

            // Whether the text was animating or not, we should interrupt
            // the presentation of the line. This will either cause the
            // user to proceed to the next line, or finish the options
            // selection process.

            requestInterrupt?.Invoke();
        }

        /// <summary>
        /// Tags are matched exactly. "close" is checked first, so a line carrying both tags gets
        /// the close-up without an item. An untagged line cancels any close-up, so a close-up lasts
        /// only for the tagged line.
        /// </summary>
        public void HandleTags(LocalizedLine line)
        {
            if (line.Metadata is not null && line.Metadata.Contains("close"))
            {
                GameManager.instance.CloseUp(null);
            }
            else if (line.Metadata is not null && line.Metadata.Contains("closeItem") && GameManager.instance.activeItem != null)
            {
                GameManager.instance.CloseUp(GameManager.instance.activeItem);
            }
            else
            {
                GameManager.instance.CancelCloseUp();
            }
        }
    }
}
