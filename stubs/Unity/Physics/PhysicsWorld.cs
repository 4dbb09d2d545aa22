// Stand-in for Unity Physics (com.unity.physics): physics world, hit and event types and the event/pair jobs.
using System.Collections.Generic;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;

namespace Unity.Physics
{
    /// <summary>
    /// This stub has no fields. Unity Physics hits carry the position, surface normal, fraction,
    /// entity and collider key.
    /// </summary>
    public struct RaycastHit
    {
    }

    /// <summary>
    /// Only the entity is kept in this stub. The library's rigid body also carries its collider,
    /// world transform, scale and custom tags.
    /// </summary>
    public struct RigidBody
    {
        public Entity Entity;
    }

    /// <summary>
    /// Only the two entities are filled in this stub. Unity Physics events also give body indices,
    /// collider keys and a normal, and can compute contact details.
    /// </summary>
    public struct CollisionEvent
    {
        public Entity EntityA, EntityB;
    }

    public struct ModifiableBodyPair
    {
        public Entity EntityA, EntityB;
        public int BodyIndexA, BodyIndexB;
        /// <summary>
        /// Unity Physics offers a public Disable() so a body pairs job can drop a pair. This stub
        /// has no such method, so only internal code can set the flag, and jobs cannot stop an
        /// event.
        /// </summary>
        internal bool Disabled;
    }

    public interface ICollisionEventsJob { void Execute(CollisionEvent collisionEvent); }
    public interface IBodyPairsJob { void Execute(ref ModifiableBodyPair pair); }

    // The last simulated step of a physics world (its pairs and events), by handle.
    public struct SimulationSingleton : IComponentData
    {
        internal int WorldId;
    }

    public struct PhysicsWorldSingleton : IComponentData
    {
        public PhysicsWorld PhysicsWorld;
    }

    public struct PhysicsWorld
    {
        internal int Id;
        internal PhysicsWorldData Data => PhysicsWorldData.Get(Id);
    }

    public static class ICollisionEventJobExtensions
    {
        /// <summary>
        /// The job runs at once on the calling thread, and inputDeps is returned unchanged. Unity
        /// Physics schedules a job and returns a new dependency handle.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, SimulationSingleton simulationSingleton, JobHandle inputDeps) where T : struct, ICollisionEventsJob
        {
            Run(jobData, simulationSingleton);
            return inputDeps;
        }

        public static void Run<T>(this T jobData, SimulationSingleton simulationSingleton) where T : struct, ICollisionEventsJob
        {
            var d = PhysicsWorldData.Get(simulationSingleton.WorldId);
            if (d == null) return;
            foreach (var ev in d.Events) jobData.Execute(ev);
        }
    }

    public static class IBodyPairsJobExtensions
    {
        /// <summary>
        /// This also runs at once, and the world argument is not read. The pairs are taken from the
        /// SimulationSingleton's world id.
        /// </summary>
        public static JobHandle Schedule<T>(this T jobData, SimulationSingleton simulationSingleton, ref PhysicsWorld world, JobHandle inputDeps) where T : struct, IBodyPairsJob
        {
            var d = PhysicsWorldData.Get(simulationSingleton.WorldId);
            if (d == null) return inputDeps;
            var pairs = d.Pairs;
            for (int i = 0; i < pairs.Length; i++)
            {
                if (pairs[i].Disabled) continue;
                jobData.Execute(ref pairs[i]);
            }
            return inputDeps;
        }
    }

    // Runtime data of one physics world: this step's bodies with world-space shapes, and this step's overlapping pairs.
    internal sealed class PhysicsWorldData
    {
        static readonly Dictionary<int, PhysicsWorldData> s_Worlds = new Dictionary<int, PhysicsWorldData>();
        static int s_Next = 1;

        internal struct BodyData
        {
            public RigidBody Body;
            public Entity[] Lineage;   // the body's entity, then its Parent ancestors
            public bool IsUnder(Entity e) { if (Lineage != null) foreach (var x in Lineage) if (x == e) return true; return Body.Entity == e; }
            public bool HasShape;
            public Collider Collider;
            public WorldShape Shape;
            public Aabb Aabb;
            public bool HasVelocity;   // dynamic or kinematic
            public bool IsDynamic;     // non-zero inverse mass
        }

        public readonly int Id;
        public readonly List<BodyData> Bodies = new List<BodyData>();
        public ModifiableBodyPair[] Pairs = new ModifiableBodyPair[0];
        public CollisionEvent[] Events = new CollisionEvent[0];

        PhysicsWorldData() { Id = s_Next++; }

        public static PhysicsWorldData Create() { var d = new PhysicsWorldData(); s_Worlds[d.Id] = d; return d; }
        public static PhysicsWorldData Get(int id) => id != 0 && s_Worlds.TryGetValue(id, out var d) ? d : null;
        public static void Release(int id) => s_Worlds.Remove(id);

        static bool IsTrigger(in Collider c) => c.Material.CollisionResponse == CollisionResponsePolicy.RaiseTriggerEvents;

