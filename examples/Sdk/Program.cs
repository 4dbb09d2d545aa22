// The SDK's short example: builds a small hierarchy in the engine, then runs the SDK's main calls
// on it and prints what comes back. Run: dotnet run --project examples/Sdk
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Evnotec.API;
using UnityEngine.Evnotec.Material;
using UnityEngine.Evnotec.Scene;
using UnityEngine.Evnotec.UnitySDK;
using UnityEngine.Evnotec.UnitySDK.Components;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

// Sets the invariant culture so every interpolated float prints with a dot, then builds a small
// hierarchy in millimetres and passes it through the SDK. ToEvnotec fills `sent` with the engine
// occurrence id of each GameObject it sends, and the later sections use those ids to query the
// API, compare the rebuilt objects or find live objects. Later sections depend on state left by
// earlier ones: the converter's scaleFactor, the occurrences in the api's one scene, and the
// render pipeline, which is set only at the end. Edits of live objects show in the engine only
// after EngineHost.Frame calls.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
EngineHost.Reset();
// The bake's uniform-map check runs on a compute shader the host supplies (an asset in the engine).
Conversions.SetBakeComputeShader(new ComputeShader());

// ---- The hierarchy: Assembly { Cube { Pin }, Sphere }, lengths in millimetres.
var checker = new Texture2D(64, 32) { name = "Checker" };
// Each 8x8 pixel block alternates colour, giving 8 by 4 squares; for example, pixel (9, 0) gives 1
// + 0 = 1, which is odd, so it is gray.
for (int y = 0; y < 32; y++)
    for (int x = 0; x < 64; x++)
        checker.SetPixel(x, y, (x / 8 + y / 8) % 2 == 0 ? Color.white : Color.gray);
// Unity applies SetPixel changes to the texture only after Apply.
checker.Apply();
// Painted carries the 64x32 texture and Chrome has none; the MaterialBaker section compares the
// map sizes that result.
var painted = new Material(Shader.Find("Standard")) { name = "Painted", color = new Color(0.8f, 0.3f, 0.2f, 1f), mainTexture = checker };
var chrome = new Material(Shader.Find("Standard")) { name = "Chrome", color = new Color(0.6f, 0.6f, 0.7f, 1f) };

var assembly = new GameObject("Assembly");
// With no rotation or scale on Assembly, the sent world positions are Cube (1000, 500, 0) and
// Sphere (700, 0, 250); PrintObject later prints them beside the rebuilt ones.
assembly.transform.position = new Vector3(1000f, 0f, 0f);
var cube = Primitive(PrimitiveType.Cube, "Cube", assembly.transform, new Vector3(0f, 500f, 0f), 45f, painted);
cube.transform.localScale = new Vector3(200f, 200f, 200f);
// Names and values are paired by index; PrintObject reads them back the same way.
cube.AddComponent<Metadata>().setProperties(new Metadata.Properties(new[] { "PartNumber", "Supplier" }, new[] { "C-100", "Acme" }));
var pin = new GameObject("Pin");
pin.transform.SetParent(cube.transform, false);
// The local point (0, 0.5, 0) scaled by 200 is 100 mm up, and the yaw about y leaves it vertical,
// so Pin sits at world (1000, 600, 0), on top of the cube, with no mesh.
pin.transform.localPosition = new Vector3(0f, 0.5f, 0f);
var sphere = Primitive(PrimitiveType.Sphere, "Sphere", assembly.transform, new Vector3(-300f, 0f, 250f), 0f, chrome);
sphere.transform.localScale = new Vector3(150f, 150f, 150f);

// ---- Send the hierarchy to the processing engine.
Title("SceneConverter.ToEvnotec");
var api = new EvnotecAPI();
var converter = new SceneConverter { api = api };
var sent = new Dictionary<GameObject, uint>();
// Later lookups sent[cube], sent[sphere] and sent[pin] throw KeyNotFoundException unless this call
// has added each of those objects.
uint rootId = converter.ToEvnotec(assembly, true, MaterialSyncType.SyncMeshMaterial, 0, sent);
foreach (var (go, id) in sent)
{
    // An id of 0 is treated as no mesh component, which is how Pin prints "no mesh".
    var part = api.Scene.GetComponent(id, ComponentType.Mesh, true);
    var mesh = part != 0 ? api.Polygonal.GetMeshDefinition(api.Scene.GetPartMesh(part)) : null;
    // The triangle index list is flat, so its length divided by 3 gives the triangle count.
    Console.WriteLine($"  {go.name,-8} -> occurrence {id,2}: name '{api.Core.GetProperty(id, "Name")}', translation {Translation(api.Scene.GetLocalMatrix(id).ToUnity())}" +
        (mesh != null ? $", mesh {mesh.vertices.length} vertices / {mesh.triangles.length / 3} triangles / {mesh.dressedPolys.length} submesh" : ", no mesh"));
}
// Each call records its MaterialSyncType, and ToUnity rebuilds materials by the last one.
Console.WriteLine($"  sent again: {converter.ToEvnotec(assembly, true, MaterialSyncType.SyncMeshMaterial)} (same id {rootId}); list overload: [{string.Join(", ", converter.ToEvnotec(new[] { cube, null, sphere }, MaterialSyncType.SyncMeshMaterial))}]");

