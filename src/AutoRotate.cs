using UnityEngine;

/// <summary>
/// Spins the object around axis at rotateSpeed degrees a second while enabled.
/// </summary>
public class AutoRotate : MonoBehaviour
{
    public float rotateSpeed = 90f;
    public Vector3 axis = Vector3.up;

    void Update()
    {
        transform.Rotate(axis, rotateSpeed * Time.deltaTime);
    }
}
