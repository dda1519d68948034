/*
 * Keeps the player's tracked statistics as name/value pairs. After Init, stats is the same list
 * object as the current save's basicData.savedStatistics, so changes go into the save. Init merges
 * saved values with one entry per enum member. It skips saved entries whose name is registered as
 * a server stat, and drops entries with undefined names or S_None. The add, set, setHighest and
 * sub methods change the list, assign it to the save again and raise the static onStatChanged
 * event. Names without the "S_" prefix are the ones sent as PlayFab StatisticUpdate entries and
 * offered as leaderboards.
 */
using UnityEngine;
using PlayFab.ClientModels;
using System;
using System.Collections.Generic;

using System.Linq;

public class Statistics : Singleton<Statistics>
{
    /// <summary>
    /// Serializable so the pair can be stored in the save's savedStatistics list.
    /// </summary>
    [System.Serializable]
    public class trackValue : IComparable<trackValue>
    {
        //Variables
        public trackedStatistic statisticName;
        public int value;

        //Constructors
        public trackValue()
        {
        }

        public trackValue(trackedStatistic name, int amount)
        {
            statisticName = name;
            value = amount;
        }

        //Methods
        public int CompareTo(trackValue other)
        {
            if (statisticPriority.ContainsKey(statisticName))
            {
            if (statisticPriority.ContainsKey(other.statisticName))
                return statisticPriority[other.statisticName].CompareTo(statisticPriority[statisticName]);

            return -1;
            }
            return 1;
        }
    }

    public enum trackedStatistic
    {
        S_Zombies_Killed,
        S_Elite_Zombies_Killed,
        S_Gold_Collected,
        S_Gems_Collected,
        S_Highest_Survival_Phase,
        S_Highest_Survival_Score,
        Zombie_Score,
        Battle_Power,
        /// <summary>
        /// S_None is what statValueToTrackedStatistic returns when no name matches.
        /// </summary>
        S_None = 100
    }

    /// <summary>
    /// Becomes the save's list after Init or any change, so the two are one object.
    /// </summary>
    public List<trackValue> stats = new List<trackValue>();
    /// <summary>
    /// Holds the names whose saved values Init does not load.
    /// </summary>
    private List<trackedStatistic> serverStats = new List<trackedStatistic>();

    public static int normalZombValue = 1;
    public static int eliteZombValue = 3;
    public static int masterZombValue = 12;
    public bool initializedWithServerStats = false;
    public static Dictionary<trackedStatistic, int> statisticPriority = new Dictionary<trackedStatistic, int>
    {
        {trackedStatistic.S_Highest_Survival_Phase,9},
        {trackedStatistic.S_Highest_Survival_Score,8},
        {trackedStatistic.Zombie_Score,1},
        {trackedStatistic.Battle_Power,3}
    };


    public void Init()
    {
        // These are registered before the merge, so their saved values are skipped below.
        addServerStat(trackedStatistic.Battle_Power);
        addServerStat(trackedStatistic.S_Highest_Survival_Phase);
        addServerStat(trackedStatistic.S_Highest_Survival_Score);
        addServerStat(trackedStatistic.Zombie_Score);
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics != null && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics.Count != 0)
        {
            for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics.Count; i++)
            {
                if (!serverStats.Contains(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics[i].statisticName))
                {
                    // An existing entry is overwritten through setValue, which also raises
                    // onStatChanged. Otherwise the saved pair is appended.
                    var trackValue = stats.Find(tv => tv.statisticName == Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics[i].statisticName);
                    if (trackValue != null)
                    {
                        setValue(trackValue.statisticName, Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics[i].value);
                    }
                    else
                    {
                        stats.Add(new trackValue(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics[i].statisticName, Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics[i].value));
                    }

                }

            }

            foreach (var n in Enum.GetValues(typeof(trackedStatistic)))
            {
                var exists = false;
                foreach (trackValue tv in stats)
                {
                    if (tv.statisticName == (trackedStatistic)n)
                    {
                        exists = true;
                    }
                }

                // Adds every enum member still missing, with value 0, except S_None.
                if (!exists && (trackedStatistic)n != Statistics.trackedStatistic.S_None)
                {
                    stats.Add(new trackValue((trackedStatistic)n, 0));
                }
            }

