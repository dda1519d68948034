/*
 * Completes the quest from a single reported value rather than a running total: Advance compares
 * one Amount with neededAmount for the matching count type. No progress is stored, so the progress
 * getters report zero and the setter ignores its input. checkLuckyCondition scores a value's text
 * by how much of it is its most frequent character. The condition text uses "quest_suq_" keys.
 */
using System.Collections.Generic;

public class SpecialUniqueQuest : Quest
{
    [System.Xml.Serialization.XmlType("SpecialUniqueQuest.countType")]
    public enum countType
    {
        LuckyDigitOneCurrency,
        LuckyDigitAllCurrencies,

        BankruptOneCurrency,
        BankruptAllCurrencies,
    }

    //parameters
    public countType myCountType;

    public SpecialUniqueQuest() { questClassification = QuestClassification.specialUnique; }

    public SpecialUniqueQuest(int Amount, countType CountType)
    {
        questClassification = QuestClassification.specialUnique;
        neededAmount = Amount;
        myCountType = CountType;
    }
    public void Advance(int Amount, countType type)
    {
        // Nothing adds up across calls. With neededAmount 80, reports of 60 and 70 never complete
        // the quest, while a single report of 85 does.
        if (myCountType == type && Amount >= neededAmount)
        {
            questCompleted();
        }
    }

    public override QuestMetaData createMetaData()
    {
        // The metadata carries no amount, only the ID, classification and state.
        return new SpecialUniqueQuestMetaData(questID, QuestClassification.simpleCounter, getQuestState());
    }

    public override object[] getNumNeeded() { return new object[1] { neededAmount.ToString() }; }

    public override float getProgressValue()
    {
        // Always 0, because progress is not tracked.
        return 0;
    }

    public override int getProgressInteger()
    {
        return 0;
    }

    public override void setProgressInteger(int amount)
    {
        //dont set
    }

    public override string getPrimaryCondition()
    {
        // For example, BankruptAllCurrencies reads the key "quest_suq_BankruptAllCurrencies", with
        // neededAmount in {0}.
        return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_suq_" + myCountType.ToString()], neededAmount);
    }

    public override string getFormatPrimaryCondition()
    {
        return Singleton<TextDatabase>.Instance.uielementDict["quest_suq_" + myCountType.ToString()];
    }

    public override List<string> getConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_suq_" + myCountType.ToString()], neededAmount));
        }
        return returnThis;
    }

    public override List<string> getFormatConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            returnThis.Add(Singleton<TextDatabase>.Instance.uielementDict["quest_suq_" + myCountType.ToString()]);
        }
        return returnThis;
    }

    public override Quest clone()
    {
        Quest clone = new SpecialUniqueQuest(neededAmount, myCountType);
        clone.setGeneralInfo(questID, questType, isRepeatable, questLevel);
        clone.setPreReqs(questPreReqs);
        clone.questReward = new QuestReward(questReward);
        return clone;
    }

    //checker
    public static int checkLuckyCondition(string amount, int digits)
    {
        // Returns the share of amount taken by its most common character, as a whole percentage
        // truncated toward zero. A negative digits counts as 0, and a string shorter than digits
        // scores 0. For example, "7787" with digits 3 has '7' three times out of four, giving 75.
        if (digits < 0)
            digits = 0;
        if (amount.Length >= digits)
        {
            int ctr = 0;
            int max = 0;
            // Each character is counted against the whole string, so the work grows with the
            // square of the length, and max ends as the highest count found.
            foreach (char x in amount)
            {
                ctr = 0;
                foreach (char y in amount)
                {
                    if (x == y)
                    {
                        ctr++;
                    }
                }
                if (ctr > max)
                {
                    max = ctr;
                }
            }
            return (int)(((float)max / ((float)amount.Length)) * 100);
        }
        return 0;
    }
}
