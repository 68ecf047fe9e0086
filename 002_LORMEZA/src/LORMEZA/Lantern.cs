/*
 * Each hit toggles the lantern and swaps its material between on and off. It starts off on every
 * load because on is not serialized, and BlockEffects returns true.
 */
using UnityEngine;

namespace LORMEZA
{
    public class Lantern : MonoBehaviour, IDamageable
    {
        public Renderer rend;
        public Material offMat;
        public Material onMat;
        [System.NonSerialized] public bool on = false;

        public void TakeHit(Chara damager, DamageType damageType, bool trigger = false)
        {
            on = !on;

            rend.material = (on == true) ? onMat : offMat;
        }

        public bool BlockEffects()
        {
            return true;
        }
    }
}
