using UnityEngine;

/// <summary>
/// Shakes the camera by swinging its field of view around the value it had when the shake began.
/// A shake starts when InShake is set, lasts duration seconds at frequency swings a second, the
/// swing starting at offsetScale degrees and multiplied by dampMultiplier after each swing.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraShakeFov : MonoBehaviour
{
    public enum Mode
    {
        /// <summary>Swings in and out at a fixed frequency.</summary>
        fix,
        /// <summary>Only widens the view, swinging faster as the shake goes on.</summary>
        fasterExpand,
    }

    public Mode mode = Mode.fix;
    public float duration = 0.5f;
    public float frequency = 10f;
    public float offsetScale = 5f;
    public float dampMultiplier = 0.9f;

    Camera cam;
    bool inShake;
    bool shaking;
    float baseFov;
    float timer;

    public bool InShake
    {
        get { return inShake; }
        set { inShake = value; }
    }

    void Awake()
    {
        cam = GetComponent<Camera>();
    }

    void LateUpdate()
    {
        if (!inShake)
        {
            return;
        }
        if (!shaking)
        {
            shaking = true;
            baseFov = cam.fieldOfView;
            timer = 0f;
        }
        timer += Time.unscaledDeltaTime;
        if (timer >= duration)
        {
            cam.fieldOfView = baseFov;
            shaking = false;
            inShake = false;
            return;
        }
        float swings = timer * frequency;
        if (mode == Mode.fasterExpand)
        {
            swings *= 1f + timer / duration;
        }
        float amplitude = offsetScale * Mathf.Pow(dampMultiplier, Mathf.Floor(swings));
        float wave = Mathf.Sin(swings * 2f * Mathf.PI);
        if (mode == Mode.fasterExpand)
        {
            wave = Mathf.Abs(wave);
        }
        cam.fieldOfView = baseFov + amplitude * wave;
    }
}
