using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using Febucci.UI;
using Febucci.UI.Core;
using TMPro;
using UnityEngine;
using Yarn;
using Yarn.Markup;
using Yarn.Unity;
using Effects = Yarn.Unity.Effects;
using System.Collections.Generic;
using UnityEngine.UI;
using Dialogue = Yarn.Dialogue;
using UnityEngine.Events;

namespace LORMEZA {

    /// <summary>
    /// RunLine (when a speaker is found) and RunOptions call StopAllCoroutines before starting, so
    /// a new line or menu also ends any yell, shake or censor-reveal coroutine left from the
    /// previous one.
    /// </summary>
    public class SpeechBubbleUI : MonoBehaviour
    {
        [Header("References")]
        public Canvas canvas;
        /// <summary>
        /// Handle graphic stretched from near the character's head toward the box centre;
        /// handleFore is given the same size, position and rotation each time, differing only in
        /// sprite.
        /// </summary>
        public RectTransform handle;
        public RectTransform handleFore;
        public RectTransform textBox;
        public Image background;
        public Image handleImage;
        public Image handleForeImage;
        public LayoutGroup layoutGroup;
        public TypewriterCore typewriter;
        public TextAnimator_TMP textAnimator;
        public TMP_FontAsset defaultFont;
        /// <summary>
        /// Parent of the Censor overlays; Redact destroys all of its children before spawning new
        /// ones, so anything else placed under it is removed on each line.
        /// </summary>
        public RectTransform censorHolder;
        public Censor censorPrefab;
        [Header("Textures")]
        public Sprite normalBg;
        public Sprite normalHandle;
        public Sprite normalHandleFore;
        public Sprite yellBg1;
        public Sprite yellBg2;
        public Sprite thinkBg;
        public Sprite thinkHandle;
        public Sprite thinkHandleFore;
        
        
        public float maxPitchVariation = 0.1f;
        public int syllableLetterCount = 5;

        /// <summary>
        /// Screen-pixel amount taken off the handle's length, half of which also shifts its anchor;
        /// HandleTags sets it to 20 for thought clouds and 0 otherwise, overwriting the Inspector
        /// value.
        /// </summary>
        public float handleDistFromCenter = 10;

        [Header("Parameters")] 
        public float startDistance = 0.5f;
        /// <summary>
        /// Degrees clockwise from straight up, turned into a direction as (sin, cos); -30 gives
        /// about (-0.5, 0.87), so by default the bubble sits up and to the left of the head.
        /// </summary>
        public float defaultAngle = -30;
        /// <summary>
        /// Handle length in screen pixels; the box centre lies a further DistToEdgeOfBox beyond its
        /// tip.
        /// </summary>
        public float handleLength = 50;
        public Vector3 offset;
        /// <summary>
        /// Added to each censor's local position after it is placed at the centre of the character
        /// it covers.
        /// </summary>
        public Vector2 censorOffset = new Vector2(-50, -50);
        
        public TextMeshProUGUI optionText;
        public RectTransform optionDivider;
        public Image selectBg;
        public TextMeshProUGUI nameTextInBox;
        public static YarnSpeechBubble instance;

        public AudioSource aud;
        
        public int padding = 10;
        public float nameSpace = 30;

        /// <summary>
        /// Set when an option menu starts reading input; the next UserRequestedViewAdvancement call
        /// clears it and does nothing else.
        /// </summary>
        private bool eatNextInput = false;
        /// <summary>
        /// False only for lines tagged unbound; Reposition then skips every screen-edge check.
        /// </summary>
        private bool boundToScreen = true;
        public bool updatePos = true;

        private Chara speaker;

        private Coroutine yellCoroutine;
        private Coroutine shakeCoroutine;
        /// <summary>
        /// Text box size in screen pixels, written by Reposition and read by DistToEdgeOfBox, so
        /// the latter only gives a current answer after Reposition has set it for the present
        /// layout.
        /// </summary>
        private Vector2 boxSize;
        /// <summary>
        /// The speaker's floating name transform once PositionName has parked it in the bubble;
        /// QuickPositionName moves it only while this is set, and dismissal clears it.
        /// </summary>
        public Transform nameText;
        /// <summary>
        /// Set by SetSimultaneousMode; such a bubble reports completion as soon as RunLine is
        /// called and destroys itself after its hold.
        /// </summary>
        private bool simultaneousMode = false;
        private Chara oldSpeaker;

        /// <summary>
        /// Ranges of the current line carrying a shake attribute, in text order; DoShake reads it
        /// on every tick.
        /// </summary>
        [HideInInspector] public MarkupAttribute[] shakes = new MarkupAttribute[0];

        [SerializeField] internal CanvasGroup canvasGroup;
        [SerializeField] internal TextMeshProUGUI lineText;


        [SerializeField]
        internal bool useTypewriterEffect;

        [SerializeField]
        internal bool useFadeEffect = true;

        [SerializeField]
        [Min(0)]
        internal float fadeInTime = 0.25f;

        [SerializeField, Min(0)]
        internal float fadeOutTime = 0.05f;

        [SerializeField]
        internal UnityEvent onCharacterTyped;

        [SerializeField, Min(0)]
        internal float typewriterEffectSpeed;

        [SerializeField]
        internal bool autoAdvance;
        
        [SerializeField, Min(0)]
        internal float holdTime = 1;

        /// <summary>
        /// Non-null while a line is on screen; DismissLine and UserRequestedViewAdvancement treat
        /// null as nothing to act on.
        /// </summary>
        private LocalizedLine currentLine = null;

        /// <summary>
        /// One token shared by every fade and typing pass; UserRequestedViewAdvancement interrupts
        /// it, and it is completed after each pass so it can be started again.
        /// </summary>
        private Effects.CoroutineInterruptToken currentStopToken = new Effects.CoroutineInterruptToken();

        private Coroutine runLineInternalCoroutine = null;

        /// <summary>
        /// Set from the interrupt tag; the line then calls InterruptLine on itself once presented.
        /// </summary>
        private bool autoInterrupt = false;

        /// <summary>
        /// Owner set in simultaneous mode; the finished bubble calls RemoveOutstanding on it before
        /// destroying itself.
        /// </summary>
        private YarnSpeechBubble yarnView;
        /// <summary>
        /// Hidden and click-through until a line or menu fades in.
        /// </summary>
        private void Awake()
        {
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
        }

