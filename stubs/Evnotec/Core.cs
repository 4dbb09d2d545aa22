// Stand-in for the processing engine's API: Core (entities and properties, list base, colours, basic lists).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Evnotec.Core
{
    // Every list of the API: a plain array in `list`, `length`, an indexer; converts to and from its array.
    public class TypedList<T> : IEnumerable<T>
    {
        public T[] list;
        public int length => list == null ? 0 : list.Length;
        public TypedList() { list = Array.Empty<T>(); }
        public TypedList(int size) { list = new T[size]; }
        public TypedList(T[] array) { list = array ?? Array.Empty<T>(); }
        public T this[int index] { get => list[index]; set => list[index] = value; }
        public static implicit operator T[](TypedList<T> l) => l?.list;
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)list).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => list.GetEnumerator();
    }

    public class EntityList : TypedList<uint> { public EntityList() { } public EntityList(uint[] a) : base(a) { } }
    public class StringList : TypedList<string> { public StringList() { } public StringList(int n) : base(n) { } public StringList(string[] a) : base(a) { } }
    public class ByteList : TypedList<byte> { public ByteList() { } public ByteList(int n) : base(n) { } public ByteList(byte[] a) : base(a) { } }
    public class IntList : TypedList<int> { public IntList() { } public IntList(int[] a) : base(a) { } }
    public class PropertyValueList : TypedList<PropertyValue> { public PropertyValueList() { } public PropertyValueList(PropertyValue[] a) : base(a) { } }

    // Colour channels in 0..1.
    public struct Color
    {
        public double r, g, b;
        public Color(double r, double g, double b) { this.r = r; this.g = g; this.b = b; }
        public override string ToString() => $"({r}, {g}, {b})";
    }

    public struct ColorAlpha
    {
        public double r, g, b, a;
        public ColorAlpha(double r, double g, double b, double a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public override string ToString() => $"({r}, {g}, {b}, {a})";
    }

    public struct PropertyValue
    {
        public string name, value;
        public PropertyValue(string name, string value) { this.name = name; this.value = value; }
    }

    // Properties: "Name" on occurrences, materials and images; "Visible" ("True"/"False") on occurrences;
    // "Joint" on joint components; metadata entries on metadata components; custom ones anywhere.
    // A property an entity lacks reads as ""; an id that does not exist throws.
    public class CoreInterface : Utils.InterfaceBase
    {
        internal CoreInterface(API.Store s) : base(s) { }

        public bool EntityExists(uint entity) => Store.Exists(entity);
        public bool HasProperty(uint entity, string propertyName) => Store.Get(entity).Has(propertyName);
        public string GetProperty(uint entity, string propertyName) => Store.Get(entity).Get(propertyName) ?? "";

        public StringList GetProperties(EntityList entities, string propertyName)
        {
            var r = new StringList(entities.length);
            for (int i = 0; i < r.length; i++) r[i] = GetProperty(entities[i], propertyName);
            return r;
        }

        // Returns the value as stored.
        public string SetProperty(uint entity, string propertyName, string propertyValue)
        {
            var e = Store.Get(entity);
            e.Set(propertyName, propertyValue);
            return e.Get(propertyName) ?? "";
        }

        public void AddCustomProperty(uint entity, string propertyName, string propertyValue = "")
            => Store.Get(entity).Set(propertyName, propertyValue);

        public void LockProcessing() => Store.LockDepth++;
        public void UnlockProcessing() { if (Store.LockDepth > 0) Store.LockDepth--; }
    }
}
