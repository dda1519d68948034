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
}
