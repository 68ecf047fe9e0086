// Stand-in for UnityEngine (rendering): Camera projects with real math (nothing is drawn); frustum tests.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60, orthographicSize = 5, nearClipPlane = 0.3f, farClipPlane = 1000;
        public bool orthographic;
        public RenderTexture targetTexture;

        public static Camera main => Engine.AllObjects(false).Where(g => g.CompareTag("MainCamera"))
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c && c.enabled);

        int pixelWidth => targetTexture ? targetTexture.width : Screen.width;
        int pixelHeight => targetTexture ? targetTexture.height : Screen.height;
        /// <summary>
        /// Here aspect is read-only and always the pixel ratio, e.g. 1920 by 1080 gives about 1.78;
        /// Unity also lets a script set it.
        /// </summary>
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>
        /// Unity draws the view into targetTexture or the screen here; this stub leaves both
        /// untouched.
        /// </summary>
        public void Render() { }

        // Half width and height of the view at depth z (camera space, z along forward).
        Vector2 HalfView(float z)
        {
            float h = orthographic ? orthographicSize : z * MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            return new Vector2(h * aspect, h);
        }
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            var h = HalfView(l.z);
            return new Vector3(0.5f + l.x / (2 * h.x), 0.5f + l.y / (2 * h.y), l.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var h = HalfView(v.z);
            return transform.position + transform.rotation * new Vector3((v.x - 0.5f) * 2 * h.x, (v.y - 0.5f) * 2 * h.y, v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) => ViewportToWorldPoint(new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z));

        // Projection times world-to-camera (camera space looks down -z, as in Unity).
        public Matrix4x4 cullingMatrix
        {
            get
            {
                float h = orthographicSize, w = h * aspect;
                var proj = orthographic ? Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane)
                                        : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
                return proj * Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1, 1, -1)).inverse;
            }
        }
    }

    public static class GeometryUtility
    {
        // Left, right, bottom, top, near, far; the inside of each plane is its positive side.
        public static void CalculateFrustumPlanes(Matrix4x4 m, Plane[] planes)
        {
            for (int i = 0; i < 6; i++)
            {
                int row = i / 2; float s = i % 2 == 0 ? 1 : -1;
                var n = new Vector3(m[3, 0] + s * m[row, 0], m[3, 1] + s * m[row, 1], m[3, 2] + s * m[row, 2]);
                float d = m[3, 3] + s * m[row, 3], len = n.magnitude;
                planes[i] = new Plane { normal = n / len, distance = d / len };
            }
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var p in planes)
            {
                var e = bounds.extents;
                var far = bounds.center + new Vector3(Math.Sign(p.normal.x) * e.x, Math.Sign(p.normal.y) * e.y, Math.Sign(p.normal.z) * e.z);
                if (p.GetDistanceToPoint(far) < 0) return false;
            }
            return true;
        }
    }
}
