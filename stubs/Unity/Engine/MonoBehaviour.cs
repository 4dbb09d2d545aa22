// Stand-in for UnityEngine.MonoBehaviour (messages by reflection, coroutines, Invoke), yield instructions, ScriptableObject, TextAsset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Finds and calls the engine's messages (Awake, Update ...) by name, private ones included.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();
        static bool IsStop(Type t) => t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);

        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            lock (s_cache)
            {
                if (s_cache.TryGetValue((type, name, argc), out var m)) return m;
                for (var t = type; !IsStop(t) && m == null; t = t.BaseType)
                    foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == argc) { m = mi; break; }
                return s_cache[(type, name, argc)] = m;
            }
        }

        internal static object Call(object target, MethodInfo m, object[] args = null)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        // Calls a message if the type has it; Start/… returning IEnumerator run as coroutines.
        internal static void Send(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            if (m == null) return;
            var r = Call(target, m);
            if (r is IEnumerator e && target is MonoBehaviour mb && !mb.m_destroyed) mb.StartCoroutine(e);
        }
    }

    /// <summary>
    /// Unlike Unity's MonoBehaviour, this one has no StopCoroutine, StopAllCoroutines,
    /// InvokeRepeating or CancelInvoke. Coroutines end when the object leaves the active hierarchy
    /// or is destroyed, and pending Invoke calls end only on destruction.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_all = new List<MonoBehaviour>();
        internal bool m_started;

        protected MonoBehaviour() { s_all.Add(this); }

        internal override void OnAwake() => Messages.Send(this, "Awake");
        internal override void OnEnabled() => Messages.Send(this, "OnEnable");
        internal override void OnDisabled() => Messages.Send(this, "OnDisable");
        internal override void OnDestroyMessage() { if (m_awoken) Messages.Send(this, "OnDestroy"); }
        internal override void OnHierarchyActiveChanged(bool active)
        {
            base.OnHierarchyActiveChanged(active);
            if (!active && !m_destroyed) Coroutine.StopAll(this);
        }
        internal override void ReleaseState() { Coroutine.StopAll(this); InvokeEntry.CancelAll(this); }

        // ---------------------------------------------------------------- player loop helpers
        internal static List<MonoBehaviour> Snapshot()
        {
            s_all.RemoveAll(m => m.m_destroyed);
            return new List<MonoBehaviour>(s_all);
        }
        internal static void RunStarts()
        {
            foreach (var mb in Snapshot())
                if (!mb.m_destroyed && mb.m_running && !mb.m_started) { mb.m_started = true; Messages.Send(mb, "Start"); }
        }
        internal static void RunMessage(string name)
        {
            foreach (var mb in Snapshot())
                if (!mb.m_destroyed && mb.m_running && mb.m_started) Messages.Send(mb, name);
        }

        // ---------------------------------------------------------------- coroutines
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_gameObject == null || !m_gameObject.activeInHierarchy || m_dying || m_destroyed)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        // ---------------------------------------------------------------- invoke
        public void Invoke(string methodName, float time) => InvokeEntry.Add(this, methodName, time);
    }

    internal sealed class InvokeEntry
    {
        internal static readonly List<InvokeEntry> s_list = new List<InvokeEntry>();
        MonoBehaviour owner; string name; double due; int frame; bool cancelled;

        internal static void Add(MonoBehaviour mb, string name, float time)
            => s_list.Add(new InvokeEntry { owner = mb, name = name, due = Time.s_time + Math.Max(0f, time), frame = Time.frameCount });
        internal static void CancelAll(MonoBehaviour mb)
        {
            foreach (var e in s_list) if (ReferenceEquals(e.owner, mb)) e.cancelled = true;
            s_list.RemoveAll(e => e.cancelled);
        }
        internal static void Run()
        {
            var due = new List<InvokeEntry>();
            foreach (var e in s_list) if (!e.cancelled && e.due <= Time.s_time + 1e-9 && e.frame < Time.frameCount) due.Add(e);
            due.Sort((a, b) => a.due.CompareTo(b.due));
            foreach (var e in due)
            {
                if (e.cancelled) continue;
                if (e.owner.m_destroyed) { e.cancelled = true; continue; }
                e.cancelled = true;
                var m = Messages.FindMethod(e.owner.GetType(), e.name, 0);
                if (m == null) Debug.LogError($"Trying to Invoke method: {e.owner.GetType().Name}.{e.name} couldn't be called.");
                else Messages.Call(e.owner, m);
            }
            s_list.RemoveAll(e => e.cancelled || e.owner.m_destroyed);
        }
    }

    // ---------------------------------------------------------------- yield instructions
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_list = new List<Coroutine>();
        internal MonoBehaviour m_owner;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        object m_wait;
        double m_resumeTime;
        int m_resumeFrame;
        internal bool m_done;

        Coroutine() { }
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { m_owner = owner };
            c.m_stack.Push(routine);
            s_list.Add(c);
            c.Step();
            return c;
        }
        internal static void StopAll(MonoBehaviour owner) { foreach (var c in s_list) if (ReferenceEquals(c.m_owner, owner)) c.m_done = true; }

        bool Ready(bool endOfFrame)
        {
            if (m_wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (Time.frameCount < m_resumeFrame) return false;
            switch (m_wait)
            {
                case WaitForSeconds _: return Time.s_time + 1e-9 >= m_resumeTime;
                case Coroutine co: return co.m_done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        void Step()
        {
            while (!m_done)
            {
                var top = m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); m_done = true; return; }
                if (m_done) return;
                if (!moved)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) { m_done = true; return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
                m_wait = y;
                m_resumeFrame = Time.frameCount + 1;
                if (y is WaitForSeconds w) m_resumeTime = Time.s_time + w.m_Seconds;
                return;
            }
        }

        // Resumes every coroutine whose wait is over (endOfFrame: only WaitForEndOfFrame ones).
        internal static void RunAll(bool endOfFrame)
        {
            foreach (var c in s_list.ToArray())
            {
                if (c.m_done) continue;
                if (c.m_owner.m_destroyed) { c.m_done = true; continue; }
                if (c.Ready(endOfFrame)) c.Step();
            }
            s_list.RemoveAll(c => c.m_done);
        }
    }

    // ---------------------------------------------------------------- assets
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T so;
            try { so = (T)Activator.CreateInstance(typeof(T), true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            so.RunCreateMessages();
            return so;
        }
        internal void RunCreateMessages() { Messages.Send(this, "Awake"); if (!m_destroyed) Messages.Send(this, "OnEnable"); }
        internal override void DestroyNow(bool messages)
        {
            if (m_destroyed) return;
            if (messages) { Messages.Send(this, "OnDisable"); Messages.Send(this, "OnDestroy"); }
            MarkDestroyed();
        }
    }

    public class TextAsset : Object
    {
        readonly string m_text;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_text = text ?? ""; }
        public string text => m_text;
        public override string ToString() => m_text;
    }
}
