/*
 * Declares a component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace LORMEZA
{
    public class Laser : MonoBehaviour
    {
    }
}
