using System.Collections;
using UnityEngine;

/// <summary>
/// The stage's main directional light. It follows the moment of the day and flashes on PlayThunder.
/// </summary>
public class MainLightLogic : MonoBehaviour
{
    public Light mainDirectionalLight;
    public DayMoment currentDaymoment = DayMoment.noon;

    [Header("Thunder")]
    public float thunderIntensity = 3f;
    public float thunderDuration = 0.2f;

    Coroutine thunderCoroutine;

    void Awake()
    {
        if (mainDirectionalLight == null)
        {
            mainDirectionalLight = GetComponentInChildren<Light>();
        }
    }

    void OnEnable()
    {
        GlobalDayTimeController.OnDaymomentSwitched += SwitchToMoment;
    }

    void OnDisable()
    {
        GlobalDayTimeController.OnDaymomentSwitched -= SwitchToMoment;
    }

    void SwitchToMoment(DayMoment moment, bool instantly)
    {
        currentDaymoment = moment;
    }

    /// <summary>
    /// A short flash of the main light, as a lightning strike.
    /// </summary>
    public void PlayThunder()
    {
        if (mainDirectionalLight == null || thunderCoroutine != null)
        {
            return;
        }
        thunderCoroutine = StartCoroutine(ThunderCoroutine());
    }

    IEnumerator ThunderCoroutine()
    {
        float intensity = mainDirectionalLight.intensity;
        mainDirectionalLight.intensity = thunderIntensity;
        yield return new WaitForSeconds(thunderDuration);
        mainDirectionalLight.intensity = intensity;
        thunderCoroutine = null;
    }
}
