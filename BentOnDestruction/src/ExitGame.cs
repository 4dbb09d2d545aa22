/*
 * Public hook that quits the running player through Application.Quit.
 */
using UnityEngine;

public class ExitGame : MonoBehaviour
{
    public void doExitGame()
    {
        Application.Quit();
    }
}
