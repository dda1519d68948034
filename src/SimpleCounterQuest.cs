/*
 * Counts one kind of gameplay or account event, chosen by myCountType, toward neededAmount.
 * Advance is called with the event kind and adds only when it matches. The condition text comes
 * from a "quest_scq_" key built from the enum member's name. clone copies the definition without
 * the progress.
 */
using System.Collections.Generic;

public class SimpleCounterQuest : Quest
{
    [System.Xml.Serialization.XmlType("SimpleCounterQuest.countType")]
    public enum countType
    {
        KickerCounter,
        BumperCounter,
        GutterCounter,
        BallRetrieveCounter,
        BallChangeCounter,
        BallFireCounter,
        BallSlowCounter,
        BallPoisonCounter,
        BallNegativeImpact,
        BallWhiff,
        ElementalInferiority,
        ElementalSuperiority,
        ElementalNeutrality,
        KillBystander,
        KillAnimationThrowing,
        KillAnimationCrawlingOut,
        KillAnimationRush,
        KillAnimationKnockedDown,
        KilledByFlipper,
        Clutch,
        PatientZero,

        UseGacha,
        WatchAd,
        CompleteDaily,
        CompleteMission,
        CompleteEliteMission,
    }
    //parameters
    public countType myCountType;

    public SimpleCounterQuest() { questClassification = QuestClassification.simpleCounter; }

    public SimpleCounterQuest(int Amount, countType CountType)
    {
        questClassification = QuestClassification.simpleCounter;
        neededAmount = Amount;
        myCountType = CountType;
    }

    public void Advance(int amount, countType type)
    {
        // Only a matching type adds to the total, but the completion check below runs on every
        // call. With currentAmount and neededAmount both at 2, an Advance for another type still
        // calls questCompleted.
        if(myCountType == type)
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
    /// The shown value is capped at the target.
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
        return new SimpleCounterQuestMetaData(questID,  QuestClassification.simpleCounter, getQuestState(), currentAmount);
    }

    public override float getProgressValue()
    {
        // When neededAmount is 0, this float division gives NaN or Infinity.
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
        // For example, WatchAd reads the key "quest_scq_WatchAd" and fills {0} with neededAmount.
        return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_scq_" + myCountType.ToString()], neededAmount);
    }

    public override string getFormatPrimaryCondition()
    {
        // The template is returned without formatting.
        return Singleton<TextDatabase>.Instance.uielementDict["quest_scq_" + myCountType.ToString()];
    }

    public override List<string> getConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        // Passing false yields an empty list.
        if (primary)
        {
            returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_scq_" + myCountType.ToString()], neededAmount));
        }
        return returnThis;
    }

    public override List<string> getFormatConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            returnThis.Add(Singleton<TextDatabase>.Instance.uielementDict["quest_scq_" + myCountType.ToString()]);
        }
        return returnThis;
    }

    public override Quest clone()
    {
        // Progress stays behind; only the type, target, general info, prerequisites and a rebuilt
        // reward are carried over.
        Quest clone = new SimpleCounterQuest(neededAmount, myCountType);
        clone.setGeneralInfo(questID, questType, isRepeatable, questLevel);
        clone.setPreReqs(questPreReqs);
        clone.questReward = new QuestReward(questReward);
        return clone;
    }
}
