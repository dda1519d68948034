using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Small scale animations of a UI element: a quick zoom down to its size, or a pop.
/// </summary>
public class UIAnimationLogic : MonoBehaviour
{
    public enum PopupType
    {
        normal,
        appear
    }

    public float zoomOutScale = 3f;
    public float zoomOutTime = 0.15f;
    public float popupScale = 1.2f;
    public float popupTime = 0.2f;

    /// <summary>
    /// Shrinks from zoomOutScale to the normal size, then calls onFinished with this object.
    /// </summary>
    public void ZoomOut_Fast(Action<GameObject> onFinished = null)
    {
        StopAllCoroutines();
        StartCoroutine(ZoomOutCoroutine(onFinished));
    }

    /// <summary>
    /// normal pops from the normal size up to popupScale and back; appear grows from nothing.
    /// </summary>
    public void Popup(PopupType type)
    {
        StopAllCoroutines();
        if (type == PopupType.appear)
        {
            StartCoroutine(ScaleCoroutine(0f, 1f, popupTime));
        }
        else
        {
            StartCoroutine(PopupCoroutine());
        }
    }

    private IEnumerator ZoomOutCoroutine(Action<GameObject> onFinished)
    {
        yield return ScaleCoroutine(zoomOutScale, 1f, zoomOutTime);
        if (onFinished != null)
        {
            onFinished(gameObject);
        }
    }

    private IEnumerator PopupCoroutine()
    {
        yield return ScaleCoroutine(1f, popupScale, popupTime / 2f);
        yield return ScaleCoroutine(popupScale, 1f, popupTime / 2f);
    }

    private IEnumerator ScaleCoroutine(float from, float to, float duration)
    {
        for (float timer = 0f; timer < duration; timer += Time.unscaledDeltaTime)
        {
            transform.localScale = Vector3.one * Mathf.Lerp(from, to, timer / duration);
            yield return null;
        }
        transform.localScale = Vector3.one * to;
    }
}
