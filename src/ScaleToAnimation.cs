/*
 * Tweens localScale to a target over totalTime with easing, then waits a short delay, stops its
 * coroutines and invokes the completion callback. ScaleTo records the start and end, duration and
 * ease, then starts ScaleToCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScaleToAnimation : ITransformAnimation
{
    public delegate void OnAnimationStart();
    public delegate void OnAnimationComplete(GameObject go);

    /// <summary>
    /// Replaced only when a non-null callback is passed and never cleared, so a later ScaleTo
    /// without a callback invokes the earlier one again.
    /// </summary>
    public OnAnimationComplete onAnimationComplete;

    Vector3 startScale;
    Vector3 endScale;

    float onAnimationCompleteDelayTimer = 0f;
    float onAnimationCompleteDelayTime = 0.02f;


    IEnumerator ScaleToCoroutine()
    {
        float timer = 0f;
        float progress = 0;
        yield return new WaitUntil(() =>
        {
            if (timer > totalTime)
            {
                return true;
            }
            timer += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            progress = GetProgress(timer, totalTime, easeType);
            transform.localScale = Vector3.Lerp(startScale, endScale, progress);
            return false;
        });
        // Snaps to the exact target after the timed steps.
        transform.localScale = endScale;

        // Waits 0.02 seconds in the chosen time base before finishing.
        if (onAnimationCompleteDelayTime > 0f)
        {
            timer = 0f;
            yield return new WaitUntil(() =>
            {
                if (timer < onAnimationCompleteDelayTime)
                {
                    timer += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                    return false;
                }
                else
                {
                    return true;
                }
            });
        }

        // Stops every coroutine on this component, including any other scale started in the
        // meantime.
        Reset();

        if (onAnimationComplete != null)
        {
            onAnimationComplete(gameObject);
        }
    }

    public void ScaleTo(Vector3 scale, float _totalTime, EaseType easeType)
    {
        ScaleTo(scale, _totalTime, easeType, null, null);
    }

    public void ScaleTo(Vector3 scale, float _totalTime, EaseType easeType,
        OnAnimationStart _onAnimationStart, OnAnimationComplete _onAnimationComplete)
    {
        if (_onAnimationStart != null)
        {
            _onAnimationStart();
        }

        if (_onAnimationComplete != null)
        {
            onAnimationComplete = _onAnimationComplete;
        }
        startScale = transform.localScale;
        endScale = scale;
        totalTime = _totalTime;
        this.easeType = easeType;

        // A running scale is not stopped first. Whichever coroutine finishes first calls Reset and
        // ends the others.
        StartCoroutine(ScaleToCoroutine());
    }

    public override void Reset()
    {
        StopAllCoroutines();
    }
}
