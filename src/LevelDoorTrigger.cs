/*
 * Ends a level when the player enters this trigger. It first marks the level complete on the
 * panel, then reports karma for each hostage not saved, then loads SceneName.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using GameJam.PlayerController;
public class LevelDoorTrigger : MonoBehaviour
{
    [SerializeField]
    private string SceneName;

    private bool canLoad = true;

    public Hostage[] hostages;
    public KarmaSystem karmaSystem;
    public PlyerController controller;

    public CameraAnimator cameraMove;

    public SimpleLevelPanel levelPanel;

    public void Start()
    {
        // The serialized KarmaSystem is replaced by the singleton at Start.
        karmaSystem = KarmaSystem.Instance;

      
    }
    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player") )
        {
            return;
        }
        if (levelPanel != null)
        {
            levelPanel.CompleteLevel();
            Debug.Log("CompleteLevel");
        }
        // OnPlayerDontHelp is called once per unsaved hostage, so three unsaved hostages apply it
        // three times before the scene loads.
        foreach (var hostage in hostages)
        {
            if (!hostage.isSaved)
            {
                karmaSystem.OnPlayerDontHelp();
            }
        }
        if (canLoad)
        {

            // Loading the new scene comes last so the panel and karma calls above run first.
            SceneManager.LoadScene(SceneName);
            
        }
       
    }
}
