using System;

/// <summary>
/// One level scene of the level pool.
/// </summary>
[Serializable]
public class LevelMeta
{
    public string name;
}
