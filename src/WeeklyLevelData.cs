using System;

/// <summary>
/// The weekly level of one day of the week: its day moment (a DayMoment name) and challenge.
/// </summary>
[Serializable]
public class WeeklyLevelData
{
    public string dayMoment;
    public LevelChallenge.Type challengeType;
}
