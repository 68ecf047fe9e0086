/*
 * Reveals text in a TextMeshPro box letter by letter or all at once. It then waits a set time or
 * for the Action button, and hides itself unless persist is set. ShowText is a coroutine, so it
 * must be started or yielded by the caller.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class BottomText : MonoBehaviour
{
    public TextMeshProUGUI textbox;
    public float timePerLetter = 0.05f;
    public float timeAfterReveal = 3f;
    public IEnumerator ShowText(string newText, bool persist = false, bool autoAdvance = true, bool allAtOnce = false) {
        textbox.maxVisibleCharacters = 0;
        textbox.SetText(newText);
        gameObject.SetActive(true);
        if (allAtOnce) {
            textbox.maxVisibleCharacters = newText.Length;
        } else {
            // The loop runs up to Length inclusive, so ten letters take eleven waits, 0.55 s at
            // the default rate.
            for (int i = 0; i <= newText.Length; i++) {
                yield return new WaitForSeconds(timePerLetter);
                textbox.maxVisibleCharacters = i;
            }
        }
        if (autoAdvance) {
            yield return new WaitForSeconds(timeAfterReveal);
        } else {
            while (!Input.GetButtonDown("Action")) {
                yield return null;
            }
        }
        if (!persist) {
            gameObject.SetActive(false);
        }
    }
}
