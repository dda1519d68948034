/*
 * Logs an error-level message when a collision with this object starts and on each physics step
 * while it continues.
 */
using UnityEngine;

public class AssetTest_LZ : MonoBehaviour {

    private void OnCollisionEnter(Collision collision)
    {
        Debug.LogError("enter le a");
    }

    private void OnCollisionStay(Collision collision)
    {
        Debug.LogError("stay....");
    }
}
