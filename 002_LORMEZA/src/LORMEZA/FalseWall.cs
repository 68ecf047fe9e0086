/*
 * A breakable wall whose state is a persistent bool. Any hit sets the bool, and SetToSwitched
 * destroys the wall; outside a scene load it also detaches and shows the vfx, removing it after
 * five seconds.
 */
using UnityEngine;

namespace LORMEZA
{
    public class FalseWall : PersistentSwitch, IDamageable
    {
        public GameObject vfx;

        public void TakeHit(Chara damager, DamageType damageType, bool trigger)
        {
            GameManager.instance.SetBool(TrueVarName(), true);
        }

        public override void SetToSwitched(bool sceneLoad)
        {
            if(gameObject != null)
            {
                if(!sceneLoad && vfx != null)
                {
                    vfx.SetActive(true);
                    vfx.transform.SetParent(null);
                    Destroy(vfx, 5f);
                }
                    
                Destroy(gameObject);
            }
        }

        public bool BlockEffects()
        {
            return false;
        }
    }
}
