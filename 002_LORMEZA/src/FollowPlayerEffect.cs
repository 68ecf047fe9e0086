/*
 * Each frame this object snaps to the player's position, skipping frames with no game manager or
 * player.
 */
using LORMEZA;
using UnityEngine;

public class FollowPlayerEffect : MonoBehaviour
{
    private void Update()
    {
        if (GameManager.instance != null && GameManager.instance.playerInst != null)
            transform.position = GameManager.instance.playerInst.transform.position;
    }
}
