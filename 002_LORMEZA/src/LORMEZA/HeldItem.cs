using UnityEngine;

namespace LORMEZA
{
    /// <summary>
    /// A model that can be held in hand, listed in SharedData.heldItems.
    /// </summary>
    public class HeldItem : MonoBehaviour
    {
    }
}
