using System;

/// <summary>
/// One level scene that a battle strings together (DynamicLevelGenerationData.specifiedLevels).
/// </summary>
[Serializable]
public class SpecifiedLevelData
{
    /// <summary>
    /// Scene name; LevelPool holds its meta data under the same name.
    /// </summary>
    public string name;
    public bool ignoredInEliteMode;
}
