/*
 * Stores a door graph as a Unity asset made of scene nodes and the connections that pair their
 * doors.
 */
using System.Collections.Generic;
using UnityEngine;

namespace melnevex.DoorGraph
{
    [CreateAssetMenu(menuName = "DoorGraph/New Graph")]
    public class DoorGraphAsset : ScriptableObject
    {
        /// <summary>
        /// SerializeReference makes Unity store each node with its runtime type, so subclasses of
        /// DoorGraphNode keep their own fields.
        /// </summary>
        [SerializeReference] private List<DoorGraphNode> nodes;
        [SerializeField] private List<DoorGraphConnection> connections;
        public List<DoorGraphNode> Nodes => nodes;
        public List<DoorGraphConnection> Connections => connections;
        public DoorGraphAsset()
        {
            nodes = new List<DoorGraphNode>();
            connections = new List<DoorGraphConnection>();
        }
    }
}
