/*
 * Converts a Unity scene subtree into EvnoTec occurrences, meshes, materials and images, and
 * rebuilds Unity GameObjects from an EvnoTec occurrence tree. ToEvnotec gathers the renderers
 * under the chosen transforms and sends textures, then materials, then meshes, each as one batch.
 * It then builds the occurrence hierarchy and the skinning joints, because each step looks up ids
 * recorded by the step before. The private dictionaries pair Unity objects with EvnoTec ids and
 * persist across calls until Reset, so repeated sends reuse earlier ids. ToUnity walks the
 * occurrences depth first and attaches meshes, materials, skinning and metadata to each
 * GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;
using UnityEngine.Evnotec.API;
using UnityEngine.Evnotec.Algo;
using UnityEngine.Evnotec.Core;
using UnityEngine.Evnotec.Geom;
using UnityEngine.Evnotec.Material;
using UnityEngine.Evnotec.Polygonal;
using UnityEngine.Evnotec.Scene;
using Color = UnityEngine.Color;
using Matrix4x4 = UnityEngine.Matrix4x4;
using Object = UnityEngine.Object;
using PropertyType = UnityEngine.Evnotec.Scene.PropertyType;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;
using Vector4 = UnityEngine.Vector4;


namespace UnityEngine.Evnotec.UnitySDK
{
    using Material = UnityEngine.Material;
    using Metadata = UnityEngine.Evnotec.UnitySDK.Components.Metadata;

    //! @ingroup EvnotecUnitySDK
    //! Class for converting Unity Engine scene into EvnoTec Processing Engine.
    public class SceneConverter
    {
        //! @brief Spawn mode for components during the conversion
        public ComponentType[] syncComponents = {
            ComponentType.Mesh,
            ComponentType.Metadata,
            ComponentType.Joint
        };
        /*!
         * @brief           Override scaling factor for the conversion
         * @details         Adjust scale factor if the source unit different
         *                  from the targeted one:
         *                  0.001 if mm -> m
         */
        public float scaleFactor = 1.0f;

        //! Baking resolution used for decomposing Unity materials to Evnotec materials
        public int fetcherResolution = -1;
        
        //! @brief  Spawn mode for characterize hierarchy load properties
        public HierarchyLoadType hierarchyLoadType;

        
        // External ids:
        //      When the CAD You import contains only one polydress, you don't need to reassign the external ids and you can leave this at 1.
        //      Otherwise, if there is a polydress with an external id possibly equal to one you want to assign you must increment the external id for each new sub-geometry you may have between the multiple polydresses.
        //      Indeed, Because of subgeometry picking, within EvnoTec, EvnoTec needs that no subgeometry share the same id.
        private uint _externalId = 1;    ///< Index pool for external ids

        /*!
         * @brief   Contextual conversion to control material sync
         * @default MaterialSyncType.SyncNone
         */
        private MaterialSyncType _syncMaterials;
        
        /// <summary>
        /// Selects the specular setting for both directions. GetUniqueObjects and ToUnity set
        /// _specular to true only for True; Auto and False both give false in this class.
        /// </summary>
        public enum SpecularWorkflow
        {
            Auto = 0,
            True,
            False,
        }

        //! Specular setting
        public SpecularWorkflow specularWorkflow;
        
        //! @brief  Spawn mode for state for material baking
        public Shader overrideShader;
        /// <summary>
        /// Refreshed at the start of each conversion direction from specularWorkflow. It is then
        /// passed to MaterialBaker.Run when sending and to the Unity material conversions when
        /// loading.
        /// </summary>
        private bool _specular; ///< Specular setting use for material synchronization
        
        //! @brief  Spawn mode for custom material
        public CustomMaterialSetup customMaterialSetup;
        /// <summary>
        /// When false, GetComponentsInChildren leaves out renderers on inactive objects, and
        /// SendHierarchy returns 0 for an inactive transform without visiting its children. When
        /// true, inactive objects are sent and their occurrence gets the Visible property set to
        /// False.
        /// </summary>
        public bool syncInactive;
        
        //! @brief  Spawn mode for enabling undo mode for in unity editor for create or delete component
        public bool enableUndo = true;
        
        //! @brief  Specific EvnoTec API for all conversions.
        public EvnotecAPI          api;  ///< API instance.    
        /// <summary>
        /// These shortcuts read api on every access, so api must be assigned before any conversion
        /// method runs; with api null the first access throws a NullReferenceException.
        /// </summary>
        private CoreInterface    Core     { get { return api.Core; } }      ///< Core API ref
        private AlgoInterface    Algo     { get { return api.Algo; } }      ///< Algo API ref
        private SceneInterface   Scene    { get { return api.Scene; } }     ///< Scene API ref
        private GeomInterface    Geom     { get { return api.Geom; } }      ///< Geom API ref
        private PolygonalInterface Polygonal { get { return api.Polygonal; } } ///< Polygonal API ref
        private Evnotec.Material.MaterialInterface Material { get { return api.Material; } } ///< Material API ref

        /// <summary>
        /// Filled by SendMaterials with each sent material under its instance id.
        /// RetrieveMaterialsFromUnity uses it to turn the instance ids stored for line and point
        /// submeshes back into Unity materials.
        /// </summary>
        private Dictionary<int, Object> _instanceIdToObject = new Dictionary<int, Object>();
        /// <summary>
        /// Lets GetUniqueObjects skip materials sent by an earlier call, and gives SendMeshes and
        /// SendComponents the material id for each material slot.
        /// </summary>
        private Dictionary<Material, uint> _materialToEvnotec = new Dictionary<Material, uint>();       // Unity Engine material generator - EvnoTec material
        /// <summary>
        /// Read by RetrieveMaterialsFromUnity so that a subpart material that came from Unity is
        /// handed back as the original Material instead of a new conversion.
        /// </summary>
        private Dictionary<uint, Material> _evnotecToMaterial = new Dictionary<uint, Material>();       // EvnoTec material                     - Unity Engine material generator
        /// <summary>
        /// The key is the external id that SendMeshes gives a line set in a mesh definition. The
        /// value is the instance id of the material on that line submesh, to be resolved through
        /// _instanceIdToObject.
        /// </summary>
        private Dictionary<uint, int> _materialLookupSource = new Dictionary<uint, int>();              // source material (edge)             - EvnoTec material
        /// <summary>
        /// Filled by SendTextures before materials are converted, because
        /// Conversions.ToEvnotecDefinition receives this map to find image ids for the material's
        /// textures.
        /// </summary>
        private Dictionary<Texture2D, uint> _textureMap = new Dictionary<Texture2D, uint>();            // Unity Engine texture generator     - EvnoTec image
        /// <summary>
        /// Filled by SendHierarchy and by Update-mode loading. ToEvnotec checks it to skip roots
        /// that are already sent, and SyncJoints uses it to find each bone's occurrence.
        /// </summary>
        private Dictionary<Transform, uint> _transformToOccurrence = new Dictionary<Transform, uint>();  // transform                          - EvnoTec occurrence
        /// <summary>
        /// UpdateHierarchy reuses transforms through this map in Update mode, and UpdateComponents
        /// resolves joint occurrences to bone transforms through it.
        /// </summary>
        private Dictionary<uint, Transform> _occurrenceToTransform = new Dictionary<uint, Transform>();  // occurrence                         - transform
        /// <summary>
        /// Keyed by the processed mesh id. UpdateComponents looks up the definition id here to
        /// reuse, modify or duplicate the Unity mesh that was originally sent.
        /// </summary>
        private Dictionary<uint, Mesh> _evnotecToMesh = new Dictionary<uint, Mesh>();                   // EvnoTec mesh                         - external mesh
        private Dictionary<Mesh, uint> _meshToEvnotec = new Dictionary<Mesh, uint>();                   // external mesh                      - EvnoTec mesh
        /// <summary>
        /// Holds the first occurrence that received a mesh component for each mesh; later
        /// non-skinned occurrences of the same mesh are linked to it with SetPrototype.
        /// </summary>
        private Dictionary<Mesh, uint> _meshToPrototype = new Dictionary<Mesh, uint>();                  // external mesh                      - EvnoTec prototype
        /// <summary>
        /// Skinned renderers are keyed by GenerateRendererHash rather than by mesh, so one mesh
        /// used with different bones or bounds yields separate processed meshes.
        /// </summary>
        private Dictionary<long, uint> _rendererMap = new Dictionary<long, uint>();                      // external meshrenderer hash         - EvnoTec mesh
        /// <summary>
        /// Keyed by processed mesh id; holds the instance id of the first material found on a point
        /// submesh of that mesh.
        /// </summary>
        private Dictionary<uint, int> _pointMaterialLookupSource = new Dictionary<uint, int>();         // EvnoTec mesh                         - external material (point)

        /// <summary>
        /// Created on first read from the default shader and then kept, so every line submesh that
        /// falls back to the default shares this one material. The getter returns the field on
        /// every path.
        /// </summary>
        public Material LineMaterialDefault {
            get {
                if (_lineMaterialDefault == null) 
                    _lineMaterialDefault = new Material(ShaderUtilities.GetDefaultShader(true));
                    return _lineMaterialDefault;
            }
            // Assigning null makes the next read create a fresh default material.
            set { _lineMaterialDefault = value; }
        }
        /// <summary>
        /// Same lazy creation as the line default; every point submesh without a known source
        /// material shares this instance.
        /// </summary>
        public Material PointMaterialDefault {
            get {
                if (_pointMaterialDefault == null)
                    _pointMaterialDefault = new Material(ShaderUtilities.GetDefaultShader(true));
                return _pointMaterialDefault;
            }
            set { _pointMaterialDefault = value; }
        }

        /// <summary>
        /// Replaces every lookup map and restarts external ids at 1. After this, objects sent
        /// earlier are no longer found, so the next ToEvnotec sends them again as new entities. The
        /// default line and point materials are kept.
        /// </summary>
        public void Reset()
        {
            _transformToOccurrence   = new Dictionary<Transform, uint>();
            _occurrenceToTransform   = new Dictionary<uint, Transform>();
            _evnotecToMesh           = new Dictionary<uint, Mesh>();
            _meshToEvnotec           = new Dictionary<Mesh, uint>();
            _rendererMap             = new Dictionary<long, uint>();
            _meshToPrototype         = new Dictionary<Mesh, uint>();
            _materialToEvnotec       = new Dictionary<Material, uint>();
            _evnotecToMaterial       = new Dictionary<uint, Material>();
            _textureMap              = new Dictionary<Texture2D, uint>();
            _pointMaterialLookupSource = new Dictionary<uint, int>();
            _materialLookupSource    = new Dictionary<uint, int>();
            _instanceIdToObject = new Dictionary<int, Object>();
            _externalId = 1;
        }

        /// <summary>
        /// Sends each listed object on its own, non-recursively, under parent or the scene root,
        /// and returns ids aligned with the input. Null entries give 0. Objects already sent return
        /// their existing occurrence without being sent again. Example: [A, null, B] with A already
        /// sent as 12 gives [12, 0, the new id for B].
        /// </summary>
        public uint[] ToEvnotec(IList<GameObject> gameObjects, MaterialSyncType materialSyncType = MaterialSyncType.SyncNone, uint parent = 0, Dictionary<GameObject, uint> gameObjectToOccurrence = null)
        {
            // Callers may pass their own dictionary to collect GameObject to occurrence pairs.
            // SendHierarchy uses Add, so a GameObject already present in it throws an
            // ArgumentException.
            gameObjectToOccurrence ??= new Dictionary<GameObject, uint>();
            // Stored for the loading direction: UpdateComponents picks how to rebuild materials
            // from the mode of the most recent ToEvnotec call.
            _syncMaterials = materialSyncType;

            ConfigureToEvnotecFunctionLogger();

            var transforms = gameObjects.Select(r => r != null ? r.transform : null).ToArray();
            var idx = new uint[transforms.Length];
            for (int i = 0; i < transforms.Length; i++)
            {
                if (transforms[i] == null) continue;

                var occ = 0u;
                // TryGetValue leaves occ at 0 when the transform is unknown, and 0 is treated as
                // not sent yet.
                _transformToOccurrence.TryGetValue(transforms[i], out occ);
                if (occ == 0)
                {
                    // Each object gets its own Send, which gathers and sends that object's
                    // renderer, materials and textures before its occurrence.
                    occ = Send(transforms[i], false, materialSyncType, parent, gameObjectToOccurrence);
                }

                // An inactive object with syncInactive false also leaves 0 here, because
                // SendHierarchy returns 0 for it.
                idx[i] = occ;
            }

            return idx;
        }

        /// <summary>
        /// Returns 0 for a null object. If the root transform was sent before, its existing
        /// occurrence is returned and nothing is sent, even when recursive is true now and the
        /// children were not sent then.
        /// </summary>
        public uint ToEvnotec(GameObject gameObject, bool recursive = true, MaterialSyncType materialSyncType = MaterialSyncType.SyncNone, uint parent = 0, Dictionary<GameObject, uint> gameObjectToOccurrence = null)
        {
            gameObjectToOccurrence ??= new Dictionary<GameObject, uint>();
            _syncMaterials = materialSyncType;

            ConfigureToEvnotecFunctionLogger();

            // Both ToEvnotec overloads store the sync mode and configure logging before this null
            // check, so a null call still changes _syncMaterials.
            if (gameObject == null) return 0;

            // Only the root is checked against earlier sends here; with recursive true,
            // SendHierarchy then adds every child through Dictionary.Add.
            var root = gameObject.transform;
            var occurrence = 0u;
            if (_transformToOccurrence.TryGetValue(root, out occurrence)) return occurrence;

            // The root gets parent, or the scene root when parent is 0. Its matrix is taken in
            // world space because it has no sent Unity parent.
            return Send(root, recursive, materialSyncType, parent, gameObjectToOccurrence);
        }

        /// <summary>Migrate the root and its children to the EvnoTec scene.</summary>
        /// <param name="transform">Root transform</param>
        /// <param name="recursive">Iterate over the children</param>
        /// <param name="materialSyncType">Material synchronization type</param>
        /// <param name="parent"></param>
        /// <returns>Id of the newly created occurrence.</returns>
        private uint Send(Transform transform, bool recursive, MaterialSyncType materialSyncType = MaterialSyncType.SyncNone, uint parent = 0, Dictionary<GameObject, uint> gameObjectToOccurrence = null)
        {
            // Stays null when the Mesh component is not synced. SyncJoints runs only when Mesh is
            // synced too, so it always receives the gathered array.
            Renderer[] relatedRenderers = null;
            // Textures are sent before materials because material definitions look up image ids in
            // _textureMap. Meshes come after materials because they look up material ids in
            // _materialToEvnotec.
            if (syncComponents.Contains(ComponentType.Mesh))
            {
                // Extracting the shared material and the mesh from the hierarchy, generate a EvnoTec mesh and a EvnoTec 
                // material for each of the unique element found.
                GetUniqueObjects(transform, recursive, materialSyncType, out var materials, out var textures, out var texturesColor, out var textureTypes, out var bakedMaterials, out relatedRenderers);
                // ---
                // One important note is that the order of the sent elements dictates the ids.
                // Then the return external id of the call will be the one that will idenfity the mesh within EvnoTec.
                // (The same for the materials)
                //
                // So in the following code before going to create the occurrences, lines, vertexes or dress, 
                // we are looking which EvnoTec external Id matches with the unity object we want to describe.
                // So we are looping on each lines, points and subSeq contained in each mesh found to set the args of our material
                // ---
                // Create and send the textures
                SendTextures(textures, texturesColor, textureTypes);
                
                // Create and send the materials
                SendMaterials(materials, bakedMaterials, materialSyncType);
                
                // Create and send the meshes
                SendMeshes(relatedRenderers);
            }
            
            // Scene hierarchy creation
            var root = SendHierarchy(transform, null, recursive, materialSyncType, parent != 0 ? parent : Scene.GetRoot(), gameObjectToOccurrence);
            
            // Create joints
            if (syncComponents.Contains(ComponentType.Mesh) && syncComponents.Contains(ComponentType.Joint))
            {
                // Runs after SendHierarchy because it needs each bone's occurrence from
                // _transformToOccurrence. A bone outside the sent subtree, or one skipped as
                // inactive, makes that lookup throw KeyNotFoundException.
                SyncJoints(relatedRenderers);
            }
            
            // The root occurrence id, or 0 when the root is inactive and syncInactive is false.
            return root;
        }

        /// <summary>
        /// Called at the start of both ToEvnotec overloads, before any other API call of the
        /// conversion, and lists the API functions the sending path uses.
        /// </summary>
        private void ConfigureToEvnotecFunctionLogger()
        {
            Polygonal.ConfigureFunctionLogger("createMeshesFromDefinitions", true);
            Material.ConfigureFunctionLogger("createMaterialsFromDefinitions", true);
            Material.ConfigureFunctionLogger("createImagesFromDefinitions", true);

            Scene.ConfigureFunctionLogger("createOccurrence");
            Scene.ConfigureFunctionLogger("getChildren");
            Scene.ConfigureFunctionLogger("setParent");
            Scene.ConfigureFunctionLogger("prototypeSubTree");
            Scene.ConfigureFunctionLogger("setLocalMatrix");
            Scene.ConfigureFunctionLogger("addComponent");
            
            Scene.ConfigureFunctionLogger("hasComponent");
            Scene.ConfigureFunctionLogger("getComponent");
            Scene.ConfigureFunctionLogger("addMetadataBlock");
            Scene.ConfigureFunctionLogger("setPartMesh");
            Scene.ConfigureFunctionLogger("getPrototype");
            Scene.ConfigureFunctionLogger("setPrototype");
            Scene.ConfigureFunctionLogger("setSubpartMaterial");
            
            Scene.ConfigureFunctionLogger("findByProperty");

            Core.ConfigureFunctionLogger("getProperty");
            Core.ConfigureFunctionLogger("setProperty");
            Core.ConfigureFunctionLogger("addCustomProperty");
        }

        /// <summary>
        /// Picks the renderers to convert: every renderer under transform when recursive, or only
        /// the transform's own renderer. It then collects each non-null shared material that is not
        /// mapped yet, once. When materials are synced, each new material is baked and its textures
        /// are queued in three index-aligned lists. Example: two renderers sharing an unmapped M
        /// and a mapped N give materials = [M].
        /// </summary>
        private void GetUniqueObjects(Transform transform, bool recursive, MaterialSyncType materialSyncType,
            out Material[] materials, out Texture2D[] textures, out Color[] textureColors, out string[] textureTypes, out Dictionary<Material, BakedMaterial> materialToBakedMaterial, out Renderer[] renderers)
        {
            var materialList = new List<Material>();
            var textureList = new List<Texture2D>();
            var colorList = new List<Color>();
            var typeList = new List<string>();
            materialToBakedMaterial = new Dictionary<Material, BakedMaterial>();
            renderers = Array.Empty<Renderer>();
            if (recursive)
            {
                // syncInactive decides whether renderers on inactive objects are included.
                renderers = transform.GetComponentsInChildren<Renderer>(syncInactive);
            }
            else
            {
                // The explicit null test also rejects a component Unity treats as destroyed.
                if (transform.TryGetComponent(out Renderer renderer) && renderer != null)
                {
                    // When recursive is false and the transform has no renderer, the array stays
                    // empty and the later steps send nothing for meshes.
                    renderers = new Renderer[] { renderer };
                }
            }

            // The specular setting is read here, before any material is baked.
            _specular = specularWorkflow == SpecularWorkflow.True;
            
            foreach (Renderer meshRenderer in renderers)
            {
                for (var sharedMaterialIndex = 0;
                    sharedMaterialIndex < meshRenderer.sharedMaterials.Length;
                    sharedMaterialIndex++)
                {
                    var currentSharedMaterial = meshRenderer.sharedMaterials[sharedMaterialIndex];

                    if (currentSharedMaterial != null)
                    {
                        // The first test skips materials sent by earlier calls. The second removes
                        // repeats within this pass, which keeps the Add calls in SendMaterials
                        // from hitting an existing key.
                        if (!_materialToEvnotec.ContainsKey(currentSharedMaterial) &&
                            !materialList.Contains(currentSharedMaterial))
                        {
                            materialList.Add(currentSharedMaterial);

                            if (materialSyncType != MaterialSyncType.SyncNone)
                            {
                                // Baking runs only when materials are synced. Under SyncNone,
                                // SendMaterials builds a flat color material instead, so no
                                // texture is gathered.
                                var bakedMaterial = MaterialBaker.Run(currentSharedMaterial, fetcherResolution, _specular);
                                materialToBakedMaterial.Add(currentSharedMaterial, bakedMaterial);
                                GetTextures(bakedMaterial, textureList, colorList, typeList);
                            }
                        }
                    }
                }
            }

            materials = materialList.ToArray();
            textures = textureList.ToArray();
            textureColors = colorList.ToArray();
            textureTypes = typeList.ToArray();
        }

        /// <summary>
        /// Appends up to seven textures in a fixed order: albedo, metallic, normal, roughness,
        /// emissive, ambient occlusion and opacity. Each texture gets a white color and a type
        /// string in the same position; only the normal map is tagged "_BumpMap", so SendTextures
        /// builds it as a normal map. The lists stay the same length, which SendTextures checks.
        /// </summary>
        private void GetTextures(BakedMaterial output, List<Texture2D> textureList, List<Color> colorList, List<string> textureTypeList)
        {
            if (output.albedo.texture != null)
            {
                textureList.Add(output.albedo.texture);
                colorList.Add(Color.white);
                textureTypeList.Add("");
            }
            if (output.metallic.texture != null)
            {
                textureList.Add(output.metallic.texture);
                colorList.Add(Color.white);
                textureTypeList.Add("");
            }

            // Normal and occlusion are texture fields themselves, unlike the other channels, which
            // carry a texture member that may be null.
            if (output.normal != null)
            {
                textureList.Add(output.normal);
                colorList.Add(Color.white);
                textureTypeList.Add("_BumpMap");
            }

            if (output.roughness.texture != null)
            {
                textureList.Add(output.roughness.texture);
                colorList.Add(Color.white);
                textureTypeList.Add("");
            }

            if (output.emissive.texture != null)
            {
                textureList.Add(output.emissive.texture);
                colorList.Add(Color.white);
                textureTypeList.Add("");
            }

            if (output.ao != null)
            {
                textureList.Add(output.ao);
                colorList.Add(Color.white);
                textureTypeList.Add("");
            }

            if (output.opacity.texture != null)
            {
                textureList.Add(output.opacity.texture);
                colorList.Add(Color.white);
                textureTypeList.Add("");
            }
        }

        /// <summary>
        /// Builds one image definition per texture and creates them all in one call. It then maps
        /// texture i to returned image i, so it relies on the results coming back in definition
        /// order. It throws when the input lists differ in length or the returned count differs.
        /// With no textures the API call is skipped, and both counts are 0, so nothing is mapped.
        /// </summary>
        private void SendTextures(Texture2D[] textures, Color[] colors, string[] types)
        {
            if (textures.Length != colors.Length || textures.Length != types.Length)
            {
                throw new Exception("Invalid array sizes.");
            }

            var textureDefinitionList = new ImageDefinitionList(textures.Length);

            for (var i = 0; i < textures.Length; i++)
            {
                var texture = textures[i];
                // The "_BumpMap" tag set by GetTextures is the only thing that marks a texture as
                // a normal map here.
                var isNormalMap = types[i] == "_BumpMap";
                var textureDefinition = Conversions.ToEvnotecDefinition(texture, isNormalMap);
                // The tint multiply runs only for entries tagged "_MainTex" with a non-white
                // color; the white default leaves the pixels unchanged.
                if (types[i] == "_MainTex" && colors[i] != Color.white)
                {
                    ApplyCoeff(textureDefinition, colors[i]);
                }

                textureDefinitionList[i] = textureDefinition;
            }

            var imageList = new ImageList();
            // The API call is skipped when there are no definitions, and the empty list then
            // passes the count check below.
            if (textureDefinitionList.length > 0)
            {
                imageList = Material.CreateImagesFromDefinitions(textureDefinitionList);
            }

            if (textures.Length != imageList.length)
            {
                throw new Exception("Texture conversion failure.");
            }

            for (var i = 0; i < imageList.length; i++)
            {
                // Add throws if a texture is already mapped, which ends the conversion before
                // materials are sent.
                _textureMap.Add(textures[i], imageList[i]);
            }
        }

        /// <summary>
        /// Builds one material definition per new material and creates them all in one call. Under
        /// SyncNone the definition is a flat material colored from the material's instance id.
        /// Otherwise the baked result from GetUniqueObjects is converted with the texture ids from
        /// _textureMap, falling back to converting the Unity material directly when no bake exists.
        /// </summary>
        private void SendMaterials(Material[] materials, Dictionary<Material, BakedMaterial> materialToBakedMaterial, MaterialSyncType materialSyncType)
        {
            var materialDefinitionList = new List<MaterialDefinition>();

            for (int i = 0; i < materials.Length; i++)
            {
                MaterialDefinition materialDefinition = null;

                if (materialSyncType == MaterialSyncType.SyncNone)
                {
                    // The instance id can be negative, so its absolute value is cast to uint
                    // before Conversions.IntToColor turns it into the albedo color.
                    materialDefinition = CreateStandardMaterial(materials[i].name, Conversions.IntToColor((uint)Mathf.Abs(materials[i].GetInstanceID())));
                }
                else
                {
                    if (materialToBakedMaterial.TryGetValue(materials[i], out var val))
                    {
                        // The texture ids for the baked textures must already be in _textureMap,
                        // which is why Send calls SendTextures first.
                        materialDefinition = Conversions.ToEvnotecDefinition(val, _textureMap);
                        // The baked material is disposed as soon as its definition is built;
                        // nothing later reads it.
                        val.Dispose();
                    }
                    else
                    {
                        materialDefinition = Conversions.ToEvnotecDefinition(materials[i], _textureMap);
                    }
                }

                materialDefinitionList.Add(materialDefinition);
            }

            // Passage liste unity en liste evnotec
            var materialList = Material.CreateMaterialsFromDefinitions(new MaterialDefinitionList(materialDefinitionList.ToArray()));

            // Intégration de materialList et materials dans le dictionnaire
            for (int i = 0; i < materialList.length; i++)
            {
                // The returned ids follow the order of the definitions, so materials[i] pairs with
                // materialList[i]. Add throws if a material is already mapped, which
                // GetUniqueObjects prevents by filtering out materials already in _materialToEvnotec.
                _instanceIdToObject.Add(materials[i].GetInstanceID(), materials[i]);
                // Paired with the reverse entry below so the loading direction can return this
                // same Material for the id.
                _materialToEvnotec.Add(materials[i], materialList[i]);
                _evnotecToMaterial.Add(materialList[i], materials[i]);
            }
        }

        /// <summary>
        /// Converts each renderer's mesh to a definition, skipping repeats. Skinned renderers are
        /// compared by renderer hash, so the same mesh with other bones is sent again, while other
        /// renderers are compared by shared mesh. Each definition receives the material id of every
        /// slot and a block of external ids that is unique across calls. Line and point submesh
        /// materials are recorded, and the whole batch is created in one call.
        /// </summary>
        private void SendMeshes(Renderer[] renderers)
        {
            var meshDefinitionList = new List<MeshDefinition>();
            var sharedMeshList = new List<Mesh>();
            var hashes = new List<long>();

            // Written at index meshDefinitionList.Count, the position the definition will take, so
            // entry i later lines up with meshList[i]. One definition at most per renderer means
            // the renderer count is always large enough.
            var pointMaterials = new int[renderers.Length];
            
            // Passage liste unity en liste evnotec
            for (int i = 0; i < renderers.Length; i++)
            {
                // Renderers other than MeshRenderer and SkinnedMeshRenderer yield null and are
                // skipped.
                var sharedMesh = GetSharedMesh(renderers[i]);
                if (sharedMesh == null)
                    continue;
                
                // Vérification de doublons
                var hash = new long();
                if (renderers[i] is SkinnedMeshRenderer)
                {
                    hash = GenerateRendererHash(renderers[i] as SkinnedMeshRenderer);
                    // A hash of 1 is what GenerateRendererHash returns for a missing renderer or
                    // mesh, so such entries are skipped.
                    if (hash == 1 || hashes.Contains(hash)) continue;
                    if (_rendererMap.ContainsKey(hash)) continue;
                }
                else
                {
                    if (sharedMeshList.Contains(sharedMesh) || _meshToEvnotec.ContainsKey(sharedMesh))
                        continue;
                }
                
                // Indexes meshDefinition.lines, moving forward once for each line submesh handled
                // in the loop below.
                var l = 0;
                Material surfaceMaterial = null;

                // One id per material slot: 0 for an empty slot or a material missing from
                // _materialToEvnotec, otherwise the material id from SendMaterials.
                var externalIds = new uint[renderers[i].sharedMaterials.Length];
                for (int j = 0; j < externalIds.Length; j++)
                {
                    if (renderers[i].sharedMaterials[j] != null)
                        externalIds[j] = _materialToEvnotec.TryGetValue(renderers[i].sharedMaterials[j], out var id) ? id : 0;
                }

                var meshDefinition = Conversions.ToEvnotec(sharedMesh, externalIds, _externalId);
                // The counter moves on by the submesh count, so a mesh with 3 submeshes starting
                // at 1 makes the next mesh start at 4. The same ids are not handed out twice
                // unless Reset is called.
                _externalId += (uint) sharedMesh.subMeshCount;

                for (int j = 0; j < sharedMesh.subMeshCount; j++)
                {
                    var topology = sharedMesh.GetTopology(j);
                    // Submeshes beyond the material slots, or with an empty slot, record no line
                    // or point material.
                    if (j >= renderers[i].sharedMaterials.Length) continue;
                    if (renderers[i].sharedMaterials[j] == null) continue;
                    switch (topology)
                    {
                        case MeshTopology.Lines:
                        {
                            // Links the line set's external id to the Unity material on that
                            // submesh, so RetrieveMaterialsFromUnity can give it the same material
                            // on the way back.
                            _materialLookupSource.Add(meshDefinition.lines[l].externalId, renderers[i].sharedMaterials[j].GetInstanceID());
                            l++;
                            break;
                        }
                        case MeshTopology.Points:
                            // Only the first point submesh with a material sets the point material
                            // for the whole mesh.
                            if (surfaceMaterial == null)
                            {
                                surfaceMaterial = renderers[i].sharedMaterials[j];
                            }
                            break;
                    }
                    // Rewritten on each handled submesh, so it ends at the first point material
                    // found in the mesh, or 0 when there is none.
                    pointMaterials[meshDefinitionList.Count] = surfaceMaterial == null ? 0 : surfaceMaterial.GetInstanceID();
                }
                sharedMeshList.Add(sharedMesh);
                hashes.Add(hash);
                meshDefinitionList.Add(meshDefinition);
            }

            // Intégration de meshDefinitionList et meshes dans le dictionnaire
            var meshList = Polygonal.CreateMeshesFromDefinitions(new MeshDefinitionList(meshDefinitionList.ToArray()));
            for (int i = 0; i < meshList.length; i++)
            {
                // This relies on the processed meshes coming back in the same order as the
                // definitions were sent. A mesh sent again for another skinned setup keeps its
                // first processed mesh here; the skinned renderer finds its own in _rendererMap.
                _evnotecToMesh.Add(meshList[i], sharedMeshList[i]);
                _meshToEvnotec.TryAdd(sharedMeshList[i], meshList[i]);
                // Only skinned renderers carry a non-zero hash; SendComponents and SyncJoints
                // later find their processed mesh by recomputing the same hash.
                if (hashes[i] != 0)
                {
                    _rendererMap.Add(hashes[i], meshList[i]);
                }

                // A value of 0 means the mesh had no point submesh with a material.
                if (pointMaterials[i] != 0)
                {
                    _pointMaterialLookupSource.Add(meshList[i], pointMaterials[i]);
                }
            }
        }

        /*
         * Assumption: having no duplicate on childs
         */
        private uint SendHierarchy(Transform transform, Transform trParent, bool recursive, MaterialSyncType materialSyncType, uint parent, Dictionary<GameObject, uint> gameObjectToOccurrence)
        {
            // Inactive objects, and everything under them, are left out unless syncInactive is
            // set; the return value 0 reaches ToEvnotec as "not sent".
            if (!syncInactive && ! transform.gameObject.activeSelf) return 0;
            // The occurrence is created under parent, so child occurrences are linked through this
            // argument and the ids returned by the recursive calls are not needed.
            var occurrence = Scene.CreateOccurrence(transform.name, parent);
            if (!transform.gameObject.activeSelf)
            {
                // Reached only when syncInactive is true, so inactive objects arrive present but
                // hidden.
                Core.SetProperty(occurrence, "Visible", "False");
            }
            // Matrix and components are set before the children exist, and the children are
            // created under this occurrence afterwards.
            SetLocalMatrix(occurrence, transform, trParent);
            SendComponents(occurrence, transform, syncComponents);
            
            // Dictionary.Add throws if the GameObject is already a key, such as when the caller
            // passes a dictionary from an earlier call.
            gameObjectToOccurrence.Add(transform.gameObject, occurrence);
            
            // Both directions are stored so that ToEvnotec can skip transforms already sent and
            // UpdateHierarchy in Update mode can reuse them.
            _transformToOccurrence.Add(transform, occurrence);
            _occurrenceToTransform.Add(occurrence, transform);

            if (recursive)
            {
                for (var i = 0; i < transform.childCount; i++)
                {
                    // Depth first in Unity child order, so sibling order in EvnoTec follows the
                    // Unity hierarchy.
                    SendHierarchy(transform.GetChild(i), transform, recursive, materialSyncType, occurrence, gameObjectToOccurrence);
                }
            }

            return occurrence;
            
        }

        /// <summary>
        /// The root of a send has no sent Unity parent, so it gets its world position, rotation and
        /// lossy scale; children get their local values. Example: a root at local (1,0,0) under an
        /// unsent parent at (5,0,0) is sent at (6,0,0). scaleFactor is not applied in this
        /// direction.
        /// </summary>
        private void SetLocalMatrix(uint occurrence, Transform transform, Transform trParent)
        {
            Matrix4x4 matrix;
            if (trParent == null)
                matrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale);
            else
                matrix = Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
            
            Scene.SetLocalMatrix(occurrence, Conversions.ToEvnotec(matrix));
        }
        
        /// <summary>
        /// For the Mesh component, the first non-skinned occurrence of a mesh gets a mesh component
        /// and becomes the prototype, and later ones instance it. A skinned renderer always gets
        /// its own mesh component holding the processed mesh of its hash. Triangle and quad
        /// submeshes then get their materials as consecutively numbered subparts. Metadata is
        /// copied as one block of names and values.
        /// </summary>
        private void SendComponents(uint occurrence, Transform transform, ComponentType[] syncComponents)
        {
            // Mesh component
            if (syncComponents.Contains(ComponentType.Mesh) && transform.TryGetComponent<Renderer>(out var renderer))
            {
                var mesh = GetSharedMesh(renderer);
                // Returning here also skips the metadata part below for this transform.
                if (mesh == null)
                {
                    // Sending empty occurrences is prohibited
                    return;
                }

                // A skinned renderer carries the processed mesh of its own skinned setup, so it does
                // not instance a prototype made for another setup of the same mesh.
                if (!(renderer is SkinnedMeshRenderer) && _meshToPrototype.TryGetValue(mesh, out var prototype))
                {
                    // The occurrence shares the prototype's mesh component rather than receiving
                    // one of its own.
                    Scene.SetPrototype(occurrence, prototype);
                }
                else
                {
                    // The skinned lookup recomputes the hash, so the renderer's bones, bounds and
                    // mesh must be the same as when SendMeshes ran in this Send.
                    var id = renderer is SkinnedMeshRenderer skinned ? _rendererMap[GenerateRendererHash(skinned)] : _meshToEvnotec[mesh];
                    var meshComponent = Scene.AddComponent(occurrence, ComponentType.Mesh);
                    Scene.SetPartMesh(meshComponent, id);

                    // TryAdd keeps the first occurrence as the prototype; later ones leave the map
                    // unchanged.
                    _meshToPrototype.TryAdd(mesh, occurrence);
                }

                // Counts only surface submeshes, so line and point submeshes take no subpart
                // index. Example: submeshes [Triangles, Lines, Triangles] with materials [A, L, B]
                // give subpart 0 = A and subpart 1 = B.
                uint subpartsIndex = 0;
                for (int i = 0; i < mesh.subMeshCount; i++)
                {
                    MeshTopology topology = mesh.GetTopology(i);
                    if (topology == MeshTopology.Triangles || topology == MeshTopology.Quads)
                    {
                        Material material = renderer.sharedMaterials[i];
                        Scene.SetSubpartMaterial(occurrence, subpartsIndex,
                            material != null ? _materialToEvnotec[material] : 0);
                        subpartsIndex++;
                    }
                }
            }
            

            // Metadata component
            if (syncComponents.Contains(ComponentType.Metadata) && transform.TryGetComponent<Metadata>(out var metadata))
            {
                // Names and values are sent as two parallel lists, in one block per Metadata
                // component.
                var metadataProperties = metadata.getPropertiesNative();
                
                // Send MetadataDefinition
                var metadataComponent = Scene.AddComponent(occurrence, ComponentType.Metadata);
                Scene.AddMetadataBlock(metadataComponent, new StringList(metadataProperties.names), new StringList(metadataProperties.values));
            }
        }
        
        //! @brief  Converting all the joint from unity mesh to evnotec mesh
        private void SyncJoints(Renderer[] renderers)
        {
            foreach (Renderer r in renderers)
            {
                if (r is SkinnedMeshRenderer renderer)
                {
                    var bones = renderer.bones;
                        
                    var jointList = new JointList(bones.Length);

                    // Same hash lookup as in SendComponents; the renderer must not change between
                    // SendMeshes and this step.
                    var meshId = _rendererMap[GenerateRendererHash(renderer)];
                    
                    var mesh = renderer.sharedMesh;
                    var bindMatrices = Conversions.GetBindPoseFromMesh(mesh);
                        
                    // Getting joints
                    for (var i = 0; i < bones.Length; i++)
                    {
                        var tr = bones[i];
                        var occurrence = _transformToOccurrence[tr];

                        uint componentId;
                        // If there is no component, we create one
                        if (Scene.HasComponent(occurrence, ComponentType.Joint, true))
                        {
                            componentId = Scene.GetComponent(occurrence, ComponentType.Joint, true);
                        }
                        else
                        {
                            componentId = Scene.AddComponent(occurrence, ComponentType.Joint);
                        }

                        // The "Joint" property is read as a decimal string; uint.Parse throws a
                        // FormatException if it is not one.
                        var jointId = uint.Parse(Core.GetProperty(componentId, "Joint"));
                        jointList[i] = jointId;
                    }

                    Polygonal.SetMeshSkinning(meshId, jointList, bindMatrices);
                }
            }
        }
        
        /*! @brief      Get the shared mesh of the renderer component
         *  @param[in]  renderer A renderer, it could be a mesh renderer or a skinned mesh renderer
         *  @return     The shared mesh of the renderer, or null for other renderer types.
         */
         private Mesh GetSharedMesh(Renderer renderer)
        {
            // Only MeshRenderer, through its MeshFilter, and SkinnedMeshRenderer give a mesh; any
            // other renderer gives null, and the sending steps skip it.
            var mesh = (Mesh) null;
            if (renderer is MeshRenderer)
            {
                mesh = renderer.GetComponent<MeshFilter>().sharedMesh;
            }
            else if (renderer is SkinnedMeshRenderer)
            {
                mesh = (renderer as SkinnedMeshRenderer).sharedMesh;
            }

            return mesh;
        }

        /// <summary>
        /// An exact, case-sensitive match against a fixed set of shader property names. Any other
        /// name, including null, falls to the discard arm and gives false.
        /// </summary>
        private bool IsValidBuiltInProperty(string propertyName)
        {
            return propertyName switch
            {
                "_MainTex" => true,
                "_BumpMap" => true,
                "_MetallicGlossMap" => true,
                "_OcclusionMap" => true,
                "_EmissionMap" => true,
                "_Color" => true,
                "_Metallic" => true,
                "_Glossiness" => true,
                "_Cutoff" => true,
                "_EmissionColor" => true,
                _ => false
            };
        }
        
        /*! @brief      Generate a hash for a skinned mesh renderer properties
         *  @param[in]  r Skinned mesh renderer
         *  @return     hash corresponding the association of all properties
         *  @details    For a given skinned mesh renderer, some important attributes are:
         *              - the bones
         *              - the mesh
         *              - the bounds
         *              Change one of these will produce a different hash.
         */
        private static long GenerateRendererHash(SkinnedMeshRenderer r)
        {
            // Starts at 1 and returns 1 unchanged for a missing renderer or mesh, which SendMeshes
            // treats as no hash. Otherwise it mixes, with wrapping arithmetic, the squared bounds
            // size truncated to int, each bone's instance id in bone order, and the mesh instance
            // id. Reordering the bones or changing the bounds by enough to change the truncated
            // value gives a different hash. Example: bounds size (1,1,1) has squared size 3, so 3
            // is mixed in.
            long hash = 1;
            if (r == null) return hash;
            var mesh = r.sharedMesh;
            if (mesh == null) return hash;
            hash = unchecked(hash * 1874324509212490354L);
            // The cast truncates, so bounds whose squared size differs by less than one whole unit
            // can give the same contribution.
            hash ^= (int)mesh.bounds.size.sqrMagnitude;  // posible overflow
            if (r != null)
            {
                var bones = r.bones;
                foreach (var bone in bones)
                {
                    hash = unchecked(hash * 1946312237024885248L);
                    hash += bone.GetInstanceID();  // posible overflow
                }
            }

            // XOR with the mesh id comes last, after the bone loop has been mixed in.
            hash ^= mesh.GetInstanceID();  // posible overflow
            return hash;
        }

        /*!
         * @brief                   Apply a multiplier on loaded image
         *                          Do not use this function for multiplying roughness
         * @param image             image to edit in place
         * @param coef              color coefficient to apply
         * @exception               System.Exception if more than 4 component
         */
        private void ApplyCoeff(ImageDefinition image, Color coef)
        {
            // Multiplies every pixel by coef channel by channel, rereading the original bytes with
            // their original stride. The products are written back after scaling by 255, and the
            // cast truncates. Example with 4 components: pixel (255, 128, 0, 255) times coef (0.5,
            // 1, 1, 1) gives red 127.5, which is written as 127.
            var color = image.data.list;
            var componentSize = image.componentsCount;
            // If the image uses transparency, we must have 4 components
            if (coef.a != 1f && image.componentsCount != 4)
            {
                image.componentsCount = 4;
                image.data = new ByteList(4 * image.height * image.width);
            }

            for (var i = 0; i < color.Length; i += componentSize)
            {
                var pixelId = i / image.componentsCount;
                Color pixel = new Color();

                pixel.r = color[i] / 255f;
                if (image.componentsCount > 1)
                {
                    pixel.g = color[i + 1] / 255f;
                }

                if (image.componentsCount > 2)
                {
                    pixel.b = color[i + 2] / 255f;
                }

                if (image.componentsCount > 3)
                {
                    pixel.a = color[i + 3] / 255f;
                }

                // Unity Color multiplication is per channel, so each channel is scaled by the
                // matching channel of coef.
                pixel *= coef;

                // Writes only as many channels as the image holds. The default arm throws for
                // images with more than four components.
                for (var j = 0; j < image.componentsCount; j++)
                {
                    switch (j)
                    {
                        case 0:
                            image.data[pixelId * image.componentsCount + j] = (byte) (pixel.r * 255f);
                            break;
                        case 1:
                            image.data[pixelId * image.componentsCount + j] = (byte) (pixel.g * 255f);
                            break;
                        case 2:
                            image.data[pixelId * image.componentsCount + j] = (byte) (pixel.b * 255f);
                            break;
                        case 3:
                            image.data[pixelId * image.componentsCount + j] = (byte) (pixel.a * 255f);
                            break;
                        default:
                            throw new Exception(
                                "[SceneConverter] Color with more than 4 channels are not supported!");
                    }
                }
            }
        }
        
        /// <summary>
        /// Builds the flat material that SendMaterials uses under SyncNone: the given albedo color,
        /// opacity 1, metallic and roughness 0.5, ambient occlusion 1, black emissive, and a black
        /// normal color in place of a normal map.
        /// </summary>
        private MaterialDefinition CreateStandardMaterial(string name, Color baseColor)
        {
            MaterialDefinition materialDefinition = new MaterialDefinition();

            materialDefinition.name = name;

            var col = Conversions.ToEvnotec(baseColor);

            materialDefinition.opacity =
                new CoeffOrTexture {_type = CoeffOrTexture.Type.CoeffType, coeff = 1.0};

            materialDefinition.albedo =
                new ColorOrTexture {_type = ColorOrTexture.Type.ColorType, color = col};

            materialDefinition.normal = new ColorOrTexture
                {_type = ColorOrTexture.Type.ColorType, color = Conversions.ToEvnotec(Color.black)};

            materialDefinition.metallic =
                new CoeffOrTexture {_type = CoeffOrTexture.Type.CoeffType, coeff = 0.5};

            materialDefinition.roughness =
                new CoeffOrTexture {_type = CoeffOrTexture.Type.CoeffType, coeff = 0.5};

            materialDefinition.ao =
                new CoeffOrTexture {_type = CoeffOrTexture.Type.CoeffType, coeff = 1};

            materialDefinition.emissive = new ColorOrTexture
            {
                _type = ColorOrTexture.Type.ColorType, color = new Evnotec.Core.Color
                {
                    r = 0, g = 0, b = 0
                }
            };
            return materialDefinition;
        }
        
        
        
        
        /// <summary>
        /// The default line and point materials are created lazily by their properties and shared
        /// by every mesh this instance converts, so editing one changes all submeshes that fall
        /// back to it.
        /// </summary>
        private Material _lineMaterialDefault;
        private Material _pointMaterialDefault;
            
            
        
        /// <summary>Migrate EvnoTec entities to Unity Engine.</summary>
        /// <param name="root">Root occurrence of the earth conversion project.</param>
        /// <param name="meshSyncType">Mesh synchronization type.</param>
        /// <returns>New scene root</returns>
        public GameObject ToUnity(uint                       root,
                                  MeshSyncType               meshSyncType = MeshSyncType.SyncFullAndDuplicate,
                                  Dictionary<uint, Object>   entityToObject = null,
                                  Dictionary<uint, GameObject>   occurrenceToGameObject = null, 
                                  List<Object> newAssets = null)
        {
            // Configures logging for the API functions the loading path uses, before anything is
            // read.
            Polygonal.ConfigureFunctionLogger("getMeshDefinition");
            Material.ConfigureFunctionLogger("getMaterialDefinitions");
            Material.ConfigureFunctionLogger("getMaterialPatternType");

            Scene.ConfigureFunctionLogger("listComponents");
            Scene.ConfigureFunctionLogger("getPartMesh");
            Scene.ConfigureFunctionLogger("getComponentType");
            
            Core.ConfigureFunctionLogger("hasProperty");
            Core.ConfigureFunctionLogger("getProperty");
            Core.ConfigureFunctionLogger("entityExists");

            Scene.ConfigureFunctionLogger("getPrototype");
            Scene.ConfigureFunctionLogger("getReferencers");
            Scene.ConfigureFunctionLogger("getChildren");
            Scene.ConfigureFunctionLogger("getLocalMatrix");
            Scene.ConfigureFunctionLogger("getMetadatasDefinitions");
            Scene.ConfigureFunctionLogger("getParent");
            Scene.ConfigureFunctionLogger("getSubpartMaterial");
            Core.ConfigureFunctionLogger("addCustomProperty");
            Scene.ConfigureFunctionLogger("findByProperty");

            // Returns null without touching the scene when the root entity does not exist.
            if (!Core.EntityExists(root))
                return null;
            // Both calls act on the EvnoTec scene under root before anything is read, so the
            // loaded result reflects their changes.
            Scene.TransferMaterialsOnPatches(root);
            Scene.ResetPartTransform(root);

            // Callers may pass their own maps to reuse earlier conversions or collect results.
            // occurrenceToGameObject is filled with Add, so it must not already contain an
            // occurrence in this tree.
            entityToObject ??= new Dictionary<uint, Object>();
            occurrenceToGameObject ??= new Dictionary<uint, GameObject>();
            // Set here as in GetUniqueObjects, and passed on to the material conversions.
            _specular = specularWorkflow == SpecularWorkflow.True;
            
            // newAssets may be null; each place that adds to it checks for null first.
            var newRoot = UpdateHierarchy(root, null, entityToObject, occurrenceToGameObject, meshSyncType, newAssets);

            if (newRoot != null)
            {
                return newRoot.gameObject;
            }

            return null;
        }
        
        
        /// <summary>
        /// Returns null for occurrence 0. In Update mode it reuses the transform mapped to the
        /// occurrence, or creates and registers one; otherwise it always creates an unregistered
        /// GameObject. The occurrence's matrix and components are applied, the children are handled
        /// depth first, and in Update mode child objects whose mapped occurrence no longer exists
        /// are then destroyed.
        /// </summary>
        private Transform UpdateHierarchy(uint                         occurrence, 
                                          Transform                    trParent, 
                                          Dictionary<uint, Object>     entityToObject, 
                                          Dictionary<uint, GameObject> occurrenceToGameObject,
                                          MeshSyncType                 meshSync,
                                          List<Object> newAssets)
        {
            if (occurrence == 0)
                return null;
            
            Transform tr = null;
            // Stays empty when an existing transform is reused, so the Name property is read below
            // and the reused object is renamed to the current name.
            string name = "";
            if (hierarchyLoadType == HierarchyLoadType.Update)
            {
                _occurrenceToTransform.TryGetValue(occurrence, out tr);
                if (tr == null)
                {
                    name = Core.GetProperty(occurrence, "Name");
                    tr = new GameObject(name).transform;
                    _occurrenceToTransform.Add(occurrence, tr);
                    _transformToOccurrence.Add(tr, occurrence);
                }
            }
            else
            {
                name = Core.GetProperty(occurrence, "Name");
                tr = new GameObject(name).transform;
            }

            if (name == "")
            {
                name = Core.GetProperty(occurrence, "Name");
            }

            if (name == "")
            {
                // An unnamed occurrence is named after its position among its siblings. Example:
                // the third child gets "2", while an unnamed root with no parent gets "-1".
                name = GetSiblingIndex(occurrence).ToString();
            }
            tr.name = name;
            
            // The first object stored for an occurrence is kept. occurrenceToGameObject uses Add,
            // so the same occurrence reached twice throws.
            if (!entityToObject.ContainsKey(occurrence))
            {
                entityToObject.Add(occurrence, tr);
            }
            occurrenceToGameObject.Add(occurrence, tr.gameObject);

            // The matrix is applied after parenting, inside SetTransform, so local values are
            // taken relative to trParent.
            SetTransform(tr, trParent, Conversions.ToUnity(Scene.GetLocalMatrix(occurrence)));
            
            // Components are set before the children are created, so a skinned mesh can refer only
            // to bone transforms that are already known.
            UpdateComponents(occurrence, tr, entityToObject, meshSync, newAssets);
            
            var children = (uint[])(Scene.GetChildren(occurrence));
            for (int i = 0; i < children.Length; i++)
            {
                UpdateHierarchy(children[i], tr, entityToObject, occurrenceToGameObject, meshSync, newAssets);
            }

            // Only Update mode cleans up. A child with no mapped occurrence, such as one added in
            // Unity, is kept.
            if (hierarchyLoadType == HierarchyLoadType.Update)
            {
                // The children are copied first because DestroyImmediate detaches a child at once,
                // which would shift the indices of a loop over the live child list.
                Transform[] children2 = new Transform[tr.childCount];
                for (int i = 0; i < tr.childCount; i++)
                {
                    children2[i] = tr.GetChild(i);
                }

                for (int i = 0; i < children2.Length; i++)
                {
                    var childTr = children2[i];
                    if (_transformToOccurrence.TryGetValue(childTr, out var childOcc) && !Core.EntityExists(childOcc))
                    {
                        _transformToOccurrence.Remove(childTr);
                        _occurrenceToTransform.Remove(childOcc);
                        
                        DestroyImmediate(childTr.gameObject);
                    }
                }
            }

            return tr;
        }

        /// <summary>
        /// Position of the occurrence in its parent's child list. It is -1 when the parent is 0 or
        /// when the occurrence is not found there.
        /// </summary>
        private int GetSiblingIndex(uint occurrence)
        {
            var parent = Scene.GetParent(occurrence);
            if (parent != 0)
            {
                var children = Scene.GetChildren(parent).list;
                for (int i = 0; i < children.Length; i++)
                {
                    if (children[i] == occurrence)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }
        
        #region Static / Wrapping API used for Unity
        
        private void DestroyImmediate(Object obj)
        {
            Object.DestroyImmediate(obj);
        }
        
        private T AddComponent<T>(GameObject gameObject) where T : Component
        {
            return gameObject.AddComponent<T>();
        }
        
        /// <summary>
        /// Multiplies the translation column by scaleFactor and leaves rotation and scale
        /// untouched; with 0.001, a translation of 1500 becomes 1.5. With a parent, the transform
        /// is reparented only when needed, keeping its local values. Without one, a transform that
        /// still has a Unity parent gets the matrix premultiplied by that parent's world-to-local
        /// matrix, so the result places it in world space.
        /// </summary>
        private void SetTransform(Transform transform, Transform parent, Matrix4x4 matrix)
        {
            matrix.m03 *= scaleFactor;
            matrix.m13 *= scaleFactor;
            matrix.m23 *= scaleFactor;

            // Adapting matrix
            if (parent != null)
            {
                if (transform.parent != parent)
                {
                    // Passing false keeps the local values, which the local matrix set below
                    // replaces anyway.
                    transform.SetParent(parent, false);
                }
            }
            else
            {
                if (transform.parent != null) // Un enfant est revenu parent, il faut compenser sa transformation précédente pour effacer la transmission parent / enfant
                {
                    matrix = transform.parent.worldToLocalMatrix * matrix;
                }
            }
            
            transform.SetFromLocalMatrix(matrix);
        }
        
        //! @brief  Creation of the Unity game objects
        private void UpdateComponents(uint                     occurrence,
                                      Transform                transform,
                                      Dictionary<uint, Object> entityToObject, 
                                      MeshSyncType meshSyncType, List<Object> newAssets)
        {
            // For each synced component type found on the occurrence, a matching Unity component
            // is created or updated. Mesh components are converted at most once per call through
            // entityToObject, then get materials, submesh order and a skinned or plain renderer.
            // Metadata is copied into a Metadata component. After the loop, a Unity renderer or
            // Metadata component with no matching EvnoTec component is destroyed.
            Renderer renderer = null;
            Metadata metadata = null;
            
            var list = Scene.ListComponents(occurrence, true).list;
            foreach (var comp in list)
            {
                var type = Scene.GetComponentType(comp);
                if (syncComponents.Contains(type))
                {
                    switch (type)
                    {
                        case ComponentType.Mesh:
                            var meshDefinitionExternalId = Scene.GetPartMesh(comp);
                            var meshDefinition = Polygonal.GetMeshDefinition(meshDefinitionExternalId);

                            Mesh mesh = null;
                            // entityToObject is keyed by the mesh id, so later occurrences sharing
                            // this mesh reuse the Unity mesh made here without converting again.
                            bool converted = entityToObject.TryGetValue(meshDefinitionExternalId, out var val);
                            if (converted)
                            {
                                mesh = val as Mesh;
                            }
                            else
                            {
                                // A definition with no vertices, lines or points is skipped.
                                // renderer then stays null, so an existing renderer on the object
                                // is removed after the loop.
                                if (meshDefinition.vertices.length == 0 && meshDefinition.lines.length == 0 &&
                                    meshDefinition.points.length == 0)
                                    continue;

                                //Create a new Unity Mesh Asset
                                _evnotecToMesh.TryGetValue(meshDefinition.id, out mesh);
                                // The definition id is found only for meshes this converter sent
                                // from Unity; any other mesh always becomes a new Mesh asset named
                                // after its id.
                                if (mesh == null)
                                {
                                    mesh = new Mesh();
                                    newAssets?.Add(mesh);
                                    
                                    Conversions.ToUnity(meshDefinition, mesh, scaleFactor,
                                        meshDefinitionExternalId.ToString());
                                }
                                else if (meshSyncType == MeshSyncType.SyncFullAndModify)
                                {
                                    // Overwrites the Unity mesh that was originally sent, keeping
                                    // its name.
                                    Conversions.ToUnity(meshDefinition, mesh, scaleFactor, mesh.name);
                                }
                                else if (meshSyncType == MeshSyncType.SyncFullAndDuplicate)
                                {
                                    var keepMesh = mesh;
                                    mesh = new Mesh();
                                    newAssets?.Add(mesh);
                                    
                                    // Leaves the original mesh untouched and fills a new mesh with
                                    // the same name; any other sync type reuses the original mesh
                                    // as it is.
                                    Conversions.ToUnity(meshDefinition, mesh, scaleFactor, keepMesh.name);
                                }

                                if (mesh == null)
                                {
                                    continue;
                                }
                                entityToObject.Add(meshDefinitionExternalId, mesh);
                            }
                            
                            //RENDERER -------------------
                            Material[] materials = null;
                            renderer = transform.GetComponent<Renderer>();
                            // Chosen by the mode of the last ToEvnotec call. SyncNone converts the
                            // EvnoTec materials, while both mesh modes hand back original Unity
                            // materials where they are mapped.
                            switch (_syncMaterials)
                            {
                                case MaterialSyncType.SyncNone:
                                    materials = RetrieveMaterialsFromEvnotec(occurrence, meshDefinition, mesh, entityToObject);
                                    break;
                                case MaterialSyncType.SyncMeshMaterial:
                                case MaterialSyncType.SyncMeshOnly:
                                    materials = RetrieveMaterialsFromUnity(occurrence, meshDefinition, entityToObject, _specular, newAssets);
                                    break;
                            }

                            // Submeshes and materials are reordered together, so they must have
                            // matching counts at this point. A mesh already converted in this call
                            // has its submeshes in order, so only the materials are reordered.
                            ReorderSubmeshes(mesh, meshDefinition, materials, !converted);

                            // The skinned path is taken when joints are synced and the definition
                            // has joints; otherwise a MeshFilter and MeshRenderer are used.
                            if (syncComponents.Contains(ComponentType.Joint) && meshDefinition.joints.length > 0)
                            {
                                var skinnedMeshRenderer = renderer as SkinnedMeshRenderer;
                                if (skinnedMeshRenderer == null)
                                {
                                    skinnedMeshRenderer = AddComponent<SkinnedMeshRenderer>(transform.gameObject);
                                    renderer = skinnedMeshRenderer;
                                }

                                skinnedMeshRenderer.sharedMesh = mesh;
                                skinnedMeshRenderer.sharedMaterials = materials;

                                // Joints
                                var jointDefinitions = Scene.GetJointDefinitions(meshDefinition.joints);
                                Transform[] bones = new Transform[jointDefinitions.length];

                                Transform rootBone = null;

                                for (int i = 0; i < jointDefinitions.length; i++)
                                {
                                    var jointDefinition = jointDefinitions.list[i];
                                    Transform tr = null;
                                    // A joint that is not an occurrence itself is resolved through
                                    // the occurrence that owns its joint component. That
                                    // occurrence must already be in _occurrenceToTransform, which
                                    // ToEvnotec fills and Update-mode loading fills as it goes, or
                                    // the indexer throws.
                                    if (!_occurrenceToTransform.TryGetValue(jointDefinition.id, out tr))
                                    {
                                        var newOccurrence = Scene.GetComponentOccurrence(jointDefinition.jointComponent);
                                        tr = _occurrenceToTransform[newOccurrence];
                                    }

                                    // The root bone is the joint whose id equals rootJoint; it
                                    // stays null when none matches.
                                    if (jointDefinition.id == jointDefinition.rootJoint)
                                    {
                                        rootBone = tr;
                                    }

                                    bones[i] = tr;
                                }
                                
                                skinnedMeshRenderer.rootBone = rootBone;
                                skinnedMeshRenderer.bones = bones;
                            }
                            else
                            {
                                var meshFilter = transform.GetComponent<MeshFilter>();
                                if (meshFilter == null)
                                {
                                    meshFilter = AddComponent<MeshFilter>(transform.gameObject);
                                }

                                // The mesh is assigned only when it differs, which leaves an
                                // unchanged filter alone.
                                if (meshFilter.sharedMesh != mesh)
                                {
                                    meshFilter.sharedMesh = mesh;
                                }

                                var meshRenderer = renderer as MeshRenderer;
                                if (meshRenderer == null)
                                {
                                    meshRenderer = AddComponent<MeshRenderer>(transform.gameObject);
                                    renderer = meshRenderer;
                                }

                                if (meshRenderer.sharedMaterials != materials)
                                {
                                    meshRenderer.sharedMaterials = materials;
                                }
                            }

                            //Update Unity mesh internal components
                            mesh.MarkModified();
                            // Passing false keeps the mesh readable on the CPU, so later loads can
                            // modify it in place or copy it.
                            mesh.UploadMeshData(false);
                            break;

                        case ComponentType.Metadata:
                            // An existing Metadata component is reused, so its properties are
                            // replaced rather than added to.
                            metadata = transform.GetComponent<Metadata>();
                            if (metadata == null)
                            {
                                metadata = AddComponent<Metadata>(transform.gameObject);
                            }

                            // Get MetadataDefinition
                            var metadataDefinitions = Scene.GetMetadatasDefinitions(new MetadataList(new[] {comp}));
                            // Only the first definition's properties are copied, as parallel name
                            // and value arrays. With no definitions, the component keeps its
                            // earlier properties.
                            if (metadataDefinitions.length != 0)
                            {
                                var propValues = metadataDefinitions.list[0]._base.list;
                                var names = new string[propValues.Length];
                                var values = new string[propValues.Length];
                                for (var i = 0; i < propValues.Length; i++)
                                {
                                    names[i] = propValues[i].name;
                                    values[i] = propValues[i].value;
                                }
                                var properties = new Metadata.Properties(names, values);
                                metadata.setProperties(properties);
                            }

                            break;
                    }
                }
            }

            // Runs only for synced component types, so an unsynced type never removes what the
            // user set up.
            if (syncComponents.Contains(ComponentType.Mesh) && renderer == null && transform.TryGetComponent<Renderer>(out var realRenderer))
            {
                if (realRenderer is MeshRenderer)
                {
                    // The MeshFilter goes with a MeshRenderer; a skinned renderer has none to
                    // remove.
                    DestroyImmediate(transform.gameObject.GetComponent<MeshFilter>());
                }
                DestroyImmediate(realRenderer);
            }

            if (syncComponents.Contains(ComponentType.Metadata) && metadata == null && transform.TryGetComponent<Metadata>(out var realMetadata))
            {
                DestroyImmediate(realMetadata);
            }
        }
        
        private void ReorderSubmeshes(Mesh mesh, MeshDefinition meshDefinition, Material[] materials, bool reorderMesh)
        {
            var subMeshIds = new List<KeyValuePair<uint, KeyValuePair<SubMeshDescriptor, Material>>>();
            
            for(int i = 0; i < meshDefinition.dressedPolys.length; i++)
            {
                subMeshIds.Add(new KeyValuePair<uint, KeyValuePair<SubMeshDescriptor, Material>>(meshDefinition.dressedPolys.list[i].externalId, new KeyValuePair<SubMeshDescriptor, Material>(mesh.GetSubMesh(i), materials[i])));
            }
            var offset = meshDefinition.dressedPolys.length;

            for (int i = 0; i < meshDefinition.lines.length; i++)
            {
                subMeshIds.Add(new KeyValuePair<uint, KeyValuePair<SubMeshDescriptor, Material>>(meshDefinition.lines.list[i].externalId, new KeyValuePair<SubMeshDescriptor, Material>(mesh.GetSubMesh(offset + i), materials[offset + i])));
            }

            if (meshDefinition.points.length > 0)
            {
                var id = meshDefinition.dressedPolys.length + meshDefinition.lines.length;
                subMeshIds.Add(new KeyValuePair<uint, KeyValuePair<SubMeshDescriptor, Material>>(uint.MaxValue, new KeyValuePair<SubMeshDescriptor, Material>(mesh.GetSubMesh(id), materials[id])));
            }
            
            // The sort is ascending by external id, so submesh order follows the order in which
            // SendMeshes gave out the ids.
            subMeshIds.Sort((x, y) => x.Key.CompareTo(y.Key));

            // Sized by the mesh's submesh count; the loop fills one slot per entry collected
            // above.
            var tmpSubMeshes = new SubMeshDescriptor[mesh.subMeshCount];
            
            for (int i = 0; i < subMeshIds.Count; i++)
            {
                tmpSubMeshes[i] = subMeshIds[i].Value.Key;
                materials[i] = subMeshIds[i].Value.Value;
            }

            // Skipped for a mesh already reordered earlier in this call, whose descriptors are in
            // sorted order already.
            if (reorderMesh)
                mesh.SetSubMeshes(tmpSubMeshes);
        }
        
        /// <summary>
        /// Returns one material per poly subpart, line set and, when points exist, one point
        /// submesh, in that order. Surface materials that came from Unity are returned as the
        /// originals; other ids are converted and recorded as new assets. Line and point submeshes
        /// get their recorded source materials, or the shared defaults.
        /// </summary>
        private Material[] RetrieveMaterialsFromUnity(uint occurrence, MeshDefinition meshDefinition, Dictionary<uint, Object> entityToObject, bool specularWorkflow, List<Object> newAssets)
        {
            Material[] materials = new Material[meshDefinition.dressedPolys.length + meshDefinition.lines.length + (meshDefinition.points.length > 0 ? 1 : 0)];

            for (int i = 0; i < meshDefinition.dressedPolys.length; i++)
            {
                // The subpart index matches the dressed poly index because SendComponents numbered
                // subparts over surface submeshes only.
                var materialId = api.Scene.GetSubpartMaterial(occurrence, (uint) i);
                
                if (_evnotecToMaterial.TryGetValue(materialId, out var material))
                {
                    materials[i] = material;
                    continue;
                }

                materials[i] = Conversions.ToUnityMaterial(materialId, api, entityToObject, overrideShader, specularWorkflow, customMaterialSetup);
                AddNewMaterialAsset(materials[i], newAssets);
            }
            
            var offset = meshDefinition.dressedPolys.length;

            // Support lines
            for (int i = 0; i < meshDefinition.lines.length; i++)
            {
                var sourceExternalId = meshDefinition.lines[i].externalId;
                if (_materialLookupSource.TryGetValue(sourceExternalId, out var id))
                {
                    // The stored instance id resolves to a material only if SendMaterials sent it,
                    // since that is the only place _instanceIdToObject is filled.
                    materials[offset + i] = _instanceIdToObject[id] as Material;
                }
                else
                {
                    materials[offset + i] = LineMaterialDefault;
                    AddNewMaterialAsset(LineMaterialDefault, newAssets);
                }
            }
            var offset2 = meshDefinition.dressedPolys.length + meshDefinition.lines.length;
            if (meshDefinition.points.length > 0)
            {
                // The point material is keyed by the mesh definition id, matching the processed
                // mesh id SendMeshes used as the key.
                if (_pointMaterialLookupSource.TryGetValue(meshDefinition.id, out var id))
                {
                    materials[offset2] = _instanceIdToObject[id] as Material;
                }
                else
                {
                    materials[offset2] = PointMaterialDefault;
                    AddNewMaterialAsset(PointMaterialDefault, newAssets);
                }
            }
            
            return materials;
        }

        /// <summary>
        /// Does nothing when newAssets is null. Otherwise it adds the material once, then each
        /// Texture2D bound to one of its texture properties once, so shared materials and textures
        /// appear a single time.
        /// </summary>
        private void AddNewMaterialAsset(Material material, List<Object> newAssets)
        {
            if (newAssets != null && !newAssets.Contains(material))
            {
                newAssets.Add(material);
                foreach (var name in material.GetTexturePropertyNames())
                {
                    var texture = material.GetTexture(name) as Texture2D;
                    if (texture != null && !newAssets.Contains(texture))
                    {
                        newAssets.Add(texture);
                    }
                }
            }
        }

        private Material[] RetrieveMaterialsFromEvnotec(uint occurrence, MeshDefinition definition, Mesh mesh, Dictionary<uint, Object> entityToObject)
        {
            var materials = ExtractMaterials(occurrence, definition.dressedPolys.length, entityToObject);
            // ExtractMaterials only covers surface subparts, so line and point submeshes get the
            // default materials. They are listed in definition order (polys, lines, then points),
            // the order ReorderSubmeshes starts from, even when a shared mesh is already reordered.
            if (definition.lines.length > 0 ||
                definition.points.length > 0) // Wireframe materials must match the sub-mesh count
            {
                var newMaterials = new Material[mesh.subMeshCount];
                uint id = 0;
                for (var i = 0; i < mesh.subMeshCount; i++)
                {
                    // The topology is inferred from the index, not read from the mesh. Example:
                    // two polys, one line and points with four submeshes give [surface 0, surface
                    // 1, line default, point default].
                    var mt = i < definition.dressedPolys.length ? MeshTopology.Triangles : i < definition.dressedPolys.length + definition.lines.length ? MeshTopology.Lines : MeshTopology.Points;
                    switch (mt)
                    {
                        case MeshTopology.Lines:
                        case MeshTopology.LineStrip:
                            newMaterials[i] = LineMaterialDefault;
                            break;
                        case MeshTopology.Points:
                            newMaterials[i] = PointMaterialDefault;
                            break;
                        case MeshTopology.Triangles:
                        case MeshTopology.Quads:
                            newMaterials[i] = materials[id];
                            id++;
                            break;
                        default:
                            continue;
                    }
                }

                materials = newMaterials;
            }

            return materials;
        }

        /// <summary>
        /// Reads the material id of each surface subpart 0 to subMeshCount − 1 and converts them
        /// all in one call.
        /// </summary>
        private Material[] ExtractMaterials(uint occurrence, int subMeshCount, Dictionary<uint, Object> entityToObject)
        {
            var materials = new MaterialList(subMeshCount);

            for (int i = 0; i < subMeshCount; i++)
            {
                materials[i] = api.Scene.GetSubpartMaterial(occurrence, (uint)i);
            }

            return Conversions.ToUnity(materials, api, entityToObject, overrideShader, _specular);
        }
        
        // Return true if the property exists
        private bool TryGetProperty(uint entity, string property, out string value)
        {
            // The value is empty on both false paths. Existence is checked first so GetProperty is
            // only called on an existing entity that has the property.
            value = "";

            if (!Core.EntityExists(entity))
                return false;

            if (!Core.HasProperty(entity, property))
                return false;

            value = Core.GetProperty(entity, property);

            return true;
        }

        #endregion
    }
}
