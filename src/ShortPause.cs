/*
 * Freezes game time for a short real-time interval. OnShortPause sets timeScale to zero, and
 * Update counts the timer down with unscaled time, setting timeScale back to 1 once the timer
 * passes zero.
 */
using UnityEngine;

public class ShortPause : MonoBehaviour {
    float shortPauseTimer = 0;
    float shortPauseTime = 0.1f;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
    void Update()
    {
        if (shortPauseTimer > 0)
        {
            shortPauseTimer -= Time.unscaledDeltaTime;
        }
        if (shortPauseTimer < 0)
        {
            shortPauseTimer = 0;
            Time.timeScale = 1;
        }
    }
    public void OnShortPause(float t)
    {
        Time.timeScale = 0;
        // The given length also becomes the default for later calls without a parameter.
        shortPauseTimer = shortPauseTime = t;
    }
    public void OnShortPause()
    {
        OnShortPause(shortPauseTime);
    }
}
