// Stand-in for UnityEngine (physics): colliders, each one plainly its world axis-aligned box.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true, isTrigger;

        public Collider() => Physics.Register(this);

        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>(true);
        // Unity gives an empty box for a disabled collider or an inactive object.
        public Bounds bounds => Live ? Box : default;
        public Vector3 ClosestPoint(Vector3 position) => Box.ClosestPoint(position);

        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;
        internal virtual Bounds Box => BoxOf(Vector3.zero, Vector3.one);

        internal static Vector3 Abs(Vector3 v) => new Vector3(MathF.Abs(v.x), MathF.Abs(v.y), MathF.Abs(v.z));
        // The box enclosing a local box (half: world-sized half extents along the local axes), rotated with the transform.
        internal Bounds Enclose(Vector3 center, Vector3 half) => new Bounds(transform.TransformPoint(center), Physics.Spread(transform.rotation, half) * 2);
        internal Bounds BoxOf(Vector3 center, Vector3 size) => Enclose(center, Vector3.Scale(Abs(transform.lossyScale), size * 0.5f));
        internal Bounds CapsuleOf(Vector3 center, float radius, float height, int axis)
        {
            var s = Abs(transform.lossyScale);
            float r = radius * Mathf.Max(s[(axis + 1) % 3], s[(axis + 2) % 3]);
            var half = Vector3.one * r;
            half[axis] = Mathf.Max(height * s[axis] / 2, r);
            return Enclose(center, half);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Bounds Box => BoxOf(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Bounds Box
        {
            get { var s = Abs(transform.lossyScale); return new Bounds(transform.TransformPoint(center), Vector3.one * (2 * radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z)))); }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2;
        public int direction = 1;
        internal override Bounds Box => CapsuleOf(center, radius, height, direction);
    }

    // No mesh data in the stand-in: a unit box under the transform.
    public class MeshCollider : Collider { }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2, skinWidth = 0.08f;
        [NonSerialized] bool grounded;
        public bool isGrounded => grounded;
        internal override Bounds Box => CapsuleOf(center, radius, height, 1);

        // Moves without collision response; grounded when a solid box lies directly under the feet after the move.
        public void Move(Vector3 motion)
        {
            transform.position += motion;
            var b = Box;
            var feet = new Bounds(new Vector3(b.center.x, b.min.y, b.center.z), new Vector3(b.size.x, skinWidth * 2, b.size.z));
            grounded = false;
            foreach (var c in Physics.Live())
                if (!c.isTrigger && !c.transform.IsChildOf(transform) && c.Box.Intersects(feet) && c.Box.min.y < b.min.y) grounded = true;
        }
    }
}
