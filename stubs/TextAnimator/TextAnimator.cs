// Stand-in for Text Animator for Unity (Febucci.UI): a typewriter reveals the text of the TMP_Text on its GameObject over time.
using System.Text.RegularExpressions;
using Febucci.UI.Core;
using TMPro;
using UnityEngine;

namespace Febucci.UI.Core.Parsing
{
    internal static class TagParser
    {
        static readonly Regex tags = new Regex("<[^>]*>");
        // Characters shown, rich-text and effect tags left out.
        internal static int VisibleLength(string text) => string.IsNullOrEmpty(text) ? 0 : tags.Replace(text, "").Length;
    }
}

namespace Febucci.UI.Core
{
    public struct CharacterData { public int index; }

    // Reveals 30 characters a second (unscaled time, like the game's own typewriters). It tracks its own reveal and the
    // TextAnimator_TMP's latestCharacterShown; the TMP's maxVisibleCharacters belongs to the game and is left alone.
    public class TypewriterCore : MonoBehaviour
    {
        const float charactersPerSecond = 30;
        [System.NonSerialized] float elapsed;
        [System.NonSerialized] int shown;
        public bool isShowingText { get; private set; }

        int Length => Parsing.TagParser.VisibleLength(GetComponent<TMP_Text>()?.text);

        public void ShowText(string text)
        {
            GetComponent<TMP_Text>().text = text;
            StartShowingText(true);
        }
        public void StartShowingText(bool restart = false)
        {
            if (isShowingText && !restart) return;
            elapsed = 0; shown = 0;
            isShowingText = Length > 0;
        }
        public void SkipTypewriter()
        {
            if (isShowingText) Reveal(Length);
        }

        void Update()
        {
            if (!isShowingText) return;
            elapsed += Time.unscaledDeltaTime;
            Reveal(System.Math.Min(Length, (int)(elapsed * charactersPerSecond + 1e-4f)));
        }

        void Reveal(int count)
        {
            var animator = GetComponent<TextAnimator_TMP>();
            for (; shown < count; shown++) if (animator) animator.latestCharacterShown.index = shown;
            if (shown >= Length) isShowingText = false;
        }
    }
}

namespace Febucci.UI
{
    public class TextAnimator_TMP : MonoBehaviour
    {
        public CharacterData latestCharacterShown;
    }
}
