/*
 * Reports whether any collider tagged Dark overlaps a 0.3-unit sphere around a world position.
 */
using UnityEngine;

public class DarkZone : MonoBehaviour
{
    public static bool IsDark(Vector3 pos)
    {
        Collider[] hits = Physics.OverlapSphere(pos, 0.3f);
        foreach (Collider col in hits)
        {
            if (col.CompareTag("Dark"))
                return true;
        }
        return false;
    }
}
