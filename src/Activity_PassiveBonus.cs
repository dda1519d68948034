using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A rule that, while its event runs, raises global multipliers (drops, XP, ...) and hero
/// attributes by a share (0.1 is 10% more).
/// </summary>
[Serializable]
public class Activity_PassiveBonus : Activity
{
    [Serializable]
    public class GlobalMultiplierBonus
    {
        public globalMultiplier multiplier;
        public float bonus;
        public string iconPath;
    }

    [Serializable]
    public class AttributeBonus
    {
        public CharacterAttributeName attribute;
        public float bonus;
        public string iconPath;
    }

    public List<GlobalMultiplierBonus> globalBonuses = new List<GlobalMultiplierBonus>();
    public List<AttributeBonus> attributeBonuses = new List<AttributeBonus>();

    /// <summary>
    /// One line per bonus, from the text "ea_bonus_" plus the multiplier or attribute name with the
    /// percentage put in; global multipliers first, in the order of bonusSprite.
    /// </summary>
    public List<string> bonusList()
    {
        List<string> texts = new List<string>();
        foreach (GlobalMultiplierBonus b in globalBonuses)
            texts.Add(BonusText(b.multiplier.ToString(), b.bonus));
        foreach (AttributeBonus b in attributeBonuses)
            texts.Add(BonusText(b.attribute.ToString(), b.bonus));
        return texts;
    }

    public List<Sprite> bonusSprite()
    {
        List<Sprite> sprites = new List<Sprite>();
        foreach (GlobalMultiplierBonus b in globalBonuses)
            sprites.Add(Singleton<GlobalGameController>.Instance.GetIcon(b.iconPath));
        foreach (AttributeBonus b in attributeBonuses)
            sprites.Add(Singleton<GlobalGameController>.Instance.GetIcon(b.iconPath));
        return sprites;
    }

    private static string BonusText(string name, float bonus)
    {
        string format;
        if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("ea_bonus_" + name, out format))
            format = name + " +{0}%";
        return string.Format(format, Mathf.RoundToInt(bonus * 100));
    }
}
