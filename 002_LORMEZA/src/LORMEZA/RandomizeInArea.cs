/*
 * At Start moves each of objectsToPlace to a random point in a box of the given size centred on
 * this object, seeded by eventId and the player name so a name gets the same layout.
 */
using UnityEngine;

namespace LORMEZA
{
    public class RandomizeInArea : MonoBehaviour
    {
        public int eventId;
        public GameObject[] objectsToPlace;

        public Vector3 size;

        private void Start() {
            Random.InitState(eventId + GetNameNum(GameManager.instance.playerName));

            foreach(var obj in objectsToPlace) {
                obj.transform.position = transform.position + new Vector3(Random.Range(-size.x/2, size.x/2), Random.Range(-size.y/2, size.y/2), Random.Range(-size.z/2, size.z/2));
            }
        }

        private int GetNameNum(string name) {
            int output = 0;
            foreach (char c in name) {
                // Base-26 digits counted from 'A': "BC" gives 1 × 26 + 2 = 28.
                output = output * 26 + (c - 'A');
            }
            return output;
        }
    }
}
