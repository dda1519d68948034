using UnityEngine;

/// <summary>
/// The light a pinball carries, turned on at night.
/// </summary>
public class PinballLightController : MonoBehaviour
{
    public void ToggleLight(bool on)
    {
        foreach (Light l in GetComponentsInChildren<Light>(true))
        {
            l.enabled = on;
        }
    }
}
