using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game-wide settings. The static part holds the physics layers, tags and the loot and survival
/// mode rules; the instance holds the tunables read from the "global" configuration file, which
/// the title data key "GlobalSetting" overrides when online.
/// </summary>
[Serializable]
public class GlobalSettings
{
    public static string path = "Assets/Resources/Data/GlobalSettings.json";
    public const string titleDataKey = "GlobalSetting";

    #region Layers (masks)
    public static readonly int defaultLayer = LayerMask.GetMask("Default");
    public static readonly int characterLayer = LayerMask.GetMask("Character");
    public static readonly int enemyLayer = LayerMask.GetMask("Enemy");
    public static readonly int ballLayer = LayerMask.GetMask("Pinball");
    public static readonly int ignoreBallZombieLayer = LayerMask.GetMask("IgnoreZombiePinball");
    public static readonly int groundSurfaceLayer = LayerMask.GetMask("GroundSurface");
    public static readonly int groundLayer = LayerMask.GetMask("Ground");
    public static readonly int flipperLayer = LayerMask.GetMask("Flipper");
    public static readonly int destructable = LayerMask.GetMask("Destructable");
    public static readonly int unwalkableLayer = LayerMask.GetMask("Unwalkable");
    public static readonly int blockBallLayer = LayerMask.GetMask("BlockBall");
    public static readonly int blockBallOnlyLayer = LayerMask.GetMask("BlockBallOnly");
    public static readonly int particleLayer = LayerMask.GetMask("Particle");
    #endregion

    #region Tags
    public const string tag_player = "Player";
    public const string tag_zombie = "Zombie";
    public const string tag_enemy = "Enemy";
    public const string tag_human = "Human";
    public const string tag_prop = "Prop";
    public const string tag_neutral = "Neutral";
    #endregion

    /// <summary>
    /// The attribute that damage of skills scales with.
    /// </summary>
    public const int basicDamageAttr = (int)CharacterAttributeName.Attack;
    public const int MAX_FRIEND = 50;
    /// <summary>
    /// Gems a mission reset costs.
    /// </summary>
    public const int QUEST_REFRESH_COST = 10;

    #region Tunables
    public List<string> censorshipBundleVersion = new List<string>();

    public int MAX_VITALITY = 60;
    public int MAX_FREEENERGY = 1;
    public int MAX_STICKETS = 3;
    public int MAX_WTICKETS = 1;
    public int VITALITYRECHARGESPERDAY = 48;
    public int MONTHLYGEM = 100;
    public int GEMREWARDFORMAXHEROSTONE = 10;
    public int GEMREWARDFORMAXHEROPERSTAR = 50;
    public int HERO_BADGESPERSKILLPOINT = 3;
    public int HERO_EVOLVE_COIN_PARAM = 1000;
    public int HERO_EVOLVE_SOULDSTONE_PARAM = 10;
    public int POWERUP_MAX_TIER = 4;
    /// <summary>
    /// Seconds until a new mission: the base plus this much per quest level.
    /// </summary>
    public int MISSION_REFRESHTIMERBASE = 3600;
    public int MISSION_REFRESHTIMERPERLEVEL = 600;
    public int playerDeviceLoginRecordMaxDays = 30;

    public bool autoDataUploading_enabled = true;
    public float autoDataUploading_interval = 60f;
    public List<string> autoDataUploading_keys = new List<string> { "basic", "hero", "items", "map", "questBasic", "questProgress", "tutorial", "upgrades", "zombie" };

    public float survivalModeDroppableCoinAmountMultiplier = 1f;
    public float survivalModeHpDropRateMultiplier = 1f;
    public float survivalModePhaseTimeBonusCoin = 10f;
    public float survivalModePhaseTimeBonusToDifficultyMultiplier = 1f;
    public float survivalModePhaseTimeBonusGemRate = 0.1f;
    public int surviavlModePhaseTimeBonusGem = 1;
    #endregion

