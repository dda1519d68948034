using System;
using System.Collections.Generic;

/// <summary>
/// Meta data of every level scene, loaded by LevelGenerator from the "levelPool" configuration file.
/// </summary>
[Serializable]
public class LevelPool
{
    public List<LevelMeta> levels = new List<LevelMeta>();

    /// <summary>
    /// The level of that scene name, or null.
    /// </summary>
    public LevelMeta GetLevelData(string name)
    {
        return levels.Find(level => level.name == name);
    }
}
