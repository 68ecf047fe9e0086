// Stand-in for UnityEngine (core): Transform hierarchy with real local/world math, and RectTransform (no layout engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root { get { var t = this; while (t.parentT) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        /// <summary>
        /// Only direct children are matched by exact name; unlike Unity, a path such as "a/b" is
        /// not followed down the hierarchy.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
        public void SetSiblingIndex(int i)
        {
            // Root transforms are not reordered here, while Unity reorders them among the scene's
            // root objects.
            if (!parentT) return;
            parentT.children.Remove(this);
            parentT.children.Insert(Mathf.Clamp(i, 0, parentT.children.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public bool IsChildOf(Transform p) { for (var t = this; t; t = t.parentT) if (t == p) return true; return false; }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p && p.IsChildOf(this)) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            parentT?.children.Remove(this);
            parentT = p ? p : null;
            parentT?.children.Add(this);
            if (!parentT && gameObject.sceneHandle == 0) gameObject.sceneHandle = Engine.CurrentSceneHandle;
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = parentT ? parentT.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.Refresh(gameObject);
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        internal void ReplaceWith(Transform t)
        {
            t.localPosition = localPosition; t.localRotation = localRotation; t.localScale = localScale;
            t.parentT = parentT;
            if (parentT) parentT.children[parentT.children.IndexOf(this)] = t;
            foreach (var c in children) { c.parentT = t; t.children.Add(c); }
            children.Clear();
            gameObject.Attach(t);
        }

        public Vector3 position
        {
            get => parentT ? parentT.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentT ? parentT.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => parentT ? parentT.rotation * localRotation : localRotation;
            set => localRotation = parentT ? Quaternion.Inverse(parentT.rotation) * value : value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT ? Vector3.Scale(parentT.lossyScale, localScale) : localScale;
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        public Vector3 TransformPoint(Vector3 p)
        {
            for (var t = this; t; t = t.parentT) p = t.localRotation * Vector3.Scale(t.localScale, p) + t.localPosition;
            return p;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT) p = parentT.InverseTransformPoint(p);
            return InvScale(Quaternion.Inverse(localRotation) * (p - localPosition));
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 InverseTransformVector(Vector3 v) => InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero);
        Vector3 InvScale(Vector3 p) => new Vector3(Div(p.x, localScale.x), Div(p.y, localScale.y), Div(p.z, localScale.z));

        public void Translate(Vector3 v, Space relativeTo = Space.Self) => position += relativeTo == Space.Self ? TransformDirection(v) : v;
        public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);

        static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        Vector2 ParentSize => parentT is RectTransform p ? p.rect.size : Vector2.zero;
        Vector2 ParentMin => parentT is RectTransform p ? p.rect.min : Vector2.zero;
        // The point in the parent's space that anchoredPosition is measured from.
        Vector2 AnchorReference
        {
            get
            {
                var a = new Vector2(Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x), Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y));
                return ParentMin + Mul(a, ParentSize);
            }
        }
        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference;
            set { var r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }
        public Rect rect
        {
            get
            {
                var size = sizeDelta + Mul(anchorMax - anchorMin, ParentSize);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        // No layout engine: there is nothing to update.
        public void ForceUpdateRectTransforms() { }
    }
}
