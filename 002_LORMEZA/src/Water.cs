/*
 * A trigger volume that splashes where a solid collider enters, at the water's surface height. It
 * also instantly hits any damageable on that object and unlocks the Splash achievement when a
 * chest falls in.
 */
using System.Collections;
using System.Collections.Generic;
using LORMEZA;
using UnityEngine;

public class Water : MonoBehaviour
{
    public GameObject effectPrefabs;

    private void OnTriggerEnter(Collider other)
    {
        if (other.isTrigger)
            return;
        // The splash uses the entering object's x and z with the water's own y.
        var pos = new Vector3(other.transform.position.x, transform.position.y, other.transform.position.z);
        SplashAt(pos);

        // Looks for the damageable on the parent if the collider has one, otherwise on the
        // collider's own object; the hit is attributed to the player.
        var dmgable = other.transform.parent != null ? other.transform.parent.gameObject.GetComponent<IDamageable>() : other.gameObject.GetComponent<IDamageable>();
        if (dmgable != null)
            dmgable.TakeHit(GameManager.instance.playerInst, DamageType.Instant, false);

        if (other.GetComponent<ChestInteractionTrigger>())
        {
            GameManager.instance.achievementManager.TryUnlock(AchievementType.Splash);
        }

    }

    public void SplashAt(Vector3 pos)
    {
        var inst = Instantiate(effectPrefabs, pos, Quaternion.identity);
        StartCoroutine(DestroyAfterTime(inst, 3));
    }

    IEnumerator DestroyAfterTime(GameObject ob, float time)
    {
        yield return new WaitForSeconds(time);
        // The check skips an effect already destroyed elsewhere during the 3 seconds.
        if (ob != null)
            Destroy(ob);
    }

}
