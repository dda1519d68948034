using System;

/// <summary>
/// A hero attribute. A high level attribute grows by growth per level and gains the tier bonus and
/// modifierPerSoloBadge for each finished solo level; a nested attribute is its base plus
/// highLevelAttributeAlgorithm of its high level attribute.
/// </summary>
[Serializable]
public class CustomHeroAttribute : CustomAttribute
{
    public Hero hero;
    public float growth = 1;
    public bool highLevel;
    public float modifierPerSoloBadge;
    public CustomAttribute highLevelAttribute;
    public Func<float, float> highLevelAttributeAlgorithm;

    public override float CurrentValue
    {
        get
        {
            float value = leveledValue;
            if (highLevelAttribute != null && highLevelAttributeAlgorithm != null)
            {
                value = baseValue + highLevelAttributeAlgorithm(highLevelAttribute.CurrentValue);
            }
            else if (highLevel && hero != null)
            {
                value += Hero.AllBonusBuffFromTier(hero.Tier) + modifierPerSoloBadge * hero.FinishedSoloLevelAmount;
            }
            return ApplyModifiers(value);
        }
    }

    public override float GetUpgradeUnit(int level)
    {
        return growth;
    }
}
