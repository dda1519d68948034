/*
 * Animates pooled floating text. Each frame it rises by a fraction of the canvas height, fades out
 * over duration, and shrinks from initScale down to 1. Once alpha reaches 0, the object is handed
 * back to the battle object pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatingIndicatorLogic : MonoBehaviour
{
	/// <summary>
	/// This is a fraction of canvas height per second: 60/3600 ≈ 0.0167, so on a 1080-high canvas
	/// the text rises about 18 units per second.
	/// </summary>
	public float scrollSpeed = 60f / 3600f;

	public float duration = 2f;

	public float initScale = 2f;

	public float scaleDecreaseSpeed = 5f;

	private float alpha;

	private Text text;

	private RectTransform rectTransform;

	private float textScale = 1f;

	private void Start()
	{
		text = GetComponent<Text>();
		rectTransform = GetComponent<RectTransform>();
		textScale = initScale;
	}

	private void OnEnable()
	{
		// Alpha is reset on every enable so that pooled reuse starts fully opaque. textScale is
		// set only in Start.
		alpha = 1f;
	}

	private void Update()
	{
		if (alpha > 0f)
		{
			rectTransform.anchoredPosition = new Vector2(GetComponent<RectTransform>().anchoredPosition.x, GetComponent<RectTransform>().anchoredPosition.y + scrollSpeed * SingleInstance<BattleUILogic>.Instance.CanvasHeight * Time.deltaTime);
			// Alpha falls by 1/duration per second, so a duration of 2 fades the text out in 2
			// seconds.
			alpha -= Time.deltaTime / duration;
			text.color = new Color(text.color.r, text.color.g, text.color.b, alpha);
			// At speed 5 the scale drops from 2 to its floor of 1 in 0.2 seconds, then holds at 1.
			textScale -= Time.deltaTime * scaleDecreaseSpeed;
			if (textScale < 1f)
			{
				textScale = 1f;
			}
			base.transform.localScale = new Vector3(textScale, textScale, 1f);
		}
		else
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(base.gameObject, false);
		}
	}
}
