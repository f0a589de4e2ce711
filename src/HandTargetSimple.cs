/*
 * Keeps this object at a fixed offset from a camera and matches its rotation each frame.
 */
using UnityEngine;

public class HandTargetSimple : MonoBehaviour
{
    [SerializeField]
    private Transform cameraTransform;
    
    [SerializeField]
    private Vector3 offset = new Vector3(0.3f, -0.2f, 0.5f);
    
    private void LateUpdate()
    {
        if (cameraTransform == null) return;
        
        // Просто следуем за камерой
        transform.position = cameraTransform.position + cameraTransform.TransformDirection(offset);
        transform.rotation = cameraTransform.rotation;
    }
}
