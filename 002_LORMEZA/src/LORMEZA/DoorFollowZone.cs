/*
 * Trigger zone for a door: the player entering starts the scene transition to the door's
 * destination, and once each party member has left again the zone switches off and closes the
 * door. Initiate arms it, clearing both tracking lists.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace LORMEZA
{
    public class DoorFollowZone : MonoBehaviour
    {
        private Door door;

        public void Initiate(Door door) {
            charasInRange = new List<Chara>();
            charasExited = new List<Chara>();
            gameObject.SetActive(true);
            this.door = door;
        }

        private List<Chara> charasInRange = new List<Chara>();
        private List<Chara> charasExited = new List<Chara>();

        private void OnTriggerEnter(Collider other) {
            Chara chara = other.GetComponent<Chara>();
            if (chara != null) {
                if (chara == GameManager.instance.playerInst) {
                    if (door != null) {
                        GameManager.StartSceneTransition(door.destinationSceneName, door.destinationDoorName);
                    }
                }
                if (!charasInRange.Contains(chara)) {
                    charasInRange.Add(chara);
                    // A character that re-enters is no longer counted as exited, so it must leave
                    // again before the door can close.
                    if (charasExited.Contains(chara)) {
                        charasExited.Remove(chara);
                    }
                }
            }
        }

        private void OnTriggerExit(Collider other) {
            Chara chara = other.GetComponent<Chara>();
            if (chara != null && charasInRange.Contains(chara)) {
                charasInRange.Remove(chara);
                if (!charasExited.Contains(chara)) {
                    charasExited.Add(chara);

                    // Except works as a set difference, so this is zero only when each party
                    // member is in charasExited; a party member that never entered keeps the zone
                    // active.
                    if (GameManager.instance.partyInst.Except(charasExited).Count() == 0) {
                        gameObject.SetActive(false);
                        if (door != null) {
                            door.Close();
                        }
                    }
                }
            }
        }
    }
}
