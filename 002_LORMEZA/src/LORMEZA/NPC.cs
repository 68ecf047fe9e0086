using UnityEngine;

namespace LORMEZA
{
    /// <summary>
    /// Marks the NPC prefab; its Chara sits beside it.
    /// </summary>
    public class NPC : MonoBehaviour
    {
    }
}
