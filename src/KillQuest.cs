/*
 * Counts kills toward neededAmount, filtered by level mode and by what was killed. Advance
 * receives the destroyed object's logic component and asks isProperKillType whether it matches
 * myKillType. SimulateAdvance applies a similar filter from a bare tier number. Only cumulative
 * quests gain from Advance. The condition text comes from a "quest_kq_" key for each kill type,
 * with the target ID added for specific kills, and clone picks a constructor by whether ID is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class KillQuest : Quest
{
    public enum killType
    {
        anyZombie,
        specificZombie,
        summonedZombie,
        normalZombie,   //TIER <= 1
        eliteZombie,    //TIER >=2
        bossZombie,
        anyProp
    }
    [System.Xml.Serialization.XmlType("KillQuest.countType")]
    public enum countType
    {
        singleSitting,
        cumulative
    }
    //parameters
    public string ID;
    public killType myKillType;
    public LevelMode myModeType;
    /// <summary>
    /// Neither constructor sets this field, so it stays cumulative unless something assigns it.
    /// Advance only counts kills while it is cumulative.
    /// </summary>
    public countType myCountType = countType.cumulative;

    public KillQuest() { questClassification = QuestClassification.kill; }

    /// <summary>
    /// This overload always makes a specificZombie quest, which is matched by comparing the prefab
    /// data name with ZombieID.
    /// </summary>
    public KillQuest(int Amount, string ZombieID, LevelMode Mode)
    {
        questClassification = QuestClassification.kill;
        ID = ZombieID;
        neededAmount = Amount;
        myKillType = killType.specificZombie;
        myModeType = Mode;
        currentAmount = 0;
    }

    /// <summary>
    /// This overload leaves ID empty, and clone relies on that to choose this overload again.
    /// </summary>
    public KillQuest(int Amount, killType kType, LevelMode mType)
    {
        questClassification = QuestClassification.kill;
        ID = string.Empty;
        neededAmount = Amount;
        myKillType = kType;
        myModeType = mType;
        currentAmount = 0;
    }

    /// <summary>
    /// Works from a tier number instead of a logic object. anyZombie counts every tier,
    /// normalZombie counts tier 1 or below, and eliteZombie counts tier 2 or above. Other kill
    /// types and myCountType are not checked here. For example, an eliteZombie quest with a
    /// matching mode adds the amount for a tier 3 kill.
    /// </summary>
    public void SimulateAdvance(int tier, LevelMode mode, int amount)
    {
        //any mode or specific mode
        if (myModeType == LevelMode.any || myModeType == mode )
        {
            //any zombie or normal zombie or elite zombie
            if(myKillType == killType.anyZombie || (myKillType == killType.normalZombie && tier <= 1) || (myKillType == killType.eliteZombie && tier >= 2))
            {
                currentAmount += amount;
                if(currentAmount >= neededAmount)
                {
                    questCompleted();
                }
            }
        }
    }

    //every kill task runs this
    public void Advance(DamagableLogic dLogic, LevelMode mode, int amount)
    {
        //any mode or specific mode
        if (myModeType == LevelMode.any || myModeType == mode)
        {
            // A singleSitting quest never adds anything here.
            if (myCountType == countType.cumulative && isProperKillType(dLogic))
            {
                currentAmount+= amount;
            }
        }

        // This check sits outside the mode filter, so it runs on every call, even one that added
        // nothing.
        if (currentAmount >= neededAmount)
        {
            questCompleted();
        }
    }

    /// <summary>
    /// The checks run in order: the zombie branch, then the prop branch, then the name match. The
    /// first match returns true.
    /// </summary>
    private bool isProperKillType(DamagableLogic dLogic)
    {
        if(dLogic is DamagableZombieLogic)
        {
            if(myKillType == killType.anyZombie)
            {
                return true;
            }
            else if(((dLogic as DamagableZombieLogic).GetClassInstance()) is Zombie)
            {
                Zombie x = ((dLogic as DamagableZombieLogic).GetClassInstance()) as Zombie; 
                // Here normalZombie needs Tier to be exactly 1, while SimulateAdvance accepts any
                // tier of 1 or below.
                if(myKillType == killType.normalZombie && x.Tier == 1)
                {
                    return true;
                }
                else if (myKillType == killType.eliteZombie && x.Tier>=2)
                {
                    return true;
                }
            }
        }
        if(dLogic is DamagablePropLogic)
        {
            if (myKillType == killType.anyProp)
            {
                return true;
            }
        }

        // Any logic object that did not match above reaches this check, where a specificZombie
        // quest compares the object's PrefabMeta data name with ID.
        if( myKillType == killType.specificZombie)
        {
            if(dLogic.GetComponent<PrefabMeta>().m_Data.name == ID)
            {
                return true;
            }
        }
        
        return false;
    }

    public void setAmount(int Amount)
    {
        currentAmount = Amount;
    }


    public override void reset()
    {
        currentAmount = 0;
    }

    public override object[] getNumNeeded() { return new object[1] { neededAmount.ToString() }; }

    public override string getProgress()
    {
        // The display is capped, so 15 against 10 reads "10/10".
        if (currentAmount <= neededAmount)
            return currentAmount.ToString() + "/" + neededAmount.ToString();
        else
            return neededAmount.ToString() + "/" + neededAmount.ToString();
    }

    public override QuestMetaData createMetaData()
    {
        return new killQuestMetaData(questID, QuestClassification.kill, getQuestState(), currentAmount);
    }

    public override float getProgressValue()
    {
        return (float)currentAmount / (float)neededAmount;
    }

    public override int getProgressInteger()
    {
        return currentAmount;
    }

    public override void setProgressInteger(int amount)
    {
        currentAmount = amount;
    }

    public override string getPrimaryCondition()
    {
        switch (myKillType)
        {
            case killType.specificZombie:
                // For specificZombie, under the key "quest_kq_specificZombie", the template gets
                // neededAmount as {0} and ID as {1}. Other kinds fill only {0}, under keys such as
                // "quest_kq_eliteZombie".
                return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_kq_" + myKillType.ToString()], neededAmount, ID);
            default:
                return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_kq_" + myKillType.ToString()], neededAmount);
        }

    }

    public override string getFormatPrimaryCondition()
    {
        switch (myKillType)
        {
            case killType.specificZombie:
                // The literal "{0}" keeps the amount placeholder open while ID is filled into {1}.
                return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_kq_" + myKillType.ToString()], "{0}", ID);
            default:
                return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_kq_" + myKillType.ToString()], "{0}");
        }
    }

    public override List<string> getConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            switch (myKillType)
            {
                case killType.specificZombie:
                    returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_kq_" + myKillType.ToString()], neededAmount, ID));
                    break;
                default:
                    returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_kq_" + myKillType.ToString()], neededAmount));
                    break;
            }
        }
        return returnThis;
    }

    public override List<string> getFormatConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            switch (myKillType)
            {
                case killType.specificZombie:
                    returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_kq_" + myKillType.ToString()], "{0}", ID));
                    break;
                default:
                    returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_kq_" + myKillType.ToString()], "{0}"));
                    break;
            }
        }
        return returnThis;
    }

    public override Quest clone()
    {
        Quest clone;
        // A non-empty ID selects the specificZombie constructor; a null or empty ID keeps
        // myKillType. myCountType is not passed, so the clone takes the field default, cumulative.
        if(ID != null && ID != string.Empty)
        {
            clone = new KillQuest(neededAmount, ID, myModeType);
        }
        else
        {
            clone = new KillQuest(neededAmount, myKillType, myModeType);
        }
        clone.setGeneralInfo(questID, questType, isRepeatable, questLevel);
        clone.setPreReqs(questPreReqs);
        clone.questReward = new QuestReward(questReward);
        return clone;
    }
}
