/*
 * Invokes onTrigger when the player and enough characters with a required profile are inside the
 * trigger together, then by default disables its collider so it fires once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

namespace LORMEZA
{
    public class SimpleTriggerEvent : MonoBehaviour
    {
        public UnityEvent onTrigger;
        public CharacterProfile[] requiredCharacters;
        public bool disableAfter = true;

        private bool playerInRange = false;
        private List<Chara> charasInRange = new List<Chara>();

        private void OnTriggerEnter(Collider other) {
            Chara chara = other.GetComponent<Chara>();
            if (chara != null) {
                if (chara.player) {
                    playerInRange = true;
                } else if (!charasInRange.Contains(chara) && requiredCharacters.Contains(chara.profile)) {
                    charasInRange.Add(chara);
                }

                // Checked on each entry, so order does not matter: with two required profiles it
                // fires when the last of the player and both characters enters; with disableAfter
                // off, later entries fire again while this holds.
                if (playerInRange && charasInRange.Count >= requiredCharacters.Length) {
                    onTrigger.Invoke();
                    if (disableAfter) {
                        GetComponent<Collider>().enabled = false;
                    }
                }
            }
        }

        private void OnTriggerExit(Collider other) {
            Chara chara = other.GetComponent<Chara>();
            if (chara != null) {
                if (chara.player) {
                    playerInRange = false;
                } else if (charasInRange.Contains(chara)) {
                    charasInRange.Remove(chara);
                }
            }
        }
    }
}
