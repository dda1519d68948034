/*
 * Runs a radial cooldown on an Image. StartCooldown calls the begin hook and then starts a
 * coroutine that shrinks fillAmount from full toward empty over cooldown seconds, and calls the
 * end hook when the time is used up. Subclasses override the two hooks and may replace the
 * countdown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class CooldownUI : MonoBehaviour
{
	private Image image;
	public float cooldown;
	public float speed = 1f;


	void Awake()
	{
		image = GetComponent<Image>();
	}


	public void StartCooldown()
	{
		OnCooldownBegan();
		StartCoroutine(CountCooldown());
	}


	protected virtual IEnumerator CountCooldown()
	{
		// A cooldown of zero or less skips the loop, so OnCooldownOver runs in the same frame as
		// StartCooldown.
		float remainingTime = cooldown;
		while (remainingTime > 0f) {
			// Each step waits for the end of the frame before subtracting that frame's deltaTime.
			yield return new WaitForEndOfFrame();
			remainingTime -= Time.deltaTime;
			// Fill is the fraction of time left. With cooldown 2, after 0.5 s the fill is 0.75.
			// The last step can go slightly negative, which Image clamps to zero.
			image.fillAmount = remainingTime / cooldown;
		}
		OnCooldownOver();
	}


	protected virtual void OnCooldownBegan() {}


	protected virtual void OnCooldownOver() {}
}
