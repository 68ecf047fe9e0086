/*
 * On Start, sets the door's destination scene from the first condition whose regex matches the
 * player name. Array order sets priority, and with no match the door keeps its configured scene.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

namespace LORMEZA
{
    public class DoorChanger : MonoBehaviour
    {
        [Serializable]
        public struct DoorNameConditions
        {
            public string pattern;
            public string scene;
        }

        public Door door;
        public DoorNameConditions[] conditions;
        
        private void Start()
        {
            foreach (var c in conditions)
            {
                if (Regex.IsMatch(GameManager.instance.playerName, c.pattern))
                {
                    door.destinationSceneName = c.scene;
                    return;
                }
            }
            
        }
    }
}
