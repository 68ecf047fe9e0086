/*
 * One asset gathers the game's lookup tables, all keyed by string except music clips, which are
 * keyed by MusicTrack. It also holds the player and NPC references and a list of letter
 * descriptions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace LORMEZA {
	[CreateAssetMenu(menuName = "SharedData", fileName = "SharedData")]
	public class SharedData : ScriptableObject {
		public PlayerController playerCharacter;
		public NPC npcCharacter;
		public GenericDictionary<string, CharacterProfile> characters = new GenericDictionary<string, CharacterProfile>();
		public GenericDictionary<string, Item> items = new GenericDictionary<string, Item>();
		public GenericDictionary<string, HeldItem> heldItems = new GenericDictionary<string, HeldItem>();
		/// <summary>
		/// Unlike the other tables, this one has no initializer, so it is null unless serialized
		/// data fills it.
		/// </summary>
		public GenericDictionary<string, AssetReference> scenes;
		public GenericDictionary<string, AudioClip> audioClips = new GenericDictionary<string, AudioClip>();
		public GenericDictionary<MusicTrack, AudioClip> musicTracks = new GenericDictionary<MusicTrack, AudioClip>();
		public GenericDictionary<string, Quest> quests = new GenericDictionary<string, Quest>();
		public List<LetterDescription> letterDescriptions = new List<LetterDescription>();
	}
}
