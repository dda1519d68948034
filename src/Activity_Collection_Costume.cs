/*
 * Tracks whether the costume named by costumeID is unlocked. updateProgress recomputes
 * currentAmount as 1 or 0 from the item pool, while add and set apply changes only for events with
 * the same costume ID.
 */
using System;
using System.Collections.Generic;
using ZombieRollerz;

[System.Serializable]
public class Activity_Collection_Costume : Activity_PlayerAction
{
    public string costumeID;
    private List<Costume> costumeList = new List<Costume>();

    public override string getIDSuffix
    {
        get
        {
            return "_ACC";
        }
    }

    /// <summary>
    /// This overwrites any amount set through add or set. It gives 1 only when an item with this ID
    /// exists in the pool and is unlocked, and 0 otherwise, including when the ID is not found.
    /// </summary>
    public void updateProgress()
    {
        int indexOfCostume = Singleton<ItemPool>.Instance.items.FindIndex(i => i.ItemId == costumeID);
        if(indexOfCostume >= 0)
        {
            if ((Singleton<ItemPool>.Instance.items[indexOfCostume] as Costume).IsUnlocked)
            {
                currentAmount = 1;
            }else{
                currentAmount = 0;
            }
        }else
        {
            currentAmount = 0;
        }
    }

    public override string formatTiers()
    {
        string longDescription = string.Empty;
        return longDescription;
    }

    public override string formatTitle()
    {
        try
        {
            // The costume name comes from the key costumeID + "_n" and is inserted into the tier
            // template; any exception gives an empty title.
            string targetText = string.Format(Singleton<TextDatabase>.Instance.uielementData.ea_collectCostumeTier,Singleton<TextDatabase>.Instance.uielementDict[costumeID + "_n"]);
            return targetText;
        }catch(Exception)
        {
            return string.Empty;
        }  
    }

    public void add(string _costumeID, int value)
    {
        if(_costumeID == costumeID)
        {
            currentAmount = currentAmount + value;
        }
    }

    public void set(string _costumeID, int value)
    {
        if(_costumeID == costumeID)
        {
            currentAmount = value;
        }
    }
}
