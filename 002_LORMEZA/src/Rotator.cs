/*
 * Spins the object at a constant Euler rate per second, independent of frame rate.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    public Vector3 rotationPerSecond = Vector3.up * 180;

    private void Update()
    {
        transform.Rotate(rotationPerSecond * Time.deltaTime);
    }
}