        /// <summary>
        /// Runs when the component is added or reset in the editor, filling canvasGroup from the
        /// nearest parent.
        /// </summary>
        private void Reset()
        {
            canvasGroup = GetComponentInParent<CanvasGroup>();
        }

        /// <summary>
        /// With no line showing, the callback runs at once. Otherwise currentLine is cleared before
        /// the fade starts, so a second dismissal or an advancement request during the fade finds
        /// nothing to act on.
        /// </summary>
        public void DismissLine(Action onDismissalComplete)
        {
            if (currentLine == null)
            {
                onDismissalComplete();
                return;
            }

            currentLine = null;

            StartCoroutine(DismissLineInternal(onDismissalComplete));
        }

        private IEnumerator DismissLineInternal(Action onDismissalComplete)
        {
            
            // Interactability is switched off only for the fade, and the group ends with the
            // interactable state it had before.
            var interactable = canvasGroup.interactable;

            canvasGroup.interactable = false;

            GameManager.instance.confirmSound.Play();
            if (useFadeEffect)
            {
                // Completing the token after the fade lets the next line reuse it.
                yield return StartCoroutine(Effects.FadeAlpha(canvasGroup, 1, 0, fadeOutTime, currentStopToken));
                currentStopToken.Complete();
            }

            speaker.speaking = false;
            
            
            // Snaps the parked name to the bubble's current name slot before it is shown again,
            // since Update may have moved the box since PositionName ran.
            QuickPositionName();
            
            if (speaker.nameText != null)
            {
                
                // PositionName raised the sorting order to 10; it goes back to 0 as the name
                // returns to the world.
                speaker.nameText.gameObject.SetActive(true);
                speaker.nameText.tmPro.sortingOrder = 0;
            }
            // Clearing speaker also stops Update from repositioning the hidden bubble.
            speaker = null;
            nameText = null;
            canvasGroup.alpha = 0;
            canvasGroup.blocksRaycasts = false;
            canvasGroup.interactable = interactable;
            onDismissalComplete();

        }

        /// <summary>
        /// If the typewriter is still revealing text, this only skips to the full text and does not
        /// call onInterruptLineFinished; otherwise it clears the line, stops every coroutine on
        /// this object and calls back.
        /// </summary>
        public void InterruptLine(LocalizedLine dialogueLine, Action onInterruptLineFinished)
        {
            currentLine = dialogueLine;
            // Stopping the presentation coroutine means its hold time and auto-advance never run
            // after an interrupt.
            if (runLineInternalCoroutine != null)
            {
                StopCoroutine(runLineInternalCoroutine);
            }

            lineText.gameObject.SetActive(true);
            canvasGroup.gameObject.SetActive(true);

            // Forced fully visible and interactive in case the fade in was cut short.
            canvasGroup.alpha = 1;

            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            if (!typewriter.isShowingText)
            {
                if (GameManager.instance.cancelAnims)
                {
                    speaker?.CancelEmote();
                }

                if (!GameManager.instance.closeLook)
                {
                    GameManager.instance.CancelCloseUp();
                }
                lineText.ClearMesh(true);
                // StopAllCoroutines also ends this line's yell, shake and censor-reveal
                // coroutines.
                StopAllCoroutines();
                onInterruptLineFinished();
            }
            else
            {
                
                typewriter.SkipTypewriter();
                
            }

            
            
        }

        /// <summary>
        /// A positive time both sets the hold and turns on auto-advance: with 2, the bubble waits 2
        /// seconds after presenting and then removes itself. With 0 or less, auto-advance is off
        /// and RunLineInternal ends without removing the bubble. The main bubble's canvas is
        /// borrowed so scaleFactor conversions match it.
        /// </summary>
        public void SetSimultaneousMode(YarnSpeechBubble dialogueView, float time)
        {
            holdTime = time;
            simultaneousMode = true;

            autoAdvance = time > 0;

            canvas = dialogueView.mainBubble.canvas;

            yarnView = dialogueView;
        }

        /// <summary>
        /// When no character matches the line's name, no presentation starts and, outside
        /// simultaneous mode, onDialogueLineFinished is not called here.
        /// </summary>
        public void RunLine(LocalizedLine dialogueLine, System.Action onDialogueLineFinished)
        {
            speaker = GameManager.instance.FindCharacter(dialogueLine.CharacterName);
            if (speaker != null)
            {
                if (speaker.profile != null)
                {
                    // A bio is unlocked only for characters that have a profile.
                    GameManager.instance.TryUnlockBio(speaker.charaName);
                }

                speaker.speaking = true;
                // Stops coroutines left from the previous line or menu, such as yell or shake,
                // before the new one begins.
                StopAllCoroutines();
                runLineInternalCoroutine = StartCoroutine(RunLineInternal(dialogueLine, onDialogueLineFinished));
            }
            // In simultaneous mode the runner is released immediately and this bubble keeps
            // presenting on its own.
            if (simultaneousMode)
            {
                onDialogueLineFinished();
            }
        }

        /// <summary>
        /// Runs every frame while a speaker is set, so the bubble and handle follow character and
        /// camera movement.
        /// </summary>
        private void Update()
        {
            if(speaker != null)
            Reposition();
            
        }

