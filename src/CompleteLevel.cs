using UnityEngine;

public class CompleteLevel : MonoBehaviour
{
    public SimpleLevelPanel levelPanel;
    private void OnTriggerEnter(Collider other)
    {
        if (levelPanel != null)
        {
            levelPanel.CompleteLevel();
            Debug.Log("Complete level");
        }
    }
}
