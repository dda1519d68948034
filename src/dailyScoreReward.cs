using UnityEngine;

/// <summary>
/// A reward of the daily score bar: reached at scoreNeeded, it gives amount of currencyType (or the
/// item extraInfo names).
/// </summary>
[System.Serializable]
public class dailyScoreReward
{
    public int scoreNeeded;
    public ItemType currencyType;
    public int amount;
    public string extraInfo;
    public Sprite image;
}
