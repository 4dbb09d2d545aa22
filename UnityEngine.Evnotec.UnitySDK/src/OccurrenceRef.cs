/*
 * Links references to one OccurrenceSync into a doubly linked list of ScriptableObjects. Creating
 * a reference registers it through AddRef, and destroying it unlinks it and calls RemoveRef. The
 * occurrence holds the head via SetRootReference, and a node with no previous link counts as that
 * head. Invalidate clears every field without touching neighbours.
 */
using System;
using UnityEngine;

namespace UnityEngine.Evnotec.UnitySDK
{
    /// <summary>
    /// A reference object on a specific OccurrenceSync.
    /// </summary>
    [Serializable]
    public class OccurrenceRef : ScriptableObject
    {
        /// <summary>
        /// The links are serialized so the chain persists, but hidden from the inspector.
        /// </summary>
        [HideInInspector][SerializeField]
        OccurrenceRef _prev;
        [HideInInspector][SerializeField]
        OccurrenceRef _next;
        [HideInInspector]
        public OccurrenceSync Occurrence;
        public bool IsValid => Occurrence != null;
        
        /// <summary>
        /// Null when invalid; otherwise the handle comes through the occurrence's wrapper.
        /// </summary>
        public OccurrenceSync.Handle GetHandle()
        {
            if (Occurrence == null)
                return null;
            return Occurrence.Wrapper.Handle;
        }
        
        public void OnDestroy()
        {
            Dispose();
        }

        /// <summary>
        /// Does not check occurrence, so Init's AddRef call throws on a null reference; the
        /// overload below tolerates an invalid source.
        /// </summary>
        public static OccurrenceRef CreateInstance(OccurrenceSync occurrence)
        {
            var instance = ScriptableObject.CreateInstance<OccurrenceRef>();
            instance.Init(occurrence);
            return instance;
        }

        /// <summary>
        /// Returns null rather than a new object when source is missing or invalid; the copy
        /// registers with the same occurrence on its own.
        /// </summary>
        public static OccurrenceRef CreateInstance(OccurrenceRef source)
        {
            if (source == null || !source.IsValid)
                return null;

            var instance = ScriptableObject.CreateInstance<OccurrenceRef>();
            instance.Init(source.Occurrence);
            return instance;
        }

        /// <summary>
        /// Sets this node's forward link and next's back link only; the neighbours' older links are
        /// not updated.
        /// </summary>
        internal void SetNext(OccurrenceRef next)
        {
            _next = next;
            if (next)
                next._prev = this;
        }

        /// <summary>
        /// Invalidates the object before it is completely destroyed.
        /// This is done to break occurrenceref chains.
        /// </summary>
        public void Invalidate()
        {
            _next = null;
            _prev = null;
            Occurrence = null;
        }
        
        void Init(OccurrenceSync occurrence)
        {
            Occurrence = occurrence;
            Occurrence.AddRef(this);
        }

        /// <summary>
        /// Unlinks first, so Occurrence is still set while Remove may move the head.
        /// </summary>
        void Dispose()
        {
            Remove();
            if (Occurrence != null)
                Occurrence.RemoveRef();
        }
        
        void Remove()
        {
            // Unity's implicit bool is also false for a destroyed occurrence, so unlinking is
            // skipped then.
            if (!Occurrence)
                return;
            
            // With no previous node this is the head, so the occurrence's root moves to _next,
            // which may be null.
            if (_prev)
            {
                _prev._next = _next;
            }
            else
            {
                Occurrence.SetRootReference(_next);
            }

            if (_next)
            {
                _next._prev = _prev;
            }

            _prev = _next = null;
        }
    }
}
