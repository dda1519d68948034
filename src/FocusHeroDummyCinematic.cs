/*
 * Focuses the camera on this object and shows a boss-style name banner. It enters a large
 * movie-mask cinematic with characters paused, waits 0.1 s, then moves the camera to the offset
 * over time. After that it shows a BossCinematicUI instance loaded in Start and hides it 2 s
 * later. The coroutine never defocuses or exits the cinematic; ResetCameraInstantly does that and
 * also hides the name.
 */
using System.Collections;
using UnityEngine;

public class FocusHeroDummyCinematic : FocusCinematic
{
	public bool autoplay = true;

	public Vector3 offset = new Vector3(0f, 5f, 10f);

	public Vector3 rotation;

	public float time = 1f;

	protected GameObject cinematicUI;

	protected GameObject cinematicUIInstance;

	private BattleController gameController;

	private Hero hero;

	private void Start()
	{
		// If the prefab fails to load, cinematicUI is null and the banner step is skipped.
		cinematicUI = Resources.Load(BossCinematicUI.path) as GameObject;
	}

	public override IEnumerator PerformCinematic()
	{
		gameController = SingleInstance<BattleController>.Instance;
		gameController.EnterCinematic(MovieMaskStyle.large, true);
		yield return new WaitForSeconds(0.1f);
		gameController.CameraLogic.OnFocusTarget(base.gameObject, offset, time, doRotate: false, Vector3.zero);
		// This waits for the camera move to finish before the banner appears.
		yield return new WaitForSeconds(time);
		if (cinematicUI != null)
		{
			cinematicUIInstance = Object.Instantiate(cinematicUI, cinematicUI.transform.position, cinematicUI.transform.rotation);
			// The hero field is never set in this class, so the name line is shown only when it is set.
			if (hero != null)
			{
				cinematicUIInstance.GetComponent<BossCinematicUI>().ShowBossName("HERO " + hero.Name, 3f);
			}
		}
		yield return new WaitForSeconds(2f);
		if (cinematicUIInstance != null)
		{
			// The instance is only deactivated, not destroyed.
			cinematicUIInstance.SetActive(value: false);
		}
	}

	public override void ResetCameraInstantly()
	{
		base.ResetCameraInstantly();
		if (cinematicUIInstance != null)
		{
			// Hides the name on the instance left from the last PerformCinematic, if there is one.
			cinematicUIInstance.GetComponent<BossCinematicUI>().HideBossName();
		}
	}
}
