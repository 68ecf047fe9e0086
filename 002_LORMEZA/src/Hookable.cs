/*
 * Holds a root and a Rigidbody; root falls back to this transform.
 */
using UnityEngine;

public class Hookable : MonoBehaviour
{
    public Transform root;
    public Rigidbody rb;

    private void Start() {
        if (root == null) {
            root = transform;
        }
    }
}
