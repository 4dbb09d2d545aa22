// Stand-in for UnityEngine.GameObject, Component and Behaviour: components, active state, lookups, scene membership, primitives.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Unity's PrimitiveType also has Capsule, Cylinder and Plane; only these three exist here,
    /// with Unity's values for them.
    /// </summary>
    public enum PrimitiveType { Sphere = 0, Cube = 3, Quad = 5 }

    public sealed class GameObject : Object
    {
        [ThreadStatic] internal static GameObject s_constructing;
        // While a scene is being built (or a copy assembled) Awake/OnEnable wait; objects created meanwhile are listed here.
        internal static int s_deferDepth;
        internal static readonly List<GameObject> s_deferred = new List<GameObject>();

        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        bool m_deferred;
        internal SceneData m_scene;
        Transform m_transform;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            base.name = name ?? "";
            m_transform = (Transform)CreateComponent(typeof(Transform));
            Defer(this);
            SceneManager.AddRoot(this, null);
            if (components != null) foreach (var t in components) AddComponent(t);
        }
        // Used by CloneHierarchy: no scene registration, no messages.
        GameObject(string name, bool raw) { base.name = name; m_transform = (Transform)CreateComponent(typeof(Transform)); }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_transform; t != null; t = t.m_parent) if (!t.gameObject.m_activeSelf) return false;
                return true;
            }
        }
        /// <summary>
        /// Unity accepts only layers 0 to 31 and logs an error for any other value; this stub
        /// stores any int unchecked.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Unity rejects a tag that is not defined in the project's tag list with an error, and
        /// CompareTag does the same for an unknown tag; this stub accepts any string, stores null
        /// or empty as Untagged, and compares with plain string equality.
        /// </summary>
        public string tag { get => m_tag; set => m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public bool CompareTag(string tag) => m_tag == tag;

        internal SceneData RootData { get { var t = m_transform; while (t.m_parent != null) t = t.m_parent; return t.gameObject.m_scene; } }
        internal bool IsInScene => RootData != null && RootData.isLoaded;

        // ---------------------------------------------------------------- activation
        public void SetActive(bool value)
        {
            if (m_destroyed || m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (s_deferDepth > 0) Defer(this);
            else if (was != activeInHierarchy) PropagateActive(this, !was);
        }

        internal static void PropagateActive(GameObject go, bool nowActive)
        {
            if (go.m_destroyed) return;
            if (nowActive && !go.m_activeSelf) return;
            if (s_deferDepth == 0)
                foreach (var c in go.m_components.ToArray())
                    if (!c.m_destroyed) c.OnHierarchyActiveChanged(nowActive);
            foreach (var ch in go.m_transform.m_children.ToArray())
                if (ch.gameObject.m_activeSelf) PropagateActive(ch.gameObject, nowActive);
        }

        // Awake/OnEnable for every component of an active tree (after a copy or a deferred build).
        internal void ActivateTree()
        {
            if (m_destroyed || !activeInHierarchy || s_deferDepth > 0) return;
            foreach (var c in m_components.ToArray()) if (!c.m_destroyed) c.OnHierarchyActiveChanged(true);
            foreach (var ch in m_transform.m_children.ToArray()) if (ch.gameObject.m_activeSelf) ch.gameObject.ActivateTree();
        }

        internal static void Defer(GameObject go)
        {
            if (s_deferDepth == 0 || go.m_deferred) return;
            go.m_deferred = true;
            s_deferred.Add(go);
        }
        // After a deferred build: brings every touched object (and its children) up to date, in creation order.
        internal static void FlushDeferred()
        {
            var list = s_deferred.ToArray();
            s_deferred.Clear();
            foreach (var go in list) go.m_deferred = false;
            foreach (var go in list) go.RefreshTree();
        }
        void RefreshTree()
        {
            if (m_destroyed) return;
            bool active = activeInHierarchy;
            foreach (var c in m_components.ToArray()) if (!c.m_destroyed) c.OnHierarchyActiveChanged(active);
            foreach (var ch in m_transform.m_children.ToArray()) ch.gameObject.RefreshTree();
        }

        // ---------------------------------------------------------------- components
        Component CreateComponent(Type t)
        {
            var prev = s_constructing;
            s_constructing = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(t, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { s_constructing = prev; }
            c.m_gameObject = this;
            m_components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (m_destroyed) return null;
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType.IsInterface)
            {
                Debug.LogError($"AddComponent asking for invalid type '{componentType}'."); return null;
            }
            if (componentType == typeof(Transform)) return m_transform;
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true))
            {
                foreach (var ex in m_components)
                    if (!ex.m_destroyed && (componentType.IsInstanceOfType(ex) || ex.GetType().IsAssignableFrom(componentType)) && ex.GetType().IsDefined(typeof(DisallowMultipleComponent), true))
                    {
                        Debug.LogError($"Can't add component '{componentType.Name}' to {name} because such a component is already added to the game object!");
                        return null;
                    }
            }
            var c = CreateComponent(componentType);
            if (s_deferDepth > 0) Defer(this);
            else if (activeInHierarchy) c.OnHierarchyActiveChanged(true);
            return c;
        }

        internal void RemoveComponent(Component c) => m_components.Remove(c);

        public T GetComponent<T>()
        {
            foreach (var c in m_components) if (!c.m_destroyed && c is T t) return t;
            return default;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }

        public T[] GetComponents<T>()
        {
            var l = new List<T>();
            foreach (var c in m_components) if (!c.m_destroyed && c is T t) l.Add(t);
            return l.ToArray();
        }

        internal void CollectInChildren<T>(List<T> res, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_components)
                if (!c.m_destroyed && c is T t) { res.Add(t); if (firstOnly) return; }
            foreach (var ch in m_transform.m_children)
            {
                ch.gameObject.CollectInChildren(res, includeInactive, firstOnly);
                if (firstOnly && res.Count > 0) return;
            }
        }
        public T GetComponentInChildren<T>() { var l = new List<T>(); CollectInChildren(l, false, true); return l.Count > 0 ? l[0] : default; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); CollectInChildren(l, includeInactive, false); return l.ToArray(); }

        public T GetComponentInParent<T>()
        {
            for (var t = m_transform; t != null; t = t.m_parent)
                if (t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.m_components) if (!c.m_destroyed && c is T r) return r;
            return default;
        }

        // ---------------------------------------------------------------- find
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            foreach (var sd in SceneManager.LoadedSceneData())
                foreach (var root in sd.roots.ToArray())
                {
                    if (root.m_destroyed || !root.m_activeSelf) continue;
                    if (name.Contains('/'))
                    {
                        var path = name.TrimStart('/');
                        int slash = path.IndexOf('/');
                        string first = slash < 0 ? path : path.Substring(0, slash);
                        if (root.name != first) continue;
                        if (slash < 0) return root;
                        var t = root.m_transform.Find(path.Substring(slash + 1));
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                        continue;
                    }
                    var f = FindActiveByName(root, name);
                    if (f != null) return f;
                }
            return null;
        }
        static GameObject FindActiveByName(GameObject go, string name)
        {
            if (go.m_destroyed || !go.m_activeSelf) return null;
            if (go.name == name) return go;
            foreach (var ch in go.m_transform.m_children) { var f = FindActiveByName(ch.gameObject, name); if (f != null) return f; }
            return null;
        }

        // ---------------------------------------------------------------- primitives
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = PrimitiveMeshes.Build(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = mesh; break;
            }
            return go;
        }

        // ---------------------------------------------------------------- destroy and copy
        internal override void DestroyNow(bool messages)
        {
            if (m_destroyed) return;
            var all = new List<GameObject>();
            CollectTree(all);
            foreach (var go in all) { go.m_destroyPending = true; foreach (var c in go.m_components) c.m_dying = true; }
            if (messages)
            {
                foreach (var go in all) foreach (var c in go.m_components.ToArray()) if (!c.m_destroyed) c.OnHierarchyActiveChanged(false);
                foreach (var go in all) foreach (var c in go.m_components.ToArray()) if (!c.m_destroyed) c.OnDestroyMessage();
            }
            foreach (var go in all)
            {
                foreach (var c in go.m_components.ToArray()) if (!c.m_destroyed) { c.ReleaseState(); c.MarkDestroyed(); }
                go.MarkDestroyed();
            }
            var t = m_transform;
            if (t.m_parent != null) { t.m_parent.m_children.Remove(t); t.m_parent.TouchChanged(); t.m_parent = null; }
            else m_scene?.roots.Remove(this);
        }
        void CollectTree(List<GameObject> all)
        {
            if (m_destroyed) return;
            all.Add(this);
            foreach (var ch in m_transform.m_children.ToArray()) ch.gameObject.CollectTree(all);
        }

        // Copies a hierarchy (no messages, no scene yet); map holds original -> copy for objects and components.
        internal static GameObject CloneHierarchy(GameObject src, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = CloneNode(src, null, map, pairs);
            foreach (var (s, d) in pairs) if (s is ISerializationCallbackReceiver r) r.OnBeforeSerialize();
            foreach (var (s, d) in pairs) ObjectCopier.CopyFields(s, d, map, false);
            foreach (var (s, d) in pairs) if (d is ISerializationCallbackReceiver r) r.OnAfterDeserialize();
            Defer(root);
            SceneManager.AddRoot(root, null);
            return root;
        }
        static GameObject CloneNode(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, true) { m_activeSelf = src.m_activeSelf, m_tag = src.m_tag, layer = src.layer };
            map[src] = go;
            var t = go.m_transform; var st = src.m_transform;
            map[st] = t;
            t.m_localPosition = st.m_localPosition; t.m_localRotation = st.m_localRotation; t.m_localScale = st.m_localScale;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var d = go.CreateComponent(c.GetType());
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (var ch in st.m_children) if (!ch.m_destroyed) CloneNode(ch.gameObject, t, map, pairs);
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_dying;
        protected Component() { m_gameObject = GameObject.s_constructing; }

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;
        public override string name { get => m_gameObject != null ? m_gameObject.name : base.name; set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; } }
        public bool CompareTag(string tag) => m_gameObject.CompareTag(tag);

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        // Hooks for the player loop (overridden by Behaviour/MonoBehaviour).
        internal virtual void OnHierarchyActiveChanged(bool active) { }
        internal virtual void OnDestroyMessage() { }
        internal virtual void ReleaseState() { }

        internal override void DestroyNow(bool messages)
        {
            if (m_destroyed) return;
            m_dying = true;
            if (messages) { OnHierarchyActiveChanged(false); OnDestroyMessage(); }
            ReleaseState();
            m_gameObject?.RemoveComponent(this);
            MarkDestroyed();
        }
    }

    /// <summary>
    /// Unity's Behaviour.enabled can be set, and setting it false sends OnDisable and stops the
    /// behaviour's per-frame messages; here enabled always reads true and has no setter, so only
    /// the object's active state in the hierarchy drives Awake, OnEnable and OnDisable.
    /// </summary>
    public class Behaviour : Component
    {
        internal bool m_awoken;
        internal bool m_running; // OnEnable called, OnDisable not yet

        // Nothing in the project disables a behaviour.
        public bool enabled => true;
        public bool isActiveAndEnabled => !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy;

        internal override void OnHierarchyActiveChanged(bool active) => Refresh();

        // Brings Awake/OnEnable/OnDisable up to date with activeInHierarchy.
        internal void Refresh()
        {
            if (m_destroyed || m_gameObject == null) return;
            bool goActive = m_gameObject.activeInHierarchy && !m_dying;
            if (goActive && !m_awoken)
            {
                m_awoken = true;
                OnAwake();
                if (m_destroyed) return;
            }
            bool run = m_gameObject.activeInHierarchy && !m_dying && !m_destroyed && m_awoken;
            if (run == m_running) return;
            m_running = run;
            if (run) OnEnabled(); else OnDisabled();
        }
        internal virtual void OnAwake() { }
        internal virtual void OnEnabled() { }
        internal virtual void OnDisabled() { }
    }
}
