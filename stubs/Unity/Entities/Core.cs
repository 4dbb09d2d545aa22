// Stand-in for Unity.Entities core types: Entity, component interfaces, ComponentType, attributes, RefRW/RefRO, DynamicBuffer, TimeData.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Core
{
    public readonly struct TimeData
    {
        public readonly double ElapsedTime;
        public readonly float DeltaTime;
        public TimeData(double elapsedTime, float deltaTime) { ElapsedTime = elapsedTime; DeltaTime = deltaTime; }
    }
}

namespace Unity.Entities
{
    public struct Entity : IEquatable<Entity>, IComparable<Entity>
    {
        public int Index;
        public int Version;
        public static Entity Null => default;
        public static bool operator ==(Entity a, Entity b) => a.Index == b.Index && a.Version == b.Version;
        public static bool operator !=(Entity a, Entity b) => !(a == b);
        public bool Equals(Entity other) => this == other;
        public override bool Equals(object obj) => obj is Entity e && this == e;
        public override int GetHashCode() => Index * 397 ^ Version;
        public int CompareTo(Entity other) => Index != other.Index ? Index.CompareTo(other.Index) : Version.CompareTo(other.Version);
        public override string ToString() => this == Null ? "Entity.Null" : $"Entity({Index}:{Version})";
    }

    public interface IComponentData : IQueryTypeParameter { }
    public interface IBufferElementData { }
    public interface ISharedComponentData : IQueryTypeParameter { }
    public interface IEnableableComponent { }
    public interface IQueryTypeParameter { }
    public interface IAspect : IQueryTypeParameter { }

    public struct Prefab : IComponentData { }
    public struct Disabled : IComponentData { }
    /// <summary>Every entity counts as simulated here (no net-code prediction).</summary>
    public struct Simulate : IComponentData, IEnableableComponent { }

    [InternalBufferCapacity(8)]
    public struct LinkedEntityGroup : IBufferElementData
    {
        public Entity Value;
        public static implicit operator LinkedEntityGroup(Entity e) => new LinkedEntityGroup { Value = e };
    }

    public struct ComponentType : IEquatable<ComponentType>
    {
        public enum AccessMode { ReadWrite, ReadOnly, Exclude }
        internal Type m_Type;
        public AccessMode AccessModeType;
        public ComponentType(Type type, AccessMode accessModeType = AccessMode.ReadWrite) { m_Type = type; AccessModeType = accessModeType; }
        public static ComponentType ReadOnly<T>() => new ComponentType(typeof(T), AccessMode.ReadOnly);
        public static implicit operator ComponentType(Type type) => new ComponentType(type);
        public Type GetManagedType() => m_Type;
        public bool Equals(ComponentType o) => m_Type == o.m_Type && AccessModeType == o.AccessModeType;
        public override bool Equals(object obj) => obj is ComponentType o && Equals(o);
        public override int GetHashCode() => m_Type?.GetHashCode() ?? 0;
        public override string ToString() => m_Type?.Name ?? "None";
    }

    /// <summary>Immutable shared data by reference (here a managed box).</summary>
    public struct BlobAssetReference<T> : IEquatable<BlobAssetReference<T>> where T : struct
    {
        internal Box<T> m_Box;
        public static BlobAssetReference<T> Create(T value) => new BlobAssetReference<T> { m_Box = new Box<T>(value) };
        public bool IsCreated => m_Box != null;
        public ref T Value => ref m_Box.Value;
        public bool Equals(BlobAssetReference<T> other) => m_Box == other.m_Box;
        public override bool Equals(object obj) => obj is BlobAssetReference<T> o && Equals(o);
        public override int GetHashCode() => m_Box?.GetHashCode() ?? 0;
    }

