/*
 * Trigger checkpoint: when an object tagged Player enters, it stores this checkpoint's position,
 * ID and name through the SaveManager singleton, overwriting any earlier save.
 */
using UnityEngine;

public class SavePoint : MonoBehaviour
{
    [SerializeField] private int savePointID;
    [SerializeField] private string savePointName = "Checkpoint";
    [SerializeField] private bool showDebugMessage = true;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // The saved point is this transform's position, not where the player's collider was.
            SaveManager.Instance.SavePosition(transform.position, savePointID, savePointName);
            if (showDebugMessage)
            {
                Debug.Log($"Saved at: {savePointName} (ID: {savePointID})");
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, 0.5f);
        Gizmos.color = Color.yellow;
        Gizmos.DrawRay(transform.position, Vector3.up * 0.5f);
    }
}
