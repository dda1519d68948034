/*
 * Hero stone item tied to one hero, whose number Init reads from the "heroID" custom data. Its
 * description adds a second line to the base text with a stone bonus count derived from the owned
 * hero's tier.
 */
using UnityEngine;
using ZombieRollerz;

[System.Serializable]
public class SoulStone : Item
{
    public int heroID;
    public SoulStone()
    {
        this.type = ItemType.soulStone;
    }

    public override string GetDescription
    {
        get
        {
            string strFormat = base.GetDescription;
            string strBonus = string.Empty;
            
            try
            {
                Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero(this.heroID);
                int howManyStones = 0;
                int heroCurrentTier = 0;
                if (hero != null)
                {
                    heroCurrentTier = hero.Tier;
                }
                // An unowned hero counts as tier 0. If MaxAmountOfHeroStoneToAddBonusAttribute
                // returned 4, the line would be filled with 5 and 20. Any exception, such as a
                // missing current player, leaves only the base text.
                howManyStones = Hero.MaxAmountOfHeroStoneToAddBonusAttribute(heroCurrentTier) * 5;
                strBonus = string.Format(Singleton<TextDatabase>.Instance.uielementData.soulstone_general_d, 5, howManyStones);
                strFormat = string.Format("{0}\n{1}", strFormat, strBonus);
            }
            catch
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.MAP, DebugLogUtility.Degree.HIGH))
                {
                    Debug.LogError("Failed to set the description for hero stone.");
                }
            }
            return strFormat;
        }
    }

    public override void Init()
    {
        base.Init();
        string sod = string.Empty;
        if (this.customDataDictionary.TryGetValue("heroID", out sod))
        {
            int.TryParse(sod, out this.heroID);
        }
    }
}
