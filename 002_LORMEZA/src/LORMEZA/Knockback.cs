using UnityEngine;

namespace LORMEZA
{
    /// <summary>
    /// Pushes the IImpactable it touches straight away from itself, along the ground; the owner of
    /// the letter it belongs to is not pushed.
    /// </summary>
    public class Knockback : MonoBehaviour
    {
        public float force = 10f;

        private void OnTriggerEnter(Collider other)
        {
            Push(other);
        }

        private void OnCollisionEnter(Collision collision)
        {
            Push(collision.collider);
        }

        private void Push(Collider other)
        {
            IImpactable impactable = other.GetComponentInParent<IImpactable>();
            Letter letter = GetComponentInParent<Letter>();
            if (impactable == null || letter != null && (object)impactable == letter.owner)
                return;
            Vector3 dir = other.transform.position - transform.position;
            dir.y = 0;
            impactable.AddImpact(dir.normalized, force);
        }
    }
}
