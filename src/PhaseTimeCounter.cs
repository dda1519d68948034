using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts down the time left in a phase on the battle screen, as minutes and seconds.
/// </summary>
public class PhaseTimeCounter : MonoBehaviour
{
    public Text timeText;
    /// <summary>
    /// Seconds left.
    /// </summary>
    public float time;

    bool paused;

    public void SetTime(int seconds)
    {
        time = seconds;
        paused = false;
        Show();
    }

    public void Pause()
    {
        paused = true;
    }

    public void Play()
    {
        paused = false;
    }

    public void UpdateInstantly(int seconds)
    {
        time = seconds;
        Show();
    }

    void Update()
    {
        if (!paused && time > 0f)
        {
            time = Mathf.Max(0f, time - Time.deltaTime);
            Show();
        }
    }

    void Show()
    {
        if (timeText != null)
        {
            int seconds = Mathf.CeilToInt(time);
            timeText.text = string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
        }
    }
}
