/*
 * Tracks progress on a quest tied to one battle effect and one way of counting it, and builds its
 * condition text from the text database. Game code reports events through Advance, which counts a
 * call only when both its effect and its count type match the quest, and calls questCompleted once
 * the total reaches neededAmount. The condition getters build a lookup key from the count type and
 * the effect. clone and createMetaData carry the quest definition and its progress state out to
 * other code.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleEffectQuest : Quest {

    /// <summary>
    /// The explicit XML type name keeps this nested enum apart from the other quest classes' nested
    /// enums, which are also named countType, when they are serialized together.
    /// </summary>
    [System.Xml.Serialization.XmlType("BattleEffectQuest.countType")]
    public enum countType
    {
        kill = 0,
        apply = 1,
        count = 2
    }

    public BattleEffectName battleEffect;
    public countType myCountType;

    /// <summary>
    /// This constructor has no parameters, as XmlSerializer needs, so only the classification is
    /// set here.
    /// </summary>
    public BattleEffectQuest() { questClassification = QuestClassification.battleEffect; }
    public BattleEffectQuest(BattleEffectName effect, int amount, countType cType)
    {
        questClassification = QuestClassification.battleEffect;
        battleEffect = effect;
        neededAmount = amount;
        myCountType = cType;
    }

    /// <summary>
    /// kill and apply add the amount to a running total, while count replaces the total with the
    /// reported value. With neededAmount 3, count calls of 2 then 3 leave currentAmount at 3 and
    /// complete the quest. The same calls as kill leave it at 5.
    /// </summary>
    public void Advance(BattleEffectName effect, countType cType, int amount)
    {
        if(myCountType == cType && battleEffect == effect)
        {
            if (myCountType != countType.count)
                currentAmount += amount;
            else
                currentAmount = amount;

            // The check runs on every matching call, so questCompleted is reached again on each
            // later matching event once the total is at or above neededAmount.
            if (currentAmount >= neededAmount)
                questCompleted();
        }
    }

    public void setAmount(int Amount)
    {
        currentAmount = Amount;
    }

    public override object[] getNumNeeded() { return new object[1] { neededAmount.ToString() }; }

    /// <summary>
    /// The shown value is capped at neededAmount, so a total of 7 against 5 reads "5/5".
    /// </summary>
    public override string getProgress()
    {
        if (currentAmount <= neededAmount)
            return currentAmount.ToString() + "/" + neededAmount.ToString();
        else
            return neededAmount.ToString() + "/" + neededAmount.ToString();
    }

    public override void reset()
    {
        currentAmount = 0;
    }

    public override QuestMetaData createMetaData()
    {
        return new BattleEffectQuestMetaData(questID, QuestClassification.battleEffect, getQuestState(), currentAmount);
    }

    public override float getProgressValue()
    {
        // This is float division, so a neededAmount of 0 gives NaN or Infinity rather than an
        // exception.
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
        // For kill and apply the key is "quest_be_", then the count type name, "_" and the
        // effect's enum name, as in "quest_be_apply_" followed by the effect. count uses the
        // shorter key "quest_be_count" for every effect. In both cases the template's {0} receives
        // neededAmount.
        if (myCountType != countType.count)
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_be_" + myCountType.ToString() + "_" + battleEffect.ToString()], neededAmount);
        else
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_be_" + myCountType.ToString()],  neededAmount);
    }

    /// <summary>
    /// The template is returned unformatted, with its placeholder left for the caller to fill.
    /// </summary>
    public override string getFormatPrimaryCondition()
    {
        if (myCountType != countType.count)
            return Singleton<TextDatabase>.Instance.uielementDict["quest_be_" + myCountType.ToString() + "_" + battleEffect.ToString()];
        else
            return Singleton<TextDatabase>.Instance.uielementDict["quest_be_" + myCountType.ToString()];
    }

    public override List<string> getConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        // Only the primary list gets an entry; passing false yields an empty list.
        if (primary)
        {
            if (myCountType != countType.count)
                returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_be_" + myCountType.ToString() + "_" + battleEffect.ToString()], neededAmount));
            else
                returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_be_" + myCountType.ToString()], neededAmount));
        }
        return returnThis;
    }

    public override List<string> getFormatConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            if (myCountType != countType.count)
                returnThis.Add(Singleton<TextDatabase>.Instance.uielementDict["quest_be_" + myCountType.ToString() + "_" + battleEffect.ToString()]);
            else
                returnThis.Add(Singleton<TextDatabase>.Instance.uielementDict["quest_be_" + myCountType.ToString()]);
        }
        return returnThis;
    }

    public override Quest clone()
    {
        // Progress is not passed to the constructor, so it is not carried into the clone. The
        // reward is rebuilt through the QuestReward constructor that takes the original.
        Quest clone = new BattleEffectQuest(battleEffect, neededAmount, myCountType);
        clone.setGeneralInfo(questID, questType, isRepeatable, questLevel);
        clone.setPreReqs(questPreReqs);
        clone.questReward = new QuestReward(questReward);
        return clone;
    }
}
