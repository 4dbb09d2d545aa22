// Stand-in for Unity Physics authoring: PhysicsBodyAuthoring, PhysicsShapeAuthoring and the bakers of bodies and colliders.
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

namespace Unity.Physics.Authoring
{
    public enum BodyMotionType { Dynamic, Kinematic, Static }
    public enum ShapeType { Box = 0, Sphere = 2 }

    public struct PhysicsMaterialCoefficient
    {
        public float Value;
        public Material.CombinePolicy CombineMode;
    }

    public struct PhysicsCategoryTags
    {
        public uint Value;
        public static PhysicsCategoryTags Everything => new PhysicsCategoryTags { Value = unchecked((uint)~0) };
    }

    public sealed class PhysicsBodyAuthoring : MonoBehaviour
    {
        public BodyMotionType MotionType = BodyMotionType.Dynamic;
        float m_Mass = 1f;
        public float Mass { get => MotionType == BodyMotionType.Dynamic ? m_Mass : float.PositiveInfinity; set => m_Mass = math.max(0.001f, value); }
        public float LinearDamping = 0.01f;
        public float AngularDamping = 0.05f;
        public float3 InitialLinearVelocity;
        public float3 InitialAngularVelocity;
        public float GravityFactor = 1f;
        public uint WorldIndex;
    }

    public sealed class PhysicsShapeAuthoring : MonoBehaviour
    {
        ShapeType m_ShapeType = ShapeType.Box;
        public ShapeType ShapeType => m_ShapeType;
        public CollisionResponsePolicy CollisionResponse = CollisionResponsePolicy.Collide;
        public PhysicsMaterialCoefficient Friction = new PhysicsMaterialCoefficient { Value = 0.5f, CombineMode = Material.CombinePolicy.GeometricMean };
        public PhysicsMaterialCoefficient Restitution = new PhysicsMaterialCoefficient { Value = 0f, CombineMode = Material.CombinePolicy.Maximum };
        public PhysicsCategoryTags BelongsTo = PhysicsCategoryTags.Everything;
        public PhysicsCategoryTags CollidesWith = PhysicsCategoryTags.Everything;

        float3 m_Center;
        float3 m_Size = new float3(1f);
        quaternion m_Orientation = quaternion.identity;
        float m_Radius = 0.5f;

        public void SetBox(BoxGeometry geometry)
        {
            m_ShapeType = ShapeType.Box; m_Center = geometry.Center; m_Size = math.abs(geometry.Size);
            m_Orientation = math.lengthsq(geometry.Orientation.value) == 0 ? quaternion.identity : geometry.Orientation;
        }

        public void SetSphere(SphereGeometry geometry, quaternion orientation)
        {
            m_ShapeType = ShapeType.Sphere; m_Center = geometry.Center; m_Radius = math.abs(geometry.Radius); m_Orientation = orientation;
            m_Size = new float3(m_Radius * 2f);
        }

        public BoxGeometry GetBoxProperties() => new BoxGeometry { Center = m_Center, Size = m_Size, Orientation = m_Orientation };

        // The shape in this object's local space (the capsule's axis is its orientation's z).
        internal Collider Describe()
        {
            var mat = new Material { CollisionResponse = CollisionResponse, Friction = Friction.Value, Restitution = Restitution.Value, FrictionCombinePolicy = Friction.CombineMode, RestitutionCombinePolicy = Restitution.CombineMode };
            var filter = new CollisionFilter { BelongsTo = BelongsTo.Value, CollidesWith = CollidesWith.Value };
            switch (ShapeType)
            {
                case ShapeType.Sphere:
                    return new Collider { Type = ColliderType.Sphere, Center = m_Center, Radius = m_Radius, Size = new float3(m_Radius * 2f), Orientation = quaternion.identity, Filter = filter, Material = mat };
                default:
                    return new Collider { Type = ColliderType.Box, Center = m_Center, Size = m_Size, Orientation = m_Orientation, Filter = filter, Material = mat };
            }
        }
    }

    // Shared baking rules: a shape belongs to the nearest body (PhysicsBodyAuthoring) at or above it; with none
    // it is a static body of its own. A body takes one shape: its own first enabled one, else the first of its descendants.
    internal static class ShapeBaking
    {
        public static GameObject FindBody(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (t.GetComponent<PhysicsBodyAuthoring>() != null) return t.gameObject;
            return null;
        }

        public static bool IsShape(Component c) =>
            c is PhysicsShapeAuthoring s ? s.enabled : c is UnityEngine.Collider col && col.enabled;

        public static Component FirstOwnShape(GameObject go)
        {
            foreach (var c in go.GetComponents<Component>()) if (IsShape(c)) return c;
            return null;
        }

