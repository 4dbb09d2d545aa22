/*
 * Drives SceneLoader's panel and load buttons, the map's unlock and personality logic, the
 * tutorial meanie, the exit button and the samples system, all on the booted quiz scene. Panel
 * methods are expected to show one panel and hide the rest. Scene loads complete over later
 * frames, so each load is followed by several RunFrames calls before the active scene is checked.
 */
using System.Collections.Generic;
using Unity.Entities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneTests : GameHost
{
    /// <summary>
    /// Read on each use rather than stored, so it follows whichever UIManager is the singleton at
    /// the time.
    /// </summary>
    static Singleton.UIManager UI => Singleton.UIManager.Instance;

    [Fact]
    public void G3_PanelMethodsShowTheirPanelAndClearUIHidesAll()
    {
        Click("Btn_Question_3Panel");
        Assert.True(UI.question_3Panel.activeSelf);
        Assert.False(UI.startPanel.activeSelf || UI.question_2Panel.activeSelf || UI.introPanel.activeSelf);

        Click("Btn_OptionsPanel");
        Assert.True(UI.optionsPanel.activeSelf);
        Assert.False(UI.question_3Panel.activeSelf);

        Click("Btn_LoadingPanel");
        Assert.True(UI.LoadingPanel.activeSelf);
        Assert.False(UI.optionsPanel.activeSelf);

        // ClearUI must also hide the panel that was shown last.
        Click("Btn_ClearUI");
        Assert.False(UI.LoadingPanel.activeSelf || UI.optionsPanel.activeSelf || UI.startPanel.activeSelf);
    }

    [Fact]
    public void G3_WithoutUIManagerPanelMethodsDoNothing()
    {
        var loader = Find("Canvas").GetComponent<SceneLoader>();
        var start = UI.startPanel;
        // The loader and the start panel are taken first, because after this the UIManager
        // singleton is gone. Question_1Panel would normally hide the start panel, so start staying
        // active shows that both calls did nothing and did not throw.
        Object.DestroyImmediate(UI);
        loader.Question_1Panel();
        loader.ClearUI();
        Assert.True(start.activeSelf);
    }

    [Fact]
    public void G4_LoadersEndInTheirSceneWithTheUICleared()
    {
        Click("Btn_LoadQ1");
        EngineHost.RunFrames(3);
        Assert.Equal("Question_1", Active);

        Click("Btn_LoadNextScene");
        EngineHost.RunFrames(3);
        Assert.Equal("Question_2", Active);

        // Clicking without a frame lets the loading panel be checked before the load runs; once
        // MapEntry is active, the panel must be hidden again.
        EngineHost.Click(Find("Btn_LoadMapScene"));
        Assert.True(UI.LoadingPanel.activeSelf);
        EngineHost.RunFrames(3);
        Assert.Equal("MapEntry", Active);
        Assert.False(UI.LoadingPanel.activeSelf);

        Click("Btn_LoadMotivatorScene");
        EngineHost.RunFrames(3);
        Assert.Equal("Motivator", Active);
    }

    [Fact]
    public void G4_LevelLoadSetsTheElementAndAddsItsScene()
    {
        Click("Btn_LoadEarthLevel");
        // A level load takes more frames: it sets the lowercase element, makes Level_Earth1 active
        // and adds the upper-case element scene as a second scene at index 1.
        EngineHost.RunFrames(5);

        Assert.Equal("earth", GlobalPointSystem.Instance.elementType);
        Assert.Equal("Level_Earth1", Active);
        Assert.Equal(2, SceneManager.sceneCount);
        Assert.Equal("EARTH", SceneManager.GetSceneAt(1).name);
        Assert.False(UI.LoadingPanel.activeSelf);
    }

    [Fact]
    public void G4_FailedLevelLoadIsLoggedAndTheLoadingPanelStays()
    {
        // Rebuilds the host with only the quiz and an empty Level_Fire1 registered. The level
        // scene becomes active, but an error is logged and the loading panel is never cleared.
        EngineHost.Reset();
        EngineHost.RegisterScene(GameScenes.Quiz, GameScenes.BuildQuiz);
        EngineHost.RegisterScene("Level_Fire1", _ => { });
        EngineHost.Boot();
        SceneManager.LoadScene(GameScenes.Quiz);
        EngineHost.Frame();
        var errors = new List<string>();
        // Only Error-level messages are collected.
        Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };

        Click("Btn_LoadFireLevel");
        EngineHost.RunFrames(5);

        Assert.Equal("Level_Fire1", Active);
        Assert.Contains(errors, e => e.StartsWith("Failed to load Level_Fire."));
        Assert.True(UI.LoadingPanel.activeSelf);
    }

    [Fact]
    public void G4_ReloadAndItemScreenResumeThePauseFirst()
    {
        GamepadPauseMenu.IsGamePaused = true;
        // Reload clears the pause on the click itself, before any frame, and then reloads the
        // active quiz scene.
        Click("Btn_ReloadLevel");
        Assert.False(GamepadPauseMenu.IsGamePaused);
        EngineHost.RunFrames(3);
        Assert.Equal(GameScenes.Quiz, Active);

        GamepadPauseMenu.IsGamePaused = true;
        Click("Btn_ChooseItemScreen");
        EngineHost.RunFrames(3);
        Assert.False(GamepadPauseMenu.IsGamePaused);
        Assert.Equal("Choose_Item", Active);
    }

    [Fact]
    public void G5_MapUnlocksStagesByPointsAndShowsTheElementProps()
    {
        var points = GlobalPointSystem.Instance;
        // With 35 fire points, stages Fire_0 to Fire_3 open but Fire_4 stays closed. q1trigger
        // shows Answered_0. The chosen element hides its own cover and props, while other elements
        // keep both visible.
        points.elementType = "fire";
        points.pointFire = 35;
        points.q1trigger = true;
        SceneManager.LoadScene("MapEntry");
        EngineHost.RunFrames(2);

        Assert.True(Find("Fire_0").activeSelf && Find("Fire_3").activeSelf);
        Assert.False(Find("Fire_4").activeSelf);
        Assert.True(Find("Answered_0").activeSelf);
        Assert.False(Find("HideFire").activeSelf);
        Assert.False(Find("FireProps").activeSelf);
        Assert.True(Find("AirProps").activeSelf && Find("HideAir").activeSelf);

        Click("Level5");
        // A level button stores its number in the level singleton.
        Assert.Equal(5, GlobalLevelSystem.Instance.levelSelection);
    }

    [Fact]
    public void G5_FinishingAnElementOpensTheNextWithTenPoints()
    {
        var points = GlobalPointSystem.Instance;
        // 80 points finishes Fire; the map then opens Earth by granting 10 points, taking the
        // total from 80 to 90, while Water stays closed.
        points.pointFire = 80;
        points.pointTotal = 80;
        SceneManager.LoadScene("MapEntry");
        EngineHost.RunFrames(2);

        Assert.True(Find("Earth_1").activeSelf);
        Assert.Equal(10, points.pointEarth);
        Assert.Equal(90, points.pointTotal);
        Assert.False(Find("Water_1").activeSelf);
    }

    [Fact]
    public void G5_AllFourDonePicksMinorAndPersonalityThenShowsIt()
    {
        var points = GlobalPointSystem.Instance;
        // With all four at 80, major Fire and three water tokens, the map picks Water as minor and
        // Entrepreneur as personality, and loads the scene named "Fire_water".
        points.pointFire = points.pointAir = points.pointEarth = points.pointWater = 80;
        points.majorElement = "Fire";
        points.tokenWater = 3;
        SceneManager.LoadScene("MapEntry");
        EngineHost.RunFrames(2);

        Assert.Equal("Fire_water", Active);
        Assert.Equal("Water", points.minorElement);
        Assert.Equal("Entrepreneur", points.personalityType);

        // A later visit to the map shows the result buttons and the personality text instead of
        // loading again.
        SceneManager.LoadScene("MapEntry");
        EngineHost.RunFrames(2);
        Assert.True(Find("TypeButton").activeSelf && Find("WinButton").activeSelf);
        Assert.StartsWith("Your personality type is Entrepreneur", Find("PersonalityText").GetComponent<TMPro.TMP_Text>().text);
    }

    [Fact]
    public void G13_ClickExplodesTheMeanieAndItComesBack()
    {
        SceneManager.LoadScene("Level_Tutorial");
        EngineHost.Frame();
        var meanie = Find("TutorialMeanie");
        var explosion = Find("Explosion").GetComponent<ParticleSystem>();

        EngineHost.Click(meanie);
        Assert.True(explosion.isPlaying);
        Assert.False(meanie.activeSelf);

        // 125 frames is enough for the explosion to stop and the meanie to be reactivated.
        EngineHost.RunFrames(125);
        Assert.False(explosion.isPlaying);
        Assert.True(meanie.activeSelf);
    }

    [Fact]
    public void G15_ExitQuitsTheApplication()
    {
        SceneManager.LoadScene("Level_Tutorial");
        EngineHost.Frame();
        Click("ExitButton");
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void G16_SamplesSystemSetsTheFrameRateAndDisablesItself()
    {
        // The system runs once at world start: it sets a target of 60 fps and turns itself off.
        var system = World.DefaultGameObjectInjectionWorld.GetExistingSystemManaged<InitializeSamplesSystem>();
        Assert.Equal(60, Application.targetFrameRate);
        Assert.False(system.Enabled);
    }
}
