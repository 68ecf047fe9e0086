/*
 * Applies a single impulse explosion to nearby rigidbodies one frame after spawning, then destroys
 * itself after a delay. A rigidbody is pushed only if a ray from the centre to its collider is not
 * blocked, except for players and layer-8 objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExplosionForce : MonoBehaviour
{
    public float explosionForce = 500;
    public float forceRadius = 3;
    public float deletedAfter = 3;

    private IEnumerator Start()
    {
        yield return null;

        var cols = Physics.OverlapSphere(transform.position, forceRadius);

        // Each rigidbody is collected once, even if several of its colliders overlap the sphere.
        List<Rigidbody> rigidbodies = new List<Rigidbody>();

        foreach (var col in cols)
        {
            if (col.attachedRigidbody != null && !rigidbodies.Contains(col.attachedRigidbody))
            {
                var direction = (col.transform.position - transform.position).normalized;
                float dist = Vector3.Distance(transform.position, col.transform.position);
                // Rays ignore the IgnoreCameraRaycast layer and end at the collider's transform
                // position, not its surface.
                LayerMask mask = ~LayerMask.GetMask("IgnoreCameraRaycast");
                var hits = Physics.RaycastAll(new Ray(transform.position, direction), dist, mask);
                bool canHit = true;
                foreach (var hit in hits)
                {
                    // A hit blocks the collider only if it is not this object, not the collider
                    // itself, not tagged Bomb and not a trigger; colliders on layer 12 are never
                    // blocked.
                    if (hit.collider.transform != transform && hit.collider.transform != col.transform && hit.collider.tag != "Bomb" && !hit.collider.isTrigger
                        && col.gameObject.layer != 12)
                    {
                        canHit = false;
                    }
                }
                // Players and layer-8 objects are pushed even when obstructed.
                if (col.transform.tag == "Player" || col.gameObject.layer == 8)
                    canHit = true;
                if (canHit)
                    rigidbodies.Add(col.attachedRigidbody);
            }
        }

        foreach (var rigidbody in rigidbodies)
        {
            // The radius is stretched 50 times (3 becomes 150), so distance falloff within the
            // overlap sphere is slight; the upwards modifier is ±1, following the sign of the
            // force.
            rigidbody.AddExplosionForce(explosionForce, transform.position, forceRadius * 50, Mathf.Sign(explosionForce), ForceMode.Impulse);
        }

        StartCoroutine(Delete());

    }

    IEnumerator Delete()
    {
        yield return new WaitForSeconds(deletedAfter);

        Destroy(gameObject);
    }
}
