using UnityEngine;

/// <summary>
/// Keeps the object (a world-space bubble) turned to the main camera while it is within
/// maxDistanceToCamera of it.
/// </summary>
public class AlwaysLookAtCamera : MonoBehaviour
{
    public float maxDistanceToCamera = 100f;

    void LateUpdate()
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return;
        }
        Vector3 toObject = transform.position - cam.transform.position;
        if (toObject.magnitude > maxDistanceToCamera)
        {
            return;
        }
        transform.rotation = Quaternion.LookRotation(toObject, cam.transform.up);
    }
}
