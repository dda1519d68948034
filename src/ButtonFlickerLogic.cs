/*
 * Makes an object pulse in scale along a sine wave. With the defaults the scale swings between 0.8
 * and 1.2 over a two-second cycle, because the timer gains 0.5 per second and one sine period
 * covers one timer unit.
 */
using UnityEngine;

public class ButtonFlickerLogic : MonoBehaviour {

    public float baseMultiplier = 1f;
	public float scaleMultiplier = 1.0f;
	public float timerIncreaseSpeed = 0.5f;
    public float scaleIncreaseAmount = 0.2f;
	float timer;

	// Update is called once per frame
	void Update () {
		scaleMultiplier = baseMultiplier + scaleIncreaseAmount * Mathf.Sin (timer * 2.0f * Mathf.PI);
		timer += timerIncreaseSpeed * Time.deltaTime;
	}

	/// <summary>
	/// Scale is applied in LateUpdate, after all Update calls have run, so the value set this frame
	/// wins over other scripts that set the scale during Update.
	/// </summary>
	void LateUpdate () {
		transform.localScale = new Vector3 (scaleMultiplier, scaleMultiplier, scaleMultiplier);
	}
}
