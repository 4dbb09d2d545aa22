/*
 * Picks the meanie array and objective for the run's element in Awake. ChooseLevel1 to
 * ChooseLevel7 each write their fixed number to GlobalLevelSystem.Instance.levelSelection. Both
 * rely on the persistent singletons already existing when this object wakes.
 */
using UnityEngine;

public class LevelSystem : MonoBehaviour
{

    public int pointTotal;
    /// <summary>
    /// Unity serialises these public arrays, so values assigned in the inspector replace these
    /// initial sizes.
    /// </summary>
    public GameObject[] FireMeanies = new GameObject[5];
    public GameObject[] AirMeanies = new GameObject[5];
    public GameObject[] EarthMeanies = new GameObject[5];
    public GameObject[] WaterMeanies = new GameObject[5];

    /// <summary>
    /// Indexed by element in the order fire, air, earth, water, matching the switch in Awake.
    /// </summary>
    public GameObject[] Objectives = new GameObject[4];

    GameObject[] Meanies = new GameObject[5];
    public string elementType;
    public int levelSelection;

    public GameObject wallPrefab;
    public GameObject enemyPrefab;
    public GameObject targetContainer;
    public GameObject helper;
    public GameObject instructions, instructions2;

    public bool tutorialDone;

    private GameObject _orb;

    void Awake()
    {
        elementType = GlobalPointSystem.Instance.elementType;
        // Example: elementType "air" selects AirMeanies and Objectives[1]. Any other value,
        // including a capitalised name, falls to default, which leaves Meanies as its own
        // five-slot array and _orb unset.
        switch(elementType){
            case "fire":
                Meanies = FireMeanies;
                _orb = Objectives[0];
                break;
            case "air":
                Meanies = AirMeanies;
                _orb = Objectives[1];
                break;
            case "earth":
                Meanies = EarthMeanies;
                _orb = Objectives[2];
                break;
            case "water":
                Meanies = WaterMeanies;
                _orb = Objectives[3];
                break;
            default:
                return;
        }

        

    }
    public void ChooseLevel1()
    {
        GlobalLevelSystem.Instance.levelSelection = 1;
    }

    public void ChooseLevel2()
    {
        GlobalLevelSystem.Instance.levelSelection = 2;
    }

    public void ChooseLevel3()
    {
        GlobalLevelSystem.Instance.levelSelection = 3;
    }

    public void ChooseLevel4()
    {
        GlobalLevelSystem.Instance.levelSelection = 4;
    }

    public void ChooseLevel5()
    {
        GlobalLevelSystem.Instance.levelSelection = 5;
    }

    public void ChooseLevel6()
    {
        GlobalLevelSystem.Instance.levelSelection = 6;
    }

    public void ChooseLevel7()
    {
        GlobalLevelSystem.Instance.levelSelection = 7;
    }

    



}