        /// <summary>
        /// Metadata entries are matched as whole strings, except the anim: and voice: prefixes,
        /// where the first matching entry wins. Example: tags yell, anim: wave and voice:hey give
        /// flashing yell backgrounds, the emote wave once the prefix is removed and the space
        /// trimmed, and the clip named hey from the speaker's voice set.
        /// </summary>
        public void HandleTags(LocalizedLine line)
        {
            
            // The yell flashing is stopped on every line so an earlier yell's background swap
            // doesn't carry into this one.
            if (yellCoroutine != null)
            {
                StopCoroutine(yellCoroutine);
            }

            // yell is checked first, so a line tagged both yell and thoughtCloud shows as a yell;
            // DoYell sets its own padding and alignment.
            if (line.Metadata != null &&line.Metadata.Contains("yell"))
            {
                handleImage.sprite = normalHandle;
                handleForeImage.sprite = normalHandleFore;
                yellCoroutine = StartCoroutine(DoYell());
                handleDistFromCenter = 0;
            } 
            else if (line.Metadata != null && line.Metadata.Contains("thoughtCloud"))
            {
                background.sprite = thinkBg;
                handleImage.sprite = thinkHandle;
                handleForeImage.sprite = thinkHandleFore;
                handleDistFromCenter = 20;
            }
            else
            {
                background.sprite = normalBg;
                handleImage.sprite = normalHandle;
                handleForeImage.sprite = normalHandleFore;
                layoutGroup.padding = new RectOffset(padding,padding,padding,padding);
                lineText.alignment = TextAlignmentOptions.Left;
                handleDistFromCenter = 0;
            }

            GameManager.instance.ui.SetMoney(line.Metadata != null && line.Metadata.Contains("money"));

            // Lines without metadata stay bound to the screen.
            boundToScreen = line.Metadata == null || !line.Metadata.Contains("unbound");

            autoInterrupt = line.Metadata != null && line.Metadata.Contains("interrupt");
            
            // Without an anim: tag the speaker falls back to the talk emote; anim:none only
            // cancels the current emote when GameManager allows cancelling.
            var anim = line.Metadata?.Where(x => x.StartsWith("anim:")).FirstOrDefault();

            if (!string.IsNullOrEmpty(anim))
            {
                string emoteString = anim.Replace("anim:", "").Trim();

                if (emoteString == "none")
                {
                    if (GameManager.instance.cancelAnims)
                    {
                        speaker?.CancelEmote();
                    }
                }
                else
                {
                    speaker.Emote(emoteString);
                }
                
            }
            else
            {
                speaker.Emote("talk", true);
            }

            // With autoLook on, speaker and player are turned toward each other.
            if (GameManager.instance.autoLook)
            {
                GameManager.LookChara(line.CharacterName, "player");
                GameManager.LookChara("player", line.CharacterName);
            }

            // A close tag zooms onto the speaker; any other line drops an existing close-up unless
            // closeLook keeps it.
            if (line.Metadata != null && line.Metadata.Contains("close"))
            {
                GameManager.instance.CloseUp(speaker?.gameObject);
            }
            else if (!GameManager.instance.closeLook)
            {
                GameManager.instance.CancelCloseUp();
            }
            

            var voice = line.Metadata?.Where(x => x.StartsWith("voice:")).FirstOrDefault();

            // The voice clip plays only if the speaker has a voice set and it returns a clip for
            // that name.
            if (!string.IsNullOrEmpty(voice) && speaker.voiceSet != null)
            {
                string voiceString = voice.Replace("voice:", "").Trim();

                AudioClip clip = speaker.voiceSet.GetSound(voiceString);

                if (clip != null)
                {
                    aud.clip = clip;
                    aud.Play();
                }
                
            }
        }

        /// <summary>
        /// The character attribute is deleted from the markup first, so the remaining attribute
        /// positions count from the start of the spoken text; DoShake uses them as character
        /// indexes into lineText.
        /// </summary>
        private void HandleAttributes(LocalizedLine line)
        {
            var t = line.Text;
            if (line.Text.TryGetAttributeWithName("character", out var att))
            {
                t = line.Text.DeleteRange(att);
            }
            
            // A previous shake coroutine is stopped; if this line has no shake ranges, none is
            // started.
            if (shakeCoroutine != null)
            {
                StopCoroutine(shakeCoroutine);
            }

            
            shakes = t.Attributes?.Where(x => x.Name == "shake")
                .OrderBy(x => x.Position).ToArray();

            if (shakes != null && shakes.Length > 0)
            {
                shakeCoroutine = StartCoroutine(DoShake());
            }
        }

        /// <summary>
        /// Runs until stopped by the next HandleTags call or by StopAllCoroutines, swapping the two
        /// yell backgrounds every 0.3 seconds with wider, centred padding.
        /// </summary>
        private IEnumerator DoYell()
        {
            layoutGroup.padding = new RectOffset(60,60,60,60);
            lineText.alignment = TextAlignmentOptions.Center;
            while (true)
            {
                background.sprite = yellBg1;
                yield return new WaitForSeconds(0.3f);
                background.sprite = yellBg2; 
                yield return new WaitForSeconds(0.3f);
            }
        }

