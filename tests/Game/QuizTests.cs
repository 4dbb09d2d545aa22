/*
 * Tests the quiz's point and level singletons on the quiz scene that GameHost boots before each
 * test. The first instances must survive scene loads, while later copies are destroyed. Answer
 * buttons add element points, and totalling loads the scene named after the highest element. On a
 * tie, the element the test calls last asked wins.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class QuizTests : GameHost
{
    [Fact]
    public void G1_FirstInstancesSurviveSceneLoadsAndLaterCopiesGo()
    {
        var points = GlobalPointSystem.Instance;
        var events = Find("EventSystem");
        // Adding a point before the load lets the check below show that the kept instance still
        // holds the count of 1.
        points.AddWater();

        SceneManager.LoadScene(GameScenes.Quiz);
        EngineHost.RunFrames(2);

        Assert.Same(points, GlobalPointSystem.Instance);
        Assert.Equal(1, GlobalPointSystem.Instance.pointWater);
        Assert.Single(Object.FindObjectsOfType<GlobalPointSystem>());
        Assert.Single(Object.FindObjectsOfType<GlobalLevelSystem>());
        Assert.Single(Object.FindObjectsOfType<Singleton.UIManager>());
        // The second event system is not kept: it stays with its scene and goes with the next load.
        Assert.Equal(2, Object.FindObjectsOfType<DontDestroyScript>().Length);
        SceneManager.LoadScene("MapEntry");
        EngineHost.RunFrames(2);
        // Unity's overloaded comparison treats destroyed objects as null, so this shows the first
        // event system outlived both loads.
        Assert.True(events != null);
        Assert.Single(Object.FindObjectsOfType<DontDestroyScript>());
    }

    [Fact]
    public void G2_AnswersAddPointsAndTheHighestElementLoads()
    {
        Click("FireButton");
        Click("FireButton");
        Click("EarthButton");
        var points = GlobalPointSystem.Instance;
        // Each answer adds to its element and to the total: two Fire clicks and one Earth click
        // give Fire 2, Earth 1 and total 3.
        Assert.Equal((2, 0, 1, 0, 3), (points.pointFire, points.pointAir, points.pointEarth, points.pointWater, points.pointTotal));

        Click("TotalButton");
        EngineHost.Frame();

        Assert.Equal("Fire", Active);
        Assert.Equal("Fire", points.majorElement);
    }

    [Fact]
    public void G2_OnATieTheLastAskedWinsAndSetsTheMajor()
    {
        var points = GlobalPointSystem.Instance;
        points.AddAir();
        points.AddWater();
        // Air and Water tie at 1; the expected winner, Water, is the one the test name calls last
        // asked.
        points.GetTotal();
        EngineHost.Frame();

        Assert.Equal("Water", Active);
        Assert.Equal("Water", points.majorElement);

        // The major button overwrites majorElement directly, whatever the points say.
        Click("MajorEarthButton");
        Assert.Equal("Earth", points.majorElement);
    }
}
