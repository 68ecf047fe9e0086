// Stand-in for UnityEngine (core): Awaitable, resumed by the host loop.
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Each Awaitable here is a fresh object that is never reused, unlike Unity's pooled
    /// Awaitables, which must not be awaited more than once.
    /// </summary>
    [AsyncMethodBuilder(typeof(AwaitableMethodBuilder))]
    public class Awaitable
    {
        internal bool done;
        internal Exception error;
        Action continuation;
        internal IAsyncStateMachine box;

        internal void Complete(Exception e)
        {
            if (done) return;
            done = true; error = e;
            var c = continuation; continuation = null;
            if (c != null) c();
            else if (e != null && !(e is OperationCanceledException)) Debug.LogException(e);
        }

        public static Awaitable WaitForSecondsAsync(float seconds, CancellationToken cancellationToken = default)
        {
            double at = Time.timeD + seconds;
            return Wait(() => Time.timeD + 1e-6 >= at, cancellationToken);
        }
        static Awaitable Wait(Func<bool> ready, CancellationToken ct)
        {
            var a = new Awaitable();
            Engine.waiting.Add((() => ct.IsCancellationRequested || ready(),
                () => a.Complete(ct.IsCancellationRequested ? new OperationCanceledException(ct) : null)));
            return a;
        }

        public Awaiter GetAwaiter() => new Awaiter(this);
        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Awaitable a;
            public Awaiter(Awaitable a) => this.a = a;
            public bool IsCompleted => a.done;
            public void OnCompleted(Action c) { if (a.done) c(); else a.continuation += c; }
            public void UnsafeOnCompleted(Action c) => OnCompleted(c);
            public void GetResult() { if (a.error != null) throw a.error; }
        }
    }

    public struct AwaitableMethodBuilder
    {
        Awaitable task;
        public static AwaitableMethodBuilder Create() => new AwaitableMethodBuilder { task = new Awaitable() };
        public Awaitable Task => task;
        public void Start<TSM>(ref TSM sm) where TSM : IAsyncStateMachine => sm.MoveNext();
        public void SetStateMachine(IAsyncStateMachine sm) { }
        public void SetResult() => task.Complete(null);
        public void SetException(Exception e) => task.Complete(e);
        public void AwaitOnCompleted<TA, TSM>(ref TA awaiter, ref TSM sm) where TA : INotifyCompletion where TSM : IAsyncStateMachine
        {
            // The state machine is boxed once, so every resume moves the same state forward.
            task.box ??= sm;
            awaiter.OnCompleted(task.box.MoveNext);
        }
        public void AwaitUnsafeOnCompleted<TA, TSM>(ref TA awaiter, ref TSM sm) where TA : ICriticalNotifyCompletion where TSM : IAsyncStateMachine
            => AwaitOnCompleted(ref awaiter, ref sm);
    }
}
