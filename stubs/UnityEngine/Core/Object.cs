// Stand-in for UnityEngine (core): Object with Unity's null semantics, Instantiate, Destroy and the Find methods.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    [Serializable]
    public class Object
    {
        static int nextId = 1;
        internal static readonly Dictionary<int, WeakReference<Object>> byId = new Dictionary<int, WeakReference<Object>>();
        [NonSerialized] int id;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal float destroyAt = -1;
        [NonSerialized] string objName;

        public Object()
        {
            id = nextId++;
            byId[id] = new WeakReference<Object>(this);
        }

        public virtual string name { get => objName; set => objName = value; }
        public int GetInstanceID() => id;
        internal static Object FromInstanceID(int id) => byId.TryGetValue(id, out var w) && w.TryGetTarget(out var o) && o ? o : null;
        /// <summary>
        /// The type is shown by its short name, where Unity's ToString gives the full name with its
        /// namespace.
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, position, rotation);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            float at = Time.time + t;
            obj.destroyAt = obj.destroyAt < 0 ? at : Math.Min(obj.destroyAt, at);
            Engine.pendingDestroy.Add(obj);
        }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.sceneHandle = Scene.DontDestroyHandle;
        }

        // ---- Find ----
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        /// <summary>
        /// sortMode is ignored here, so the array keeps the order Engine.AllLive gives; Unity sorts
        /// by instance ID when InstanceID is passed.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
            => Engine.AllLive(inactive == FindObjectsInactive.Include).OfType<T>().ToArray();
        public static T FindFirstObjectByType<T>() where T : Object => Engine.AllLive(false).OfType<T>().FirstOrDefault();
    }
}
