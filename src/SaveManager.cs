/*
 * Keeps one persistent checkpoint record in PlayerPrefs and moves the player to it. The first
 * instance becomes the static Instance and survives scene loads, while later copies destroy
 * themselves; Awake reads the stored record into the public fields. SavePoint calls SavePosition
 * to write position, ID and name. When a save exists, Start waits teleportDelay, looks up the
 * player by tag and then calls TeleportPlayerToLastSave.
 */
using UnityEngine;
using System.Collections;
using GameJam.PlayerController;

public class SaveManager : MonoBehaviour
{
    public static SaveManager Instance;

    public Vector3 lastSavePosition;
    public int lastSaveID = -1;
    public string lastSaveName = "None";
    [SerializeField] GameObject player;
    [SerializeField] private bool teleportOnStart = true;
    [SerializeField] private float teleportDelay = 0.5f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            LoadSaveData();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        if (teleportOnStart && HasSave())
        {
            StartCoroutine(TeleportAfterDelay());
        }
    }

    private IEnumerator TeleportAfterDelay()
    {
        yield return new WaitForSeconds(teleportDelay);

        int attempts = 0;
        // Polls up to 10 times 0.1 seconds apart, so with the default delay the player is looked
        // for over roughly 1.5 seconds in total before the error is logged.
        while (player == null && attempts < 10)
        {
            player = GameObject.FindGameObjectWithTag("Player");
            if (player == null)
            {
                yield return new WaitForSeconds(0.1f);
                attempts++;
            }
        }

        if (player != null)
        {
            TeleportPlayerToLastSave();
        }
        else
        {
            Debug.LogError("Player not found after multiple attempts!");
        }
    }

    public void SavePosition(Vector3 position, int id, string name)
    {
        lastSavePosition = position;
        lastSaveID = id;
        lastSaveName = name;

        PlayerPrefs.SetFloat("SaveX", position.x);
        PlayerPrefs.SetFloat("SaveY", position.y);
        PlayerPrefs.SetFloat("SaveZ", position.z);
        PlayerPrefs.SetInt("SaveID", id);
        PlayerPrefs.SetString("SaveName", name);
        // Save writes the keys to storage right away instead of waiting for the application to
        // quit.
        PlayerPrefs.Save();

        Debug.Log($"Saved: {name} at {position}");
    }

    public void LoadSaveData()
    {
        // SaveX alone marks a save as present, matching HasSave; the ID and name fall back to -1
        // and "None" if their keys are missing.
        if (PlayerPrefs.HasKey("SaveX"))
        {
            float x = PlayerPrefs.GetFloat("SaveX");
            float y = PlayerPrefs.GetFloat("SaveY");
            float z = PlayerPrefs.GetFloat("SaveZ");

            lastSavePosition = new Vector3(x, y, z);
            lastSaveID = PlayerPrefs.GetInt("SaveID", -1);
            lastSaveName = PlayerPrefs.GetString("SaveName", "None");

            Debug.Log($"Loaded save: {lastSaveName} at {lastSavePosition}");
        }
        else
        {
            Debug.Log("No save found");
        }
    }

    public bool HasSave()
    {
        return PlayerPrefs.HasKey("SaveX");
    }

    public void TeleportPlayerToLastSave()
    {
        if (player == null)
        {
            player = GameObject.FindGameObjectWithTag("Player");

            if (player == null)
            {
                Debug.LogError("Player not found!");
                return;
            }
        }

        if (HasSave())
        {
            // Re-reads PlayerPrefs first, so the teleport uses the stored record rather than any
            // field values changed since.
            LoadSaveData();
            player.GetComponent<PlyerController>().TeleportTo(lastSavePosition);
            Debug.Log($"TELEPORTED to: {lastSaveName} at {lastSavePosition}");
        }
        else
        {
            Debug.Log("No save to load!");
        }
    }

    public void ClearSave()
    {
        PlayerPrefs.DeleteKey("SaveX");
        PlayerPrefs.DeleteKey("SaveY");
        PlayerPrefs.DeleteKey("SaveZ");
        PlayerPrefs.DeleteKey("SaveID");
        PlayerPrefs.DeleteKey("SaveName");
        PlayerPrefs.Save();

        // Restores the same defaults the field initializers use, so after this HasSave is false
        // and the fields read as no save.
        lastSaveID = -1;
        lastSaveName = "None";
        lastSavePosition = Vector3.zero;

        Debug.Log("Save cleared!");
    }
}
