// Stand-in for UnityEngine (core): GameObject with components, activation and tags.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool self = true;
        // Scene.AssetHandle marks a prefab or asset kept outside any scene: it never runs a lifecycle.
        [NonSerialized] internal int sceneHandle;
        /// <summary>
        /// Any string is accepted as a tag here, and CompareTag and FindGameObjectWithTag just
        /// compare strings, while Unity rejects tags that are not defined in the project.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is stored here, while Unity only accepts layers from 0 to 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneHandle = Engine.CurrentSceneHandle;
            bool rect = components.Contains(typeof(RectTransform));
            Attach(rect ? new RectTransform() : new Transform());
            Engine.objects.Add(this);
            foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
            Engine.Refresh(this);
        }
        // Built for a copy: the cloner fills it and activates it afterwards.
        internal GameObject(string name, Transform t, int handle)
        {
            this.name = name;
            sceneHandle = handle;
            Attach(t);
            Engine.objects.Add(this);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            if (c is Transform t)
            {
                if (components.Count > 0) components[0] = t; else components.Add(t);
            }
            else components.Add(c);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public Scene scene => new Scene(transform.root.gameObject.sceneHandle);
        public bool activeSelf => self;
        public bool activeInHierarchy => activeInTree && transform.root.gameObject.sceneHandle != Scene.AssetHandle;
        internal bool activeInTree => self && !destroyed && (!transform.parent || transform.parent.gameObject.activeInTree);

        public void SetActive(bool value)
        {
            if (self == value) return;
            self = value;
            Engine.Refresh(this);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) transform.ReplaceWith(new RectTransform());
                return transform;
            }
            // RequireComponent and DisallowMultipleComponent are not applied here, so no required
            // components are added and duplicates are allowed, unlike Unity.
            var c = (Component)Activator.CreateInstance(type, true);
            SerializedFields.Init(c);
            Attach(c);
            Engine.Refresh(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
        public bool TryGetComponent<T>(out T c) { c = GetComponent<T>(); return c != null; }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInTree) return;
                list.AddRange(t.gameObject.components.OfType<T>());
                foreach (var c in t.children) Walk(c);
            }
            Walk(transform);
            return list.ToArray();
        }
        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInTree)
                    list.AddRange(t.gameObject.components.OfType<T>());
            return list.ToArray();
        }

        /// <summary>
        /// Only the object's own name is compared here, while Unity also reads a name containing
        /// '/' as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.AllObjects(false).FirstOrDefault(g => g.name == name);
        public static GameObject FindGameObjectWithTag(string tag) => Engine.AllObjects(false).FirstOrDefault(g => g.tag == tag);
    }
}
