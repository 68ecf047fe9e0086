/*
 * At Start invokes at most one of eventTypes, chosen by a draw seeded with eventId plus the
 * player's name, so a given name and eventId give the same choice.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Text.RegularExpressions;

namespace LORMEZA
{
    public class MutuallyExclusiveEvents : MonoBehaviour
    {
        [System.Serializable]
        public class EventType{
            public bool nameConditional;
            public string nameCondition;
            public bool chanceConditional;
            public float chance;
            
            public UnityEvent unityEvent;
        }


        public EventType[] eventTypes;
        public int eventId;

        private void Start() {
            Random.InitState(eventId + GetNameNum(GameManager.instance.playerName));

            float rand = Random.value;
            float cumulativeChance = 0;
            EventType possibleEventType = null;
            
            foreach(var eventType in eventTypes) {
                // Entries failing their name pattern are skipped and add no chance; one without a
                // chance condition wins as soon as reached.
                if (!eventType.nameConditional || Regex.IsMatch(GameManager.instance.playerName, eventType.nameCondition)) {
                    if (eventType.chanceConditional) {
                        cumulativeChance += eventType.chance;
                        // Example: chances 0.3 then 0.5 with rand 0.6 skip the first (0.6 ≥ 0.3)
                        // and pick the second (0.6 < 0.8); with rand 0.9 neither is picked.
                        if (rand < cumulativeChance) {
                            possibleEventType = eventType;
                            break;
                        }
                    } else {
                        possibleEventType = eventType;
                        break;
                    }
                }
            }

            if (possibleEventType != null) {
                possibleEventType.unityEvent.Invoke();
            }
        }

        /// <summary>
        /// Reads the name as base-26 digits counted from 'A': "BC" gives 1 × 26 + 2 = 28.
        /// </summary>
        private int GetNameNum(string name) {
            int output = 0;
            foreach (char c in name) {
                output = output * 26 + (c - 'A');
            }
            return output;
        }
    }
}
