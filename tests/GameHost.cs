using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as examples/Game does (build list, default world, the quiz scene) on a fresh
/// engine stand-in for each test.
/// </summary>
public abstract class GameHost : IDisposable
{
    protected GameHost()
    {
        EngineHost.Reset();
        ResetStatics();
        GameScenes.RegisterBuildList();
        EngineHost.Boot();
        SceneManager.LoadScene(GameScenes.Quiz);
        EngineHost.Frame();
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }

    /// <summary>
    /// The game's own static singletons outlive a stand-in reset, as they would outlive a play
    /// session in the editor without domain reload; each test starts them empty.
    /// </summary>
    static void ResetStatics()
    {
        foreach (var type in typeof(GlobalPointSystem).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            foreach (var f in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                if (f.IsLiteral || f.IsInitOnly) continue;
                if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(bool)) f.SetValue(null, f.FieldType == typeof(bool) ? false : null);
            }
        }
    }

    protected static GameObject Find(string name) => Commands.Find(name);

    protected static void Click(string name)
    {
        EngineHost.Click(Find(name));
        EngineHost.Frame();
    }

    protected static string Active => SceneManager.GetActiveScene().name;
}
