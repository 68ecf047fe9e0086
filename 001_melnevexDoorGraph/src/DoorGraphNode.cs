/*
 * Defines a scene node of the door graph and the doors it holds. Every node and every door gets a
 * new GUID string when it is constructed. The GUID sits in a serialized private field and is read
 * through the id property, so it stays the same when Unity reloads the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace melnevex.DoorGraph
{
    [Serializable, NodeInfo("Scene", "Scene")]
    public class DoorGraphNode
    {
        public string sceneName;
        public string id
        {
            get { return guid; }
        }
        /// <summary>
        /// Only NewGUID writes this field, and id exposes it read-only.
        /// </summary>
        [SerializeField] private string guid;
        /// <summary>
        /// Editor rectangle of the node; it changes only through SetPosition.
        /// </summary>
        [SerializeField] private Rect position;
        public Rect Position => position;
        public List<DoorEdge> doors;
        public string typeName;
        
        public DoorGraphNode()
        {
            NewGUID();
            doors = new List<DoorEdge>();
        }

        private void NewGUID()
        {
            guid = Guid.NewGuid().ToString();
        }

        public void SetPosition(Rect position)
        {
            this.position = position;
        }
    }

    [Serializable]
    public class DoorEdge
    {
        public string id
        {
            get { return guid; }
        }
        [SerializeField] private string guid;
        public string name;
        public CardinalDirection direction;
        public DoorEdge()
        {
            guid = Guid.NewGuid().ToString();
        }
    }
}
