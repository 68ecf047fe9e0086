/*
 * Turns an eye toward a point one unit above the player on each frame. The turn is computed from
 * the rest rotation captured in Awake, not the current one, and RotateTowards caps it at 40
 * degrees from that pose, with no smoothing between frames.
 */
using UnityEngine;
namespace LORMEZA
{
    public class FollowEye : MonoBehaviour
    {
        private Quaternion startRot;
        private void Awake()
        {
            startRot = transform.rotation;
        }
        private void Update()
        {
            if(GameManager.instance != null && GameManager.instance.playerInst != null)
            {
                Vector3 playerPos = GameManager.instance.playerInst.transform.position + Vector3.up;

                Quaternion targetRotation = (Quaternion.FromToRotation(Vector3.up, (playerPos - transform.position).normalized));
                transform.rotation = Quaternion.RotateTowards(startRot, targetRotation * startRot, 40f);
            }
        }
    }
}