// ---- The material baker runs inside ToEvnotec (SyncMeshMaterial); its maps were sent as images.
Title("MaterialBaker (through ToEvnotec, fetcherResolution -1)");
// This is kept for the specular ToUnityMaterial call in the default-shader section.
uint paintedId = api.Scene.GetSubpartMaterial(sent[cube], 0);
foreach (var (name, occurrence) in new[] { ("Painted", sent[cube]), ("Chrome", sent[sphere]) })
{
    var definition = api.Material.GetMaterialDefinitions(new MaterialList(new[] { api.Scene.GetSubpartMaterial(occurrence, 0) }))[0];
    var maps = new (string, MaterialTexture)[]
    {
        ("albedo", definition.albedo.texture), ("normal", definition.normal.texture), ("emissive", definition.emissive.texture),
        ("metallic", definition.metallic.texture), ("roughness", definition.roughness.texture), ("ao", definition.ao.texture), ("opacity", definition.opacity.texture)
    };
    // An image id of 0 means the map holds a plain value and no image, so no size is printed for
    // it.
    Console.WriteLine($"  {name}: " + string.Join(", ", maps.Select(m => m.Item2.image == 0 ? $"{m.Item1} value"
        : $"{m.Item1} {api.Material.GetImageDefinition(m.Item2.image).width}x{api.Material.GetImageDefinition(m.Item2.image).height}")));
}
Console.WriteLine("  (Painted: largest side of its 64x32 texture; Chrome: no texture, so the minimum 2)");

// ---- Rebuild the sent root from the engine, in metres.
Title("SceneConverter.ToUnity (scaleFactor 0.001)");
// This is set before ToUnity so that the rebuild uses it; the converter keeps it for its later
// calls.
converter.scaleFactor = 0.001f;
var rebuilt = converter.ToUnity(rootId);
// Each rebuilt transform is paired by name with the object that was sent, so PrintObject can show
// the values before and after.
foreach (var t in rebuilt.GetComponentsInChildren<Transform>())
    PrintObject(t, sent.Keys.FirstOrDefault(g => g.name == t.name));
Console.WriteLine($"  missing root: {(converter.ToUnity(9999) == null ? "null" : "an object")}");

