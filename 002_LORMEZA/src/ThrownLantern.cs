/*
 * Records the nearest solid contact point from trigger events. On the next physics step it
 * reflects the projectile away from that point.
 */
using UnityEngine;

public class ThrownLantern : MonoBehaviour
{
    public LORMEZA.StraightProjectile projectile;
    public float nonBounceTime = .05f;
    Vector3 closestClosest = Vector3.zero;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.isTrigger)
        {
            var closest = other.ClosestPoint(transform.position);
            // Vector3.zero means "no contact yet", so the first contact is always kept.
            if (closestClosest == Vector3.zero || Vector3.Distance(closest, transform.position) < Vector3.Distance(closestClosest, transform.position))
                closestClosest = closest;
        }
    }

    private void FixedUpdate()
    {
        if (closestClosest != Vector3.zero)
        {
            // The reflect direction runs from the contact to the lantern; for example, a wall
            // point at x=1 with the lantern at x=0 gives (-1,0,0).
            var diff = (transform.position - closestClosest).normalized;
            projectile.Reflect(diff);
            // Clearing the point makes each physics step reflect at most once.
            closestClosest = Vector3.zero;
        }
    }
}
