using System;

/// <summary>
/// A skill value that starts at a skill level: 0 below level, baseValue at level and growth more for
/// each level above.
/// </summary>
[Serializable]
public class SkillGrowableValue_Float
{
    public float baseValue;
    public float growth;
    public int level = 1;

    public float finalValue(int skillLevel)
    {
        if (skillLevel < level)
        {
            return 0;
        }
        return baseValue + growth * (skillLevel - level);
    }
}
