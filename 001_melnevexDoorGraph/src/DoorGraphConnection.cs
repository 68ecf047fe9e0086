/*
 * Describes a link between two doors as a pair of ports. Each port names a node id and a door id
 * as strings, such as the guid values that DoorGraphNode and DoorEdge expose.
 */
using System;

namespace melnevex.DoorGraph
{
    [Serializable]
    public struct DoorGraphConnection
    {
        public DoorGraphConnectionPort port1;
        public DoorGraphConnectionPort port2;
        
        public DoorGraphConnection(DoorGraphConnectionPort port1, DoorGraphConnectionPort port2)
        {
            this.port1 = port1;
            this.port2 = port2;
        }
        
        /// <summary>
        /// Builds both ports from raw ids, so the first pair of arguments becomes port1.
        /// </summary>
        public DoorGraphConnection(string nodeId1, string doorId1, string nodeId2, string doorId2)
        {
            port1 = new DoorGraphConnectionPort(nodeId1, doorId1);
            port2 = new DoorGraphConnectionPort(nodeId2, doorId2);
        }
    }
    
    [Serializable]
    public struct DoorGraphConnectionPort
    {
        /// <summary>
        /// A default struct leaves both ids null.
        /// </summary>
        public string nodeId;
        public string doorId;
        public DoorGraphConnectionPort(string nodeId, string doorId)
        {
            this.nodeId = nodeId;
            this.doorId = doorId;
        }
    }
}
