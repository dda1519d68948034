/*
 * Counts consumed items of one type, optionally narrowed by the parameter p0; for gacha
 * consumption p0 also selects a gacha-specific title.
 */
using System;
using ZombieRollerz;

[System.Serializable]
public class Activity_Consume : Activity_PlayerAction
{
    public ItemType item;
    /// <summary>
    /// A null or empty p0 matches any parameter in add and set.
    /// </summary>
    public string p0;

    public override string getIDSuffix
    {
        get
        {
            return "_CC";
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
            string targetText = string.Empty;
            if (string.IsNullOrEmpty(p0))
            {
                targetText = Singleton<TextDatabase>.Instance.uielementDict["ea_consume_" + item.ToString()];
            }
            else
            {
                if(item == ItemType.gacha)
                {
                    // Passing "{0}" keeps a {0} placeholder in the result for later formatting,
                    // while the gacha name fills index 1. A non-gacha item with p0 set gives an
                    // empty title.
                    targetText = string.Format(Singleton<TextDatabase>.Instance.uielementData.ea_consume_gachaType, "{0}", Singleton<TextDatabase>.Instance.uielementDict["gacha_" + p0 + "_n"]);
                }
            }
            return targetText;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    public void add(ItemType type, string param0, int value)
    {
        if (item == type)
        {
            if (string.IsNullOrEmpty(p0) || param0 == p0)
            {
                // Consuming the "ultimate10" gacha counts as one per call, whatever value is
                // passed.
                if(item == ItemType.gacha && p0 == "ultimate10")
                {
                    currentAmount = currentAmount + 1;
                    return;
                }
                currentAmount = currentAmount + value;
            }
        }
    }

    public void set(ItemType type, string param0, int value)
    {
        if (item == type)
        {
            if (string.IsNullOrEmpty(p0) || param0 == p0)
            {
                currentAmount = value;
            }
        }
    }
}
