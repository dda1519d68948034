/*
 * Serializable data shapes for activity files: a tier pairing a needed amount with a reward list,
 * and a database wrapping one activity pool for JSON loading.
 */
using System;
using System.Collections.Generic;
using ZombieRollerz;
using UnityEngine;

#region Time
[Serializable]
public class tieredActivityReward
{
    public int neededAmount;
    public List<Reward> myRewards = new List<Reward>();

    public tieredActivityReward()
    {

    }
}
#endregion
#region Base classes

[Serializable]
public class ActivityDatabase
{
    /// <summary>
    /// Resolves to the same file that ActivityMaker loads as its permanent database.
    /// </summary>
    public static string path = "Assets/Resources/" + string.Format("Data/Activities/ActivityDatabase.json");

    public List<EventActivity> pool = new List<EventActivity>();

    public ActivityDatabase()
    {
        pool = new List<EventActivity>();
    }
}
#endregion
