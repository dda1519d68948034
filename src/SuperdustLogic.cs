/*
 * Superdust drop rules driven by JSON stored under the "Superdust" key of PlayFab title data. Data
 * parses that JSON again on every read, so methods copy it to a local once. Without an entry,
 * isInitilized stays false and every calculation answers with no drop. GetTotalLevelDropRate sums
 * the configured drop grid for a level and backs CanDropRandomSuperdust and GetRateDescription.
 * CalculateSuperdustDrop rolls a seeded random draw against the same grid to pick an amount row
 * and a column.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using PlayFab;
using System.Linq;

public class SuperdustLogic
{
    [Serializable]
    public struct DoubleList
    {
        public List<double> list;
    }
    [Serializable]
    public struct SuperdustDropData
    {
        /// <summary>
        /// dropAmount holds one amount per grid row. dropRate holds the base rate, at index 0 for
        /// levels and at tier minus 1 for survival. dropFormat holds the grid of weights that are
        /// multiplied by that base rate.
        /// </summary>
        public List<int> dropAmount;
        public List<double> dropRate;
        public List<DoubleList> dropFormat;
    }
    [Serializable]
    public struct LastPullData
    {
        public List<double> baseDropRate;
        public List<int> rareDropAmount;
        public List<int> legendaryDropAmount;
        public double incrementOfIncrement;
        public double baseChance;
        public double baseIncrement;
    }
    [Serializable]
    public struct SuperdustTransferAmount
    {
        public List<int> level4;
        public List<int> level5;
        public LastPullData theLastPull;
    }
    [Serializable]
    public struct SuperdustData
    {
        public bool isInitilized;
        public int minLevel;
        public SuperdustDropData survivalDrop;
        public SuperdustDropData levelsDrop;
        public List<int> upgradeNeeded;
        public SuperdustTransferAmount transferAmount;
        public int singleUnknownEnchantPrice;
        public int allUnknownEnchantPrice;
    }

    public const string Key = "Superdust";
    public static SuperdustData Data
    {
        get {
            SuperdustData sd = new SuperdustData();
            string result;
            if(Singleton<PlayFabManager>.Instance.playfabTitleData.TryGetValue(Key, out result))
            {
                sd = JsonUtility.FromJson<SuperdustData>(result);
            }
            return sd;
        }
    }

    public static double currentBurstChance;

    /// <summary>
    /// Negative error codes and 0 both give false, so only a positive total rate allows a drop.
    /// </summary>
    public static bool CanDropRandomSuperdust(LevelMode levelMode, LevelDifficulty difficulty, int survivalTier = -1, int levelId = -1)
    {
        if (GetTotalLevelDropRate(levelMode, difficulty, survivalTier, levelId) > 0f)
        {
            return true;
        }
        return false;
    }

    public static string GetRateDescription(LevelMode levelMode, LevelDifficulty difficulty, int survivalTier = -1)
    {
        // The level check runs for the level after minLevel rather than the current level.
        double resultRate = GetTotalLevelDropRate(levelMode, difficulty, survivalTier, Data.minLevel + 1);
        if(resultRate == -1f)
        {
            return "Not initilized";
        } else if (resultRate == -2f)
        {
            return "Incorrect tier";
        } else if (resultRate == 0)
        {
            return "0 drop rate";
        } else
        {
            // A total of 0.125 becomes "12.5". With the .## pattern a rate under 1 percent loses
            // its leading zero, so 0.005 shows ".5".
            return String.Format(Singleton<TextDatabase>.Instance.uielementData.levelSuperdustRate,
                String.Format("{0:.##}", resultRate * 100),
                Singleton<TextDatabase>.Instance.uielementData.superdust
                );
        }
    }

    /// <summary>
    /// Returns -1 when title data is missing, -2 for a survival tier outside 1 to the dropRate
    /// count, and 0 when the mode, level or difficulty cannot drop. Otherwise it returns the sum of
    /// all grid weights times the base rate: rows summing to 0.6, 0.3 and 0.1 with a base rate of
    /// 0.2 give 0.2.
    /// </summary>
    static double GetTotalLevelDropRate(LevelMode levelMode, LevelDifficulty difficulty, int survivalTier, int levelId)
    {
        SuperdustData data = Data;
        if (!data.isInitilized)
        {
            return -1;
        }

        SuperdustDropData sdd = new SuperdustDropData();
        switch (levelMode)
        {
            case LevelMode.adventure:
                sdd = data.levelsDrop;
                if (!Singleton<GlobalGameController>.Instance.LevelMetaInfo.DropSuperDust(levelId, data.minLevel))
                {
                    return 0;
                }
                if(difficulty != LevelDifficulty.elite)
                {
                    return 0;
                }
                break;
            case LevelMode.survival:
                if (survivalTier < 1 || survivalTier > data.survivalDrop.dropRate.Count)
                {
                    return -2;
                }

                sdd = data.survivalDrop;
                break;
            default:
                return 0;
        }

        double totalDropRate = 0;
        for(int i = 0; i < sdd.dropFormat.Count; ++i)
        {
            for(int j = 0; j < sdd.dropFormat[i].list.Count; ++j)
            {
                totalDropRate += sdd.dropFormat[i].list[j];
            }
        }

        totalDropRate *= levelMode == LevelMode.survival ? sdd.dropRate[survivalTier - 1] : sdd.dropRate[0];
        return totalDropRate;
    }

    /// <summary>
    /// Returns the first pool dust that matches the skill's element and rarity. With no match it
    /// returns a new SuperDust with element None and normal rarity, which is not in the pool.
    /// </summary>
    public static SuperDust GetSuperdustItemBySkill(SkillMetaData smd)
    {
        int index = Singleton<ItemPool>.Instance.items.FindIndex(x => x is SuperDust ? (x as SuperDust).Element == smd.Element && (x as SuperDust).Rarity == smd.SkillRarity : false);
        if(index >= 0)
        {
            return Singleton<ItemPool>.Instance.items[index] as SuperDust;
        }
        return new SuperDust();
    }


    /// <summary>
    /// The same seed and data give the same roll. Inside a battle, the battle's mode and difficulty
    /// replace the arguments; outside a battle, difficulty counts as elite. When nothing drops or
    /// the data does not fit, the result is a none reward with amount 0.
    /// </summary>
    public static Reward CalculateSuperdustDrop(int seed, float rateMultiplier = 1f, LevelMode levelMode = LevelMode.any)
    {
        Reward result = new Reward(ItemType.none, 0);
        SuperdustData data = Data;
        if (!data.isInitilized)
        {
            return result;
        }

        SuperdustDropData dropData;
        LevelDifficulty difficulty = LevelDifficulty.elite;

        if (BattleController.Instance != null)
        {
            levelMode = BattleController.Instance.CurrentLevelMode;
            difficulty = BattleController.Instance.CurrentDifficulty;
        }

        // Adventure needs elite difficulty and a current level id of at least minLevel. Survival
        // needs a tier no higher than the dropRate count.
        switch (levelMode)
        {
            case LevelMode.adventure:
                if (difficulty != LevelDifficulty.elite || Singleton<GlobalGameController>.Instance.currentLevelPointData.id < data.minLevel)
                {
                    return result;
                }

                dropData = data.levelsDrop;
                break;
            case LevelMode.survival:
                dropData = data.survivalDrop;
                if (dropData.dropRate.Count < Singleton<GlobalGameController>.Instance.currentSurvivalModeTier)
                {
                    return result;
                }
                break;
            default:
                return result;
        }

        // The grid must have three rows with three columns in the first row, and dropAmount needs
        // one entry per row.
        if (dropData.dropFormat.Count != 3 || dropData.dropFormat[0].list.Count != 3)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("dropData.dropFormat.Count != 3 || dropData.dropFormat[0].list.Count != 3");
            }
            return result;
        }

        if (dropData.dropAmount.Count != dropData.dropFormat.Count)
        {
            return result;
        }

        System.Random rand = new System.Random(seed);
        // The roll is taken first. The element is drawn later from the same generator, so both
        // follow from the seed.
        double randomValue = rand.NextDouble();
        double accumulateProb = 0f;
        bool isConfirm = false;

        double baseRate = dropData.dropRate[0];
        if (levelMode == LevelMode.survival && Singleton<GlobalGameController>.Instance.currentSurvivalModeTier > 0)
        {
            baseRate = dropData.dropRate[Singleton<GlobalGameController>.Instance.currentSurvivalModeTier - 1];
        }

        baseRate *= rateMultiplier;

        double totalDropRate = 0;
        double[,] currentRate = new double[dropData.dropFormat.Count, dropData.dropFormat[0].list.Count];
        for (int i = 0; i < dropData.dropFormat.Count; ++i)
        {
            for (int j = 0; j < dropData.dropFormat[i].list.Count; ++j)
            {
                currentRate[i, j] = dropData.dropFormat[i].list[j] * baseRate;
                totalDropRate += currentRate[i, j];
            }
        }

        // When the scaled grid sums to more than 1, row 0 is rebuilt so that each column sums to a
        // fixed share (4.5, 1.5 and 0.5 out of 6.5), which makes the whole grid sum to 1. For
        // example, if column 0 has rows 1 and 2 at 0.1 and 0.05, row 0 becomes about 0.692 - 0.15
        // = 0.542.
        if(totalDropRate > 1)
        {
            double[] extraCommonRate = new double[] { (4.5 / 6.5), (1.5 / 6.5), (0.5 / 6.5) };
            for(int i = 0; i < currentRate.GetLength(1); ++i)
            {
                currentRate[0, i] = extraCommonRate[i] - currentRate[1, i] - currentRate[2, i];
            }
        }

        // Cells are walked row by row while a running total grows. The cell whose range holds the
        // roll supplies the amount for its row, a random element from enum values 1 to 4, and its
        // column index as text. With a grid total of 0.1, any roll of 0.1 or more hits no cell, so
        // about 90 percent of seeds give no drop.
        for (int i = 0; i < currentRate.GetLength(0); ++i)
        {
            for (int j = 0; j < currentRate.GetLength(1); ++j)
            {
                if (randomValue >= accumulateProb && randomValue < accumulateProb + currentRate[i, j])
                {
                    result = new Reward(ItemType.SuperDust, dropData.dropAmount[i], ((ElementType)rand.Next(1, 5)).ToString(), j.ToString());
                    isConfirm = true;
                }
                accumulateProb += currentRate[i, j];
                if (isConfirm)
                {
                    break;
                }
            }

            if (isConfirm)
            {
                break;
            }
        }
        return result;
    }
}
