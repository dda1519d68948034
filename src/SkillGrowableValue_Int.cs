using System;

/// <summary>
/// A whole-number skill value that grows with the skill level: baseValue at level 1, plus growth
/// for each level above.
/// </summary>
[Serializable]
public class SkillGrowableValue_Int
{
    public int baseValue;
    public int growth;

    public int finalValue(int level)
    {
        return baseValue + growth * (level - 1);
    }
}
