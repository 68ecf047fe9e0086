/*
 * Quest data assets: a quest has a title, completion text and an array of objectives, each with a
 * title, details, quantity and item. QuestProgress is a serializable record of a quest id,
 * objective index, count and completion flag.
 */
using UnityEngine;

namespace LORMEZA {
	[CreateAssetMenu(menuName = "Scriptable Objects/Quest", fileName = "Quest")]
	public class Quest : ScriptableObject {
		public string title;
		[TextArea]
		public string completeMessage;
		public Objective[] objectives;
	}

	[System.Serializable]
	public class Objective {
		public string title;
		[TextArea]
		public string details;
		public int quantity;
		public Item item;
	}

	[System.Serializable]
	public class QuestProgress {
		public string questId;
		public int currentObjective;
		public int quantity;
		public bool complete;
	}
}
