using System;

/// <summary>
/// A skill value that grows with the skill level: baseValue at level 1, plus growth for each level
/// above.
/// </summary>
[Serializable]
public class SkillGrowableValue_Float
{
    public float baseValue;
    public float growth;

    public float finalValue(int level)
    {
        return baseValue + growth * (level - 1);
    }
}
