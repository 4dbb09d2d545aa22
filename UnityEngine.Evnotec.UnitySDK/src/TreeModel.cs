/*
 * Mirrors an Evnotec scene tree as Unity GameObjects. OccurrenceWrapper caches one occurrence's
 * ids, name, path and TRS pose, and pushes Unity transform changes back to Evnotec as a matrix.
 * TreeModel indexes wrappers by live occurrence id and by a link id that is stored on the Evnotec
 * side as the "externalId" property, so a later import can find and rebind an existing wrapper.
 * InstantiateTree builds wrappers from a PackedTree and creates GameObjects down to a depth limit;
 * deeper occurrences are built on demand by InstantiateOccurrence, which imports the chain of
 * parents first. Link ids come from a counter on the root occurrence, so Root must be set before
 * any link is issued. UpdateOccurrences, run from TreeModelHandle.Update, syncs live components
 * and drops wrappers whose component is gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Evnotec.Geom;
using UnityEngine.Evnotec.Core;
using UnityEngine.Evnotec.Scene;
using System.Collections.ObjectModel;
using System.Linq;

namespace UnityEngine.Evnotec.UnitySDK
{
    /// <summary>
    /// Holds the data for one occurrence whether or not it has a GameObject. OccurrenceSync
    /// compares LocalPosition, LocalRotation and LocalScale with its transform to detect edits, and
    /// reads them back to restore a node that was moved under an illegal parent.
    /// </summary>
    [Serializable]
    public class OccurrenceWrapper
    {
        /// <summary>
        /// Used only by SetFromTransform to write the new matrix to Evnotec.
        /// </summary>
        private API.EvnotecAPI _api;

        /// <summary>
        /// The Live-Occurrence ID EvnoTec-side
        /// </summary>
        public uint OccurrenceID; // corresponding Live Occurrence

        /// <summary>
        /// The Occurrence-Link ID EvnoTec-side.
        /// </summary>
        public uint OccurrenceIDLink; // corresponding Occurrence Link

        /// <summary>
        /// The Occurrence-Link Parent ID EvnoTec-side.
        /// </summary>
        public uint ParentOccurrenceID; // Parent Occurrence

        /// <summary>
        /// The Unity GameObject. At first all Occurrences are null then created on request
        /// </summary>
        public OccurrenceSync Occurrence;

        /// <summary>
        /// Built as the parent's FullPath plus '/' plus the name; the root's path is "/".
        /// </summary>
        public string FullPath;

        /// <summary>
        /// The Evnotec occurrence name
        /// </summary>
        public string Name;
        /// <summary>
        /// When true, the cached pose is the world pose (position, rotation, lossyScale) rather
        /// than the local one. Both SetFromTransform and OccurrenceSync.SyncTransform branch on
        /// this flag.
        /// </summary>
        public bool IsRoot;

        public OccurrenceSync.Handle Handle;

        /// <summary>
        /// OccurrenceSync.SyncTransform does nothing while this is false. The constructor and
        /// OnAfterDeserialize set it to true.
        /// </summary>
        public bool IsValid;

        /// <summary>
        /// Matrix elements extracted from the Evnotec 4x4 Transform Matrix
        /// </summary>
        public Vector3 LocalPosition;
        public Vector3 LocalScale;
        public Quaternion LocalRotation;

        /// <summary>
        /// Reads the pose from a transform, sends it to Evnotec as a TRS matrix, and then caches
        /// the same three values for the next change check.
        /// </summary>
        public void SetFromTransform(Transform transform)
        {
            var pos = Vector3.zero;
            var scale = Vector3.one;
            var quat = Quaternion.identity;

            // A root has no occurrence parent on the Unity side, so its world values are used as
            // its Evnotec local matrix.
            if (IsRoot)
            {
                quat = transform.rotation;
                quat.eulerAngles = new Vector3(quat.eulerAngles.x, quat.eulerAngles.y, quat.eulerAngles.z);
                pos = transform.position;
                scale = transform.lossyScale;
            }
            else
            {
                quat = transform.localRotation;
                quat.eulerAngles = new Vector3(quat.eulerAngles.x, quat.eulerAngles.y, quat.eulerAngles.z);
                pos = transform.localPosition;
                scale = transform.localScale;
            }

            // The Evnotec call comes before the cache update. If that call throws, the cached pose
            // keeps its old values.
            var matrix = Matrix4x4.TRS(pos, quat, scale);
            // Sets the Wrapper DATA

            _api.Scene.SetLocalMatrix(OccurrenceID, matrix.ToEvnotec());

            LocalPosition = pos;
            LocalRotation = quat;
            LocalScale = scale;

            
        }

        /// <summary>
        /// Splits a matrix straight into the three cached fields without calling Evnotec. The
        /// constructor uses it for matrices that came from Evnotec.
        /// </summary>
        public void SetFromEvnotecMatrix(Matrix4x4 matrix)
        {
            matrix.GetTRS(out LocalPosition, out LocalRotation, out LocalScale);
        }

        /// <summary>
        /// Temporary occurrences are destroyed by OccurrenceSync once they have no references left.
        /// UpdateOccurrences deletes only non-temporary occurrences in Evnotec when their component
        /// is gone.
        /// </summary>
        public bool temporary = true;

        /// <summary>
        /// TreeModel.CreateWrapper passes linkId 0, and the real link is set later by CreateLink.
        /// Such a wrapper is not yet in either TreeModel map.
        /// </summary>
        public OccurrenceWrapper(API.EvnotecAPI api, uint id, uint linkId, Matrix4x4 matrix, uint parentOccurrenceId,
            bool isRoot, string fullPath, string name)
        {
            _api = api;
            OccurrenceID = id;
            OccurrenceIDLink = linkId;
            ParentOccurrenceID = parentOccurrenceId;

            FullPath = fullPath;
            Name = name;
            IsRoot = isRoot;

            SetFromEvnotecMatrix(matrix);
            // Set last, after the pose has been cached from the matrix.
            IsValid = true;
        }

        /// <summary>
        /// Only changes the field. TreeModel.CreateWrapper updates its by-id map itself after
        /// calling this.
        /// </summary>
        public void SetLiveOccurrence(uint liveOccurrence)
        {
            OccurrenceID = liveOccurrence;
        }

        public void CreateLink(uint link)
        {
            OccurrenceIDLink = link;
        }


        /// <summary>
        /// Replaces any existing handle with a new one that copies this wrapper's current name,
        /// live id and component.
        /// </summary>
        public void GenerateHandle(string importerGuid)
        {
            Handle = new OccurrenceSync.Handle(this);
        }

        /// <summary>
        /// A handle whose OccurrenceID differs from this wrapper's id is ignored without any
        /// signal.
        /// </summary>
        public void SetHandle(OccurrenceSync.Handle handle)
        {
            if (handle.OccurrenceID == OccurrenceID)
            {
                Handle = handle;
            }
        }
    }

    /// <summary>
    /// Owns every wrapper of one imported tree. _occurrencesByLink and _occurrencesById are kept in
    /// step by AddOccurrence and RemoveOccurrence; InstantiateTree and CreateWrapper also edit the
    /// by-id map directly.
    /// </summary>
    [Serializable]
    public class TreeModel
    {
        private API.EvnotecAPI _api;

        public OccurrenceWrapper Root;
        /// <summary>
        /// Last link id handed out; GetNextLinkId increments it and mirrors it in the root's
        /// "maxExternalId" property.
        /// </summary>
        [SerializeField] private uint _maxLinkID;
        /// <summary>
        /// Filled only by OnBeforeSerialize and read back by OnAfterDeserialize, which carries the
        /// two maps through serialization.
        /// </summary>
        [SerializeField]
        private List<OccurrenceWrapper> _occurrenceValues = new List<OccurrenceWrapper>();


        /// <summary>
        /// Each access builds a new read-only view over the live dictionary, so later changes show
        /// through it.
        /// </summary>
        public ReadOnlyDictionary<uint, OccurrenceWrapper> OccurrencesByLink =>
            new ReadOnlyDictionary<uint, OccurrenceWrapper>(_occurrencesByLink);

        public ReadOnlyDictionary<uint, OccurrenceWrapper> OccurrencesById =>
            new ReadOnlyDictionary<uint, OccurrenceWrapper>(_occurrencesById);

        /// <summary>
        /// Occurrences are accessed via their link so it's easy to keep synchro with scene occurrence
        /// </summary>
        Dictionary<uint, OccurrenceWrapper> _occurrencesByLink = new Dictionary<uint, OccurrenceWrapper>();

        /// <summary>
        /// Occurrences are accessed via their liveOccurrence for handles
        /// </summary>
        Dictionary<uint, OccurrenceWrapper> _occurrencesById = new Dictionary<uint, OccurrenceWrapper>();

        /// <summary>
        /// Passed to every GenerateHandle call.
        /// </summary>
        [SerializeField] string _guid = "";




        public TreeModel(API.EvnotecAPI api, string guid)
        {
            _api = api;
            _occurrencesByLink = new Dictionary<uint, OccurrenceWrapper>();
            _occurrencesById = new Dictionary<uint, OccurrenceWrapper>();
            _guid = guid;
        }
        
        /// <summary>
        /// Add an occurrence wrapper to the instance
        /// </summary>
        /// <param name="occurrence"></param>
        public void AddOccurrence(OccurrenceWrapper occurrence)
        {
            // A wrapper goes into both maps or into neither. For example, a second wrapper that
            // still has link 0 is skipped when another link-0 wrapper is already stored.
            if (_occurrencesById.ContainsKey(occurrence.OccurrenceID) ||
                _occurrencesByLink.ContainsKey(occurrence.OccurrenceIDLink))
            {
                return;
            }
            _occurrencesByLink.Add(occurrence.OccurrenceIDLink, occurrence);
            _occurrencesById.Add(occurrence.OccurrenceID, occurrence);
        }

        /// <summary>
        /// Remove the OccurrenceWrapper corresponding to the provided occurrence link ID  from the instance
        /// </summary>
        /// <param name="occurrenceLinkId"></param>
        public void RemoveOccurrenceByLink(uint occurrenceLinkId)
        {
            // The indexer throws KeyNotFoundException for an unknown link; RemoveOccurrenceById
            // behaves the same for ids.
            var wrapper = _occurrencesByLink[occurrenceLinkId];
            RemoveOccurrence(wrapper);
        }

        /// <summary>
        /// Remove the OccurrenceWrapper corresponding to the provided live occurrence ID from the instance
        /// </summary>
        /// <param name="occurrenceId"></param>
        public void RemoveOccurrenceById(uint occurrenceId)
        {
            var wrapper = _occurrencesById[occurrenceId];
            RemoveOccurrence(wrapper);
        }
        /// <summary>
        /// Removes by the wrapper's current ids. A key that is not present is ignored.
        /// </summary>
        public void RemoveOccurrence(OccurrenceWrapper wrapper)
        {
            _occurrencesByLink.Remove(wrapper.OccurrenceIDLink);
            _occurrencesById.Remove(wrapper.OccurrenceID);
        }

        /// <summary>
        /// Clear all the occurrences from the current instance and also destroy all the objects
        /// </summary>
        public void ResetTree()
        {
            // The maps are cleared first, so nothing can look these wrappers up while the objects
            // are being destroyed.
            _occurrencesByLink.Clear();
            _occurrencesById.Clear();
            if (Root != null)
            {
                // Deletes the Evnotec-side tree under Root before the Unity objects are destroyed.
                DestroyTree();
                if (Root.Occurrence != null)
                {
                    // Walks backwards, so the indices stay valid whether Destroy defers or (in edit
                    // mode, where Destroy may not be called) DestroyImmediate removes the child.
                    // Index i - 1 covers childCount-1 down to 0.
                    for (int i = Root.Occurrence.transform.childCount; i > 0; i--)
                    {
                        var child = Root.Occurrence.transform.GetChild(i - 1).gameObject;
                        if (Application.isPlaying)
                            GameObject.Destroy(child);
                        else
                            GameObject.DestroyImmediate(child);
                    }
                }

                if (Root.Occurrence != null)
                {
                    // This destroys the OccurrenceSync component, not its GameObject. Its
                    // OnDestroy clears the Evnotec selection because the wrapper is a root.
                    GameObject.DestroyImmediate(Root.Occurrence);
                }
                Root = null;
            }
        }

        public void DestroyTree()
        {
            if (Root != null)
            {
                // Processing is locked for the duration of the delete call.
                _api.Core.LockProcessing();
                _api.Scene.DeleteOccurrences(new OccurrenceList(new uint[] { Root.OccurrenceID }));
                _api.Core.UnlockProcessing();
            }
        }

        /// <summary>
        /// Rebuilds both maps from the serialized list and reconnects each component to its
        /// wrapper. isModelLoaded becomes each component's IsReady flag.
        /// </summary>
        public void OnAfterDeserialize(bool isModelLoaded)
        {
            _occurrencesByLink = new Dictionary<uint, OccurrenceWrapper>();
            _occurrencesById = new Dictionary<uint, OccurrenceWrapper>();
            
            if (_occurrenceValues == null || _occurrenceValues.Count == 0)
            {
                return;
            }
            
            for (int i = 0; i < _occurrenceValues.Count; i++)
            {
                // Dictionary.Add throws on a repeated key, so the list must hold each link and
                // each id only once. OnBeforeSerialize's by-link values give unique links.
                _occurrencesByLink.Add(_occurrenceValues[i].OccurrenceIDLink, _occurrenceValues[i]);
                _occurrencesById.Add(_occurrenceValues[i].OccurrenceID, _occurrenceValues[i]);
                //Enabled serialization Hot-load
                _occurrenceValues[i].IsValid = true;
                // The handle is regenerated here rather than restored from serialized data.
                _occurrenceValues[i].GenerateHandle(_guid);
                if (_occurrenceValues[i].Occurrence != null)
                {
                    // SetWrapper points the component at this deserialized wrapper instance.
                    _occurrenceValues[i].Occurrence.SetWrapper(_occurrenceValues[i], isModelLoaded);
                }
            }

            
        }
        public void OnBeforeSerialize()
        {
            // A new list is built each time, so entries from an earlier pass are dropped.
            _occurrenceValues = new List<OccurrenceWrapper>();
            if (_occurrencesByLink == null)
            {
                return;
            }
            // Taken from the by-link map only.
            _occurrenceValues.AddRange(_occurrencesByLink.Values);
        }

        /// <summary>
        /// Create all the related occurrences in Unity. Syncro with Evnotec but lazy instanciation.
        /// </summary>
        /// <param name="hierarchy"></param>
        /// <param name="instantiate"></param>
        /// <param name="temporary"></param>
        public void GenerateHierarchy(Stack<uint> hierarchy, bool instantiate = false, bool temporary = true)
        {
            // Get Parent Occurrence
            OccurrenceWrapper parentOccurenceModel = null;

            // Stack.ToArray and foreach both run from the top of the stack down, so linkIds[c]
            // lines up with occIndex. GetFullOccurrenceHierarchy pushes the leaf first, so
            // iteration runs from the upper end down to the leaf.
            var hArray = new EntityList(hierarchy.ToArray());

            StringList linkIds = _api.Core.GetProperties(hArray, "externalId");

            int c = 0;
            // The first id must already have a wrapper in the by-id map, because
            // parentOccurenceModel is still null when the first new wrapper is built.
            foreach (uint occIndex in hierarchy)
            {
                var link = linkIds[c++];

                //Checks if a corresponding OccurrenceWrapper already exists
                if (_occurrencesById.ContainsKey(occIndex))
                {
                    // An existing wrapper is not modified here; it only becomes the parent for the
                    // next id.
                    parentOccurenceModel = _occurrencesById[occIndex];
                }
                else
                {
                    // We create a new wrapper for this occurrence
                    string attName = _api.Core.GetProperty(occIndex, "Name");
                    // Example path: a parent "/A" and the name "B" give "/A/B".
                    OccurrenceWrapper currOccurrence = CreateWrapper(link, parentOccurenceModel.OccurrenceID,
                        occIndex, attName, parentOccurenceModel.FullPath + '/' + attName,
                        _api.Scene.GetLocalMatrix(occIndex), false, true);
                    // Overrides the default of true that CreateWrapper applied.
                    currOccurrence.temporary = temporary;
                    //we can create the unity gameobject right away
                    if (currOccurrence.Occurrence == null && instantiate)
                    {
                        // When instantiate is false, the new wrapper is stored in neither map here
                        // and only serves as the parent for the next id.
                        CreateOccurrence(currOccurrence);
                    }

                    parentOccurenceModel = currOccurrence;
                }
            }
        }


        /// <summary>
        /// Index 0 of the packed tree is taken as the root. The by-link map is kept, so occurrences
        /// whose externalId matches a known link reuse their wrapper and GameObject under the new
        /// live id.
        /// </summary>
        public void InstantiateTree(PackedTree tree, int depthInstanciation, Transform unityRoot)
        {
            //Clear local occurrence

            _occurrencesById.Clear();

            //New Syncro
            EntityList treeEntity = new EntityList(tree.occurrences.list);
            // One externalId string per occurrence, in the same order as tree.occurrences.
            StringList externalIds = _api.Core.GetProperties(treeEntity, "externalId");

            for (int i = 0; i < tree.occurrences.length; i++)
            {
                CombinedPath cPath = new CombinedPath();
                GetFullPath(i, tree, ref cPath);

                if (i == 0)
                {
                    Root = CreateRootWrapper(externalIds[i], i, tree, unityRoot, cPath, true);

                }
                else if (cPath.depth <= depthInstanciation || depthInstanciation == -1)
                {
                    // GetFullPath counts the root as depth 1. With depthInstanciation 2, only the
                    // root's direct children get GameObjects, and -1 removes the limit.
                    // CreateOccurrence looks up the parent by id, so a parent must reach the map
                    // before its children.
                    var instance = CreateWrapperFromImport(externalIds[i], i, tree, cPath, true);
                    if (instance.Occurrence == null)
                    {
                        CreateOccurrence(instance);
                    }
                }
                else
                {
                    // The return value is dropped. With instantiatedIfMissing false, this only
                    // rebinds an occurrence that already has a link.
                    CreateWrapperFromImport(externalIds[i], i, tree, cPath, false);
                }
            }
        }

        /// <summary>
        /// Reuses the OccurrenceSync on unityRoot, or adds one, and binds it to the root wrapper.
        /// InstantiateTree passes true for instantiatedIfMissing, so ro is never null here.
        /// </summary>
        private OccurrenceWrapper CreateRootWrapper(string externalId, int index, PackedTree tree, Transform unityRoot,
            CombinedPath path, bool instantiatedIfMissing)
        {
            // Matrices are shared through transformIndices, so each occurrence reads its matrix
            // through its own index.
            var deMatrix = tree.transformMatrices[tree.transformIndices[index]];
            var attOccurrence = tree.occurrences[index];
            var attName = tree.names[index];

            var ro = CreateWrapper(externalId, 0, attOccurrence, attName, "/", deMatrix, true,
                instantiatedIfMissing, false);
            ro.temporary = false;
            // Set before GetNextLinkId runs, because that method reads Root.OccurrenceID.
            Root = ro;

            if (ro.Occurrence == null)
            {
                var obj = unityRoot.gameObject.GetComponent<OccurrenceSync>();
                if (obj == null)
                {
                    obj = unityRoot.gameObject.AddComponent<OccurrenceSync>();
                }

                ro.Occurrence = obj;

                unityRoot.gameObject.name = attName;
                // The Evnotec matrix is applied as unityRoot's local pose. SetFromTransform will
                // then read the world pose, because the wrapper is a root.
                unityRoot.transform.localPosition = ro.LocalPosition;
                unityRoot.transform.localScale = ro.LocalScale;
                unityRoot.transform.localRotation = ro.LocalRotation;
                ro.Occurrence.Init(_api, ro, true);
                // Forced, so the pose is written back to Evnotec and the AABB is refreshed even
                // when nothing changed.
                ro.Occurrence.SyncTransform(true);

                // The link is set before AddOccurrence, so the wrapper is stored under its real
                // link and not under 0.
                ro.CreateLink(GetNextLinkId());
                // The stored externalId lets a later InstantiateTree or CreateWrapper find this
                // wrapper by link.
                _api.Core.AddCustomProperty(ro.OccurrenceID, "externalId", ro.OccurrenceIDLink.ToString());
                AddOccurrence(ro);
            }
            else
            {
                // The wrapper was rebound by CreateWrapper, so Init runs without counting a new
                // child on the parent.
                ro.Occurrence.Init(_api, ro, false);
            }

            return ro;
        }

        private OccurrenceWrapper CreateWrapperFromImport(string externalId, int index, PackedTree tree, CombinedPath path, bool instantiatedIfMissing)
        {
            var deMatrix = tree.transformMatrices[tree.transformIndices[index]];
            // parents holds indices into tree.occurrences; this converts one to the parent's live
            // id.
            var parentOccurrence = tree.occurrences[tree.parents[index]];
            var attOccurrence = tree.occurrences[index];
            var attName = tree.names[index];

            return CreateWrapper(externalId, parentOccurrence, attOccurrence, attName, path.fullPath, deMatrix, false, 
                instantiatedIfMissing, false);
        }

        /// <summary>
        /// Returns an existing wrapper when externalId parses to a known link; otherwise it returns
        /// a new, unstored wrapper with link 0, or null when instantiatedIfMissing is false. An
        /// empty or non-numeric externalId always takes the second path.
        /// </summary>
        private OccurrenceWrapper CreateWrapper(string externalId, uint parentOccurrence, uint occurrenceId, string occurrenceName, string path, Matrix4 deMatrix, bool root, bool instantiatedIfMissing, bool temporary = true)
        {
            uint linkId;
            OccurrenceWrapper instance = null;
            //If the occurrence already exist as a wrapper from a different instance
            if (externalId != "" && uint.TryParse(externalId, out linkId) && _occurrencesByLink.ContainsKey(linkId))
            {
                // Reuse path: the wrapper must already have a component, since Init and
                // SyncTransform are called on it.
                instance = _occurrencesByLink[linkId];
                instance.SetLiveOccurrence(occurrenceId);
                //if instance is already instantiated, we need to update its reference
                instance.Occurrence.Init(_api, instance ,false);
                // Pushes the current Unity pose to Evnotec for the new live id.
                instance.Occurrence.SyncTransform(true);
                instance.temporary = temporary;
                // Replaces any entry under this id, or adds one, so the new live id resolves to
                // the reused wrapper.
                if ( _occurrencesById.ContainsKey(occurrenceId))
                {
                    _occurrencesById[occurrenceId] = instance;
                }
                else
                {
                    _occurrencesById.Add(occurrenceId, instance);
                }
                return instance;
            }

            //If the instance does not exist we would still want to create it, and if possible keep the link between EvnoTec original occurrence id and Unity side occurrence
            //Later, if instantiated we'll need to check if an OccurrenceLink exists for that occurrence (this instance)
            if (instantiatedIfMissing)
            {
                var deUnityMatrix = deMatrix.ToUnity();
                // Link 0 means no link yet; CreateOccurrence or CreateRootWrapper assigns the real
                // link.
                instance = new OccurrenceWrapper(_api, occurrenceId, 0, deUnityMatrix, parentOccurrence, root,
                    path, occurrenceName); //Creation of an occurrence wrapper in memory, does not instantiate Unity-side
                // The handle is built before any GameObject exists, so IsInstantiated starts
                // false.
                instance.GenerateHandle(_guid);
                instance.temporary = temporary;
            }

            return instance;
        }

        /// <summary>
        /// Creates the GameObject for a wrapper, first creating every missing ancestor by
        /// recursion, which stops at the nearest ancestor that has a component. An ancestor missing
        /// from the by-id map makes the lookup throw. An unnamed wrapper with id 42 gets the name
        /// "&lt;no-name&gt;-42".
        /// </summary>
        public OccurrenceSync CreateOccurrence(OccurrenceWrapper wrapper)
        {
            GameObject currentOccurrenceGo = null;
            OccurrenceSync currentOccurrence = null;
            
            //Create the Unity Gameobject related
            currentOccurrenceGo = new GameObject(wrapper.Name == "" ? "<no-name>-" + wrapper.OccurrenceID : wrapper.Name);


            //Check if parent is null, if yes, create it as well
            if (_occurrencesById[wrapper.ParentOccurrenceID].Occurrence == null)
            {
                CreateOccurrence(_occurrencesById[wrapper.ParentOccurrenceID]);
            }

            // The recursion above may already have produced this wrapper's component.
            if (wrapper.Occurrence != null)
            {
                return wrapper.Occurrence;
            }
            //Build Unity Hierarchy to reflect Evnotec hierarchy
            currentOccurrenceGo.transform.SetParent(_occurrencesById[wrapper.ParentOccurrenceID].Occurrence.transform, false);
            // SetParent with false keeps the local values, so the pose applied below is relative
            // to the parent occurrence.
            currentOccurrence = currentOccurrenceGo.AddComponent<OccurrenceSync>();
            // newlyCreated true makes Init add one to the parent component's child reference
            // count.
            currentOccurrence.Init(_api, wrapper, true);
            // Comes after Init, because SetTemporary writes through the component's wrapper. A
            // non-temporary wrapper gets a permanent OccurrenceRef here.
            currentOccurrence.SetTemporary(wrapper.temporary);
            // Sets the Transform Matrix of the GameObject

            currentOccurrenceGo.transform.localPosition = wrapper.LocalPosition;
            currentOccurrenceGo.transform.localRotation = wrapper.LocalRotation;
            currentOccurrenceGo.transform.localScale = wrapper.LocalScale;

            // Binds elements again

            _api.Core.AddCustomProperty(wrapper.OccurrenceID, "externalId", GetNextLinkId().ToString());
            // GetNextLinkId has just set _maxLinkID to the value it returned, so the stored link
            // matches the externalId written above.
            wrapper.CreateLink(_maxLinkID);

            wrapper.Occurrence = currentOccurrence;
            // Added only after both the link and the component are set.
            AddOccurrence(wrapper);
            return currentOccurrence;
        }

        /// <summary>
        /// Advances the link counter from _maxLinkID, not from the stored property. On the first
        /// call, 0 becomes 1 and "maxExternalId" is created with "1". Requires Root.
        /// </summary>
        private uint GetNextLinkId()
        {
            var linkId = _maxLinkID;
            if (!_api.Core.HasProperty(Root.OccurrenceID, "maxExternalId"))
            {
                linkId++;
                _api.Core.AddCustomProperty(Root.OccurrenceID, "maxExternalId", linkId.ToString());
                _maxLinkID = linkId;
            }
            else
            {
                linkId++;
                // linkId becomes whatever uint the returned string parses to, or 0 if it does not
                // parse. That value is also kept in _maxLinkID.
                uint.TryParse(_api.Core.SetProperty(Root.OccurrenceID, "maxExternalId", linkId.ToString()), out linkId);
                _maxLinkID = linkId;
            }

            return linkId;
        }

        /// <summary>
        /// Recursively retrieve the full path
        /// </summary>
        /// <param name="index"></param>
        /// <param name="tree"></param>
        /// <param name="combinedPath"></param>
        private void GetFullPath(int index, PackedTree tree, ref CombinedPath combinedPath)
        {
            // Walks up to the root first, then appends names on the way back down. For example, a
            // child A of root R gives depth 2 and "/R/A".
            if (tree.parents[index] == -1)
            {
                if (index != -1)
                {
                    combinedPath.depth++;
                }
                // Runs once per CombinedPath, while fullPath is still null, so this produces just
                // "/" plus the root's name.
                combinedPath.fullPath += combinedPath.fullPath + '/' + tree.names[index];
                return;
            }

            GetFullPath(tree.parents[index], tree, ref combinedPath);
            combinedPath.depth++;
            combinedPath.fullPath += '/' + tree.names[index];
        }


        bool IsOccurrenceValid( uint occurrenceId)
        {
            return _api.Core.EntityExists(occurrenceId);
        }

        /// <summary>
        /// Retrieve the occurrences from the leaf up to the target root
        /// </summary>
        /// <param name="occurrenceLeaf"></param>
        /// <param name="targetRoot"></param>
        /// <returns></returns>
        Stack<uint> GetFullOccurrenceHierarchy(uint occurrenceLeaf, uint targetRoot)
        {
            // Pushes the leaf, then its ancestors, until targetRoot or the scene root is reached.
            // The upper end therefore ends on top, which is the order GenerateHierarchy expects. A
            // missing leaf gives an empty stack.
            Stack<uint> hierarchie = new Stack<uint>();
            if (!IsOccurrenceValid(occurrenceLeaf))
            {
                Debug.LogWarning("The provided occurrence doesn't exist !");
                return hierarchie;
            }

            hierarchie.Push(occurrenceLeaf);
            uint current = occurrenceLeaf;
            uint root = _api.Scene.GetRoot();
            while (current != targetRoot && current != root)
            {
                var parent = _api.Scene.GetParent(current);
                hierarchie.Push(parent);
                current = parent;
            }

            if (current != targetRoot && current == root)
            {
                hierarchie.Push(root);
            }
            return hierarchie;
        }

        void ImportOccurrenceWrapper(uint occurrence, bool instantiate, bool temporary)
        {
            // The walk stops at Root, which already has a wrapper, so GenerateHierarchy's first
            // entry resolves to it.
            Stack<uint> hierarchy = GetFullOccurrenceHierarchy(occurrence, Root.OccurrenceID);
            GenerateHierarchy(hierarchy, instantiate, temporary);
        }

        /// <summary>
        /// Returns the existing component, imports the chain of parents and then builds the
        /// GameObject, or returns null when the id still has no wrapper after the import.
        /// </summary>
        public OccurrenceSync InstantiateOccurrence(OccurrenceSync.Handle handle, bool temporary)
        { 
            OccurrenceWrapper wrapper =  null;
            if (OccurrencesById.ContainsKey(handle.OccurrenceID))
            {
                wrapper = OccurrencesById[handle.OccurrenceID];
            }
            else
            {
                //If it doesn't exist in the occurrence hierarchy, we need to make a partial import to generate it
                ImportOccurrenceWrapper(handle.OccurrenceID, true, temporary );
                // The import can end without a wrapper for this id, so the id is checked again.
                if (OccurrencesById.ContainsKey(handle.OccurrenceID))
                {
                    wrapper = OccurrencesById[handle.OccurrenceID];
                }
            }

            if (wrapper != null)
            {
                // A wrapper without a handle adopts the caller's handle, provided the ids match.
                if(wrapper.Handle == null)
                {
                    wrapper.SetHandle(handle);
                }

                if (wrapper.Occurrence != null)
                {
                    return wrapper.Occurrence;
                }

                return CreateOccurrence(wrapper);
            }

            return null;
        }

        /// <summary>
        /// Components are collected and synced first, and the map is changed afterwards, because a
        /// Dictionary cannot be modified while it is being enumerated.
        /// </summary>
        public void UpdateOccurrences()
        {
            List<OccurrenceWrapper> TemporaryOccurrenceWrapperList = new List<OccurrenceWrapper>();
            foreach (var wrapper in OccurrencesById)
            {
                // Unity's overloaded null check is also true for a component that has been
                // destroyed.
                if (wrapper.Value.Occurrence == null)
                {
                    TemporaryOccurrenceWrapperList.Add(wrapper.Value);
                }
                else
                {
                    wrapper.Value.Occurrence.Sync();
                }
            }

            OccurrenceList list = new OccurrenceList();
            var oList = new List<uint>();
            for (int i = 0; i < TemporaryOccurrenceWrapperList.Count; i++)
            {
                OccurrenceWrapper wrapper = TemporaryOccurrenceWrapperList[i];
                // Only non-temporary occurrences are deleted in Evnotec. All collected wrappers
                // leave both maps.
                if (!wrapper.temporary)
                {
                    oList.Add(wrapper.OccurrenceID);
                }
                RemoveOccurrence(wrapper);
            }
            list.list = oList.ToArray();
            if (list.length > 0)
            {
                // All deletions are sent in one locked call.
                _api.Core.LockProcessing();
                _api.Scene.DeleteOccurrences(list);
                _api.Core.UnlockProcessing();
            }
        }

        /// <summary>
        /// The root is skipped, so only child occurrence GameObjects get the flag.
        /// </summary>
        void SetOccurrencesFlags(HideFlags flag)
        {
            foreach (var wrapper in OccurrencesByLink)
            {
                if (wrapper.Value.Occurrence != null && !wrapper.Value.IsRoot)
                {
                    wrapper.Value.Occurrence.gameObject.hideFlags = flag;
                }
            }
        }

        /// <summary>
        /// Generates a handle lazily for a known id.
        /// </summary>
        public OccurrenceSync.Handle GetOccurrenceHandle(uint occurrenceId)
        {
            if (OccurrencesById.ContainsKey(occurrenceId))
            {
                if (OccurrencesById[occurrenceId].Handle == null)
                {
                    OccurrencesById[occurrenceId].GenerateHandle(_guid);
                }
                return OccurrencesById[occurrenceId].Handle;
            }
            // An unknown id gets a bare handle with only the id and the default name. It still
            // equals any later handle for that id, because Equals compares OccurrenceID only.
            return new OccurrenceSync.Handle(occurrenceId);
        }

        /// <summary>
        /// Accumulates depth and path across the recursive GetFullPath calls; the root has depth 1.
        /// </summary>
        class CombinedPath
        {
            public int depth;
            public string fullPath;
        }
    }
}
