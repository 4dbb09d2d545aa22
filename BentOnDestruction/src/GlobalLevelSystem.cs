/*
 * Persistent singleton keeping the level choice and tutorial state across scene loads. A duplicate
 * that appears when a scene reloads destroys itself in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class GlobalLevelSystem : MonoBehaviour
{

    public int pointTotal;
    public int levelSelection;
    public bool tutorialDone;

    public static GlobalLevelSystem Instance;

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
    
}
