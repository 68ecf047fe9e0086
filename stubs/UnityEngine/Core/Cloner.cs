// Stand-in for UnityEngine (core): Instantiate's copy of a hierarchy, and the serialized-field rules it shares with JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();
        internal static readonly Assembly stubs = typeof(Object).Assembly;

        // Unity's rule: public or [SerializeField]/[SerializeReference] instance fields, not [NonSerialized], not
        // delegates, base classes included. The stand-in's own types copy every field that is not [NonSerialized].
        internal static FieldInfo[] Fields(Type type)
        {
            if (cache.TryGetValue(type, out var f)) return f;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (fi.IsNotSerialized || fi.IsInitOnly) continue;
                    if (t.Assembly != stubs && !(fi.IsPublic || fi.IsDefined(typeof(SerializeField)) || fi.IsDefined(typeof(SerializeReference)))) continue;
                    if (t.Assembly != stubs && !Serializable(fi.FieldType, fi.IsDefined(typeof(SerializeReference)))) continue;
                    list.Add(fi);
                }
            return cache[type] = list.ToArray();
        }

        // As Unity's serializer does for a new component or asset: the game's serialized strings,
        // arrays, lists and plain serializable objects start empty rather than null.
        internal static void Init(object obj, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (f.DeclaringType.Assembly == stubs || f.GetValue(obj) != null) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(obj, "");
                else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(t));
                else if (!typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var v = Activator.CreateInstance(t);
                    Init(v, depth + 1);
                    f.SetValue(obj, v);
                }
            }
        }

        internal static bool Serializable(Type t, bool reference = false)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == stubs && t.IsValueType
                || (t.IsSerializable && t.Assembly != typeof(object).Assembly || reference) && !typeof(Delegate).IsAssignableFrom(t);
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var map0 = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CopyTree(srcGo.transform, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component src) CopyFields(src, pair.Value, map);
            var rt = root.transform;
            rt.localPosition = srcGo.transform.localPosition; rt.localRotation = srcGo.transform.localRotation; rt.localScale = srcGo.transform.localScale;
            if (parent) rt.SetParent(parent, worldStays);
            if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
            Engine.Refresh(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CopyTree(Transform src, Dictionary<object, object> map)
        {
            var t = (Transform)Activator.CreateInstance(src.GetType(), true);
            var go = new GameObject(src.name, t, Engine.CurrentSceneHandle) { tag = src.gameObject.tag, layer = src.gameObject.layer };
            go.self = src.gameObject.self;
            map[src.gameObject] = go;
            map[src] = t;
            foreach (var c in src.gameObject.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (var child in src.children)
            {
                var cgo = CopyTree(child, map);
                cgo.transform.parentT = t;
                t.children.Add(cgo.transform);
            }
            return go;
        }

        static readonly Dictionary<Type, bool> holds = new Dictionary<Type, bool>();
        static bool HoldsReferences(Type t) => holds.TryGetValue(t, out var h) ? h
            : holds[t] = SerializedFields.Fields(t).Any(f => !f.FieldType.IsValueType || !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && HoldsReferences(f.FieldType));

        // A listener is re-pointed like a persistent call: at the copy of its object, or, for a lambda,
        // at a copy of its captured variables with the objects among them re-pointed.
        static object CopyTarget(object target, Dictionary<object, object> map)
        {
            if (target is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (target == null || !target.GetType().IsDefined(typeof(CompilerGeneratedAttribute))) return target;
            var closure = RuntimeHelpers.GetUninitializedObject(target.GetType());
            foreach (var f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(closure, CopyTarget(f.GetValue(target), map));
            return closure;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields.Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map));
        }

        static object Copy(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                // Unity does not serialize delegates, so its clones never get them, but here a
                // delegate held by the stub's own types is carried over and re-targeted at the
                // copied objects.
                case Delegate d:
                    var target = CopyTarget(d.Target, map);
                    return target == d.Target ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method);
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || type.IsValueType && !HoldsReferences(type)) return v;
            if (!type.IsValueType && map.TryGetValue(v, out var done)) return done;
            if (v is Array arr)
            {
                var a = Array.CreateInstance(type.GetElementType(), arr.Length);
                map[v] = a;
                for (int i = 0; i < arr.Length; i++) a.SetValue(Copy(arr.GetValue(i), map), i);
                return a;
            }
            if (v is IList list && type.IsGenericType)
            {
                var l = (IList)Activator.CreateInstance(type);
                map[v] = l;
                foreach (var e in list) l.Add(Copy(e, map));
                return l;
            }
            if (!type.IsValueType && !type.IsSerializable) return v;
            var copy = type.IsValueType ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType) map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
