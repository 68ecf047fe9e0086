// Stand-in for UnityEngine (core): the host loop. Engine is the one stand-in-only API: Step/Run/Reset drive frames,
// and the start or a test registers here what the engine would load (scenes by name, Addressables assets by key).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Behaviour> pendingStarts = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<(Func<bool> ready, Action then)> waiting = new List<(Func<bool>, Action)>();
        internal static readonly List<Action> fixedWaiting = new List<Action>(), endOfFrameWaiting = new List<Action>();
        internal static readonly List<(string name, AsyncOperation op)> sceneLoads = new List<(string, AsyncOperation)>();
        internal static readonly Dictionary<string, (Action build, int index)> scenes = new Dictionary<string, (Action, int)>();
        internal static readonly Dictionary<string, object> assets = new Dictionary<string, object>();
        internal static readonly Dictionary<int, (string name, int index)> loadedScenes = new Dictionary<int, (string, int)>();
        internal static int CurrentSceneHandle = 1, nextHandle = 2;
        internal static bool inFixedStep;
        // Hooks the other stand-ins use: physics after FixedUpdate, tweens after coroutines, input at frame edges.
        internal static Action physicsStep, tweenUpdate, frameStart, frameEnd, onReset;
        static readonly SyncContext context = new SyncContext();

        internal class Invocation { public MonoBehaviour owner; public string method; public double at; public float every; }

        static Engine() => loadedScenes[1] = ("", 0);

        // ---- host API ----
        public static void RegisterScene(string name, Action build, int buildIndex = -1) => scenes[name] = (build, buildIndex < 0 ? scenes.Count : buildIndex);
        public static void RegisterAsset(string key, object asset)
        {
            if (asset is GameObject go) MakeAsset(go);
            assets[key] = asset;
        }
        // A prefab: kept outside any scene, so it survives scene loads and runs no lifecycle of its own.
        public static GameObject MakeAsset(GameObject go, bool active = true)
        {
            go.transform.SetParent(null, false);
            go.sceneHandle = Scene.AssetHandle;
            go.self = active;
            Refresh(go);
            return go;
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) WithContext(Frame);
        }
        public static void Run(float seconds) => Step(Math.Max(1, (int)Math.Round(seconds * 60)));

        public static void Reset()
        {
            foreach (var go in objects.ToList()) Silence(go);
            objects.Clear(); pendingDestroy.Clear(); pendingStarts.Clear(); coroutines.Clear(); invokes.Clear();
            waiting.Clear(); fixedWaiting.Clear(); endOfFrameWaiting.Clear(); sceneLoads.Clear(); scenes.Clear(); assets.Clear();
            loadedScenes.Clear(); loadedScenes[1] = ("", 0); CurrentSceneHandle = 1; nextHandle = 2;
            Time.Reset();
            Random.InitState(0);
            PlayerPrefs.cache = null;
            onReset?.Invoke();
        }
        static void Silence(Object o)
        {
            o.destroyed = true;
            if (o is GameObject go) foreach (var c in go.components) c.destroyed = true;
        }

        // ---- the frame ----
        static void Frame()
        {
            Time.BeginFrame();
            frameStart?.Invoke();
            RunStarts();
            while (Time.fixedTimeD + Time.fixedDeltaTime <= Time.timeD + 1e-6)
            {
                Time.fixedTimeD += Time.fixedDeltaTime;
                inFixedStep = true;
                ForEachBehaviour("FixedUpdate");
                physicsStep?.Invoke();
                RunList(fixedWaiting);
                ResumeCoroutines(Coroutine.Wait.Fixed);
                inFixedStep = false;
            }
            ForEachBehaviour("Update");
            RunInvokes();
            ResumeCoroutines(Coroutine.Wait.Frame);
            foreach (var w in waiting.ToList())
                if (w.ready()) { waiting.Remove(w); Guard(w.then); }
            context.Drain();
            tweenUpdate?.Invoke();
            ForEachBehaviour("LateUpdate");
            // These coroutines resume straight after LateUpdate, with no rendering step in
            // between, while Unity resumes WaitForEndOfFrame after the frame is rendered.
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);
            RunList(endOfFrameWaiting);
            frameEnd?.Invoke();
            RunDestroys();
            RunSceneLoads();
        }

        static void RunStarts()
        {
            while (pendingStarts.Count > 0)
            {
                var list = pendingStarts.ToList();
                pendingStarts.Clear();
                foreach (var b in list)
                {
                    if (!b || b.started) continue;
                    if (!b.onEnabled) continue;
                    b.started = true;
                    Send(b, "Start");
                }
            }
        }

        static void ForEachBehaviour(string message)
        {
            foreach (var go in objects.ToList())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToList())
                    if (c is MonoBehaviour b && b.onEnabled && b.started && !b.destroyed) Send(b, message);
            }
        }

        static void RunInvokes()
        {
            foreach (var inv in invokes.ToList())
            {
                if (!inv.owner) { invokes.Remove(inv); continue; }
                if (Time.timeD + 1e-6 < inv.at) continue;
                if (inv.every > 0) inv.at += inv.every; else invokes.Remove(inv);
                Send(inv.owner, inv.method);
            }
        }

        static void ResumeCoroutines(Coroutine.Wait phase)
        {
            foreach (var c in coroutines.ToList())
                if (!c.done && c.Ready(phase)) c.Advance();
            coroutines.RemoveAll(c => c.done);
        }

        static void RunList(List<Action> list)
        {
            var items = list.ToList();
            list.Clear();
            foreach (var a in items) Guard(a);
        }

        static void RunDestroys()
        {
            foreach (var o in pendingDestroy.ToList())
                if (o.destroyed || o.destroyAt <= Time.time + 1e-6) { pendingDestroy.Remove(o); DestroyNow(o); }
        }

        static void RunSceneLoads()
        {
            var loads = sceneLoads.ToList();
            sceneLoads.Clear();
            foreach (var (name, op) in loads) LoadSceneNow(name, op);
        }

        internal static void LoadSceneNow(string name, AsyncOperation op)
        {
            if (!scenes.TryGetValue(name, out var s))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            foreach (var go in objects.ToList())
                if (!go.destroyed && !go.transform.parent && go.sceneHandle > 0) DestroyNow(go);
            loadedScenes.Remove(CurrentSceneHandle);
            CurrentSceneHandle = nextHandle++;
            loadedScenes[CurrentSceneHandle] = (name, s.index);
            Time.timeSinceLevelLoadD = 0;
            Guard(s.build);
            op?.Finish();
            SceneManager.RaiseLoaded(new Scene(CurrentSceneHandle));
        }

        // ---- lifecycle ----
        internal static void Refresh(GameObject go)
        {
            if (go.destroyed) return;
            bool active = go.activeInHierarchy;
            foreach (var c in go.components.ToList())
            {
                if (!(c is MonoBehaviour b) || b.destroyed) continue;
                if (active && !b.awoken)
                {
                    b.awoken = true;
                    Send(b, "Awake");
                    if (go.destroyed || !go.activeInHierarchy) return;
                }
                bool on = active && b.enabled && !b.destroyed;
                if (on && !b.onEnabled)
                {
                    b.onEnabled = true;
                    Send(b, "OnEnable");
                    if (!b.started && !pendingStarts.Contains(b)) pendingStarts.Add(b);
                }
                else if (!on && b.onEnabled)
                {
                    b.onEnabled = false;
                    Send(b, "OnDisable");
                }
                if (!active) foreach (var co in coroutines) if (co.owner == b) co.done = true;
            }
            foreach (var child in go.transform.children.ToList()) Refresh(child.gameObject);
        }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            if (o is GameObject go)
            {
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
                DestroyTree(go);
            }
            else if (o is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                c.gameObject.components.Remove(c);
                DestroyComponent(c);
            }
            else
            {
                o.destroyed = true;
                if (o is ScriptableObject so) Send(so, "OnDestroy");
            }
        }
        static void DestroyTree(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (var c in go.components.ToList()) DestroyComponent(c);
            foreach (var child in go.transform.children.ToList()) DestroyTree(child.gameObject);
        }
        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.onEnabled) { b.onEnabled = false; Send(b, "OnDisable"); }
                if (b.awoken) Send(b, "OnDestroy");
                foreach (var co in coroutines) if (co.owner == b) co.done = true;
                invokes.RemoveAll(i => i.owner == b);
            }
            c.destroyed = true;
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod);
            return methods[(type, name)] = m;
        }

        // Calls a message method found by name (private ones too); an exception is logged, as Unity does.
        internal static void Send(Object target, string name, object arg = null)
        {
            var m = FindMessage(target.GetType(), name);
            if (m == null) return;
            var ps = m.GetParameters();
            if (ps.Length == 1 && (arg == null ? ps[0].ParameterType.IsValueType : !ps[0].ParameterType.IsInstanceOfType(arg))) return;
            WithContext(() =>
            {
                object r;
                try { r = m.Invoke(target, ps.Length == 0 ? null : new[] { arg }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
                if (r is System.Collections.IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            });
        }

        internal static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        static void WithContext(Action a)
        {
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { a(); } finally { SynchronizationContext.SetSynchronizationContext(old); }
        }

        // async void methods post their continuations and errors here; they run in the frame, errors are logged.
        class SyncContext : SynchronizationContext
        {
            readonly List<(SendOrPostCallback, object)> posted = new List<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (posted) posted.Add((d, state)); }
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public void Drain()
            {
                List<(SendOrPostCallback, object)> items;
                lock (posted) { items = posted.ToList(); posted.Clear(); }
                foreach (var (d, s) in items) Guard(() => d(s));
            }
        }

        // ---- queries ----
        internal static IEnumerable<GameObject> AllObjects(bool includeInactive)
            => objects.Where(g => !g.destroyed && g.sceneHandle != Scene.AssetHandle && g.transform.root.gameObject.sceneHandle != Scene.AssetHandle
                                  && (includeInactive || g.activeInHierarchy));
        internal static IEnumerable<Object> AllLive(bool includeInactive)
        {
            foreach (var g in AllObjects(includeInactive))
            {
                yield return g;
                foreach (var c in g.components) if (!c.destroyed) yield return c;
            }
        }
    }
}
