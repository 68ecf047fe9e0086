/*
 * Holds a marker type for door ports and the four directions a door can face.
 */
namespace melnevex.DoorGraph
{
    public class PortTypes
    {
        public class DoorPort {}
    }

    public enum CardinalDirection
    {
        North,
        East,
        South,
        West
    }
}
