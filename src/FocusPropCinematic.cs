/*
 * Runs a prop focus cinematic either when OnStageStart fires for this LevelID with autoplay on, or
 * when FocusOnThisObject is called. After startDelay it may enter a cinematic and slow time. It
 * then moves the camera to this object, raises both focused events, and, when focusTime is
 * positive, starts DefocusCoroutine. That coroutine holds focus, can wait for dialog to end, moves
 * the camera back, stops slow motion, exits the cinematic, and raises both defocused events.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class FocusPropCinematic : FocusCinematic
{
	[Tooltip(" The camera focus time. If focus time is less than 0, it will be ignored.")]
	public float focusTime = 1f;

	public bool alwaysHappen = false;

	public bool autoplay = true;

	public Vector3 offset = new Vector3(0f, 5f, 10f);

	public Vector3 rotation;

	public float moveToTime = 1f;

	public float movebackTime = 1f;

	public float startDelay = 0f;

	public bool doPauseCharacterBehavior = true;

	public bool generateMovieMask = true;

	public bool exitOnlyWhenNoDialog = false;

	private BattleController gameController;

	public MovieMaskStyle movieMaskStyle;

	public UnityEvent OnCameraFocused;

	public UnityEvent OnCameraDefocused;

	public static Action<FocusPropCinematic> OnCameraFocusedStatic;

	public static Action<FocusPropCinematic> OnCameraDefocusedStatic;

	[HideInInspector]
	public Camera tempCamera;

	public static float shadowDisatnce = 12f;

	private void OnEnable()
	{
		BattleController.OnStageStart += HandleOnLevelStart;
		if (tempCamera != null)
		{
			// Any leftover tempCamera is destroyed whenever the component is enabled.
			UnityEngine.Object.Destroy(tempCamera.gameObject);
		}
	}

	private void OnDisable()
	{
		BattleController.OnStageStart -= HandleOnLevelStart;
	}

	public override IEnumerator PerformCinematic()
	{
		float timer = startDelay;
		// The start delay counts scaled time. Later timers count unscaled time, because slow
		// motion may be active by then.
		yield return new WaitUntil(() => WaitForTimer(ref timer, false));
		gameController = SingleInstance<BattleController>.Instance;
		// A cinematic is entered only when the mask is wanted and none is already running.
		if (generateMovieMask && !gameController.InCinematic)
		{
			gameController.EnterCinematic(movieMaskStyle, doPauseCharacterBehavior);
		}
		// Waits one frame after entering the cinematic before slowing time.
		yield return null;
		if (timeScale > 0f)
		{
			// The huge duration keeps slow motion on until StopSlowMotion in DefocusCoroutine ends
			// it.
			SingleInstance<PinballUtility>.Instance.SlowMotionInstant(timeScale, 1E+13f);
		}
		// The camera rotates only if some rotation component exceeds 0.1 in magnitude; for
		// example, (0, 0.05, 0) gives false.
		bool rotateCamera = Mathf.Abs(rotation.x) > 0.1f || Mathf.Abs(rotation.y) > 0.1f || Mathf.Abs(rotation.z) > 0.1f;
		gameController.CameraLogic.OnFocusTarget(base.gameObject, offset, moveToTime, rotateCamera, rotation);
		timer = moveToTime;
		yield return new WaitUntil(() => WaitForTimer(ref timer));
		if (OnCameraFocused != null)
		{
			OnCameraFocused.Invoke();
		}
		if (OnCameraFocusedStatic != null)
		{
			OnCameraFocusedStatic(this);
		}
		// With focusTime at 0 or below, the camera stays focused until Defocus is called.
		if (focusTime > 0f)
		{
			StartCoroutine(DefocusCoroutine(rotateCamera));
		}
	}

	/// <summary>
	/// Subtracts one frame's time and returns false while the timer is positive, and returns true
	/// once it is 0 or below. For example, 0.05 with 0.02-second frames goes 0.03, 0.01, −0.01,
	/// then returns true on the fourth check. The lambdas pass their captured local by ref, so the
	/// countdown persists across frames.
	/// </summary>
	private bool WaitForTimer(ref float timer, bool ignoreTimeScale = true)
	{
		if (timer > 0f)
		{
			if (ignoreTimeScale)
			{
				timer -= Time.unscaledDeltaTime;
			}
			else
			{
				timer -= Time.deltaTime;
			}
			return false;
		}
		return true;
	}

	private void HandleOnLevelStart(int levelID)
	{
		// Only a matching LevelID with autoplay set starts the cinematic.
		if (levelID == base.LevelID && autoplay)
		{
			FocusOnThisObject();
		}
	}

	public override void FocusOnThisObject()
	{
		StartCoroutine(PerformCinematic());
	}

	public void Defocus(bool rotateCamera = false)
	{
		// A manual Defocus still waits focusTime before moving the camera back.
		StartCoroutine(DefocusCoroutine(rotateCamera));
	}

	private IEnumerator DefocusCoroutine(bool rotateCamera)
	{
		float timer = focusTime;
		yield return new WaitUntil(() => WaitForTimer(ref timer));
		if (exitOnlyWhenNoDialog)
		{
			// Return is held until DialogEventManager reports that no chat is running.
			yield return new WaitUntil(() => !Singleton<DialogEventManager>.Instance.inChat);
		}
		// This relies on gameController having been set by PerformCinematic.
		gameController.CameraLogic.OnDefocusTarget(movebackTime, rotateCamera);
		timer = movebackTime;
		yield return new WaitUntil(() => WaitForTimer(ref timer));
		if (timeScale > 0f)
		{
			SingleInstance<PinballUtility>.Instance.StopSlowMotion();
		}
		gameController.ExitCinematic();
		// Waits one frame after exiting the cinematic before raising the defocused events.
		yield return null;
		if (OnCameraDefocused != null)
		{
			OnCameraDefocused.Invoke();
		}
		if (OnCameraDefocusedStatic != null)
		{
			OnCameraDefocusedStatic(this);
		}
	}
}
