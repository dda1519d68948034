using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A full-screen interlude between chapters over a dark fader. The interlude closes itself after
/// showTime seconds; a text shown with autoHide off stays until tapped.
/// </summary>
public class UIInterlude : MonoBehaviour, IPointerClickHandler
{
    public Image fader;
    public Text interludeText;
    public float showTime = 3f;

    public void ShowInterlude()
    {
        Show(true);
    }

    public void ShowText(string text, bool autoHide)
    {
        interludeText.text = text;
        Show(autoHide);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        gameObject.SetActive(false);
    }

    private void Show(bool autoHide)
    {
        gameObject.SetActive(true);
        fader.CrossFadeAlpha(1f, 0f, true);
        StopAllCoroutines();
        if (autoHide)
        {
            StartCoroutine(HideCoroutine());
        }
    }

    private IEnumerator HideCoroutine()
    {
        yield return new WaitForSecondsRealtime(showTime);
        gameObject.SetActive(false);
    }
}
