using System;
using System.Threading;
using UnityEngine.Evnotec.Core;
using UnityEngine.Evnotec.Geom;
using UnityEngine.Evnotec.Utils;
using UnityEngine.Scripting;

using UnityEngine.Evnotec.Scene;
using UnityEngine.SceneManagement;

namespace UnityEngine.Evnotec.UnitySDK
{
    /// <summary>
    /// A Persistent Tree tied to a EvnotecAPI instance
    /// </summary>
    [ExecuteInEditMode] // Allows the interaction to be called directly from the editor
    [DisallowMultipleComponent]
    public class TreeModelHandle : MonoBehaviour
    {
        private CancellationTokenSource _cancellationToken = new CancellationTokenSource();
        public API.EvnotecAPI API;
        TreeModel _model;

        bool _resetSelection;


        public void OnEnable()
        {
        }

        /// <summary>
        /// Builds the Unity hierarchy from the subtree of the given occurrence
        /// </summary>
        /// <param name="root">The root occurrence of the subtree</param>
        /// <param name="depth">The max Evnotec-side depth</param>
        public void GenerateHierarchy(uint root = 1, int depth = -1)
        {
            //Init model
            _model = new TreeModel(this.API,Guid.NewGuid().ToString());
            //Getting Importer data
            PackedTree tree = API.Scene.GetSubTree(root, VisibilityMode.AllOccurrences, depth);
            // Every wrapper that lies deeper than the given depth is created without a GameObject.
            // A depth of -1 instantiates the whole subtree.
            _model.InstantiateTree(tree,depth,this.transform);

        }

        public TreeModel GetTreeModel()
        {
            return _model;
        }

        /// <summary>
        /// Runs every frame, and in edit mode too. Each pass pushes the changes made in Unity to
        /// the engine and deletes the occurrences whose GameObjects are gone.
        /// </summary>
        public void Update()
        {
            if (_model != null)
            {
                _model.UpdateOccurrences();
            }
        }


        private void OnDisable()
        {
            _cancellationToken?.Cancel();
        }

        void OnDestroy()
        {
            // Dropping the model stops Update from syncing. The engine occurrences are left in
            // place.
            _model = null;
        }

    }
}
