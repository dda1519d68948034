using System;

/// <summary>
/// Data of one map level point: its id and star rating (thresholds, rewards, XP).
/// </summary>
[Serializable]
public class LevelPointMetaData
{
    public int id;
    public StarRatingDynamicParameters starRatingParameters;
}
