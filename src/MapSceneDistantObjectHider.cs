/*
 * Shows or hides obj depending on how far this object lies along z in front of or behind the main
 * camera, with a separate limit for each side. Update re-tests only in frames where the camera has
 * moved since the last frame.
 */
using UnityEngine;

public class MapSceneDistantObjectHider : MonoBehaviour 
{
    public float maxPosDistance;
    public float maxNegDistance;
    public GameObject obj;

    Transform theCameraTransform;
    Vector3 prevCamPos;

    void Awake()
    {
        theCameraTransform = Camera.main.transform;
    }

    // Update is called once per frame
    void Update()
    {
        if (theCameraTransform == null)
            return;

        if (prevCamPos != theCameraTransform.position)
        {
            if (transform.position.z > theCameraTransform.position.z)
            {
                // Example: object z 50, camera z 10, maxPosDistance 30; the gap of 40 exceeds 30,
                // so obj is hidden.
                if (transform.position.z - theCameraTransform.position.z > maxPosDistance)
                    obj.SetActive(false);
                else
                    obj.SetActive(true);
            }
            else
            {
                // Equal z values land here with a gap of 0, so obj is shown unless maxNegDistance
                // is negative.
                if (theCameraTransform.position.z - transform.position.z > maxNegDistance)
                    obj.SetActive(false);
                else
                    obj.SetActive(true);
            }
        }

        // prevCamPos starts at zero, so the first frame tests unless the camera sits at the
        // origin.
        prevCamPos = theCameraTransform.position;
    }
}
