using System;
using System.Runtime.InteropServices.ComTypes;
using UnityEngine.Evnotec.Geom;
using UnityEngine.Evnotec.Scene;

namespace UnityEngine.Evnotec.UnitySDK
{

    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class OccurrenceSync : MonoBehaviour
    {
        private API.EvnotecAPI _api;

        /// <summary>
        /// The number of OccurrenceRef objects that currently hold this occurrence.
        /// </summary>
        [SerializeField] private uint _refCount;

        /// <summary>
        /// The total of the references held by descendants, plus one for each live descendant. A
        /// temporary node is destroyed only when both counts reach zero.
        /// </summary>
        [SerializeField] private uint _refChildrenCount;

        [SerializeField] private OccurrenceRef _references;

        [SerializeField] private Transform _parentUnity;

        [SerializeField] private OccurrenceSync _parentOccurrence;

        [SerializeField] private OccurrenceRef _permanentRef;

        [NonSerialized] private OccurrenceWrapper _wrapper;

        private bool _isReady;
        private bool _activeState;
        private Bounds _aabb;

        /// <summary>
        /// If true than the current OccurrenceSync is ready to be synced
        /// </summary>
        public bool IsReady => _isReady;
        public Transform CachedParent => _parentUnity;
        /// <summary>
        /// Confirms if the current Occurrence wrapper is the root occurrence known by Unity
        /// </summary>
        public bool IsRoot => _wrapper.IsRoot;
        /// <summary>
        /// Confirms if the current Occurrence wrapper is temporary, which means that it will be deleted if not reference exist (see OccurrenceRef, KeepAlive & Instanciate) 
        /// </summary>
        public bool IsTemporary => _wrapper.temporary;
        /// <summary>
        /// The OccurrenceSync Scene bounding box
        /// </summary>
        public Bounds AABB => _aabb;
        /// <summary>
        /// The Live-Occurrence ID EvnoTec-side
        /// </summary>
        public uint OccurrenceId => _wrapper.OccurrenceID;

        /// <summary>
        /// The current wrapper data
        /// </summary>
        public OccurrenceWrapper Wrapper => _wrapper;

        /// <summary>
        /// Called when you expect this OccurrenceSync to be kept alive, which means that all the reference are unreachable and this Gameobject and the hierarchy is outdated
        /// </summary>
        /// <returns></returns>
        public OccurrenceRef TakeReference()
        {
            // The new reference registers itself through AddRef, so the counts are raised there.
            return OccurrenceRef.CreateInstance(this);
        }

        /// <summary>
        /// Change the Temporary state, moreover a OccurrenceRef will be added if none existed. If the occurrence is set back to Temporary the ref will be deleted
        /// </summary>
        /// <param name="temporary"></param>
        public void SetTemporary(bool temporary)
        {
            _wrapper.temporary = temporary;
            if (temporary && _permanentRef != null)
            {
                // Destroying the permanent ref calls back into RemoveRef. If no other reference
                // holds this temporary occurrence, that can destroy this GameObject.
                DestroyImmediate(_permanentRef);
            }

            if (!temporary && _permanentRef == null)
            {
                _permanentRef = OccurrenceRef.CreateInstance(this);
            }
        }

        public void SetWrapper(OccurrenceWrapper wrapper, bool isLoaded)
        {
            _wrapper = wrapper;
            _isReady = isLoaded;
        }
        public void Init(API.EvnotecAPI api, OccurrenceWrapper wrapper, bool newlyCreated)
        {
            _api = api;
            _wrapper = wrapper;
            _parentUnity = transform.parent;

            // The parent's child count is raised only the first time the object is created. A
            // re-Init after reload or re-import must not count the object twice.
            if (_parentUnity != null & newlyCreated)
            {
                _parentOccurrence = _parentUnity.GetComponentInParent<OccurrenceSync>();
                if (_parentOccurrence != null)
                {
                    _parentOccurrence._refChildrenCount++;
                }
            }

            _activeState = gameObject.activeSelf;
            _isReady = true;
        }

        
        public void RefreshAABB()
        {
            var aabb = _api.Scene.GetAABB(new OccurrenceList(new uint[] { _wrapper.OccurrenceID }));
            _aabb = aabb.ToUnity();
        }


        /// <summary>
        /// Called when the wrapper data need to match with the current matrix
        /// </summary>
        public virtual void Sync()
        {

            if (transform.hasChanged)
            {
                SyncTransform();
                // The flag is cleared here. The next frame therefore reacts only to new edits and
                // does not re-send the matrix.
                transform.hasChanged = false;

                if (_parentUnity != null)
                {
                    _parentOccurrence = _parentUnity.GetComponentInParent<OccurrenceSync>();
                }
            }

            if (_activeState != gameObject.activeSelf)
            {
                _activeState = gameObject.activeSelf;

                // Visibility follows activeSelf only, so a parent being deactivated does not hide
                // the child in the engine.
                if (_activeState)
                {
                    _api.Scene.Show(_wrapper.OccurrenceID);
                }
                else
                {
                    _api.Scene.Hide(_wrapper.OccurrenceID);
                }
            }
        }

        bool Approximately(Quaternion quatA, Quaternion value, float acceptableRange)
        {
            // Compares the two quaternions through the absolute value of their dot product. q and
            // -q are the same rotation, so |dot| = 1 for both, and 1 - |dot| stays under the
            // tolerance.
            return 1f - Mathf.Abs(Quaternion.Dot(quatA, value)) < acceptableRange;
        }

        public void SyncTransform(bool force = false)
        {
            if (!_wrapper.IsValid)
            {
                return;
            }
            bool hasChanged = false;

            //Fp bruteforce 
            if (_wrapper.IsRoot)
            {
                hasChanged = (_wrapper.LocalPosition != transform.position) ||
                                 (!Approximately(_wrapper.LocalRotation, transform.rotation, 4.0e-7f)) ||
                                 (_wrapper.LocalScale != transform.lossyScale);
            }
            else
            {
                hasChanged = (_wrapper.LocalPosition != transform.localPosition) ||
                                 (!Approximately(_wrapper.LocalRotation, transform.localRotation, 4.0e-7f)) ||
                                 (_wrapper.LocalScale != transform.localScale);
            }


            // A non-root node placed under a non-occurrence object is put back below from the cache,
            // so that placement must not overwrite the cached pose first.
            bool illegalParent = !_wrapper.IsRoot && transform.parent != _parentUnity &&
                                 (transform.parent == null || transform.parent.GetComponent<OccurrenceSync>() == null);
            if ((force | hasChanged) && !illegalParent)
            {
                _wrapper.SetFromTransform(transform);
                RefreshAABB();
                var meshRenderer = GetComponent<MeshRenderer>();
                if (meshRenderer != null)
                {
                    // The renderer bounds are set to the box the engine reports, which keeps
                    // culling in line with the engine geometry.
                    meshRenderer.bounds = AABB;
                }
            }

            // Reparenting rules: a non-root node may only sit under another OccurrenceSync. Any
            // other move is undone from the cache.
            if (transform.parent != _parentUnity)
            {
                if (transform.parent == null)
                {
                    if (!_wrapper.IsRoot)
                    {
                        ResetTranformFromCache();
                        return;
                    }
                    else
                    {
                        _parentUnity = null;
                    }
                }
                else
                {
                    var newParentOcc = transform.parent.GetComponent<OccurrenceSync>();
                    if (newParentOcc == null && !_wrapper.IsRoot)
                    {
                        ResetTranformFromCache();
                        return;
                    }
                    
                    if(!_wrapper.IsRoot)
                    {
                        if (_parentOccurrence != null)
                        {
                            // Takes this subtree's weight off the old parent, that is this node's
                            // references plus this node itself.
                            _parentOccurrence.RemoveChildrenRef(_refCount + 1);
                        }
                        _parentOccurrence = newParentOcc;
                        // Adds this subtree's weight to the new parent. The engine is reparented
                        // after the counts so the two sides agree.
                        _parentOccurrence._refChildrenCount += _refCount + 1;
                        _api.Scene.SetParent(_wrapper.OccurrenceID, _parentOccurrence.OccurrenceId);
                    }
                    
                    _parentUnity = transform.parent;
                }
            }
        }

        private void ResetTranformFromCache()
        {
            // Restores the last synced parent and local pose. Scale is not restored.
            transform.SetParent(_parentUnity);
            transform.localPosition = _wrapper.LocalPosition;
            transform.localRotation = _wrapper.LocalRotation;
        }

        /// <summary>
        /// Set the first OccurrenceRef in the Linekd List
        /// </summary>
        /// <param name="reference"></param>
        public void SetRootReference(OccurrenceRef reference)
        {
            _references = reference;
        }

        /// <summary>
        /// Called by OccurrenceRef when adding to a new OccurrenceSync
        /// </summary>
        /// <param name="reference"></param>
        public void AddRef(OccurrenceRef reference)
        {
            // Pushes the reference onto the head of the singly linked list of references.
            reference.SetNext(_references);
            _references = reference;
            _refCount++;

            // Only a non-root node propagates the count, because a root has no _parentOccurrence.
            if (!_wrapper.IsRoot)
            {
                _parentOccurrence._refChildrenCount++;
            }
        }

        /// <summary>
        /// Called by OccurrenceRef when removing the current OccurrenceSync
        /// </summary>
        public void RemoveRef()
        {
            _refCount--;

            if (_wrapper.IsRoot)
            {
                return;
            }

            // The parent loses one count for the removed reference before this node checks whether
            // it is now unreferenced.
            _parentOccurrence.RemoveChildrenRef(1);

            // The check `this != null` uses Unity's overloaded null test, so an already destroyed
            // component is skipped.
            if (this != null && _refCount <= 0 && _refChildrenCount <= 0 && _wrapper.temporary)
            {
                if (_parentOccurrence != null)
                {
                    // Removes the extra 1 that this node itself added to its parent.
                    _parentOccurrence.RemoveChildrenRef(1);
                }
                if (this != null && this.gameObject != null)
                {
                    // Destroy may not be called in edit mode.
                    if (Application.isPlaying)
                        Destroy(this.gameObject);
                    else
                        DestroyImmediate(this.gameObject);
                }
            }
        }

        /// <summary>
        /// Given the amount of children (and NOT HIS OWN) references removed you end up refactoring the life possibilities of current Gameobjects
        /// </summary>
        /// <param name="count"></param>
        private void RemoveChildrenRef(uint count)
        {
            _refChildrenCount -= count;

            // The cascade climbs the tree. A node that is emptied takes its own remaining weight
            // (refs + 1) off its parent, which may then empty as well. The root stops the climb.
            if (this.gameObject != null && _refChildrenCount <= 0 && _refCount <= 0 && _wrapper.temporary && !_wrapper.IsRoot )
            {
                var refed = _refCount;
                _refCount = 0;
                _parentOccurrence.RemoveChildrenRef(refed + 1);
                if (this != null && this.gameObject != null)
                {
                    // DestroyImmediate is used here while RemoveRef uses Destroy in play mode. Both
                    // paths only run on temporary, unreferenced nodes.
                    DestroyImmediate(this.gameObject);
                }
            }
        }


        void OnDestroy()
        {
            if (IsRoot)
            {
                // Destroying the root clears the engine selection.
                _api.Scene.ClearSelection();
            }

            
        }


        /// <summary>
        /// Handle object for OccurrenceWrapper and related OccurrenceSync
        /// </summary>
        public class Handle
        {
            OccurrenceSync _occurrence;
            OccurrenceWrapper _wrapper;
            public bool IsInstantiated => _occurrence != null;

            public string Name = "- None -";
            public uint OccurrenceID;

            public Handle(uint occurrenceId)
            {
                OccurrenceID = occurrenceId;
            }

            public Handle(OccurrenceWrapper wrapper)
            {
                _wrapper = wrapper;
                Name = _wrapper.Name;
                OccurrenceID = _wrapper.OccurrenceID;
                _occurrence = _wrapper.Occurrence;
            }

            public override bool Equals(object obj)
            {
                // Two handles are equal when their occurrence ids match, whether or not either one
                // is instantiated.
                return (obj as Handle)?.OccurrenceID == this.OccurrenceID;
            }

            public override int GetHashCode()
            {
                return (int)OccurrenceID;
            }

            public OccurrenceRef Instantiate(TreeModel model, bool temporary = true)
            {
                // Reuses an existing GameObject from the handle or from the wrapper, so a second
                // Instantiate does not duplicate the object and only adds a reference.
                if(_occurrence != null || (_wrapper != null && _wrapper.Occurrence != null))
                {
                    if(_occurrence == null)
                    {
                        _occurrence = _wrapper.Occurrence;
                    }
                    return _occurrence.TakeReference();
                }

                // When the wrapper is missing it is imported first. InstantiateOccurrence can
                // return null if the occurrence cannot be found.
                _occurrence = model.InstantiateOccurrence(this, temporary);
                return _occurrence != null ? _occurrence.TakeReference() : null;
            }

            /// <summary>
            /// Reading this property creates a new counted reference on every access.
            /// </summary>
            public OccurrenceRef Reference => _occurrence != null ? _occurrence.TakeReference() : null;
        }
    }
}
