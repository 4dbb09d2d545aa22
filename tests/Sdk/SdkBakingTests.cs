/*
 * Converts parts built by SdkHost's Part and Paint helpers through SceneConverter, then reads back
 * the material and image definitions stored in the API to check the baked maps and their sizes. It
 * also runs ImpostorGenerator on small hierarchies and checks the impostor's mesh, material
 * properties, collected assets and progress events. All conversions in a test share one API
 * instance, so ids returned by one call can be looked up through the same object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Evnotec.API;
using UnityEngine.Evnotec.Material;
using UnityEngine.Evnotec.UnitySDK;
using Xunit;

/// <summary>
/// The material baker is internal to the SDK: it runs when SceneConverter.ToEvnotec syncs
/// materials, and its maps reach the engine as images.
/// </summary>
public class SdkBakingTests : SdkHost
{
    readonly EvnotecAPI api = new EvnotecAPI();

    /// <summary>
    /// Gets the material on subpart 0 of an occurrence, passing it as a one-item MaterialList and
    /// taking the first definition.
    /// </summary>
    MaterialDefinition SentMaterial(uint occurrence) =>
        api.Material.GetMaterialDefinitions(new MaterialList(new[] { api.Scene.GetSubpartMaterial(occurrence, 0) }))[0];

    ImageDefinition Image(MaterialTexture texture) => api.Material.GetImageDefinition(texture.image);

    [Fact]
    public void K4_MaterialBakesToEveryMapAtItsTextureSize()
    {
        // A 64 by 32 texture gives square 64 by 64 maps: the bake size is the largest texture
        // side.
        var cube = Part(PrimitiveType.Cube, "Cube", null, Vector3.zero, Paint("Painted", Color.red, new Texture2D(64, 32)));

        uint id = new SceneConverter { api = api }.ToEvnotec(cube, true, MaterialSyncType.SyncMeshMaterial);

        var sent = SentMaterial(id);
        Assert.Equal("Painted", sent.name);
        var maps = new[] { sent.albedo.texture, sent.normal.texture, sent.emissive.texture, sent.ao.texture, sent.roughness.texture, sent.metallic.texture, sent.opacity.texture };
        // Seven maps are expected, in this order, each sent as its own named image.
        Assert.Equal(new[] { "Albedo", "Normal", "Emissive", "AmbientOcclusion", "Roughness", "Metal", "Opacity" }, maps.Select(m => Image(m).name));
        Assert.All(maps, m => Assert.Equal((64, 64), (Image(m).width, Image(m).height)));
    }

    [Fact]
    public void BakingResolutionIsTheLargestTextureSideAtLeastTwoUnlessGiven_AndANullMaterialIsSentEmpty()
    {
        var root = new GameObject("Root");
        var material = Paint("Two textures", Color.white, new Texture2D(8, 4));
        // The albedo is 8 by 4 and the normal map 2 by 16, so the largest side over all textures
        // is 16.
        material.SetTexture("_BumpMap", new Texture2D(2, 16));
        var two = Part(PrimitiveType.Cube, "Two", root.transform, Vector3.zero, material);
        var none = Part(PrimitiveType.Cube, "None", root.transform, Vector3.zero, Paint("No texture", Color.white));
        var tiny = Part(PrimitiveType.Cube, "Tiny", root.transform, Vector3.zero, Paint("1x1", Color.white, new Texture2D(1, 1)));
        var empty = Part(PrimitiveType.Cube, "Empty", root.transform, Vector3.zero);
        // A null slot must be sent as material id 0 and come back from ToUnity as a null slot.
        empty.GetComponent<MeshRenderer>().sharedMaterials = new Material[] { null };
        var converter = new SceneConverter { api = api };
        var ids = new Dictionary<GameObject, uint>();

        // This overload fills ids with the occurrence of every converted object, including the
        // root.
        converter.ToEvnotec(root, true, MaterialSyncType.SyncMeshMaterial, 0, ids);

        Assert.Equal(16, Image(SentMaterial(ids[two]).albedo.texture).width);
        // Without textures, or with a 1 by 1 texture, the size is raised to the minimum of 2.
        Assert.Equal(2, Image(SentMaterial(ids[none]).albedo.texture).width);
        Assert.Equal(2, Image(SentMaterial(ids[tiny]).albedo.texture).width);
        Assert.Equal(0u, api.Scene.GetSubpartMaterial(ids[empty], 0));
        var back = converter.ToUnity(ids[root]).transform.Cast<Transform>().Single(t => t.name == "Empty");
        Assert.Equal(new Material[] { null }, back.GetComponent<MeshRenderer>().sharedMaterials);

        // A given fetcherResolution overrides the computed 16.
        var given = new SceneConverter { api = api, fetcherResolution = 32 };
        uint again = given.ToEvnotec(two, true, MaterialSyncType.SyncMeshMaterial);
        Assert.Equal(32, Image(SentMaterial(again).normal.texture).height);
    }

    [Fact]
    public void K5_ImpostorHasQuadAtlasMaterialTexturesAndReportsProgress()
    {
        var tree = new GameObject("Tree");
        Part(PrimitiveType.Cube, "Trunk", tree.transform, new Vector3(0f, 0.5f, 0f), Paint("Bark", Color.gray));
        var progress = new List<float>();
        // Progress must start at 0, end at 1 and never go down.
        ImpostorGenerator.progressReporter.progressEvent.AddListener(s => progress.Add(s.Percentage));
        var assets = new List<Object>();

        // Atlas size 32 and 4 frames, with no mesh given, so a quad is generated (4 vertices, 6
        // indices). The impostor takes the root's name plus "_Impostor" and sits at the trunk's
        // centre. Five textures and two more assets are collected.
        var impostor = ImpostorGenerator.Run(tree, ImpostorGenerator.Type.Octahedron, 32, 4, null, assets);

        Assert.Equal("Tree_Impostor", impostor.name);
        Near(new Vector3(0f, 0.5f, 0f), impostor.transform.position);
        var mesh = impostor.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal((4, 6), (mesh.vertexCount, mesh.triangles.Length));
        var material = impostor.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal("Shader Graphs/ImpostorGraph", material.shader.name);
        var textures = new[] { "_ImpostorAlbedoOcclusion", "_ImpostorMetallicSmoothness", "_ImpostorNormals", "_ImpostorEmission", "_ImpostorDepth" }.Select(p => material.GetTexture(p)).ToArray();
        Assert.All(textures, t => Assert.Equal((32, 32), (t.width, t.height)));
        Assert.Equal(4f, material.GetFloat("_ImpostorFramesCount"));
        Assert.InRange(material.GetFloat("_OctahedronDiameter"), 1f, 1.75f); // a unit cube seen from any side
        Assert.Equal(1f, material.GetFloat("_FullOcta"));
        Assert.Equal(textures.Length + 2, assets.Count);
        Assert.Equal(0f, progress.First());
        Assert.Equal(1f, progress.Last());
        Assert.Equal(progress.OrderBy(p => p), progress);

        var custom = new Mesh();
        // A supplied mesh is used as is; hemi-octahedron mode gives _FullOcta 0, and _PreciseMesh
        // is 1.
        var hemi = ImpostorGenerator.Run(tree, ImpostorGenerator.Type.HemiOctahedron, 16, 2, custom);
        Assert.Same(custom, hemi.GetComponent<MeshFilter>().sharedMesh);
        var hemiMaterial = hemi.GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal((0f, 1f), (hemiMaterial.GetFloat("_FullOcta"), hemiMaterial.GetFloat("_PreciseMesh")));
    }

    [Fact]
    public void ImpostorUsesOnlyActiveRenderersWithAMesh_NoneGivesAnEmptyImpostor()
    {
        // Mixes a valid cube, a huge inactive cube far away, a renderer without a mesh, and a
        // skinned renderer sharing the cube mesh. The diameter and centre match the unit cube
        // alone, so the inactive cube is left out.
        var root = new GameObject("Mixed");
        var valid = Part(PrimitiveType.Cube, "Valid", root.transform, Vector3.zero);
        var hidden = Part(PrimitiveType.Cube, "Hidden", root.transform, new Vector3(500f, 0f, 0f));
        hidden.transform.localScale = Vector3.one * 100f;
        hidden.SetActive(false);
        new GameObject("No mesh", typeof(MeshFilter), typeof(MeshRenderer)).transform.SetParent(root.transform);
        var skin = new GameObject("Skinned").AddComponent<SkinnedMeshRenderer>();
        skin.sharedMesh = valid.GetComponent<MeshFilter>().sharedMesh;
        skin.transform.SetParent(root.transform);

        var impostor = ImpostorGenerator.Run(root, ImpostorGenerator.Type.Octahedron, 16, 2);
        Assert.InRange(impostor.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_OctahedronDiameter"), 1f, 1.75f);
        Near(Vector3.zero, impostor.transform.position);

        // Only the inactive cube and the meshless renderer remain, so the result is a bare
        // "Impostor" object with no mesh filter or renderer.
        Object.DestroyImmediate(valid);
        Object.DestroyImmediate(skin.gameObject);
        var empty = ImpostorGenerator.Run(root, ImpostorGenerator.Type.Octahedron, 16, 2);
        Assert.Equal("Impostor", empty.name);
        Assert.Null(empty.GetComponent<MeshFilter>());
        Assert.Null(empty.GetComponent<MeshRenderer>());
    }
}
