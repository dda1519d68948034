using System;

/// <summary>
/// A whole-number skill value that starts at a skill level: 0 below level, baseValue at level and
/// growth more for each level above.
/// </summary>
[Serializable]
public class SkillGrowableValue_Int
{
    public int baseValue;
    public int growth;
    public int level = 1;

    public int finalValue(int skillLevel)
    {
        if (skillLevel < level)
        {
            return 0;
        }
        return baseValue + growth * (skillLevel - level);
    }
}
