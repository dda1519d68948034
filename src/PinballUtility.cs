/*
 * Scene-wide helper for battle feedback. It spawns popup and floating text or icons from
 * BattleController's object pool and drives camera shake, slow motion and short pauses. Those
 * effects use components it looks up in Start. It also creates and removes overlays such as the
 * movie mask, speed line, finger hint and cinematic title. The effect methods only write settings
 * onto the found components, so they depend on Start having run and on those components existing
 * in the scene. The movie mask, speed line and cinematic title are each kept to one instance,
 * through a created flag or a stored reference.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PinballUtility : SingleInstance<PinballUtility> {
	/// <summary>
	/// The constructor is protected, so code outside the class hierarchy cannot create instances
	/// with new.
	/// </summary>
	protected PinballUtility () { }

	/// <summary>
	/// When this is assigned, CreateMovieMask parents the mask here and skips its canvas search.
	/// </summary>
	public Canvas canvas;

	public GameObject popupIndicator;
	public GameObject popupImageIndicator;


	/// <summary>
	/// These are filled in Start by a scene search. The shake, slow-motion and pause methods use
	/// them without null checks, except StartCameraShakeFov.
	/// </summary>
	CameraShakeLanvirel mainCameraShake;
	CameraShakeFov cameraShakeFov;
	public SlowMotion slowMotion;
	ShortPause shortPause;

	/// <summary>
	/// This is true while a movie mask exists. CreateMovieMask ignores calls while it is set, and
	/// both destroy methods clear it.
	/// </summary>
	private bool movieMaskCreated = false;
	public GameObject movieMaskPrefab;
	public GameObject moveMaskLargePrefab;
	GameObject movieMaskInstance;

	public int defaultFontSize { get; set; }

	/// <summary>
	/// PopupIndicatorByScreenRatio adds this fraction of screen height to y, which lifts those
	/// popups slightly.
	/// </summary>
	const float floatingIndicatorHeight = 0.08f;

	public float defaultPopupPositionOffset = 50f;
	/// <summary>
	/// This is the extra size range for random popups: 0.3 lets the size factor run from 1 to 1.3.
	/// </summary>
	public float sizeOffset = 0.3f;

	public GameObject MovieMaskInstance {
		get {
			return movieMaskInstance;
		}
	}

	void Start () {
		mainCameraShake = FindObjectOfType<CameraShakeLanvirel> ();
		cameraShakeFov = FindObjectOfType<CameraShakeFov> ();
		slowMotion = FindObjectOfType<SlowMotion> ();
		shortPause = FindObjectOfType<ShortPause> ();
	}

	/// <summary>
	/// Spawns a pooled popup at a world position under the world UI root. SetParent keeps the world
	/// position, and the scale is then reset to one. Returns the UIDynamicText, or null if the
	/// spawned object has none.
	/// </summary>
	public UIDynamicText PopupInWorldCanvas (Vector3 pos, string txt, Color color, float size = 1f, UIDynamicText.PopupStyle style = UIDynamicText.PopupStyle.normal) {
		var popupin = BattleController.Instance.gameObjectPool.Spawn (popupIndicator, pos, Quaternion.identity);
		popupin.transform.SetParent (WorldUILogic.Instance.transform, true);
		popupin.transform.localScale = Vector3.one;

		var popupInComp = popupin.GetComponent<UIDynamicText> ();
		if (popupInComp != null) {
			popupInComp.Popup (txt, color, size, style);
		}
		return popupInComp;
	}

	/// <summary>
	/// This resource path is resolved once when the field is initialized, and CreateSpeedLine loads
	/// it.
	/// </summary>
	private string speedLinePrefab = GlobalGameAssetManager.GetResourcePath("Speedline",PrefabsGenre.UI);
	private bool speedLineCreated = false;
	GameObject speedLineInstance;
	/// <summary>
	/// Shows a screen-space popup. With isRandom, x moves up to _posOffset either way and y up to
	/// half that, then both are clamped to 5% to 95% of the screen. Example: fontSize 40 with the
	/// default sizeOffset gives a font size between 40 and 52.
	/// </summary>
	public void PopupIndicator (Vector2 screenPosition, string txt, float fontSize, bool isRandom, Color color, float _posOffset, UIDynamicText.PopupStyle style = UIDynamicText.PopupStyle.normal) {
		if (isRandom) {
			screenPosition.x = UnityEngine.Random.Range (screenPosition.x - _posOffset, screenPosition.x + _posOffset);
			screenPosition.y = UnityEngine.Random.Range (screenPosition.y - _posOffset * 0.5f, screenPosition.y + _posOffset * 0.5f);
		}
		screenPosition.x = Mathf.Clamp (screenPosition.x, Screen.width * 0.05f, Screen.width * 0.95f);
		screenPosition.y = Mathf.Clamp (screenPosition.y, Screen.height * 0.05f, Screen.height * 0.95f);

		float sizeRandomize = isRandom ? UnityEngine.Random.Range (1f, 1f * (1f + sizeOffset)) : 1f;
		var indicatorPosition = new Vector3 (screenPosition.x, screenPosition.y, 0);
		var popupin = BattleController.Instance.gameObjectPool.Spawn (popupIndicator, indicatorPosition, Quaternion.identity);
		// The popup is parented with worldPositionStays false, then its position is set again so
		// it lands on the clamped screen point.
		popupin.transform.SetParent (BattleUILogic.Instance.floatIndicators, false);
		popupin.transform.position = indicatorPosition;
		var popupInComp = popupin.GetComponent<UIDynamicText> ();
		if (popupInComp != null) {
			popupInComp.Popup (txt, color, fontSize * sizeRandomize, style);
		}
	}

	/// <summary>
	/// x and y are fractions of the screen. Example on 1920x1080: x 0.5 and y 0.2 give (960,
	/// 302.4), because y first gains the 0.08 height offset.
	/// </summary>
	public void PopupIndicatorByScreenRatio(float x, float y, string txt, float fontSize, bool isRandom, Color color, float _posOffset, UIDynamicText.PopupStyle style = UIDynamicText.PopupStyle.normal) {
		PopupIndicator (new Vector2 (x * Screen.width, (floatingIndicatorHeight + y) * Screen.height), txt, fontSize, isRandom, color, _posOffset, style);
	}

	/// <summary>
	/// Floating text at a screen point, clamped to 5% to 90% on each axis. That is tighter at the
	/// top and right than PopupIndicator's 95%.
	/// </summary>
	public void FloatingIndicator (float xx, float yy, string txt, float size = 1f, Color color = new Color ()) {
		float x = Mathf.Clamp (xx, Screen.width * 0.05f, Screen.width * 0.9f);
		float y = Mathf.Clamp (yy, Screen.height * 0.05f, Screen.height * 0.9f);
		var popupin = BattleController.Instance.gameObjectPool.Spawn (popupIndicator, new Vector3 (x, y, 0f), Quaternion.identity);
		popupin.transform.SetParent (BattleUILogic.Instance.floatIndicators, true);

		var popupInComp = popupin.GetComponent<UIDynamicText> ();
		if (popupInComp != null) {
			popupInComp.FloatUp (txt, color, size, true);
		}
	}

	/// <summary>
	/// Shorthand that uses a size of 55.
	/// </summary>
	public void FloatingIndicator (float xx, float yy, string txt, Color color = new Color ()) {
		FloatingIndicator (xx, yy, txt, 55f, color);
	}

	/// <summary>
	/// World-position form. It converts through Camera.main, so it needs a camera tagged
	/// MainCamera.
	/// </summary>
	public void FloatingIndicator (Vector3 t, string txt, float size, Color color = default (Color)) {
		var spos = Camera.main.WorldToScreenPoint (t);
		FloatingIndicator (spos.x, spos.y, txt, size, color);
	}

	/// <summary>
	/// World-position form that uses the default size of 55.
	/// </summary>
	public void FloatingIndicator (Vector3 t, string txt, Color color = default (Color)) {
		FloatingIndicator (Camera.main.WorldToScreenPoint (t), txt, 55f, color);
	}

	
	/// <summary>
	/// Shows an icon popup at a world position with empty text. scale sets both the transform scale
	/// and the size passed to Popup.
	/// </summary>
	public void PopupImageIndicator(Vector3 pos,Sprite image,float scale) {
		// Assigning the result to a Vector2 drops the screen depth.
		Vector2 screenPos = Camera.main.WorldToScreenPoint(pos);
		var popupin = BattleController.Instance.gameObjectPool.Spawn (popupImageIndicator, screenPos, Quaternion.identity);
		popupin.transform.SetParent (BattleUILogic.Instance.floatIndicators, true);
		popupin.transform.position = screenPos;
		popupin.transform.localScale = Vector3.one * scale;
		var popupInComp = popupin.GetComponent<UIDynamicText> ();
		if (popupInComp != null) {
			popupInComp.SetIcon(image);
			popupInComp.Popup (string.Empty, Color.white, scale, UIDynamicText.PopupStyle.normal);
		}
	}

	/// <summary>
	/// Starts a shake only when none is running, so a call during a shake changes nothing.
	/// CameraShakeStopPrevious replaces a running shake instead.
	/// </summary>
	public void CameraShake (float duration = 1f, float offsetScale = 0.5f, float frequency = 30f, int damperMode = 0, bool unscaleTime = false) {
		if (!mainCameraShake.ifShake) {
			mainCameraShake.ifShake = true;
			mainCameraShake.damperMode = damperMode;
			mainCameraShake.frequency = 30f;
			mainCameraShake.duration = duration;
			mainCameraShake.offsetScale = offsetScale;
			mainCameraShake.unscaleTime = unscaleTime;
		}
	}

	/// <summary>
	/// Stops any current shake and starts a new one with these settings. unscaleTime keeps whatever
	/// value it already had.
	/// </summary>
	public void CameraShakeStopPrevious (float duration = 1f, float offsetScale = 0.5f, float frequency = 30f, int damperMode = 0) {
		mainCameraShake.stopShake ();
		mainCameraShake.ifShake = true;
		mainCameraShake.damperMode = damperMode;
		mainCameraShake.frequency = 30f;
		mainCameraShake.duration = duration;
		mainCameraShake.offsetScale = offsetScale;
	}

	/// <summary>
	/// Static form for a shaker other than the one found in Start, with the same rule that a
	/// running shake is not replaced.
	/// </summary>
	public static void CameraShake (CameraShakeLanvirel cameraShake, float duration = 1f, float offsetScale = 0.5f, float frequency = 30f, int damperMode = 0) {
		if (!cameraShake.ifShake) {
			cameraShake.ifShake = true;
			cameraShake.damperMode = damperMode;
			cameraShake.frequency = 30f;
			cameraShake.duration = duration;
			cameraShake.offsetScale = offsetScale;
		}
	}


	/// <summary>
	/// Unlike the other effect methods, this does nothing when no CameraShakeFov was found.
	/// </summary>
	public void StartCameraShakeFov (float duration = 0.5f, float frequency = 10f, float offsetScale = 5f, float damp = 0.9f, CameraShakeFov.Mode mode = CameraShakeFov.Mode.fix) {
		if (cameraShakeFov != null) {
			cameraShakeFov.mode = mode;
			cameraShakeFov.InShake = true;
			cameraShakeFov.duration = duration;
			cameraShakeFov.frequency = frequency;
			cameraShakeFov.offsetScale = offsetScale;
			cameraShakeFov.dampMultiplier = damp;
		}
	}

	/// <summary>
	/// Sets up OctagonAdjust slow motion on the SlowMotion component and raises its trigger.
	/// </summary>
	public void SlowMotionOctagonAdjust (float slowTimeLength = 1f, float slowTimeValueMin = 0.1f, float slowTime1 = 0.1f, float slowTime2 = 0.1f) {
		slowMotion.slowTimeType = SlowMotion.SlowTimeType.OctagonAdjust;
		slowMotion.slowTime1 = slowTime1;
		slowMotion.slowTime2 = slowTime2;
		slowMotion.slowTimeTrigger = true;
		slowMotion.slowTimeLength = slowTimeLength;
		slowMotion.slowTimeValueMin = slowTimeValueMin;
	}

	/// <summary>
	/// Instant slow motion. With the default length of 1e13, ending it is left to StopSlowMotion,
	/// which calls Reset on the component.
	/// </summary>
	public void SlowMotionInstant (float slowTimeValueMin = 0.1f,float slowTimeLength = 1e13f) {
		slowMotion.slowTimeType = SlowMotion.SlowTimeType.Instant;
		slowMotion.slowTimeTrigger = true;
		slowMotion.slowTimeLength = slowTimeLength;
		slowMotion.slowTimeValueMin = slowTimeValueMin;
	}

	public void StopSlowMotion () {
		slowMotion.Reset ();
	}

	/// <summary>
	/// Forwards to the ShortPause component found in Start, with a default time of 0.5.
	/// </summary>
	public void ShortPause (float sTime = 0.5f) {
		shortPause.OnShortPause (sTime);
	}

	/// <summary>
	/// The style only picks which prefab to use. While a mask exists, further calls are ignored,
	/// even with another style.
	/// </summary>
	public void CreateMovieMask(MovieMaskStyle movieMaskStyle) {
		var prefab = movieMaskPrefab;
		if (movieMaskStyle == MovieMaskStyle.large) prefab = moveMaskLargePrefab;
		if (!movieMaskCreated) {
			movieMaskCreated = true;
			movieMaskInstance = Instantiate (prefab,prefab.transform.position,prefab.transform.rotation);
			// The parent is chosen in this order: the assigned canvas, then the named scene's own
			// canvas, then the canvas with the highest sortingOrder.
			if (canvas == null) {
				Canvas mask_parent = null;
				if (GlobalGameController.currentScene.Equals("MapCore")) {
					mask_parent = MapCanvas.Instance.canvasOverlay;
				} else if (GlobalGameController.currentScene.Equals("BattleScene")) {
					mask_parent = BattleUILogic.Instance.MyCanvas;
				} else {
					Canvas[] allCanvases = GameObject.FindObjectsOfType<Canvas> ();
					// The search only accepts orders above -100, so if no canvas sorts higher than
					// that, the first one found is used.
					int highestOrder = -100;
					int highestIndex = 0;
					for (int i = 0; i < allCanvases.Length;i++) {
						if (allCanvases [i].sortingOrder > highestOrder) {
							highestOrder = allCanvases [i].sortingOrder;
							highestIndex = i;
						}
					}
					mask_parent = allCanvases [highestIndex];
				}
				movieMaskInstance.transform.SetParent (mask_parent.transform, false);
			} else {
				movieMaskInstance.transform.SetParent (canvas.transform, false);
			}
			// As the last sibling, the mask draws over the other children of its parent canvas.
			movieMaskInstance.transform.SetAsLastSibling ();
		}
	}

	/// <summary>
	/// The flag clears at once, so a new mask can be created while the old one is still fading out.
	/// </summary>
	public void DestroyMovieMask() {
		if (movieMaskCreated) {
			movieMaskCreated = false;
			if (movieMaskInstance != null) {
				movieMaskInstance.GetComponent<MovieMaskGroup> ().FadeOutAndDestroy ();
			}
		}
	}

	/// <summary>
	/// Works like DestroyMovieMask, but destroys the object at once with no fade.
	/// </summary>
	public void DestroyMovieMaskInstantly() {
		if (movieMaskCreated) {
			movieMaskCreated = false;
			if (movieMaskInstance != null) {
				Destroy (movieMaskInstance);
			}
		}
	}
	/// <summary>
	/// Loads the speed line once and places it under the battle UI root.
	/// </summary>
	public void CreateSpeedLine() {
		if (!speedLineCreated) {
			speedLineCreated = true;
			speedLineInstance = GlobalGameAssetManager.LoadAndInstantiate (speedLinePrefab);
			speedLineInstance.transform.SetParent (BattleUILogic.Instance.transform, false);
			// After parenting, the speed line is the last child. Index childCount - 3 moves it in
			// front of the final two siblings. Example: with 10 children it goes to index 7,
			// leaving two after it.
			speedLineInstance.transform.SetSiblingIndex (BattleUILogic.Instance.transform.childCount - 3);
		}
	}

	public void DestroySpeedLine() {
		if (speedLineCreated) {
			speedLineCreated = false;
			Destroy (speedLineInstance);
		}
	}

	public GameObject ui_finger_prefab;
	/// <summary>
	/// Each call creates a new finger hint, owned by the caller, under the world UI root with a
	/// uniform size. Returns null when no prefab is assigned.
	/// </summary>
	public GameObject ShowFingerHint(Vector3 pos,bool inWorldCoordinate = true,float size = 1f) {
		if (ui_finger_prefab != null) {
			GameObject instance = Instantiate (ui_finger_prefab, pos, ui_finger_prefab.transform.rotation);
			instance.transform.SetParent (WorldUILogic.Instance.transform,true);
			// Deactivating and reactivating around the scale change makes its components run
			// OnDisable and OnEnable again with the new scale in place.
			instance.SetActive (false);
			instance.transform.localScale = Vector3.one * size;
			instance.SetActive (true);

			// A missing HintAnimLogic is logged, and the hint is still returned.
			try {
				instance.GetComponent<HintAnimLogic> ().SetTrigAnim (3);
			} catch (NullReferenceException ex) {
				Debug.LogException (ex);
			}
			return instance;
		}
		return null;
	}
	[Header("Cinematic Title")]
	public GameObject cinematic_title_prefab;
	GameObject cinematic_title_instance = null;
	/// <summary>
	/// Replaces any shown title: the old one is hidden and forgotten, then a new one is created and
	/// shown for duration. A nonzero offsetY moves it up in local space. If the prefab is
	/// unassigned, the stored title, possibly null, is returned untouched.
	/// </summary>
	public GameObject ShowCinematicTitle(string content = "",float duration = 3f,float offsetY = 0f) {
		if (cinematic_title_prefab != null) {
			if (cinematic_title_instance != null) {
				cinematic_title_instance.GetComponent<BossCinematicUI> ().HideBossName ();
				cinematic_title_instance = null;
			}
			if (cinematic_title_instance == null) {
				cinematic_title_instance = Instantiate (cinematic_title_prefab, cinematic_title_prefab.transform.position, cinematic_title_prefab.transform.rotation);
				cinematic_title_instance.GetComponent<BossCinematicUI>().ShowBossName(content,duration);
				if (offsetY != 0) {
					cinematic_title_instance.transform.localPosition += Vector3.up * offsetY;
				}
			}
		}
		return cinematic_title_instance;
	}
	/// <summary>
	/// Hides the title through BossCinematicUI and drops the reference. This method does not call
	/// Destroy itself.
	/// </summary>
	public void DestroyCinematicTitle() {
		if (cinematic_title_instance != null) {
			cinematic_title_instance.GetComponent<BossCinematicUI> ().HideBossName ();
			cinematic_title_instance = null;
		}
	}

}
