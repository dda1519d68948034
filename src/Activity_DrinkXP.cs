/*
 * Counts XP-drinking actions with no filter: add raises currentAmount by the given value and set
 * replaces it. The title is a fixed text entry, or empty if the lookup throws.
 */
using System;
using ZombieRollerz;

[System.Serializable]
public class Activity_DrinkXP : Activity_PlayerAction
{
    public override string getIDSuffix
    {
        get
        {
            return "_DXP";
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
            return Singleton<TextDatabase>.Instance.uielementDict["ea_drinkXP"];
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    public void add(int value)
    {
        currentAmount = currentAmount + value;
    }

    public void set(int value)
    {
        currentAmount = value;
    }
}