        /// <summary>
        /// Waits a frame, marks the line current, presents it, then holds for holdTime. After that
        /// it stops with the line still up, hands back to the runner, or, in simultaneous mode,
        /// tears the bubble down.
        /// </summary>
        private IEnumerator RunLineInternal(LocalizedLine dialogueLine, System.Action onDialogueLineFinished)
        {
            // Layout needs two frame waits: one after text and name are set so the layout group
            // resizes the box, and one after Reposition before the name animation reads the box
            // position.
            IEnumerator PresentLine()
            {
                // Hide the text and prepare for line content to be delivered.
                if (useTypewriterEffect)
                {
                    // If the user wants to see the typewriter effect, ensure it
                    // tarts from zero.
                    lineText.maxVisibleCharacters = 0;
                }
                else
                {
                    // Otherwise, choose to show all available characters (this
                    // makes the typewriter effect appear to be disabled.)
                    lineText.maxVisibleCharacters = int.MaxValue;
                }

                // Fonts follow the speaker, falling back to defaultFont.
                lineText.ClearMesh(true);
                       if (speaker.font != null)
                       {
                           lineText.font = speaker.font;
                       }
                       else
                       {
                           lineText.font = defaultFont;
                       }
                lineText.gameObject.SetActive(true);
                canvasGroup.gameObject.SetActive(true);
                // Kept transparent while the box is sized and placed, so it never shows at a stale
                // position.
                canvasGroup.alpha = 0;

                var displayedText = Regex.Replace(dialogueLine.TextWithoutCharacterName.Text, @"\|c:[^\|]*\|", "");
                var censorData = GetCensorPositions(dialogueLine.TextWithoutCharacterName.Text);
                lineText.SetText(displayedText);

                if (speaker.nameText)
                {
                    nameTextInBox.gameObject.SetActive(true);
                    nameTextInBox.SetText(speaker.nameText.tmPro.text);
                    
                    // The world name is detached keeping its world position, so PositionName can
                    // move it freely toward the box.
                    speaker.nameText.transform.SetParent(null,true);
                }
                else
                {
                    nameTextInBox.gameObject.SetActive(false);
                }


                // Tags and attributes are applied after SetText so padding, alignment and sprite
                // changes are in place before the forced mesh update measures the text.
                HandleTags(dialogueLine);
                HandleAttributes(dialogueLine);

                lineText.ForceMeshUpdate();
                nameTextInBox.ForceMeshUpdate();
                yield return null;

                textBox.ForceUpdateRectTransforms();

                Reposition();
                yield return null;
                
                if (speaker.nameText)
                {
                    yield return PositionName(speaker.nameText.transform);
                }

                // The floating name is hidden once it reaches the box; nameTextInBox shows the
                // name from here on.
                speaker.nameText?.gameObject.SetActive(false);
                if (typewriter != null)
                {
                    typewriter.StartShowingText(true);
                }
                // One frame after the Febucci typewriter starts, Redact reads textInfo to place
                // censors on their characters.
                yield return null;

                Redact(censorData);
                
                if (useFadeEffect)
                {
                    yield return StartCoroutine(Effects.FadeAlpha(canvasGroup, 0, 1, fadeInTime, currentStopToken));
                    
                    // An advancement request during the fade ends presentation early; the outer
                    // coroutine then completes the token and shows the full text.
                    if (currentStopToken.WasInterrupted)
                    {
                        yield break;
                    }
                }
                
                // Show the text and prepare to loop through the rest of the text.
                if (useTypewriterEffect)
                {
                    canvasGroup.alpha = 1;

                    canvasGroup.interactable = true;
                    canvasGroup.blocksRaycasts = true;

                    // This is Yarn's own typewriter effect, separate from the Febucci typewriter
                    // started above, and runs only when useTypewriterEffect is set.
                    yield return StartCoroutine(Effects.Typewriter(lineText, typewriterEffectSpeed, () =>
                    {
                        onCharacterTyped.Invoke();
                    }, currentStopToken));

                    if (currentStopToken.WasInterrupted)
                    {
                        yield break;
                    }
                }
                
                // For lines tagged interrupt the line interrupts itself; InterruptLine stops this
                // line's outer coroutine, so the hold and auto-advance below are skipped.
                if (autoInterrupt)
                {
                    InterruptLine(dialogueLine, onDialogueLineFinished);
                }
            }

            yield return null;

            // currentLine is set only after one frame has passed.
            currentLine = dialogueLine;

            yield return StartCoroutine(PresentLine());

            // Completing resets the token for the next fade or typing pass, whether or not
            // presentation was interrupted.
            currentStopToken.Complete();

            // Every character is made visible here, covering an interrupted fade or typing pass.
            lineText.maxVisibleCharacters = int.MaxValue;

            canvasGroup.alpha = 1;
            canvasGroup.blocksRaycasts = true;

            if (holdTime > 0)
            {
                yield return new WaitForSeconds(holdTime);
            }

            // Without auto-advance the coroutine ends here with the line still on screen and
            // onDialogueLineFinished not called.
            if (!autoAdvance)
            {
                yield break;
            }

            // A finished simultaneous bubble unregisters from its owner, restores the speaker's
            // name to the world and destroys its own GameObject; it needs a speaker with a name to
            // take this path.
            if (simultaneousMode && speaker != null && speaker.nameText != null)
            {
                yarnView.RemoveOutstanding(this);
                speaker.speaking = false;
                speaker.CancelEmote();
                QuickPositionName();
                speaker.nameText.gameObject.SetActive(true);
                speaker = null;
                nameText = null;
                Destroy(gameObject);
            }
            else if (!simultaneousMode) // RunLine already called back for a simultaneous line
            {
                onDialogueLineFinished();
            }
        }

        /// <summary>
        /// A press first interrupts any running fade or typing pass through the shared token, then
        /// asks the caller to interrupt the line. The first call after an option menu is swallowed
        /// instead.
        /// </summary>
        public void UserRequestedViewAdvancement(DialogueViewBase caller)
        {
            
            if (eatNextInput)
            {
                eatNextInput = false;
                return;
            }
            if (currentLine == null)
            {
                
                return;
            }
            
            
            if (currentStopToken.CanInterrupt)
            {
                currentStopToken.Interrupt();
            }
            caller.requestInterrupt?.Invoke();
        }

