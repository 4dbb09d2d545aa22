using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BentOnDestruction.Scripts;
using BentOnDestruction.Scripts.DataStructures;
using BentOnDestruction.Scripts.Generator;
using BentOnDestruction.Scripts.Physics;
using BentOnDestruction.Scripts.Utilities;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Physics.Authoring;
using UnityEngine;
using Xunit;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// The structure generator and its editor tools, driven through the start's commands on tests/Data/frame.*:
/// seven nodes (5 and 7 on the ground), three colinear beams 1-2-3 along x and two colinear columns 4-5
/// through node 2 (four colinear members: blue), beams 2 and 3 meeting column 6 at node 3 (yellow).
/// </summary>
public class StructureTests : GameHost
{
    const string Boxes = @"box LAngle_100001 -2 3 -2 4 0.2 0.2 SLAB
box CChannel_100002 -6 3 -2 4 0.2 0.2 SLAB
box CChannel_100003 -10 3 -2 4 0.2 0.2 SLAB
box CChannelColumn_100004 -4 1.5 -2 0.2 3 0.2 COLUMN
box CChannelColumn_100005 -4 4.5 -2 0.2 3 0.2 COLUMN
box LAngle_100006 -8 1.55 -2 0.2 2.9 0.2 COLUMN";

    readonly StringWriter _screen = new StringWriter();
    readonly Commands _commands;

    public StructureTests() { _commands = new Commands(_screen); }

    void Run(string lines) { foreach (var line in lines.Split('\n')) _commands.Execute(line); }

