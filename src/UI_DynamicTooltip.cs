/*
 * Shows a text bubble pointing at a UI object. setBubble places it and sets the text, and
 * adjustBubbleTransform sizes the bubble from text length and flips it above or below. animateOpen
 * pops the scale up and back, and a press runs a shrink that ends with the tooltip controller
 * destroying it. isOpening and isClosing keep the two animations from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_DynamicTooltip : MonoBehaviour
{
	public void OnTooltipPressed()
	{
		// Presses are ignored until the opening animation has finished.
		if (this.isOpening)
		{
			return;
		}
		this.bubbleButton.interactable = false;
		this.animateClose();
	}

	public void animateOpen()
	{
		base.StartCoroutine(this.openAnimation());
	}

	private IEnumerator openAnimation()
	{
		this.isOpening = true;
		float timer = 0f;
		// Runs on unscaled time, so the pop still plays when the time scale is zero.
		while (timer < this.popAnimationTime)
		{
			this.adjustBubbleTransform();
			// First phase: scale goes from zero up to popSize; the second phase eases back to one.
			base.transform.localScale = Vector3.Slerp(Vector3.zero, Vector3.one * this.popSize, timer / this.popAnimationTime);
			timer += Time.unscaledDeltaTime;
			yield return null;
		}
		timer = 0f;
		while (timer < this.returnAnimationTime)
		{
			this.adjustBubbleTransform();
			base.transform.localScale = Vector3.Slerp(Vector3.one * this.popSize, Vector3.one, timer / this.returnAnimationTime);
			timer += Time.unscaledDeltaTime;
			yield return null;
		}
		base.transform.localScale = Vector3.one;
		this.isOpening = false;
		yield break;
	}

	public void animateClose()
	{
		if (!this.isClosing && !this.isOpening)
		{
			this.isClosing = true;
			// Stops any running animation before shrinking.
			base.StopAllCoroutines();
			base.StartCoroutine(this.closeAnimation());
		}
	}

	private IEnumerator closeAnimation()
	{
		float timer = this.popAnimationTime;
		while (timer > 0f)
		{
			// Shrinks linearly from full size to zero over popAnimationTime using scaled time.
			base.transform.localScale = Vector3.one * timer / this.popAnimationTime;
			timer -= Time.deltaTime;
			yield return null;
		}
		// The map canvas controller is preferred; the global canvas controller is used only when
		// no map canvas exists.
		if (SingleInstance<MapCanvas>.Instance != null)
		{
			SingleInstance<MapCanvas>.Instance.TooltipController.destroyTooltip(base.gameObject);
		}
		else if (Singleton<UIGlobalCanvas>.Instance != null)
		{
			Singleton<UIGlobalCanvas>.Instance.tooltipController.destroyTooltip(base.gameObject);
		}
		yield break;
	}

	public void adjustBubbleTransform()
	{
		// Example: 50 characters give Clamp(550, 350, 750) = 550, plus 2 * 15 padding = 580.
		this.bubbleWidth = Mathf.Clamp(350 + 4 * this.info.text.Length, 350, 750) + this.xPadding * 2f;
		if (Singleton<TextDatabase>.Instance != null)
		{
			Language currentLanguage = Singleton<TextDatabase>.Instance.currentLanguage;
			if (currentLanguage == Language.zhTW || currentLanguage == Language.ja || currentLanguage == Language.zhCN)
			{
				// For zhTW, ja and zhCN text, each character widens the bubble more: 10 characters
				// give 400 + 30 = 430.
				this.bubbleWidth = Mathf.Clamp(150 + 25 * this.info.text.Length, 150, 700) + this.xPadding * 2f;
			}
		}
		this.bubbleHeight = this.info.GetComponent<RectTransform>().sizeDelta.y + this.yPadding * 2f;
		this.bubbleObject.GetComponent<RectTransform>().sizeDelta = new Vector2(this.bubbleWidth, this.bubbleHeight);
		// At or below middleLine * 1136 the bubble sits above the anchor with the up arrow;
		// otherwise it sits below with the down arrow.
		if (base.transform.localPosition.y <= this.middleLine * 1136f)
		{
			// The x shift scales with the anchor's x divided by 635: at x = 635, a width of 580
			// and a bubbleXPadding of 80 give -250.
			this.bubbleObject.transform.localPosition = new Vector3(base.transform.localPosition.x / 635f * ((this.bubbleWidth - this.bubbleXPadding) / -2f), this.bubbleHeight / 2f - this.bubbleYUpOffset, 0f);
			this.upArrow.SetActive(true);
			this.downArrow.SetActive(false);
		}
		else
		{
			this.bubbleObject.transform.localPosition = new Vector3(base.transform.localPosition.x / 635f * ((this.bubbleWidth - this.bubbleXPadding) / -2f), -this.bubbleHeight / 2f + this.bubbleYDownOffset, 0f);
			this.upArrow.SetActive(false);
			this.downArrow.SetActive(true);
		}
	}

	public void setBubble(Transform objectTransform, string text)
	{
		base.transform.position = objectTransform.position;
		// Uses the same middleLine test as adjustBubbleTransform; above the line the y offset is
		// negated so the tooltip moves the other way.
		if (base.transform.localPosition.y <= this.middleLine * 1136f)
		{
			base.transform.localPosition += this.offset;
		}
		else
		{
			base.transform.localPosition += new Vector3(this.offset.x, -this.offset.y, this.offset.z);
		}
		this.info.text = text;
		this.adjustBubbleTransform();
	}

	public void OnDrawGizmos()
	{
		// Keeps the bubble layout updating in the editor outside play mode.
		if (!Application.isPlaying)
		{
			this.adjustBubbleTransform();
		}
	}

	[Header("Text")]
	public Text info;

	[Header("Arrow")]
	public GameObject upArrow;

	public GameObject downArrow;

	[Header("Bubble")]
	public GameObject bubbleObject;

	public float xPadding = 15f;

	public float yPadding = 15f;

	public float bubbleWidth;

	public float bubbleHeight;

	public float bubbleYUpOffset;

	public float bubbleYDownOffset;

	public float bubbleXPadding;

	public Vector3 offset = new Vector3(0f, 0f, 0f);

	[Range(-1f, 1f)]
	public float middleLine;

	[Header("Animation")]
	public Button bubbleButton;

	public float popSize = 1.25f;

	public float popAnimationTime;

	public float returnAnimationTime;

	private bool isClosing;

	private bool isOpening;
}