        /// <summary>
        /// All placement is done in screen pixels with y up and converted to canvas units at the
        /// end. The default handle runs from a point startDistance from the head for handleLength
        /// pixels, and the box centre sits beyond its tip. When boundToScreen is set, the top, left
        /// and right checks may swing the angle and move the box.
        /// </summary>
        private void Reposition()
        {
            
            handle.gameObject.SetActive(true);
            handleFore.gameObject.SetActive(true);

            // sizeDelta is in canvas units; multiplying by scaleFactor gives pixels, so 200 by 100
            // at scale 2 is 400 by 200.
            boxSize = textBox.sizeDelta * canvas.scaleFactor;

            float radians = Mathf.Deg2Rad * defaultAngle;
            var angleVector = new Vector2(Mathf.Sin(radians),Mathf.Cos(radians));

            var halfSize = boxSize / 2;

            var headPos = speaker.transform.TransformPoint(speaker.headPos);
            Vector2 headPosInScreenSpace = Camera.main.WorldToScreenPoint(headPos);
            // The start offset is applied in world space before projection, so its pixel length
            // shrinks as the character moves away from the camera.
            Vector2 handleStartPosInScreenSpace = Camera.main.WorldToScreenPoint(headPos+((Vector3)angleVector*startDistance));
            var handleEndPosInScreenSpace = handleStartPosInScreenSpace + angleVector * handleLength;

            // Pushing the centre past the tip by the centre-to-edge distance along the same angle
            // makes the box edge meet the handle tip.
            var textPos = handleEndPosInScreenSpace + angleVector * DistToEdgeOfBox(radians);
            
            // maxY is kept from this first placement and later serves as the sign that the
            // top-edge branch ran.
            var maxY = textPos.y + halfSize.y;

            if (boundToScreen && maxY > Screen.height) // set the textbox to the top of the screen
            {
                var distToOrigin = Vector2.Distance(headPosInScreenSpace, handleEndPosInScreenSpace);
                // Gap between the head and the bottom of a box touching the top of the screen;
                // negative when the head is within one box height of the top.
                var distFromHead = (Screen.height-boxSize.y) - headPosInScreenSpace.y;

                float yOffset;
                var cornerDist = Mathf.Sqrt(halfSize.x * halfSize.x + halfSize.y * halfSize.y);
                var headToStart = Vector3.Distance(headPosInScreenSpace, handleStartPosInScreenSpace);

                
                // With room above the head, the handle is leaned left just enough that its length
                // plus yOffset rises to a box touching the top. Example: halfSize (100, 50),
                // distToOrigin 150 and distFromHead 30 give yOffset 250, clamped to cornerDist
                // 111.8. The elevation is asin(80 / 261.8), about 17.8 degrees, so the angle is
                // about -72.2 degrees from up.
                if (distFromHead >= 0)
                {
                    yOffset = Mathf.Clamp(halfSize.y * distToOrigin / distFromHead, 0, cornerDist);
                    var angle = Mathf.Asin((distFromHead + halfSize.y) / (distToOrigin + yOffset));
                    angle = Mathf.PI / 2 - angle;

                    radians = -angle;

                    angleVector = new Vector2(Mathf.Sin(radians),Mathf.Cos(radians));
                    handleStartPosInScreenSpace = Camera.main.WorldToScreenPoint(headPos + (Vector3)angleVector * startDistance);
                    handleEndPosInScreenSpace = handleStartPosInScreenSpace + angleVector * handleLength;
                    // Here yOffset replaces DistToEdgeOfBox as the gap between handle tip and box
                    // centre.
                    textPos = handleEndPosInScreenSpace + angleVector * (yOffset);
                }
                else
                {
                    // Without room above the head, the box is pinned to the top edge and placed
                    // left of the head by the start offset, the handle length and the half
                    // diagonal. The angle is then recomputed to aim at it.
                    textPos =  new Vector2(headPosInScreenSpace.x - headToStart - handleLength- cornerDist, Screen.height - halfSize.y);

                    // SignedAngle from the direction to up is negative for leftward directions,
                    // matching the (sin, cos) convention.
                    var angle = Vector2.SignedAngle((textPos - headPosInScreenSpace).normalized, Vector2.up);
                    
                    radians = Mathf.Deg2Rad * angle;
                    angleVector = new Vector2(Mathf.Sin(radians),Mathf.Cos(radians));
                    handleStartPosInScreenSpace = Camera.main.WorldToScreenPoint(headPos + (Vector3)angleVector * startDistance);

                }
                 
            }
            
            var minX = textPos.x - halfSize.x;

            if (boundToScreen)
            {
                if (minX < 0) // set the textbox to the left
                {
                    
                    // the handle will be flipped horizontally

                    if (maxY > Screen.height) // the handle has already been flipped
                    {
                        // After a top-edge placement swung the box left, the angle is negated and
                        // the box centre reflected across the head's x, so head x 300 and box x
                        // 100 give box x 500.
                        radians *= -1;
                        angleVector = new Vector2(Mathf.Sin(radians), Mathf.Cos(radians));
                        handleStartPosInScreenSpace = Camera.main.WorldToScreenPoint(headPos + (Vector3)angleVector * startDistance);

                        textPos = new Vector2(headPosInScreenSpace.x + (headPosInScreenSpace.x - textPos.x), textPos.y);
                    }
                   
                    minX = textPos.x - halfSize.x;

                    // Adjust the position of the textbox if it's offscreen
                    if (minX < 0)
                    {
                        // Still past the left edge, the box centre is clamped to half its width
                        // from the left and the handle is re-aimed at it.
                        textPos = new Vector2(halfSize.x, textPos.y);
                        var angle = Vector2.SignedAngle((textPos - headPosInScreenSpace).normalized, Vector2.up);
                    
                        radians = Mathf.Deg2Rad * angle;
                        angleVector = new Vector2(Mathf.Sin(radians),Mathf.Cos(radians));
                        handleStartPosInScreenSpace = Camera.main.WorldToScreenPoint(headPos + (Vector3)angleVector * startDistance);
                    }
                }
                else if (textPos.x + halfSize.x > Screen.width)
                {
                    // Past the right edge, the centre is clamped to half its width from the right
                    // and the handle is re-aimed at it.
                    textPos =new Vector2(Screen.width-halfSize.x,textPos.y);
                    var angle = Vector2.SignedAngle((textPos - headPosInScreenSpace).normalized, Vector2.up);
                    
                    radians = Mathf.Deg2Rad * angle;
                    angleVector = new Vector2(Mathf.Sin(radians),Mathf.Cos(radians));
                    handleStartPosInScreenSpace = Camera.main.WorldToScreenPoint(headPos + (Vector3)angleVector * startDistance);
                }
            }

            // The handle spans from its start to the box centre, shortened by
            // handleDistFromCenter; dir points from the box centre back to the start.
            var dist = Vector3.Distance(handleStartPosInScreenSpace, textPos) - handleDistFromCenter;
            var dir = (handleStartPosInScreenSpace - textPos).normalized;

            // Height is converted back to canvas units; the handle's width keeps its Inspector
            // value.
            handle.sizeDelta = new Vector2(handle.sizeDelta.x, dist / canvas.scaleFactor);
            handleFore.sizeDelta = handle.sizeDelta;
            handle.anchoredPosition = ScreenSpaceToUISpace(handleStartPosInScreenSpace + dir*handleDistFromCenter/2);
            handleFore.anchoredPosition = handle.anchoredPosition;
            // Vector3.back makes positive (rightward) angles turn clockwise on screen.
            handle.rotation = Quaternion.Euler(Vector3.back*Mathf.Rad2Deg*radians);
            handleFore.rotation = handle.rotation;
            textBox.anchoredPosition = ScreenSpaceToUISpace(textPos);

        }

