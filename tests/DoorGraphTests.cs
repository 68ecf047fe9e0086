/*
 * Tests for the door graph data: scene nodes with door edges, their ids and editor rectangles, the
 * node's menu attribute, and connections that link a door on one node to a door on another. Nodes
 * and connections are built directly in a new asset and checked without the engine loop.
 */
using System.Linq;
using melnevex.DoorGraph;
using UnityEngine;
using Xunit;

public class DoorGraphTests : EngineTest
{
    [Fact]
    public void DG1_MapScenesAndDoors()
    {
        var asset = ScriptableObject.CreateInstance<DoorGraphAsset>();
        Assert.Empty(asset.Nodes);
        Assert.Empty(asset.Connections);
        var r = new Rect(1, 2, 30, 40);
        for (int i = 0; i < 2; i++)
        {
            var node = new DoorGraphNode();
            // Both nodes get identical door data, so any difference in ids must come from the node
            // and door constructors.
            node.doors.Add(new DoorEdge { name = "door", direction = CardinalDirection.East });
            node.SetPosition(r);
            asset.Nodes.Add(node);
        }
        Assert.Equal(2, asset.Nodes.Count);
        Assert.NotEqual(asset.Nodes[0].id, asset.Nodes[1].id);
        Assert.NotEqual(asset.Nodes[0].doors[0].id, asset.Nodes[1].doors[0].id);
        Assert.Equal(r, asset.Nodes[0].Position);
        var info = (NodeInfoAttribute)typeof(DoorGraphNode).GetCustomAttributes(typeof(NodeInfoAttribute), false).Single();
        Assert.Equal("Scene", info.Title);
        Assert.Equal("Scene", info.MenuItem);
        // A single-argument attribute leaves MenuItem as the empty string.
        Assert.Equal("", new NodeInfoAttribute("T").MenuItem);
    }

    [Fact]
    public void DG2_LinkTwoDoors()
    {
        var asset = ScriptableObject.CreateInstance<DoorGraphAsset>();
        asset.Connections.Add(new DoorGraphConnection("n1", "d1", "n2", "d2"));
        // The test expects the list element to be held by value: editing port1 on the local copy
        // leaves the stored connection unchanged, and ports compare equal by their node and door
        // ids.
        var copy = asset.Connections[0];
        copy.port1.doorId = "edited";
        Assert.Equal(new DoorGraphConnectionPort("n1", "d1"), asset.Connections[0].port1);
        Assert.Equal(new DoorGraphConnectionPort("n2", "d2"), asset.Connections[0].port2);
        Assert.Equal("edited", copy.port1.doorId);
    }
}
