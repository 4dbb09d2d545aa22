/*
 * Bakes a GameObject's visible meshes into an octahedral impostor. The impostor is a grid of views
 * captured from directions spread over a sphere or hemisphere, assembled into one atlas per
 * surface channel, and shown on a quad or a given mesh. Run collects mesh renderers, builds one
 * rotation per grid cell, and measures every view on worker tasks to find the largest width,
 * height and depth. BakeTextures queues one render per cell on a Drawer, copies each output into
 * its tile of full-size render textures, and lets PackTextures post-process and read them back.
 * CreateImpostor wraps the textures in a material on a new GameObject.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine.Evnotec.UnitySDK
{
    using Material = UnityEngine.Material;

    public static class ImpostorGenerator
    {
        /// <summary>
        /// Passed to the Drawer and to RenderTexture.GetTemporary as the depth-buffer bit count; it
        /// is unrelated to the measured depth of the object.
        /// </summary>
        private const int m_Depth = 32; 

        /// <summary>
        /// Octahedron spreads views over the whole sphere; HemiOctahedron only over the upper half,
        /// since HemiOctaEncode never yields a negative y.
        /// </summary>
        public enum Type { Octahedron, HemiOctahedron }

        /// <summary>
        /// Shared by every Run call; a run reports 0, then 0.01, then 0.02 to 0.99 while baking,
        /// then 1.
        /// </summary>
        public static ProgressReporter progressReporter = new ProgressReporter();

        /// <summary>
        /// Returns a new, unparented GameObject and leaves root unchanged. resolution is the atlas
        /// side in pixels and framesXY the number of views per side, so each view gets resolution /
        /// framesXY pixels (2048 / 16 = 128). When newAssets is given, the material, the mesh and
        /// the five atlases are appended so the caller can save or destroy them.
        /// </summary>
        public static GameObject Run(
            GameObject root,
            Type type         = Type.Octahedron,
            int resolution    = 2048,
            int framesXY      = 16,
            Mesh customMesh   = null,
            List<UnityEngine.Object> newAssets =null
        )
        {
            // A null root throws before any work or progress report starts.
            if (root == null)
                throw new System.NullReferenceException("Root GameObject is null.");

            progressReporter.Report(0.0f, "Getting valid renderers...");
            var renderers = GetValidRenderers(root);
            // With no usable renderer the result is a bare object named Impostor, with no mesh,
            // material or textures, and newAssets is left untouched.
            if (renderers.Length == 0)
            {
                return new GameObject("Impostor");
            }

            progressReporter.Report(0.01f, "Computing octahedron diameter...");
            // Matrices are stored at index x * framesXY + y, the order BakeTextures walks when it
            // looks them up per tile.
            Matrix4x4[] cameraFacingMatrices = GetCameraFacingMatrices(type, framesXY);
            // diameter is the largest view width or height and depth the largest extent along the
            // view axis, taken over all views; both size the orthographic cameras.
            ComputeOctahedronDiameter(renderers, root.transform,
                                      cameraFacingMatrices,
                                      out var diameter, out var depth,
                                      out var framesBounds);
            
            Drawer drawer = new Drawer();
            
            // Maps the drawer's own 0..1 progress into 0.02..0.99 overall; for example, a drawer
            // at 0.5 reports 0.02 + 0.5 * 0.97 = 0.505.
            drawer.progressReporter.progressEvent.AddListener(progressState =>
                progressReporter.Report(0.02f + drawer.progressReporter.progressState.Percentage * 0.97f, "Baking textures..."));
            
            var textures = BakeTextures(renderers,
                                        resolution,
                                        framesXY,
                                        cameraFacingMatrices,
                                        framesBounds,
                                        diameter,
                                        depth,
                                        drawer);

            progressReporter.Report(1.0f, "Creating impostor GameObject...");
            GameObject impostor = CreateImpostor(root, textures, type, framesXY, diameter, customMesh);
            if (newAssets != null)
            {
                newAssets.Add(impostor.GetComponent<MeshRenderer>().sharedMaterial);
                newAssets.Add(impostor.GetComponent<MeshFilter>().sharedMesh);
                foreach (var tex in textures)
                    newAssets.Add(tex);
            }
            return impostor;
        }

        /// <summary>
        /// Keeps only renderers active in the hierarchy that are either a MeshRenderer whose
        /// MeshFilter has a mesh or a SkinnedMeshRenderer with a shared mesh. Every other renderer
        /// type is dropped. The enabled flag is not checked here; InitializeMeshData checks it.
        /// </summary>
        static Renderer[] GetValidRenderers(GameObject root)
        {
            var allRenderers = root.GetComponentsInChildren<Renderer>();
            var validRenderers = new List<Renderer>();

            foreach (var renderer in allRenderers)
            {
                if (renderer == null || !renderer.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (renderer is MeshRenderer)
                {
                    if (renderer.GetComponent<MeshFilter>()?.sharedMesh == null)
                        continue;
                }
                else if (renderer is SkinnedMeshRenderer)
                {
                    if ((renderer as SkinnedMeshRenderer)?.sharedMesh == null)
                        continue;
                }
                else
                {
                    continue;
                }
                
                validRenderers.Add(renderer);
            }

            return validRenderers.ToArray();
        }
        
        /// <summary>
        /// Takes the per-axis minimum and maximum of every transformed vertex, so the bounds lie in
        /// whatever space the matrix maps into.
        /// </summary>
        static Bounds EncapsulateMeshBounds(Matrix4x4 transform, Vector3[] vertices)
        {
            Vector3 boundsMin = Vector3.positiveInfinity;
            Vector3 boundsMax = Vector3.negativeInfinity;

            for (int j = 0; j < vertices.Length; j++)
            {
                Vector3 vertex = transform.MultiplyPoint(vertices[j]);

                if (vertex.x < boundsMin.x) boundsMin.x = vertex.x;
                if (vertex.y < boundsMin.y) boundsMin.y = vertex.y;
                if (vertex.z < boundsMin.z) boundsMin.z = vertex.z;

                if (vertex.x > boundsMax.x) boundsMax.x = vertex.x;
                if (vertex.y > boundsMax.y) boundsMax.y = vertex.y;
                if (vertex.z > boundsMax.z) boundsMax.z = vertex.z;
            }
            Bounds bounds = new Bounds();
            bounds.SetMinMax(boundsMin, boundsMax);
            bounds.center = ((boundsMin + boundsMax) * 0.5f);
            return bounds;
        }

        /// <summary>
        /// For view i, every renderer's vertices go through cameraFacingMatrices[i] * localToWorld,
        /// and the union of their bounds becomes framesBounds[i]. Meshes and matrices are read on
        /// the calling thread, because Unity objects are main-thread only. Only the per-view math
        /// runs on one task per view, and WaitAll blocks until every task has finished.
        /// </summary>
        static void ComputeOctahedronDiameter(
            Renderer[] renderers,
            Transform transform,
            Matrix4x4[] cameraFacingMatrices,
            out float diameter,
            out float depth,
            out Bounds[] framesBounds)
        {
            depth = 0.0f;
            diameter = 0.0f;
            
            int framesCount = cameraFacingMatrices.Length;

            var tasks = new Task[framesCount];

            Bounds[] tempFramesBounds = new Bounds[framesCount]; 
            for (int i = 0; i < tempFramesBounds.Length; i++)
            {
                // Filled anew in each loop iteration, so each task reads the arrays captured for
                // its own view.
                Vector3[][] vertices = new Vector3[renderers.Length][];
                Matrix4x4[] localToWorldMatrices = new Matrix4x4[renderers.Length];

                for (int j = 0; j < renderers.Length; j++)
                {
                    localToWorldMatrices[j] = renderers[j].localToWorldMatrix;

                    // A SkinnedMeshRenderer has no MeshFilter, so its shared mesh gives the vertices.
                    MeshFilter meshFilter = renderers[j].GetComponent<MeshFilter>();
                    Mesh sharedMesh = renderers[j] is SkinnedMeshRenderer skinned ? skinned.sharedMesh : meshFilter != null ? meshFilter.sharedMesh : null;
                    // A renderer without a mesh gets an empty vertex array, so the task loop can
                    // still index every renderer.
                    bool hasVertices = !(renderers[j] == null || sharedMesh == null);

                    if (hasVertices)
                    {
                        vertices[j] = sharedMesh.vertices;
                    }
                    else
                    {
                        vertices[j] = new Vector3[0];
                    }
                }

                // A C# for loop shares one counter, so reading i inside the lambda could see a
                // later value; each task must write only its own slot.
                int index = i; // avoid closure
                tasks[index] = Task.Run(() =>
                {
                    Bounds bounds = new Bounds();

                    for (int j = 0; j < renderers.Length; j++)
                    {
                        Matrix4x4 localToProjected = cameraFacingMatrices[index] *
                                                     localToWorldMatrices[j];

                        Bounds meshBounds = EncapsulateMeshBounds(localToProjected, vertices[j]);
                        // The first renderer seeds the bounds; encapsulating into a default Bounds
                        // would pull the origin into every view.
                        if (j == 0)
                        {
                            bounds = meshBounds;
                        }
                        else
                        {
                            bounds.Encapsulate(meshBounds);
                        }
                    }

                    // Each task writes a distinct index, so the shared array needs no lock.
                    tempFramesBounds[index] = bounds;
                });
            }
            Task.WaitAll(tasks);

            framesBounds = tempFramesBounds;

            // Width and height share one diameter because tiles are square. For example, views
            // measuring 2 x 3 x 1 and 4 x 1 x 5 give diameter 4 and depth 5.
            for (int i = 0; i < framesBounds.Length; i++)
            {
                diameter = Mathf.Max(diameter, framesBounds[i].size.x);
                diameter = Mathf.Max(diameter, framesBounds[i].size.y);
                depth = Mathf.Max(depth, framesBounds[i].size.z);
            }
        }

        /// <summary>
        /// Bakes the matrix into the vertices, normals and tangents so the mesh can be drawn with
        /// an identity transform. Normals use the inverse transpose to stay perpendicular under
        /// non-uniform scale, and w = 0 drops translation. A negative determinant means the matrix
        /// mirrors the mesh, which reverses triangle winding, so the triangle lists of Triangles
        /// and Quads submeshes are rewound.
        /// </summary>
        static void ApplyTransform(Mesh mesh, Matrix4x4 transform)
        {
            // A null mesh is left alone.
            if (mesh == null) return;

            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Vector4[] tangents = mesh.tangents;

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = transform * new Vector4(vertices[i].x, vertices[i].y, vertices[i].z, 1.0f);
            }
            Matrix4x4 inverseTransposeTransform = transform.transpose.inverse;
            
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = inverseTransposeTransform * new Vector4(normals[i].x, normals[i].y, normals[i].z, 0.0f);
            }

            // Tangents lie in the surface, so they follow the model matrix itself; w keeps its sign.
            for (int i = 0; i < tangents.Length; i++)
            {
                Vector3 tangent = ((Vector3)(transform * new Vector4(tangents[i].x, tangents[i].y, tangents[i].z, 0.0f))).normalized;
                tangents[i] = new Vector4(tangent.x, tangent.y, tangent.z, tangents[i].w);
            }

            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.tangents = tangents;

            if(transform.determinant < 0.0f)
            {
                int subMeshCount = mesh.subMeshCount;
                for(int subMeshIndex = 0; subMeshIndex < subMeshCount; subMeshIndex++)
                {
                    SubMeshDescriptor descriptor = mesh.GetSubMesh(subMeshIndex);
                    MeshTopology meshTopology = descriptor.topology;
                    if(meshTopology == MeshTopology.Triangles || meshTopology == MeshTopology.Quads)
                    {
                        int[] triangles = mesh.GetTriangles(subMeshIndex);
                        // Swapping the first and third index of each triple reverses the winding;
                        // for example, (0, 1, 2) becomes (2, 1, 0).
                        for(int i = 0; i < triangles.Length; i += 3)
                        {
                            int first = triangles[i + 2];
                            triangles[i + 2] = triangles[i];
                            triangles[i] = first;
                        }
                        mesh.SetTriangles(triangles, subMeshIndex);
                    }
                }
            }
            // Every vertex moved, so the stored bounds must be recomputed.
            mesh.RecalculateBounds();
        }

        /// <summary>
        /// Slot order of the baked atlases returned by BakeTextures and read by CreateMaterial; its
        /// member count also sizes outputTextures.
        /// </summary>
        enum TextureIndices
        {
            AlbedoOcclusion,
            MetallicSmoothness,
            Normals,
            Emissive,
            Depth,
        }

        /// <summary>
        /// Renders every view into per-view targets through the Drawer, then assembles them into
        /// full-resolution atlases. View (x, y) goes to the tile whose lower-left corner is (x, y)
        /// * resolution / framesXY. For example, resolution 2048 and framesXY 16 put view (3, 5) at
        /// pixel (384, 640) in a 128 x 128 tile.
        /// </summary>
        static Texture2D[] BakeTextures(
            Renderer[] renderers,
            int resolution,
            int framesXY,
            Matrix4x4[] cameraFacingMatrices,
            Bounds[] frameBounds,
            float diameter,
            float depth,
            Drawer drawer)
        {
            InitializeMeshData(renderers, out var meshes, out var materials,
                               out var transforms, out var toDelete);

            // Half the diameter serves as the orthographic half-extent, so one tile spans exactly
            // the widest view.
            float frameSize = diameter * 0.5f;
            
            List<Rect> rects = new List<Rect>();
            for (int xFrame = 0; xFrame < framesXY; xFrame++)
            {
                for (int yFrame = 0; yFrame < framesXY; yFrame++)
                {
                    int currentFrame = xFrame * framesXY + yFrame;
                    GenerateMatricesForTile(
                                            out var viewMatrix,
                                            out var projMatrix,
                                            out var tileRect,
                                            resolution,
                                            xFrame,
                                            yFrame,
                                            framesXY,
                                            cameraFacingMatrices[currentFrame],
                                            transforms,
                                            meshes,
                                            frameSize,
                                            depth
                                           );

                    // The same meshes, transforms and materials are queued once per view; only the
                    // camera matrices differ.
                    drawer.AddRenderConstellation(viewMatrix, projMatrix, meshes, transforms, materials);
                    rects.Add(tileRect);
                }
            }

            // Each view renders at the tile size, an integer division such as 2048 / 16 = 128.
            drawer.Run(resolution / framesXY, false, m_Depth);
            
            // Each view's outputs are packed into the PBR layout before any copying reads them.
            foreach (var instance in drawer.Results)
            {
                instance.PackToPBR();
            }

            // One atlas per Drawer output channel, with formats taken from the first view's
            // outputs so CopyTexture can copy between them.
            var rts = new RenderTexture[drawer.Results[0].Length];
            for (int i = 0; i < drawer.Results[0].Length; i++)
            {
                rts[i] = RenderTexture.GetTemporary(resolution, resolution, m_Depth, drawer.Results[0][i].format);
            }

            // Placeholder textures, one per TextureIndices member; PackTextures destroys them and
            // fills the slots anew.
            var outputTextures = new Texture2D[System.Enum.GetNames(typeof(TextureIndices)).Length];
            for (int i = 0; i < outputTextures.Length; i++)
            {
                if (i == (int)TextureIndices.Normals)
                {
                    outputTextures[i] = new Texture2D(resolution, resolution, GraphicsFormat.R32_SFloat, TextureCreationFlags.None);
                }
                else
                {
                    outputTextures[i] = new Texture2D(resolution, resolution);
                }
            }
            
            for (int instanceID = 0; instanceID < drawer.Results.Count; instanceID++)
            {
                for (int i = 0; i < drawer.Results[instanceID].Length; i++)
                {
                    var source = drawer.Results[instanceID][i];
                    int sourceElement = 0, sourceMip = 0, sourceX = 0, sourceY = 0;
                    int width = drawer.Results[instanceID][i].width, height = drawer.Results[instanceID][i].height;
                    var target = rts[i];
                    
                    int targetElement = 0, targetMip = 0;
                    // Rects were added in the same order views were queued, so result instanceID
                    // lands in its own tile; the float position is truncated to whole pixels.
                    int targetX = (int)rects[instanceID].x, targetY = (int)rects[instanceID].y;
                    
                    // Copies a whole view output, from its origin, into the view's tile of the
                    // atlas for that channel.
                    UnityEngine.Graphics.CopyTexture(source, sourceElement, sourceMip, sourceX, sourceY, width, height,
                                          target, targetElement, targetMip, targetX, targetY);
                }
            }
            
            // Disposed only after the copies, because its result textures are the copy sources.
            drawer.Dispose();
            PackTextures(ref outputTextures, ref rts, resolution, framesXY);

            // The mirrored mesh copies from InitializeMeshData are destroyed only after all
            // rendering has finished.
            foreach (var o in toDelete)
                Object.DestroyImmediate(o);
            
            // Temporaries are released after PackTextures has read them back into Texture2D
            // objects.
            foreach (var rt in rts)
                RenderTexture.ReleaseTemporary(rt);
            
            return outputTextures;

        }

        /// <summary>
        /// Runs passes of the packer material on the atlases in place, first five single calls and
        /// then a repeated loop of four calls. The render textures are read back into Texture2D
        /// objects only after all passes. The material is destroyed on both the success and the
        /// failure path.
        /// </summary>
        private static void PackTextures(ref Texture2D[] outputTextures, ref RenderTexture[] rts, int resolution, int frames)
        {
            var packerMaterial = new Material(Shader.Find("Evnotec/ImpostorPacker"));
            try
            {
                TextureUtilities.PackTexture(rts[(int)DrawerOutput.IndicesPBR.Metallic], rts[(int)DrawerOutput.IndicesPBR.Metallic], 2, packerMaterial, rts[(int)DrawerOutput.IndicesPBR.Roughness]);
                TextureUtilities.PackTexture(rts[(int)DrawerOutput.IndicesPBR.Metallic], rts[(int)DrawerOutput.IndicesPBR.Metallic], 6, packerMaterial, null);
                TextureUtilities.PackTexture(rts[(int)DrawerOutput.IndicesPBR.Normal], rts[(int)DrawerOutput.IndicesPBR.Normal], 7, packerMaterial, rts[(int)DrawerOutput.IndicesPBR.Depth]);
                TextureUtilities.PackTexture(rts[(int)DrawerOutput.IndicesPBR.Emissive], rts[(int)DrawerOutput.IndicesPBR.Emissive], 0, packerMaterial, null);

                TextureUtilities.PackTexture(rts[(int)DrawerOutput.IndicesPBR.Albedo], rts[(int)DrawerOutput.IndicesPBR.Albedo], 5, packerMaterial, rts[(int)DrawerOutput.IndicesPBR.AmbientOcclusion]);

                // The round count is tile pixels divided by 8; for example, 2048 / (16 * 8) = 16
                // rounds, and a tile smaller than 8 pixels gives none.
                for (int i = 0; i < resolution / (frames * 8); i++)
                {
                    float factor = 1.0f;
                    // _Factor is the reciprocal of the atlas resolution, for example 1 / 2048.
                    packerMaterial.SetFloat("_Factor", factor / resolution);
                    packerMaterial.SetInt("_Frames", frames);
                    
                    // The material keeps the last value set, so _DilateAlpha is written before
                    // each group: 0 for the normal pass, 1 for the rest.
                    packerMaterial.SetFloat("_DilateAlpha", 0.0f);
                    TextureUtilities.PackTexture(rts[(int)DrawerOutput.IndicesPBR.Normal], rts[(int)DrawerOutput.IndicesPBR.Normal], 8, packerMaterial, rts[(int)DrawerOutput.IndicesPBR.Depth]);

                    packerMaterial.SetFloat("_DilateAlpha", 1.0f);
                    TextureUtilities.PackTexture(rts[(int)DrawerOutput.IndicesPBR.Albedo], rts[(int)DrawerOutput.IndicesPBR.Albedo], 8, packerMaterial, rts[(int)DrawerOutput.IndicesPBR.Depth]);
                    TextureUtilities.PackTexture(rts[(int)DrawerOutput.IndicesPBR.Metallic], rts[(int)DrawerOutput.IndicesPBR.Metallic], 8, packerMaterial, rts[(int)DrawerOutput.IndicesPBR.Depth]);
                    
                    // The depth atlas is processed last in each round, after the other passes took
                    // it as their extra input.
                    TextureUtilities.PackTexture(rts[(int)DrawerOutput.IndicesPBR.Depth], rts[(int)DrawerOutput.IndicesPBR.Depth], 8, packerMaterial, rts[(int)DrawerOutput.IndicesPBR.Depth]);
                }

                // The textures made by the caller are replaced below, so they are destroyed first.
                foreach (var texture in outputTextures)
                    Object.DestroyImmediate(texture);
                // Each atlas is read back under a fixed name into the slot CreateMaterial reads
                // from.
                outputTextures[(int)TextureIndices.AlbedoOcclusion] = TextureUtilities.RenderTextureToTexture2D(rts[(int)DrawerOutput.IndicesPBR.Albedo], "Albedo&Occlusion", false);
                outputTextures[(int)TextureIndices.MetallicSmoothness] = TextureUtilities.RenderTextureToTexture2D(rts[(int)DrawerOutput.IndicesPBR.Metallic], "Metallic&Smoothness", false);
                outputTextures[(int)TextureIndices.Normals] = TextureUtilities.RenderTextureToTexture2D(rts[(int)DrawerOutput.IndicesPBR.Normal], "Normals", false);
                outputTextures[(int)TextureIndices.Emissive] = TextureUtilities.RenderTextureToTexture2D(rts[(int)DrawerOutput.IndicesPBR.Emissive], "Emission", false);
                outputTextures[(int)TextureIndices.Depth] = TextureUtilities.RenderTextureToTexture2D(rts[(int)DrawerOutput.IndicesPBR.Depth], "Depth", false);
            } 
            catch (System.Exception e)
            {
                // The material is destroyed before the exception propagates.
                Object.DestroyImmediate(packerMaterial);
                throw e;
            }
            Object.DestroyImmediate(packerMaterial);
        }

        /// <summary>
        /// Builds one view's camera. The world bounds of all drawn meshes are rotated into the
        /// view's facing space, and the eye is placed half the depth in front of their centre,
        /// looking along +z. The result is mapped back to world space through the inverse facing
        /// matrix. rect is the view's tile in atlas pixels.
        /// </summary>
        static void GenerateMatricesForTile(out Matrix4x4 view,
                                            out Matrix4x4 proj,
                                            out Rect rect,
                                            int resolution,
                                            int x, int y,
                                            int framesXY,
                                            Matrix4x4 cameraFacingMatrix,
                                            Matrix4x4[] matrices,
                                            Mesh[] meshes,
                                            float frameSize,
                                            float depth)
        {
            Bounds bounds = new Bounds();
            for (int i = 0; i < meshes.Length; i++)
            {
                // Null meshes, from disabled or meshless renderers, are skipped.
                if (meshes[i] == null)
                    continue;
                
                // A zero-size bounds means not yet seeded, so the first mesh replaces it rather
                // than encapsulating the origin.
                if (bounds.size == Vector3.zero)
                {
                    bounds = meshes[i].bounds.Transform(matrices[i]);
                }
                else
                {
                    bounds.Encapsulate(meshes[i].bounds.Transform(matrices[i]));
                }
            }

            // Rotates the world bounds into this view's facing space so the camera can be centred
            // on them there.
            bounds = bounds.Transform(cameraFacingMatrix);

            view = cameraFacingMatrix.inverse *
                   Matrix4x4.LookAt(bounds.center - new Vector3(0, 0, depth * 0.5f),
                                    bounds.center,
                                    Vector3.up);

            // A square box of the common frameSize gives every view the same scale.
            proj = Matrix4x4.Ortho(-frameSize, frameSize, -frameSize, frameSize, 0.0f, -depth);
            // LookAt yields a camera-to-world matrix; inverting it gives the world-to-camera view
            // matrix.
            view = view.inverse;

            float resX = resolution;
            var resFramesXY = (float)framesXY;
            // For example, resolution 1024, framesXY 8, x 2 and y 7 give a 128 x 128 rect at (256,
            // 896).
            rect = new Rect(resX / resFramesXY * x, resX / resFramesXY * y, resX / framesXY, resX / resFramesXY);
        }

        /// <summary>
        /// Fills parallel arrays indexed like renderers. Disabled or meshless renderers leave a
        /// null mesh. Meshes are shared as they are, except when the world matrix mirrors (negative
        /// determinant). In that case an instantiated copy gets the matrix and fixed winding baked
        /// in, uses an identity transform, and is listed in toDelete for the caller to destroy.
        /// </summary>
        static void InitializeMeshData(
            Renderer[] renderers,
            out Mesh[] meshes,out Material[][] materials, out Matrix4x4[] transforms, out Object[] toDelete)
        {
            var toDeleteList = new List<Object>();
            materials = new Material[renderers.Length][];
            meshes = new Mesh[renderers.Length];
            transforms = new Matrix4x4[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                // Materials are read for every renderer, including ones whose mesh stays null
                // below.
                materials[i] = renderers[i].sharedMaterials;
                if (renderers[i] != null && renderers[i].enabled)
                {
                    MeshFilter meshFilter = renderers[i].GetComponent<MeshFilter>();
                    // A SkinnedMeshRenderer has no MeshFilter; its shared mesh is drawn.
                    Mesh sharedMesh = renderers[i] is SkinnedMeshRenderer skinned ? skinned.sharedMesh : meshFilter != null ? meshFilter.sharedMesh : null;

                    bool isValid = sharedMesh != null;

                    if (isValid)
                    {
                        // A mirroring matrix would reverse triangle winding when drawn, so a baked
                        // copy is used instead of the shared mesh.
                        if (renderers[i].localToWorldMatrix.determinant < 0.0f)
                        {
                            Mesh copyMesh = Object.Instantiate(sharedMesh);
                            ApplyTransform(copyMesh, renderers[i].localToWorldMatrix);
                            toDeleteList.Add(copyMesh);
                            meshes[i] = copyMesh;
                            transforms[i] = Matrix4x4.identity;
                        }
                        else
                        {
                            meshes[i] = sharedMesh;
                            transforms[i] = renderers[i].localToWorldMatrix;
                        }
                        
                    }
                }
            }
            toDelete = toDeleteList.ToArray();
        }

        /// <summary>
        /// Maps grid cell (x, y) to [-1, 1] on each axis, decodes that to a direction, and returns
        /// the inverse of a rotation facing along -rayDir, which is a world-to-facing rotation. For
        /// example, with frames 16, x = 5 maps to 5 / 15 * 2 - 1 ≈ -0.333. rayDir stays zero for
        /// any other type.
        /// </summary>
        static Matrix4x4 GetCameraFacingMatrix(Type impostorType, int frames, int x, int y)
        {
            Vector3 rayDir = Vector3.zero;
            
            if (impostorType == Type.Octahedron)
            {
                rayDir = OctaEncode(((float)x / (frames - 1)) * 2.0f - 1.0f,
                                    ((float)y / (frames - 1)) * 2.0f - 1.0f);
            }
            else if (impostorType == Type.HemiOctahedron)
            {
                rayDir = HemiOctaEncode(((float)x / (frames - 1)) * 2.0f - 1.0f,
                                        ((float)y / (frames - 1)) * 2.0f - 1.0f);
            }

            // Looking along -rayDir puts the camera on the rayDir side of the object, facing it.
            return Matrix4x4.Rotate(Quaternion.LookRotation(-rayDir, Vector3.up)).inverse;
        }
        
        static Matrix4x4[] GetCameraFacingMatrices(Type impostorType, int frames)
        {
            // Filled at x * frames + y, the index BakeTextures uses for tile (x, y).
            Matrix4x4[] matrices = new Matrix4x4[frames * frames];
            for (int x = 0; x < frames; x++)
            {
                for (int y = 0; y < frames; y++)
                {
                    matrices[x * frames + y] = GetCameraFacingMatrix(impostorType, frames, x, y);
                }
            }
            return matrices;
        }

        /// <summary>
        /// Decodes a point in [-1, 1]^2 to a unit direction. Points with |x| + |y| ≤ 1 map onto the
        /// upper half; outside that the lower half is folded back by moving x and z toward zero by
        /// t. For example, (1, 1) gives y = -1 and t = 1, so x and z become 0, which normalises to
        /// straight down. (0, 0) gives straight up.
        /// </summary>
        static Vector3 OctaEncode(float x, float y)
        {
            Vector3 octa = new Vector3(x, 1.0f - Mathf.Abs(x) - Mathf.Abs(y), y);
            float t = Mathf.Clamp01(-octa.y);
            octa.x = octa.x + (octa.x >= 0f ? -t : t);
            octa.z = octa.z + (octa.z >= 0f ? -t : t);
            return Vector3.Normalize(octa);
        }

        /// <summary>
        /// Rotates the square by 45 degrees and halves it, so the whole grid lands on the upper
        /// half, because |x| + |y| of the result equals the larger of the inputs' absolute values.
        /// For example, (1, 1) becomes (1, 0) and gives the horizontal direction (1, 0, 0).
        /// </summary>
        static Vector3 HemiOctaEncode(float x, float y)
        {
            float tempx = x;
            float tempy = y;
            x = (tempx + tempy) * 0.5f;
            y = (tempx - tempy) * 0.5f;
            return Vector3.Normalize(new Vector3(x, 1.0f - Mathf.Abs(x) - Mathf.Abs(y), y));
        }

        static GameObject CreateImpostor(GameObject original, Texture2D[] textures, Type type, int framesXY, float diameter, Mesh customMesh = null)
        {
            GameObject impostor = new GameObject(original.name + "_Impostor",
                                                 typeof(MeshFilter),
                                                 typeof(MeshRenderer));
            
            // The original's bounds set both the impostor's position and, re-centred on zero, the
            // generated quad's culling bounds.
            Bounds bounds = original.GetBounds(false);
            impostor.transform.position = bounds.center;
            bounds.center = Vector3.zero;
            
            // A custom mesh is used as given, without the bounds override.
            Mesh mesh = customMesh ?? CreateQuadMesh(bounds);
            
            impostor.GetComponent<MeshFilter>().sharedMesh = mesh;

            Material material = CreateMaterial(textures, type, framesXY, diameter, customMesh != null);

            impostor.GetComponent<MeshRenderer>().sharedMaterial = material;
            return impostor;
        }

        /// <summary>
        /// A fixed quad in the XY plane with UVs from 0 to 1. bounds is assigned last because
        /// assigning triangles makes Unity recalculate bounds from the vertices.
        /// </summary>
        static Mesh CreateQuadMesh(Bounds bounds)
        {
            Vector3[] vertices = new[] {
                new Vector3(-0.55f, -0.55f),
                new Vector3( 0.55f, -0.55f),
                new Vector3( 0.55f,  0.55f),
                new Vector3(-0.55f,  0.55f)
            };
            
            int[] indices = new[] { 0, 2, 1, 0, 3, 2 };
            Vector2[] uvs = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            
            return new Mesh { vertices = vertices, triangles = indices, uv = uvs, bounds = bounds };
        }
        
        /// <summary>
        /// Binds the five atlases, the grid size and the diameter onto a new material. _FullOcta is
        /// written only for HemiOctahedron and _PreciseMesh only with a custom mesh; otherwise the
        /// shader's own defaults stay. GPU instancing is enabled on the material.
        /// </summary>
        static Material CreateMaterial(Texture2D[] textures, Type type, int framesXY, float diameter, bool customMesh)
        {
            var result = new Material(Shader.Find("Shader Graphs/ImpostorGraph"));
            
            result.SetFloat("_Clip", 0.4f);
            result.SetTexture(Shader.PropertyToID("_ImpostorAlbedoOcclusion"), textures[(int)TextureIndices.AlbedoOcclusion]);
            result.SetTexture(Shader.PropertyToID("_ImpostorMetallicSmoothness"), textures[(int)TextureIndices.MetallicSmoothness]);
            result.SetTexture(Shader.PropertyToID("_ImpostorNormals"), textures[(int)TextureIndices.Normals]);
            result.SetTexture(Shader.PropertyToID("_ImpostorEmission"), textures[(int)TextureIndices.Emissive]);
            result.SetTexture(Shader.PropertyToID("_ImpostorDepth"), textures[(int)TextureIndices.Depth]);
            if (type == Type.HemiOctahedron)
            {
                result.SetFloat("_FullOcta", 0.0f);
            }
            if (customMesh)
            {
                result.SetFloat("_PreciseMesh", 1.0f);
            }
            result.SetInt("_ImpostorFramesCount", framesXY);
            result.SetFloat("_OctahedronDiameter", diameter);
            result.enableInstancing = true;
            return result;
        }
    }
}
