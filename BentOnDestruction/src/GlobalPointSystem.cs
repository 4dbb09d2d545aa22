/*
 * Holds the whole run's element points, tokens, quiz flags and chosen elements, reached through
 * the static Instance. Awake keeps the first copy alive across scene loads and destroys later
 * ones, so every scene reads and writes the same values. Each Add method raises one element and
 * the total together. GetTotal finds the highest element, records it as majorElement and loads
 * that element's scene.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class GlobalPointSystem : MonoBehaviour
{

    public int pointTotal;

    public int pointFire;
    public int pointAir;
    public int pointEarth;
    public int pointWater;

    public int tokenFire;
    public int tokenAir;
    public int tokenEarth;
    public int tokenWater;

    public string personalityType;

    /// <summary>
    /// Read by MapController, which swaps one question button for its answered marker for each flag
    /// that is set.
    /// </summary>
    public bool q1trigger;
    public bool q2trigger;
    public bool q3trigger;
    public bool q4trigger;
    public bool q5trigger;
    public bool q6trigger;
    public bool q7trigger;
    public bool q8trigger;

    /// <summary>
    /// Compared against lowercase names elsewhere, while majorElement and minorElement hold
    /// capitalised ones.
    /// </summary>
    public string elementType;

    /// <summary>
    /// MapController compares minorElement with this initial value to tell whether a minor element
    /// has been picked yet.
    /// </summary>
    public string majorElement="";
    public string minorElement="";

    public static GlobalPointSystem Instance;

    private void Awake()
    {
        if (Instance == null)
        {
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    public void AddFire()
    {
        pointFire += 1;
        pointTotal += 1;
    }
    public void AddAir()
    {
        pointAir += 1;
        pointTotal += 1;
    }

    public void AddEarth()
    {
        pointEarth += 1;
        pointTotal += 1;
    }

    public void AddWater()
    {
        pointWater += 1;
        pointTotal += 1;
    }

    public void GetTotal()
    {
        Debug.Log("Fire total is" + pointFire.ToString());
        Debug.Log("Air total is" + pointAir.ToString());
        Debug.Log("Earth total is" + pointEarth.ToString());
        Debug.Log("Water total is" + pointWater.ToString());

        // Each branch records its element as the major one, so the last asked matches the scene loaded.
        if(pointFire == Mathf.Max(pointFire,pointAir,pointEarth,pointWater)){
            AddMajorFire();
            SceneManager.LoadScene("Fire", LoadSceneMode.Single);
        }

        // Example: Fire 4, Air 7, Earth 7 and Water 2 run both this branch and the Earth one, so
        // Earth is recorded and loaded last.
        if(pointAir == Mathf.Max(pointFire,pointAir,pointEarth,pointWater)){
            AddMajorAir();
            SceneManager.LoadScene("Air", LoadSceneMode.Single);
        }

        if(pointEarth == Mathf.Max(pointFire,pointAir,pointEarth,pointWater)){
            AddMajorEarth();
            SceneManager.LoadScene("Earth", LoadSceneMode.Single);
        }

        if(pointWater == Mathf.Max(pointFire,pointAir,pointEarth,pointWater)){
            AddMajorWater();
            SceneManager.LoadScene("Water", LoadSceneMode.Single);
        }
    }

    public void GetTokenTotal()
    {
    }

    public void EnemyDestroyed()
    {
        Debug.Log("meanie down");
    }
    public void AddMajorFire()
    {
        majorElement = "Fire";
    }
    public void AddMajorAir()
    {
        majorElement = "Air";
    }
    public void AddMajorEarth()
    {
        majorElement = "Earth";
    }

    public void AddMajorWater()
    {
        majorElement = "Water";
    }
    
}
