/*
 * Serializable chat content. A ChatData asset holds participant profiles and threads. Each thread
 * has an opening post and its replies, and every author is a ChatParticipant value.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ChatMessage {
	public ChatParticipant sender;
	[TextArea(3, 40)]
	public string content;
}

[System.Serializable]
[CreateAssetMenu(fileName = "ChatThread", menuName = "Chat/Thread")]
public class ChatThread : ScriptableObject {
	public ChatParticipant op;
	public string title;
	[TextArea(7, 40)]
	public string originalMessage;
	public List<ChatMessage> messages;
}

[System.Serializable]
public class ChatProfile {
	public ChatParticipant participantType;
	public string displayName;
	public string username;
	public Texture2D icon;
}
[System.Serializable]
[CreateAssetMenu(fileName = "ChatData", menuName = "Chat/Chat Data")]
public class ChatData : ScriptableObject {
	/// <summary>
	/// ChatWindow indexes this array by the ChatParticipant value.
	/// </summary>
	public ChatProfile[] chatProfiles;
	public ChatThread[] chatThreads;
}
