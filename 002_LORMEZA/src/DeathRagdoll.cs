using UnityEngine;

public class DeathRagdoll : MonoBehaviour
{
    [SerializeField] private Rigidbody[] rigidbodies;
    [SerializeField] private Collider[] colliders;

    /// <summary>
    /// Hands the listed bones over to physics. Nothing here switches them back.
    /// </summary>
    public void RagdollIn() {
        //Enables the colliders and makes the rigid bodies non kinematic.
        foreach (Collider collider in colliders) collider.enabled = true;
        foreach (Rigidbody rigidbody in rigidbodies) rigidbody.isKinematic = false;
    }
}
