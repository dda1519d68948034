/*
 * Counts player progress for a single item type. add and set change currentAmount only when the
 * reported type matches item, and the title comes from a per-item text key.
 */
using System;
using ZombieRollerz;

[System.Serializable]
public class Activity_Collection : Activity_PlayerAction
{
    public ItemType item;

    public override string getIDSuffix
    {
        get
        {
            return "_AC";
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
            // The key is "ea_collect_" plus the enum name; any exception gives an empty title.
            string targetText = Singleton<TextDatabase>.Instance.uielementDict["ea_collect_" + item.ToString()];
            return targetText;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    public void add(ItemType type, int value)
    {
        if (item == type)
        {
            currentAmount = currentAmount + value;
        }
    }

    public void set(ItemType type, int value)
    {
        if (item == type)
        {
            currentAmount = value;
        }
    }
}
