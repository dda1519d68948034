using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How a level point's battle is built: its mode, the level scenes it strings together,
/// difficulty, ratings, challenges, star rating and costs. An asset held by DynamicLevelGenerater;
/// the map changes some values (difficulty, multiplier, challenges) before entering battle.
/// </summary>
public class DynamicLevelGenerationData : ScriptableObject
{
    public LevelMode levelMode = LevelMode.adventure;
    public int chapter;
    public UseHeroMode useHeroMode;
    /// <summary>
    /// Heroes allowed in this level; empty allows every hero.
    /// </summary>
    public List<int> validHeros = new List<int>();

    // Level scenes
    public int fixedLevelAmount = 1;
    public List<SpecifiedLevelData> specifiedLevels = new List<SpecifiedLevelData>();

    // Day time
    public bool randomDayMoment;
    public DayMoment dayMoment = DayMoment.noon;

    // Difficulty
    public LevelDifficulty fixedDifficulty = LevelDifficulty.normal;
    public bool supportEliteDifficulty = true;
    public bool supportSoloDifficulty;
    public bool freeRevive;
    public float extraZombieAttributeMultiplier = 1f;
    public float extraZombieAttributeMultiplier_eliteModeMul = 1f;

    // Battle ratings the level expects, by difficulty
    public int normal_rating;
    public int elite_rating;
    public int solo_rating;

    // Survival mode
    public int survivalTier_min = 1;
    public int survivalTier_max = 1;

    // Challenges
    public bool forceRunChallenges;
    public List<LevelChallengeData> challengeDataList = new List<LevelChallengeData>();
    public int levelModAmount;
    public int superLevelModAmount;
    public List<LevelChallengeData> levelModList = new List<LevelChallengeData>();

    public StarRatingDynamicParameters starRatingParameters = new StarRatingDynamicParameters
    {
        thresholds = new List<float>(),
        rewards = new List<RewardListData>(),
        superRewards = new List<Reward>(),
    };

    // Vitality
    public int vitalityCost;

    /// <summary>
    /// How many times the vitality cost is spent for multiplied rewards; the map sets it before
    /// battle.
    /// </summary>
    public int VitalityMultiplier { get; set; } = 1;

    public int FinalVitalityCost => vitalityCost * VitalityMultiplier;

    public List<SpecifiedLevelData> SpecifiedLevels => specifiedLevels;

    public int GetRating(LevelDifficulty difficulty)
    {
        switch (difficulty)
        {
            case LevelDifficulty.elite:
                return elite_rating;
            case LevelDifficulty.solo:
                return solo_rating;
            default:
                return normal_rating;
        }
    }

    /// <summary>
    /// How hard the level of the given difficulty is for a team of the given battle rating: easy
    /// when the team's rating reaches the level's, normal from 90%, hard from 75%, insane below.
    /// </summary>
    public LevelRatingDegree CompareLevelRatingToHeroRating(LevelDifficulty difficulty, int heroRating)
    {
        int levelRating = GetRating(difficulty);
        if (heroRating >= levelRating)
            return LevelRatingDegree.easy;
        if (heroRating >= levelRating * 0.9f)
            return LevelRatingDegree.normal;
        if (heroRating >= levelRating * 0.75f)
            return LevelRatingDegree.hard;
        return LevelRatingDegree.insane;
    }

    public bool IsHeroValidForCurrentLevel(int heroId)
    {
        return validHeros.Count == 0 || validHeros.Contains(heroId);
    }
}
