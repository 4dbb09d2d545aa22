// Stand-in for UnityEngine.Transform: hierarchy, local/world position, rotation and scale, matrices, Translate.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Space also has Self = 1; this stub has only World.
    /// </summary>
    public enum Space { World = 0 }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;
        bool m_hasChanged = true;

        protected Transform() { }

        public bool hasChanged { get => m_hasChanged; set => m_hasChanged = value; }
        internal void TouchChanged()
        {
            m_hasChanged = true;
            foreach (var c in m_children) c.TouchChanged();
        }

        // ---------------------------------------------------------------- local
        public Vector3 localPosition { get => m_localPosition; set { m_localPosition = value; TouchChanged(); } }
        public Quaternion localRotation { get => m_localRotation; set { m_localRotation = value; TouchChanged(); } }
        public Vector3 localScale { get => m_localScale; set { m_localScale = value; TouchChanged(); } }

        // ---------------------------------------------------------------- world
        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.localToWorldMatrix.MultiplyPoint3x4(m_localPosition);
            set { m_localPosition = m_parent == null ? value : m_parent.worldToLocalMatrix.MultiplyPoint3x4(value); TouchChanged(); }
        }
        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; TouchChanged(); }
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? m : m_parent.localToWorldMatrix * m;
            }
        }
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        /// <summary>
        /// relativeTo is ignored here, so the move is always along world axes. In Unity, Space.Self
        /// moves along the object's own rotated axes.
        /// </summary>
        public void Translate(Vector3 translation, Space relativeTo) => position = position + translation;

        // ---------------------------------------------------------------- hierarchy
        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count) throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays) => SetParentInternal(p, worldPositionStays);

        internal void SetParentInternal(Transform p, bool worldPositionStays)
        {
            if (p == m_parent && !(p is null)) return;
            if (p is null && m_parent is null) return;
            if (p != null && (p == this || p.IsChildOf(this)))
            {
                Debug.LogError($"Cannot set the parent of '{name}' to one of its own children."); return;
            }
            var go = gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 wp = default, ws = default; Quaternion wr = default;
            if (worldPositionStays) { wp = position; wr = rotation; ws = lossyScale; }
            SceneData oldScene = go.RootData;
            if (m_parent != null) m_parent.m_children.Remove(this);
            else oldScene?.roots.Remove(go);
            m_parent = p;
            if (p != null) { p.m_children.Add(this); go.m_scene = null; }
            else { go.m_scene = oldScene; oldScene?.roots.Add(go); }
            if (worldPositionStays)
            {
                m_localRotation = p == null ? wr : Quaternion.Inverse(p.rotation) * wr;
                if (p == null) m_localScale = ws;
                else { var ps = p.lossyScale; m_localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z)); }
                m_localPosition = p == null ? wp : p.worldToLocalMatrix.MultiplyPoint3x4(wp);
            }
            TouchChanged();
            bool now = go.activeInHierarchy;
            if (GameObject.s_deferDepth > 0) GameObject.Defer(go);
            else if (now != wasActive) GameObject.PropagateActive(go, now);
        }
        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_parent) if (t == parent) return true;
            return false;
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                if (part == "..") next = t.m_parent;
                else foreach (var c in t.m_children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
    }

    public class UnityException : System.Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }
}
