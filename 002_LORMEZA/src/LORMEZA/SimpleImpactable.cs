/*
 * Receives impacts as an impulse on its rigidbody and ignores the damage flag.
 */
using UnityEngine;
namespace LORMEZA
{
    public class SimpleImpactable : MonoBehaviour, IImpactable
    {
        public Rigidbody rb;
        public void AddImpact(Vector3 dir, float force, bool damage = true)
        {
            rb.AddForce(dir * force, ForceMode.Impulse);
        }
    }
}
