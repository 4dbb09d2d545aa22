/*
 * Static handle, set in Awake, through which callers show the game-over pop-up when one is
 * assigned.
 */
using UnityEngine;

public class EntityTargetCounter : MonoBehaviour
{
    public static EntityTargetCounter Instance;

    public GameObject gameOverPopUp;

    private void Awake()
    {
        Instance = this;
    }

    public void GameOverPopUp()
    {
        if (gameOverPopUp != null)
        {
            gameOverPopUp.SetActive(true);
        }
    }
}
