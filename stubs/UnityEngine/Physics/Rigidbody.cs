// Stand-in for UnityEngine (physics): bodies that move by their velocity each fixed step (no collision response).
using System;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public bool useGravity = true, isKinematic;
        public Vector3 centerOfMass;
        [NonSerialized] public Vector3 linearVelocity;
        // Forces wait for the next fixed step, as in Unity.
        [NonSerialized] Vector3 pending;

        public Rigidbody() => Physics.Register(this);

        public Vector3 position => transform.position;
        public void MovePosition(Vector3 p) => transform.position = p;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => pending += mode switch
        {
            ForceMode.Force => force / mass * Time.fixedDeltaTime,
            ForceMode.Acceleration => force * Time.fixedDeltaTime,
            ForceMode.Impulse => force / mass,
            _ => force,
        };
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
        // No rotation is simulated: the torque only adds to the kept angular velocity.
        public Vector3 angularVelocity;
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularVelocity += transform.TransformDirection(torque) / mass * Time.fixedDeltaTime;

        // Pushes away from the explosion (lifted by upwardsModifier below it), falling off linearly to nothing at the
        // radius; a radius of 0 pushes with full force at any distance.
        public void AddExplosionForce(float force, Vector3 at, float radius, float upwardsModifier = 0, ForceMode mode = ForceMode.Force)
        {
            var p = transform.position;
            float dist = Vector3.Distance(p, at);
            if (radius > 0 && dist > radius) return;
            var dir = (p - (at + Vector3.down * upwardsModifier)).normalized;
            AddForce(dir * (force * (radius > 0 ? 1 - dist / radius : 1)), mode);
        }

        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                linearVelocity += pending + (useGravity ? Physics.gravity * dt : Vector3.zero);
                transform.position += linearVelocity * dt;
            }
            pending = Vector3.zero;
        }
    }

    public class Rigidbody2D : Component
    {
        [NonSerialized] public Vector2 linearVelocity;

        public Rigidbody2D() => Physics.Register(this);

        public float linearVelocityX { get => linearVelocity.x; set => linearVelocity.x = value; }
        public float linearVelocityY { get => linearVelocity.y; set => linearVelocity.y = value; }

        internal void Integrate(float dt)
        {
            linearVelocity += Physics.gravity2D * dt;
            transform.position += (Vector3)(linearVelocity * dt);
        }
    }
}
