/*
 * Counts fever progress toward neededAmount, either as the latest single report or as a running
 * sum, depending on myCountType. Advance takes the reported amount and calls questCompleted when
 * the total reaches the target. The other overrides render progress and the "quest_fq" text and
 * copy the definition into a new quest.
 */
using System.Collections.Generic;

public class FeverQuest : Quest
{
    [System.Xml.Serialization.XmlType("FeverQuest.countType")]
    public enum countType
    {
        singleSitting, 
        cumulative
    }
    //parameters
    public countType myCountType;

    public FeverQuest() { questClassification = QuestClassification.fever; }

    public FeverQuest(int Amount, countType CountType)
    {
        questClassification = QuestClassification.fever;
        neededAmount = Amount;
        myCountType = CountType;
    }

    /// <summary>
    /// With neededAmount 5, singleSitting reports of 3 then 4 leave currentAmount at 4 and do not
    /// complete the quest, because each call starts from zero. cumulative sums the same reports to
    /// 7 and completes it.
    /// </summary>
    public void Advance(int amount)
    {
        if(myCountType == countType.singleSitting)
        {
            currentAmount = 0;
        }

        currentAmount+= amount;
        
        // This runs on every call, so once the target is met each later call reaches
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

    /// <summary>
    /// The shown count is capped at the target, so 9 against 5 reads "5/5".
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
        return new feverQuestMetaData(questID, QuestClassification.fever, getQuestState(), currentAmount);
    }

    public override float getProgressValue()
    {
        // This float division yields NaN or Infinity when neededAmount is 0.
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
        // One template serves both count types, with neededAmount in {0}.
        return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_fq"], neededAmount);
    }

    public override string getFormatPrimaryCondition()
    {
        return Singleton<TextDatabase>.Instance.uielementDict["quest_fq"];
    }

    public override List<string> getConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_fq"], neededAmount));
        }
        return returnThis;
    }

    public override List<string> getFormatConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            returnThis.Add(Singleton<TextDatabase>.Instance.uielementDict["quest_fq"]);
        }
        return returnThis;
    }

    public override Quest clone()
    {
        // Progress is not carried into the clone. The reward is rebuilt through QuestReward's
        // copying constructor.
        Quest clone = new FeverQuest(neededAmount,myCountType);
        clone.setGeneralInfo(questID, questType, isRepeatable, questLevel);
        clone.setPreReqs(questPreReqs);
        clone.questReward = new QuestReward(questReward);
        return clone;
    }
}
