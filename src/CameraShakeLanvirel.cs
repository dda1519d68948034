using UnityEngine;

/// <summary>
/// Shakes the camera's position around where it stood when the shake began. A shake starts when
/// ifShake is set and lasts duration seconds, moving up to offsetScale at frequency steps a second.
/// damperMode 0 keeps the strength, any other value fades it out over the shake; unscaleTime runs
/// the shake in real time.
/// </summary>
public class CameraShakeLanvirel : MonoBehaviour
{
    public bool ifShake;
    public int damperMode;
    public float frequency = 30f;
    public float duration = 1f;
    public float offsetScale = 0.5f;
    public bool unscaleTime;

    bool shaking;
    Vector3 originPosition;
    float timer;
    float stepTimer;

    public void invokeShake(float shakeDuration)
    {
        if (!ifShake)
        {
            ifShake = true;
            duration = shakeDuration;
        }
    }

    public void stopShake()
    {
        if (shaking)
        {
            transform.localPosition = originPosition;
        }
        shaking = false;
        ifShake = false;
    }

    void LateUpdate()
    {
        if (!ifShake)
        {
            return;
        }
        if (!shaking)
        {
            shaking = true;
            originPosition = transform.localPosition;
            timer = 0f;
            stepTimer = 0f;
        }
        float dt = unscaleTime ? Time.unscaledDeltaTime : Time.deltaTime;
        timer += dt;
        if (timer >= duration)
        {
            stopShake();
            return;
        }
        stepTimer -= dt;
        if (stepTimer > 0f)
        {
            return;
        }
        stepTimer = frequency > 0f ? 1f / frequency : 0f;
        float strength = damperMode == 0 ? offsetScale : offsetScale * (1f - timer / duration);
        transform.localPosition = originPosition + Random.insideUnitSphere * strength;
    }
}
