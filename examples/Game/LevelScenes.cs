using System.Collections.Generic;
using TMPro;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using CollisionResponsePolicy = Unity.Physics.CollisionResponsePolicy;
using Unity.Physics.Authoring;
using SphereGeometry = Unity.Physics.SphereGeometry;
using BoxGeometry = Unity.Physics.BoxGeometry;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The level scenes "Level_&lt;Element&gt;1" and the additive element scenes, built in code as the editor
/// would have saved them. Layout: the player stands at the origin looking +z, the two meanies stand on
/// the camera's centre ray (12 and 20 m ahead), the shooting target hovers up behind-left, from where
/// it aims (FacePlayerSystem) at the player.
/// </summary>
public static class LevelScenes
{
    const uint MeanieCategory = 2; // physics category of the meanies; their own bullets pass through them
    static readonly Vector3 ViewPosition = new Vector3(0f, 1.5f, 0f);
    static readonly Vector3[] MeaniePositions = { new Vector3(0f, 0f, 12f), new Vector3(0f, 0f, 20f) };
    static readonly Vector3 TargetPosition = new Vector3(-2f, 9.6f, -2f);

    public static void BuildLevel(Scene scene)
    {
        // Regular GameObjects: the shot counter UI with the game-over popup and the pause menu, the cameras, the grass.
        var canvas = new GameObject("LevelCanvas");
        var ui = canvas.AddComponent<DisplayShotCounterUI>();
        ui.ShotCounterText = GameScenes.Panel("LivesText", canvas, true).AddComponent<TextMeshProUGUI>();
        ui.DamagedIcon = GameScenes.Panel("DamagedIcon", canvas, true);
        ui.DamagedIcon.AddComponent<Image>();
        canvas.AddComponent<EntityTargetCounter>().gameOverPopUp = GameScenes.Panel("GameOverPopUp", canvas, false);
        canvas.AddComponent<GamepadPauseMenu>().pauseMenu = GameScenes.Panel("PauseMenu", canvas, false);

        var main = new GameObject("Main Camera") { tag = "MainCamera" };
        main.AddComponent<Camera>();
        main.transform.position = ViewPosition;
        var flyby = new GameObject("FlybyCamera");
        flyby.AddComponent<Camera>();
        flyby.AddComponent<CameraMovement>();
        flyby.transform.position = new Vector3(0f, 20f, -40f);

        var quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
        var grass = new GameObject("Grass").AddComponent<ProceduralGrass>();
        grass.grassMesh = quad.GetComponent<MeshFilter>().sharedMesh;
        grass.grassMaterial = new Material(Shader.Find("Standard"));
        grass.grassCount = 500;
        grass.terrainSize = 40f;
        Object.DestroyImmediate(quad);

        // Prefabs outside any scene object tree: an inactive holder keeps the meanie model, which
        // MeanieSystem instantiates at run time, out of play.
        var prefabs = GameScenes.Panel("Prefabs", null, false);
        var model = GameScenes.Panel("MeanieModel", prefabs, true);
        model.AddComponent<Animator>();
        model.AddComponent<Objective>().isTarget = true;
        GameScenes.Panel("HealthBar", model, true).AddComponent<Slider>().value = 1f;

        // Prefabs that exist only for baking (they become prefab entities).
        var bullet = Ball("Bullet", 0.5f, 90, ~0u);
        var bulletAuthoring = bullet.AddComponent<BulletAuthoring>();
        bulletAuthoring.BulletPrefab = bullet; // BulletBaker bakes no BulletDamage without it
        bulletAuthoring.Damage = 10;
        var enemyBullet = Ball("EnemyBullet", 0.25f, 180, ~MeanieCategory);
        enemyBullet.AddComponent<EnemyBulletAuthoring>().Damage = 25;
        var meanieBullet = Ball("MeanieBullet", 0.25f, 180, ~0u);
        meanieBullet.AddComponent<MeanieBulletAuthoring>();

        // The subscene: authoring objects baked into entities, then gone, as at run time.
        var sub = new List<GameObject>();
        var ground = Node("Ground", sub, new Vector3(0f, -0.5f, 0f));
        Box(ground, new Vector3(80f, 1f, 80f), Vector3.zero, 1u);

        var character = Node("Character", sub, Vector3.zero);
        character.AddComponent<CharacterControllerAuthoring>();
        character.AddComponent<FirstPersonCharacterAuthoring>();
        character.AddComponent<EntitySender>().EntityReceivers = new[] { canvas };
        var view = Node("View", character, ViewPosition);
        view.AddComponent<FirstPersonCharacterViewAuthoring>().Character = character;
        view.AddComponent<MainEntityCameraAuthoring>();
        var gun = Node("Gun", character, Vector3.zero);
        var gunAuthoring = gun.AddComponent<GunAuthoring>();
        gunAuthoring.BulletPrefab = bullet;
        gun.AddComponent<EntitySender>().EntityReceivers = new[] { canvas };
        Node("Player", sub, Vector3.zero).AddComponent<FirstPersonPlayerAuthoring>().ControlledCharacter = character;

        for (int i = 0; i < MeaniePositions.Length; i++)
        {
            var meanie = Node("Meanie_" + i, sub, MeaniePositions[i]);
            var m = meanie.AddComponent<MeanieAuthoringController>();
            m.meaniePrefab = model;
            m.enemyBulletPrefab = enemyBullet;
            m.meanieHealth = 30;
            m.fireRate = 2f;
            m.bulletSpeed = 20f;
            Box(meanie, new Vector3(2f, 3f, 2f), new Vector3(0f, 1.5f, 0f), MeanieCategory);
        }

        var target = Node("Target", sub, TargetPosition);
        var t = target.AddComponent<EntityTargetHealthAuthoring>();
        t.Health = 30;
        t.Bullet = meanieBullet;
        t.Strength = 20f;
        t.RateMin = 1f;
        t.RateMax = 2f;
        Box(target, new Vector3(3f, 3f, 3f), new Vector3(0f, 1.5f, 0f), 1u);

        var move = Node("MovingBlock", sub, new Vector3(6f, 1f, 8f)).AddComponent<AnimatePositionAuthoring>();
        move.From = new Vector3(6f, 1f, 8f);
        move.To = new Vector3(6f, 3f, 8f);
        Node("SpinningBlock", sub, new Vector3(-6f, 1f, 8f)).AddComponent<AnimateRotationAuthoring>();
        Node("PulsingBlock", sub, new Vector3(6f, 1f, 16f)).AddComponent<AnimateScaleAuthoring>();

        var em = World.DefaultGameObjectInjectionWorld.EntityManager;
        var before = new HashSet<Entity>(em.GetAllEntities(Allocator.Temp));
        BakingHost.Bake(World.DefaultGameObjectInjectionWorld, sub.ToArray());
        sub.AddRange(new[] { bullet, enemyBullet, meanieBullet });
        foreach (var go in sub) Object.DestroyImmediate(go);

        // The engine unloads a subscene's entities, and those instantiated from them, with its scene.
        UnityAction<Scene> unload = null;
        unload = s =>
        {
            if (s != scene) return;
            SceneManager.sceneUnloaded -= unload;
            if (!em.IsCreated) return;
            foreach (var e in em.GetAllEntities(Allocator.Temp)) if (!before.Contains(e)) em.DestroyEntity(e);
        };
        SceneManager.sceneUnloaded += unload;
    }

