// Stand-in for UnityEngine.Object: identity, engine-style null, Destroy/DestroyImmediate, Instantiate (deep copy), Find*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// This stub's HideFlags has no members and the hideFlags value has no effect anywhere shown.
    /// Unity's HideFlags defines flags such as HideInHierarchy and DontSave.
    /// </summary>
    public enum HideFlags { }

    public class Object
    {
        static int s_nextId;
        // Every live object in creation order (ids ascending); destroyed ones are dropped lazily.
        internal static readonly SortedDictionary<int, Object> s_live = new SortedDictionary<int, Object>();
        internal static readonly List<Object> s_destroyQueue = new List<Object>();

        internal int m_id;
        internal bool m_destroyed;
        internal bool m_destroyPending;
        string m_name = "";

        public HideFlags hideFlags { get; set; }

        public Object()
        {
            // Ids here are positive and count up from 1 in creation order, so s_live and
            // FindObjectsOfType list objects oldest first. Unity gives objects created at runtime
            // negative instance ids and does not promise any ordering.
            m_id = Interlocked.Increment(ref s_nextId);
            lock (s_live) s_live[m_id] = this;
        }

        public virtual string name { get => m_name; set => m_name = value ?? ""; }
        public int GetInstanceID() => m_id;
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && m_destroyed);
        public override string ToString() => $"{name} ({GetType().FullName})";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // ---------------------------------------------------------------- destruction
        // Destroyed at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is Transform tr) { Debug.LogError($"Destroying the Transform component of '{tr.name}' is not allowed. Destroy the GameObject instead."); return; }
            if (obj.m_destroyPending) return;
            obj.m_destroyPending = true;
            s_destroyQueue.Add(obj);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is Transform tr) { Debug.LogError($"Destroying the Transform component of '{tr.name}' is not allowed. Destroy the GameObject instead."); return; }
            obj.DestroyNow(true);
        }

        // Runs OnDisable/OnDestroy (messages = true) and marks the object destroyed.
        internal virtual void DestroyNow(bool messages) => MarkDestroyed();

        internal void MarkDestroyed()
        {
            if (m_destroyed) return;
            m_destroyed = true;
            lock (s_live) s_live.Remove(m_id);
        }

        // Called by EngineHost at the end of a frame.
        internal static void ProcessDestroyQueue()
        {
            var due = s_destroyQueue.ToArray();
            s_destroyQueue.Clear();
            foreach (var o in due) if (!IsNull(o)) o.DestroyNow(true);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            SceneManager.MoveToDontDestroy(go);
        }

        // ---------------------------------------------------------------- find
        internal static List<Object> LiveSnapshot() { lock (s_live) return new List<Object>(s_live.Values); }

        static bool FindVisible(Object o, bool includeInactive)
        {
            if (o.m_destroyed) return false;
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go is null) return !(o is Component);
            if (!go.IsInScene) return false;
            if (includeInactive) return true;
            if (!go.activeInHierarchy) return false;
            return true;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var res = new List<T>();
            foreach (var o in LiveSnapshot()) if (o is T t && FindVisible(o, includeInactive)) res.Add(t);
            return res.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)InstantiateCore(original, null, false, null, null);

        static Object InstantiateCore(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo is null)
            {
                if (original is ISerializationCallbackReceiver r0) r0.OnBeforeSerialize();
                var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                Object copy;
                bool engineType = original.GetType().Assembly == typeof(Object).Assembly;
                if (engineType)
                {
                    // the stand-in's own assets (Mesh, Material ...): every field, deep
                    copy = (Object)ObjectCopier.CloneUninitialized(original);
                    copy.m_id = Interlocked.Increment(ref s_nextId);
                    copy.m_destroyed = false; copy.m_destroyPending = false;
                    lock (s_live) s_live[copy.m_id] = copy;
                }
                else
                {
                    // project types (ScriptableObjects): constructed, then the serialized fields copied
                    try { copy = (Object)Activator.CreateInstance(original.GetType(), true); }
                    catch (System.Reflection.TargetInvocationException e) { throw e.InnerException ?? e; }
                }
                copies[original] = copy;
                ObjectCopier.CopyFields(original, copy, copies, engineType);
                copy.m_name = original.name + "(Clone)";
                if (copy is ISerializationCallbackReceiver r1) r1.OnAfterDeserialize();
                if (copy is ScriptableObject so) so.RunCreateMessages();
                return copy;
            }
            var cloneRoot = GameObject.CloneHierarchy(srcGo, out var map);
            cloneRoot.name = srcGo.name + "(Clone)";
            var tr = cloneRoot.transform;
            if (parent != null)
            {
                tr.SetParentInternal(parent, worldSpace && !position.HasValue);
            }
            if (position.HasValue) { tr.position = position.Value; tr.rotation = rotation.Value; }
            cloneRoot.ActivateTree();
            return original is GameObject ? cloneRoot : (Object)map[original];
        }
    }

    public interface ISerializationCallbackReceiver { void OnBeforeSerialize(); void OnAfterDeserialize(); }

    // Field-by-field copy used by Instantiate; references into the copied set are redirected.
    internal static class ObjectCopier
    {
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly s_engine = typeof(Object).Assembly;

        internal static object CloneUninitialized(object o) => RuntimeHelpers.GetUninitializedObject(o.GetType()) is var c ? ShallowInto(o, c) : null;
        static object ShallowInto(object src, object dst)
        {
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(dst, f.GetValue(src));
            return dst;
        }

        static bool IsBookkeeping(Type declaring) =>
            declaring == typeof(Object) || declaring == typeof(Component) || declaring == typeof(Behaviour) ||
            declaring == typeof(MonoBehaviour) || declaring == typeof(Transform) || declaring == typeof(GameObject) || declaring == typeof(ScriptableObject);

        // Fields copied for a type: engine (stand-in) types copy all their own state; project types copy what the
        // engine serializes (public or [SerializeField], not static/readonly/[NonSerialized]).
        static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (IsBookkeeping(t)) continue;
                    bool engine = t.Assembly == s_engine;
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly && !engine) continue;
                        if (engine || (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsNotSerialized)
                            list.Add(f);
                    }
                }
                return s_fields[type] = list.ToArray();
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, bool everything)
        {
            var fields = everything ? AllFields(src.GetType()) : FieldsOf(src.GetType());
            foreach (var f in fields) f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }
        static FieldInfo[] AllFields(Type type)
        {
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return list.ToArray();
        }

        static readonly Dictionary<Type, bool> s_plain = new Dictionary<Type, bool>();
        static bool IsPlainValue(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (!t.IsValueType) return false;
            lock (s_plain)
            {
                if (s_plain.TryGetValue(t, out var p)) return p;
                s_plain[t] = true; // recursion guard
                bool ok = true;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!IsPlainValue(f.FieldType)) { ok = false; break; }
                return s_plain[t] = ok;
            }
        }

        internal static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            var t = v.GetType();
            if (IsPlainValue(t)) return v;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Delegate d) return Retarget(d, map);
            if (t.IsValueType)
            {
                // v is already a boxed copy
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(v, CopyValue(f.GetValue(v), map));
                return v;
            }
            if (v is Array a)
            {
                var c = (Array)a.Clone();
                map[v] = c;
                if (!IsPlainValue(t.GetElementType()))
                    for (int i = 0; i < c.Length; i++) c.SetValue(CopyValue(a.GetValue(i), map), i);
                return c;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v; var c = (IList)Activator.CreateInstance(t, src.Count);
                map[v] = c;
                foreach (var e in src) c.Add(CopyValue(e, map));
                return c;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var src = (IDictionary)v; var c = (IDictionary)Activator.CreateInstance(t);
                map[v] = c;
                foreach (DictionaryEntry e in src) c[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                return c;
            }
            // Serializable plain classes are copied as the engine serializes them (serialized fields only, others left
            // at their defaults); the stand-in's own (e.g. UnityEvent) copy every field; other classes are shared.
            if (t.IsSerializable || t.Assembly == s_engine && !(v is Type) && !(v is MemberInfo))
            {
                if (t.Assembly == s_engine && t.Namespace != null && t.Namespace.StartsWith("System")) return v;
                object c;
                try { c = RuntimeHelpers.GetUninitializedObject(t); } catch { return v; }
                map[v] = c;
                bool project = t.Assembly != s_engine && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System");
                if (project) { foreach (var f in FieldsOf(t)) f.SetValue(c, CopyValue(f.GetValue(v), map)); return c; }
                for (var bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                    foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(c, CopyValue(f.GetValue(v), map));
                return c;
            }
            return v;
        }

        static Delegate Retarget(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (var part in d.GetInvocationList())
            {
                Delegate nd = part;
                if (part.Target is Object o && map.TryGetValue(o, out var nt) && !part.Method.IsStatic)
                    nd = Delegate.CreateDelegate(part.GetType(), nt, part.Method, false) ?? part;
                result = Delegate.Combine(result, nd);
            }
            return result;
        }
    }
}
