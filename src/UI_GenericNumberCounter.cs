using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Animates a displayed integer toward a target value. addAmount and subtractAmount move the
/// target, and updateAmount restarts the animation from the currently shown value over
/// changeTimeDuration. If the target changes mid-run, the timer is reset without starting a second
/// coroutine. setNumber and reset jump straight to a value.
/// </summary>
public class UI_GenericNumberCounter : MonoBehaviour
{
	public void setNumber(int amount)
	{
		// A zero currentTime makes any running loop finish on its next frame at the new value.
		this.currentTime = 0f;
		this.startNumber = amount;
		this.currentNumber = amount;
		this.desiredNumber = amount;
		this.updateText();
	}

	public void updateText()
	{
		this.numberText.text = string.Format("{0}{1}", this.prefix, Mathf.RoundToInt(this.currentNumber).ToString());
		// When displayIfZero is false, a rounded value of zero shows as empty text.
		if (!this.displayIfZero && Mathf.RoundToInt(this.currentNumber) == 0)
		{
			this.numberText.text = string.Empty;
		}
	}

	private IEnumerator counterCoroutine()
	{
		this.isRunning = true;
		while (this.currentTime > 0f)
		{
			this.currentTime -= Time.deltaTime;
			// Example: going from 100 to 150 over 0.5 s, with 0.25 s left, progress is 0.5 and 125
			// is shown.
			this.currentNumber = Mathf.Lerp(this.startNumber, this.desiredNumber, 1f - this.currentTime / this.changeTimeDuration);
			this.updateText();
			yield return null;
		}
		this.currentNumber = this.desiredNumber;
		this.updateText();
		this.isRunning = false;
		yield break;
	}

	public void reset()
	{
		base.StopAllCoroutines();
		this.isRunning = false;
		this.startNumber = 0f;
		this.currentNumber = 0f;
		this.desiredNumber = 0f;
		this.updateText();
	}

	public void addAmount(int amount)
	{
		this.desiredNumber += amount;
		this.updateAmount();
	}

	public void subtractAmount(int amount)
	{
		this.desiredNumber -= amount;
		this.updateAmount();
	}

	public void updateAmount()
	{
		if (this.currentNumber != this.desiredNumber)
		{
			this.startNumber = this.currentNumber;
			// If changeTimeDuration is zero, the loop never runs and the value jumps straight to
			// the target.
			this.currentTime = this.changeTimeDuration;
			if (!this.isRunning)
			{
				base.StartCoroutine(this.counterCoroutine());
			}
		}
	}

	public string prefix = string.Empty;

	[Header("Text")]
	public TextMeshProUGUI numberText;

	public float changeTimeDuration;

	public bool displayIfZero;

	public Animator animationController;

	private float currentTime;

	private float startNumber;

	private float currentNumber;

	private float desiredNumber;

	private bool isRunning;
}
