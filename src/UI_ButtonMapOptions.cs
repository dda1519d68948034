/*
 * Shows, hides or toggles a set of map buttons, and fades the scene fog toward one of three preset
 * colour and distance sets for normal, hard and master mode. Each mode setter stops any fade in
 * progress before starting its own, so only one fade writes RenderSettings at a time.
 */
using System.Collections;
using UnityEngine;

public class UI_ButtonMapOptions : MonoBehaviour
{
    public GameObject[] buttons;
    public float transitionSpeed, transitionTime;

    [Header("Normal Mode Fog Settings")]
    public Color nModeColor;

    public float nModeStartDistance, nModeEndDistance;

    [Header("Hard Mode Fog Settings")]
    public Color hModeColor;

    public float hModeStartDistance, hModeEndDistance;

    [Header("Master Mode Fog Settings")]
    public Color mModeColor;

    public float mModeStartDistance, mModeEndDistance;

    public void toggle()
    {
        foreach (var button in buttons)
        {
            button.SetActive(!button.activeSelf);
        }
    }

    public void open()
    {
        foreach (var button in buttons)
        {
            button.SetActive(true);
        }
    }

    public void close()
    {
        foreach (var button in buttons)
        {
            button.SetActive(false);
        }
    }

    public void setNormalMode()
    {
        // StopAllCoroutines also ends any other coroutine running on this component.
        StopAllCoroutines();
        StartCoroutine(setFog(nModeColor, nModeStartDistance, nModeEndDistance));
    }

    public void setHardMode()
    {
        StopAllCoroutines();
        StartCoroutine(setFog(hModeColor, hModeStartDistance, hModeEndDistance));
    }

    public void setMasterMode()
    {
        StopAllCoroutines();
        StartCoroutine(setFog(mModeColor, mModeStartDistance, mModeEndDistance));
    }

    private IEnumerator setFog(Color fogColor, float startDist, float endDist)
    {
        // Each frame moves the fog by the fraction deltaTime * transitionSpeed of the remaining
        // gap, for transitionTime seconds, and stops without snapping to the target; speed 3 at 60
        // fps closes 5 percent per frame.
        float tTime = transitionTime;
        while (tTime > 0f)
        {
            RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, fogColor, Time.deltaTime * transitionSpeed);
            RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, startDist, Time.deltaTime * transitionSpeed);
            RenderSettings.fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance, endDist, Time.deltaTime * transitionSpeed);
            // Uses scaled time, so with timeScale 0 neither the fade nor this countdown advances.
            tTime -= Time.deltaTime;
            yield return null;
        }
    }
}
