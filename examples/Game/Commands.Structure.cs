/*
 * Extends the command dispatcher with editor-style tools for the structure generator: Execute
 * hands over any word it does not know, and Structure either runs it or hands it back through
 * handled = false. box builds an imported-style member, structure runs the node parser on an IFC
 * file and an XML file and bakes the result into the default world, and add, menu and mesh act on
 * an object found by name. Entities made by each bake are kept in _baked so the next structure run
 * can destroy them before baking again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BentOnDestruction.Scripts.Generator;
using BentOnDestruction.Scripts.Physics;
using BentOnDestruction.Scripts.Utilities;
using Unity.Collections;
using Unity.Entities;
using Unity.Physics;
using Unity.Physics.Authoring;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The structure generator's editor tools:
///   box NAME X Y Z SX SY SZ [PARENT]   an imported member: a cube of that size under PARENT (made if missing)
///   structure IFC XML [MAXIMPULSE RIGIDITY]   NodeParser on the files (values set on every joint, as in the inspector), then bake
///   add NAME COMPONENT                 add a component by type name
///   menu NAME "TITLE"                  call the [ContextMenu] entry TITLE of NAME's components
///   mesh NAME center|fix|analyze       MeshUtilities.SetTransformPositionToMeshCenter, MeshAnalyzer.FixMeshTransforms/AnalyzeBeamMesh
/// </summary>
public partial class Commands
{
    /// <summary>
    /// Entities created by the last structure bake, found by comparing the world's entity set
    /// before and after baking; cleared at the start of each run.
    /// </summary>
    readonly List<Entity> _baked = new List<Entity>();

    partial void Structure(string[] words, ref bool handled)
    {
        // Claimed up front; only the fall-through branch below gives the command back to Execute
        // as unknown.
        handled = true;
        var cmd = words[0].ToLowerInvariant();
        try
        {
            // box and structure take no existing object, while add, menu and mesh all need
            // words[1] to name one, so it is checked once before their dispatch. Missing words or
            // bad numbers throw IndexOutOfRangeException or FormatException, which the filter
            // below lets through to Execute's "bad arguments" report.
            if (cmd == "box") Box(words);
            else if (cmd == "structure") RunNodeParser(words);
            else if (cmd != "add" && cmd != "menu" && cmd != "mesh") handled = false;
            else if (Find(words[1]) == null) _out.WriteLine("no object " + words[1]);
            else if (cmd == "add") AddComponentByName(Find(words[1]), words[2]);
            else if (cmd == "menu") Menu(Find(words[1]), string.Join(" ", words.Skip(2)).Trim('"'));
            else MeshTool(Find(words[1]), words[2]);
        }
        catch (Exception e) when (!(e is IndexOutOfRangeException || e is FormatException))
        {
            // Any other failure, such as a missing file or an InvalidCastException, prints as "CMD
            // failed" with the innermost exception, so errors wrapped by a reflection call show
            // their real cause.
            _out.WriteLine($"{cmd} failed: {e.GetBaseException().GetType().Name}: {e.GetBaseException().Message}");
        }
    }

    // The size goes into the mesh (and its collider), as an imported member's geometry: the scale stays 1.
    void Box(string[] w)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = w[1];
        var size = new Vector3(Number(w[5]), Number(w[6]), Number(w[7]));
        var mesh = go.GetComponent<MeshFilter>().sharedMesh;
        // The primitive cube's vertices lie at -0.5 or 0.5 on each axis, so scaling them by size
        // gives a box of exactly that size: with size (2, 1, 4) the corner (0.5, 0.5, 0.5) moves
        // to (1, 0.5, 2).
        mesh.vertices = mesh.vertices.Select(v => Vector3.Scale(v, size)).ToArray();
        // Without this the mesh bounds would stay those of the unit cube.
        mesh.RecalculateBounds();
        go.GetComponent<UnityEngine.BoxCollider>().size = size;
        // Parenting keeps the local values, and the world position is set afterwards, so X Y Z are
        // world coordinates whatever the parent's transform. A PARENT name that matches no object
        // becomes a new empty root object.
        if (w.Length > 8) go.transform.SetParent((Find(w[8]) ?? new GameObject(w[8])).transform, false);
        go.transform.position = new Vector3(Number(w[2]), Number(w[3]), Number(w[4]));
    }

    // NodeParser is a plain class the editor calls. It replaces only XmlNodes, so a second run first removes the first's
    // joints on the members and the entities its bake made.
    void RunNodeParser(string[] w)
    {
        var (world, em) = (World.DefaultGameObjectInjectionWorld, World.DefaultGameObjectInjectionWorld.EntityManager);
        // Removes every hinge joint in the loaded scenes, inactive ones included, not only those
        // from the previous run.
        foreach (var j in Object.FindObjectsOfType<CustomLimitedHingeJoint>(true)) Object.DestroyImmediate(j);
        // Entities that no longer exist are skipped.
        foreach (var e in _baked) if (em.Exists(e)) em.DestroyEntity(e);
        _baked.Clear();

        var parser = new NodeParser();
        // The IFC file is passed as a TextAsset holding its text, named after the file without its
        // extension; the XML file is passed as a path.
        parser.SetIfcRootObject(new TextAsset(File.ReadAllText(w[1])) { name = Path.GetFileNameWithoutExtension(w[1]) });
        parser.CreateNodesAndMembers(w[2]);

        var joints = Object.FindObjectsOfType<CustomLimitedHingeJoint>(true);
        // MAXIMPULSE and RIGIDITY are applied only when both are given; with a single extra word
        // the joints keep the parser's values.
        if (w.Length > 4) foreach (var j in joints) { j.MaxImpulse = Number(w[3]); j.rigidity = Number(w[4]); }
        // Bakes the root of each joint's object and of its connected body, plus XmlNodes, each
        // root once through Distinct.
        var roots = joints.SelectMany(j => new Component[] { j, j.ConnectedBody }).Where(c => c != null)
            .Select(c => c.transform.root.gameObject).Append(GameObject.Find("XmlNodes")).Distinct().ToArray();
        // Snapshot taken before baking; every entity present afterwards but not here is counted as
        // made by this bake.
        var before = new HashSet<Entity>(em.GetAllEntities(Allocator.Temp));
        BakingHost.Bake(world, roots);
        _baked.AddRange(em.GetAllEntities(Allocator.Temp).Where(e => !before.Contains(e)));

        var nodes = GameObject.Find("XmlNodes").transform;
        // Members are the physics bodies under the baked roots that are not direct children of
        // XmlNodes, which holds the nodes.
        var members = roots.SelectMany(r => r.GetComponentsInChildren<PhysicsBodyAuthoring>()).Where(b => b.transform.parent != nodes).ToList();
        foreach (var m in members.Select(b => b.GetComponent<PhysicsShapeAuthoring>()))
            _out.WriteLine($"{m.name}: {m.GetComponent<PhysicsBodyAuthoring>().MotionType} body, {m.ShapeType} shape {FormatPoint(m.GetBoxProperties().Size)}");
        for (int i = 0; i < nodes.childCount; i++)
        {
            var (n, c) = (nodes.GetChild(i), nodes.GetChild(i).GetComponent<Renderer>().sharedMaterial.color);
            // Node colours other than exact blue or yellow add no word to the line.
            _out.WriteLine($"{n.name} {FormatPoint(n.position)} {n.GetComponent<PhysicsBodyAuthoring>().MotionType}" + (c == Color.blue ? " blue" : c == Color.yellow ? " yellow" : ""));
        }
        foreach (var e in _baked.Where(e => em.HasComponent<JointMonitorTag>(e)))
        {
            var (tag, joint) = (em.GetComponentData<JointMonitorTag>(e), em.GetComponentData<PhysicsJoint>(e));
            // A joint whose second entity is Entity.Null is attached to the world. Only the x
            // component of the first constraint's MaxImpulse is printed.
            _out.WriteLine($"joint {em.GetName(tag.EntityA)} - {(tag.EntityB == Entity.Null ? "world" : em.GetName(tag.EntityB))}: {joint.JointType}, MaxImpulse {FormatNumber(joint.GetConstraints()[0].MaxImpulse.x)}");
        }
        _out.WriteLine($"{nodes.childCount} nodes, {members.Count} members, {joints.Length} joints, {_baked.Count} entities baked");
    }

    void AddComponentByName(GameObject go, string typeName)
    {
        // The assembly holding NodeParser is searched before the one holding GameObject, so a game
        // type shadows an engine type with the same simple name. Only Component subclasses
        // qualify.
        var type = typeof(NodeParser).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes())
            .FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
        if (type != null) go.AddComponent(type); else _out.WriteLine("no component " + typeName);
    }

    /// <summary>
    /// The title is the rest of the line joined with single spaces and stripped of surrounding
    /// quotes: menu Beam "Fix Mesh" arrives as Fix Mesh.
    /// </summary>
    void Menu(GameObject go, string title)
    {
        // Searches every component for a parameterless method, public or not, carrying a
        // non-validate [ContextMenu] whose title matches exactly; the first match in GetComponents
        // order wins.
        var entry = go.GetComponents<Component>().SelectMany(c => c.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.GetParameters().Length == 0 && m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem == title && !a.validate))
                .Select(m => (c, m))).FirstOrDefault();
        // The default tuple has a null method, meaning nothing matched.
        if (entry.m == null) { _out.WriteLine($"no menu entry \"{title}\" on {go.name}"); return; }
        entry.m.Invoke(entry.c, null);
        // Lists the object's whole hierarchy after the call, inactive children included, so
        // objects the entry created or renamed show up.
        foreach (var t in go.GetComponentsInChildren<Transform>(true)) _out.WriteLine(t.name);
    }

    void MeshTool(GameObject go, string tool)
    {
        // Any tool word other than center or fix runs the beam analysis, which prints its own line
        // and returns before the position line.
        if (tool == "center") MeshUtilities.SetTransformPositionToMeshCenter(go);
        else if (tool == "fix") MeshAnalyzer.FixMeshTransforms(go.transform);
        else
        {
            var d = MeshAnalyzer.AnalyzeBeamMesh(go.GetComponent<MeshFilter>().sharedMesh);
            _out.WriteLine($"beam {FormatPoint(d.StartPoint)} to {FormatPoint(d.EndPoint)}, length {FormatNumber(d.Length)} width {FormatNumber(d.Width)} height {FormatNumber(d.Height)}, hinge axis {FormatPoint(d.HingeAxis)}");
            return;
        }
        _out.WriteLine(go.name + " at " + FormatPoint(go.transform.position));
    }

    /// <summary>
    /// Adding 0f turns -0 into +0, so "-0" never prints; "0.##" keeps at most two decimals, so 2.5f
    /// prints "2.5" and 3f prints "3".
    /// </summary>
    static string FormatNumber(float f) => (f + 0f).ToString("0.##", CultureInfo.InvariantCulture);

    static string FormatPoint(Vector3 p) => $"({FormatNumber(p.x)}, {FormatNumber(p.y)}, {FormatNumber(p.z)})";
}
