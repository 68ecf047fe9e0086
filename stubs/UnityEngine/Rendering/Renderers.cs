// Stand-in for UnityEngine (rendering): renderers, lights and particles keep the values set on them (nothing is drawn).
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    [Serializable]
    public struct RenderingLayerMask
    {
        [SerializeField] uint m_Bits;
        public static RenderingLayerMask defaultRenderingLayerMask => 1u;
        public static implicit operator uint(RenderingLayerMask m) => m.m_Bits;
        public static implicit operator RenderingLayerMask(uint bits) => new RenderingLayerMask { m_Bits = bits };
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        public uint renderingLayerMask = 1;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }

        // Like Unity: reading `material(s)` gives this renderer its own copy (made once) of each assigned material.
        public Material material
        {
            get => m_Materials.Length > 0 ? Own(0) : null;
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return sharedMaterials; }
            set => sharedMaterials = value;
        }
        Material Own(int i)
        {
            var m = m_Materials[i];
            if (m && m.owner != this) m_Materials[i] = m = new Material(m) { name = m.name + " (Instance)", owner = this };
            return m;
        }

        // World box of the mesh (or of a unit box) through the transform.
        public Bounds bounds
        {
            get
            {
                // Renderers with no mesh, such as sprites, lines and trails, get a unit box here,
                // while Unity sizes their bounds from what they draw.
                var local = LocalMesh?.bounds ?? new Bounds(Vector3.zero, Vector3.one);
                var m = transform.localToWorldMatrix;
                var b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(local.center + Vector3.Scale(local.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
        Mesh LocalMesh
        {
            get
            {
                var mesh = this is SkinnedMeshRenderer s ? s.sharedMesh : this is MeshRenderer ? GetComponent<MeshFilter>()?.sharedMesh : null;
                return mesh ? mesh : null;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public Mesh sharedMesh;
        public bool updateWhenOffscreen;
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Vector2 size = Vector2.one;
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[2];
        public float startWidth = 1, endWidth = 1;
        public Color endColor = Color.white;

        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, value); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }
    }

    public class TrailRenderer : Renderer { }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    public class ParticleSystem : Component
    {
        [NonSerialized] bool playing;
        public bool isPlaying => playing;
        /// <summary>
        /// This only sets the flag: nothing is emitted and isPlaying stays true, whereas Unity
        /// stops a non-looping system once its particles are gone.
        /// </summary>
        public void Play() => playing = true;
    }
}
