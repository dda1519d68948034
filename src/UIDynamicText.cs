using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A pooled text popup (with an optional icon): it pops in place, floats up and fades out, or
/// fades in while rising, and then goes back to the battle's pool.
/// </summary>
public class UIDynamicText : MonoBehaviour
{
    public enum PopupStyle
    {
        normal,
        fast,
        keep
    }

    public enum FloatUpStyle
    {
        normal,
        BattleBroadcast
    }

    public Text text;
    public Image icon;
    /// <summary>
    /// The size at which the popup has scale one.
    /// </summary>
    public float baseSize = 55f;
    public float showTime = 1f;
    public float floatDistance = 100f;

    public void SetIcon(Sprite sprite)
    {
        if (icon != null)
        {
            icon.sprite = sprite;
            icon.enabled = sprite != null;
        }
    }

    /// <summary>
    /// Pops the text in place; fast shows it half as long, keep three times as long.
    /// </summary>
    public void Popup(string txt, Color color, float size, PopupStyle style)
    {
        float duration = showTime;
        if (style == PopupStyle.fast)
        {
            duration = showTime * 0.5f;
        }
        else if (style == PopupStyle.keep)
        {
            duration = showTime * 3f;
        }
        Play(txt, color, size, duration, 0f, false, true);
    }

    public void FloatUp(string txt, Color color, float size, bool clearAfterAnim)
    {
        Play(txt, color, size, showTime, floatDistance, false, clearAfterAnim);
    }

    public void FadeInUp(string txt, Color color, float size, bool clearAfterAnim)
    {
        Play(txt, color, size, showTime, floatDistance, true, clearAfterAnim);
    }

    private void Play(string txt, Color color, float size, float duration, float rise, bool fadeIn, bool clearAfterAnim)
    {
        text.text = txt;
        transform.localScale = Vector3.one * size / baseSize;
        StopAllCoroutines();
        StartCoroutine(Animate(color, duration, rise, fadeIn, clearAfterAnim));
    }

    private IEnumerator Animate(Color color, float duration, float rise, bool fadeIn, bool clearAfterAnim)
    {
        Vector3 start = transform.localPosition;
        for (float timer = 0f; timer < duration; timer += Time.unscaledDeltaTime)
        {
            float k = timer / duration;
            transform.localPosition = start + Vector3.up * rise * k;
            // Faded in over the first half when fadeIn is set, otherwise faded out over the last
            // fifth.
            float alpha = fadeIn ? Mathf.Clamp01(k * 2f) : Mathf.Clamp01((1f - k) * 5f);
            text.color = new Color(color.r, color.g, color.b, color.a * alpha);
            yield return null;
        }
        if (clearAfterAnim)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
        }
    }
}
