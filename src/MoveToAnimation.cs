/*
 * Moves its transform to a target over time, either in a straight line in local or world space or
 * along a curve through a raised midpoint. Both entry points record the start, end, duration, ease
 * and completion callback, stop any running move, then start MoveToCoroutine. Each frame the
 * coroutine turns elapsed time into eased progress, then snaps to the end and fires the callback
 * once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MoveToAnimation : ITransformAnimation
{
    public delegate void AnimationEvent(GameObject go);
    
    /// <summary>
    /// A new move replaces this callback, null included, so an interrupted move's callback never
    /// runs.
    /// </summary>
    public AnimationEvent onAnimationComplete;
    
    public bool isLocal = false;
    public enum MoveStyle
    {
        linear,
        bezier
    }
    MoveStyle currentMoveStyle;

    Vector3 startPosition;
    Vector3 endPosition;
    Vector3 curveMidPosition;

    Coroutine mainCoroutine = null;
    float onAnimationCompleteDelayTime = 0.02f;

    IEnumerator MoveToCoroutine()
    {
        float timer = 0f;
        float progress = 0;
        yield return new WaitUntil(() =>
        {
            // The check comes before the increment, so the last stepped frame can use a timer past
            // totalTime. For example, with totalTime 0.3 and 0.1-second frames the timer reaches
            // 0.4 and Lerp clamps progress 1.33 to 1.
            if (timer > totalTime)
            {
                return true;
            }
            timer += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            progress = GetProgress(timer, totalTime, easeType);
            if (currentMoveStyle == MoveStyle.linear)
            {
                if (isLocal)
                {
                    transform.localPosition = Vector3.Lerp(startPosition, endPosition, progress);
                }
                else
                {
                    transform.position = Vector3.Lerp(startPosition, endPosition, progress);
                }
            }
            else if (currentMoveStyle == MoveStyle.bezier)
            {
                // Curve moves always write the world position, whatever isLocal says.
                transform.position = BezierCurve.GetPoint(startPosition, curveMidPosition, endPosition, progress);
            }
            return false;
        });
        // Only linear local moves snap in local space; curve moves snap the world position.
        if (isLocal && currentMoveStyle == MoveStyle.linear)
        {
            transform.localPosition = endPosition;
        }
        else
        {
            transform.position = endPosition;
        }
        if (onAnimationComplete != null)
        {
            onAnimationComplete(gameObject);
            // Cleared after firing so the callback runs once.
            onAnimationComplete = null;
        }
    }

    public void MoveTo(Vector3 position, float _totalTime, EaseType easeType)
    {
        MoveTo(position, _totalTime, easeType, null, null);
    }

    public void MoveTo(Vector3 position, float _totalTime, EaseType _easeType
        , AnimationEvent _onAnimStart, AnimationEvent _onAnimComplete)
    {
        if (_onAnimStart != null)
        {
            _onAnimStart(gameObject);
        }

        onAnimationComplete = _onAnimComplete;
        // The start is read in the same space the linear step writes.
        startPosition = transform.position;
        if (isLocal)
        {
            startPosition = transform.localPosition;
        }
        endPosition = position;
        totalTime = _totalTime;
        currentMoveStyle = MoveStyle.linear;
        easeType = _easeType;

        if (mainCoroutine != null)
        {
            // Stopping the earlier coroutine keeps two moves from fighting; the new move starts
            // from wherever the old one left the transform.
            StopCoroutine(mainCoroutine);
        }
        mainCoroutine = StartCoroutine(MoveToCoroutine());
    }

    public void MoveToAlongCurve(Vector3 position, float midPointHeight, Vector3 normal, float _totalTime, EaseType easeType = EaseType.none, AnimationEvent _onAnimStart = null, AnimationEvent _onAnimComplete = null)
    {
        if (_onAnimStart != null)
        {
            _onAnimStart(gameObject);
        }

        onAnimationComplete = _onAnimComplete;
        startPosition = transform.position;
        endPosition = position;
        totalTime = _totalTime;
        currentMoveStyle = MoveStyle.bezier;
        this.easeType = easeType;
        // For example, start (0,0,0), end (4,0,0), normal (0,1,0) and height 2 give (2,2,0).
        curveMidPosition = (endPosition + startPosition) / 2 + normal * midPointHeight;

        if (mainCoroutine != null)
        {
            StopCoroutine(mainCoroutine);
        }
        mainCoroutine = StartCoroutine(MoveToCoroutine());
    }

    public override void Reset()
    {
        // Halts a move part-way, with no snap to the end and no callback.
        StopAllCoroutines();
    }
}
