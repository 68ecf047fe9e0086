// Stand-in for UnityEngine (core): Component, Behaviour and MonoBehaviour with coroutines and Invoke.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] GameObject go;
        public GameObject gameObject { get => go; internal set => go = value; }
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public bool TryGetComponent<T>(out T c) => go.TryGetComponent(out c);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        [NonSerialized] internal bool awoken, onEnabled, started;
        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; if (gameObject) Engine.Refresh(gameObject); }
        }
        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Engine.coroutines.Add(c);
            c.Advance();
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in Engine.coroutines) if (c.owner == this && c.root == routine) c.done = true;
        }
        public void StopAllCoroutines()
        {
            foreach (var c in Engine.coroutines) if (c.owner == this) c.done = true;
        }

        /// <summary>
        /// A method name that no member matches is skipped without a message here, while Unity logs
        /// an error that the method couldn't be called.
        /// </summary>
        public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, at = Time.time + time, every = -1 });
        /// <summary>
        /// A repeatRate of zero or less makes a single call in this stub, while Unity throws for a
        /// repeat rate that is not above zero.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, at = Time.time + time, every = repeatRate });
        public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
    }
}
