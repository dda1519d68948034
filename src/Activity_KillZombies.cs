/*
 * Counts zombie kills, optionally limited to one zombie ID and a minimum tier; formatTitle picks
 * one of four text templates based on those two settings.
 */
using System;
using ZombieRollerz;

[System.Serializable]
public class Activity_KillZombies : Activity_PlayerAction
{
    /// <summary>
    /// Null, empty or "any" means every zombie counts.
    /// </summary>
    public string zombieID;
    /// <summary>
    /// In formatTitle, 0 or less means no tier limit. add ignores the limit only when it is
    /// negative, though any tier of 0 or more passes a limit of 0.
    /// </summary>
    public int minTier;

    public override string getIDSuffix
    {
        get
        {
            return "_KZ";
        }
    }

    public override string formatTiers()
    {
        return string.Empty;
    }

    public override string formatTitle()
    {
        try
        {
            // The four cases depend on whether an ID is given and whether minTier is positive;
            // tiers 1, 2 and 3 map to the normal, elite and master prefixes.
            if ((string.IsNullOrEmpty(zombieID) || string.Equals(zombieID, "any")) && minTier <= 0)
            {
                return Singleton<TextDatabase>.Instance.uielementData.ea_KillZombie_any;
            }else if((string.IsNullOrEmpty(zombieID) || string.Equals(zombieID, "any")) && minTier > 0)
            {
                if(minTier == 1)
                {
                    // Passing "{0}" first keeps a placeholder in the result, and the prefix
                    // template gets an empty string so that only its own text remains.
                    return string.Format(Singleton<TextDatabase>.Instance.uielementData.ea_KillZombie_tier, "{0}", string.Format(Singleton<TextDatabase>.Instance.uielementData.prefix_normal, string.Empty));
                }else if(minTier == 2){
                    return string.Format(Singleton<TextDatabase>.Instance.uielementData.ea_KillZombie_tier, "{0}", string.Format(Singleton<TextDatabase>.Instance.uielementData.prefix_elite, string.Empty));
                }else if(minTier == 3){
                    return string.Format(Singleton<TextDatabase>.Instance.uielementData.ea_KillZombie_tier, "{0}", string.Format(Singleton<TextDatabase>.Instance.uielementData.prefix_master, string.Empty));
                }
            }else if((!string.IsNullOrEmpty(zombieID) && !string.Equals(zombieID, "any")) && minTier <= 0)
            {
                return string.Format(Singleton<TextDatabase>.Instance.uielementData.ea_KillZombie_specific, "{0}", Singleton<TextDatabase>.Instance.uielementDict[string.Format("z_{0}_n", zombieID)]);
            }else if((!string.IsNullOrEmpty(zombieID) && !string.Equals(zombieID, "any")) && minTier > 0)
            {
                string strTier = string.Empty;
                if (minTier == 1)
                {
                    strTier = string.Format(Singleton<TextDatabase>.Instance.uielementData.prefix_normal, string.Empty);
                }
                else if (minTier == 2)
                {
                    strTier = string.Format(Singleton<TextDatabase>.Instance.uielementData.prefix_elite, string.Empty);
                }
                else if (minTier == 3)
                {
                    strTier = string.Format(Singleton<TextDatabase>.Instance.uielementData.prefix_master, string.Empty);
                }
                // strTier stays empty for minTier above 3. Index 1 takes the tier prefix and index
                // 2 takes the name from key "z_<id>_n".
                return string.Format(Singleton<TextDatabase>.Instance.uielementData.ea_KillZombie_specificTier, "{0}",  strTier, Singleton<TextDatabase>.Instance.uielementDict[string.Format("z_{0}_n", zombieID)]);
            }
            // Reached only when no ID is given and minTier is above 3.
            return "bleh";
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    public void add(string zombID, int zombTier, int value)
    {
        if(string.IsNullOrEmpty(zombieID) || zombieID == "any" || zombieID == zombID)
        {
            // Example: minTier 2 counts tier 2 and tier 3 kills but not tier 1 kills.
            if(minTier < 0 || zombTier >= minTier)
            {
                currentAmount = currentAmount + value;
            }
        }
    }

    /// <summary>
    /// set applies no ID or tier filter.
    /// </summary>
    public void set(int value)
    {
        currentAmount = value;
    }
}
