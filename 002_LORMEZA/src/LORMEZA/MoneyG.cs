/*
 * Runs a bobbing collectible. The first player contact stops it, sets the optional persistent
 * switch and awaits the UI's collect routine.
 */
using UnityEngine;

namespace LORMEZA
{
    public class MoneyG : MonoBehaviour
    {
        public float maxBounce;
        public float bounceTime = 3f;
        public Rotator rotator;
        public PersistentSwitch pSwitch;

        private bool collected;
        private float baseHeight;
        
        void Start()
        {
            baseHeight = this.transform.position.y;
        }

        void Update()
        {
            // bounceTime acts as angular speed in radians per second, so the default of 3 gives a
            // bob cycle of about 2.1 seconds.
            this.transform.position = new Vector3(transform.position.x, baseHeight + Mathf.Sin(Time.time * bounceTime) * maxBounce, transform.position.z);
        }

        private async Awaitable OnTriggerEnter(Collider other)
        {
            Chara chara = other.GetComponent<Chara>();

            if (chara != null && chara.player)
            {
                if (!collected)
                {
                    // The collected flag guards against repeat pickups, because disabling the
                    // component stops Update but not trigger messages.
                    collected = true;
                    rotator.enabled = false;
                    enabled = false;

                    if (pSwitch != null)
                    {
                        pSwitch.ChangeState(true);
                    }
                    
                    await GameManager.instance.ui.CollectG(this);

                }
            }
        }
    }
}
