using UnityEngine;
using UnityEngine.Events;
using System.Linq;

namespace LORMEZA
{
    /// <summary>
    /// Event fires only while the switch variable is unset, then sets it so the event does not
    /// repeat. An event with no switch variable sets nothing.
    /// </summary>
    public class OneTimeEvent : PersistentSwitch
    {
        public UnityEvent possibleEvent;
        public CharacterProfile[] inPartyRequirements;

        private bool canDoEvent = true;

        public override void SetToSwitched(bool sceneLoad) {
            canDoEvent = false;
        }

        public override void SetToUnswitched(bool sceneLoad) {
            canDoEvent = true;
        }

        public void TryEvent() {
            if (!enabled) { return; }
            // Every listed profile must be in the party; an empty or null list imposes no
            // requirement.
            if (inPartyRequirements != null) {
                if (inPartyRequirements.Length > 0) {
                    if (!inPartyRequirements.All(x => GameManager.instance.inParty.Contains(x))) {
                        return;
                    }
                }
            }

            if (canDoEvent) {
                possibleEvent.Invoke();
                if (switchVariable != "") {
                    GameManager.instance.SetBool(TrueVarName(), true);
                }
            }
        }
    }
}