    /// <summary>
    /// The element scene SceneLoader adds after the level: the win counter and its UI.
    /// Wiring: GameObjectTargetCounter.Start collects targetContainer's Objectives once, while
    /// MeanieSystem instantiates each meanie's model as a root object on the level's first frame. This
    /// scene is loaded a frame later (after the level's load completes), so the models exist when it is
    /// built: its "Targets" container takes them in (SyncTransformSystem keeps setting their world
    /// pose), and the counter's Start, which runs after the build, counts them. AnimationSystem
    /// destroying a model disables its Objective, which tells the counter.
    /// </summary>
    public static void BuildElement(Scene scene)
    {
        var targets = new GameObject("Targets");
        foreach (var objective in Object.FindObjectsOfType<Objective>()) objective.transform.SetParent(targets.transform, true);

        var win = new GameObject("WinUI");
        var counter = win.AddComponent<GameObjectTargetCounter>();
        counter.targetContainer = targets;
        counter.replayButton = GameScenes.Panel("ReplayButton", win, false);
        counter.mapReturnButton = GameScenes.Panel("MapReturnButton", win, false);
        counter.congratsText = GameScenes.Panel("CongratsText", win, false);
        counter.gameoverText = GameScenes.Panel("GameOverText", win, false);
        counter.livesLeftover = 2f;
    }

    static GameObject Node(string name, GameObject parent, Vector3 localPosition)
    {
        var go = GameScenes.Panel(name, parent, true);
        go.transform.localPosition = localPosition;
        return go;
    }

    static GameObject Node(string name, List<GameObject> roots, Vector3 position)
    {
        var go = Node(name, (GameObject)null, position);
        roots.Add(go);
        return go;
    }

    static void Box(GameObject go, Vector3 size, Vector3 center, uint belongsTo)
    {
        var shape = go.AddComponent<PhysicsShapeAuthoring>();
        shape.SetBox(new BoxGeometry { Center = center, Size = size, Orientation = quaternion.identity });
        shape.BelongsTo = new PhysicsCategoryTags { Value = belongsTo };
    }

    /// <summary>
    /// A bullet prefab: a gravity-free dynamic sphere raising collision events, expiring after
    /// lifeTime fixed steps.
    /// </summary>
    static GameObject Ball(string name, float radius, int lifeTime, uint collidesWith)
    {
        var go = new GameObject(name);
        var body = go.AddComponent<PhysicsBodyAuthoring>();
        body.GravityFactor = 0f;
        body.LinearDamping = 0f;
        var shape = go.AddComponent<PhysicsShapeAuthoring>();
        shape.SetSphere(new SphereGeometry { Radius = radius }, quaternion.identity);
        shape.CollisionResponse = CollisionResponsePolicy.CollideRaiseCollisionEvents;
        shape.CollidesWith = new PhysicsCategoryTags { Value = collidesWith };
        go.AddComponent<LifeTimeAuthoring>().Value = lifeTime;
        return go;
    }
}