        /// <summary>
        /// Distance from box centre to its edge along an angle measured clockwise from up, using
        /// the cached boxSize. Below the centre-to-corner angle atan2(halfWidth, halfHeight) the
        /// ray leaves through top or bottom, otherwise through a side. Example: half size (100, 50)
        /// at -30 degrees has a corner angle of 63.4, so the result is 50 / cos 30, about 57.7
        /// pixels. Positive angles flip negative and always take the first branch.
        /// </summary>
        private float DistToEdgeOfBox(float angle)
        {
            var size = boxSize/2;

            var flippedAngle = -angle;
            
            if (flippedAngle < Mathf.Atan2(size.x,size.y))
            {
                return (size.y)/Mathf.Cos(flippedAngle);
            }
            else
            {
                return (size.x)/Mathf.Cos(Mathf.PI/2-flippedAngle);
            }
        }

        /// <summary>
        /// Turns a pixel position measured from the bottom-left into canvas units measured from the
        /// screen centre. For example, on 1920 by 1080 at scale 2, pixel (1160, 540) becomes (100,
        /// 0).
        /// </summary>
        Vector2 ScreenSpaceToUISpace(Vector2 screenSpace)
        {
            float screenHeight = Screen.height;
            float screenWidth = Screen.width;
            
            var canvasScale = canvas.scaleFactor;
            
            var centreOffsetX = screenSpace.x - screenWidth / 2;
            var centreOffsetY = screenSpace.y - screenHeight / 2;

            return new Vector2(centreOffsetX, centreOffsetY)/canvasScale;
        }
        /// <summary>
        /// Inverse of ScreenSpaceToUISpace: (100, 0) at scale 2 on 1920 by 1080 gives pixel (1160,
        /// 540).
        /// </summary>
        Vector2 AnchoredPosToScreenSpace(Vector2 anchoredPos)
        {
            
            float screenHeight = Screen.height;
            float screenWidth = Screen.width;
            
            var canvasScale = canvas.scaleFactor;

            var offsetX = anchoredPos.x * canvasScale;
            var offsetY = anchoredPos.y * canvasScale;
            
            return new Vector2(offsetX + screenWidth / 2, offsetY + screenHeight / 2);
        }

        /// <summary>
        /// Moves the name over about a quarter second into the box's name slot: timer grows by four
        /// times the frame time, about 15 frames at 60 per second. The target is recomputed every
        /// frame because Update keeps moving the bubble. It is taken from the in-box name's centre
        /// at 15 units from the camera, the same depth QuickPositionName uses. At the end the
        /// transform is stored in the nameText field and drawn with sorting order 10.
        /// </summary>
        public IEnumerator PositionName(Transform nameText)
        {
            
            if (nameText == null)
            {
                yield break;
            }
            // Detaching here also covers the options path, where RunLineInternal's detach did not
            // run.
            nameText.transform.SetParent(null, true);
            var localPoint = nameTextInBox.GetComponent<RectTransform>().TransformPoint(nameTextInBox.textBounds.center);

            var screenPos = new Vector3(localPoint.x,localPoint.y, 15);
            var worldPos = Camera.main.ScreenToWorldPoint(screenPos);

            var startPos = nameText.position;

            float timer = 0;

            while (timer <= 1)
            {
                timer += Time.deltaTime * 4f;

                localPoint = nameTextInBox.GetComponent<RectTransform>().TransformPoint(nameTextInBox.textBounds.center);

                screenPos = new Vector3(localPoint.x,localPoint.y, 15);
                worldPos = Camera.main.ScreenToWorldPoint(screenPos);
                
                // Lerp clamps its factor, so the final pass with timer just over 1 lands on the
                // target.
                nameText.position = Vector3.Lerp(startPos, worldPos, timer);
                
                yield return null;

            }

            this.nameText = nameText;
            nameText.position = worldPos;
            nameText.GetComponentInChildren<TextMeshPro>().sortingOrder = 10;
        }

        /// <summary>
        /// Same target as PositionName without animation; skipped when no name is parked or the
        /// line text is hidden, as during an option menu.
        /// </summary>
        private void QuickPositionName()
        {
            if (nameText != null && lineText.gameObject.activeInHierarchy)
            {
                var localPoint = nameTextInBox.GetComponent<RectTransform>().TransformPoint(nameTextInBox.textBounds.center);

                var screenPos = new Vector3(localPoint.x,localPoint.y, 15);
                var worldPos = Camera.main.ScreenToWorldPoint(screenPos);

                nameText.position = worldPos;
            }


        }

