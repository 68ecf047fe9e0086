/*
 * Launches the object along world +X at speed when it wakes.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

public class Bullet : MonoBehaviour
{
    public float speed = 15;
    public Rigidbody rb;

    private void Awake()
    {
        rb.linearVelocity = Vector3.right * speed;
    }
}
