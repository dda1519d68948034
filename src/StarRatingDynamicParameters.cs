using System;
using System.Collections.Generic;

/// <summary>
/// Star rating of a level: the score thresholds of the normal stars, the reward list of every star
/// (normal stars first, then elite, then challenge), the super rewards and the XP of a win.
/// A struct, so a copy can be changed for one battle without touching the level data.
/// </summary>
[Serializable]
public struct StarRatingDynamicParameters
{
    public List<float> thresholds;
    public List<RewardListData> rewards;
    public List<Reward> superRewards;
    public int maxNormalStar;
    public int maxEliteStar;
    public int maxChallengeStar;
    public int normalXp;
    public int eliteXp;
    /// <summary>
    /// The battle time, in seconds, the level is meant to take.
    /// </summary>
    public float standardDuration;

    /// <summary>
    /// Back to a level of three normal stars, one elite and one challenge star, each with an empty
    /// reward list, and no thresholds, super rewards or XP.
    /// </summary>
    public void Init()
    {
        maxNormalStar = 3;
        maxEliteStar = 1;
        maxChallengeStar = 1;
        thresholds = new List<float>();
        rewards = new List<RewardListData>();
        for (int i = 0; i < maxNormalStar + maxEliteStar + maxChallengeStar; i++)
            rewards.Add(new RewardListData { rewardList = new List<Reward>() });
        superRewards = new List<Reward>();
        normalXp = 0;
        eliteXp = 0;
    }
}
