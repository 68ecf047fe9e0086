using System.Linq;
using UnityEngine;

namespace LORMEZA
{
    /// <summary>
    /// Completes every target once all of them are pending at the same time.
    /// </summary>
    public class TargetGroup : MonoBehaviour
    {
        public Target[] targets;

        private void Awake()
        {
            foreach (var t in targets)
            {
                t.RegisterToGroup(this);
            }
        }

        public void CheckComplete()
        {
            if (targets.All(t => t.IsPending()))
            {
                foreach (var t in targets)
                {
                    t.Complete();
                }
            }
        }
    }
}
