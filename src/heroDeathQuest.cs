/*
 * Counts hero deaths as an unfiltered running total toward neededAmount. Every Advance adds its
 * amount and calls questCompleted once the total reaches the target. The other members format
 * progress and the "quest_hdq" text and copy the definition.
 */
using UnityEngine;
using System.Collections.Generic;

public class heroDeathQuest : Quest {

    public heroDeathQuest() { questClassification = QuestClassification.heroDeath; }

    public heroDeathQuest(int Amount)
    {
        questClassification = QuestClassification.heroDeath;
        neededAmount = Amount;
    }

    public void Advance(int amount)
    {
        currentAmount+= amount;

        // This is checked on every call, so once the target is met each later Advance reaches
        // questCompleted again.
        if(currentAmount >= neededAmount)
        {
            questCompleted();
        }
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
        // This display is not capped, so 7 deaths against neededAmount 5 reads "7/5".
        return currentAmount.ToString() + "/" + neededAmount.ToString();
    }

    public override QuestMetaData createMetaData()
    {
        return new heroDeathQuestMetaData(questID, QuestClassification.heroDeath, getQuestState(), currentAmount);
    }

    public override float getProgressValue()
    {
        // A neededAmount of 0 gives NaN or Infinity here, not an exception.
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
        return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_hdq"], neededAmount);
    }

    public override string getFormatPrimaryCondition()
    {
        return Singleton<TextDatabase>.Instance.uielementDict["quest_hdq"];
    }

    public override List<string> getConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_hdq"], neededAmount));
        }
        return returnThis;
    }

    public override List<string> getFormatConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            returnThis.Add(Singleton<TextDatabase>.Instance.uielementDict["quest_hdq"]);
        }
        return returnThis;
    }

    public override Quest clone()
    {
        // Only neededAmount goes to the constructor; progress is not copied, and the reward is
        // rebuilt from the original.
        Quest clone = new heroDeathQuest(neededAmount);
        clone.setGeneralInfo(questID, questType, isRepeatable, questLevel);
        clone.setPreReqs(questPreReqs);
        clone.questReward = new QuestReward(questReward);
        return clone;
    }
}
