// Stand-in for Addressables (UnityEngine.ResourceManagement): operation handles, completed at the end of a frame or on WaitForCompletion.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    public struct SceneInstance { public Scene Scene; }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }
    public struct DownloadStatus { public float Percent; }

    // The shared state behind a handle. Pending operations finish at the end of a frame once ready.
    internal sealed class Op
    {
        internal static readonly List<Op> pending = new List<Op>();
        static Op()
        {
            Engine.frameEnd += () => { foreach (var op in pending.ToArray()) if (op.ready == null || op.ready()) op.Finish(); };
            Engine.onReset += pending.Clear;
        }
        internal AsyncOperationStatus status;
        internal object result;
        internal Action finish;
        internal Func<bool> ready;
        readonly List<(Delegate key, Action call)> calls = new List<(Delegate, Action)>();

        internal void Add(Delegate key, Action call) { if (status != AsyncOperationStatus.None) Engine.Guard(call); else calls.Add((key, call)); }
        internal void Remove(Delegate key) => calls.RemoveAll(c => c.key == key);
        internal void Finish() { if (pending.Remove(this)) finish(); }
        // Released: dropped from the pending list with its handlers, so it never finishes or calls back.
        internal void Release() { pending.Remove(this); calls.Clear(); }
        internal void Complete(object r, bool ok)
        {
            result = r;
            status = ok ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            foreach (var c in calls.ToArray()) Engine.Guard(c.call);
            calls.Clear();
        }
    }

    public struct AsyncOperationHandle : IEnumerator
    {
        readonly Op op;
        internal AsyncOperationHandle(Op op) => this.op = op;
        public event Action<AsyncOperationHandle> Completed { add { var h = this; op.Add(value, () => value(h)); } remove => op.Remove(value); }
        public bool IsDone => op.status != AsyncOperationStatus.None;
        /// <summary>
        /// Percent comes from the host's Addressables.downloadProgress, shared by every unfinished
        /// handle, whereas Addressables computes it from each operation's own downloaded and total
        /// bytes.
        /// </summary>
        public DownloadStatus GetDownloadStatus() => new DownloadStatus { Percent = IsDone ? 1 : Mathf.Clamp01(Addressables.downloadProgress) };
        /// <summary>
        /// Unlike Addressables, releasing here unloads nothing and leaves the handle readable:
        /// IsDone still reports the operation's state instead of the handle turning invalid.
        /// </summary>
        internal void Release() => op.Release();
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        readonly Op op;
        internal AsyncOperationHandle(Op op) => this.op = op;
        public event Action<AsyncOperationHandle<TObject>> Completed { add { var h = this; op.Add(value, () => value(h)); } remove => op.Remove(value); }
        public bool IsDone => op.status != AsyncOperationStatus.None;
        public TObject Result => op.result is TObject t ? t : default;
        // Finishes the operation now (Completed handlers run before it returns).
        public TObject WaitForCompletion() { op.Finish(); return Result; }
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}