    static string Data(string file)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Data", file))) dir = dir.Parent;
        return Path.Combine(dir.FullName, "Data", file);
    }

    static string Structure(string values) => $"structure {Data("frame.ifc")} {Data("frame.xml")} {values}";

    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");

    static List<Entity> JointEntities(EntityManager em) =>
        em.GetAllEntities(Allocator.Temp).Where(e => em.HasComponent<JointMonitorTag>(e)).ToList();

    [Fact]
    public void G17_StructureBuildsNodesMembersAndHingesAndBakesThemAgainOnRerun()
    {
        Run(Boxes + "\n" + Structure("10 0.9"));
        var nodes = Find("XmlNodes").transform;
        Assert.Equal(Enumerable.Range(1, 7).Select(i => "Node_" + i), Enumerable.Range(0, 7).Select(i => nodes.GetChild(i).name));
        Near(new Vector3(-4, 3, -2), Find("Node_2").transform.position);     // file (4, 2, 3)
        Near(new Vector3(-8, 0.1f, -2), Find("Node_7").transform.position);  // file (8, 2, 0.1)
        Assert.Equal(new[] { "Node_5", "Node_7" }, Enumerable.Range(0, 7).Select(nodes.GetChild)
            .Where(n => n.GetComponent<PhysicsBodyAuthoring>().MotionType == BodyMotionType.Kinematic).Select(n => n.name));
        Assert.Equal(ShapeType.Sphere, Find("Node_1").GetComponent<PhysicsShapeAuthoring>().ShapeType);
        Assert.Equal(Color.blue, Find("Node_2").GetComponent<Renderer>().sharedMaterial.color);
        Assert.Equal(Color.yellow, Find("Node_3").GetComponent<Renderer>().sharedMaterial.color);
        Assert.DoesNotContain(Find("Node_1").GetComponent<Renderer>().sharedMaterial.color, new[] { Color.blue, Color.yellow });

        var column = Find("CChannelColumn_100004");
        Assert.Equal(BodyMotionType.Dynamic, column.GetComponent<PhysicsBodyAuthoring>().MotionType);
        Assert.Equal(0.1f, column.GetComponent<PhysicsBodyAuthoring>().Mass);
        Assert.Equal(new float3(0.2f, 3, 0.2f), column.GetComponent<PhysicsShapeAuthoring>().GetBoxProperties().Size);
        Assert.All(column.GetComponents<CustomLimitedHingeJoint>(), j => Assert.Equal(GroupType.Column, j.GroupType));

        // Node 3 is yellow: beams 2 and 3 are hinged to each other there, column 6 to beam 3, and none of them to the node.
        var joints = UnityEngine.Object.FindObjectsOfType<CustomLimitedHingeJoint>();
        Assert.Equal(11, joints.Length);
        Assert.DoesNotContain(joints, j => j.ConnectedBody.name == "Node_3");
        var beamHinge = Find("CChannel_100002").GetComponents<CustomLimitedHingeJoint>().Single(j => j.ConnectedBody.name == "CChannel_100003");
        Near(new Vector3(-2, 0, 0), beamHinge.PositionLocal);
        Near(new Vector3(2, 0, 0), beamHinge.PositionInConnectedEntity);
        // Column 6 (not colinear) meets beam 3 where beam 3 starts: both anchors sit at node 3.
        var columnHinge = Find("LAngle_100006").GetComponents<CustomLimitedHingeJoint>().Single(j => j.ConnectedBody.name == "CChannel_100003");
        Near(new Vector3(0, 1.45f, 0), columnHinge.PositionLocal);
        Near(new Vector3(2, 0, 0), columnHinge.PositionInConnectedEntity);

        // Baked: one limited hinge per joint, every constraint's MaxImpulse at the break threshold lerp(0.1, 8, rigidity) x MaxImpulse.
        var world = World.DefaultGameObjectInjectionWorld;
        var em = world.EntityManager;
        var first = JointEntities(em);
        Assert.Equal(11, first.Count);
        foreach (var e in first)
        {
            var joint = em.GetComponentData<PhysicsJoint>(e);
            var pair = em.GetComponentData<PhysicsConstrainedBodyPair>(e);
            var tag = em.GetComponentData<JointMonitorTag>(e);
            Assert.Equal(JointType.LimitedHinge, joint.JointType);
            Assert.Equal((pair.EntityA, pair.EntityB), (tag.EntityA, tag.EntityB));
            Assert.NotEqual(Entity.Null, tag.EntityB);
            for (int i = 0; i < joint.GetConstraints().Length; i++) Assert.Equal(72.1f, joint.GetConstraints()[i].MaxImpulse.x, 3);
        }
        Assert.Contains(first, e => em.GetComponentData<JointMonitorTag>(e).EntityA == BakingHost.GetEntity(world, column));

        // A second run replaces the nodes, the joints and the baked entities.
        var oldNode = Find("Node_2");
        Run(Structure("10 0.3"));
        Assert.True(oldNode == null);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "XmlNodes");
        Assert.Equal(11, UnityEngine.Object.FindObjectsOfType<CustomLimitedHingeJoint>().Length);
        var second = JointEntities(em);
        Assert.Equal(11, second.Count);
        Assert.DoesNotContain(first, em.Exists);
        Assert.Equal(24.7f, em.GetComponentData<PhysicsJoint>(second[0]).GetConstraints()[0].MaxImpulse.x, 3);
        Assert.Contains("7 nodes, 6 members, 11 joints", _screen.ToString());
    }

    [Fact]
    public void G17_IfcParsingLogsMemberIdsWithoutCodeAndNullOrEmptyAssets()
    {
        var logs = new List<(LogType type, string message)>();
        Application.logMessageReceived += (message, stack, type) => logs.Add((type, message));
        var parser = new NodeParser();

        parser.SetIfcRootObject(null);
        parser.SetIfcRootObject(new TextAsset(""));
        Assert.Equal(new[] { "IFC root object is null.", "IFC TextAsset content is empty." }, logs.Where(l => l.type == LogType.Error).Select(l => l.message));

        // A MemberID with no code before it, and one after a beam whose code fails: neither takes the earlier code 100001.
        logs.Clear();
        parser.SetIfcRootObject(new TextAsset(@"#12= IFCPROPERTYSINGLEVALUE('MemberID',$,IFCTEXT('1'),$);
#21= IFCBEAM('0iIB6DDQPFIRnErqaBOq01',#2,'Beam',$,$,#5,#6,'100001');
#31= IFCBEAM('0iIB6DDQPFIRnErqaBOq02',#2,'Beam',$,$,#5,#6,'C 100');
#32= IFCPROPERTYSINGLEVALUE('MemberID',$,IFCTEXT('2'),$);"));
        Assert.Equal(2, logs.Count(l => l.type == LogType.Warning && l.message.StartsWith("Found Member ID but no preceding Six-Digit Code")));
        Assert.Contains(logs, l => l.type == LogType.Warning && l.message.StartsWith("No valid numeric Six-Digit Code found"));
        Assert.DoesNotContain(logs, l => l.message.StartsWith("Mapped Member ID"));
    }

    [Fact]
    public void G18_MeshToolsRecentreMoveAndAnalyzeBeams()
    {
        var offset = new[] { new Vector3(1, 0, 0), new Vector3(3, 0, 0), new Vector3(2, 1, 0), new Vector3(2, -1, 0) };
        var parent = new GameObject("Group");
        parent.transform.position = new Vector3(0, 0, 5);
        GameObject Member(string name, Quaternion rotation)
        {
            var go = new GameObject(name);
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = offset };
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = new Vector3(1, 0, 0);
            go.transform.localRotation = rotation;
            return go;
        }

        // The pivot moves to the vertices' centre; a copy of the mesh is shifted back, so nothing moves in the world.
        var centred = Member("Centred", Quaternion.Euler(0, 90, 0));
        var before = centred.transform.TransformPoint(offset[0]);
        var original = centred.GetComponent<MeshFilter>().sharedMesh;
        Run("mesh Centred center");
        Near(new Vector3(1, 0, 3), centred.transform.position);
        Assert.Same(parent.transform, centred.transform.parent);
        Assert.Equal(new Vector3(-1, 0, 0), centred.GetComponent<MeshFilter>().sharedMesh.vertices[0]);
        Near(before, centred.transform.TransformPoint(centred.GetComponent<MeshFilter>().sharedMesh.vertices[0]));
        Assert.Equal(offset, original.vertices);

        // Under a scaled parent the size stays too.
        parent.transform.localScale = new Vector3(2, 2, 2);
        var scaled = Member("Scaled", Quaternion.identity);
        before = scaled.transform.TransformPoint(offset[0]);
        Run("mesh Scaled center");
        Assert.Equal(Vector3.one, scaled.transform.localScale);
        Near(before, scaled.transform.TransformPoint(scaled.GetComponent<MeshFilter>().sharedMesh.vertices[0]));
        parent.transform.localScale = Vector3.one;

        // FixMeshTransforms moves the transform to the world centroid and leaves the mesh as it is.
        var fixedMember = Member("Fixed", Quaternion.identity);
        Run("mesh Fixed fix");
        Near(new Vector3(3, 0, 5), fixedMember.transform.position);
        Assert.Same(parent.transform, fixedMember.transform.parent);
        Assert.Equal(offset, fixedMember.GetComponent<MeshFilter>().sharedMesh.vertices);

        // A beam along x: its end vertices, length, the cross-section (0.4 across, 0.2 high), world up as hinge axis.
        var beam = new Mesh { vertices = new[] { new Vector3(-2, -0.1f, -0.2f), new Vector3(2, -0.1f, -0.2f), new Vector3(-2, 0.1f, 0.2f), new Vector3(2, 0.1f, 0.2f) } };
        var data = MeshAnalyzer.AnalyzeBeamMesh(beam);
        Assert.Equal((new Vector3(-2, -0.1f, -0.2f), new Vector3(2, -0.1f, -0.2f)), (data.StartPoint, data.EndPoint));
        Assert.Equal(4f, data.Length, 4);
        Assert.Equal(0.4f, data.Width, 4);
        Assert.Equal(0.2f, data.Height, 4);
        Assert.Equal(Vector3.up, data.HingeAxis);
        Near(Vector3.right, math.rotate(data.Orientation, new float3(0, 0, 1)));

        // A column along y, 0.2 by 0.4 across: its long axis, its section (not its length) and a defined orientation.
        var corners = new[] { -1, 1 }.SelectMany(x => new[] { -1, 1 }.SelectMany(z => new[] { -1, 1 }.Select(y => new Vector3(0.1f * x, 2 * y, 0.2f * z))));
        data = MeshAnalyzer.AnalyzeBeamMesh(new Mesh { vertices = corners.ToArray() });
        Assert.Equal((new Vector3(-0.1f, -2, -0.2f), new Vector3(-0.1f, 2, -0.2f)), (data.StartPoint, data.EndPoint));
        Assert.Equal(4f, data.Length, 4);
        Assert.Equal(0.2f, data.Width, 4);
        Assert.Equal(0.4f, data.Height, 4);
        Near(Vector3.up, math.rotate(data.Orientation, new float3(0, 0, 1)));
        Assert.Throws<ArgumentException>(() => MeshAnalyzer.AnalyzeBeamMesh(new Mesh()));
    }

    [Fact]
    public void G18_ClassifierReadsConnectorAndParentNamesAndMassFollowsBounds()
    {
        (GroupType, BeamType, JointLinkageType) Classify(string parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(new GameObject(parent).transform);
            return JointLinkageClassifier.ClassifyLinkage(go.transform);
        }

        Assert.Equal((GroupType.Column, BeamType.CBeam, JointLinkageType.ChannelColumn), Classify("COLUMN_A", "CChannelColumn"));
        Assert.Equal((GroupType.Slab, BeamType.LBeam, JointLinkageType.Angle), Classify("SLAB", "LAngle"));
        Assert.Equal((GroupType.Slab, BeamType.LBeam, JointLinkageType.Channel), Classify("Column", "LChannelAngle"));
        Assert.Equal((GroupType.Slab, BeamType.CBeam, JointLinkageType.Channel), Classify("SLAB", "Plate"));
        Assert.Equal(28.8f, JointLinkageClassifier.CalculateMassByVolume(0.9f, new Bounds(Vector3.zero, new Vector3(2, 4, 4))), 4);
    }

    [Fact]
    public void G19_UpdateNamesSuffixesJointKindsOnceDownTheHierarchy()
    {
        Run(@"box Hinged 0 0 0 1 1 1 Frame
box Both 0 0 0 1 1 1 Hinged
box Done_Hinge 0 0 0 1 1 1 Frame
box Plain 0 0 0 1 1 1 Frame
add Hinged LimitedHingeJoint
add Both LimitDOFJoint
add Both CustomLimitedHingeJoint
add Done_Hinge LimitedHingeJoint
add Frame OccurrenceUpdater
menu Frame ""Update Names""
menu Frame ""Update Names""");
        Assert.Equal(new[] { "Frame", "Hinged_Hinge", "Both_Hinge_DOF", "Done_Hinge", "Plain" },
            Find("Frame").GetComponentsInChildren<Transform>().Select(t => t.name));
    }
}
