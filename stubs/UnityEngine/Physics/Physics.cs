// Stand-in for UnityEngine (physics): queries against the colliders' boxes, and the fixed step that moves bodies and
// sends trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider ? collider.transform : null;
    }

    public class Collision
    {
        internal Collision(Collider c, Vector3 i) { collider = c; impulse = i; }
        public Collider collider { get; }
        public Vector3 impulse { get; }
        public GameObject gameObject => collider.gameObject;
    }

    public static class Physics
    {
        const int AllLayers = -1, DefaultLayers = ~(1 << 2); // raycasts skip layer 2, "Ignore Raycast"
        internal static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static readonly Vector2 gravity2D = new Vector2(0, -9.81f);
        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static readonly List<Rigidbody2D> bodies2D = new List<Rigidbody2D>();
        // Pairs overlapping after the last step, by (lower id, higher id, is a trigger pair).
        static Dictionary<(int, int, bool), (Collider a, Collider b)> touching = new Dictionary<(int, int, bool), (Collider, Collider)>();

        static Physics()
        {
            Engine.physicsStep += Step;
            Engine.onReset += () => { colliders.Clear(); bodies.Clear(); bodies2D.Clear(); touching.Clear(); };
        }
        internal static void Register(Collider c) => colliders.Add(c);
        internal static void Register(Rigidbody b) => bodies.Add(b);
        internal static void Register(Rigidbody2D b) => bodies2D.Add(b);

        internal static IEnumerable<Collider> Live() => colliders.Where(c => c.Live);
        /// <summary>
        /// Every query here tests each collider's Box, never its exact shape, so a sphere or
        /// capsule counts as its whole box, unlike Unity's shape-exact queries.
        /// </summary>
        static IEnumerable<Collider> Query(int mask) => Live().Where(c => (mask & (1 << c.gameObject.layer)) != 0);
        /// <summary>
        /// A rotated box is replaced by the axis-aligned box that encloses it, so BoxCastAll can
        /// hit colliders that Unity's oriented cast would miss.
        /// </summary>
        internal static Vector3 Spread(Quaternion r, Vector3 half)
        {
            Vector3 a = r * new Vector3(half.x, 0, 0), b = r * new Vector3(0, half.y, 0), c = r * new Vector3(0, 0, half.z);
            return new Vector3(MathF.Abs(a.x) + MathF.Abs(b.x) + MathF.Abs(c.x), MathF.Abs(a.y) + MathF.Abs(b.y) + MathF.Abs(c.y), MathF.Abs(a.z) + MathF.Abs(b.z) + MathF.Abs(c.z));
        }

        // ---- queries ----
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultLayers)
            => Nearest(Sweep(origin, Vector3.zero, 0, direction, maxDistance, layerMask, false), out _);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultLayers)
            => Nearest(Sweep(ray.origin, Vector3.zero, 0, ray.direction, maxDistance, layerMask, false), out hitInfo);
        /// <summary>
        /// RaycastAll and the other *All queries return hits sorted nearest first here, while Unity
        /// gives them in no set order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultLayers)
            => Sweep(ray.origin, Vector3.zero, 0, ray.direction, maxDistance, layerMask, false).ToArray();
        /// <summary>
        /// The sphere is swept as a box of half side radius, so near a collider's edges and corners
        /// it reports a hit sooner than Unity's sphere cast.
        /// </summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultLayers)
            => Nearest(Sweep(origin, Vector3.one * radius, radius, direction, maxDistance, layerMask, false), out hitInfo);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultLayers)
            => Sweep(origin, Vector3.one * radius, radius, direction, maxDistance, layerMask, true).ToArray();
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo)
            => Nearest(Sweep(center, halfExtents, 0, direction, Mathf.Infinity, DefaultLayers, false), out hitInfo);
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultLayers)
            => Sweep(center, Spread(orientation, halfExtents), 0, direction, maxDistance, layerMask, true).ToArray();

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultLayers) => Query(layerMask).Any(c => c.Box.SqrDistance(position) <= radius * radius);
        public static bool CheckBox(Vector3 center, Vector3 halfExtents) => Query(DefaultLayers).Any(c => c.Box.Intersects(new Bounds(center, halfExtents * 2)));
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) => Query(layerMask).Where(c => c.Box.SqrDistance(position) <= radius * radius).ToArray();
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, int layerMask = AllLayers) => Query(layerMask).Where(c => c.Box.Intersects(new Bounds(center, halfExtents * 2))).ToArray();

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.FirstOrDefault();
            return hits.Count > 0;
        }

        // Sweeps a shape (a ray when half is zero; a sphere when radius > 0; else a box of half extents `half`) against
        // every box grown by the shape. A box the shape starts in is skipped, or with keepStarting reported as Unity's
        // *CastAll do: distance 0, point zero, normal against the sweep. Hits come back nearest first.
        static List<RaycastHit> Sweep(Vector3 origin, Vector3 half, float radius, Vector3 dir, float max, int mask, bool keepStarting)
        {
            dir = dir.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Query(mask))
            {
                var box = c.Box;
                var grown = new Bounds(box.center, (box.extents + half) * 2);
                if (radius > 0 ? box.SqrDistance(origin) <= radius * radius : grown.Contains(origin))
                {
                    if (keepStarting) hits.Add(new RaycastHit { collider = c, normal = -dir });
                    continue;
                }
                if (dir == Vector3.zero || !grown.IntersectRay(new Ray(origin, dir), out float t) || t < 0 || t > max) continue;
                var p = origin + dir * t;
                int axis = 0;
                for (int i = 1; i < 3; i++)
                    if (MathF.Abs(p[i] - grown.center[i]) - grown.extents[i] > MathF.Abs(p[axis] - grown.center[axis]) - grown.extents[axis]) axis = i;
                var n = Vector3.zero;
                n[axis] = Mathf.Sign(p[axis] - grown.center[axis]);
                hits.Add(new RaycastHit { collider = c, distance = t, point = box.ClosestPoint(p), normal = n });
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        // ---- the fixed step ----
        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            colliders.RemoveAll(c => c.destroyed); bodies.RemoveAll(b => b.destroyed); bodies2D.RemoveAll(b => b.destroyed);
            foreach (var b in bodies.ToArray()) if (b.gameObject.activeInHierarchy) b.Integrate(dt);
            foreach (var b in bodies2D.ToArray()) if (b.gameObject.activeInHierarchy) b.Integrate(dt);

            var live = Live().ToArray();
            var rbs = live.Select(c => c.attachedRigidbody).ToArray();
            var boxes = live.Select(c => c.Box).ToArray();
            var now = new Dictionary<(int, int, bool), (Collider, Collider)>();
            var mail = new List<(Collider to, string message, object arg)>();
            for (int i = 0; i < live.Length; i++)
                for (int j = i + 1; j < live.Length; j++)
                {
                    Collider a = live[i], b = live[j];
                    // Two static colliders never message; nor do two colliders of one body.
                    if (!rbs[i] && !rbs[j] && !(a is CharacterController) && !(b is CharacterController)) continue;
                    // Collision messages go to any pair with a body, kinematic ones included;
                    // Unity by default reports none between a kinematic body and a static or
                    // kinematic collider.
                    if (rbs[i] && rbs[i] == rbs[j] || !boxes[i].Intersects(boxes[j])) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    var key = Key(a, b, trigger);
                    now[key] = (a, b);
                    Post(mail, touching.ContainsKey(key) ? "Stay" : "Enter", a, b, trigger);
                }
            // Stopped overlapping, or one side was disabled, deactivated or destroyed.
            foreach (var p in touching)
                if (!now.ContainsKey(p.Key)) Post(mail, "Exit", p.Value.a, p.Value.b, p.Key.Item3);
            // Exit is posted even when a side was disabled, deactivated or destroyed, which Unity
            // does not do.
            touching = now;

            foreach (var (to, message, arg) in mail)
            {
                var rb = to.attachedRigidbody;
                Deliver(to.gameObject, message, arg);
                if (rb && rb.gameObject != to.gameObject) Deliver(rb.gameObject, message, arg);
            }
        }

        static (int, int, bool) Key(Collider a, Collider b, bool trigger)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return (Math.Min(x, y), Math.Max(x, y), trigger);
        }

        static void Post(List<(Collider, string, object)> mail, string phase, Collider a, Collider b, bool trigger)
        {
            if (trigger)
            {
                mail.Add((a, "OnTrigger" + phase, b));
                mail.Add((b, "OnTrigger" + phase, a));
                return;
            }
            // Impulse: the relative velocity times the (reduced) mass of the moving bodies, as if the hit stopped them.
            Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            // Unity's Collision.impulse is what its solver applied over the contact, so values
            // here will not match it.
            float ma = ra && !ra.isKinematic ? ra.mass : 0, mb = rb && !rb.isKinematic ? rb.mass : 0;
            float m = ma > 0 && mb > 0 ? ma * mb / (ma + mb) : ma + mb;
            var impulse = ((ra ? ra.linearVelocity : Vector3.zero) - (rb ? rb.linearVelocity : Vector3.zero)) * m;
            mail.Add((a, "OnCollision" + phase, new Collision(b, impulse)));
            mail.Add((b, "OnCollision" + phase, new Collision(a, -impulse)));
        }

        static void Deliver(GameObject go, string message, object arg)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Engine.Send(mb, message, arg);
        }
    }
}
