// Stand-in for Unity.Collections, Unity.Jobs and Unity.Burst: managed containers, jobs that run at once, inert Burst attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Temp = 2, TempJob = 3 }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)] public sealed class ReadOnlyAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        internal T[] m_Array;
        internal NativeArray(T[] array) { m_Array = array; }
        public int Length => m_Array?.Length ?? 0;
        public T this[int index] { get => m_Array[index]; set => m_Array[index] = value; }
        public void Dispose() { m_Array = null; }
        public T[] ToArray() => (T[])m_Array.Clone();
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(m_Array ?? Array.Empty<T>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public bool Equals(NativeArray<T> other) => m_Array == other.m_Array;
        public override bool Equals(object obj) => obj is NativeArray<T> o && Equals(o);
        public override int GetHashCode() => m_Array?.GetHashCode() ?? 0;
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
}

namespace Unity.Jobs
{
    public struct JobHandle : IEquatable<JobHandle>
    {
        public void Complete() { }
        public bool Equals(JobHandle other) => true;
        public override bool Equals(object obj) => obj is JobHandle;
        public override int GetHashCode() => 0;
    }

    public interface IJobParallelFor { void Execute(int index); }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            // Every index runs here at once, in order, on the calling thread, and
            // innerloopBatchCount and dependsOn are ignored; Unity queues the job for worker
            // threads and returns a handle to wait on.
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
            return default;
        }
    }
}

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class BurstCompileAttribute : Attribute
    {
        public BurstCompileAttribute() { }
    }
}

namespace Unity.Burst.Intrinsics
{
    // The namespace is imported by the game; nothing in it is called.
    public struct v128 { }
}
