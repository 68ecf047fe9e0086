/*
 * A Yarn Spinner dialogue view for lines that have a character name; lines without one finish at
 * once here. Each named line goes either to the single main bubble, or, when tagged sim:, to a
 * newly created timed bubble that runs alongside it. Timed bubbles stay in a list until removed or
 * cleared. Dismissal, interruption, advancement and option choices all go to the main bubble, and
 * the latest Awake sets the static instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarn.Unity;
using Convert = System.Convert;
using CultureInfo = System.Globalization.CultureInfo;

namespace LORMEZA
{
    public class YarnSpeechBubble : DialogueViewBase
    {
        public SpeechBubbleUI mainBubble;
        public SpeechBubbleUI timedBubblePrefab;
        public static YarnSpeechBubble instance;

        /// <summary>
        /// Set only for main-bubble lines, so DismissLine never reaches timed bubbles.
        /// </summary>
        private LocalizedLine currentLine = null;
        /// <summary>
        /// Holds the timed bubbles that are still alive; ClearOutstandingBubbles destroys them all
        /// and RemoveOutstanding drops one.
        /// </summary>
        private List<SpeechBubbleUI> outstandingSimultaneous = new();
        
        private void Awake()
        {
            instance = this;
        }

        public override void DismissLine(System.Action onDismissalComplete)
        {
            if (currentLine == null)
            {
                onDismissalComplete();
                return;
            }

            // Clearing first makes a second dismissal call finish at once instead of dismissing
            // the bubble again.
            currentLine = null;

            mainBubble.DismissLine(onDismissalComplete);
        }

        public override void InterruptLine(LocalizedLine dialogueLine, System.Action onInterruptLineFinished)
        {
            if (dialogueLine.CharacterName is null or "")
            {
                onInterruptLineFinished();
                return;
            }

            currentLine = dialogueLine;
            mainBubble.InterruptLine(dialogueLine, onInterruptLineFinished);
        }

        public override void RunLine(LocalizedLine dialogueLine, System.Action onDialogueLineFinished)
        {
            // While dialogue is being cancelled, every line is completed without being shown.
            if (GameManager.instance.cancelingDialogue || dialogueLine.CharacterName is null or "")
            {
                onDialogueLineFinished();
                return;
            }
            
            var bubble = ChooseBubble(dialogueLine);
            // A main-bubble line is dismissed however it ends: by the player or on its own.
            if (bubble == mainBubble)
            {
                currentLine = dialogueLine;
            }
            bubble.RunLine(dialogueLine, onDialogueLineFinished);
        }

        public void RemoveOutstanding(SpeechBubbleUI bubble)
        {
            if (outstandingSimultaneous.Contains(bubble))
            {
                outstandingSimultaneous.Remove(bubble);
            }
        }

        public void ClearOutstandingBubbles()
        {
            foreach (SpeechBubbleUI bubble in outstandingSimultaneous)
            {
                // Skips bubbles already destroyed elsewhere, which Unity's equality treats as
                // null.
                if (bubble != null)
                {
                    Destroy(bubble.gameObject);
                }
            }
            
            outstandingSimultaneous.Clear();
        }
        
        private SpeechBubbleUI ChooseBubble(LocalizedLine line)
        {
            // clearSim is handled before the sim: lookup, so a single line can clear old timed
            // bubbles and start a new one.
            if (line.Metadata is not null && line.Metadata.Contains("clearSim"))
            {
                ClearOutstandingBubbles();
            }
            
            // With no metadata or no sim: tag, the tag stays null and the main bubble is used.
            string tag = line.Metadata?.Where(x => x.StartsWith("sim:"))
                .FirstOrDefault();
            
            SpeechBubbleUI bubble;
            if (!string.IsNullOrEmpty(tag))
            {
                // The new bubble is parented beside this view, under its parent transform.
                bubble = Instantiate(timedBubblePrefab, transform.parent);
                
                // For example, "sim: 2.5" gives 2.5 seconds on any system locale. Parsing throws
                // on a non-numeric value.
                float dur = Convert.ToSingle(tag.Replace("sim:", "").Trim(), CultureInfo.InvariantCulture);
                bubble.SetSimultaneousMode(this, dur);
                
                outstandingSimultaneous.Add(bubble);
            }
            else
            {
                bubble = mainBubble;
            }

            return bubble;
        }

        public override void UserRequestedViewAdvancement()
        {
            // Only the main bubble receives advancement requests, with this view passed along;
            // timed bubbles are not told.
            mainBubble.UserRequestedViewAdvancement(this);
        }

        public void OnContinueClicked()
        {
            UserRequestedViewAdvancement();
        }

        public override void RunOptions(DialogueOption[] dialogueOptions, System.Action<int> onOptionSelected)
        {
            mainBubble.RunOptions(dialogueOptions, onOptionSelected);
        }
    }
}
