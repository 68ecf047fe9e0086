/*
 * Keeps a ghost raised above its start height and sinks it whenever the player's hierarchy is
 * inside its trigger, then rises again slowly once the player leaves.
 */
using DG.Tweening;
using LORMEZA;
using UnityEngine;

public class ProximityGhost : MonoBehaviour
{
    public float showHeight = 1;
    public float hideTime = 0.2f;
    public float showTime = 3;
    private bool showing;
    private float baseHeight;

    private void Awake() {
        baseHeight = transform.position.y;
        Appear();
    }

    private void OnTriggerEnter(Collider other) {
        // Comparing transform roots lets any collider in the player's hierarchy count, and the
        // showing flag skips repeat entries.
        if (showing && other.transform.root == GameManager.instance.playerInst.transform.root) {
            Hide();
        }
    }

    private void OnTriggerExit(Collider other) {
        if (!showing && other.transform.root == GameManager.instance.playerInst.transform.root) {
            Appear();
        }
    }

    private void Hide() {
        // Hides quickly and rises slowly, per hideTime and showTime; the move under way is dropped.
        DOTween.Kill(transform);
        transform.DOMoveY(baseHeight, hideTime);
        showing = false;
    }

    private void Appear() {
        // Killing the tweens on the transform first stops an unfinished hide from fighting the
        // rise.
        DOTween.Kill(transform);
        transform.DOMoveY(baseHeight + showHeight, showTime);
        showing = true;
    }
}
