/*
 * Labels a thread-list button and makes a click open thread index in the given ChatWindow.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ThreadBtn : MonoBehaviour {
	public TMP_Text label;
	public Button btn;

	public void Set(string text, ChatWindow window, int index) {
		label.SetText(text);
		btn.onClick.AddListener(() => { window.OpenThread(index); });
	}
}
