// Stand-in for Cysharp.Threading.Tasks (UniTask): awaiting an AsyncOperation, its continuation run by the player loop on the main thread.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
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
    }
}
