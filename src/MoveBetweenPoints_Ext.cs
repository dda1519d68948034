/*
 * Update drives a four-state cycle with one timer that restarts at each change of state. The point
 * positions are read again every frame, so moving a point during a trip bends the path, and
 * returnToNormal can cut in from any state.
 */
using UnityEngine;

/// <summary>
/// Moves an object back and forth between its starting point and an end point: it waits at the
/// start, moves out over moveDuration, waits at the end and moves back. returnToNormal sends it
/// back to the start at once, over the given time.
/// </summary>
public class MoveBetweenPoints_Ext : MonoBehaviour
{
    /// <summary>
    /// The states run in order starting, movingToEnd, ending, returning, then back to starting.
    /// </summary>
    public enum MovingState
    {
        starting,
        movingToEnd,
        ending,
        returning,
    }

    public Transform startPoint;
    public Transform endPoint;
    public float moveDuration = 1f;
    public float waitDuration = 1f;

    MovingState movingState = MovingState.starting;
    float timer;
    float returnDuration;
    Vector3 returnFrom;

    public MovingState MyMovingState
    {
        get { return movingState; }
    }

    Vector3 StartPosition
    {
        // A missing point falls back to the object's own current position.
        get { return startPoint != null ? startPoint.position : transform.position; }
    }

    Vector3 EndPosition
    {
        get { return endPoint != null ? endPoint.position : transform.position; }
    }

    public void returnToNormal(float duration)
    {
        movingState = MovingState.returning;
        // The return starts from wherever the object is now, so cutting a move short causes no
        // jump.
        returnFrom = transform.position;
        returnDuration = duration;
        timer = 0f;
    }

    void Update()
    {
        timer += Time.deltaTime;
        switch (movingState)
        {
            case MovingState.starting:
                if (timer >= waitDuration)
                {
                    movingState = MovingState.movingToEnd;
                    timer = 0f;
                }
                break;
            case MovingState.movingToEnd:
                // With moveDuration 2 and timer 0.5 the object is a quarter of the way; Lerp
                // clamps past 1, and a zero duration snaps straight to the end.
                transform.position = Vector3.Lerp(StartPosition, EndPosition, moveDuration > 0f ? timer / moveDuration : 1f);
                if (timer >= moveDuration)
                {
                    movingState = MovingState.ending;
                    timer = 0f;
                }
                break;
            case MovingState.ending:
                if (timer >= waitDuration)
                {
                    // The way back reuses moveDuration, so going out and coming back take equal
                    // time.
                    returnToNormal(moveDuration);
                }
                break;
            case MovingState.returning:
                transform.position = Vector3.Lerp(returnFrom, StartPosition, returnDuration > 0f ? timer / returnDuration : 1f);
                if (timer >= returnDuration)
                {
                    movingState = MovingState.starting;
                    timer = 0f;
                }
                break;
        }
    }
}
