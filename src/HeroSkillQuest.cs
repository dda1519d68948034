/*
 * Counts skill uses toward neededAmount, filtered by hero and by skill name. Advance applies both
 * filters before adding the amount and calls questCompleted at the target. The condition text
 * combines the "quest_sq" template with the skill's own text entry, which is looked up by using
 * skillName as a key.
 */
using System.Collections.Generic;

public class HeroSkillQuest : Quest
{
    //parameters
    public string skillName;
    /// <summary>
    /// A negative heroID accepts any hero; clone copies it.
    /// </summary>
    public int heroID = -1;

    /// <summary>
    /// This constructor leaves heroID at its default of -1 and skillName unset.
    /// </summary>
    public HeroSkillQuest() { questClassification = QuestClassification.heroSkill; }

    public HeroSkillQuest( int Amount, string skillname )
    {
        questClassification = QuestClassification.heroSkill;
        neededAmount = Amount;
        skillName = skillname;
    }

    /// <summary>
    /// Both filters must pass: heroID is below zero or equals hID, and skillName is "none" or
    /// equals skillUsed. For example, heroID -1 with skillName "none" counts every call.
    /// </summary>
    public void Advance(int hID, int amount, string skillUsed)
    {
        if (heroID < 0 || heroID == hID)
        {
            if (skillName == "none" || skillName == skillUsed)
            {
                currentAmount += amount;

                if (currentAmount >= neededAmount)
                {
                    questCompleted();
                }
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

    /// <summary>
    /// The display is capped at neededAmount.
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
        return new HeroSkillQuestMetaData(questID, QuestClassification.heroSkill, getQuestState(), currentAmount);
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
        // skillName also serves as a text-database key. Its entry fills {0}, and neededAmount
        // fills {1}.
        return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_sq"], Singleton<TextDatabase>.Instance.uielementDict[skillName], neededAmount);
    }

    public override string getFormatPrimaryCondition()
    {
        // Passing the literal "{0}" as the second argument gives a new template with the skill
        // text already in place and {0} where the amount goes, so a caller can format it once more
        // with a number.
        return string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_sq"], Singleton<TextDatabase>.Instance.uielementDict[skillName], "{0}");
    }

    public override List<string> getConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_sq"], Singleton<TextDatabase>.Instance.uielementDict[skillName], neededAmount));
        }
        return returnThis;
    }

    public override List<string> getFormatConditions(bool primary)
    {
        List<string> returnThis = new List<string>();
        if (primary)
        {
            returnThis.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_sq"], Singleton<TextDatabase>.Instance.uielementDict[skillName], "{0}"));
        }
        return returnThis;
    }

    /// <summary>
    /// Copies skillName and heroID.
    /// </summary>
    public override Quest clone()
    {
        // The constructor takes no heroID, so it is assigned after construction through a cast.
        Quest clone = new HeroSkillQuest(neededAmount, skillName);
        ((HeroSkillQuest)clone).heroID = heroID;
        clone.setGeneralInfo(questID, questType, isRepeatable, questLevel);
        clone.setPreReqs(questPreReqs);
        clone.questReward = new QuestReward(questReward);
        return clone;
    }
}
