/*
 * Raises a spike by height when any non-trigger collider enters its trigger and plays a sound once
 * per activation. It lowers the spike after the last collider leaves if returnAfter is set;
 * otherwise the spike stays up.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProximitySpike : MonoBehaviour
{
    public Transform spike;
    public AudioSource aud;
    public float height = 3;

    public float upSpeed = 15;
    public float downSpeed = 3;

    public bool returnAfter = true;

    private List<Collider> inRange = new List<Collider>();

    private bool activated;
    private Vector3 downPos;
    private Vector3 upPos;

    private void Start() {
        // Both positions are world-space points captured once, and the spike moves toward them
        // every physics step.
        downPos = spike.position;
        upPos = spike.position + (Vector3.up * height);
    }

    private void FixedUpdate() {
        if (activated) {
            // With the defaults, rising 3 units at 15 per second takes 0.2 s, and falling at 3 per
            // second takes 1 s.
            spike.position = Vector3.MoveTowards(spike.position, upPos, upSpeed * Time.fixedDeltaTime);
        }
        else {
            spike.position = Vector3.MoveTowards(spike.position, downPos, downSpeed * Time.fixedDeltaTime);
        }
    }

    private void OnTriggerEnter(Collider other) {
        if (other.isTrigger) {
            return;
        }

        if (!inRange.Contains(other)) {
            inRange.Add(other);

            if (!activated) {
                activated = true;
                aud.Play();
            }
        }
    }

    public void OnTriggerExit(Collider other) {
        if (inRange.Contains(other)) {
            inRange.Remove(other);

            if (activated && inRange.Count == 0 && returnAfter) {
                activated = false;
            }
        }
    }
}
