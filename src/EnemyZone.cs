/*
 * Draws the zone radius as a coloured wire sphere in the editor when the object is selected.
 */
using UnityEngine;

public class EnemyZone : MonoBehaviour
{
    [SerializeField] private float zoneRadius = 10f;
    [SerializeField] private Color zoneColor = Color.green;

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = zoneColor;
        Gizmos.DrawWireSphere(transform.position, zoneRadius);
    }
}
