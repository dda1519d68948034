/*
 * Experience potion with a tier up to MaxTier 4 and an xp value, both read from custom data in
 * Init. Use adds the xp to a hero, scaled by the global hero upgrade bonus. CurrentAmount returns
 * how many of this item the current player holds, or 0 when none.
 */
using UnityEngine;
using System;
using ZombieRollerz;

[System.Serializable]
public class XpPotion : Item, IEvolvable
{
    public int tier = 1;
    public int xp = 100;
    public XpPotion()
    {
        this.type = ItemType.xpPotion;
        this.MaxTier = 4;
    }

    public override string GetDescription {
        get {
            string strKey = string.Empty;
            // The key is the item id plus "_d". The text is formatted with xp, and a text that is
            // not a valid format string is returned as it stands.
            if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(string.Format("{0}_d", base.ItemId), out strKey))
            {
                try
                {
                    return string.Format(strKey, this.xp);
                } catch (System.FormatException)
                {
                    return strKey;
                }
                
            }
            return base.Description;
        }
    }

    public override void Init()
    {
        base.Init();

        string str;
        string strXP = string.Empty;
        int newTier = 1;
        if (this.customDataDictionary.TryGetValue("tier", out str))
        {
            // A non-numeric tier makes TryParse write 0, which the clamp turns into 1; a tier of 7
            // becomes 4.
            int.TryParse(str, out newTier);
        }

        newTier = Mathf.Clamp(newTier, 1, MaxTier);
        SetTier(newTier);
        //If nothing, keep 100xp
        if (this.customDataDictionary.TryGetValue("xp", out strXP))
        {
            // A present but non-numeric xp value sets xp to 0, because TryParse writes 0 on
            // failure.
            int.TryParse(strXP, out this.xp);
        }
    }

    public int CurrentAmount
    {
        get
        {
            int i = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.FindIndex((ItemMetaData item) => item.id.Equals(this.ItemId));
            if (i < 0)
            {
                return 0;
            }
            return Singleton<GlobalGameController>.Instance.CurrentPlayer.items[i].amount;
        }
    }

    public void Use(Hero hero)
    {
        // The multiplier is floored, so a bonus of 0.5 still gives 1 and no extra xp, while a
        // bonus of 1 doubles it: 100 xp becomes 200.
        hero.CurXP += this.xp * Mathf.FloorToInt(1 + EventActivity.totalGlobalMultiplierBonus(globalMultiplier.HeroUpgradeBonus));
    }

    public void SetTier(int _tier)
    {
        this.tier = _tier;
    }

    public int Tier { get => tier;}

    public int MaxTier { get; set; }
}
