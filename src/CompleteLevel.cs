/*
 * When a Player-tagged collider enters this trigger, calls CompleteLevel on the assigned panel,
 * once for every entry.
 */
using UnityEngine;

public class CompleteLevel : MonoBehaviour
{
    public SimpleLevelPanel levelPanel;
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") && levelPanel != null)
        {
            levelPanel.CompleteLevel();
            Debug.Log("Complete level");
        }
    }
}
