/*
 * Each test clicks a level-load button in the running game, lets frames run, and then drives the
 * mouse button, mouse axes and frame time through EngineHost. It checks the results by reading ECS
 * components from the default world and by finding scene objects by name, covering shooting,
 * meanies, the target, lives, winning, scenery motion, and the gun and bullet rules. The static
 * helpers re-run their entity queries on every access, so they always reflect the latest frame.
 * Inputs set through EngineHost stay in place until changed, so every press is paired with a
 * release, and Look zeroes both axes when it finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using Xunit;

/// <summary>
/// The level as the start plays it: loaded through SceneLoader from the quiz, the subscene baked,
/// driven by mouse input and frames.
/// </summary>
public class LevelTests : GameHost
{
    /// <summary>
    /// Re-read from the default world on every access rather than cached.
    /// </summary>
    static EntityManager EM => World.DefaultGameObjectInjectionWorld.EntityManager;
    /// <summary>
    /// Builds a fresh query each call and copies the matches into a managed array, so callers can
    /// apply LINQ to the result and keep it across frames.
    /// </summary>
    static Entity[] With<T>() => EM.CreateEntityQuery(typeof(T)).ToEntityArray(Allocator.Temp).ToArray();
    static T Get<T>(Entity e) where T : struct, IComponentData => EM.GetComponentData<T>(e);
    /// <summary>
    /// Single throws unless exactly one entity has the tag, so a test that duplicates the gun keeps
    /// its own handle to the first one.
    /// </summary>
    static Entity GunEntity => With<MainGunTag>().Single();
    static Entity Player => With<PlayerTag>().Single();
    /// <summary>
    /// Sorted by z, so index 0 is the meanie with the lowest z.
    /// </summary>
    static Entity[] Meanies => With<MeanieTag>().OrderBy(e => Get<LocalTransform>(e).Position.z).ToArray();
    static string Lives => Find("LivesText").GetComponent<TMP_Text>().text;
    /// <summary>
    /// The fixed-step counter read from its singleton entity, which lets lifetimes be measured in
    /// fixed steps rather than frames.
    /// </summary>
    static uint Tick => Get<FixedTickSystem.Singleton>(With<FixedTickSystem.Singleton>().Single()).Tick;

    /// <summary>
    /// Clicks the element's load button, then runs three frames so the level's entities and objects
    /// exist before anything is queried.
    /// </summary>
    static void LoadLevel(string element = "Air")
    {
        Click("Btn_Load" + element + "Level");
        EngineHost.RunFrames(3);
    }

    static void Hold(bool down) => EngineHost.SetMouseButton(0, down);

    /// <summary>
    /// Checks done before each frame and stops as soon as it holds, so at most maxFrames frames
    /// run; a condition that is already true runs none, and a miss fails the test with the frame
    /// budget in the message.
    /// </summary>
    static void RunUntil(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++) EngineHost.Frame();
        Assert.True(done(), "condition not reached in " + maxFrames + " frames");
    }

    /// <summary>
    /// Mouse axes held for some frames: one degree of turn (X) or pitch (Y) per unit a frame.
    /// </summary>
    static void Look(float dx, float dy, int frames)
    {
        // Both axes are reset after the frames run; without the reset the view would keep turning
        // in every later frame.
        EngineHost.SetAxis("Mouse X", dx);
        EngineHost.SetAxis("Mouse Y", dy);
        EngineHost.RunFrames(frames);
        EngineHost.SetAxis("Mouse X", 0f);
        EngineHost.SetAxis("Mouse Y", 0f);
    }

    [Fact]
    public void G6_HoldingFireShootsAlongTheViewAndCountsEachShot()
    {
        LoadLevel();
        Look(3f, 2f, 10); // 30 degrees right, 20 up
        EngineHost.Frame();
        Hold(true);
        // The first bullet must appear within three frames of pressing fire.
        RunUntil(() => With<BulletDamage>().Length == 1, 3);
        Hold(false);
        EngineHost.Frame();

        var bullet = With<BulletDamage>().Single();
        var gun = Get<Gun>(GunEntity);
        var velocity = Get<PhysicsVelocity>(bullet).Linear;
        var turn = math.radians(30f);
        // The expected direction is (0, sin 20°, cos 20°), i.e. pitched 20° up, turned 30° about
        // Y; its y is about 0.342.
        var forward = math.mul(quaternion.RotateY(turn), new float3(0f, math.sin(math.radians(20f)), math.cos(math.radians(20f))));
        // The bullet must fly at BulletSpeed along that direction, to within 1e-3.
        Assert.True(math.length(velocity - forward * gun.BulletSpeed) < 1e-3f);
        // The muzzle: 1.5 up and 1 ahead of the turned player.
        var pose = Get<LocalTransform>(bullet);
        var fromMuzzle = pose.Position - new float3(math.sin(turn), 1.5f, math.cos(turn));
        // A near-zero cross product together with a positive dot product puts the bullet on the
        // ray from the muzzle along the view, in front of the muzzle.
        Assert.True(math.length(math.cross(fromMuzzle, forward)) < 1e-3f && math.dot(fromMuzzle, forward) > 0f);
        // The bullet's own +Z axis must match the view to within about 0.8 degrees, since acos
        // 0.9999 ≈ 0.81°.
        Assert.True(math.dot(math.mul(pose.Rotation, new float3(0f, 0f, 1f)), forward) > 0.9999f);
        Assert.Equal(1, gun.ShotCounter);
        Assert.Equal("49", Lives);
    }

    [Fact]
    public void G7_EachMeanieGetsOneModelFacingThePlayerAndShootsAtIt()
    {
        LoadLevel();
        // Five further frames let each meanie's model spawn and be placed.
        EngineHost.RunFrames(5);
        var models = UnityEngine.Object.FindObjectsOfType<Objective>();
        // Exactly two Objective models, one per meanie.
        Assert.Equal(2, models.Length);
        foreach (var meanie in Meanies)
        {
            var link = EM.GetComponentObject<AnimatorControllerLink>(meanie);
            Assert.Contains(link.Value.GetComponent<Objective>(), models);
            Assert.NotNull(link.slider);
            var model = link.Value.transform;
            Assert.Equal((Vector3)Get<LocalTransform>(meanie).Position, model.position);
            // The direction is taken toward the origin, where the player stands; 0.999 allows
            // about 2.6 degrees of error.
            Assert.True(Vector3.Dot(model.forward, (-model.position).normalized) > 0.999f);
        }

        // Waits up to 260 frames until exactly two enemy bullets are alive at once.
        RunUntil(() => With<EnemyBulletDamage>().Length == 2, 260);
        foreach (var b in With<EnemyBulletDamage>())
        {
            var v = Get<PhysicsVelocity>(b).Linear;
            // Every enemy bullet must travel at speed 20 straight along -Z.
            Assert.True(math.length(v - new float3(0f, 0f, -20f)) < 1e-3f);
        }
    }

    [Fact]
    public void G8_HitsWearAMeanieDownUntilItDiesAndVanishes()
    {
        LoadLevel();
        var meanie = Meanies[0];
        var link = EM.GetComponentObject<AnimatorControllerLink>(meanie);
        var model = link.Value.gameObject;
        Hold(true);
        // Held fire lowers health below 30; the following assert pins that the first hit took
        // exactly 10, from 30 to 20.
        RunUntil(() => Get<HealthComponent>(meanie).Health < 30f, 60);
        Assert.Equal(20f, Get<HealthComponent>(meanie).Health);
        EngineHost.Frame();
        // The slider catches up one frame after the hit, showing 20 health as 0.2.
        Assert.Equal(0.2f, link.slider.value, 3);
        Assert.False(link.Value.GetBool("Die"));

        // Death shows as the HealthComponent being removed, while the entity itself lives on.
        RunUntil(() => !EM.HasComponent<HealthComponent>(meanie), 60);
        Hold(false);
        Assert.True(link.Value.GetBool("Die"));
        Assert.Equal(0f, link.slider.value);
        // The entity and its model must outlive death by at least 85 frames and be gone within 95;
        // a destroyed Unity object compares equal to null.
        EngineHost.RunFrames(85);
        Assert.True(EM.Exists(meanie) && model != null);
        EngineHost.RunFrames(10);
        Assert.False(EM.Exists(meanie));
        Assert.True(model == null);
    }

    [Fact]
    public void G9_TargetTurnsToThePlayerFiresAndTakesBulletDamageAlongTheView()
    {
        LoadLevel();
        var target = With<EntityTargetHealth>().Single();
        // After two frames the target has turned: its forward axis must be level and point along
        // (2, 0, 2) normalised, the horizontal direction from (-2, -2) toward the player at the
        // origin.
        EngineHost.RunFrames(2);
        var look = math.mul(Get<LocalTransform>(target).Rotation, new float3(0, 0, 1));
        Assert.True(math.abs(look.y) < 1e-4f && math.dot(look, math.normalize(new float3(2f, 0f, 2f))) > 0.999f);

        // Waits for the target's first bullet.
        RunUntil(() => With<MeanieBulletDamage>().Length > 0, 140);
        var health = Get<EntityTargetHealth>(target);
        Assert.InRange(health.Rate, health.RateMin + 0.62f, health.RateMax + 0.62f);
        Assert.True(health.Rate > health.RateMin + 0.621f); // the baked generator is seeded
        var v = Get<PhysicsVelocity>(With<MeanieBulletDamage>()[0]).Linear;
        // The bullet's speed must equal the target's Strength, to three decimals.
        Assert.Equal(health.Strength, math.length(v), 3);
        var toPlayer = Get<LocalTransform>(Player).Position - Get<LocalTransform>(With<MeanieBulletDamage>()[0]).Position;
        // The bullet must head at the player to within about 0.8 degrees.
        Assert.True(math.dot(math.normalize(v), math.normalize(toPlayer)) > 0.9999f);

        // The target's centre, (-2, 11.1, -2), seen from the view at (0, 1.5, 0): 135 degrees left, 73.5 up.
        Look(-4.5f, 2.45f, 30);
        // The Look above held -4.5 and 2.45 for 30 frames, giving 135° left and 73.5° up, which
        // aims the view at the target's centre before firing.
        Hold(true);
        RunUntil(() => Get<EntityTargetHealth>(target).Health < 30, 30);
        Assert.Equal(20, Get<EntityTargetHealth>(target).Health); // one hit of the bullet's Damage, 10
        EngineHost.RunFrames(5);
        Assert.Equal(20, Get<EntityTargetHealth>(target).Health); // the bullet, still in the target, hit once
        Assert.False(Get<EntityTargetHealth>(target).isDead);
        // Continued fire must kill the target within 60 frames.
        RunUntil(() => Get<EntityTargetHealth>(target).isDead, 60);
        Hold(false);
        Assert.True(Get<EntityTargetHealth>(target).Health <= 0);
        var rotation = Get<LocalTransform>(target).Rotation;
        // With the player moved far away, a dead target must neither turn nor fire; comparing
        // against the earlier snapshot with Except shows that no new bullet entity appeared.
        EM.SetComponentData(Player, LocalTransform.FromPosition(10f, 0f, 10f));
        var fired = With<MeanieBulletDamage>();
        EngineHost.RunFrames(150);
        Assert.Equal(rotation, Get<LocalTransform>(target).Rotation);
        Assert.Empty(With<MeanieBulletDamage>().Except(fired));
    }

    [Fact]
    public void G10_TargetHitsLowerTheShownLivesAndZeroOpensTheGameOverPopup()
    {
        // An UpgradeSystem created before the level loads sets the starting lives to 80, as the
        // next assert confirms.
        var upgrade = new GameObject("Upgrades").AddComponent<UpgradeSystem>();
        upgrade.isUpgradeLives = true;
        upgrade.upgradedLives = 80;
        LoadLevel();
        var ui = Find("LevelCanvas").GetComponent<DisplayShotCounterUI>();
        Assert.Equal("80", Lives);
        // The shown lives follow the hit counter one frame later: one hit moves them from 80 to 75
        // and shows the damaged icon for less than 12 frames.
        RunUntil(() => Get<CharacterControllerComponentData>(Player).HitCounter == 1, 200);
        EngineHost.Frame();
        Assert.Equal("75", Lives);
        Assert.True(ui.DamagedIcon.activeSelf);
        EngineHost.RunFrames(12);
        Assert.False(ui.DamagedIcon.activeSelf);
        Assert.False(Find("GameOverPopUp").activeSelf);

        // Lowering the UI's lives straight to 10 lets the next hit bring the shown count to 0,
        // which must open the game-over popup.
        ui.lives = 10;
        RunUntil(() => Get<CharacterControllerComponentData>(Player).HitCounter == 2, 200);
        EngineHost.Frame();
        Assert.Equal("0", Lives);
        Assert.True(ui.isOutOfLives && Find("GameOverPopUp").activeSelf);
    }

    [Fact]
    public void G10_ABulletCountsOneHitWithSeveralFixedStepsAFrame()
    {
        LoadLevel();
        EngineHost.FrameDeltaTime = 1f / 20f; // three fixed steps a frame
        RunUntil(() => Get<CharacterControllerComponentData>(Player).HitCounter > 0, 100);
        // Three more frames at three fixed steps each give nine fixed steps, and the same bullet
        // must not be counted again in any of them.
        EngineHost.RunFrames(3);
        Assert.Equal(1, Get<CharacterControllerComponentData>(Player).HitCounter);
    }

    [Fact]
    public void G11_LastMeanieGoneShowsTheWinUIAndAddsTheBonusToTheElement()
    {
        // The Earth level starts with two targets on the WinUI counter.
        LoadLevel("Earth");
        var counter = Find("WinUI").GetComponent<GameObjectTargetCounter>();
        Assert.Equal(2, counter.remainingTargets);
        Hold(true);
        // Each meanie that goes lowers remainingTargets by one, and the congrats text stays hidden
        // until the last one is gone.
        RunUntil(() => Meanies.Length == 1, 300);
        Assert.Equal(1, counter.remainingTargets);
        Assert.False(Find("CongratsText").activeSelf);
        RunUntil(() => Meanies.Length == 0, 300);
        Hold(false);
        EngineHost.Frame();

        Assert.True(counter.hasWon);
        Assert.True(Find("ReplayButton").activeSelf && Find("MapReturnButton").activeSelf && Find("CongratsText").activeSelf);
        // The bonus goes to the element of the loaded level only.
        Assert.Equal(10, GlobalPointSystem.Instance.pointEarth);
        Assert.Equal(0, GlobalPointSystem.Instance.pointAir);
    }

    [Fact]
    public void G14_CameraGrassAndAnimatedEntitiesMove()
    {
        LoadLevel();
        var flyby = Find("FlybyCamera").transform;
        // The flyby camera moves outward each frame and, once placed at radius 501, is pulled back
        // inside on the next frame.
        float d0 = flyby.position.magnitude;
        EngineHost.Frame();
        Assert.True(flyby.position.magnitude > d0);
        flyby.position = flyby.position.normalized * 501f;
        EngineHost.Frame();
        Assert.True(flyby.position.magnitude < 501f);

        var grass = Find("Grass").GetComponent<ProceduralGrass>();
        // matrices is a private instance field, so it is read through reflection.
        var matrices = (Matrix4x4[])typeof(ProceduralGrass).GetField("matrices", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(grass);
        Assert.Equal(grass.grassCount, matrices.Length);
        // m03, m13 and m23 are the translation column, so every grass instance must lie within 20
        // of the origin in x and z, at height 0.
        Assert.All(matrices, m => Assert.True(Mathf.Abs(m.m03) <= 20f && Mathf.Abs(m.m23) <= 20f && m.m13 == 0f));
        var errors = new List<string>();
        // Collects logged exceptions while a second grass object with default settings renders one
        // frame; there must be none.
        Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Exception) errors.Add(message); };
        var dense = new GameObject("DenseGrass").AddComponent<ProceduralGrass>(); // the default 5000 instances
        dense.grassMesh = grass.grassMesh;
        dense.grassMaterial = grass.grassMaterial;
        EngineHost.Frame();
        Assert.Empty(errors);

        // Returns the first entity whose debug name matches.
        Entity Named(string name) => With<LocalTransform>().First(e => EM.GetName(e) == name);
        var before = (Get<LocalTransform>(Named("MovingBlock")).Position, Get<LocalTransform>(Named("SpinningBlock")).Rotation, Get<PostTransformMatrix>(Named("PulsingBlock")).Value);
        EngineHost.RunFrames(10);
        var p = Get<LocalTransform>(Named("MovingBlock")).Position;
        Assert.True(p.y > before.Item1.y && p.y <= 3f && p.x == 6f);
        Assert.NotEqual(before.Item2, Get<LocalTransform>(Named("SpinningBlock")).Rotation);
        // c0.x is the x scale of PostTransformMatrix, so PulsingBlock must have grown.
        Assert.True(Get<PostTransformMatrix>(Named("PulsingBlock")).Value.c0.x > before.Item3.c0.x);
    }

    [Fact]
    public void Rules_OnlyOneMainGunFiresAndNoOftenerThanFireRate()
    {
        LoadLevel();
        Look(0f, 5f, 20); // straight up, clear of everything
        var shotFrames = new List<int>();
        Hold(true);
        // The frame advance sits in the loop's iterator, so each check reads the state before that
        // iteration's frame runs.
        for (int frame = 0, shots = 0; frame < 80; frame++, EngineHost.Frame())
            if (Get<Gun>(GunEntity).ShotCounter != shots) { shots++; shotFrames.Add(frame); }
        Hold(false);
        // FireRate 0.25 s at 60 frames a second: every 15th frame, 16th when the time sum rounds below.
        Assert.True(shotFrames.Count >= 5);
        // Zip with Skip(1) pairs each shot frame with the next one; for example, frames 0, 15 and
        // 31 give gaps of 15 and 16.
        Assert.All(shotFrames.Zip(shotFrames.Skip(1), (a, b) => b - a), gap => Assert.InRange(gap, 15, 16));

        var errors = new List<string>();
        Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };
        var gun = GunEntity;
        // With a second entity carrying the gun tag, GunEntity would throw, so the original handle
        // kept above is used instead.
        var second = EM.Instantiate(gun);
        int fired = Get<Gun>(gun).ShotCounter, bullets = With<BulletDamage>().Length;
        Hold(true);
        EngineHost.RunFrames(20);
        Assert.Equal(fired, Get<Gun>(gun).ShotCounter);
        Assert.True(With<BulletDamage>().Length <= bullets);
        Assert.Contains("Invalid gun count: 2, should be exactly 1.", errors);

        EM.DestroyEntity(second);
        EngineHost.RunFrames(2);
        Hold(false);
        // Once the duplicate is removed, firing resumes: exactly one more shot within two frames.
        Assert.Equal(fired + 1, Get<Gun>(GunEntity).ShotCounter);
    }

    [Fact]
    public void Rules_BulletIsDestroyedAfterItsLifeTimeInFixedSteps()
    {
        LoadLevel();
        Look(0f, 5f, 20); // straight up, clear of everything
        Hold(true);
        RunUntil(() => With<BulletDamage>().Length == 1, 3);
        Hold(false);
        var bullet = With<BulletDamage>().Single();
        // LifeTime counts fixed steps from the tick read just after the bullet appeared; for
        // example, tick 100 with LifeTime 50 gives expiry 150, and the bullet must still exist at
        // 149.
        uint expiry = Tick + (uint)Get<LifeTime>(bullet).Value;
        RunUntil(() => Tick == expiry - 1, 200);
        Assert.True(EM.Exists(bullet));
        RunUntil(() => Tick == expiry, 3);
        Assert.False(EM.Exists(bullet));
    }

    [Fact]
    public void Rules_BulletsPassThroughADeadMeanieToTheNext()
    {
        LoadLevel();
        var first = Meanies[0];
        var second = Meanies[1];
        Hold(true);
        RunUntil(() => !EM.HasComponent<HealthComponent>(first), 120);
        // The second meanie still has its full 30 when the first dies, so every hit so far went to
        // the first.
        Assert.Equal(30f, Get<HealthComponent>(second).Health);
        // The next hits must reach the second meanie within 40 frames by passing through the
        // first, which still exists.
        RunUntil(() => Get<HealthComponent>(second).Health < 30f, 40);
        Hold(false);
        Assert.True(EM.Exists(first));
    }

    [Fact]
    public void Rules_EnemyBulletsLowerPlayerHealthAndZeroRespawnsAtTheFixedPoint()
    {
        LoadLevel();
        // Health is set to 30 so that a single hit of 25 leaves exactly 5.
        EM.SetComponentData(Player, new HealthComponent { Health = 30f });
        RunUntil(() => Get<HealthComponent>(Player).Health < 30f, 300);
        Assert.Equal(5f, Get<HealthComponent>(Player).Health);
        Assert.True(math.length(Get<LocalTransform>(Player).Position) < 0.1f);

        // A later hit takes health to zero or below; health must then be reset to exactly 100 and
        // the player moved to x 16.31, z -11.58.
        RunUntil(() => Get<HealthComponent>(Player).Health > 5f, 60);
        Assert.Equal(new HealthComponent { Health = 100f }, Get<HealthComponent>(Player));
        var p = Get<LocalTransform>(Player).Position;
        Assert.True(math.abs(p.x - 16.31f) < 1e-3f && math.abs(p.z + 11.58f) < 1e-3f && p.y <= 1.36f);
    }

    [Fact]
    public void Rules_WinBonusIsFiveForExactlyOneLife()
    {
        LoadLevel();
        var counter = Find("WinUI").GetComponent<GameObjectTargetCounter>();
        // One leftover life must give 5 points, where the Earth test's win gave 10.
        counter.livesLeftover = 1f;
        // Destroying every Objective model wins without killing any meanie, so the counter goes by
        // the models and both meanie entities remain.
        foreach (var target in Find("Targets").GetComponentsInChildren<Objective>()) UnityEngine.Object.Destroy(target.gameObject);
        EngineHost.RunFrames(2);
        Assert.True(counter.hasWon);
        Assert.Equal(5, GlobalPointSystem.Instance.pointAir);
        Assert.Equal(2, With<MeanieTag>().Length);
    }
}
