// Stand-in for UnityEngine (rendering): textures, materials and meshes keep their values (no renderer); PNGs are real.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        [NonSerialized] byte[] rgba;

        /// <summary>
        /// format and mipChain are ignored, unlike in Unity: every texture keeps one level of 4
        /// bytes per pixel, so 2 by 3 gives 24 bytes.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height;
            rgba = new byte[width * height * 4];
        }

        // Nothing is ever drawn, so the pixels read from the active render target are blank: they stay as they are.
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>
        /// Unity uploads the changed pixels to the GPU here; this stub does nothing, and
        /// EncodeToPNG reads the byte array as it stands.
        /// </summary>
        public void Apply() { }

        // An 8-bit RGBA PNG; texture row 0 is the bottom row, PNG rows run top down.
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    z.Write(rgba, y * width * 4, width * 4);
                }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            BE(ihdr, 0, (uint)width); BE(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void BE(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BE(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            uint crc = 0xFFFFFFFF;
            foreach (var b in head.Skip(4).Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            BE(tail, 0, ~crc);
            s.Write(head); s.Write(data); s.Write(tail);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        static RenderTexture() => Engine.onReset += () => active = null;

        /// <summary>
        /// Only the size is kept; depth, format and readWrite are ignored, whereas Unity uses them
        /// to create the render target.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width; this.height = height;
        }
    }

    public class Sprite : Object { }

    // Properties by name; `color`, `mainTexture` and `mainTextureOffset` are the main ones.
    public class Material : Object
    {
        [NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        [NonSerialized] internal Renderer owner;
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;

        /// <summary>
        /// Unity has no parameterless Material constructor, because a material needs a Shader; this
        /// stub allows one, which starts white with no named properties.
        /// </summary>
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            color = source.color; mainTexture = source.mainTexture; mainTextureOffset = source.mainTextureOffset;
            floats = new Dictionary<string, float>(source.floats);
            vectors = new Dictionary<string, Vector4>(source.vectors);
        }

        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out var v) ? v : default;
    }

    public class Mesh : Object
    {
        [NonSerialized] internal MeshFilter owner;
        Vector3[] verts = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        int[] tris = new int[0];
        public Bounds bounds;

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])value.Clone(); }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])value.Clone(); }
        public int vertexCount => verts.Length;

        public void SetVertices(Vector3[] v) => vertices = v;
        /// <summary>
        /// Only channel 0 is stored; Unity keeps UV channels 0 to 7, but here other channels are
        /// dropped.
        /// </summary>
        public void SetUVs(int channel, Vector2[] v) { if (channel == 0) uv = v; }
        /// <summary>
        /// submesh is ignored and all triangles go into one list, unlike Unity, which keeps a
        /// triangle list for each submesh.
        /// </summary>
        public void SetTriangles(int[] t, int submesh) => triangles = t;

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }
        // Nothing draws, so there are no normals to compute.
        public void RecalculateNormals() { }
        public void RecalculateTangents() { }

        internal Mesh Copy() => new Mesh { name = name + " Instance", verts = verts, uvs = uvs, tris = tris, bounds = bounds };
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        // Like Unity: reading `mesh` gives this filter its own copy (made once) of the assigned mesh.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh && m_Mesh.owner != this) { m_Mesh = m_Mesh.Copy(); m_Mesh.owner = this; }
                return m_Mesh;
            }
            set => m_Mesh = value;
        }
    }
}
