using UnityEngine;

/// <summary>
/// Persistent singleton holding the player's health. Full health is 100.
/// </summary>
public class healthSystem : MonoBehaviour
{
    public static healthSystem Instance;

    public float health = 100f;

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
}
