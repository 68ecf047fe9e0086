using UnityEngine;

namespace LORMEZA
{
    /// <summary>
    /// Moves in a straight line at velocity each physics step: its body is given the velocity, or,
    /// with no (or a kinematic) body, the transform is moved. It only moves; bounces and hits are
    /// up to the scripts beside it, which read source (the shooter, never to be hit) and
    /// useTrigger (its contacts are trigger contacts).
    /// </summary>
    public class StraightProjectile : MonoBehaviour
    {
        [SerializeField] private Vector3 startVelocity;
        public GameObject source;
        public bool useTrigger;

        private Rigidbody rb;

        /// <summary>
        /// Starts as the prefab's velocity; zero stops it.
        /// </summary>
        public Vector3 velocity
        {
            get => startVelocity;
            set => startVelocity = value;
        }

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
        }

        public void SetMotion(Vector3 velocity)
        {
            this.velocity = velocity;
        }

        public void Reflect(Vector3 normal)
        {
            velocity = Vector3.Reflect(velocity, normal.normalized);
        }

        private void FixedUpdate()
        {
            if (rb != null && !rb.isKinematic)
                rb.linearVelocity = velocity;
            else
                transform.position += velocity * Time.fixedDeltaTime;
        }
    }
}
