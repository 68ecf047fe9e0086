/*
 * Presses a plate while any non-trigger collider stands on it. The first collider swaps the
 * material, tweens the plate down and fires onPress. When the last collider leaves, the plate
 * tweens back and onRelease fires, unless canRelease is false. An optional MultiEventTrigger is
 * registered on Awake.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using LORMEZA;

public class PressurePlate : MonoBehaviour
{
    public Renderer plate;
    public Vector3 localPressedPos;
    public Vector3 localUnpressedPos;
    public Material pressedMat;
    public Material unpressedMat;

    public float pressTime = 0.2f;

    public MultiEventTrigger multiEventTrigger;

    public bool canRelease = true;
    public UnityEvent onPress;
    public UnityEvent onRelease;

    /// <summary>
    /// Each collider is counted once, and the count, not which objects are present, decides press
    /// and release.
    /// </summary>
    private List<Collider> collidersInRange = new List<Collider>();

    private void Awake() {
        if (multiEventTrigger != null) {
            multiEventTrigger.Register();
        }
    }
    
    private void OnTriggerEnter(Collider other) {
        if (!other.isTrigger && !collidersInRange.Contains(other)) {
            if (collidersInRange.Count == 0) {
                plate.material = pressedMat;
                plate.transform.DOLocalMove(localPressedPos, pressTime);
            }

            collidersInRange.Add(other);

            // Checked after adding, so onPress fires only for the first collider and not on later
            // arrivals.
            if (collidersInRange.Count == 1) {
                onPress.Invoke();
            }
        }
    }
    
    private void OnTriggerExit(Collider other) {
        if (collidersInRange.Contains(other)) {
            collidersInRange.Remove(other);

            if (collidersInRange.Count == 0 && canRelease) {
                plate.material = unpressedMat;
                plate.transform.DOLocalMove(localUnpressedPos, pressTime);

                onRelease.Invoke();
            }   
        }
    }

    private void Update() {
        if (collidersInRange.Count > 0) {
            // Destroyed colliders read as null and may leave without a trigger exit, so they are
            // purged here; iterating backwards keeps indices valid during RemoveAt.
            for (int i = collidersInRange.Count - 1; i >= 0; i--) {
                if (collidersInRange[i] == null) {
                    collidersInRange.RemoveAt(i);
                }
            }

            //inelegant way of handling this, but it works
            if (collidersInRange.Count == 0 && canRelease) {
                plate.material = unpressedMat;
                plate.transform.DOLocalMove(localUnpressedPos, pressTime);

                onRelease.Invoke();
            }
        }
    }
}