        /// <summary>
        /// Every 0.1 real seconds, each visible character inside a shake range is rebuilt from the
        /// cached vertices. It then gets a fresh random offset of up to 0.01 and a tilt of up to 5
        /// degrees about its centre. Starting from the cache on each tick keeps the jitter from
        /// accumulating. The cache is taken once, a frame after start, so it reflects the mesh at
        /// that moment.
        /// </summary>
        IEnumerator DoShake()
        {
            yield return null;
            lineText.ForceMeshUpdate();
            var textInfo = lineText.textInfo;

            int loopCount = 0;
            // Per-character parameters indexed by the character's index in textInfo, for up to
            // 1024 characters.
            VertexAnim[] vertexAnim = new VertexAnim[1024];
            
            for(int i = 0;i < 1024;i++)
            {
                vertexAnim[i].angleRange = UnityEngine.Random.Range(10f, 25f);
                vertexAnim[i].speed = UnityEngine.Random.Range(1f, 3f);
            }

            var cachedMeshInfo = textInfo.CopyMeshInfoVertexData();

            while (true)
            {
                // Empty text is polled every quarter second instead of shaken.
                if(textInfo.characterCount == 0)
                {
                    yield return new WaitForSeconds(0.25f);
                    continue;
                }

                foreach(var attribute in shakes)
                {
                    for(int i = attribute.Position; i < attribute.Position + attribute.Length; i++)
                    {
                        if (!textInfo.characterInfo[i].isVisible) continue;
                        var anim = vertexAnim[i];

                        var materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
                        var vertIndex = textInfo.characterInfo[i].vertexIndex;

                        var sourceVertices = cachedMeshInfo[materialIndex].vertices;

                        // In TextMesh Pro, vertices 0 and 2 are opposite corners of the glyph
                        // quad, so their midpoint with z dropped is the quad centre the rotation
                        // pivots on.
                        Vector3 charMidBasline = (Vector2)((sourceVertices[vertIndex] + sourceVertices[vertIndex + 2]) / 2);

                        var destVertices = textInfo.meshInfo[materialIndex].vertices;
                        // The quad is moved so its centre is at the origin, transformed, then
                        // moved back.
                        destVertices[vertIndex + 0] = sourceVertices[vertIndex + 0] - charMidBasline;
                        destVertices[vertIndex + 1] = sourceVertices[vertIndex + 1] - charMidBasline;
                        destVertices[vertIndex + 2] = sourceVertices[vertIndex + 2] - charMidBasline;
                        destVertices[vertIndex + 3] = sourceVertices[vertIndex + 3] - charMidBasline;

                        anim.angle = Mathf.SmoothStep(-anim.angleRange, anim.angleRange, Mathf.PingPong(loopCount / 25f * anim.speed, 1f));
                        Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(UnityEngine.Random.Range(-0.01f, 0.01f), UnityEngine.Random.Range(-0.01f, 0.01f), 0),
                            Quaternion.Euler(0, 0, UnityEngine.Random.Range(-5f, 5f)),
                            Vector3.one);

                        destVertices[vertIndex+0] = matrix.MultiplyPoint3x4(destVertices[vertIndex + 0]);
                        destVertices[vertIndex+1] = matrix.MultiplyPoint3x4(destVertices[vertIndex+1]);
                        destVertices[vertIndex+2] = matrix.MultiplyPoint3x4(destVertices[vertIndex+2]);
                        destVertices[vertIndex+3] = matrix.MultiplyPoint3x4(destVertices[vertIndex+3]);

                        destVertices[vertIndex + 0] += charMidBasline;
                        destVertices[vertIndex + 1] += charMidBasline;
                        destVertices[vertIndex + 2] += charMidBasline;
                        destVertices[vertIndex + 3] += charMidBasline;

                        vertexAnim[i] = anim;


                    }
                }

                // Modified vertex arrays are pushed to every sub-mesh so characters using any
                // material are redrawn.
                for (int i = 0; i < textInfo.meshInfo.Length; i++)
                {
                    textInfo.meshInfo[i].mesh.vertices = textInfo.meshInfo[i].vertices;
                    lineText.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
                }

                loopCount++;
                // A realtime wait keeps the shake rate the same when the time scale changes.
                yield return new WaitForSecondsRealtime(0.1f);
            }
        }

        public void OnTypeLetter(char letter)
        {
           
        }


        /// <summary>
        /// Unavailable options are dropped before display, so the menu index need not match the
        /// runner's; the callback reports DialogueOptionID, not an index. The menu is always
        /// attributed to the player character.
        /// </summary>
        public void RunOptions(DialogueOption[] dialogueOptions, Action<int> onOptionSelected)
        {
            dialogueOptions = dialogueOptions.Where(x => x.IsAvailable).ToArray();
            speaker = GameManager.instance.FindCharacter("player");
            if (speaker != null)
            {
                speaker.speaking = true;
            }

            // Stops any line coroutines still running before the menu is built.
            StopAllCoroutines();
            StartCoroutine(RunOptionsInternal(dialogueOptions, onOptionSelected));
        }

        /// <summary>
        /// Builds one text per option with a divider between neighbours and shows a highlight. It
        /// then reads the Menu actions each frame until Select is pressed. Finally it destroys what
        /// it created and reports the chosen ID.
        /// </summary>
        IEnumerator RunOptionsInternal(DialogueOption[] dialogueOptions, Action<int> onOptionSelected)
        {
            TextMeshProUGUI[] options = new TextMeshProUGUI[dialogueOptions.Length];
            // One divider fewer than options, so three options get two dividers.
            RectTransform[] dividers = new RectTransform[dialogueOptions.Length - 1];
            Image selectionHighlight = null;

            IEnumerator PresentOptions()
            {
                // Hiding the line text also makes QuickPositionName leave the name alone during
                // the menu.
                lineText.gameObject.SetActive(false);
                
                canvasGroup.gameObject.SetActive(true);
                canvasGroup.alpha = 0;

                background.sprite = normalBg;
                handleImage.sprite = normalHandle;
                handleForeImage.sprite = normalHandleFore;
                layoutGroup.padding = new RectOffset(padding,padding,padding,padding);
                
                for (int i = 0; i < dialogueOptions.Length; i++)
                {
                    options[i] = Instantiate(optionText, textBox);
                    options[i].SetText(dialogueOptions[i].Line.Text.Text);
                    options[i].ForceMeshUpdate();

                    if (i < dialogueOptions.Length - 1)
                    {
                        dividers[i] = Instantiate(optionDivider, textBox);
                    }
                }

                if(speaker != null && speaker.nameText)
                {
                    nameTextInBox.gameObject.SetActive(true);
                    // The menu shows charaName, while lines copy the name text itself.
                    nameTextInBox.SetText(speaker.charaName);
                }
                else
                {
                    nameTextInBox.gameObject.SetActive(false);
                }
                
                nameTextInBox.ForceMeshUpdate();
                yield return null;
                
                textBox.ForceUpdateRectTransforms();
                
                // Without a player character there is nothing to point at, so both handles are
                // hidden.
                if (speaker != null)
                {
                    Reposition();
                }
                else
                {
                    handle.gameObject.SetActive(false);
                    handleFore.gameObject.SetActive(false);
                    nameTextInBox.SetText("");
                }

                yield return null;

                if (speaker != null && speaker.nameText)
                {
                    yield return PositionName(speaker.nameText.transform);
                }

                canvasGroup.alpha = 1;

                selectionHighlight = Instantiate(selectBg, transform);
                // Sibling index 3 fixes where the highlight draws among this object's children.
                selectionHighlight.transform.SetSiblingIndex(3);
                    
                // The highlight's y is the box position plus the option's anchored y plus half the
                // box height; the loop below recomputes it every frame.
                selectionHighlight.rectTransform.anchoredPosition = new Vector2(textBox.anchoredPosition.x,
                        textBox.anchoredPosition.y + options[0].rectTransform.anchoredPosition.y + (textBox.sizeDelta.y / 2));
                
                selectionHighlight.rectTransform.sizeDelta = new Vector2(textBox.sizeDelta.x-padding,options[0].rectTransform.sizeDelta.y+10);

                if (useFadeEffect)
                {
                    yield return StartCoroutine(Effects.FadeAlpha(canvasGroup, 0, 1, fadeInTime, currentStopToken));

                    if (currentStopToken.WasInterrupted)
                    {
                        yield break;
                    }
                }
            }

            yield return StartCoroutine(PresentOptions());
            
            currentStopToken.Complete();

            canvasGroup.alpha = 1;

            canvasGroup.blocksRaycasts = true;

            bool canPress = true;
            var selectedIndex = 0;

            // The first advancement request after this point is dropped by
            // UserRequestedViewAdvancement.
            this.eatNextInput = true;

            // A fresh PlayerActions instance is made for each menu; only its Menu map is enabled,
            // and it is disabled again once Select is pressed.
            var controls = new PlayerActions();
            var menuActions = controls.Menu;
            
            menuActions.Enable();
            while (!menuActions.Select.WasPressedThisFrame())
            {
                // Vertical input is rounded to -1, 0 or 1; up is positive and decreases the index,
                // moving the highlight up the list.
                var dir = Mathf.RoundToInt(menuActions.Navigation.ReadValue<Vector2>().y);

                // canPress makes navigation edge-triggered: one step per push, then the input must
                // return to neutral. Example: with three options at index 0, pushing up gives -1,
                // which wraps to 2.
                if (canPress)
                {
                    if (dir != 0)
                    {
                        selectedIndex-= dir;

                        if (selectedIndex < 0)
                        {
                            selectedIndex = options.Length - 1;
                        }

                        if (selectedIndex >= options.Length)
                        {
                            selectedIndex = 0;
                        }

                        GameManager.instance.navSound.Play();
                        selectionHighlight.rectTransform.sizeDelta = new Vector2(selectionHighlight.rectTransform.sizeDelta.x,options[selectedIndex].rectTransform.sizeDelta.y+10);
                        
                        canPress = false;

                    }
                    
                }
                
                else
                {
                    if (dir == 0)
                    {
                        canPress = true;
                    }
                }
                
                // Updated every frame because Update may move the box while the menu is open.
                selectionHighlight.rectTransform.anchoredPosition = new Vector2(textBox.anchoredPosition.x,
                    textBox.anchoredPosition.y + options[selectedIndex].rectTransform.anchoredPosition.y + (textBox.sizeDelta.y / 2));

                yield return null;
            }
            
            menuActions.Disable();
            foreach (var option in options)
            {
                Destroy(option.gameObject);
            }

            foreach (var divider in dividers)
            {
                Destroy(divider.gameObject);
            }
            Destroy(selectionHighlight.gameObject);

            if (speaker != null)
            {
                speaker.speaking = false;
            }

            canvasGroup.alpha = 0;
            GameManager.instance.confirmSound.Play();
            // The ID comes from the filtered array, so it matches the highlighted option.
            onOptionSelected(dialogueOptions[selectedIndex].DialogueOptionID);
        }

