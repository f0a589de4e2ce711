using UnityEngine;

/// <summary>
/// Persistent singleton holding the player's karma, from 0 and kept within -100..100. Killing enemies
/// and saving hostages raise it; killing NPCs and leaving hostages behind lower it.
/// </summary>
public class KarmaSystem : MonoBehaviour
{
    public static KarmaSystem Instance;

    [SerializeField] private float killEnemyKarma = 10f;
    [SerializeField] private float killNPCKarma = -20f;
    [SerializeField] private float saveHostageKarma = 20f;
    [SerializeField] private float dontHelpKarma = -10f;

    public GameObject popupPanel;
    public bool isShowPopup;

    private float karma = 0f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public float GetKarma()
    {
        return karma;
    }

    public void OnPlayerKillEnemy()
    {
        ChangeKarma(killEnemyKarma, "Enemy killed");
    }

    public void OnPlayerKillNPC()
    {
        ChangeKarma(killNPCKarma, "NPC killed");
    }

    public void OnPlayerSaveHostage()
    {
        ChangeKarma(saveHostageKarma, "Hostage saved");
    }

    public void OnPlayerDontHelp()
    {
        ChangeKarma(dontHelpKarma, "Hostage left behind");
        // The next scene's ShowPopup shows the panel while this is set.
        isShowPopup = true;
    }

    public void ResetKarmaOnDeath()
    {
        karma = 0f;
        isShowPopup = false;
        Debug.Log("Karma reset");
    }

    private void ChangeKarma(float amount, string reason)
    {
        karma = Mathf.Clamp(karma + amount, -100f, 100f);
        Debug.Log($"{reason}: {amount:+0;-0} karma, now {karma}");
    }
}
