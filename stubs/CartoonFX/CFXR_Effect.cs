// Stand-in for Cartoon FX Remaster (CartoonFX): the global camera-shake setting keeps its value.
using UnityEngine;

namespace CartoonFX
{
    public class CFXR_Effect : MonoBehaviour
    {
        public static float GLOBAL_CAMERA_SHAKE_MULTIPLIER = 1;
        static CFXR_Effect() => Engine.onReset += () => GLOBAL_CAMERA_SHAKE_MULTIPLIER = 1;
    }
}
