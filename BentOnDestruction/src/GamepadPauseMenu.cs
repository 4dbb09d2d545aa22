using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Escape or the gamepad's start button toggles the pause menu. IsGamePaused is static, so it
/// outlives the scene; ResumeGame clears it before scene changes.
/// </summary>
public class GamepadPauseMenu : MonoBehaviour
{
    public static bool IsGamePaused;

    public GameObject pauseMenu;

    private static GamepadPauseMenu _current;

    private void Awake()
    {
        _current = this;
    }

    private void Update()
    {
        bool toggle = Input.GetKeyDown(KeyCode.Escape) ||
                      (Gamepad.current != null && Gamepad.current.startButton.wasPressedThisFrame);
        if (!toggle) return;

        if (IsGamePaused)
        {
            ResumeGame();
        }
        else
        {
            PauseGame();
        }
    }

    private static void PauseGame()
    {
        IsGamePaused = true;
        Time.timeScale = 0f;
        if (_current != null && _current.pauseMenu != null)
        {
            _current.pauseMenu.SetActive(true);
        }
    }

    public static void ResumeGame()
    {
        IsGamePaused = false;
        Time.timeScale = 1f;
        if (_current != null && _current.pauseMenu != null)
        {
            _current.pauseMenu.SetActive(false);
        }
    }
}
