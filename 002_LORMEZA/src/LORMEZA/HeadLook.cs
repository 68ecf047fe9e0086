using UnityEngine;

namespace LORMEZA
{
    /// <summary>
    /// On the head bone: while a manual target is set, the head faces it after the animation has
    /// posed it; otherwise the animation alone moves the head.
    /// </summary>
    public class HeadLook : MonoBehaviour
    {
        private Transform manualTarget;

        public void SetManualLookChara(Transform target)
        {
            manualTarget = target;
        }

        public void StopManualLookChara()
        {
            manualTarget = null;
        }

        private void LateUpdate()
        {
            if (manualTarget != null)
            {
                transform.LookAt(manualTarget);
            }
        }
    }
}
