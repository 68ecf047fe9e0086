/*
 * Builds a chat browser from a ChatData asset. Awake makes one ThreadBtn per thread. A click calls
 * OpenThread with that thread's index, which fills the header and rebuilds the reply list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ChatWindow : MonoBehaviour {
	public ChatData chatData;
	public RectTransform threadList;
	public RectTransform replySection;
	public TMP_Text title;
	public TMP_Text description;
	public TMP_Text senderName;
	public ThreadBtn threadBtnPrefab;
	public ReplyDisplay replyPrefab;
	private List<ReplyDisplay> replies = new List<ReplyDisplay>();

	void Awake() {
		for (int i = 0; i < chatData.chatThreads.Length; i++) {
			ThreadBtn btn = Instantiate(threadBtnPrefab, threadList);
			btn.Set(chatData.chatThreads[i].title, this, i);
		}
	}

	public void OpenThread(int threadId) {
		ChatThread thread = chatData.chatThreads[threadId];
		// Profiles are looked up by the enum's integer value, so each ChatParticipant value needs
		// a profile at that array position.
		ChatProfile opProfile = chatData.chatProfiles[(int)thread.op];
		title.SetText(thread.title);
		description.SetText(thread.originalMessage);
		senderName.SetText(opProfile.displayName);
		// Old replies are destroyed and the list is cleared before the new thread's replies are
		// added, so reply rows do not pile up between threads.
		foreach (ReplyDisplay display in replies) {
			Destroy(display.gameObject);
		}
		replies.Clear();
		foreach (ChatMessage message in thread.messages) {
			ReplyDisplay display = Instantiate(replyPrefab, replySection);
			ChatProfile senderProfile = chatData.chatProfiles[(int)message.sender];
			display.Set(message, senderProfile);
			replies.Add(display);
		}

	}
}
