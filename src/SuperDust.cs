/*
 * Superdust item described by an element and a rarity, both read from custom data in Init. Either
 * may be Unknown, which marks a dust that can resolve to concrete ones. GetUnknowndustOptions
 * searches the item pool for the concrete dust items an unknown one could become.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZombieRollerz;

[System.Serializable]
public class SuperDust : Item
{
    private ElementType element;
    private SkillMetaData.Rarity rarity;
    public SuperDust()
    {
        this.type = ItemType.SuperDust;
        this.element = ElementType.None;
        this.rarity = SkillMetaData.Rarity.normal;
    }

    public ElementType Element
    {
        get { return this.element; }
    }
    public SkillMetaData.Rarity Rarity
    {
        get { return this.rarity; }
    }

    public override void Init()
    {
        base.Init();
        string strElement;
        string strRarity;
        // Both keys are required. If either is missing, both fields fall back to None and normal,
        // even when the other key is present.
        if (!this.customDataDictionary.TryGetValue("element", out strElement) || !this.customDataDictionary.TryGetValue("rarity", out strRarity))
        {
            this.element = ElementType.None;;
            this.rarity = SkillMetaData.Rarity.normal;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.MAP, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("UNABLE TO FIND element or rarity in Custom Data for SuperDust");
            }
            return;
        }
        try {
            // The element name is matched ignoring case, while the rarity must be an integer that
            // is cast to the enum directly. Any parse failure resets both fields, including an
            // element that had already parsed.
            this.element = (ElementType) Enum.Parse(typeof(ElementType), strElement, true);
            this.rarity = (SkillMetaData.Rarity) int.Parse(strRarity);
        } catch
        {
            this.element = ElementType.None;
            this.rarity = SkillMetaData.Rarity.normal;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.MAP, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Error in parsing element or rarity for SuperDust");
            }
        }
    }

    public List<Item> GetUnknowndustOptions()
    {
        List<Item> result = new List<Item>();
        // An Unknown element with a known rarity yields every concrete element (neither Unknown
        // nor None) of that rarity. A known element with an Unknown rarity yields that element at
        // every known rarity. When both are Unknown, every concrete dust is returned. A dust with
        // neither part Unknown gets an empty list.
        if(this.element == ElementType.Unknown && this.rarity != SkillMetaData.Rarity.Unknown)
        {
            result.AddRange(Singleton<ItemPool>.Instance.items.FindAll(x => x is SuperDust && (x as SuperDust).Element != ElementType.Unknown && (x as SuperDust).Element != ElementType.None && (x as SuperDust).rarity == this.Rarity));
        }
        else if (this.element != ElementType.Unknown && this.rarity == SkillMetaData.Rarity.Unknown)
        {
            result.AddRange(Singleton<ItemPool>.Instance.items.FindAll(x => x is SuperDust && (x as SuperDust).Element == this.Element && (x as SuperDust).Rarity != SkillMetaData.Rarity.Unknown));
        }
        else if (this.element == ElementType.Unknown && this.rarity == SkillMetaData.Rarity.Unknown)
        {
            // Element None is excluded in this branch, as in the Unknown-element branch.
            result.AddRange(Singleton<ItemPool>.Instance.items.FindAll(x => x is SuperDust && (x as SuperDust).Element != ElementType.Unknown && (x as SuperDust).Element != ElementType.None && (x as SuperDust).Rarity != SkillMetaData.Rarity.Unknown));
        }

        return result;
    }
}
