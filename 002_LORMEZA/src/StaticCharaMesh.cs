/*
 * Holds references to a character's mesh renderer and hat plane transform.
 */
using UnityEngine;

public class StaticCharaMesh : MonoBehaviour
{
    public MeshRenderer rend;
    public Transform hatPlane;
}