            //Cleanup stats not found in code
            var cleanStats = new List<trackValue>();
            // Removes entries whose name is not a defined member (a stored number outside the
            // enum) or is S_None. They are collected first because removing from stats inside its
            // own foreach would throw.
            foreach (trackValue tv in stats)
            {
                var exists = false;
                foreach (trackedStatistic n in Enum.GetValues(typeof(trackedStatistic)))
                {
                    if (tv.statisticName == (trackedStatistic)n)
                    {
                        exists = true;
                    }
                }

                if (!exists || tv.statisticName == Statistics.trackedStatistic.S_None)
                {
                    cleanStats.Add(tv);
                }
            }

            foreach (var cs in cleanStats)
            {
                stats.Remove(cs);
            }
        }
        else
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.STATISTIC, DebugLogUtility.Degree.LOW))
                Debug.Log("Statistics:Player save doesn't contain any statistics or is empty, creating new list");
            // This branch seeds S_None as well, since addValue does not exclude it.
            foreach (var n in Enum.GetValues(typeof(trackedStatistic)))
            {
                addValue((trackedStatistic)n, 0);
            }
        }
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics = stats;
    }

    /// <summary>
    /// Clears the list and the save's list, then refills one zeroed entry per enum member, S_None
    /// included.
    /// </summary>
    public void resetStatistics()
    {
        stats.Clear();
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics.Clear();

        foreach (var n in Enum.GetValues(typeof(trackedStatistic)))
        {
            var exists = false;
            foreach (trackValue tv in stats)
            {
                if (tv.statisticName == (trackedStatistic)n)
                {
                    exists = true;
                }
            }

            if (!exists)
            {
                stats.Add(new trackValue((trackedStatistic)n, 0));
            }
        }
        // Reconnects the save to stats in case the two were separate lists.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics = stats;
    }

    public static trackedStatistic convertStringToStat(string text)
    {
        // Enum.Parse is case-sensitive and throws ArgumentException for text that is not a member
        // name.
        return (trackedStatistic)Enum.Parse(typeof(trackedStatistic), text);
    }

    public void suTestMethod()
    {
        createStatisticUpdateList();
    }

    /// <summary>
    /// The first pass counts, so the array is sized exactly for the second pass. With the current
    /// enum, Zombie_Score and Battle_Power give an array of two.
    /// </summary>
    public StatisticUpdate[] createStatisticUpdateList()
    {
        var saveCount = 0;
        foreach (trackValue tv in stats)
        {
            if (tv.statisticName.ToString().Substring(0, 2) != "S_")
            {
                saveCount++;
            }
        }
        StatisticUpdate[] statisticsToSave = new StatisticUpdate[saveCount];
        int i = 0;
        foreach (trackValue tv in stats)
        {
            if (tv.statisticName.ToString().Substring(0, 2) != "S_")
            {
                statisticsToSave[i] = new StatisticUpdate();
                statisticsToSave[i].StatisticName = tv.statisticName.ToString();
                statisticsToSave[i].Value = tv.value;
                i++;
            }
        }
        return statisticsToSave;
    }

    public int getValue(trackedStatistic name)
    {
        // A missing statistic reads as 0.
        var result = stats.Find(tv => tv.statisticName == name);
        if (result == null)
        {
            return 0;
        }

        return result.value;
    }

    public delegate void OnStatChanged(trackedStatistic ts);
    public static event OnStatChanged onStatChanged;

    /// <summary>
    /// Adds to every matching entry. If none matches, a new entry is appended with the amount.
    /// </summary>
    public void addValue(trackedStatistic name, int amount)
    {
        var statFound = false;
        foreach (trackValue tv in stats)
        {
            if (tv.statisticName == name)
            {
                tv.value += amount;
                statFound = true;
            }
        }

        if (!statFound)
        {
            stats.Add(new trackValue(name, amount));
        }
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics = stats;
        if (onStatChanged != null)
        {
            onStatChanged(name);
        }

    }

    /// <summary>
    /// Keeps serverStats free of duplicates.
    /// </summary>
    public void addServerStat(trackedStatistic name)
    {
        if (!serverStats.Contains(name))
        {
            serverStats.Add(name);
        }
    }

    /// <summary>
    /// Registering first means a later Init skips this statistic's saved value.
    /// </summary>
    public void serverSetValue(trackedStatistic name, int amount)
    {
        addServerStat(name);
        setValue(name, amount);
    }

    public void setValue(trackedStatistic name, int amount)
    {
        var statFound = false;
        foreach (trackValue tv in stats)
        {
            if (tv.statisticName == name)
            {
                tv.value = amount;
                statFound = true;
            }
        }

        if (!statFound)
        {
            stats.Add(new trackValue(name, amount));
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics = stats;
        if (onStatChanged != null)
        {
            onStatChanged(name);
        }
    }

    /// <summary>
    /// Only raises an existing entry and never appends a missing one. The event fires even when the
    /// value is unchanged.
    /// </summary>
    public void setHighestValue(trackedStatistic name, int amount)
    {
        foreach (trackValue tv in stats)
        {
            if (tv.statisticName == name && amount > tv.value)
            {
                tv.value = amount;
            }
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics = stats;
        if (onStatChanged != null)
        {
            onStatChanged(name);
        }
    }

    /// <summary>
    /// Does not append missing entries or clamp the result, so a value can go negative.
    /// </summary>
    public void subValue(trackedStatistic name, int amount)
    {
        foreach (trackValue tv in stats)
        {
            if (tv.statisticName == name)
            {
                tv.value -= amount;
            }
        }
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.savedStatistics = stats;
        if (onStatChanged != null)
        {
            onStatChanged(name);
        }
    }

    /// <summary>
    /// Strips "S_", then "Highest_", then turns underscores into spaces. For example,
    /// "S_Highest_Survival_Score" becomes "Survival Score". The input needs at least 2 characters,
    /// and at least 8 must remain after the first strip; otherwise Substring throws.
    /// </summary>
    public static string replaceUnderscores(string inputString)
    {
        if (inputString.Substring(0, 2) == "S_")
        {
            inputString = inputString.Substring(2);
        }

        if (inputString.Substring(0, 8) == "Highest_")
        {
            inputString = inputString.Substring(8);
        }

        return inputString.Replace('_', ' ');
    }

    public trackedStatistic statValueToTrackedStatistic(StatisticValue sv)
    {
        var possibleValues = Enum.GetNames(typeof(trackedStatistic));
        for (int x = 0; x < possibleValues.Length; x++)
        {
            // Matches the first enum name that contains the server name. For example,
            // "Highest_Survival_Score" matches S_Highest_Survival_Score.
            if (possibleValues[x].Contains(sv.StatisticName))
            {
                return (trackedStatistic)Enum.Parse(typeof(trackedStatistic), possibleValues[x]);
            }
        }
        return trackedStatistic.S_None;
    }

    /// <summary>
    /// Lists the active special week key first, if any. Then come the names without "S_", plus the
    /// two survival names without their prefix. With the current enum the order is
    /// Highest_Survival_Phase, Highest_Survival_Score, Zombie_Score, Battle_Power.
    /// </summary>
    public List<string> getLeaderboardNames()
    {
        var tempList = new List<string>();

        string weekKey = SpecialWeeks.GetFirstActivatedWeekKey();
        if(SpecialWeeks.IsSpecialWeekActivated(weekKey))
            tempList.Add(weekKey);

        string[] possibleValues = Enum.GetNames(typeof(trackedStatistic));
        for (int x=0; x < possibleValues.Length; x++) {
			if (string.IsNullOrEmpty (possibleValues [x])) {
				continue;
			}
            if (possibleValues[x].Substring(0, 2) != "S_")
            {
                tempList.Add(possibleValues[x]);
            }

            if (possibleValues[x] == "S_Highest_Survival_Score")
            {
                tempList.Add("Highest_Survival_Score");
            }
            if (possibleValues[x] == "S_Highest_Survival_Phase")
            {
                tempList.Add("Highest_Survival_Phase");
            }
        }
        return tempList;
    }
}
