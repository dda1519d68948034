using System;
using System.Collections.Generic;

/// <summary>
/// Saved progress of one event (PlayerSave.QuestBasicData.savedActivities): whether the player has
/// not opened it yet, and each counting rule's amount and claimed tiers.
/// </summary>
[Serializable]
public class EventActivityMetaData
{
    [Serializable]
    public class RuleProgress
    {
        public string ruleID;
        public int currentAmount;
        public List<int> claimedRewards = new List<int>();
    }

    public string eventID;
    public bool isNew = true;
    public List<RuleProgress> rules = new List<RuleProgress>();

    public bool IsNew => isNew;
}
