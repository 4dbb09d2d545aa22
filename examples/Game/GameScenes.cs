/*
 * Registers each scene name the game loads with EngineHost, pairing it with a builder that fills
 * the scene in code when it loads. Quiz, MapEntry, Level_Tutorial and the per-element level scenes
 * get content; the other names load empty, so loading them by name still succeeds. The builders
 * create named objects through Panel and Btn, assign them to the game components' fields (through
 * SetField where a field is named by a string) and hook buttons straight to component methods, so
 * a text command clicking a named button runs the same game code.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The build list and, built in code as the editor would have saved them, the scenes the start
/// plays through. Every other scene name the code loads is registered empty.
/// </summary>
public static class GameScenes
{
    public const string Quiz = "Quiz";

    /// <summary>
    /// Element names, used directly as scene names and also to build the level scene names and the
    /// upper-case element scene names.
    /// </summary>
    static readonly string[] Elements = { "Fire", "Air", "Earth", "Water" };

    static readonly string[] Personalities =
    {
        "Architect", "Coach", "Debator", "Defender", "Entrepreneur", "Executive", "Expert", "Innovator",
        "Motivator", "Researcher", "Sponsor", "Strategist"
    };

    static readonly string[] MajorMinor =
    {
        "Fire_air", "Fire_earth", "Fire_water", "Air_fire", "Air_earth", "Air_water", "Earth_fire", "Earth_Air",
        "Earth_water", "Water_fire", "Water_air", "Water_earth"
    };

    /// <summary>
    /// Registers 57 names in all; only Quiz, MapEntry, Level_Tutorial and the eight per-element
    /// scenes get a builder other than Empty.
    /// </summary>
    public static void RegisterBuildList()
    {
        EngineHost.RegisterScene(Quiz, BuildQuiz);
        for (int i = 1; i <= 10; i++) EngineHost.RegisterScene("Question_" + i, Empty);
        EngineHost.RegisterScene("Question_Last", Empty);
        foreach (var e in Elements) EngineHost.RegisterScene(e, Empty);
        EngineHost.RegisterScene("MapEntry", BuildMap);
        EngineHost.RegisterScene("Level_Tutorial", BuildTutorial);
        foreach (var e in Elements)
        {
            // Each element gets "Level_" + element + "1", e.g. Level_Fire1, and its upper-case
            // name, e.g. FIRE.
            EngineHost.RegisterScene("Level_" + e + "1", LevelScenes.BuildLevel);
            EngineHost.RegisterScene(e.ToUpperInvariant(), LevelScenes.BuildElement);
        }
        for (int i = 2; i <= 7; i++) EngineHost.RegisterScene("Level_Air_" + i, Empty);
        EngineHost.RegisterScene("Choose_Item", Empty);
        foreach (var p in Personalities) EngineHost.RegisterScene(p, Empty);
        foreach (var m in MajorMinor) EngineHost.RegisterScene(m, Empty);
    }

    /// <summary>
    /// Builder for scenes that only have to exist.
    /// </summary>
    static void Empty(Scene scene)
    {
    }

    /// <summary>
    /// The quiz start: the persistent point and level systems, an event system kept across loads, and
    /// the UI manager's persistent canvas holding its panels, the scene loader and the quiz buttons.
    /// </summary>
    public static void BuildQuiz(Scene scene)
    {
        // The point and level systems share one object; the quiz buttons below call into this
        // point system.
        var systems = new GameObject("GameSystems");
        var points = systems.AddComponent<GlobalPointSystem>();
        systems.AddComponent<GlobalLevelSystem>();

        new GameObject("EventSystem").AddComponent<DontDestroyScript>();

        var canvas = new GameObject("Canvas");
        var ui = canvas.AddComponent<Singleton.UIManager>();
        // Only the start panel begins active; each other panel starts hidden.
        ui.startPanel = Panel("StartPanel", canvas, true);
        ui.introPanel = Panel("IntroPanel", canvas, false);
        ui.optionsPanel = Panel("OptionsPanel", canvas, false);
        ui.LoadingPanel = Panel("LoadingPanel", canvas, false);
        for (int i = 1; i <= 10; i++)
        {
            // The ten question panel fields are set by name because the loop counter builds the
            // name: i = 3 puts the "Question_3Panel" object into question_3Panel. A missing field
            // throws ArgumentException from SetField.
            SetField(ui, "question_" + i + "Panel", Panel("Question_" + i + "Panel", canvas, false));
        }
        ui.question_LastPanel = Panel("Question_LastPanel", canvas, false);

        var loader = canvas.AddComponent<SceneLoader>();
        Btn("FireButton", canvas, points.AddFire);
        Btn("AirButton", canvas, points.AddAir);
        Btn("EarthButton", canvas, points.AddEarth);
        Btn("WaterButton", canvas, points.AddWater);
        Btn("TotalButton", canvas, points.GetTotal);
        Btn("MajorFireButton", canvas, points.AddMajorFire);
        Btn("MajorAirButton", canvas, points.AddMajorAir);
        Btn("MajorEarthButton", canvas, points.AddMajorEarth);
        Btn("MajorWaterButton", canvas, points.AddMajorWater);
        WireSceneLoader(loader, canvas);
    }

    /// <summary>
    /// One button for each public SceneLoader entry, named after it ("Btn_LoadQ1", "Btn_ClearUI" ...).
    /// </summary>
    static void WireSceneLoader(SceneLoader loader, GameObject parent)
    {
        // DeclaredOnly keeps the public methods SceneLoader inherits out of the list.
        foreach (var m in typeof(SceneLoader).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            // Only parameterless void methods become buttons, since a click passes no argument and
            // uses no result.
            if (m.GetParameters().Length != 0 || m.ReturnType != typeof(void)) continue;
            // The foreach variable is fresh on each pass, so every button invokes its own method.
            Btn("Btn_" + m.Name, parent, () => m.Invoke(loader, null));
        }
    }

    /// <summary>
    /// The map: stage buttons of each element (all hidden until MapController.Start opens them), the
    /// answered markers, win and type buttons, the personality text, the props MapLoader shows, the
    /// LevelSystem with its level buttons and a scene loader for the levels.
    /// </summary>
    public static void BuildMap(Scene scene)
    {
        var map = new GameObject("Map");
        var controller = map.AddComponent<MapController>();
        controller.Fire = StageButtons("Fire", map);
        controller.Air = StageButtons("Air", map);
        controller.Earth = StageButtons("Earth", map);
        controller.Water = StageButtons("Water", map);
        // Eight answered markers, all created hidden.
        controller.Answered = new Button[8];
        for (int i = 0; i < 8; i++) controller.Answered[i] = Btn("Answered_" + i, map, null, false);
        controller.winButton = Btn("WinButton", map, null, false).gameObject;
        controller.typeAssignmentButton = Btn("TypeButton", map, null, false).gameObject;
        var text = new GameObject("PersonalityText");
        text.transform.SetParent(map.transform);
        SetField(controller, "personalityText", text.AddComponent<TextMeshProUGUI>());
        // The hide panels here and the prop panels below start active.
        controller.hideFire = Panel("HideFire", map, true);
        controller.hideAir = Panel("HideAir", map, true);
        controller.hideEarth = Panel("HideEarth", map, true);
        controller.hideWater = Panel("HideWater", map, true);

        var props = new GameObject("Props");
        var mapLoader = props.AddComponent<MapLoader>();
        mapLoader.hideFire = Panel("FireProps", props, true);
        mapLoader.hideAir = Panel("AirProps", props, true);
        mapLoader.hideEarth = Panel("EarthProps", props, true);
        mapLoader.hideWater = Panel("WaterProps", props, true);

        var levels = new GameObject("Levels");
        var levelSystem = levels.AddComponent<LevelSystem>();
        // Five meanies for each element and four orbs, all active from the start.
        levelSystem.FireMeanies = Group("FireMeanie", levels, 5);
        levelSystem.AirMeanies = Group("AirMeanie", levels, 5);
        levelSystem.EarthMeanies = Group("EarthMeanie", levels, 5);
        levelSystem.WaterMeanies = Group("WaterMeanie", levels, 5);
        levelSystem.Objectives = Group("Orb", levels, 4);
        for (int i = 1; i <= 7; i++)
        {
            // GetMethod finds the public ChooseLevel1 to ChooseLevel7; method is declared inside
            // the loop, so each button's lambda keeps its own.
            var method = typeof(LevelSystem).GetMethod("ChooseLevel" + i);
            Btn("Level" + i, levels, () => method.Invoke(levelSystem, null));
        }
        // This scene loader's buttons sit under Levels, next to the level buttons.
        WireSceneLoader(levels.AddComponent<SceneLoader>(), levels);
    }

    /// <summary>
    /// The tutorial: a meanie that explodes when clicked and comes back, and the exit button.
    /// </summary>
    public static void BuildTutorial(Scene scene)
    {
        var meanie = new GameObject("TutorialMeanie");
        var click = meanie.AddComponent<ClickTrigger>();
        var explosion = new GameObject("Explosion");
        var trigger = explosion.AddComponent<ExplosionTrigger>();
        trigger.basicExplosion = explosion.AddComponent<ParticleSystem>();
        trigger.meanie = click;
        trigger.regenerateMeanie = true;
        trigger.explosionTime = 2f;
        // The two components reference each other: the trigger holds the click component as its
        // meanie and the click component holds the trigger as its explosion manager.
        click.explosionManager = trigger;

        var exit = new GameObject("Exit");
        var exitGame = exit.AddComponent<ExitGame>();
        Btn("ExitButton", exit, exitGame.doExitGame);
    }

    static Button[] StageButtons(string element, GameObject parent)
    {
        // The array has 21 slots, but only indexes 0 to 7 receive buttons, each created hidden;
        // the remaining slots stay null.
        var buttons = new Button[21];
        for (int i = 0; i < 8; i++) buttons[i] = Btn(element + "_" + i, parent, null, false);
        return buttons;
    }

    static GameObject[] Group(string name, GameObject parent, int count)
    {
        var objects = new GameObject[count];
        // Members are made with Panel, so they are plain active objects named NAME_0, NAME_1 and
        // so on.
        for (int i = 0; i < count; i++) objects[i] = Panel(name + "_" + i, parent, true);
        return objects;
    }

    public static GameObject Panel(string name, GameObject parent, bool active)
    {
        var go = new GameObject(name);
        // A null parent leaves the new object at the root of the active scene.
        if (parent != null) go.transform.SetParent(parent.transform);
        // Set after parenting, so whether the object is active in the hierarchy also follows the
        // parent.
        go.SetActive(active);
        return go;
    }

    public static Button Btn(string name, GameObject parent, UnityAction onClick, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        var button = go.AddComponent<Button>();
        // The listener is added before deactivation; a hidden button keeps it and responds once it
        // is activated.
        if (onClick != null) button.onClick.AddListener(onClick);
        go.SetActive(active);
        return button;
    }

    /// <summary>
    /// Sets a serialized field, private ones included, as the inspector does.
    /// </summary>
    public static void SetField(object target, string field, object value)
    {
        // Looks up instance fields of any access on the runtime type, so private serialized fields
        // can be set; a missing name throws ArgumentException naming the type and field.
        var f = target.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (f == null) throw new ArgumentException(target.GetType().Name + " has no field " + field);
        f.SetValue(target, value);
    }
}
