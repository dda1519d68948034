/*
 * Rotates this object from startPos to endPos, holds there, then rotates back, playing particle
 * effects and raising UnityEvents at each stage. Trigger runs the full cycle and returnToNormal
 * runs only the way back. Toggle chooses between them using isTriggered. Each of these first stops
 * a running cycle, so only one coroutine drives the rotation. Awake disables the component when
 * either reference is missing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class RotateBetweenPoints : MonoBehaviour {
  [Header("VFX")]
  public ParticleSystem startToEndVFX;
  public ParticleSystem EndToStartVFX;

  [Header("Reference")]
  public Transform startPos;
  public Transform endPos;

  [Header("Timers")]
  public float startToEndDuration;
  public float peakPauseDuration;
  public float endToStartDuration;
  public float returnDuration;

  [Header("Events")]
  public UnityEvent OnBeginStartToEnd;
  public UnityEvent OnReachEnd, OnBeginEndToStart, OnReachStart, OnReturnBegin, OnReturned;

  [Header("Other")]
  public bool hasSmoothAnimationBetweenStartToEnd = true;
  public bool hasSmoothAnimationBetweenEndToStart = true;

  Vector3 destinationRotation;
  /// <summary>
  /// isTriggered is true from the start of a forward cycle until that cycle ends or a return
  /// begins.
  /// </summary>
  float timer, destTimer;
  bool isMoving,isTriggered;
  // Use this for initialization
  void Awake () {
    if (startPos == null || endPos == null)
    {
      enabled = false;
    }
    else
    {
      transform.rotation = startPos.rotation;
      setVFX(startToEndVFX, false);
      setVFX(EndToStartVFX, false);
    }
  }
	
  public void Trigger()
  {
    if (isMoving) {
      setVFX(startToEndVFX, false);
      setVFX(EndToStartVFX, false);
      // StopAllCoroutines cuts off the running stage without its end events, so that stage's
      // effects are stopped here by hand.
      StopAllCoroutines();
    }

    StartCoroutine(MoveCoroutine());
  }

  public void returnToNormal()
  {
    if (isMoving)
    {
      setVFX(startToEndVFX, false);
      setVFX(EndToStartVFX, false);
      StopAllCoroutines();
    }

    StartCoroutine(ReturnCoroutine());
  }

  public void Toggle()
  {
    if (isTriggered)
      returnToNormal();
    else
      Trigger();
  }

  IEnumerator ReturnCoroutine() {
    isMoving = true;
    isTriggered = false;
    setVFX(EndToStartVFX, true);
    var curRot = transform.rotation;
    var angleNormal = Quaternion.Angle(endPos.rotation, startPos.rotation);
    var angleCurrent = Quaternion.Angle(startPos.rotation, curRot);
    // The timer starts partway so the return resumes from the current angle. Example: start and
    // end 90 degrees apart, current rotation 30 from start, returnDuration 2 gives a timer of
    // about 1.33. That is a lerp factor of 2/3 from end, which is 30 degrees from start.
    timer = (angleNormal - angleCurrent) / angleNormal * returnDuration;
    destTimer = returnDuration;
    OnReturnBegin.Invoke();
    while (timer < destTimer) {
      if (hasSmoothAnimationBetweenStartToEnd)
      {
        transform.rotation = Quaternion.Lerp(endPos.rotation,startPos.rotation,timer / destTimer);
      }
      else
      {
        // The (int) cast truncates timer to whole seconds, so the rotation jumps in steps. A stage
        // shorter than one second holds still until the final snap.
        transform.rotation = Quaternion.Lerp(endPos.rotation, startPos.rotation, (int)timer / destTimer);
      }
      timer += Time.deltaTime;
      yield return null;
    }
    OnReturned.Invoke();
    setVFX(EndToStartVFX, false);
    transform.rotation = startPos.rotation;
    isMoving = false;
  }

  IEnumerator MoveCoroutine() {
    isMoving = true;
    isTriggered = true;

    var curRot = transform.rotation;
    var angleNormal = Quaternion.Angle(endPos.rotation, startPos.rotation);
    var angleCurrent = Quaternion.Angle(endPos.rotation, curRot);
    // Uses the same resume rule as the return, measured from endPos, so at startPos the timer
    // begins at 0. If the start and end rotations are equal, the ratio is NaN and the loop is
    // skipped.
    timer = (angleNormal - angleCurrent) / angleNormal * startToEndDuration;
    destTimer = startToEndDuration;
    setVFX(startToEndVFX, true);
    OnBeginStartToEnd.Invoke();
    while (timer < destTimer) {
      if (hasSmoothAnimationBetweenStartToEnd)
      {
        transform.rotation = Quaternion.Lerp(startPos.rotation, endPos.rotation, timer / destTimer);
      }
      else
      {
        transform.rotation = Quaternion.Lerp(startPos.rotation, endPos.rotation, (int)timer / destTimer);
      }
      timer += Time.deltaTime;
      yield return null;
    }
    OnReachEnd.Invoke();
    setVFX(startToEndVFX, false);
    transform.rotation = endPos.rotation;
    // Holds at endPos for peakPauseDuration before heading back.
    yield return new WaitForSeconds(peakPauseDuration);
    setVFX(EndToStartVFX, true);
    timer = 0;
    destTimer = endToStartDuration;
    OnBeginEndToStart.Invoke();
    while (timer < destTimer) {
     
      if (hasSmoothAnimationBetweenEndToStart)
      {
        transform.rotation = Quaternion.Lerp(endPos.rotation, startPos.rotation, timer / destTimer);
      }
      else
      {
        transform.rotation = Quaternion.Lerp(endPos.rotation, startPos.rotation, (int)timer / destTimer);
      }
      timer+=Time.deltaTime;
      yield return null;
    }
    OnReachStart.Invoke();
    setVFX(EndToStartVFX, false);
    transform.rotation = startPos.rotation;
    isMoving = false;
    isTriggered = false;
  }

  /// <summary>
  /// Does nothing for a null effect. Stopping only halts emission, so particles already alive play
  /// out.
  /// </summary>
  void setVFX(ParticleSystem vfx, bool state)
  {
    if (vfx != null)
    {
      if (state)
      {
        vfx.Play(true);
      }
      else
      {
        vfx.Stop(true, ParticleSystemStopBehavior.StopEmitting);
      }
    }
  }

}
