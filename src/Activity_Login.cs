/*
 * Counts logins with no filter: add raises currentAmount by the given value and set replaces it.
 * The title is the "ea_progress_login" text, or empty if the lookup throws.
 */
using System;
using ZombieRollerz;

[System.Serializable]
public class Activity_Login : Activity_PlayerAction
{
    public override string getIDSuffix
    {
        get
        {
            return "_AL";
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
            string targetText = Singleton<TextDatabase>.Instance.uielementDict["ea_progress_login"];
            return targetText;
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
