/*
 * Fades two child mask images in over 0.3 seconds from Start. After FadeOutAndDestroy it fades
 * them out over 0.3 seconds and destroys the object. UICurrencyAmount.movieMaskBlocker is set
 * during the fade-in and cleared just before destruction.
 */
using UnityEngine;
using UnityEngine.UI;

public class MovieMaskGroup : MonoBehaviour {
	private Transform topMask;
	private Transform bottomMask;
	private Color curColor = Color.black;
	private float curAlpha;

	private float fadeInTimer;
	private float fadeInTime = 0.3f;
	private float fadeOutTimer;
	private float fadeOutTime = 0.3f;

	// Use this for initialization
	void Start () {
		// Expects the top and bottom masks as the first two children, each with an Image.
		topMask = transform.GetChild (0);
		bottomMask = transform.GetChild (1);
		fadeInTimer = fadeInTime;
	}
	
	// Update is called once per frame
	void Update () {
		if (fadeInTimer > 0f) {
			UICurrencyAmount.movieMaskBlocker = true;
			fadeInTimer -= Time.unscaledDeltaTime;
		} else if (fadeInTimer < 0f) {
			fadeInTimer = 0f;
		}

		if (fadeOutTimer > 0f) {
			fadeOutTimer -= Time.unscaledDeltaTime;
		} else if (fadeOutTimer < 0f) {
			UICurrencyAmount.movieMaskBlocker = false;
			Destroy (gameObject);
		}

		// Alpha follows the timers: 0.15 seconds left of fade-in gives 0.5, and the fade-out value
		// overrides when both run.
		if (fadeInTimer != 0f) {
			curAlpha = 1f - fadeInTimer / fadeInTime;
		}

		if (fadeOutTimer != 0f) {
			curAlpha = fadeOutTimer / fadeOutTime;
		}

		curColor = new Color (curColor.r, curColor.g, curColor.b, curAlpha);

		topMask.GetComponent<Image>().color = curColor;
		bottomMask.GetComponent<Image>().color = curColor;
	}

	public void FadeOutAndDestroy () {
		fadeOutTimer = fadeOutTime;

	}
}
