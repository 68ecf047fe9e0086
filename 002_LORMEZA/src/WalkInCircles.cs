/*
 * Moves the object forward each frame and, on meeting a wall or losing ground, turns it 90 degrees
 * over turnTime; repeated turns trace a loop around an area.
 */
using DG.Tweening;
using UnityEngine;

public class WalkInCircles : MonoBehaviour
{    public float turnTime = .5f;
    public float moveSpeed = 2;
    public bool counterClockwise = false;
    public float raycastDist = .2f;
    public Transform raycastStart;
    public Transform groundCheck;

    /// <summary>
    /// Blocks movement and new turns while a Turn90 coroutine runs.
    /// </summary>
    private bool turning = false;

    private void Update()
    {
        Vector3 forward = transform.TransformDirection(Vector3.forward);

        // Move forward
        if (!turning) {
            transform.position += forward * moveSpeed * Time.deltaTime;
            // A hit from the forward ray within raycastDist, or no collider within 0.15 of
            // groundCheck, starts a turn.
            if (Physics.Raycast(raycastStart.position, forward, raycastDist) || !Physics.CheckSphere(groundCheck.position, .15f)) {
                StartCoroutine(Turn90());
            }
        }
    }

    private System.Collections.IEnumerator Turn90() {
        turning = true;

        float timer = 0;

        Quaternion startRot = transform.rotation;
        Quaternion endRot = transform.rotation * Quaternion.Euler(Vector3.up * 90 * (counterClockwise ? -1 : 1));
        while (timer < turnTime) {
            yield return null;
            timer += Time.deltaTime;
            transform.rotation = Quaternion.Slerp(startRot, endRot, timer / turnTime);
        }

        turning = false;
    }
}
