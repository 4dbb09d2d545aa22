/*
 * Switches the game between Unity scenes and shows or hides the panels held by the UIManager
 * singleton around those switches. Most scene changes go through a public parameterless method
 * that starts a private coroutine. The coroutine usually calls LoadingPanel first, then starts
 * SceneManager.LoadSceneAsync in single mode, checks the operation once per frame and calls
 * ClearUI when it reports done. The four element-level methods instead await two loads through
 * UniTask: first the level scene, then an additive companion scene, after writing the element name
 * into GlobalPointSystem. The remaining public methods show one menu or question panel and hide
 * the others, and every panel method returns early when no UIManager instance exists.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Singleton;
using Cysharp.Threading.Tasks;

/// <summary>
/// Holds no mutable fields of its own. The state it changes lives in UIManager.Instance's panel
/// objects and GlobalPointSystem.Instance.elementType, so every method here acts on those shared
/// singletons.
/// </summary>
public class SceneLoader : MonoBehaviour
{
    /// <summary>
    /// Scene name used by LoadMapAScene. LoadSceneAsync looks scenes up by name, so this must match
    /// a scene included in the build settings.
    /// </summary>
    private const string SceneMapEntryName = "MapEntry";

    /// <summary>
    /// Loads the scene that follows the active one in build-settings order. For example, with the
    /// active scene at build index 3, index + 1 requests build index 4. The active scene must not
    /// be the last entry in the build list for index + 1 to name a scene.
    /// </summary>
    private IEnumerator LoadNextAScene()
    {
        // The loading panel is shown before the load is requested, so it is visible during the
        // frames spent loading.
        LoadingPanel();
        // The index is read once, before the load starts, so the target is fixed even though the
        // active scene changes when the load completes.
        int index = SceneManager.GetActiveScene().buildIndex;
        AsyncOperation operation = SceneManager.LoadSceneAsync(index + 1);
        // This loop checks the operation once per frame. The yield hands control back to Unity
        // until the next frame, and the inner done test runs right after that resume. ClearUI
        // therefore fires on the first frame the operation reports done, and the while test then
        // ends the coroutine.
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }

        }
    }
    
    /// <summary>
    /// Same flow as LoadNextAScene, but the target is chosen by the name in SceneMapEntryName
    /// rather than by build index.
    /// </summary>
    private IEnumerator LoadMapAScene()
    {
        LoadingPanel();
        // Single mode is the default here, so every scene open at the time is replaced by the map
        // scene.
        AsyncOperation operation = SceneManager.LoadSceneAsync(SceneMapEntryName);
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }

        }
    }

    /// <summary>
    /// Loads the air level as two scenes: Level_Air1 in single mode, which unloads every open
    /// scene, and then AIR added on top of it. As an async void method, callers cannot await it or
    /// observe a failure. An exception from either load lands in the catch block and is only
    /// logged.
    /// </summary>
    public async void LoadAirLevel()
    {
        try
        {
            LoadingPanel();
            // The element is written before the first await, so it is already set by the time
            // Level_Air1 starts loading.
            GlobalPointSystem.Instance.elementType = "air";
            // Execution resumes here only after the single-mode load has completed. The additive
            // load must come second, because a single-mode load issued after it would unload it
            // again.
            await SceneManager.LoadSceneAsync("Level_Air1");
            // Additive mode keeps Level_Air1 open and adds AIR alongside it, so both scenes are
            // loaded together once this await returns.
            await SceneManager.LoadSceneAsync("AIR", LoadSceneMode.Additive);
            // This line is reached only when both loads have finished. If either throws, control
            // jumps to the catch block and ClearUI is skipped, so the panels stay as LoadingPanel
            // left them.
            ClearUI();
        }
        catch(System.Exception ex)
        {
            // Only the exception message is written to the log, not the exception object with its
            // stack trace.
            Debug.LogError($"Failed to load Level_Air. Exception: {ex.Message}");
        }
    }
    /// <summary>
    /// Same two-step load as LoadAirLevel: Level_Earth1 is the single-mode base scene, EARTH is the
    /// additive scene, and "earth" is the recorded element.
    /// </summary>
    public async void LoadEarthLevel()
    {
        try
        {
            LoadingPanel();
            // The element name is lowercase, the same casing used by the other three element
            // loaders.
            GlobalPointSystem.Instance.elementType = "earth";
            await SceneManager.LoadSceneAsync("Level_Earth1");
            // Loaded additively, after the base scene, for the same ordering reason as in
            // LoadAirLevel.
            await SceneManager.LoadSceneAsync("EARTH", LoadSceneMode.Additive);
            ClearUI();
        }
        catch(System.Exception ex)
        {
            Debug.LogError($"Failed to load Level_Earth. Exception: {ex.Message}");
        }
        
    }
    /// <summary>
    /// Same two-step load as LoadAirLevel: Level_Fire1 is the base scene, FIRE is the additive
    /// scene, and "fire" is the recorded element.
    /// </summary>
    public async void LoadFireLevel()
    {
        try
        {
            LoadingPanel();
            GlobalPointSystem.Instance.elementType = "fire";
            await SceneManager.LoadSceneAsync("Level_Fire1");
            // If either await throws, this ClearUI call is skipped and only the catch block's log
            // line is produced.
            await SceneManager.LoadSceneAsync("FIRE", LoadSceneMode.Additive);
            ClearUI();
        }
        catch(System.Exception ex)
        {
            Debug.LogError($"Failed to load Level_Fire. Exception: {ex.Message}");
        }
       
    }
    /// <summary>
    /// Same two-step load as LoadAirLevel: Level_Water1 is the base scene, WATER is the additive
    /// scene, and "water" is the recorded element.
    /// </summary>
    public async void LoadWaterLevel()
    {
        try
        {
            LoadingPanel();
            GlobalPointSystem.Instance.elementType = "water";
            await SceneManager.LoadSceneAsync("Level_Water1");
            // WATER joins Level_Water1 instead of replacing it, because the mode is Additive.
            await SceneManager.LoadSceneAsync("WATER", LoadSceneMode.Additive);
            ClearUI();
        }
        catch(System.Exception ex)
        {
            Debug.LogError($"Failed to load Level_Water. Exception: {ex.Message}");
        }
    }

    /// <summary>
    /// Loads Level_Air_2 without calling LoadingPanel first, so the visible panels stay as they are
    /// until ClearUI hides them all once the load reports done. The element is written just after
    /// the load is requested, but still before the coroutine first yields, so it is set within the
    /// same frame.
    /// </summary>
    private IEnumerator ALoadAirLevel2()
    {
        // Single mode, so the current level scene is unloaded when this one activates.
        AsyncOperation operation = SceneManager.LoadSceneAsync("Level_Air_2");
        GlobalPointSystem.Instance.elementType = "air";
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }

        }
    }
    /// <summary>
    /// Same as ALoadAirLevel2, with Level_Air_3 as the target scene. The air-level coroutines from
    /// 2 to 7 differ only in the scene name.
    /// </summary>
    private IEnumerator ALoadAirLevel3()
    {
        AsyncOperation operation = SceneManager.LoadSceneAsync("Level_Air_3");
        GlobalPointSystem.Instance.elementType = "air";
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }

        }
    }

    /// <summary>
    /// Same as ALoadAirLevel2, with Level_Air_4 as the target and "air" as the recorded element.
    /// </summary>
    private IEnumerator ALoadAirLevel4()
    {
        AsyncOperation operation = SceneManager.LoadSceneAsync("Level_Air_4");
        GlobalPointSystem.Instance.elementType = "air";
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }

        }
    }

    /// <summary>
    /// Same as ALoadAirLevel2, with Level_Air_5 as the target. No loading panel is shown.
    /// </summary>
    private IEnumerator ALoadAirLevel5()
    {
        AsyncOperation operation = SceneManager.LoadSceneAsync("Level_Air_5");
        GlobalPointSystem.Instance.elementType = "air";
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }

        }
    }

    /// <summary>
    /// Same as ALoadAirLevel2, with Level_Air_6 as the target scene.
    /// </summary>
    private IEnumerator ALoadAirLevel6()
    {
        AsyncOperation operation = SceneManager.LoadSceneAsync("Level_Air_6");
        GlobalPointSystem.Instance.elementType = "air";
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }

        }
    }

    /// <summary>
    /// Same as ALoadAirLevel2, with Level_Air_7 as the target scene.
    /// </summary>
    private IEnumerator ALoadAirLevel7()
    {
        AsyncOperation operation = SceneManager.LoadSceneAsync("Level_Air_7");
        GlobalPointSystem.Instance.elementType = "air";
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }

        }
    }

    /// <summary>
    /// Loads Level_Tutorial with the usual sequence: show the loading panel, load, then clear the
    /// panels. Unlike the element loaders, it does not write GlobalPointSystem.elementType.
    /// </summary>
    private IEnumerator ALoadTutorialLevel()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Level_Tutorial");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }

        }
    }

    /// <summary>
    /// GamepadPauseMenu.ResumeGame is called before the loading panel is shown and before the load
    /// starts. This coroutine and AReloadLevel are the only two loaders that call it.
    /// </summary>
    private IEnumerator ALoadChooseItemScreen()
    {
        // Called first, so whatever it changes is already in effect while the next scene loads.
        GamepadPauseMenu.ResumeGame();
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Choose_Item");
        while (!operation.isDone)
        {
            yield return null;
            if (operation.isDone)
            {
                ClearUI();
            }

        }
    }

    /// <summary>
    /// Reloads the active scene by its own build index. For example, with the active scene at index
    /// 5, the coroutine requests index 5 again in single mode, which replaces the running copy with
    /// a newly loaded one. LoadingPanel is not called, so the panels stay unchanged until ClearUI
    /// runs after the load.
    /// </summary>
    private IEnumerator AReloadLevel()
    {
        GamepadPauseMenu.ResumeGame();
        int index = SceneManager.GetActiveScene().buildIndex;
        AsyncOperation operation = SceneManager.LoadSceneAsync(index);
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }

        }
    }

    /// <summary>
    /// In the Unity editor Application.Quit is ignored, so there only the log line shows that the
    /// call happened.
    /// </summary>
    public void DoExitGame()
    {
        Debug.Log("Exiting game...");
        Application.Quit();
    }

    /// <summary>
    /// Loads the single scene named Fire. Unlike LoadFireLevel, it writes no elementType and loads
    /// no additive scene.
    /// </summary>
    private IEnumerator ALoadFireScreen()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Fire");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }

    /// <summary>
    /// Loads the single scene named Air, using the same sequence as ALoadFireScreen.
    /// </summary>
    private IEnumerator ALoadAirScreen()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Air");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }

    /// <summary>
    /// Loads the single scene named Earth, using the same sequence as ALoadFireScreen.
    /// </summary>
    private IEnumerator ALoadEarthScreen()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Earth");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }

    /// <summary>
    /// Loads the single scene named Water, using the same sequence as ALoadFireScreen.
    /// </summary>
    private IEnumerator ALoadWaterScreen()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Water");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }

    /// <summary>
    /// Loads Question_1 as a whole scene. This differs from Question_1Panel, which only toggles a
    /// panel object in the scene that is already open.
    /// </summary>
    private IEnumerator ALoadQ1()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Question_1");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }

    /// <summary>
    /// Same flow as ALoadQ1, with Question_2 as the target scene.
    /// </summary>
    private IEnumerator ALoadQ2()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Question_2");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }
    /// <summary>
    /// Same flow as ALoadQ1, with Question_3 as the target scene.
    /// </summary>
    private IEnumerator ALoadQ3()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Question_3");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }
    /// <summary>
    /// Same flow as ALoadQ1, with Question_4 as the target scene.
    /// </summary>
    private IEnumerator ALoadQ4()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Question_4");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }

    /// <summary>
    /// Same flow as ALoadQ1, with Question_5 as the target scene.
    /// </summary>
    private IEnumerator ALoadQ5()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Question_5");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }

    /// <summary>
    /// Same flow as ALoadQ1, with Question_6 as the target scene.
    /// </summary>
    private IEnumerator ALoadQ6()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Question_6");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }
    /// <summary>
    /// Same flow as ALoadQ1, with Question_7 as the target scene.
    /// </summary>
    private IEnumerator ALoadQ7()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Question_7");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }
    /// <summary>
    /// Same flow as ALoadQ1, with Question_8 as the target scene.
    /// </summary>
    private IEnumerator ALoadQ8()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Question_8");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }
    /// <summary>
    /// Same flow as ALoadQ1, with Question_9 as the target scene.
    /// </summary>
    private IEnumerator ALoadQ9()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Question_9");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }

    /// <summary>
    /// Same flow as ALoadQ1, with Question_10 as the target scene.
    /// </summary>
    private IEnumerator ALoadQ10()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Question_10");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }

    /// <summary>
    /// Same flow as ALoadQ1, with the scene named Question_Last as the target.
    /// </summary>
    private IEnumerator ALoadLastQ()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Question_Last");
        while(!operation.isDone)
        {
            yield return null;
            if(operation.isDone)
            {
                ClearUI();
            }
        }
    }

    /// <summary>
    /// First of twelve coroutines, from Architect through Strategist, that run the same steps: show
    /// the loading panel, load in single mode, then clear the panels. They differ only in the scene
    /// name passed to LoadSceneAsync.
    /// </summary>
    private IEnumerator ALoadArchitect()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Architect");
        while (!operation.isDone)
        {
            yield return null;
            if (operation.isDone)
            {
                ClearUI();
            }

        }
    }

    /// <summary>
    /// Same flow as ALoadArchitect, with the Coach scene as the target.
    /// </summary>
    private IEnumerator ALoadCoach()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Coach");
        while (!operation.isDone)
        {
            yield return null;
            if (operation.isDone)
            {
                ClearUI();
            }

        }
    }
    /// <summary>
    /// Same flow as ALoadArchitect, with the Debator scene as the target.
    /// </summary>
    private IEnumerator ALoadDebator()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Debator");
        while (!operation.isDone)
        {
            yield return null;
            if (operation.isDone)
            {
                ClearUI();
            }

        }
    }
    /// <summary>
    /// Same flow as ALoadArchitect, with the Defender scene as the target.
    /// </summary>
    private IEnumerator ALoadDefender()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Defender");
        while (!operation.isDone)
        {
            yield return null;
            if (operation.isDone)
            {
                ClearUI();
            }

        }
    }
    /// <summary>
    /// Same flow as ALoadArchitect, with the Entrepreneur scene as the target.
    /// </summary>
    private IEnumerator ALoadEntrepreneur()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Entrepreneur");
        while (!operation.isDone)
        {
            yield return null;
            if (operation.isDone)
            {
                ClearUI();
            }

        }
    }
    /// <summary>
    /// Same flow as ALoadArchitect, with the Executive scene as the target.
    /// </summary>
    private IEnumerator ALoadExecutive()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Executive");
        while (!operation.isDone)
        {
            yield return null;
            if (operation.isDone)
            {
                ClearUI();
            }

        }
    }
    /// <summary>
    /// Same flow as ALoadArchitect, with the Expert scene as the target.
    /// </summary>
    private IEnumerator ALoadExpert()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Expert");
        while (!operation.isDone)
        {
            yield return null;
            if (operation.isDone)
            {
                ClearUI();
            }

        }
    }
    /// <summary>
    /// Same flow as ALoadArchitect, with the Innovator scene as the target.
    /// </summary>
    private IEnumerator ALoadInnovator()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Innovator");
        while (!operation.isDone)
        {
            yield return null;
            if (operation.isDone)
            {
                ClearUI();
            }

        }
    }
    /// <summary>
    /// Same flow as ALoadArchitect, with the Motivator scene as the target.
    /// </summary>
    private IEnumerator ALoadMotivator()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Motivator");
        while (!operation.isDone)
        {
            yield return null;
            if (operation.isDone)
            {
                ClearUI();
            }

        }
    }
    /// <summary>
    /// Same flow as ALoadArchitect, with the Researcher scene as the target.
    /// </summary>
    private IEnumerator ALoadResearcher()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Researcher");
        while (!operation.isDone)
        {
            yield return null;
            if (operation.isDone)
            {
                ClearUI();
            }

        }
    }
    /// <summary>
    /// Same flow as ALoadArchitect, with the Sponsor scene as the target.
    /// </summary>
    private IEnumerator ALoadSponsor()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Sponsor");
        while (!operation.isDone)
        {
            yield return null;
            if (operation.isDone)
            {
                ClearUI();
            }

        }
    }
    /// <summary>
    /// Same flow as ALoadArchitect, with the Strategist scene as the target.
    /// </summary>
    private IEnumerator ALoadStrategist()
    {
        LoadingPanel();
        AsyncOperation operation = SceneManager.LoadSceneAsync("Strategist");
        while (!operation.isDone)
        {
            yield return null;
            if (operation.isDone)
            {
                ClearUI();
            }

        }
    }


    /// <summary>
    /// The public entry points from here on take no arguments and return void, which is the shape a
    /// UnityEvent, such as a button click, can call. StartCoroutine runs the coroutine up to its
    /// first yield before returning, so the panel change and the load request have already happened
    /// when these methods return.
    /// </summary>
    public void LoadNextScene()
    {
        StartCoroutine(LoadNextAScene());
    }

    /// <summary>
    /// Starts the load of the scene named in SceneMapEntryName.
    /// </summary>
    public void LoadMapScene()
    {
        StartCoroutine(LoadMapAScene());
    }

    /// <summary>
    /// Entry points for air levels 2 through 7. None of them shows the loading panel, because their
    /// coroutines skip LoadingPanel.
    /// </summary>
    public void LoadAirLevel_2()
    {
        StartCoroutine(ALoadAirLevel2());
    }
    public void LoadAirLevel_3()
    {
        StartCoroutine(ALoadAirLevel3());
    }
    public void LoadAirLevel_4()
    {
        StartCoroutine(ALoadAirLevel4());
    }
    public void LoadAirLevel_5()
    {
        StartCoroutine(ALoadAirLevel5());
    }
    public void LoadAirLevel_6()
    {
        StartCoroutine(ALoadAirLevel6());
    }
    public void LoadAirLevel_7()
    {
        StartCoroutine(ALoadAirLevel7());
    }

    /// <summary>
    /// Starts a reload of the active scene. Resuming from the gamepad pause menu happens inside the
    /// coroutine, before the load.
    /// </summary>
    public void ReloadLevel()
    {
        StartCoroutine(AReloadLevel());
    }

    public void LoadFireScreen()
    {
        StartCoroutine(ALoadFireScreen());
    }

    public void LoadAirScreen()
    {
        StartCoroutine(ALoadAirScreen());
    }

    public void LoadEarthScreen()
    {
        StartCoroutine(ALoadEarthScreen());
    }

    public void LoadWaterScreen()
    {
        StartCoroutine(ALoadWaterScreen());
    }

    public void LoadTutorialLevel()
    {
        StartCoroutine(ALoadTutorialLevel());
    }

    /// <summary>
    /// Starts the Choose_Item load, which also resumes from the gamepad pause menu first.
    /// </summary>
    public void ChooseItemScreen()
    {
        StartCoroutine(ALoadChooseItemScreen());
    }

    /// <summary>
    /// Each LoadQ method starts the matching question-scene coroutine. The Question_nPanel methods
    /// further down only toggle panels.
    /// </summary>
    public void LoadQ1()
    {
        StartCoroutine(ALoadQ1());
    }
        public void LoadQ2()
    {
        StartCoroutine(ALoadQ2());
    }
        public void LoadQ3()
    {
        StartCoroutine(ALoadQ3());
    }
        public void LoadQ4()
    {
        StartCoroutine(ALoadQ4());
    }
        public void LoadQ5()
    {
        StartCoroutine(ALoadQ5());
    }
        public void LoadQ6()
    {
        StartCoroutine(ALoadQ6());
    }
        public void LoadQ7()
    {
        StartCoroutine(ALoadQ7());
    }
        public void LoadQ8()
    {
        StartCoroutine(ALoadQ8());
    }
        public void LoadQ9()
    {
        StartCoroutine(ALoadQ9());
    }
        public void LoadQ10()
    {
        StartCoroutine(ALoadQ10());
    }

    /// <summary>
    /// Starts the Question_Last scene load.
    /// </summary>
    public void LoadLastQ()
    {
        StartCoroutine(ALoadLastQ());
    }

    /// <summary>
    /// Each entry point in this group starts the coroutine that loads the scene of the same name.
    /// </summary>
    public void LoadArchitectScene()
    {
        StartCoroutine(ALoadArchitect());
    }
    public void LoadCoachScene()
    {
        StartCoroutine(ALoadCoach());
    }
    public void LoadDebatorScene()
    {
        StartCoroutine(ALoadDebator());
    }
    public void LoadDefenderScene()
    {
        StartCoroutine(ALoadDefender());
    }
    public void LoadEntrepreneurScene()
    {
        StartCoroutine(ALoadEntrepreneur());
    }
    public void LoadExecutiveScene()
    {
        StartCoroutine(ALoadExecutive());
    }
    public void LoadExpertScene()
    {
        StartCoroutine(ALoadExpert());
    }
    public void LoadInnovatorScene()
    {
        StartCoroutine(ALoadInnovator());
    }
    public void LoadMotivatorScene()
    {
        StartCoroutine(ALoadMotivator());
    }
    public void LoadResearcherScene()
    {
        StartCoroutine(ALoadResearcher());
    }
    public void LoadSponsorScene()
    {
        StartCoroutine(ALoadSponsor());
    }
    public void LoadStrategistScene()
    {
        StartCoroutine(ALoadStrategist());
    }

    /// <summary>
    /// Shows the loading panel and hides the intro, options and start panels and all eleven
    /// question panels. Unlike ClearUI, it uses each panel without checking it first, so every one
    /// of these fields must be assigned on the UIManager.
    /// </summary>
    public void LoadingPanel()
    {
        // With no UIManager instance the method does nothing, and any load that called it goes
        // ahead without panel changes.
        if (Singleton.UIManager.Instance == null) {return;}
        Singleton.UIManager.Instance.LoadingPanel.SetActive(true);
        Singleton.UIManager.Instance.introPanel.SetActive(false);
        Singleton.UIManager.Instance.optionsPanel.SetActive(false);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        Singleton.UIManager.Instance.question_10Panel.SetActive(false);
        Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
    }
    /// <summary>
    /// Shows the options panel and hides the intro, start and question panels. LoadingPanel is not
    /// touched, so a loading panel that is already active stays visible.
    /// </summary>
    public void OptionsPanel()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        Singleton.UIManager.Instance.introPanel.SetActive(false);
        Singleton.UIManager.Instance.optionsPanel.SetActive(true);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        Singleton.UIManager.Instance.question_10Panel.SetActive(false);
        Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
    }
    /// <summary>
    /// Shows the intro panel and hides options, start and every question panel. Like the other
    /// single-panel methods, it leaves LoadingPanel as it is.
    /// </summary>
    public void IntroPanel()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        Singleton.UIManager.Instance.introPanel.SetActive(true);
        Singleton.UIManager.Instance.optionsPanel.SetActive(false);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        Singleton.UIManager.Instance.question_10Panel.SetActive(false);
        Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
    }

    /// <summary>
    /// Shows question 1 and hides intro, start and the other ten question panels. The options panel
    /// and loading panel are not changed, so an open options panel remains visible alongside it.
    /// </summary>
    public void Question_1Panel()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        Singleton.UIManager.Instance.question_1Panel.SetActive(true);
        Singleton.UIManager.Instance.introPanel.SetActive(false);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        Singleton.UIManager.Instance.question_10Panel.SetActive(false);
        Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
    }
    /// <summary>
    /// Same pattern as Question_1Panel: question 2 is shown, and intro, start and the other
    /// question panels are hidden.
    /// </summary>
    public void Question_2Panel()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        Singleton.UIManager.Instance.question_2Panel.SetActive(true);
        Singleton.UIManager.Instance.introPanel.SetActive(false);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        Singleton.UIManager.Instance.question_10Panel.SetActive(false);
        Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
    }
    /// <summary>
    /// Same pattern as Question_1Panel, showing question 3 only among the question panels.
    /// </summary>
    public void Question_3Panel()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        Singleton.UIManager.Instance.question_3Panel.SetActive(true);
        Singleton.UIManager.Instance.introPanel.SetActive(false);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        Singleton.UIManager.Instance.question_10Panel.SetActive(false);
        Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
    }
    /// <summary>
    /// Same pattern as Question_1Panel, showing question 4 only among the question panels.
    /// </summary>
    public void Question_4Panel()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        Singleton.UIManager.Instance.question_4Panel.SetActive(true);
        Singleton.UIManager.Instance.introPanel.SetActive(false);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        Singleton.UIManager.Instance.question_10Panel.SetActive(false);
        Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
    }
    /// <summary>
    /// Same pattern as Question_1Panel, showing question 5 only among the question panels.
    /// </summary>
    public void Question_5Panel()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        Singleton.UIManager.Instance.question_5Panel.SetActive(true);
        Singleton.UIManager.Instance.introPanel.SetActive(false);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        Singleton.UIManager.Instance.question_10Panel.SetActive(false);
        Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
    }
    /// <summary>
    /// Same pattern as Question_1Panel, showing question 6 only among the question panels.
    /// </summary>
    public void Question_6Panel()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        Singleton.UIManager.Instance.question_6Panel.SetActive(true);
        Singleton.UIManager.Instance.introPanel.SetActive(false);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        Singleton.UIManager.Instance.question_10Panel.SetActive(false);
        Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
    }
    /// <summary>
    /// Same pattern as Question_1Panel, showing question 7 only among the question panels.
    /// </summary>
    public void Question_7Panel()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        Singleton.UIManager.Instance.question_7Panel.SetActive(true);
        Singleton.UIManager.Instance.introPanel.SetActive(false);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        Singleton.UIManager.Instance.question_10Panel.SetActive(false);
        Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
    }
    /// <summary>
    /// Same pattern as Question_1Panel, showing question 8 only among the question panels.
    /// </summary>
    public void Question_8Panel()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        Singleton.UIManager.Instance.question_8Panel.SetActive(true);
        Singleton.UIManager.Instance.introPanel.SetActive(false);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        Singleton.UIManager.Instance.question_10Panel.SetActive(false);
        Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
    }
    /// <summary>
    /// Same pattern as Question_1Panel, showing question 9 only among the question panels.
    /// </summary>
    public void Question_9Panel()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        Singleton.UIManager.Instance.question_9Panel.SetActive(true);
        Singleton.UIManager.Instance.introPanel.SetActive(false);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        Singleton.UIManager.Instance.question_10Panel.SetActive(false);
        Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
    }
    /// <summary>
    /// Same pattern as Question_1Panel, showing question 10 only among the question panels.
    /// </summary>
    public void Question_10Panel()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        Singleton.UIManager.Instance.question_10Panel.SetActive(true);
        Singleton.UIManager.Instance.introPanel.SetActive(false);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
    }
    /// <summary>
    /// Same pattern as Question_1Panel, showing the last question panel and hiding questions 1 to
    /// 10, intro and start.
    /// </summary>
    public void Question_LastPanel()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        Singleton.UIManager.Instance.question_LastPanel.SetActive(true);
        Singleton.UIManager.Instance.introPanel.SetActive(false);
        Singleton.UIManager.Instance.startPanel.SetActive(false);
        Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        Singleton.UIManager.Instance.question_10Panel.SetActive(false);
    }

    /// <summary>
    /// Hides all fifteen UIManager panels, including the loading panel, and is the step every
    /// coroutine loader runs when its load finishes. Each panel is tested with Unity's object truth
    /// check, which is false for an unassigned field or a destroyed object. An unassigned or
    /// destroyed panel is therefore skipped rather than causing an exception.
    /// </summary>
    public void ClearUI()
    {
        if (Singleton.UIManager.Instance == null) {return;}

        // The truth test on a UnityEngine.Object covers both an unassigned reference and an object
        // that has already been destroyed.
        if(Singleton.UIManager.Instance.introPanel)
        {
            Singleton.UIManager.Instance.introPanel.SetActive(false);
        }
        if(Singleton.UIManager.Instance.optionsPanel)
        {
            Singleton.UIManager.Instance.optionsPanel.SetActive(false);
        }
        if(Singleton.UIManager.Instance.startPanel)
        {
            Singleton.UIManager.Instance.startPanel.SetActive(false);
        }
        if(Singleton.UIManager.Instance.question_1Panel)
        {
            Singleton.UIManager.Instance.question_1Panel.SetActive(false);
        }
        if(Singleton.UIManager.Instance.question_2Panel)
        {
            Singleton.UIManager.Instance.question_2Panel.SetActive(false);
        }
        if(Singleton.UIManager.Instance.question_3Panel)
        {
            Singleton.UIManager.Instance.question_3Panel.SetActive(false);
        }
        if(Singleton.UIManager.Instance.question_4Panel)
        {
            Singleton.UIManager.Instance.question_4Panel.SetActive(false);
        }
        if(Singleton.UIManager.Instance.question_5Panel)
        {
            Singleton.UIManager.Instance.question_5Panel.SetActive(false);
        }
        if(Singleton.UIManager.Instance.question_6Panel)
        {
            Singleton.UIManager.Instance.question_6Panel.SetActive(false);
        }
        if(Singleton.UIManager.Instance.question_7Panel)
        {
            Singleton.UIManager.Instance.question_7Panel.SetActive(false);
        }
        if(Singleton.UIManager.Instance.question_8Panel)
        {
            Singleton.UIManager.Instance.question_8Panel.SetActive(false);
        }
        if(Singleton.UIManager.Instance.question_9Panel)
        {
            Singleton.UIManager.Instance.question_9Panel.SetActive(false);
        }
        if(Singleton.UIManager.Instance.question_10Panel)
        {
            Singleton.UIManager.Instance.question_10Panel.SetActive(false);
        }
        if(Singleton.UIManager.Instance.question_LastPanel)
        {
            Singleton.UIManager.Instance.question_LastPanel.SetActive(false);
        }
        // Hiding this panel ends the loading screen that LoadingPanel turned on; the single-panel
        // methods never turn it off.
        if(Singleton.UIManager.Instance.LoadingPanel)
        {
            Singleton.UIManager.Instance.LoadingPanel.SetActive(false);
        }

    }
}
