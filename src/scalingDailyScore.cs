using UnityEngine;

/// <summary>
/// A tier of daily score rewards, open once the player has finished that many zones and elite
/// levels and holds that many solo badges.
/// </summary>
[System.Serializable]
public class scalingDailyScore
{
    public int normalCompleted;
    public int eliteCompleted;
    public int badgesObtained;
    public Sprite tierImage;
    public dailyScoreReward[] rewardList;
}
