/*
 * Drives a full-screen loading panel. StartLoading picks a background for the screen shape, shows
 * a state text or cycling hints, mutes sound effects and resets a UIBar. Callers then raise
 * progress until UpdateProgress reaches 1. FinishLoading hides the panel, stops progress
 * coroutines, unloads the background sprite and restores normal audio. Added progress is capped at
 * 0.99, so only an explicit UpdateProgress of 1 or more ends loading, and isLoading makes a second
 * StartLoading during loading return early.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using TMPro;

[RequireComponent(typeof(UIBar))]
public class LoadingPage : MonoBehaviour 
{
	private const string progress_0 = "0%";

	public GameObject panel;

	public Image background;
	public string background_16x9_path = "Sprites/Background/default_ip5";
	public string background_3x4_path = "Sprites/Background/default_ipadretina";
	public Text elapsedTimeText;

	public GameObject background_cover_16x9;
	public GameObject background_cover_3x4;
	public RectTransform loadingBarGroup;
	public Image loadingStateBackground;
	public Text loadingState;
	// LoadingState Hint rely on to Lang Switch, so stop mixing the values by setting hint text on loadingState
	public UIMultiLangSwitch loadingStateLangSwitch;
	public TextMeshProUGUI loadingProgress;

	[Header("Welriza")]
	public GameObject healthGameWarning;

	public float maxValue = 1f;
	public float interval = 2f;
	public float yPosOffsetOnFirstLoading = 50f;

	public bool isLoading { get; set; }
	public float currentProgress { get; set; }

	private bool use4x3Cover;
	private float currentTimer;
	private UIBar loadingBar;

	private bool showHint;
	

	private List<string> currentHints;
	private float changeHintMinInterval = 0.5f;
	private float lastChangeHintTime;

	private int curHintId = -1;
	private int totalLoadingTimes;

	/// <summary>
	/// Measured with unscaled time, so it keeps counting while Time.timeScale is zero.
	/// </summary>
	public float GetCurrentTimer
	{
		get {
			return Time.unscaledTime - currentTimer;
		}
	}


	private void Awake()
	{
		// Stretches this RectTransform to fill its parent at unit scale.
		RectTransform trans = GetComponent<RectTransform> ();
		trans.localScale = Vector3.one;
		trans.offsetMax = Vector2.zero;
		trans.offsetMin = Vector2.zero;
		loadingBar = GetComponent<UIBar> ();

        loadingBar.MaxValue = maxValue;
        loadingBar.SetValue(0.01f);

		panel.SetActive (false);
		currentHints = new List<string> ();

		healthGameWarning.SetActive (false);

		// Height over width picks the cover: a 1125x2436 screen gives about 2.17 and uses the 16:9
		// art, while 1536x2048 gives about 1.33 and uses the 3:4 art.
		float ratioWH = ((float)Screen.height) / (float)Screen.width;
		if (ratioWH >= 1.7f)
		{
			use4x3Cover = false;
		}
		else
		{
			use4x3Cover = true;
		}
	}

	public struct LoadingParam
	{
		public bool showHint;
		public string state;
		public string targetScene;
		public int levelId;
		public bool hideBackground;
	}

	/// <summary>
	/// Reads the showHint field, so StartLoading must assign it first. Without hints the plain
	/// state text is shown. With hints the list is refilled for the target scene and level,
	/// shuffled, and shown through ChangeHint.
	/// </summary>
	private void SetLoadingState (LoadingParam param) 
	{
		// Force turn backgound to false
		// And it will be truned on when there is any loadingState show it
		loadingStateBackground.enabled = false;
		if (!showHint) {
			if (loadingState != null) {
				loadingState.text = param.state;
			}
		} else {
			currentHints.Clear ();
			TextDatabase.Instance.gameplayData.GetCurrentLoadinghingHintArray (ref currentHints, param.targetScene, param.levelId);
			if (CustomMethods.ShuffleList<string> (currentHints)) {
				curHintId = 0;
			}
			ChangeHint ();
		}
	}

	private bool initExceptionForIphoneX;

	private void LoadBackgroundImage ()
	{
		string bgName = background_3x4_path;
		if (!use4x3Cover) {
			bgName = background_16x9_path;
			background_cover_3x4.SetActive(false);
		} else {
			background_cover_16x9.SetActive(false);
		}

		Sprite sp = Resources.Load<Sprite>(bgName);

		// On large phones the background layout is changed once per component: it is doubled in
		// scale, pinned to the top-left and sized to the sprite texture, and the loading bar group
		// is moved up 200 units.
		if (GlobalGameController.isLargePhone) {
			if (!initExceptionForIphoneX) {
				Vector3 scale = background.rectTransform.localScale;
				scale.x = scale.y = 2;
				background.rectTransform.localScale = scale;

				background.rectTransform.pivot = new Vector2 (0f, 1f);
				background.rectTransform.sizeDelta = new Vector2 (sp.texture.width, sp.texture.height);
				background.rectTransform.anchorMin = new Vector2 (0f, 1f);
				background.rectTransform.anchorMax = new Vector2 (0f, 1f);
				background.rectTransform.anchoredPosition = Vector2.zero;
				loadingBarGroup.transform.Translate (Vector3.up * 200f);

				initExceptionForIphoneX = true;
			}

			background_cover_16x9.SetActive (false);
		}
		background.sprite = sp;
		sp = null;
	}

	public void StartLoading(LoadingParam param)
	{
		elapsedTimeText.gameObject.SetActive (false);
		// The elapsed-time text is hidden even when this call returns early because loading is
		// already running.
		if (isLoading)
		{
			return;
		}
		LoadBackgroundImage();

		showHint = param.showHint;
		SetLoadingState (param);

		isLoading = true;
		panel.SetActive (true);
		loadingStateLangSwitch.refresh ();
		currentProgress = 0f;
		loadingBar.SetValue (currentProgress);

		if (background != null)
			background.enabled = !param.hideBackground;

		totalLoadingTimes++;
		AudioManager.Instance.TransiteToSnapShots ("MuteSFX", AudioManager.Instance.simpleWeight, 0.05f);
	}

	public void AddProgress (float progress)
	{
		currentProgress += progress;
		// Capped below 1 so added progress can never end loading by itself.
		currentProgress = Mathf.Min (currentProgress, 0.99f);
		UpdateProgress (currentProgress);
	}

	public void AddContinousProgress (float progress, float time)
	{
		StartCoroutine (AddContinousProgressCoroutine (progress, time));
	}

	/// <summary>
	/// Adds progress in 0.1-second steps. For progress 0.5 over time 2, speed is 0.25 and each of
	/// the 20 steps adds 0.025. WaitForSeconds follows Time.timeScale, the loop stops early once
	/// loading ends, and with time 0 it never runs.
	/// </summary>
	private IEnumerator AddContinousProgressCoroutine(float progress, float time)
	{
		float timer = 0f;
		float speed = progress / time;
		WaitForSeconds waitForNext = new WaitForSeconds (0.1f);
		while (isLoading && timer < time) {
			currentProgress += speed * 0.1f;
			currentProgress = Mathf.Min (currentProgress, 0.99f);
			UpdateProgress (currentProgress);
			timer += 0.1f;
			yield return waitForNext;
		}
	}

	public void UpdateProgress(float progress)
	{
		// Lower values are ignored, so the bar never moves backward; AddProgress passes the value
		// it just stored, which is equal and therefore accepted.
		if (currentProgress > progress) {
			return;
		}
		currentProgress = progress;
		loadingBar.SetValue (currentProgress * maxValue);

		if (currentProgress >= 1f)
		{
            loadingBar.UpdateInstantly();
			FinishLoading ();
		}
	}

	public void UpdateInstantly () {
		loadingBar.UpdateInstantly ();
	}

	public void ChangeHint ()
	{

		if (!showHint) {
			return;
		}

		if (Time.time - lastChangeHintTime > changeHintMinInterval) {
			lastChangeHintTime = Time.time;
		}
		
		if (currentHints != null && loadingState != null) {
			if (currentHints != null && currentHints.Count > 0) {
				// An index past the end resets to 0 without changing the text. With 3 hints,
				// successive calls show hints 0, 1 and 2, then nothing new, then hint 0 again. The
				// same reset happens on the first call when ShuffleList returned false and the
				// index is still -1.
				if (curHintId >= 0 && curHintId < currentHints.Count) {
					loadingState.text = currentHints [curHintId];
					curHintId++;
				} else {
					curHintId = 0;
				}
			} else {
				loadingState.text = string.Empty;
			}
		}

		// Enable Hint Background only when has at least one Hint
		loadingStateBackground.enabled = loadingState != null && !string.IsNullOrEmpty(loadingState.text);
	}

	public void ShowHealthGameWarning () {
	}

	public void FinishLoading () {
		isLoading = false;
		loadingBar.SetValue (maxValue);
		panel.SetActive (false);
		// Cancels any AddContinousProgress coroutines still running.
		StopAllCoroutines ();
		if (background.sprite != null) {
			Resources.UnloadAsset (background.sprite);
			background.sprite = null;
		}
		AudioManager.Instance.TransiteToSnapShots ("Normal", AudioManager.Instance.simpleWeight, 0.05f);
	}


}
