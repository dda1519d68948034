/*
 * Counts combo progress toward neededAmount, either as the latest single report or as a running
 * sum, depending on myCountType. Callers feed amounts through Advance, which calls questCompleted
 * once the total reaches the target. The other overrides format progress and the "quest_comq"
 * condition text and copy the quest definition.
 */
using System.Collections.Generic;
using UnityEngine;


public class ComboQuest : Quest
{
    [System.Xml.Serialization.XmlType("ComboQuest.countType")]
    public enum countType
    {
        singleSitting,
        cumulative
    }
    //parameters
    public countType myCountType;

    public ComboQuest() { questClassification = QuestClassification.combo; }

    public ComboQuest(int Amount, countType CountType)
    {
        questClassification = QuestClassification.combo;
        neededAmount = Amount;
        myCountType = CountType;
    }

    /// <summary>
    /// singleSitting sets the total to zero first, so only one report at or above neededAmount can
    /// complete the quest. With neededAmount 10, reports of 6 then 7 leave 7 and do not complete
    /// it, while cumulative sums them to 13 and completes it.
    /// </summary>
    public void Advance(int amount)
    {
        if (myCountType == countType.singleSitting)
        {
            currentAmount = 0;
        }

        currentAmount += amount;

        if (currentAmount >= neededAmount)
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

    /// <summary>
    /// The display is capped, so 12 against 10 shows as "10/10".
    /// </summary>
    public override string getProgress()
    {
        if (currentAmount <= neededAmount)
            return currentAmount.ToString() + "/" + neededAmount.ToString();
        else
            return neededAmount.ToString() + "/" + neededAmount.ToString();
    }

    public override QuestMetaData createMetaData()
    {
        return new comboQuestMetaData(questID, QuestClassification.combo, getQuestState(), currentAmount);
    }

    public override float getProgressValue()
    {
        // A neededAmount of 0 makes this float division return NaN or Infinity.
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
        // The template's {0} receives neededAmount; the text is the same for both count types.
        return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_comq"], neededAmount);
    }

    public override string getFormatPrimaryCondition()
    {
        // The template is returned unformatted, with the placeholder left intact.
        return Singleton<TextDatabase>.Instance.uielementDict["quest_comq"];
    }

    public override List<string> getConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_comq"], neededAmount));
        }
        return returnThis;
    }

    public override List<string> getFormatConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            returnThis.Add(Singleton<TextDatabase>.Instance.uielementDict["quest_comq"]);
        }
        return returnThis;
    }

    public override Quest clone()
    {
        // Only neededAmount and myCountType go through the constructor, so progress is not copied.
        // The reward is rebuilt from the original through QuestReward's constructor.
        Quest clone = new ComboQuest(neededAmount, myCountType);
        clone.setGeneralInfo(questID, questType, isRepeatable, questLevel);
        clone.setPreReqs(questPreReqs);
        clone.questReward = new QuestReward(questReward);
        return clone;
    }
}
