/*
 * Rotates the object about the world Y axis by a set angle over a set time, clockwise or
 * counterclockwise, one rotation at a time. Trigger methods start the coroutine in the stored or
 * the opposite direction, and they can flip the stored direction afterwards. While a rotation
 * runs, new requests are ignored. The coroutine can be paused and resumed, and disabling the
 * component clears the busy flag.
 */
using UnityEngine;
using System.Collections;

public class RotateObject : MonoBehaviour
{
	public enum rotationDirection
	{
		clockwise, counterClockwise
	}
	[Header("Basic Options")]
	public rotationDirection rotDir;
	public float rotationAmount;
	public float rotationDuration;
	public bool flipRotationDirectionOnTrigger;
	
	[Header("Overrides")]
	public float overrideClockwiseRotationAmount;
	public float overrideClockwiseRotationDuration;
	public float overrideCounterClockwiseRotationAmount;
	public float overrideCounterClockwiseRotationDuration;
	
	private bool isRotating;
	private bool isPaused;

	void OnDisable()
	{
		isRotating = false;
	}

	private IEnumerator rotate(rotationDirection rDir)
	{
		isRotating = true;

		float timer = 0;
		float duration = rotationDuration;
		// A positive override replaces the base duration for its direction; zero or a negative
		// value keeps rotationDuration.
		if (rDir == rotationDirection.clockwise && overrideClockwiseRotationDuration > 0) {
			duration = overrideClockwiseRotationDuration;
		}
		if (rDir == rotationDirection.counterClockwise && overrideCounterClockwiseRotationDuration > 0) {
			duration = overrideCounterClockwiseRotationDuration;
		}

		float rotAmount = rotationAmount;
		// The amount override follows the same rule as the duration override.
		if (rDir == rotationDirection.clockwise && overrideClockwiseRotationAmount > 0) {
			rotAmount = overrideClockwiseRotationAmount;
		}
		if (rDir == rotationDirection.counterClockwise && overrideCounterClockwiseRotationAmount > 0) {
			rotAmount = overrideCounterClockwiseRotationAmount;
		}
		
		// Only the Y Euler angle is kept, and X and Z are rebuilt as zero. Starting at 90 with an
		// amount of 45, the target is 135 clockwise or 45 counterclockwise.
		float currentRotationAngle = transform.rotation.eulerAngles.y;
		float newRotationAngle = transform.rotation.eulerAngles.y;

		if (rDir == rotationDirection.clockwise) {
			newRotationAngle += rotAmount;
		}
		if (rDir == rotationDirection.counterClockwise){ 
			newRotationAngle -= rotAmount;
		}

		while(timer < duration){
			timer+=Time.deltaTime;
			// Mathf.Lerp clamps its factor, so the frame where timer passes duration lands exactly
			// on the target angle.
			transform.rotation = Quaternion.Euler (0, Mathf.Lerp (currentRotationAngle, newRotationAngle, timer / duration), 0);
			// The current frame's step has already been applied; while paused, the coroutine waits
			// here frame by frame.
			while(isPaused){
				yield return null;
			}
			yield return null;
		}

		isRotating = false;
	}

	public void pauseRotation() { isPaused = true; }
	public void resumeRotation(){ isPaused = false; }
	public void togglePause(){ isPaused = !isPaused; }

	public void OnTrigger()
	{
		if (rotDir == rotationDirection.clockwise) {
			RotateClockwise();
		} else {
			RotateCounterClockwise();
		}

		// The flip happens even when the rotate request was ignored because a rotation was already
		// running.
		if (flipRotationDirectionOnTrigger) {
			flipRotationDirection();
		}
	}

	public void OnTriggerOppositeDirection () {
		if (rotDir == rotationDirection.clockwise) {
			RotateCounterClockwise();
		} else {
			RotateClockwise();
		}

		if (flipRotationDirectionOnTrigger) {
			flipRotationDirection();
		}
	}

	public void RotateClockwise()
	{
		if (isRotating) {
			return;
		}
		StartCoroutine (rotate(rotationDirection.clockwise));	
	}

	public void RotateCounterClockwise()
	{
		if (isRotating) {
			return;
		}
		StartCoroutine (rotate(rotationDirection.counterClockwise));	
	}

	private void flipRotationDirection()
	{
		if (rotDir == rotationDirection.clockwise) {
			rotDir = rotationDirection.counterClockwise;
		} else {
			rotDir = rotationDirection.clockwise;
		}
	}
}
