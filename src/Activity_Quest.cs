/*
 * Wraps a Quest so that its text and progress drive this activity. The title is the quest's
 * primary condition, the tiers are its conditions one per line, and updateProgress copies the
 * quest's integer progress into currentAmount.
 */
using System;
using System.Collections.Generic;
using ZombieRollerz;

[System.Serializable]
public class Activity_Quest : Activity_PlayerAction
{
    public Quest myQuest;

    public override string getIDSuffix
    {
        get
        {
            return "_QQ";
        }
    }

    public override string formatTiers()
    {
        string longDescription = string.Empty;
        List<string> allConditions = myQuest.getFormatConditions(false);
        foreach(string cond in allConditions)
        {
            // An empty list gives an empty string. Because separators are chosen by comparing
            // text, an entry whose text equals the last one also gets no newline.
            if(cond != allConditions[allConditions.Count - 1])
            {
                longDescription = longDescription + cond + "\n";
            }else
            {
                longDescription = longDescription + cond;
            }
        }
        return longDescription;
    }

    public override string formatTitle()
    {
        return myQuest.getFormatPrimaryCondition();
    }

    public void updateProgress()
    {
        currentAmount = myQuest.getProgressInteger();
    }
}
