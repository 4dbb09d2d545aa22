using System.Linq;
using UnityEngine;

namespace BentOnDestruction.Scripts.Utilities
{
    public static class MeshUtilities
    {
        /// <summary>
        /// Shifts the vertices so the pivot sits at their average, then moves the transform by the
        /// same amount. The mesh stays in place in the world.
        /// </summary>
        public static void SetTransformPositionToMeshCenter(GameObject meshObject)
        {
            var meshFilter = meshObject.GetComponent<MeshFilter>();
            if (meshFilter == null || meshFilter.sharedMesh == null)
                return;

            // Store original transform values
            var originalPosition = meshObject.transform.position;
            var originalRotation = meshObject.transform.rotation;
            var originalScale = meshObject.transform.lossyScale;
            var originalParent = meshObject.transform.parent;

            // Temporarily remove parent
            meshObject.transform.SetParent(null);

            // Create a copy of the mesh to avoid modifying the original
            var meshCopy = Object.Instantiate(meshFilter.sharedMesh);
            var vertices = meshCopy.vertices;

            // Calculate center in local space
            var center = new Vector3(
                vertices.Average(v => v.x),
                vertices.Average(v => v.y),
                vertices.Average(v => v.z)
            );

            // Offset all vertices by the center (moving pivot to center)
            for (var i = 0; i < vertices.Length; i++) vertices[i] -= center;

            meshCopy.vertices = vertices;
            meshCopy.RecalculateBounds();
            meshFilter.sharedMesh = meshCopy;

            // Calculate where the new pivot should be in world space
            var worldPivotOffset = meshObject.transform.TransformPoint(center) - meshObject.transform.position;

            // Reset transform and apply offset
            meshObject.transform.position = originalPosition + worldPivotOffset;
            meshObject.transform.rotation = originalRotation;
            meshObject.transform.localScale = originalScale;

            // Restore parent if it existed
            if (originalParent != null) meshObject.transform.SetParent(originalParent);
        }
    }
}
