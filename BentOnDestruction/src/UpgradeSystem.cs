using UnityEngine;

/// <summary>
/// Persistent singleton carrying the chosen upgrade into the levels.
/// </summary>
public class UpgradeSystem : MonoBehaviour
{
    public bool isUpgradeLives;
    public int upgradedLives = 100;

    public static UpgradeSystem Instance;

    private void Awake()
    {
        // The first instance survives scene loads; a later copy destroys itself.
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

    /// <summary>
    /// The lives a level starts with when the lives upgrade is chosen.
    /// </summary>
    public int UpgrateLivesCounter()
    {
        return upgradedLives;
    }
}
