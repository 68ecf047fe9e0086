/*
 * Tracks Hookable objects whose colliders are inside this object's trigger and returns the nearest
 * one on request. Entries are added on trigger enter without duplicates and removed on exit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Hook : MonoBehaviour
{
    List<Hookable> hookables = new List<Hookable>();

    void OnTriggerEnter(Collider other)
    {
        Hookable h = other.GetComponent<Hookable>();
        if (h != null && !hookables.Contains(h))
            hookables.Add(h);
    }

    void OnTriggerExit(Collider other)
    {
        Hookable h = other.GetComponent<Hookable>();
        if (h != null && hookables.Contains(h))
            hookables.Remove(h);
    }

    public Hookable ClosestHookable()
    {
        // Destroyed entries compare equal to null under Unity's rules and are filtered out; the
        // result is null when nothing is in range.
        return hookables.Where(x => x != null).OrderBy(x => Vector3.Distance(transform.position, x.transform.position)).FirstOrDefault();
    }
}
