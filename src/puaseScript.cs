/*
 * Pause menu driven by InputManager's OnPausePressed event: pausing freezes scaled time with a
 * timeScale of 0, shows the panel and frees the cursor, and unpausing reverses all three. Resume
 * does the same for a UI button, and the menu and quit handlers restore the time scale first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using GameJam.Manager;

public class puaseScript : MonoBehaviour
{
    public GameObject pausePanel;

    private bool isPaused = false;
    private InputManager inputManager;

    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        pausePanel.SetActive(false);

        inputManager = FindFirstObjectByType<InputManager>();
        if (inputManager != null)
        {
            // The subscription is removed in OnDestroy, so the event stops calling this object
            // once it is destroyed.
            inputManager.OnPausePressed += TogglePause;
        }
    }

    public void TogglePause()
    {
        isPaused = !isPaused;

        Time.timeScale = isPaused ? 0 : 1;

        pausePanel.SetActive(isPaused);

        if (isPaused)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            if (inputManager != null)
            {
                // Every unpause path calls ResetPause, both here and in Resume.
                inputManager.ResetPause();
            }
        }
    }
    
    public void Resume()
    {
        // Returning early when not paused keeps a stray call from touching the time scale or the
        // cursor during play.
        if (!isPaused) return;

        isPaused = false;
        Time.timeScale = 1f;

        pausePanel.SetActive(false);

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        if (inputManager != null)
        {
            inputManager.ResetPause();
        }
    }

    public void GoToMenu(string menuSceneName)
    {
        // Time scale is global and survives the scene load, so it is reset before leaving.
        Time.timeScale = 1f;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        SceneManager.LoadScene(menuSceneName);
    }

    public void QuitGame()
    {
        Time.timeScale = 1f;

        Application.Quit();
    }
    
    void OnDestroy()
    {
        if (inputManager != null)
        {
            inputManager.OnPausePressed -= TogglePause;
        }
    }
}
