/*
 * Tests for TreeModelHandle, which builds live GameObjects carrying OccurrenceSync from the engine
 * scene and pushes edits back when EngineHost runs a frame. The fixture sends Assembly { Cube {
 * Pin }, Sphere } through a SceneConverter that is used only for this, records each occurrence id
 * in ids, and points a handle at the same api. Live looks up the generated object for a source
 * GameObject through the tree model. The tests cover edits pushed each frame, occurrences made on
 * demand and held by references until the last one goes, depth-limited generation, and generation
 * from a non-root occurrence.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Evnotec.API;
using UnityEngine.Evnotec.Scene;
using UnityEngine.Evnotec.UnitySDK;
using Xunit;

public class SdkTreeTests : SdkHost
{
    readonly EvnotecAPI api = new EvnotecAPI();
    /// <summary>
    /// Filled by ToEvnotec, this maps each source GameObject to its engine occurrence id, so the
    /// source objects serve as keys for the live ones.
    /// </summary>
    readonly Dictionary<GameObject, uint> ids = new Dictionary<GameObject, uint>();
    readonly GameObject assembly, cube, pin, sphere;
    readonly TreeModelHandle handle;

    public SdkTreeTests()
    {
        // The engine scene: Root { Assembly { Cube { Pin }, Sphere } }.
        assembly = new GameObject("Assembly");
        cube = Part(PrimitiveType.Cube, "Cube", assembly.transform, new Vector3(0f, 1f, 0f));
        pin = new GameObject("Pin");
        pin.transform.SetParent(cube.transform, false);
        pin.transform.localPosition = new Vector3(0.5f, 0f, 0f);
        sphere = Part(PrimitiveType.Sphere, "Sphere", assembly.transform, new Vector3(2f, 0f, 0f));
        new SceneConverter { api = api }.ToEvnotec(assembly, true, MaterialSyncType.SyncNone, 0, ids);
        handle = new GameObject("Handle").AddComponent<TreeModelHandle>();
        // The API is set here, before any GenerateHierarchy call in the tests.
        handle.API = api;
    }

    OccurrenceSync Live(GameObject sent) => handle.GetTreeModel().OccurrencesById[ids[sent]].Occurrence;

    [Fact]
    public void K3_GeneratedObjectsPushMovesParentsVisibilityAndDeletionsOnUpdate()
    {
        // With no arguments the full tree is generated, and the handle takes the engine root's
        // name, Root.
        handle.GenerateHierarchy();

        Assert.Equal("Root", handle.name);
        Assert.Equal("Pin", Live(pin).name);
        Assert.Same(Live(cube).transform, Live(pin).transform.parent);
        // Assembly sits directly under the handle, which stands for the engine root.
        Assert.Same(handle.transform, Live(assembly).transform.parent);
        Near(new Vector3(0.5f, 0f, 0f), Live(pin).transform.localPosition);

        // A move, a reparent and a hide are made first, then a single Frame pushes all three to
        // the engine.
        Live(cube).transform.localPosition = new Vector3(0f, 3f, 0f);
        Live(pin).transform.SetParent(Live(sphere).transform, false);
        Live(sphere).gameObject.SetActive(false);
        EngineHost.Frame();
        var matrix = api.Scene.GetLocalMatrix(ids[cube]).ToUnity();
        // Column 3 of the matrix holds the translation, (0,3,0).
        Near(new Vector3(0f, 3f, 0f), matrix.GetColumn(3));
        Assert.Equal("Pin", api.Core.GetProperty(ids[pin], "Name"));
        Assert.Equal(ids[sphere], api.Scene.GetParent(ids[pin]));
        // Visibility is read back from the engine as the string False or True.
        Assert.Equal("False", api.Core.GetProperty(ids[sphere], "Visible"));
        Live(sphere).gameObject.SetActive(true);
        EngineHost.Frame();
        Assert.Equal("True", api.Core.GetProperty(ids[sphere], "Visible"));

        // Dragged under an object that is no occurrence, a non-root node goes back where it was.
        var stray = new GameObject("Stray");
        // SetParent with true keeps Pin's world position, so its local position changes under the
        // stray at x=5.
        stray.transform.position = new Vector3(5f, 0f, 0f);
        Live(pin).transform.SetParent(stray.transform, true);
        EngineHost.Frame();
        // After the frame Pin is back under the Sphere with its local (0.5,0,0), and the engine
        // matrix still has that translation.
        Assert.Same(Live(sphere).transform, Live(pin).transform.parent);
        Near(new Vector3(0.5f, 0f, 0f), Live(pin).transform.localPosition);
        Near(new Vector3(0.5f, 0f, 0f), api.Scene.GetLocalMatrix(ids[pin]).ToUnity().GetColumn(3));

        // A destroyed object goes at the end of its frame; the next Update deletes its occurrence.
        var model = handle.GetTreeModel();
        // Destroy is deferred, so two frames are run: the first ends the object, and the second's
        // Update deletes the occurrence.
        Object.Destroy(Live(cube).gameObject);
        EngineHost.RunFrames(2);
        Assert.False(api.Core.EntityExists(ids[cube]));
        Assert.False(model.OccurrencesById.ContainsKey(ids[cube]));
        // Pin was moved under the Sphere earlier, so deleting the Cube's occurrence leaves Pin in
        // the engine.
        Assert.True(api.Core.EntityExists(ids[pin])); // it had moved under the sphere
    }

    [Fact]
    public void TemporaryOccurrencesAreDroppedAtTheLastReferenceAndKeptInTheEngine()
    {
        // Depth 2 generates the root and Assembly only; Pin is instantiated on request, its
        // missing parent Cube with it, both temporary.
        handle.GenerateHierarchy(api.Scene.GetRoot(), 2);
        var model = handle.GetTreeModel();
        Assert.False(model.OccurrencesById.ContainsKey(ids[cube]));
        // At depth 2 Assembly is generated with no child objects.
        Assert.Equal(0, Live(assembly).transform.childCount);

        var pinHandle = model.GetOccurrenceHandle(ids[pin]);
        // Two Instantiate calls return two references to one live object, as the Assert.Same below
        // checks.
        var first = pinHandle.Instantiate(model);
        var second = pinHandle.Instantiate(model);
        var livePin = first.Occurrence;
        // Instantiating Pin also created its missing parent Cube under Assembly.
        var liveCube = livePin.transform.parent.GetComponent<OccurrenceSync>();
        Assert.Same(livePin, second.Occurrence);
        Assert.True(livePin.IsTemporary && liveCube.IsTemporary);
        Assert.Same(Live(assembly).transform, liveCube.transform.parent);

        // With the second reference still alive, both temporary objects survive removing the first
        // reference and running a frame.
        Object.DestroyImmediate(first);
        EngineHost.Frame();
        Assert.True(livePin != null && liveCube != null);
        Object.DestroyImmediate(second);
        // Removing the last reference destroys Pin and Cube at once; Unity's == treats destroyed
        // objects as null.
        Assert.True(livePin == null && liveCube == null);
        EngineHost.Frame();
        // After the frame both ids are gone from the model, while the engine still has the
        // entities.
        Assert.False(model.OccurrencesById.ContainsKey(ids[pin]) || model.OccurrencesById.ContainsKey(ids[cube]));
        Assert.True(api.Core.EntityExists(ids[pin]) && api.Core.EntityExists(ids[cube]));
        Assert.True(Live(assembly) != null); // generated objects are permanent

        // Made permanent, an occurrence outlives its references until it is temporary again.
        var again = model.GetOccurrenceHandle(ids[pin]).Instantiate(model);
        livePin = again.Occurrence;
        // Marked permanent, Pin survives losing its only reference.
        livePin.SetTemporary(false);
        Object.DestroyImmediate(again);
        EngineHost.Frame();
        Assert.True(livePin != null);
        // Made temporary again while it has no references, it is destroyed at once.
        livePin.SetTemporary(true);
        Assert.True(livePin == null);
    }

    [Fact]
    public void ATemporarySubtreeMovedToAnotherParentKeepsBothAliveUntilTheirLastReference()
    {
        // Depth 1: Assembly, Cube and Sphere come temporary with the instantiated Pin and Sphere.
        handle.GenerateHierarchy(api.Scene.GetRoot(), 1);
        var model = handle.GetTreeModel();
        var pinRef = model.GetOccurrenceHandle(ids[pin]).Instantiate(model);
        var sphereRef = model.GetOccurrenceHandle(ids[sphere]).Instantiate(model);
        // Cube and Assembly came with Pin as temporary parents, so Live can find them.
        var (livePin, liveSphere, liveCube, liveAssembly) = (pinRef.Occurrence, sphereRef.Occurrence, Live(cube), Live(assembly));

        // Moving Cube under Sphere is pushed to the engine on the next frame.
        liveCube.transform.SetParent(liveSphere.transform, false);
        EngineHost.Frame();
        Assert.True(liveAssembly != null && liveSphere != null && livePin != null);
        Assert.Equal(ids[sphere], api.Scene.GetParent(ids[cube]));

        Object.DestroyImmediate(pinRef);
        // Dropping Pin's reference ends Pin and the Cube above it, but Sphere stays alive because
        // its own reference remains.
        Assert.True(livePin == null && liveCube == null && liveSphere != null);
        Object.DestroyImmediate(sphereRef);
        // The last reference gone, Sphere and Assembly are destroyed too.
        Assert.True(liveSphere == null && liveAssembly == null);
    }

    [Fact]
    public void HandlesInstantiateBelowAModelRootUnderTheSceneRoot_AndAMissingOccurrenceGivesNull()
    {
        // Generation starts from Assembly, so the handle stands for it and Cube is placed directly
        // under the handle.
        handle.GenerateHierarchy(ids[assembly], 1);
        var model = handle.GetTreeModel();

        var pinRef = model.GetOccurrenceHandle(ids[pin]).Instantiate(model);
        Assert.Same(Live(cube).transform, pinRef.Occurrence.transform.parent);
        Assert.Same(handle.transform, Live(cube).transform.parent);

        var sphereHandle = model.GetOccurrenceHandle(ids[sphere]);
        // The handle is taken before the occurrence is deleted, and Instantiate then returns null
        // instead of an object.
        api.Scene.DeleteOccurrences(new OccurrenceList(new[] { ids[sphere] }));
        Assert.Null(sphereHandle.Instantiate(model));
    }
}
