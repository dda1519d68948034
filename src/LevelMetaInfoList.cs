using System;
using System.Collections.Generic;

/// <summary>
/// Per level facts of the map that the level data itself does not hold, read from the "levelMeta"
/// configuration file. A level the file does not list takes the defaults of LevelMetaInfo.
/// </summary>
public class LevelMetaInfoList
{
    public static string path = "Assets/Resources/Data/Level/LevelMetaInfo.json";

    [Serializable]
    public class LevelMetaInfo
    {
        public int id;
        public bool onMainPath = true;
        public bool countAsQuestProgress = true;
        public bool dropSuperDust = true;
        public bool limitPostBattleXp;
        public bool overrideStarRatingThresholds;
        public int maxNormalStars = 3;
    }

    [Serializable]
    public class Data
    {
        public List<LevelMetaInfo> levels = new List<LevelMetaInfo>();
    }

    private readonly Dictionary<int, LevelMetaInfo> levels = new Dictionary<int, LevelMetaInfo>();
    private static readonly LevelMetaInfo defaultInfo = new LevelMetaInfo();

    public LevelMetaInfoList(ConfigurationDataRaw configuration)
    {
        string file = configuration.GetConfigurationFile("levelMeta");
        Data data = string.IsNullOrEmpty(file) ? null : JsonIO.Deserialization<Data>(file);
        if (data == null || data.levels == null)
            return;
        foreach (LevelMetaInfo info in data.levels)
            levels[info.id] = info;
    }

    private LevelMetaInfo Get(int levelId)
    {
        LevelMetaInfo info;
        return levels.TryGetValue(levelId, out info) ? info : defaultInfo;
    }

    public bool IsLevelOnMainPath(int levelId) { return Get(levelId).onMainPath; }

    public bool CountAsQuestProgress(int levelId) { return Get(levelId).countAsQuestProgress; }

    /// <summary>
    /// Super dust drops from levels from minLevel on that are not excluded from dropping it.
    /// </summary>
    public bool DropSuperDust(int levelId, int minLevel) { return levelId >= minLevel && Get(levelId).dropSuperDust; }

    public bool LimitPostBattleXp(int levelId) { return Get(levelId).limitPostBattleXp; }

    public int MaxNormalStars(int levelId) { return Get(levelId).maxNormalStars; }

    public bool NeedOverrideLevelStarRatingThresholds(int levelId) { return Get(levelId).overrideStarRatingThresholds; }
}
