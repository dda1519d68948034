using System;
using UnityEngine;
using UnityEngine.UI;

public class UI_MissionTimerItem : MonoBehaviour
{
    /// <summary>
    /// A saved wait for the next mission (QuestBasicData.missionTimers): started at storedTime
    /// (seconds), it runs for timerDuration seconds.
    /// </summary>
    [System.Serializable]
    public class missionTimer
    {
        public double storedTime;
        public int timerDuration;

        private missionTimer()
        {
        }

        public missionTimer(double _storedTime, int _timerDuration)
        {
            storedTime = _storedTime;
            timerDuration = _timerDuration;
        }
    }

    public Text timerText;

    private double storedTime;
    private int timerDuration;

    /// <summary>
    /// Shows the time left of a saved mission timer, counting down each frame.
    /// </summary>
    public void initMissionTimerItem(double _storedTime, int _timerDuration)
    {
        storedTime = _storedTime;
        timerDuration = _timerDuration;
        Update();
    }

    void Update()
    {
        double left = timerDuration - (TimeSpan.FromTicks(DateTime.UtcNow.Ticks).TotalSeconds - storedTime);
        if (left < 0)
        {
            left = 0;
        }
        timerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)(left / 3600), (int)(left % 3600 / 60), (int)(left % 60));
    }
}