    /// <summary>
    /// Online loading: waits for the title data, then takes the settings from its "GlobalSetting"
    /// key, or else from the "global" configuration file.
    /// </summary>
    public IEnumerator Init()
    {
        string json = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("global");
        if (!string.IsNullOrEmpty(json))
            JsonIO.DeserializationAndOverride(this, json);

        yield return new WaitUntil(() => Singleton<PlayFabManager>.Instance.playfabTitleData != null && Singleton<PlayFabManager>.Instance.playfabTitleData.Count > 0);

        if (Singleton<PlayFabManager>.Instance.playfabTitleData.TryGetValue(titleDataKey, out json) && !string.IsNullOrEmpty(json))
            JsonIO.DeserializationAndOverride(this, json);
    }

    #region Rules
    /// <summary>
    /// Share of a level's droppable gold and gems for the given number of earlier completions:
    /// adventure levels pay in full the first time, a quarter less each time after, never below a
    /// quarter. Other modes always pay in full.
    /// </summary>
    public static float LevelLootMultiplier(LevelMode levelMode, int playedAmount)
    {
        if (levelMode != LevelMode.adventure)
            return 1f;
        return Mathf.Max(0.25f, 1f - 0.25f * Mathf.Max(0, playedAmount - 1));
    }

    /// <summary>
    /// Most gold one battle can drop: grows with the chapter; survival and weekly levels drop as
    /// much as the fifth chapter.
    /// </summary>
    public static int MaxDroppableGoldAmount(LevelMode levelMode, int chapter)
    {
        return 200 + 100 * LootChapter(levelMode, chapter);
    }

    public static int MaxDroppableGemAmount(LevelMode levelMode, int chapter)
    {
        return 2 + LootChapter(levelMode, chapter);
    }

    private static int LootChapter(LevelMode levelMode, int chapter)
    {
        return levelMode == LevelMode.adventure ? Mathf.Max(0, chapter) : 5;
    }

    /// <summary>
    /// Extra share of rewards in survival mode: 10% for every tier above the first.
    /// </summary>
    public static float SurvivalModeRewardMultiplier(int tier)
    {
        return 0.1f * Mathf.Max(0, tier - 1);
    }

    /// <summary>
    /// Zombie attribute multiplier of a survival tier: 1 at tier 1, 20% more for each tier above.
    /// </summary>
    public static float SurvivalModeZombieExtraAttributeMultiplier(int tier)
    {
        return 1f + 0.2f * Mathf.Max(0, tier - 1);
    }

    /// <summary>
    /// The battle rating a survival tier expects.
    /// </summary>
    public static int SurvivalModeBattleRating(int tier)
    {
        return 1000 * Mathf.Max(1, tier);
    }

    /// <summary>
    /// Challenges of a survival tier: one per tier, at most SurvivalLevelManager.MAX_CHALLENGE_AMOUNT.
    /// </summary>
    public static int SurvivalModeLevelModAmount(int tier)
    {
        return Mathf.Clamp(tier, 1, SurvivalLevelManager.MAX_CHALLENGE_AMOUNT);
    }

    /// <summary>
    /// How many of the tier's challenges are hard: one per tier past the last tier that adds a
    /// challenge.
    /// </summary>
    public static int SurvivalModeSuperLevelModAmount(int tier)
    {
        return Mathf.Clamp(tier - SurvivalLevelManager.MAX_CHALLENGE_AMOUNT, 0, SurvivalModeLevelModAmount(tier));
    }

    public static Color GetLevelRatingDegreeColor(LevelRatingDegree degree)
    {
        switch (degree)
        {
            case LevelRatingDegree.easy:
                return Color.green;
            case LevelRatingDegree.normal:
                return Color.yellow;
            case LevelRatingDegree.hard:
                return new Color(1f, 0.5f, 0f);
            default:
                return Color.red;
        }
    }

    /// <summary>
    /// The same colour as a rich text colour value, e.g. "#00FF00".
    /// </summary>
    public static string GetLevelRatingDegreeColorTag(LevelRatingDegree degree)
    {
        Color c = GetLevelRatingDegreeColor(degree);
        return string.Format("#{0:X2}{1:X2}{2:X2}", Mathf.RoundToInt(c.r * 255), Mathf.RoundToInt(c.g * 255), Mathf.RoundToInt(c.b * 255));
    }
    #endregion
}
