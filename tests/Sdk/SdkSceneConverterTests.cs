/*
 * Round-trip tests for SceneConverter: ToEvnotec sends a GameObject tree into the engine scene
 * through an EvnotecAPI, and ToUnity rebuilds GameObjects from an occurrence id. The fixture
 * builds Assembly holding a Cube, which has an empty Pin child, metadata and a red material, plus
 * a blue Sphere, with a root offset and yaw so world and local poses differ. The tests read the
 * engine through the same api to check hierarchy, names, matrices, meshes, submesh topology,
 * materials, metadata, scale factor, skinned bones, naming of unnamed nodes and a deleted root.
 * The converter remembers what it has sent until Reset, and several tests depend on that.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Evnotec.API;
using UnityEngine.Evnotec.Scene;
using UnityEngine.Evnotec.UnitySDK;
using UnityEngine.Evnotec.UnitySDK.Components;
using Xunit;

public class SdkSceneConverterTests : SdkHost
{
    /// <summary>
    /// One api instance is shared by the converter and the assertions, so the tests read back
    /// exactly what the converter wrote.
    /// </summary>
    readonly EvnotecAPI api = new EvnotecAPI();
    readonly SceneConverter converter;
    readonly GameObject root, cube, pin, sphere;

    public SdkSceneConverterTests()
    {
        converter = new SceneConverter { api = api };
        // Assembly { Cube { Pin }, Sphere }
        root = new GameObject("Assembly");
        // The root has a non-zero position and a 90° yaw, so its world matrix can be told apart
        // from an identity local one.
        root.transform.position = new Vector3(1f, 0f, 2f);
        root.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        cube = Part(PrimitiveType.Cube, "Cube", root.transform, new Vector3(0f, 0.5f, 0f), Paint("Red", new Color(0.8f, 0.1f, 0.1f, 1f)));
        // The Cube gets a rotation and a non-uniform scale (2,1,3), so every TRS component of its
        // local matrix is tested.
        cube.transform.localRotation = Quaternion.Euler(0f, 45f, 0f);
        cube.transform.localScale = new Vector3(2f, 1f, 3f);
        // Names and values pair by index: PartNumber=C-100, Supplier=Acme.
        cube.AddComponent<Metadata>().setProperties(new Metadata.Properties(new[] { "PartNumber", "Supplier" }, new[] { "C-100", "Acme" }));
        // Pin is a bare GameObject with no mesh, which lets K1 check that no Mesh component is
        // created for it.
        pin = new GameObject("Pin");
        pin.transform.SetParent(cube.transform, false);
        pin.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        sphere = Part(PrimitiveType.Sphere, "Sphere", root.transform, new Vector3(-1f, 0f, 0.5f), Paint("Blue", new Color(0.1f, 0.2f, 0.9f, 1f)));
    }

    [Fact]
    public void K1_ToEvnotecSendsHierarchyAndReturnsSameIdAgain()
    {
        var ids = new Dictionary<GameObject, uint>();
        // The ids dictionary receives one occurrence id per GameObject sent, and the assertions
        // below look ids up in it.
        uint id = converter.ToEvnotec(root, true, MaterialSyncType.SyncNone, 0, ids);

        var scene = api.Scene;
        // The sent root becomes the single child of the engine scene's root.
        Assert.Equal(new[] { id }, scene.GetChildren(scene.GetRoot()).list);
        // Child order in the engine follows the transform sibling order, Cube before Sphere.
        Assert.Equal(new[] { ids[cube], ids[sphere] }, scene.GetChildren(id).list);
        Assert.Equal(new[] { ids[pin] }, scene.GetChildren(ids[cube]).list);
        // Each occurrence's Name property matches its GameObject's name, checked for all four
        // objects.
        foreach (var (go, occurrence) in ids) Assert.Equal(go.name, api.Core.GetProperty(occurrence, "Name"));
        // The root carries its world pose, the others their local one.
        AssertMatrix(Matrix4x4.TRS(root.transform.position, root.transform.rotation, root.transform.lossyScale), scene.GetLocalMatrix(id).ToUnity());
        // The Cube's matrix is its local TRS, with position (0,0.5,0), a 45° yaw and scale
        // (2,1,3), and not its world pose.
        AssertMatrix(Matrix4x4.TRS(cube.transform.localPosition, cube.transform.localRotation, cube.transform.localScale), scene.GetLocalMatrix(ids[cube]).ToUnity());
        // The mesh is reached as occurrence, then Mesh component, then part mesh, then mesh
        // definition.
        var sent = api.Polygonal.GetMeshDefinition(scene.GetPartMesh(scene.GetComponent(ids[cube], ComponentType.Mesh)));
        var mesh = cube.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(mesh.vertexCount, sent.vertices.length);
        // Triangle indices are compared element by element, so both order and winding must survive
        // the send.
        Assert.Equal(mesh.triangles, sent.triangles.list);
        Assert.False(scene.HasComponent(ids[pin], ComponentType.Mesh));
        // Reads the definition for the Cube's single Metadata component and takes its _base
        // property list.
        var metadata = scene.GetMetadatasDefinitions(new MetadataList(new[] { scene.GetComponent(ids[cube], ComponentType.Metadata) }))[0]._base.list;
        Assert.Equal(new[] { "PartNumber=C-100", "Supplier=Acme" }, metadata.Select(p => p.name + "=" + p.value));

        // Not sent again, alone or in a list, until Reset.
        Assert.Equal(id, converter.ToEvnotec(root));
        // The list overload answers by position and gives 0 for a null entry, while the Cube gets
        // its cached id.
        Assert.Equal(new[] { ids[cube], 0u }, converter.ToEvnotec(new[] { cube, null }));
        // The engine root still has one child, so the repeated calls created nothing.
        Assert.Single(scene.GetChildren(scene.GetRoot()).list);
        // After Reset the converter no longer recognises root, so the next call makes a second
        // occurrence under the engine root.
        converter.Reset();
        Assert.NotEqual(id, converter.ToEvnotec(root));
        Assert.Equal(2, scene.GetChildren(scene.GetRoot()).length);
    }

    [Fact]
    public void K2_ToUnityRebuildsNamesTransformsMeshesMaterialsAndMetadata()
    {
        // SyncMeshMaterial is used here so the materials can be compared by identity further down.
        uint id = converter.ToEvnotec(root, true, MaterialSyncType.SyncMeshMaterial);
        var rebuilt = converter.ToUnity(id);

        // GetComponentsInChildren lists nodes depth-first with the root first, so index i pairs
        // the same node in both trees once the names match.
        var before = root.GetComponentsInChildren<Transform>();
        var after = rebuilt.GetComponentsInChildren<Transform>();
        Assert.Equal(before.Select(t => t.name), after.Select(t => t.name));
        for (int i = 0; i < before.Length; i++)
        {
            Near(before[i].position, after[i].position);
            // Rotations are compared by angle, within 0.01°.
            Assert.True(Quaternion.Angle(before[i].rotation, after[i].rotation) < 0.01f, before[i].name);
            Near(before[i].lossyScale, after[i].lossyScale);
            // Only the Cube and the Sphere have a MeshFilter, so the root and Pin stop after the
            // pose checks.
            if (!before[i].TryGetComponent<MeshFilter>(out var filter)) continue;
            var (sentMesh, gotMesh) = (filter.sharedMesh, after[i].GetComponent<MeshFilter>().sharedMesh);
            Assert.Equal(sentMesh.vertexCount, gotMesh.vertexCount);
            Assert.Equal(sentMesh.subMeshCount, gotMesh.subMeshCount);
            for (int s = 0; s < sentMesh.subMeshCount; s++) Assert.Equal(sentMesh.GetIndices(s), gotMesh.GetIndices(s));
            // With materials synced, the original materials come back.
            var material = after[i].GetComponent<MeshRenderer>().sharedMaterial;
            // Assert.Same requires the very same Material instance, not an equal copy.
            Assert.Same(before[i].GetComponent<MeshRenderer>().sharedMaterial, material);
            Assert.Equal(before[i].name == "Cube" ? new Color(0.8f, 0.1f, 0.1f, 1f) : new Color(0.1f, 0.2f, 0.9f, 1f), material.color);
        }
        // Single also asserts that exactly one node is named Cube.
        var properties = after.Single(t => t.name == "Cube").GetComponent<Metadata>().getPropertiesNative();
        Assert.Equal(new[] { "PartNumber", "Supplier" }, properties.names);
        Assert.Equal(new[] { "C-100", "Acme" }, properties.values);
    }

    [Fact]
    public void ToUnity_ScaleFactorScalesTranslationsAndVerticesButNotRotationsOrScales()
    {
        // Millimetres in the engine, metres back: 0.001.
        var part = Part(PrimitiveType.Cube, "Part", root.transform, new Vector3(0f, 2000f, 500f));
        part.transform.localRotation = Quaternion.Euler(0f, 30f, 0f);
        part.transform.localScale = new Vector3(2f, 3f, 4f);
        // The root is moved to x=1000 so the scaled root translation is easy to check: 1000 ×
        // 0.001 = 1.
        root.transform.position = new Vector3(1000f, 0f, 0f);
        uint id = converter.ToEvnotec(root);

        // The factor is set after sending and applies on the way back. For example, the local
        // position (0,2000,500) becomes (0,2,0.5).
        converter.scaleFactor = 0.001f;
        var back = converter.ToUnity(id).transform;
        // Casting a Transform enumerates only its direct children.
        var partBack = back.Cast<Transform>().Single(t => t.name == "Part");
        Near(new Vector3(1f, 0f, 0f), back.position);
        Near(new Vector3(0f, 2f, 0.5f), partBack.localPosition);
        Assert.True(Quaternion.Angle(part.transform.localRotation, partBack.localRotation) < 0.01f);
        // The scale (2,3,4) comes back unscaled.
        Near(new Vector3(2f, 3f, 4f), partBack.localScale);
        var sent = part.GetComponent<MeshFilter>().sharedMesh.vertices;
        var got = partBack.GetComponent<MeshFilter>().sharedMesh.vertices;
        // The tolerance is tighter here because the vertices shrink: a cube corner at 0.5 becomes
        // 0.0005.
        for (int i = 0; i < sent.Length; i++) Near(sent[i] * 0.001f, got[i], 1e-7f);
    }

    [Fact]
    public void ToUnity_SubmeshesComeBackInTheirOrderWithTheirTopologyIndicesAndMaterials()
    {
        // Eight vertices: the first four lie near the z=0 face and the last four on the z=1 face.
        var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, Vector3.one, Vector3.forward, new Vector3(1, 0, 1), new Vector3(1, 1, 1), new Vector3(0, 1, 1) } };
        // Three submeshes with different topologies (lines, triangles, quads) test whether order
        // and topology are kept per index.
        mesh.subMeshCount = 3;
        mesh.SetIndices(new[] { 0, 1, 1, 2 }, MeshTopology.Lines, 0);
        mesh.SetIndices(new[] { 0, 1, 2, 0, 2, 3 }, MeshTopology.Triangles, 1);
        mesh.SetIndices(new[] { 4, 5, 6, 7 }, MeshTopology.Quads, 2);
        // Two panels share the mesh, so the second reuses the mesh rebuilt for the first.
        var panels = new GameObject("Panels");
        // One material per submesh, matched by index.
        var materials = new[] { Paint("Wire", Color.black), Paint("Face", Color.red), Paint("Back", Color.blue) };
        for (int i = 0; i < 2; i++)
        {
            // The GameObject constructor adds the listed components, so the filter and renderer
            // exist before they are assigned.
            var go = new GameObject("Panel", typeof(MeshFilter), typeof(MeshRenderer));
            go.transform.SetParent(panels.transform);
            go.GetComponent<MeshFilter>().sharedMesh = mesh;
            go.GetComponent<MeshRenderer>().sharedMaterials = materials;
        }

        // ToEvnotec returns the Panels occurrence, and ToUnity rebuilds it at once.
        var back = converter.ToUnity(converter.ToEvnotec(panels, true, MaterialSyncType.SyncMeshMaterial));

        foreach (Transform panel in back.transform)
        {
            var got = panel.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(3, got.subMeshCount);
            for (int s = 0; s < 3; s++)
            {
                Assert.Equal(mesh.GetTopology(s), got.GetTopology(s));
                Assert.Equal(mesh.GetIndices(s), got.GetIndices(s));
            }
            // The arrays are compared element by element, so the material order must match the
            // submesh order.
            Assert.Equal(materials, panel.GetComponent<MeshRenderer>().sharedMaterials);
        }
        // Sharing one mesh still yields two Panel children.
        Assert.Equal(2, back.transform.childCount);

        // Unsynced materials come from the engine: the line submesh gets the default line material.
        converter.Reset();
        // Reset makes the default-argument call send the tree again, this time without synced
        // materials.
        foreach (Transform panel in converter.ToUnity(converter.ToEvnotec(panels)).transform)
        {
            var got = panel.GetComponent<MeshFilter>().sharedMesh;
            var gotMaterials = panel.GetComponent<MeshRenderer>().sharedMaterials;
            for (int s = 0; s < 3; s++)
                Assert.Equal(got.GetTopology(s) == MeshTopology.Lines, gotMaterials[s] == converter.LineMaterialDefault);
        }
    }

    [Fact]
    public void SkinnedRenderersSharingAMeshWithOtherBonesKeepTheirOwnBones()
    {
        var rig = new GameObject("Rig");
        // Both skins share the Cube's mesh but get different bones, which tests that rebuilding
        // one mesh does not merge their bone lists.
        var mesh = cube.GetComponent<MeshFilter>().sharedMesh;
        for (int i = 0; i < 2; i++)
        {
            var bone = new GameObject("Bone" + i).transform;
            bone.SetParent(rig.transform);
            var skin = new GameObject("Skin" + i).AddComponent<SkinnedMeshRenderer>();
            skin.transform.SetParent(rig.transform);
            skin.sharedMesh = mesh;
            skin.sharedMaterial = cube.GetComponent<MeshRenderer>().sharedMaterial;
            skin.bones = new[] { bone };
        }

        var back = converter.ToUnity(converter.ToEvnotec(rig)).transform;

        for (int i = 0; i < 2; i++)
            Assert.Equal("Bone" + i, back.Find("Skin" + i).GetComponent<SkinnedMeshRenderer>().bones.Single().name);
    }

    [Fact]
    public void ToUnity_NamesUnnamedOccurrencesBySiblingIndex()
    {
        // The frame and two of its three children have empty names.
        var frame = new GameObject("");
        foreach (var name in new[] { "Left", "", "" }) new GameObject(name).transform.SetParent(frame.transform);

        var back = converter.ToUnity(converter.ToEvnotec(frame));

        // The unnamed root is named by its index among the engine root's children.
        Assert.Equal("0", back.name); // the first child of the engine's root
        // Left keeps its name, and the unnamed siblings take their sibling index as the name.
        Assert.Equal(new[] { "Left", "1", "2" }, back.transform.Cast<Transform>().Select(t => t.name));
    }

    [Fact]
    public void ToUnity_MissingRootReturnsNullAndBuildsNothing()
    {
        uint gone = converter.ToEvnotec(root);
        // The occurrence is deleted in the engine while the converter still holds its id.
        api.Scene.DeleteOccurrences(new OccurrenceList(new[] { gone }));
        // Passing true also counts inactive objects, so any object ToUnity might create would show
        // up.
        int objects = Object.FindObjectsOfType<GameObject>(true).Length;

        Assert.Null(converter.ToUnity(gone));
        // An unchanged count shows that no GameObject was created before the null return.
        Assert.Equal(objects, Object.FindObjectsOfType<GameObject>(true).Length);
    }

    static void AssertMatrix(Matrix4x4 expected, Matrix4x4 actual)
    {
        // The Matrix4x4 indexer covers elements 0 to 15, and each must be within 1e-5.
        for (int i = 0; i < 16; i++) Assert.True(Mathf.Abs(expected[i] - actual[i]) < 1e-5f, $"element {i}: expected {expected[i]}, got {actual[i]}");
    }
}
