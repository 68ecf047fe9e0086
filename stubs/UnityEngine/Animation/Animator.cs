// Stand-in for UnityEngine (animation): the Animator keeps parameters and a current state name.
namespace UnityEngine
{
    public class Animator : Behaviour { }
}