        // The contacts stage: the events of this step stay until the next one's; the pairs are gone for body pairs jobs.
        public void CreateContacts()
        {
            Events = new List<CollisionEvent>(CollisionEvents()).ToArray();
            Pairs = new ModifiableBodyPair[0];
        }

        IEnumerable<CollisionEvent> CollisionEvents()
        {
            var pairs = Pairs;
            for (int i = 0; i < pairs.Length; i++)
            {
                var p = pairs[i];
                if (p.Disabled || p.BodyIndexA >= Bodies.Count || p.BodyIndexB >= Bodies.Count) continue;
                var a = Bodies[p.BodyIndexA]; var b = Bodies[p.BodyIndexB];
                // Every non-trigger overlapping pair becomes an event here, Collide included.
                // Unity Physics raises collision events only when a material uses
                // CollideRaiseCollisionEvents. Trigger pairs give no event at all here, not even a
                // trigger event.
                if (IsTrigger(a.Collider) || IsTrigger(b.Collider)) continue;
                yield return new CollisionEvent { EntityA = p.EntityA, EntityB = p.EntityB };
            }
        }

        // Overlapping collider pairs with at least one moving body, filters allowing, and not a joint pair without collision.
        public void FindPairs(HashSet<(Entity, Entity)> noCollision)
        {
            var list = new List<ModifiableBodyPair>();
            for (int i = 0; i < Bodies.Count; i++)
            {
                var a = Bodies[i];
                if (!a.HasShape || a.Collider.Material.CollisionResponse == CollisionResponsePolicy.None) continue;
                for (int j = i + 1; j < Bodies.Count; j++)
                {
                    var b = Bodies[j];
                    if (!b.HasShape || b.Collider.Material.CollisionResponse == CollisionResponsePolicy.None) continue;
                    if (!a.HasVelocity && !b.HasVelocity) continue;
                    if (!CollisionFilter.IsCollisionEnabled(a.Collider.Filter, b.Collider.Filter)) continue;
                    if (noCollision.Contains((a.Body.Entity, b.Body.Entity)) || noCollision.Contains((b.Body.Entity, a.Body.Entity))) continue;
                    // Overlap is an exact primitive test: segment core distance for spheres and
                    // capsules, and a 15-axis separating-axis test for boxes. Mesh colliders are
                    // tested as their bounding box, not as triangles.
                    if (!a.Aabb.Overlaps(b.Aabb) || !WorldShape.Overlap(a.Shape, b.Shape)) continue;
                    list.Add(new ModifiableBodyPair { EntityA = a.Body.Entity, EntityB = b.Body.Entity, BodyIndexA = i, BodyIndexB = j });
                }
            }
            Pairs = list.ToArray();
        }
    }

    // A collider placed in the world: a sphere (point core), a capsule (segment core) or an oriented box.
    internal struct WorldShape
    {
        public enum Kind : byte { Sphere, Capsule, Box }
        public Kind K;
        public float3 P0, P1;          // sphere centre / capsule ends; box centre in P0
        public float R;                // sphere/capsule radius
        public float3 Ax, Ay, Az;      // box unit axes
        public float3 Half;            // box half extents

        static float MaxScale(float4x4 m) => math.max(math.length(m.c0.xyz), math.max(math.length(m.c1.xyz), math.length(m.c2.xyz)));

        public static WorldShape From(in Collider c, float4x4 m)
        {
            var s = new WorldShape();
            switch (c.Type)
            {
                case ColliderType.Sphere:
                    s.K = Kind.Sphere; s.P0 = s.P1 = math.transform(m, c.Center); s.R = c.Radius * MaxScale(m);
                    break;
                case ColliderType.Capsule:
                    s.K = Kind.Capsule; s.P0 = math.transform(m, c.Vertex0); s.P1 = math.transform(m, c.Vertex1); s.R = c.Radius * MaxScale(m);
                    break;
                default:
                {
                    s.K = Kind.Box; s.P0 = s.P1 = math.transform(m, c.Center);
                    var q = c.Orientation.value.w == 0 && math.lengthsq(c.Orientation.value.xyz) == 0 ? quaternion.identity : c.Orientation;
                    float3 vx = math.rotate(m, math.mul(q, new float3(1, 0, 0)));
                    float3 vy = math.rotate(m, math.mul(q, new float3(0, 1, 0)));
                    float3 vz = math.rotate(m, math.mul(q, new float3(0, 0, 1)));
                    float lx = math.length(vx), ly = math.length(vy), lz = math.length(vz);
                    s.Ax = lx > 0 ? vx / lx : new float3(1, 0, 0);
                    s.Ay = ly > 0 ? vy / ly : new float3(0, 1, 0);
                    s.Az = lz > 0 ? vz / lz : new float3(0, 0, 1);
                    s.Half = math.abs(c.Size) * 0.5f * new float3(lx, ly, lz);
                    break;
                }
            }
            return s;
        }

