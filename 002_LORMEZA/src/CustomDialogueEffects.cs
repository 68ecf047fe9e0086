using System;
using System.Collections;
using TMPro;
using static Yarn.Unity.Effects;
using UnityEngine;

public static class CustomDialogueEffects
{
    /// <summary>
    /// Fades the alpha of a target CanvasGroup from <paramref
    /// name="from"/> to <paramref name="to"/> over the specified <paramref
    /// name="fadeTime"/>; or, if it is interrupted, as soon as the
    /// interrupt happens.
    /// </summary>
    /// <remarks> <para>If <paramref name="to"/> is 0, the Canvas Group's
    /// <see cref="CanvasGroup.blocksRaycasts"/> and <see
    /// cref="CanvasGroup.interactable"/> fields will be set to false. If <paramref
    /// name="to"/> is greater than 0, they will be set to true.</para>
    /// </remarks>
    /// <param name="canvasGroup">The canvas group to affect.</param>
    /// <param name="from">The alpha value to set the canvas group to at
    /// the beginning of the fade.</param>
    /// <param name="to">The alpha value to set the canvas group to once
    /// the fade is complete.</param>
    /// <param name="fadeTime">The amount of <b>unscaled</b> time to fade
    /// over.</param>
    /// <param name="stopToken">The <see cref="CoroutineInterruptToken"/>
    /// that will be interrupted if this coroutine is interrupted.</param>
    public static IEnumerator FadeAlpha(CanvasGroup canvasGroup, float from, float to, float fadeTime, CoroutineInterruptToken stopToken = default(CoroutineInterruptToken))
    {
        // Marks the token as running so callers can interrupt or wait for completion.
        stopToken?.Start();

        // Set the canvas group to this value, so that if we're interrupted, we're at the closed state.
        canvasGroup.alpha = from;

        // How much time has elapsed so far?
        float timeElapsed = 0;

        // With fadeTime of zero or less the loop is skipped and alpha jumps straight to the final
        // value.
        while (timeElapsed < fadeTime)
        {
            if (stopToken?.WasInterrupted ?? false)
            {
                // An interrupted fade leaves alpha part way and does not change interactable or
                // raycast blocking, and never calls Complete.
                yield break;
            }

            // Lerpty lerp this bad boy
            float lerp = timeElapsed / fadeTime;

            // The lerp factor is taken before adding this frame's time, so the first frame shows
            // exactly the from value.
            timeElapsed += Time.unscaledDeltaTime;

            float alpha = Mathf.Lerp(from, to, lerp);
            canvasGroup.alpha = alpha;
            yield return null;
        }

        // Snaps to the exact target, since the last lerp factor stays below 1.
        canvasGroup.alpha = to;

        // If we're bringing the canvas down all the way, block raycasts
        if (to == 0)
        {
            // Only an exact zero hides input; any positive alpha, even a small one, re-enables
            // interaction.
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
        }
        else
        {
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }

        stopToken?.Complete();
    }

    /// <summary>
    /// Reveals the characters of the <see cref="TMP_Text"/> at a rate
    /// defined by <paramref name="lettersPerSecond"/>.
    /// </summary>
    /// <remarks>This method starts displaying at 0, instead of 1, when
    /// using a non-interruptable effect. This is because you'd otherwise have
    /// to wait the amount of time between letters (e.g. 1/60th of a second)
    /// before the first letter is displayed.</remarks>
    /// <param name="text">The text to reveal.</param>
    /// <param name="lettersPerSecond">The target rate at which to reveal text.</param>
    /// <returns>A coroutine.</returns>
    public static IEnumerator Typewriter(TextMeshProUGUI text, float lettersPerSecond, Action onCharacterTyped, CoroutineInterruptToken stopToken = default(CoroutineInterruptToken))
    {
        // Marks the token as running so callers can interrupt or wait for completion.
        stopToken?.Start();

        // Start with the text having no visible characters.
        text.maxVisibleCharacters = 0;

        // Wait a frame for the text to gather its information
        yield return null;

        // The number of characters before we should stop doing this
        int characterCount = text.textInfo.characterCount;

        // Early out: if the speed is zero or negative (for some reason)
        // don't wait at all - just set it to "everything shown" and
        // stop.
        if (lettersPerSecond <= 0 || characterCount == 0)
        {
            // Zero or negative speed or empty text shows everything at once.
            text.maxVisibleCharacters = characterCount;
            stopToken?.Complete();
            yield break;
        }

        // How many seconds should elapse between each letter?
        float secondsPerLetter = 1.0f / lettersPerSecond;

        // How much time has elapsed since the last letter was shown?
        //
        // Prime the system: set this to one frame's worth of time, so that our
        // first frame shows an appropriate amount of text
        float timeSinceLastLetter = Time.unscaledDeltaTime;

        // Continue while fewer characters are shown than are in the
        // string.
        while (text.maxVisibleCharacters < characterCount)
        {
            // On interrupt the text stays partly revealed and Complete is not called.
            if (stopToken?.WasInterrupted ?? false)
            {
                yield break;
            }

            // Continue while more time has passed than is required by the typewriter speed.
            while (timeSinceLastLetter >= secondsPerLetter)
            {
                // Show one more character.
                text.maxVisibleCharacters += 1;
                // Called once per revealed character, so a long frame can fire it several times in
                // one frame.
                onCharacterTyped?.Invoke();

                // Subtract the amount of seconds needed per letter from
                // our accumulator, looping if enough time passed to
                // show another letters. (This is preferred over setting
                // the value to 0, because it ensures that the text speed
                // is frame-rate independent.)
                timeSinceLastLetter -= secondsPerLetter;
            }

            // Add time onto timeSinceLastLetter, so that our typing speed is
            // paced.
            timeSinceLastLetter += Time.unscaledDeltaTime;

            // Example: at 60 letters per second and a 1/30 s frame, about two characters appear
            // per frame.
            yield return null;
        }

        // Ensures the full count is shown even if the loop ended early.
        text.maxVisibleCharacters = characterCount;

        stopToken?.Complete();
    }
}
