using UnityEngine;

/// <summary>
/// Preview of a shot's flight: places its dots along the path a body would take when launched
/// along this transform's forward at the given speed under the given gravity.
/// </summary>
public class ProjectileLogic : MonoBehaviour
{
    public Transform[] dots;
    /// <summary>
    /// Seconds of flight between two dots.
    /// </summary>
    public float timeStep = 0.05f;

    public void UpdateProjectile(float startSpeed, Vector3 gravity)
    {
        Vector3 velocity = transform.forward * startSpeed;
        for (int i = 0; i < dots.Length; i++)
        {
            float t = timeStep * (i + 1);
            dots[i].position = transform.position + velocity * t + gravity * (0.5f * t * t);
        }
    }
}
