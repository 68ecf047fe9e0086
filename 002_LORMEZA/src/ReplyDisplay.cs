/*
 * Fills one reply row with the sender's display name and the message text.
 */
using TMPro;
using UnityEngine;

public class ReplyDisplay : MonoBehaviour
{
    public TMP_Text nameBox;
    public TMP_Text content;

    public void Set(ChatMessage message, ChatProfile sender) {
        nameBox.SetText(sender.displayName);
        content.SetText(message.content);
    }
}
