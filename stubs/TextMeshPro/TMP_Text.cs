// Stand-in for TextMeshPro (TMPro): text components with a plain fixed-width layout.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    // TopLeft (the default) lays lines down from the rect's top; Left and Center centre them vertically.
    public enum TextAlignmentOptions { TopLeft, Left, Center }

    public class TMP_FontAsset : ScriptableObject { }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index, vertexIndex, materialReferenceIndex;
        public bool isVisible;
        public Vector3 bottomLeft, topLeft, topRight, bottomRight;
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
    }

    // Kept and refilled by its text; the arrays grow in powers of two and may be longer than characterCount.
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { mesh = new Mesh(), vertices = new Vector3[32] } };

        public TMP_MeshInfo[] CopyMeshInfoVertexData()
        {
            var copy = (TMP_MeshInfo[])meshInfo.Clone();
            for (int i = 0; i < copy.Length; i++) copy[i].vertices = (Vector3[])copy[i].vertices.Clone();
            return copy;
        }
    }

    public class TMP_Text : MaskableGraphic
    {
        // Rich-text tags that are not shown; a <sprite> stands for one character, as in TMP.
        static readonly Regex Tag = new Regex(@"\G</?(b|i|u|s|color|size|font|alpha|mark|align|link|sprite)\b[^<>]*>");
        string m_text = "";
        float m_fontSize = 36;
        TextAlignmentOptions m_alignment;
        [NonSerialized] TMP_TextInfo info;
        [NonSerialized] bool dirty = true;
        [NonSerialized] Bounds box;
        public TMP_FontAsset font;
        public int maxVisibleCharacters = 99999;

        public string text { get => m_text; set { m_text = value ?? ""; dirty = true; } }
        public void SetText(string value) => text = value;
        public float fontSize { get => m_fontSize; set { m_fontSize = value; dirty = true; } }
        public TextAlignmentOptions alignment { get => m_alignment; set { m_alignment = value; dirty = true; } }
        // Laid out on first use after a change (TMP does it when drawing) or by ForceMeshUpdate.
        public TMP_TextInfo textInfo { get { if (info == null || dirty) ForceMeshUpdate(); return info; } }
        public Bounds textBounds { get { _ = textInfo; return box; } }
        public Bounds bounds => textBounds;
        // Points per local unit: 1 on a canvas; the world-space TextMeshPro overrides it.
        internal virtual float unit => 1;

        // Fixed-width layout in local space: each character is fontSize * 0.5 wide and each line fontSize tall,
        // lines break at '\n' only (no word wrap), placed in the RectTransform's rect by alignment. Each character,
        // spaces and line breaks too, gets a quad (vertices bottomLeft, topLeft, topRight, bottomRight at 4 * i).
        public void ForceMeshUpdate()
        {
            dirty = false;
            info ??= new TMP_TextInfo();
            var chars = new List<(char c, int index)>();
            for (int i = 0; i < m_text.Length; i++)
            {
                var m = m_text[i] == '<' ? Tag.Match(m_text, i) : Match.Empty;
                if (!m.Success) chars.Add((m_text[i], i));
                else { if (m.Groups[1].Value == "sprite") chars.Add(('\uE000', i)); i += m.Length - 1; }
            }
            int n = chars.Count;
            if (info.characterInfo.Length < n) info.characterInfo = new TMP_CharacterInfo[Capacity(n)];
            else Array.Clear(info.characterInfo, n, info.characterInfo.Length - n);
            ref var mesh = ref info.meshInfo[0];
            if (mesh.vertices.Length < 4 * n) mesh.vertices = new Vector3[4 * Capacity(n)];
            else Array.Clear(mesh.vertices);
            info.characterCount = n;

            float w = m_fontSize * 0.5f * unit, h = m_fontSize * unit;
            var widths = new List<float> { 0 };
            foreach (var (c, _) in chars) if (c == '\n') widths.Add(0); else if (c != '\r') widths[^1] += w;
            var r = transform is RectTransform rt ? rt.rect : default;
            float LineStart(int l) => m_alignment == TextAlignmentOptions.Center ? r.center.x - widths[l] / 2 : r.xMin;
            float top = m_alignment == TextAlignmentOptions.TopLeft ? r.yMax : r.center.y + widths.Count * h / 2;
            int line = 0;
            float x = LineStart(0);
            box = new Bounds(new Vector3(x, top), Vector3.zero);
            for (int i = 0; i < n; i++)
            {
                var (c, index) = chars[i];
                float y = top - line * h, cw = c == '\n' || c == '\r' ? 0 : w;
                var ci = info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = c, index = index, vertexIndex = 4 * i, isVisible = !char.IsWhiteSpace(c),
                    bottomLeft = new Vector3(x, y - h), topLeft = new Vector3(x, y), topRight = new Vector3(x + cw, y), bottomRight = new Vector3(x + cw, y - h)
                };
                mesh.vertices[4 * i] = ci.bottomLeft; mesh.vertices[4 * i + 1] = ci.topLeft;
                mesh.vertices[4 * i + 2] = ci.topRight; mesh.vertices[4 * i + 3] = ci.bottomRight;
                if (i == 0) box = new Bounds(ci.topLeft, Vector3.zero);
                box.Encapsulate(ci.bottomLeft); box.Encapsulate(ci.topRight);
                x += cw;
                if (c == '\n') x = LineStart(++line);
            }
        }
        static int Capacity(int n) => Math.Max(8, (int)System.Numerics.BitOperations.RoundUpToPowerOf2((uint)n));

        public void ClearMesh(bool updateMesh) => Array.Clear(textInfo.meshInfo[0].vertices);
        // Would upload the mesh to the renderer: nothing is drawn.
        public void UpdateGeometry(Mesh mesh, int index) { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder;
        // World-space text: 10 points per world unit.
        internal override float unit => 0.1f;
    }
}