    // ---- attributes ----
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateInGroupAttribute : Attribute
    {
        public UpdateInGroupAttribute(Type groupType) { GroupType = groupType; }
        public Type GroupType { get; }
        public bool OrderFirst { get; set; }
        public bool OrderLast { get; set; }
    }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateBeforeAttribute : Attribute { public UpdateBeforeAttribute(Type systemType) { SystemType = systemType; } public Type SystemType { get; } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class UpdateAfterAttribute : Attribute { public UpdateAfterAttribute(Type systemType) { SystemType = systemType; } public Type SystemType { get; } }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Assembly)]
    public sealed class DisableAutoCreationAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class RequireMatchingQueriesForUpdateAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)] public sealed class TemporaryBakingTypeAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)] public sealed class BakingTypeAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class BakeDerivedTypesAttribute : Attribute { }
    /// <summary>
    /// The capacity is dropped here. Every BufferBox starts with room for 8 elements and grows by
    /// doubling, whereas Unity uses the value for how many elements are stored inside the chunk.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)] public sealed class InternalBufferCapacityAttribute : Attribute { public InternalBufferCapacityAttribute(int capacity) { } }

    [AttributeUsage(AttributeTargets.Parameter)] public sealed class EntityIndexInQueryAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Parameter)] public sealed class ChunkIndexInQueryAttribute : Attribute { }
    /// <summary>
    /// No constructor takes types in this stub, so Types stays null. Unity's WithAll, WithNone and
    /// WithAny each take a params Type[].
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)] public sealed class WithAllAttribute : Attribute { public Type[] Types { get; } }
    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)] public sealed class WithNoneAttribute : Attribute { public Type[] Types { get; } }
    [AttributeUsage(AttributeTargets.Struct, AllowMultiple = true)] public sealed class WithAnyAttribute : Attribute { public Type[] Types { get; } }
    [AttributeUsage(AttributeTargets.Struct)] public sealed class WithOptionsAttribute : Attribute { public EntityQueryOptions Options { get; } }
    /// <summary>Marks an aspect field whose component may be missing.</summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class OptionalAttribute : Attribute { }

    // ---- component storage: every component lives in its own heap box, so refs into it stay valid ----
    internal abstract class Box
    {
        public bool Enabled = true;
        public abstract object Get();
        public abstract void Set(object value);
        public abstract Box Clone();
        public virtual void Remap(Func<Entity, Entity> map) { var v = Get(); if (v != null && EntityRemap.HasEntities(v.GetType())) Set(EntityRemap.Remap(v, map)); }
        internal static Box Create(Type t, object value) => (Box)Activator.CreateInstance(typeof(Box<>).MakeGenericType(t), new object[] { value });
    }

    internal sealed class Box<T> : Box
    {
        public T Value;
        public Box(T value) { Value = value; }
        public override object Get() => Value;
        public override void Set(object value) => Value = (T)value;
        public override Box Clone() => new Box<T>((T)EntityRemap.CloneValue(Value)) { Enabled = Enabled };
    }

    internal sealed class BufferBox<T> : Box where T : struct
    {
        public T[] Items = new T[8];
        public int Count;
        public override object Get() => new DynamicBuffer<T>(this);
        public override void Set(object value) { var o = ((DynamicBuffer<T>)value).m_Box; Items = (T[])o.Items.Clone(); Count = o.Count; }
        public override Box Clone() => new BufferBox<T> { Items = (T[])Items.Clone(), Count = Count, Enabled = Enabled };
        public override void Remap(Func<Entity, Entity> map)
        {
            if (!EntityRemap.HasEntities(typeof(T))) return;
            for (int i = 0; i < Count; i++) Items[i] = (T)EntityRemap.Remap(Items[i], map);
        }
    }

    public struct RefRW<T> : IQueryTypeParameter where T : struct, IComponentData
    {
        internal Box<T> m_Box;
        internal RefRW(Box<T> box) { m_Box = box; }
        public ref T ValueRW => ref m_Box.Value;
        public ref readonly T ValueRO => ref m_Box.Value;
    }

    public struct RefRO<T> : IQueryTypeParameter where T : struct, IComponentData
    {
        internal Box<T> m_Box;
        internal RefRO(Box<T> box) { m_Box = box; }
        public ref readonly T ValueRO => ref m_Box.Value;
    }

    public struct DynamicBuffer<T> : IQueryTypeParameter, IEnumerable<T> where T : struct
    {
        internal BufferBox<T> m_Box;
        internal DynamicBuffer(BufferBox<T> box) { m_Box = box; }
        public int Length { get => m_Box.Count; set => ResizeUninitialized(value); }
        public T this[int index]
        {
            get { Check(index); return m_Box.Items[index]; }
            set { Check(index); m_Box.Items[index] = value; }
        }
        void Check(int index) { if ((uint)index >= (uint)m_Box.Count) throw new IndexOutOfRangeException($"Index {index} is out of range in DynamicBuffer of '{m_Box.Count}' Length."); }
        public void EnsureCapacity(int length) { if (m_Box.Items.Length < length) Array.Resize(ref m_Box.Items, Math.Max(length, m_Box.Items.Length * 2)); }
        public void ResizeUninitialized(int length) { EnsureCapacity(length); if (length < m_Box.Count) Array.Clear(m_Box.Items, length, m_Box.Count - length); m_Box.Count = length; }
        public int Add(T elem) { EnsureCapacity(m_Box.Count + 1); m_Box.Items[m_Box.Count] = elem; return m_Box.Count++; }
        public void Clear() { Array.Clear(m_Box.Items, 0, m_Box.Count); m_Box.Count = 0; }
        public IEnumerator<T> GetEnumerator() { for (int i = 0; i < m_Box.Count; i++) yield return m_Box.Items[i]; }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
