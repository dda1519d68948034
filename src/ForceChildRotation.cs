/*
 * Spins the object at a steady rate about axis, starting from baseRotation.
 */
using UnityEngine;

public class ForceChildRotation : MonoBehaviour
{
    public float rotateSpeed = 10f;
    public Vector3 baseRotation;
    public Vector3 axis;

    private Vector3 curRotation;

    void Start()
    {
        curRotation = baseRotation;
    }

    void LateUpdate()
    {
        // Angles accumulate as Euler degrees and the world rotation is set outright, so any parent
        // rotation is overridden. With axis (0,1,0) and speed 10, yaw grows by 10° per second.
        curRotation.Set(curRotation.x + axis.x * rotateSpeed * Time.deltaTime, curRotation.y + axis.y * rotateSpeed * Time.deltaTime, curRotation.z + axis.z * rotateSpeed * Time.deltaTime);
        transform.rotation = Quaternion.Euler(curRotation);
    }
}
