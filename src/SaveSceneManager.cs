/*
 * Records the active scene as "LastLevel" on Start, which LevelManager.Play reads, and loads
 * scenes after resetting karma, health to 100, the cursor lock and the time scale.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SaveSceneManager:MonoBehaviour
{
    void Start()
    {
        PlayerPrefs.SetString("LastLevel", SceneManager.GetActiveScene().name);
        PlayerPrefs.Save();
    }
    public void NewGame()
    {
        // Removing the key makes a later Play start from its first level.
        PlayerPrefs.DeleteKey("LastLevel");
        PlayerPrefs.Save();
        KarmaSystem.Instance.ResetKarmaOnDeath();
        healthSystem.Instance.health = 100f;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        // Time scale persists across scene loads, so any pause freeze is undone here.
        Time.timeScale = 1f;
        SceneManager.LoadScene("SampleScene");
        Debug.Log("New Game started - saves cleared");
    }

    public void LoadScene(string SceneName)
    {
        KarmaSystem.Instance.ResetKarmaOnDeath();
        healthSystem.Instance.health = 100f;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        Time.timeScale = 1f;
        SceneManager.LoadScene(SceneName);
        Debug.Log("New Game started - saves cleared");
    }
}
