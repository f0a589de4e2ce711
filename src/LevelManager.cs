/*
 * Menu-button handlers that load scenes; Play resumes the scene name SaveSceneManager stored under
 * "LastLevel", or loads firstLevel when none is stored.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour
{
    [SerializeField] private string firstLevel = "Level1";

    public void Play()
    {
        if (!PlayerPrefs.HasKey("LastLevel"))
        {
            SceneManager.LoadScene(firstLevel);
        }
        else
        {
            SceneManager.LoadScene(PlayerPrefs.GetString("LastLevel")); 
        }
    }

    public void LoadScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }

    public void Exit()
    {
        Debug.Log("Exit");
        // Application.Quit has no effect in the editor, so the log marks the call there.
        Application.Quit();
    }
}
