/*
 * Holds whether the Halloween special week is on, as set by Init, which also logs the new state
 * when system logging is at high detail.
 */
using UnityEngine;

public static class Halloween
{
    static bool isActivated = false;

    public static bool IsActivated
    {
        get
        {
            return isActivated;
        }
    }

    public static void Init(bool active)
    {
        isActivated = active;

        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
        {
            Debug.LogFormat("Special week 'halloween' is {0}.", isActivated ? "activated" : "deactivated");
        }
    }
}
