using System.Collections;
using UnityEngine;

/// <summary>
/// A waiting screen shown while a request runs; when it finishes by itself it hides after
/// timeOutTime seconds.
/// </summary>
public class UI_LoadingPanel : MonoBehaviour
{
    public int timeOutTime = 10;

    public void display(bool autoFinish = true)
    {
        gameObject.SetActive(true);
        StopAllCoroutines();
        if (autoFinish)
        {
            StartCoroutine(timeOut());
        }
    }

    public void hide()
    {
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    private IEnumerator timeOut()
    {
        yield return new WaitForSecondsRealtime(timeOutTime);
        hide();
    }
}
