/*
 * Turns the fire input into bullet spawns aimed at the screen centre. OnUpdate checks that exactly
 * one Gun with MainGunTag exists and reads the GunInput singleton filled by GunInputSystem. It
 * then takes the main camera's centre ray and schedules ShootJob in parallel, recording spawns
 * into the begin-simulation command buffer.
 */
using UnityEngine;
using Unity.Burst;
using Unity.Mathematics;
using Unity.Entities;
using Unity.Transforms;

[UpdateInGroup(typeof(SimulationSystemGroup))]
[UpdateAfter(typeof(GunInputSystem))]
[BurstCompile]
public partial class GunSystem : SystemBase
{
    BeginSimulationEntityCommandBufferSystem _mBeginSimECB;

    [BurstCompile]
    [UnityEngine.Scripting.Preserve]
    protected override void OnCreate()
    {
        _mBeginSimECB = World.GetOrCreateSystemManaged<BeginSimulationEntityCommandBufferSystem>();

        // The system does not update until the input singleton and a main gun tag both exist.
        RequireForUpdate<GunInput>();
        RequireForUpdate<GunInputSingleton>();
        RequireForUpdate<MainGunTag>();
    }

    [BurstCompile]
    [UnityEngine.Scripting.Preserve]
    protected override void OnUpdate()
    {
        var mainGunQuery = SystemAPI.QueryBuilder().WithAll<Gun, MainGunTag>().Build();

        int count = mainGunQuery.CalculateEntityCount();
        // Zero or several main guns logs an error every frame and fires nothing.
        if (count != 1)
        {
            UnityEngine.Debug.LogError($"Invalid gun count: {count}, should be exactly 1.");
            return;
        }

        var gunInput = default(GunInput);
        if (!SystemAPI.TryGetSingleton(out gunInput))
            return;
        if (gunInput.IsFiring == 0f)
            return;


        var cam = UnityEngine.Camera.main;
        if (cam == null)
            return;

        // For example, a 1920×1080 screen gives (960, 540), so only the ray's direction varies
        // with camera rotation.
        var middle = new Vector2(Screen.width / 2f, Screen.height / 2f);
        var middleRay = cam.ScreenPointToRay(middle);
        var direction = (float3)middleRay.direction;
        var ecb = _mBeginSimECB.CreateCommandBuffer().AsParallelWriter();

        var time = (float)SystemAPI.Time.ElapsedTime;
        var job = new ShootJob
        {
            ElapsedTime = time,
            CameraDirection = direction,
            ECB = ecb,
        };
        Dependency = job.ScheduleParallel(Dependency);

        // This makes the buffer's playback wait for the job, so the spawns appear next frame.
        _mBeginSimECB.AddJobHandleForProducer(Dependency);

    }
}
