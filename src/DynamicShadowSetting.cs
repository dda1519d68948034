using UnityEngine;

/// <summary>
/// Scales the shadow distance with the camera's height above ground, so low cameras use short,
/// sharper shadow ranges.
/// </summary>
public class DynamicShadowSetting : MonoBehaviour
{
    private Vector3 cameraRayDirection;
    private float smoothedHeight;
    private float m_ChangeSpeed;

    public float minHeight = 2f;
    public float minShadowDistance = 10f;
    public float maxHeight = 10f;
    public float maxShadowDistance = 45f;
    public float adaptTime = 0.1f;

    private float m_OriginalStrength = 1f;

    void OnEnable()
    {
        smoothedHeight = maxHeight;
    }

    public void Update()
    {
        // Cast a ray down from the camera to work out the height above the terrain
        Ray ray = new Ray(Camera.main.transform.position, Vector3.down);
        // Without a ground hit within 99 units, the camera's world Y is used as the height.
        float targetHeight = Camera.main.transform.position.y;

        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 99, GlobalSettings.groundLayer))
        {
            targetHeight = hit.distance;
        }

        // adapt the actual height so that we don't get abrupt switches
        if (Mathf.Abs(targetHeight - smoothedHeight) > 1f)
        {
            // Differences of 1 unit or less are ignored, so small bumps do not keep shifting the
            // shadow distance.
            smoothedHeight = Mathf.SmoothDamp(smoothedHeight, targetHeight, ref m_ChangeSpeed, adaptTime);
        }
        // work out the desired shadow distance
        {
            // Heights are clamped to the min/max range; with defaults a height of 6 gives strength
            // 0.5 and a distance of 27.5.
            float strength = Mathf.InverseLerp(minHeight, maxHeight, smoothedHeight);
            QualitySettings.shadowDistance = Mathf.Lerp(minShadowDistance, maxShadowDistance, strength);
        }
    }
}
