/*
 * Maps names to voice clips. GetSound returns null instead of throwing when a name is absent.
 */
using UnityEngine;

namespace LORMEZA {
	[CreateAssetMenu(menuName = "Scriptable Objects/VoiceSet", fileName = "VoiceSet")]
	public class VoiceSet : ScriptableObject {
		[SerializeField]
		GenericDictionary<string, AudioClip> clips;

		public AudioClip GetSound(string name) {
			if (clips.ContainsKey(name))
				return clips[name];
			return null;
		}
	}
}