// ---- A live tree of the engine scene; edits of the generated objects reach the engine on Update.
Title("TreeModelHandle / OccurrenceSync");
var handle = new GameObject("Handle").AddComponent<TreeModelHandle>();
handle.API = api;
// OccurrencesById is keyed by engine id, so the ids in `sent` lead straight to the generated live
// objects.
handle.GenerateHierarchy(api.Scene.GetRoot(), 3);
var model = handle.GetTreeModel();
Console.WriteLine($"  generated: {string.Join(", ", model.OccurrencesById.Values.Select(w => $"{w.Name}#{w.OccurrenceID}"))}");
var liveCube = model.OccurrencesById[sent[cube]].Occurrence;
var liveSphere = model.OccurrencesById[sent[sphere]].Occurrence;
// The Cube's engine translation is printed after the frame, so a change of 100 on y shows whether
// the move reached the engine.
liveCube.transform.localPosition += new Vector3(0f, 100f, 0f);
liveSphere.gameObject.SetActive(false);
EngineHost.Frame();
Console.WriteLine($"  after moving Cube and hiding Sphere, one frame: Cube translation {Translation(api.Scene.GetLocalMatrix(sent[cube]).ToUnity())}, " +
    $"Sphere Visible={api.Core.GetProperty(sent[sphere], "Visible")}");
// In Unity, Destroy takes effect at the end of the frame, so two frames pass before the engine and
// the model are checked.
Object.Destroy(liveSphere.gameObject);
EngineHost.Frame();
EngineHost.Frame();
Console.WriteLine($"  after destroying Sphere: occurrence {sent[sphere]} exists: {api.Core.EntityExists(sent[sphere])}, in the model: {model.OccurrencesById.ContainsKey(sent[sphere])}");
// Pin lies beyond the generated depth: a handle instantiates it (and its missing parents) on request,
// as temporary objects that live as long as a reference holds them.
var pinHandle = model.GetOccurrenceHandle(sent[pin]);
var first = pinHandle.Instantiate(model);
// Both calls return a reference to the same Pin object; the object lives while either reference
// exists.
var second = pinHandle.Instantiate(model);
var livePin = first.Occurrence;
Console.WriteLine($"  Pin instantiated: '{livePin.name}' temporary={livePin.IsTemporary}, two references");
Object.DestroyImmediate(first);
// Unity's overloaded comparison makes a destroyed object equal null, which is what these alive
// checks rely on.
Console.WriteLine($"  one reference released: Pin alive={livePin != null}");
Object.DestroyImmediate(second);
EngineHost.Frame(); // the released object is destroyed at the end of the frame,
EngineHost.Frame(); // and the next Update forgets it
Console.WriteLine($"  last reference released: Pin alive={livePin != null}, in the model: {model.OccurrencesById.ContainsKey(sent[pin])}, engine occurrence kept: {api.Core.EntityExists(sent[pin])}");

// ---- An impostor of the original hierarchy.
Title("ImpostorGenerator.Run (Octahedron, 64 px, 4x4 frames)");
var progress = new List<float>();
// The reporter is static, so this listener stays attached; the Run on the Empty object below also
// appends to `progress` after it has been printed.
ImpostorGenerator.progressReporter.progressEvent.AddListener(s => progress.Add(s.Percentage));
var assets = new List<Object>();
// Run adds each new asset it creates to `assets`, and the textures line counts them.
var impostor = ImpostorGenerator.Run(assembly, ImpostorGenerator.Type.Octahedron, 64, 4, null, assets);
var impostorMesh = impostor.GetComponent<MeshFilter>().sharedMesh;
var impostorMaterial = impostor.GetComponent<MeshRenderer>().sharedMaterial;
Console.WriteLine($"  '{impostor.name}' at {impostor.transform.position}: mesh {impostorMesh.vertexCount} vertices / {impostorMesh.triangles.Length / 3} triangles, " +
    $"material '{impostorMaterial.shader.name}' diameter {impostorMaterial.GetFloat("_OctahedronDiameter"):0.#} frames {impostorMaterial.GetFloat("_ImpostorFramesCount")}");
Console.WriteLine("  textures: " + string.Join(", ", new[] { "_ImpostorAlbedoOcclusion", "_ImpostorMetallicSmoothness", "_ImpostorNormals", "_ImpostorEmission", "_ImpostorDepth" }
    .Select(p => impostorMaterial.GetTexture(p)).Select(t => $"{t.name} {t.width}x{t.height}")) + $"; {assets.Count} new assets");
Console.WriteLine($"  progress: {progress.Count} reports, {progress.First():0.##} .. {progress.Last():0.##}");
// The Empty object has no renderer; the name of the object that Run returns is printed.
Console.WriteLine($"  nothing to render: '{ImpostorGenerator.Run(new GameObject("Empty")).name}'");

// ---- Custom shader bindings and their serialized form.
Title("CustomMaterialSetup / ShaderConversion");
var setup = ScriptableObject.CreateInstance<CustomMaterialSetup>();
// Maps shaders named Toon to the Standard shader; the PropertyBinding entries below pair each Toon
// property with the Standard property that receives its value.
var toon = setup.AddCustomShaderBinding("Toon", "Standard");
toon.PropertyBinding["_ToonColor"] = "_Color";
toon.PropertyBinding["_ToonRamp"] = "_MainTex";
setup.CloneBinding("Toon", "ToonLit", "Standard (Specular setup)");
setup.SetShaderBinding("Cel", toon.Clone()); // set under another name, the binding moves there
setup.AddCustomShaderBinding("Scratch", "Standard");
// Scratch is added and then removed, so it must be missing from the printed bindings.
setup.RemoveCustomShaderBinding("Scratch");
PrintBindings("  bindings (Toon cloned as ToonLit, then set as Cel; Scratch added and removed)", setup);
// Instantiate serializes and deserializes, as saving and loading the asset does.
PrintBindings("  after a serialization round trip", Object.Instantiate(setup));

// ---- Progress reports reach their listeners.
Title("ProgressReporter");
var reporter = new ProgressReporter();
// With the invariant culture, P0 formats 0.25 as "25 %".
reporter.progressEvent.AddListener(s => Console.WriteLine($"  listener: {s.Percentage:P0} '{s.Description}'"));
reporter.Report(0.25f, "Loading");
reporter.Report(0.75f);

// ---- The default shader for materials the SDK makes.
Title("ShaderUtilities.GetDefaultShader (through the SDK's default materials)");
// No render pipeline is set yet, so both materials take their shader without a pipeline; the final
// true argument gives the specular variant named in the print.
Console.WriteLine($"  no pipeline: metallic '{converter.LineMaterialDefault.shader.name}', specular '{Conversions.ToUnityMaterial(paintedId, api, null, null, true).shader.name}'");
// The converter created next takes its default material after this assignment, so it reflects the
// pipeline's default shader.
GraphicsSettings.renderPipelineAsset = ScriptableObject.CreateInstance<ExamplePipeline>();
Console.WriteLine($"  with a pipeline: '{new SceneConverter { api = api }.PointMaterialDefault.shader.name}'");

// CreatePrimitive gives a unit mesh; setting the parent with false keeps the local values set
// next, and sharedMaterial lets the objects share one material without copies.
GameObject Primitive(PrimitiveType type, string name, Transform parent, Vector3 position, float yaw, Material material)
{
    var go = GameObject.CreatePrimitive(type);
    go.name = name;
    go.transform.SetParent(parent, false);
    go.transform.localPosition = position;
    go.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
    go.GetComponent<MeshRenderer>().sharedMaterial = material;
    return go;
}

void PrintObject(Transform t, GameObject original)
{
    var line = $"  {t.name,-8} world position {t.position} (sent {original.transform.position}) rotation {t.localRotation.eulerAngles} scale {t.localScale}";
    if (t.TryGetComponent<MeshFilter>(out var filter))
    {
        var mesh = filter.sharedMesh;
        var before = original.GetComponent<MeshFilter>().sharedMesh;
        // The world size is the mesh bounds scaled by lossyScale; for the sent Cube, (1, 1, 1)
        // times 200 gives 200 mm per side. Submesh i of the rebuilt mesh is compared with submesh
        // i of the sent mesh.
        line += $"\n{"",11}mesh {mesh.vertexCount} vertices (sent {before.vertexCount}), world size {Vector3.Scale(mesh.bounds.size, t.lossyScale)} " +
            $"(sent {Vector3.Scale(before.bounds.size, original.transform.lossyScale)}), submeshes " +
            string.Join(" ", Enumerable.Range(0, mesh.subMeshCount).Select(i => $"[{mesh.GetTopology(i)} {mesh.GetIndices(i).Length / 3} triangles, sent {before.GetIndices(i).Length / 3}]")) +
            ", materials " + string.Join(" ", t.GetComponent<MeshRenderer>().sharedMaterials.Select(m => $"'{m.name}' {m.color}"));
    }
    if (t.TryGetComponent<Metadata>(out var metadata))
    {
        var p = metadata.getPropertiesNative();
        // Metadata names and values are joined by their shared index.
        line += $"\n{"",11}metadata " + string.Join(", ", p.names.Select((n, i) => $"{n}={p.values[i]}"));
    }
    Console.WriteLine(line);
}

void PrintBindings(string title, CustomMaterialSetup s) =>
    Console.WriteLine(title + ": " + string.Join("; ", s.ShaderConversionBindings.Select(b =>
        $"{b.Key} -> {b.Value.TargetShaderName} {{{string.Join(", ", b.Value.PropertyBinding.Select(p => p.Key + "=" + p.Value))}}}")));

// Unity's Matrix4x4 keeps the translation in its fourth column; for the sent Cube this reads (0,
// 500, 0).
static string Translation(Matrix4x4 m) => new Vector3(m.m03, m.m13, m.m23).ToString();
// The leading newline leaves a blank line between the printed sections.
static void Title(string text) => Console.WriteLine("\n" + text);

// A render pipeline whose default shader is the specular Standard one.
class ExamplePipeline : RenderPipelineAsset
{
    public override Shader defaultShader => Shader.Find("Standard (Specular setup)");
}
