// Stand-in for Cysharp.Threading.Tasks (UniTask): awaitable tasks whose continuations the player loop runs on the main thread.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming { Initialization = 0, EarlyUpdate = 2, FixedUpdate = 4, PreUpdate = 6, Update = 8, PreLateUpdate = 10, PostLateUpdate = 12 }
    public enum UniTaskStatus { Pending = 0, Succeeded = 1, Faulted = 2, Canceled = 3 }

    // The promise behind a UniTask: result or exception, and the continuations waiting for it.
    internal sealed class Promise
    {
        internal UniTaskStatus status;
        internal object result;
        internal Exception error;
        Action m_continuation;

        internal void SetResult(object r) { if (status != UniTaskStatus.Pending) return; result = r; status = UniTaskStatus.Succeeded; Fire(); }
        internal void SetException(Exception e) { if (status != UniTaskStatus.Pending) return; error = e; status = e is OperationCanceledException ? UniTaskStatus.Canceled : UniTaskStatus.Faulted; Fire(); }
        void Fire() { var c = m_continuation; m_continuation = null; c?.Invoke(); }
        internal void OnCompleted(Action c) { if (status != UniTaskStatus.Pending) c(); else m_continuation += c; }
        internal object GetResult()
        {
            if (status == UniTaskStatus.Succeeded) return result;
            if (status == UniTaskStatus.Pending) throw new InvalidOperationException("UniTask is not completed yet.");
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return null;
        }
    }

    // Waits checked once per frame by EngineHost (after Update).
    public static class PlayerLoopRunner
    {
        static readonly List<Func<bool>> s_items = new List<Func<bool>>();
        internal static void Add(Func<bool> stillWaiting) => s_items.Add(stillWaiting);
        internal static void Run()
        {
            var items = s_items.ToArray();
            s_items.Clear();
            foreach (var f in items)
            {
                bool keep;
                try { keep = f(); } catch (Exception e) { Debug.LogException(e); keep = false; }
                if (keep) s_items.Add(f);
            }
        }
        internal static void Reset() => s_items.Clear();

        internal static Promise WaitFor(Func<bool> done, CancellationToken token)
        {
            var p = new Promise();
            Add(() =>
            {
                if (p.status != UniTaskStatus.Pending) return false;
                if (token.IsCancellationRequested) { p.SetException(new OperationCanceledException(token)); return false; }
                if (!done()) return true;
                p.SetResult(null); return false;
            });
            return p;
        }
    }

    [AsyncMethodBuilder(typeof(CompilerServices.AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly Promise m_p;
        internal UniTask(Promise p) { m_p = p; }
        public UniTaskStatus Status => m_p?.status ?? UniTaskStatus.Succeeded;
        public Awaiter GetAwaiter() => new Awaiter(m_p);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Promise m_p;
            internal Awaiter(Promise p) { m_p = p; }
            public bool IsCompleted => m_p == null || m_p.status != UniTaskStatus.Pending;
            public void GetResult() => m_p?.GetResult();
            public void OnCompleted(Action continuation) { if (m_p == null) continuation(); else m_p.OnCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }

        public static readonly UniTask CompletedTask = default;
        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        // Yield/NextFrame resume on the next frame's player loop; Delay counts scaled (or unscaled) game time.
        public static UniTask Yield() => NextFrame();
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken = default) => NextFrame(cancellationToken);
        public static UniTask NextFrame() => NextFrame(CancellationToken.None);
        public static UniTask NextFrame(CancellationToken cancellationToken) { int f = Time.frameCount; return new UniTask(PlayerLoopRunner.WaitFor(() => Time.frameCount > f, cancellationToken)); }
        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        { int f = Time.frameCount + delayFrameCount; return new UniTask(PlayerLoopRunner.WaitFor(() => Time.frameCount >= f, cancellationToken)); }
        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            double secs = delayTimeSpan.TotalSeconds;
            Func<double> now = ignoreTimeScale ? () => Time.unscaledTimeAsDouble : () => Time.timeAsDouble;
            double end = now() + secs;
            return new UniTask(PlayerLoopRunner.WaitFor(() => now() + 1e-9 >= end, cancellationToken));
        }
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
            => new UniTask(PlayerLoopRunner.WaitFor(predicate, cancellationToken));

        public void Forget()
        {
            var aw = GetAwaiter();
            aw.OnCompleted(() => { try { aw.GetResult(); } catch (Exception e) { if (!(e is OperationCanceledException)) Debug.LogException(e); } });
        }
    }

    [AsyncMethodBuilder(typeof(CompilerServices.AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        readonly Promise m_p; readonly T m_value;
        public UniTask(T result) { m_p = null; m_value = result; }
        internal UniTask(Promise p) { m_p = p; m_value = default; }
        public UniTaskStatus Status => m_p?.status ?? UniTaskStatus.Succeeded;
        public Awaiter GetAwaiter() => new Awaiter(m_p, m_value);
        public static implicit operator UniTask(UniTask<T> t) => new UniTask(t.m_p);
        public void Forget() => ((UniTask)this).Forget();

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Promise m_p; readonly T m_value;
            internal Awaiter(Promise p, T v) { m_p = p; m_value = v; }
            public bool IsCompleted => m_p == null || m_p.status != UniTaskStatus.Pending;
            public T GetResult() => m_p == null ? m_value : (T)m_p.GetResult();
            public void OnCompleted(Action continuation) { if (m_p == null) continuation(); else m_p.OnCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(CompilerServices.AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    public static class UnityAsyncExtensions
    {
        public readonly struct AsyncOperationAwaiter : ICriticalNotifyCompletion
        {
            readonly AsyncOperation m_op;
            public AsyncOperationAwaiter(AsyncOperation asyncOperation) { m_op = asyncOperation; }
            public bool IsCompleted => m_op.isDone;
            public void GetResult() { }
            public void OnCompleted(Action continuation) => m_op.completed += _ => continuation();
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
        // A null operation (scene not in the build list) throws here, inside the caller's try.
        public static AsyncOperationAwaiter GetAwaiter(this AsyncOperation asyncOperation)
        {
            if (asyncOperation == null) throw new ArgumentNullException(nameof(asyncOperation));
            return new AsyncOperationAwaiter(asyncOperation);
        }
        public static UniTask ToUniTask(this AsyncOperation asyncOperation, IProgress<float> progress = null, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            if (asyncOperation == null) throw new ArgumentNullException(nameof(asyncOperation));
            return new UniTask(PlayerLoopRunner.WaitFor(() => { progress?.Report(asyncOperation.progress); return asyncOperation.isDone; }, cancellationToken));
        }
    }
}

namespace Cysharp.Threading.Tasks.CompilerServices
{
    using Cysharp.Threading.Tasks;

    // The promise is made before the state machine is boxed, so the caller's copy and the boxed one share it.
    internal sealed class StateMachineBox<TStateMachine> where TStateMachine : IAsyncStateMachine
    {
        public TStateMachine sm;
        public void MoveNext() => sm.MoveNext();
        internal static Action Box(ref TStateMachine stateMachine, ref Action moveNext)
        {
            if (moveNext != null) return moveNext;
            var box = new StateMachineBox<TStateMachine>();
            moveNext = box.MoveNext;
            box.sm = stateMachine;
            return moveNext;
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        Promise m_p; Action m_moveNext; bool m_syncDone; Exception m_syncError;
        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task
        {
            get
            {
                if (m_p == null && m_syncDone && m_syncError == null) return UniTask.CompletedTask;
                if (m_p == null) { m_p = new Promise(); if (m_syncError != null) m_p.SetException(m_syncError); }
                return new UniTask(m_p);
            }
        }
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() { if (m_p != null) m_p.SetResult(null); else m_syncDone = true; }
        public void SetException(Exception exception) { if (m_p != null) m_p.SetException(exception); else m_syncError = exception; }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        { m_p ??= new Promise(); awaiter.OnCompleted(StateMachineBox<TStateMachine>.Box(ref stateMachine, ref m_moveNext)); }
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        { m_p ??= new Promise(); awaiter.UnsafeOnCompleted(StateMachineBox<TStateMachine>.Box(ref stateMachine, ref m_moveNext)); }
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        Promise m_p; Action m_moveNext; bool m_syncDone; T m_syncResult; Exception m_syncError;
        public static AsyncUniTaskMethodBuilder<T> Create() => default;
        public UniTask<T> Task
        {
            get
            {
                if (m_p == null && m_syncDone && m_syncError == null) return new UniTask<T>(m_syncResult);
                if (m_p == null) { m_p = new Promise(); if (m_syncError != null) m_p.SetException(m_syncError); }
                return new UniTask<T>(m_p);
            }
        }
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult(T result) { if (m_p != null) m_p.SetResult(result); else { m_syncDone = true; m_syncResult = result; } }
        public void SetException(Exception exception) { if (m_p != null) m_p.SetException(exception); else m_syncError = exception; }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        { m_p ??= new Promise(); awaiter.OnCompleted(StateMachineBox<TStateMachine>.Box(ref stateMachine, ref m_moveNext)); }
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        { m_p ??= new Promise(); awaiter.UnsafeOnCompleted(StateMachineBox<TStateMachine>.Box(ref stateMachine, ref m_moveNext)); }
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        Action m_moveNext;
        public static AsyncUniTaskVoidMethodBuilder Create() => default;
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
        public void SetResult() { }
        public void SetException(Exception exception) { if (!(exception is OperationCanceledException)) Debug.LogException(exception); }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.OnCompleted(StateMachineBox<TStateMachine>.Box(ref stateMachine, ref m_moveNext));
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine) where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            => awaiter.UnsafeOnCompleted(StateMachineBox<TStateMachine>.Box(ref stateMachine, ref m_moveNext));
    }
}