        public static Component FirstDescendantShape(GameObject body)
        {
            var stack = new Stack<Transform>();
            for (int i = body.transform.childCount - 1; i >= 0; i--) stack.Push(body.transform.GetChild(i));
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t.GetComponent<PhysicsBodyAuthoring>() != null) continue;
                var s = FirstOwnShape(t.gameObject);
                if (s != null) return s;
                for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
            }
            return null;
        }

        public static Collider Describe(Component c)
        {
            if (c is PhysicsShapeAuthoring psa) return psa.Describe();
            var col = (UnityEngine.Collider)c;
            // Legacy colliders here get Material.Default and CollisionFilter.Default, whereas
            // Unity Physics takes friction and restitution from the collider's physics material
            // and builds the filter from the object's layer and the layer collision matrix.
            var mat = Material.Default;
            mat.CollisionResponse = col.isTrigger ? CollisionResponsePolicy.RaiseTriggerEvents : CollisionResponsePolicy.Collide;
            var r = new Collider { Orientation = quaternion.identity, Filter = CollisionFilter.Default, Material = mat };
            switch (c)
            {
                case UnityEngine.SphereCollider s:
                    r.Type = ColliderType.Sphere; r.Center = s.center; r.Radius = math.abs(s.radius); r.Size = new float3(r.Radius * 2f);
                    break;
                case UnityEngine.BoxCollider b:
                    r.Type = ColliderType.Box; r.Center = b.center; r.Size = math.abs((float3)b.size);
                    break;
                default:
                {
                    // A MeshCollider is reduced here to the centre and size of its mesh's bounds,
                    // whereas Unity Physics bakes the mesh's triangles, or a convex hull when the
                    // collider is convex.
                    var mc = c as UnityEngine.MeshCollider;
                    var mesh = mc != null ? mc.sharedMesh : null;
                    if (mesh == null) { var mf = c.GetComponent<MeshFilter>(); if (mf != null) mesh = mf.sharedMesh; }
                    var bounds = mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
                    r.Type = ColliderType.Mesh; r.Center = bounds.center; r.Size = bounds.size;
                    break;
                }
            }
            return r;
        }

        // The shape of c placed in body space (c's object seen from the body's object, scale included).
        public static Collider DescribeIn(Component c, GameObject body)
        {
            var col = Describe(c);
            if (c.gameObject == body) return col;
            float4x4 m = math.mul((float4x4)body.transform.worldToLocalMatrix, (float4x4)c.transform.localToWorldMatrix);
            float sx = math.length(m.c0.xyz), sy = math.length(m.c1.xyz), sz = math.length(m.c2.xyz);
            float smax = math.max(sx, math.max(sy, sz));
            var rot = new quaternion(new float3x3(m.c0.xyz / sx, m.c1.xyz / sy, m.c2.xyz / sz));
            col.Center = math.transform(m, col.Center);
            col.Vertex0 = math.transform(m, col.Vertex0);
            col.Vertex1 = math.transform(m, col.Vertex1);
            col.Radius *= smax;
            col.Size *= math.abs(math.mul(math.inverse(col.Orientation), new float3(sx, sy, sz)));
            col.Orientation = math.mul(rot, col.Orientation);
            return col;
        }

        public static PhysicsCollider Make(Collider col) => new PhysicsCollider { Value = BlobAssetReference<Collider>.Create(col) };
    }

    // Bakes the shape of an object that is its own body or a static body; a body's baker takes shapes from its children.
    public abstract class ShapeBakerBase<T> : Baker<T> where T : Component
    {
        public override void Bake(T authoring)
        {
            var go = authoring.gameObject;
            var body = ShapeBaking.FindBody(go);
            if (body != null && body != go) return;
            if (ShapeBaking.FirstOwnShape(go) != (Component)authoring) return;
            var entity = GetEntity(TransformUsageFlags.Dynamic);
            AddComponent(entity, ShapeBaking.Make(ShapeBaking.Describe(authoring)));
            AddSharedComponent(entity, new PhysicsWorldIndex(body != null && body.GetComponent<PhysicsBodyAuthoring>() is PhysicsBodyAuthoring pb ? pb.WorldIndex : 0u));
        }
    }

    public class PhysicsShapeBaker : ShapeBakerBase<PhysicsShapeAuthoring> { }
    public class BoxColliderBaker : ShapeBakerBase<UnityEngine.BoxCollider> { }
    public class SphereColliderBaker : ShapeBakerBase<UnityEngine.SphereCollider> { }
    public class MeshColliderBaker : ShapeBakerBase<UnityEngine.MeshCollider> { }

    public abstract class BodyBakerBase<T> : Baker<T> where T : Component
    {
        /// <summary>
        /// A body here keeps at most one shape, its own or the first one found among its
        /// descendants, whereas Unity Physics gathers every shape under a body into one compound
        /// collider.
        /// </summary>
        protected void BakeBody(GameObject go, bool moving, bool dynamic, float mass, float3 linear, float3 angular, float linearDamping, float angularDamping, float gravityFactor, uint worldIndex)
        {
            var entity = GetEntity(TransformUsageFlags.Dynamic);
            if (ShapeBaking.FirstOwnShape(go) == null)
            {
                var child = ShapeBaking.FirstDescendantShape(go);
                if (child != null) AddComponent(entity, ShapeBaking.Make(ShapeBaking.DescribeIn(child, go)));
                AddSharedComponent(entity, new PhysicsWorldIndex(worldIndex));
            }
            if (!moving) return;
            AddComponent(entity, new PhysicsVelocity { Linear = linear, Angular = angular });
            // Mass properties are passed as default here, so the centre of mass and inertia do not
            // come from the body's collider as they do in Unity Physics baking.
            AddComponent(entity, dynamic ? PhysicsMass.CreateDynamic(default, mass) : PhysicsMass.CreateKinematic(default));
            if (dynamic)
            {
                AddComponent(entity, new PhysicsDamping { Linear = linearDamping, Angular = angularDamping });
                if (gravityFactor != 1f) AddComponent(entity, new PhysicsGravityFactor { Value = gravityFactor });
            }
            else AddComponent(entity, new PhysicsGravityFactor { Value = 0f });
        }
    }

    public class PhysicsBodyAuthoringBaker : BodyBakerBase<PhysicsBodyAuthoring>
    {
        public override void Bake(PhysicsBodyAuthoring a)
        {
            bool moving = a.MotionType != BodyMotionType.Static;
            bool dynamic = a.MotionType == BodyMotionType.Dynamic;
            BakeBody(a.gameObject, moving, dynamic, dynamic ? a.Mass : 1f, a.InitialLinearVelocity, a.InitialAngularVelocity, a.LinearDamping, a.AngularDamping, a.GravityFactor, a.WorldIndex);
        }
    }
}
