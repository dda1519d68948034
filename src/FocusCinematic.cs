/*
 * Base for camera-focus cinematics tied to a level ID. Both PerformCinematic overloads only yield
 * one frame here, and subclasses override them. FocusOnThisObject starts the parameterless
 * overload as a coroutine, and ResetCameraInstantly returns the camera and leaves cinematic mode.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class FocusCinematic : MonoBehaviour, ILevelID, IEventSystemHandler
{
	[Tooltip("The time scale during focus. If time scale is less than 0, it will be ignored.")]
	public float timeScale = 0.1f;

	public int LevelID { get; set; }

	public virtual IEnumerator PerformCinematic()
	{
		yield return null;
	}

	public virtual IEnumerator PerformCinematic(string cinematicName)
	{
		yield return null;
	}

	public virtual void FocusOnThisObject()
	{
		StartCoroutine(PerformCinematic());
	}

	public virtual void ResetCameraInstantly()
	{
		// The camera is defocused over 1 without rotation, then cinematic mode is exited.
		SingleInstance<BattleController>.Instance.CameraLogic.OnDefocusTarget(1f, doRotate: false);
		SingleInstance<BattleController>.Instance.ExitCinematic();
	}
}
