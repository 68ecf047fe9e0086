/*
 * Shows a timed text card: it activates itself, waits, fades in while the typewriter reveals the
 * label, holds, fades out, then clears the text and hides itself.
 */
using Febucci.UI.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DG.Tweening;

namespace LORMEZA {
	public class AreaCard : MonoBehaviour {
		public TMP_Text text;
		public TypewriterCore typewriter;
		public CanvasGroup canvasGroup;
		public float preFadeTime = 1;
		public float fadeTime = 0.5f;

		public void DisplayCard(string label, float time) {
			gameObject.SetActive(true);
			StartCoroutine(DisplayCoroutine(label, time));
		}

		IEnumerator DisplayCoroutine(string label, float time) {
			text.SetText("");
			canvasGroup.alpha = 0;

			yield return new WaitForSeconds(preFadeTime);

			canvasGroup.DOFade(1, fadeTime);
			typewriter.ShowText(label);

			// The hold makes the whole run last `time`. For example, time 4, preFadeTime 1 and
			// fadeTime 0.5 give 1 + 2.5 + 0.5 = 4 seconds.
			yield return new WaitForSeconds(time - preFadeTime - fadeTime);

			canvasGroup.DOFade(0, fadeTime);

			yield return new WaitForSeconds(fadeTime);
			text.SetText("");
			gameObject.SetActive(false);
		}
	}
}
