/*
 * Tracks research of powerups or XP potions toward neededAmount. Advance ignores reports of the
 * other research type. For powerup each report replaces the total, for xppotion reports add up,
 * and reaching the target calls questCompleted. The text uses one "quest_rq" template for both
 * types.
 */
using UnityEngine;
using System.Collections.Generic;

public class researchQuest : Quest
{
    public enum researchType
    {
        powerup,
        xppotion
    }
    //parameters
    public researchType myResearchType;

    public researchQuest() { questClassification = QuestClassification.research; }

    public researchQuest(int Amount, researchType ResearchType)
    {
        questClassification = QuestClassification.research;
        neededAmount = Amount;
        myResearchType = ResearchType;
    }

    public void Advance(int amount, researchType ResearchType)
    {
        if (myResearchType == ResearchType)
        {
            // With neededAmount 3, two powerup reports of 2 leave the total at 2 and do not
            // complete the quest. Two xppotion reports of 2 give 4 and complete it.
            if (myResearchType == researchType.powerup)
            {
                currentAmount = 0;
            }

            currentAmount += amount;

            if (currentAmount >= neededAmount)
            {
                questCompleted();
            }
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
        // The display is capped at neededAmount.
        if (currentAmount <= neededAmount)
            return currentAmount.ToString() + "/" + neededAmount.ToString();
        else
            return neededAmount.ToString() + "/" + neededAmount.ToString();
    }

    public override QuestMetaData createMetaData()
    {
        return new researchQuestMetaData(questID, QuestClassification.research, getQuestState(), currentAmount);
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
        // The text is the same for both research types, with neededAmount in {0}.
        return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_rq"], neededAmount);
    }

    public override string getFormatPrimaryCondition()
    {
        return Singleton<TextDatabase>.Instance.uielementDict["quest_rq"];
    }

    public override List<string> getConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_rq"], neededAmount));
        }
        return returnThis;
    }

    public override List<string> getFormatConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            returnThis.Add(Singleton<TextDatabase>.Instance.uielementDict["quest_rq"]);
        }
        return returnThis;
    }

    public override Quest clone()
    {
        // The clone keeps the research type and target but not the progress, and it gets a rebuilt
        // reward.
        Quest clone = new researchQuest(neededAmount, myResearchType);
        clone.setGeneralInfo(questID, questType, isRepeatable, questLevel);
        clone.setPreReqs(questPreReqs);
        clone.questReward = new QuestReward(questReward);
        return clone;
    }
}
