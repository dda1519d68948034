using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts down the seconds of a timed battle phase.
/// </summary>
public class UICountdown : MonoBehaviour
{
    public Text timerText;

    private float timeLeft;

    public void StartCountDown(float duration)
    {
        timeLeft = duration;
        timerText.text = Mathf.CeilToInt(timeLeft).ToString();
    }

    void Update()
    {
        if (timeLeft > 0f)
        {
            timeLeft = Mathf.Max(0f, timeLeft - Time.deltaTime);
            timerText.text = Mathf.CeilToInt(timeLeft).ToString();
        }
    }
}