        public Aabb Bounds()
        {
            if (K == Kind.Box)
            {
                float3 e = math.abs(Ax) * Half.x + math.abs(Ay) * Half.y + math.abs(Az) * Half.z;
                return new Aabb { Min = P0 - e, Max = P0 + e };
            }
            return new Aabb { Min = math.min(P0, P1) - R, Max = math.max(P0, P1) + R };
        }

        float3 ToLocal(float3 p) { float3 d = p - P0; return new float3(math.dot(d, Ax), math.dot(d, Ay), math.dot(d, Az)); }

        static float3 ClosestOnSegment(float3 a, float3 b, float3 p)
        {
            float3 ab = b - a; float l = math.dot(ab, ab);
            return l <= 1e-12f ? a : a + ab * math.saturate(math.dot(p - a, ab) / l);
        }

        // Signed distance from p to the surface, with the outward normal there.
        public float Distance(float3 p, out float3 normal)
        {
            if (K == Kind.Box)
            {
                float3 l = ToLocal(p);
                float3 q = math.abs(l) - Half;
                if (math.cmax(q) > 0f)
                {
                    float3 c = math.clamp(l, -Half, Half);
                    float3 d = l - c;
                    float len = math.length(d);
                    float3 nl = d / len;
                    normal = Ax * nl.x + Ay * nl.y + Az * nl.z;
                    return len;
                }
                float3 sl = new float3(l.x >= 0 ? 1 : -1, l.y >= 0 ? 1 : -1, l.z >= 0 ? 1 : -1);
                if (q.x >= q.y && q.x >= q.z) normal = Ax * sl.x;
                else if (q.y >= q.z) normal = Ay * sl.y;
                else normal = Az * sl.z;
                return math.cmax(q);
            }
            float3 cp = ClosestOnSegment(P0, P1, p);
            float3 v = p - cp; float dl = math.length(v);
            normal = dl > 1e-6f ? v / dl : new float3(0, 1, 0);
            return dl - R;
        }

        // Closest core point (parameter along the segment) of a sphere/capsule to another shape: ternary search on a convex distance.
        static float CoreDistance(in WorldShape core, in WorldShape other, out float3 point)
        {
            float lo = 0f, hi = 1f;
            if (math.lengthsq(core.P1 - core.P0) > 1e-12f)
            {
                for (int i = 0; i < 40; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    if (other.Distance(math.lerp(core.P0, core.P1, m1), out _) <= other.Distance(math.lerp(core.P0, core.P1, m2), out _)) hi = m2; else lo = m1;
                }
            }
            point = math.lerp(core.P0, core.P1, (lo + hi) * 0.5f);
            return other.Distance(point, out _);
        }

        public static bool Overlap(in WorldShape a, in WorldShape b) => Penetration(a, b, out _, out float depth) && depth >= 0f;

        // Depth > 0 when overlapping (touching counts); normal points from b towards a.
        public static bool Penetration(in WorldShape a, in WorldShape b, out float3 normal, out float depth)
        {
            if (a.K != Kind.Box)
            {
                float d = CoreDistance(a, b, out float3 p);
                b.Distance(p, out normal);
                depth = a.R - d;
                return depth >= 0f;
            }
            if (b.K != Kind.Box)
            {
                bool r = Penetration(b, a, out normal, out depth);
                normal = -normal;
                return r;
            }
            return BoxBox(a, b, out normal, out depth);
        }

        static bool BoxBox(in WorldShape a, in WorldShape b, out float3 normal, out float depth)
        {
            float3 t = a.P0 - b.P0;
            depth = float.MaxValue; normal = new float3(0, 1, 0);
            Span3 aa = new Span3(a.Ax, a.Ay, a.Az), ba = new Span3(b.Ax, b.Ay, b.Az);
            for (int k = 0; k < 15; k++)
            {
                float3 axis;
                if (k < 3) axis = aa[k];
                else if (k < 6) axis = ba[k - 3];
                else axis = math.cross(aa[(k - 6) / 3], ba[(k - 6) % 3]);
                float l = math.length(axis);
                if (l < 1e-6f) continue;
                axis /= l;
                float ra = a.Half.x * math.abs(math.dot(a.Ax, axis)) + a.Half.y * math.abs(math.dot(a.Ay, axis)) + a.Half.z * math.abs(math.dot(a.Az, axis));
                float rb = b.Half.x * math.abs(math.dot(b.Ax, axis)) + b.Half.y * math.abs(math.dot(b.Ay, axis)) + b.Half.z * math.abs(math.dot(b.Az, axis));
                float dist = math.dot(t, axis);
                float overlap = ra + rb - math.abs(dist);
                if (overlap < 0f) { depth = overlap; return false; }
                if (overlap < depth) { depth = overlap; normal = dist >= 0 ? axis : -axis; }
            }
            return true;
        }

        struct Span3
        {
            float3 a, b, c;
            public Span3(float3 a, float3 b, float3 c) { this.a = a; this.b = b; this.c = c; }
            public float3 this[int i] => i == 0 ? a : i == 1 ? b : c;
        }

    }
}
