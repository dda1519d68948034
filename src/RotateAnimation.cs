/*
 * Rotates its transform from its current rotation to a target over a given time, in world or local
 * space, with optional easing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RotateAnimation : ITransformAnimation
{

    public void RotateTo(Quaternion rot, float time, EaseType _easeType = EaseType.none, bool local = false)
    {
        this.easeType = _easeType;
        // Each call starts its own coroutine and earlier ones keep running, so call Reset first to
        // cancel a rotation in progress.
        StartCoroutine(RotateCoroutine(rot, time, local));
    }

    IEnumerator RotateCoroutine(Quaternion targetRot, float time, bool local)
    {
        // The starting rotation is taken when the coroutine begins, in the space it will write.
        Quaternion initRot = transform.rotation;
        if (local)
        {
            initRot = transform.localRotation;
        }
        float timer = 0;
        float progress = 0;
        yield return new WaitUntil(() =>
        {
            // Quaternion.Lerp clamps progress, so a timer that overshoots still lands on the
            // target.
            if (timer >= time) return true;
            if (ignoreTimeScale)
            {
                timer += Time.unscaledDeltaTime;
            }
            else
            {
                timer += Time.deltaTime;
            }

            progress = GetProgress(timer, time, easeType);
            if (local)
            {
                transform.localRotation = Quaternion.Lerp(initRot, targetRot, progress);
            }
            else
            {
                transform.rotation = Quaternion.Lerp(initRot, targetRot, progress);
            }
            return false;
        });
        // Snaps exactly to the target once the time has elapsed.
        if (local)
        {
            transform.localRotation = targetRot;
        }
        else
        {
            transform.rotation = targetRot;
        }
    }



    public override void Reset()
    {
        StopAllCoroutines();
    }
}