        /// <summary>
        /// Each censor is placed at the centre of the displayed character whose source index equals
        /// its start position, shifted by censorOffset, and spawned hidden. RevealCensors shows
        /// them as typing reaches them. Earlier censors under censorHolder are destroyed first.
        /// </summary>
        private void Redact(CensorData[] censors)
        {
            foreach (Transform child in censorHolder)
            {
                Destroy(child.gameObject);
            }
            
            List<Censor> spawnedCensors = new List<Censor>();
            foreach (var censor in censors)
            {
                var c = lineText.textInfo.characterInfo.First(x => x.index == censor.startPos);

                var pos = (c.bottomLeft + c.topRight) / 2;

                var newCensor = Instantiate(censorPrefab, censorHolder);
                newCensor.transform.localPosition =
                    new Vector3(pos.x + censorOffset.x, pos.y + censorOffset.y, pos.z);
                newCensor.Set(censor.text);
                newCensor.gameObject.SetActive(false);
                spawnedCensors.Add(newCensor);
            }

            if (spawnedCensors.Count > 0)
                StartCoroutine(RevealCensors(censors, spawnedCensors.ToArray()));
        }

        /// <summary>
        /// Each |c:...| marker yields its inner text and its index in the text with all markers
        /// removed, which is the match index minus the lengths of earlier markers. Example:
        /// a|c:x|b|c:yz|c gives x at 1 and yz at 2 in the displayed abc, that is on b and c. The
        /// substring drops the three-character prefix and the closing bar.
        /// </summary>
        private CensorData[] GetCensorPositions(string sourceText)
        {
            MatchCollection matches = Regex.Matches(sourceText,  @"\|c:[^\|]*\|");

            int offset = 0;

            List<CensorData> positions = new List<CensorData>();
            
            foreach (Match match in matches)
            {
                int pos = match.Index -offset;

                offset += match.Length;

                string censorResponse = match.Value.Substring(3, match.Value.Length - 4);
               
                var censorData = new CensorData()
                {
                    text = censorResponse,
                    startPos = pos,
                };
                
                positions.Add(censorData);
            }

            return positions.ToArray();
        }

        /// <summary>
        /// After half a second, each frame checks whether the Febucci animator's latest shown
        /// character is within two of the next censor's start. A censor at 6 appears once character
        /// 4 is shown, and censors are revealed strictly in order. Music distortion is requested
        /// every frame until all are revealed.
        /// </summary>
        private IEnumerator RevealCensors(CensorData[] censorData, Censor[] censors)
        {
            yield return new WaitForSeconds(0.5f);
            var revealed = 0;
            
            var curChar = lineText.textInfo.characterInfo.Select((v, i) => (v, i)).First(x => x.v.index == censorData[0].startPos);
            
                while (revealed < censorData.Length)
                {
                    yield return null;
                    
                    
                    if (textAnimator.latestCharacterShown.index + 2 >= censorData[revealed].startPos)
                    {
                        censors[revealed].gameObject.SetActive(true);
                        revealed++;
                        
                        if (revealed < censorData.Length)
                        curChar = lineText.textInfo.characterInfo.Select((v, i) => (v, i)).First(x => x.v.index == censorData[revealed].startPos);
                    }
                    

                    GameManager.instance.musicPlayer.Distort(0.7f, 0.5f);
                }

            
        }
        /// <summary>
        /// Per-character shake parameters, randomised once per DoShake run.
        /// </summary>
        struct VertexAnim
        {
            public float angleRange;
            public float angle;
            public float speed;
        }
    }
}
