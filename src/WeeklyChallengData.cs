using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A weekly challenge and the level scenes and difficulty a weekly battle with it may use.
/// </summary>
[Serializable]
public class WeeklyChallengData
{
    public LevelChallengeData challengData;
    public List<string> stages = new List<string>();
    public LevelDifficulty difficulty = LevelDifficulty.normal;

    /// <summary>
    /// Replaces the battle's level scenes with one stage drawn from this challenge's stages and sets
    /// its difficulty.
    /// </summary>
    public void GetRandomStage(List<SpecifiedLevelData> specifiedLevels, ref LevelDifficulty levelDifficulty)
    {
        levelDifficulty = difficulty;
        if (stages.Count == 0)
            return;
        specifiedLevels.Clear();
        specifiedLevels.Add(new SpecifiedLevelData { name = stages[UnityEngine.Random.Range(0, stages.Count)] });
    }
}
