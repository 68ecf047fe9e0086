// Stand-in for UnityEngine (physics): each enabled collider is its axis-aligned box.
namespace UnityEngine
{
    public class Collider : Component { }
}
