// Stand-in for UnityEngine (core): LayerMask with the project's fixed layer table.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table, not from the project settings Unity reads.
        /// </summary>
        static readonly string[] names = MakeNames();

        static string[] MakeNames()
        {
            var n = new string[32];
            n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
            n[6] = "Character"; n[7] = "IgnoreCameraRaycast";
            return n;
        }

        public int value;

        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        public static int NameToLayer(string name) => Array.IndexOf(names, name);

        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var s in layerNames) { int l = NameToLayer(s); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }
}
