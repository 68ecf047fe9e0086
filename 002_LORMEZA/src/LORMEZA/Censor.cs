/*
 * Forwards a given string to its assigned TextMeshPro text component.
 */
using TMPro;
using UnityEngine;

namespace LORMEZA {
	public class Censor : MonoBehaviour {
		public TMP_Text textbox;

		public void Set(string text) {
			textbox.SetText(text);
		}
	}
}
