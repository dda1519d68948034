using UnityEngine;

/// <summary>
/// Destroys its effect object once its particle systems have stopped playing, or after the time
/// given by SetDestroyTime.
/// </summary>
public class ParticleSystemAutoDestroy : MonoBehaviour
{
    ParticleSystem[] particleSystems;
    float destroyTime = -1f;
    float timer;

    void OnEnable()
    {
        particleSystems = GetComponentsInChildren<ParticleSystem>(true);
        timer = 0f;
    }

    public void SetDestroyTime(float time)
    {
        destroyTime = time;
        timer = 0f;
    }

    void Update()
    {
        timer += Time.deltaTime;
        if (destroyTime >= 0f)
        {
            if (timer >= destroyTime)
            {
                Destroy(gameObject);
            }
            return;
        }
        foreach (ParticleSystem ps in particleSystems)
        {
            if (ps != null && ps.isPlaying)
            {
                return;
            }
        }
        Destroy(gameObject);
    }
}
