using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A number with a base value, a leveled value and a list of modifiers. CurrentValue is the leveled
/// value with every modifier applied, never below minValue.
/// </summary>
[Serializable]
public class CustomAttribute
{
    protected float baseValue;
    protected float leveledValue;
    public float minValue = float.MinValue;
    /// <summary>
    /// Attribute points spent on this attribute.
    /// </summary>
    public int upgradeLevel;
    protected List<AttributeModifier> modifiers = new List<AttributeModifier>();

    public CustomAttribute()
    {
    }

    public CustomAttribute(float _baseValue)
    {
        BaseValue = _baseValue;
    }

    /// <summary>
    /// Setting the base also resets the leveled value to it.
    /// </summary>
    public float BaseValue
    {
        get { return baseValue; }
        set
        {
            baseValue = value;
            leveledValue = value;
        }
    }

    public float LeveledValue
    {
        get { return leveledValue; }
        set { leveledValue = value; }
    }

    public virtual float CurrentValue
    {
        get { return ApplyModifiers(leveledValue); }
    }

    public int CurrentIntValue
    {
        get { return Mathf.RoundToInt(CurrentValue); }
    }

    protected float ApplyModifiers(float value)
    {
        for (int i = 0; i < modifiers.Count; i++)
        {
            value = modifiers[i].Apply(value);
        }
        return Mathf.Max(minValue, value);
    }

    /// <summary>
    /// Adding an instance already in the list does nothing.
    /// </summary>
    public void AddModifier(AttributeModifier modifier)
    {
        if (modifier == null || modifiers.Contains(modifier))
        {
            return;
        }
        int index = modifiers.FindLastIndex(m => m.level <= modifier.level) + 1;
        modifiers.Insert(index, modifier);
    }

    public void RemoveModifier(AttributeModifier modifier)
    {
        modifiers.Remove(modifier);
    }

    public void ClearModifier()
    {
        modifiers.Clear();
    }

    /// <summary>
    /// The gain of one level; a plain attribute does not grow.
    /// </summary>
    public virtual float GetUpgradeUnit(int level)
    {
        return 0f;
    }

    public virtual void CalculateLeveledValue(int upgradedLevel)
    {
        leveledValue = baseValue + GetUpgradeUnit(upgradedLevel) * upgradedLevel;
    }
}
