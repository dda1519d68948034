/*
 * Base for transform tweens. It holds the duration, the time-scale choice, the ease type and an
 * abstract Reset, and maps elapsed time to eased progress.
 */
using UnityEngine;

public abstract class ITransformAnimation : MonoBehaviour
{
    public bool ignoreTimeScale = false;
    public float totalTime;
    protected EaseType easeType;

    public abstract void Reset();

    public static float GetProgress(float _timer, float _time, EaseType _easeType)
    {
        // Progress is not clamped, so a timer past _time gives values above 1. For example, with
        // easeInQuad a timer of 0.35 against 0.3 gives about 1.36.
        float progress = _timer / _time;
        if (_easeType == EaseType.none)
        {
        }
        else if (_easeType == EaseType.easeInQuad)
        {
            progress = progress * progress;
        }
        else if (_easeType == EaseType.easeOutQuad)
        {
            // At 0.5 this gives 0.5 × 1.5 = 0.75, ahead of linear.
            progress = progress * (2 - progress);
        }
        else if (_easeType == EaseType.easeInOutQuad)
        {

            progress = progress < .5 ?
            2 * progress * progress : -1 + (4 - 2 * progress) * progress;
        }
        else if(_easeType == EaseType.easeInOutExpo)
        {
            // The first half is cubic, so 0.25 gives 4 × 0.015625 = 0.0625.
            progress = progress < 0.5 ?
            4 * progress * progress * progress : (progress - 1) * (2 * progress - 2) * (2 * progress - 2) + 1;
        }
        
        return progress;
    }
}
