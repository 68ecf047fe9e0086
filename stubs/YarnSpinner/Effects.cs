// Stand-in for Yarn Spinner (Yarn.Unity): the Effects coroutines the views use, and their interrupt token.
using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Yarn.Unity
{
    public static class Effects
    {
        // NotRunning → Start → Running → Interrupt → Interrupted; Complete goes back to NotRunning.
        public class CoroutineInterruptToken
        {
            enum State { NotRunning, Running, Interrupted }
            State state;
            public bool CanInterrupt => state == State.Running;
            public bool WasInterrupted => state == State.Interrupted;
            public void Start() => state = State.Running;
            public void Interrupt() { if (CanInterrupt) state = State.Interrupted; }
            public void Complete() => state = State.NotRunning;
        }

        // Alpha goes from `from` to `to` over fadeTime; at the end the group takes input only if it is visible.
        public static IEnumerator FadeAlpha(CanvasGroup canvasGroup, float from, float to, float fadeTime, CoroutineInterruptToken stopToken = null)
        {
            stopToken?.Start();
            canvasGroup.alpha = from;
            for (float t = 0; t < fadeTime; t += Time.deltaTime)
            {
                if (stopToken?.WasInterrupted ?? false) yield break;
                canvasGroup.alpha = Mathf.Lerp(from, to, t / fadeTime);
                yield return null;
            }
            canvasGroup.alpha = to;
            canvasGroup.interactable = canvasGroup.blocksRaycasts = to != 0;
            stopToken?.Complete();
        }

        // Reveals the text's characters at lettersPerSecond, calling onCharacterTyped for each.
        public static IEnumerator Typewriter(TMP_Text text, float lettersPerSecond, Action onCharacterTyped, CoroutineInterruptToken stopToken = null)
        {
            stopToken?.Start();
            text.maxVisibleCharacters = 0;
            yield return null;
            int count = text.textInfo.characterCount;
            float perLetter = lettersPerSecond > 0 ? 1 / lettersPerSecond : 0, owed = Time.deltaTime;
            while (text.maxVisibleCharacters < count)
            {
                if (stopToken?.WasInterrupted ?? false) yield break;
                if (perLetter == 0) { text.maxVisibleCharacters = count; break; }
                for (; owed >= perLetter && text.maxVisibleCharacters < count; owed -= perLetter)
                {
                    text.maxVisibleCharacters++;
                    onCharacterTyped?.Invoke();
                }
                owed += Time.deltaTime;
                yield return null;
            }
            stopToken?.Complete();
        }
    }
}
