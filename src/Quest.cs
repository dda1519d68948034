/*
 * Models one quest in a quest pool and its life cycle through QuestState: unknown, available,
 * inprogress, complete, then claimed. Subclasses supply progress counting, conditions and cloning
 * through the virtual methods, and the base class supplies localized text, prerequisite checks and
 * save data. Completing or claiming a quest reads and changes other quests through
 * Singleton<QuestPool>, and prerequisite checks read the unlock flags in the current player's
 * tutorial data. Progress is saved as a compact string array keyed by a shortened ID, which
 * loadFromProgressData reads back.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml.Serialization;

/// <summary>
/// XmlInclude lets XmlSerializer write and read these subclasses where a field or list is typed as
/// Quest.
/// </summary>
[XmlInclude(typeof(collectQuest))]
[XmlInclude(typeof(KillQuest))]
[XmlInclude(typeof(questCompleteQuest))]
[XmlInclude(typeof(levelCompleteQuest))]
[XmlInclude(typeof(FeverQuest))]
[XmlInclude(typeof(ComboQuest))]
[XmlInclude(typeof(heroDeathQuest))]
[XmlInclude(typeof(researchQuest))]
[XmlInclude(typeof(HeroSkillQuest))]
[XmlInclude(typeof(BattleEffectQuest))]
[XmlInclude(typeof(SimpleCounterQuest))]
[XmlInclude(typeof(SpecialUniqueQuest))]
public class Quest
{
    public enum QuestState
    {
        unknown, available, inprogress, complete, claimed
    }

    public enum QuestType
    {
        dailyQuest, achievementQuest, missionQuest, eliteMissionQuest
    }

    public int questLevel;

    public QuestClassification questClassification;

    public string questFormat = string.Empty;
    public string questID = string.Empty;
    public QuestType questType = QuestType.achievementQuest;
    /// <summary>
    /// Stored as an int in save data, so the order of QuestState members fixes what each saved
    /// number means.
    /// </summary>
    protected QuestState questState;
    public List<string> questPreReqs = new List<string>();
    public QuestReward questReward = new QuestReward();
    public bool isRepeatable;
    public bool isHiddenInQuestPanel;
    public int neededAmount;
    /// <summary>
    /// Compared against neededAmount in checkCompleted and written to save data only while above
    /// zero.
    /// </summary>
    protected int currentAmount;

    public string questName
    {
        get
        {
            // The last character of questID is dropped before the lookup, so every letter variant
            // of a quest shares one name entry, and questSuffix appends the numeral for that
            // letter.
            if (questID.Length > 0)
            {
                string questName = string.Empty;
                if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(
                    questID.Substring(0, questID.Length - 1) + "_n", out questName))
                {
                    return questName + questSuffix;
                }
            }
            return string.Empty;
        }
    }

    public string questDescription
    {
        get
        {
            if (questID.Length > 0)
            {
                string questDescription = string.Empty;
                if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(
                    questID.Substring(0, questID.Length - 1) + "_d", out questDescription))
                {
                    // The "_d" text is a format string whose placeholders are filled from
                    // getNumNeeded; the base class returns an empty array, so only
                    // placeholder-free text formats safely here.
                    return string.Format(questDescription, getNumNeeded());
                }
            }
            return string.Empty;
        }
    }

    public string questSuffix
    {
        get
        {
            // A numeral is shown only when the pool reports later quests in the same series.
            if (questID.Length > 0 && hasSubsequentQuests)
            {
                string numeralText;

                List<string> foundNumerals = new List<string>();
                string[] numerals = new string[]
                {
                "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X"
                };
                foreach (var numeral in numerals)
                {
                    if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(
                        "questNumerals_" + numeral, out numeralText))
                    {
                        foundNumerals.Add(numeralText);
                    }
                }

                if (foundNumerals.Count > 0)
                {
                    // The last letter picks the numeral by its offset from 'A'; for an ID ending
                    // in "c", 'C' - 'A' = 2 gives the third entry, and a letter past the number of
                    // numerals found gives no suffix.
                    string upperQuestId = questID.ToUpper();
                    char letter = upperQuestId[upperQuestId.Length - 1];
                    if (letter - 'A' >= foundNumerals.Count)
                    {
                        return string.Empty;
                    }
                    return " " + foundNumerals[letter - 'A'];
                }
            }
            return string.Empty;
        }
    }

    public bool hasSubsequentQuests
    {
        get
        {
            return Singleton<QuestPool>.Instance.hasSubsequentQuests(questID);
        }
    }

    public Quest()
    {

    }

    /// <summary>
    /// Only the ID is stored; name and description come from the text database through questName
    /// and questDescription.
    /// </summary>
    public Quest(string id, string name, string description)
    {
        questID = id;
    }

    public void setGeneralInfo(string id, QuestType qt, bool repeatable, int qLevel)
    {
        questID = id;
        questType = qt;
        isRepeatable = repeatable;
        questLevel = qLevel;
    }

    public void setPreReqs(List<string> preReqs)
    {
        // Copies the list so later changes to the caller's list don't change this quest's
        // prerequisites.
        questPreReqs = new List<string>(preReqs);
    }

    /// <summary>
    /// Marks this quest complete, then walks the whole pool and moves every non-mission quest whose
    /// prerequisites are now met to inprogress, unless it is already complete or claimed. Mission
    /// and elite mission quests are never promoted here.
    /// </summary>
    public void questCompleted()
    {
        questState = QuestState.complete;
        foreach (var quest in Singleton<QuestPool>.Instance.quests)
        {
            if (quest.questType == QuestType.missionQuest || quest.questType == QuestType.eliteMissionQuest)
            {
                continue;
            }

            if (!quest.preReqsAreCompleted())
            {
                continue;
            }

            QuestState qs = quest.getQuestState();
            if (qs != QuestState.complete && qs != QuestState.claimed)
            {
                quest.setQuestState(QuestState.inprogress);
            }
        }
    }

    /// <summary>
    /// Subclasses update currentAmount and call this; reaching neededAmount exactly or going past
    /// it counts as done.
    /// </summary>
    public virtual void checkCompleted()
    {
        if (currentAmount >= neededAmount)
        {
            questCompleted();
        }
    }

    /// <summary>
    /// Returns false if any prerequisite is not complete or claimed, or if an unlock flag in the
    /// tutorial data is off. That applies to mission and daily prerequisites, and to this quest's
    /// own type. Every prerequisite is checked, so with an empty list the own-type gate is never
    /// reached and the result is true.
    /// </summary>
    public bool preReqsAreCompleted()
    {
        bool preReqsCompleted = true;
        foreach (var preReq in questPreReqs)
        {
            // Every prerequisite ID must resolve to a quest in the pool, since tempQuest is used
            // without a null check.
            Quest tempQuest = Singleton<QuestPool>.Instance.getQuestWithID(preReq);

            if (tempQuest.questType == QuestType.missionQuest ||
                tempQuest.questType == QuestType.eliteMissionQuest)
            {
                if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.
                    unlockedMission)
                {
                    preReqsCompleted = false;
                }
            }

            if (tempQuest.questType == QuestType.dailyQuest &&
                !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.
                unlockedDailyQuest)
            {
                preReqsCompleted = false;
            }
            if (questType == QuestType.dailyQuest &&
                !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.
                unlockedDailyQuest)
            {
                preReqsCompleted = false;
            }
            else if (questType == QuestType.missionQuest
                || questType == QuestType.eliteMissionQuest)
            {

                if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.
                    unlockedMission)
                {
                    preReqsCompleted = false;
                }
            }

            if (tempQuest.questState != QuestState.complete
                && tempQuest.questState != QuestState.claimed)
                preReqsCompleted = false;
        }
        return preReqsCompleted;
    }

    /// <summary>
    /// Stricter than preReqsAreCompleted: each prerequisite must be claimed, and unlock flags are
    /// not consulted. An empty list gives true.
    /// </summary>
    public bool preReqsAreClaimed()
    {
        bool preReqsCompleted = true;
        foreach (var preReq in questPreReqs)
        {
            Quest tempQuest = Singleton<QuestPool>.Instance.getQuestWithID(preReq);

            if (tempQuest.questState != QuestState.claimed)
                preReqsCompleted = false;
        }
        return preReqsCompleted;
    }

    public void claim(bool giveReward)
    {
        if (giveReward)
        {
        }
        // The state is set before the event fires, so handlers see this quest as claimed.
        questState = QuestState.claimed;

        if ( OnQuestClaimed != null )
        {
            OnQuestClaimed(this );
        }

        // Mission completion is reported to the pool with this quest's level before any repeat
        // reset.
        if (questType == QuestType.missionQuest || questType == QuestType.eliteMissionQuest)
        {
            Singleton<QuestPool>.Instance.
                updateMissionsCompleted(questLevel);
        }
        // A repeatable quest restarts at once if its prerequisites still hold. reset clears the
        // subclass progress, mission types go back to available, and other types go straight to
        // inprogress.
        if (isRepeatable)
        {
            if (preReqsAreCompleted())
            {
                reset();
                if (questType == QuestType.missionQuest || questType == QuestType.eliteMissionQuest)
                {
                    setQuestState(QuestState.available);
                }
                else
                {
                    setQuestState(QuestState.inprogress);
                }
            }
        }
    }

    public QuestState getQuestState()
    {
        return questState;
    }

    public void setQuestState(QuestState qs)
    {
        questState = qs;
    }

    /// <summary>
    /// Subclasses override to clear their own counters; the base does nothing.
    /// </summary>
    public virtual void reset()
    {

    }

    public virtual string getProgress()
    {
        return string.Empty;
    }

    public virtual float getProgressValue()
    {
        return 0.0f;
    }

    public virtual List<string> getConditions(bool primary)
    {
        return new List<string>();
    }

    public virtual List<string> getFormatConditions(bool primary)
    {
        return new List<string>();
    }

    public virtual string getPrimaryCondition ()
    {
        return string.Empty;
    }

    public virtual string getFormatPrimaryCondition ()
    {
        return string.Empty;
    }

    public virtual int getProgressInteger()
    {
        return 0;
    }

    /// <summary>
    /// Supplies the arguments for the description format string; see questDescription.
    /// </summary>
    public virtual object[] getNumNeeded()
    {
        return new object[] {};
    }

    public virtual void setProgressInteger(int amount)
    {

    }

    public virtual string generateDescription()
    {
        return string.Format(questDescription, getNumNeeded());
    }

    public virtual string generateStringFormat()
    {
        return questFormat;
    }

    public virtual QuestMetaData createMetaData()
    {
        return new QuestMetaData();
    }

    /// <summary>
    /// Builds the save entry: [short ID, state as int] plus the amount as a third string when
    /// progress is above zero and the quest is not claimed. For example, a daily quest in progress
    /// with 3 counted gives state "2" and amount "3".
    /// </summary>
    public virtual QuestProgress creatProgressData ()
    {
        QuestProgress data = new QuestProgress();
        string amount = currentAmount.ToString();
        QuestState state = getQuestState();
        if ( currentAmount > 0 && state != QuestState.claimed )
        {

            data.q = new string[] { QuestIdToQuestProgressId ( questID), ((int)state ).ToString(), amount };
        }
        else
        {
            data.q = new string[] { QuestIdToQuestProgressId(questID), ((int)state ).ToString() };
        }
        return data;
    }

    public virtual bool loadFromProgressData ( QuestProgress data)
    {
        // Entries need at least the ID and state; shorter data leaves this quest unchanged and
        // reports failure.
        if ( data.q.Length < 2 )
        {
            if ( DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.QUEST, DebugLogUtility.Degree.HIGH) )
            {
                Debug.LogError(questID + " failed to load from quest progress data. The data size is less than 2.");
            }
            return false;
        }
        
        int parsedState = 0;
        if ( int.TryParse ( data.q[1], out parsedState ) )
        {
            questState = (QuestState)parsedState;
        }
        else
        {
            Debug.LogError(questID + " failed to load from quest progress data. The quest state can not be parsed.");
            return false;
        }

        // The amount is optional. int.TryParse writes 0 to currentAmount when the text isn't a
        // number, so bad text resets progress to zero.
        if (data.q.Length >= 3)
        {
            int.TryParse( data.q[2], out currentAmount );
        }
        return true;
    }

    /// <summary>
    /// Shortens IDs for save data. At most one type prefix is replaced, such as "quest_daily_" with
    /// "d/", and then at most one category word, tried in the order shown, with every occurrence of
    /// that word replaced. For example, "quest_daily_zombie_a" becomes "d/zombie_a" and then
    /// "d/z_a".
    /// </summary>
    public static string QuestIdToQuestProgressId ( string id )
    {
        string shortenID = id;

        if (shortenID.Contains("quest_achievement_"))
        {
            shortenID = shortenID.Replace("quest_achievement_", "a/");
        }
        else if (shortenID.Contains("quest_daily_"))
        {
            shortenID = shortenID.Replace("quest_daily_", "d/");
        }
        else if (shortenID.Contains("quest_elitemission_"))
        {
            shortenID = shortenID.Replace("quest_elitemission_", "em/");
        }
        else if (shortenID.Contains("quest_mission_"))
        {
            shortenID = shortenID.Replace("quest_mission_", "m/");
        }

        if (shortenID.Contains("ball"))
        {
            shortenID = shortenID.Replace("ball", "b");
        }
        else if (shortenID.Contains("battleeffect"))
        {
            shortenID = shortenID.Replace("battleeffect", "be");
        }
        else if (shortenID.Contains("element"))
        {
            shortenID = shortenID.Replace("element", "e");
        }
        else if (shortenID.Contains("special"))
        {
            shortenID = shortenID.Replace("special", "s");
        }
        else if (shortenID.Contains("zombie"))
        {
            shortenID = shortenID.Replace("zombie", "z");
        }
        else if (shortenID.Contains("kicker"))
        {
            shortenID = shortenID.Replace("kicker", "k");
        }
        else if (shortenID.Contains("prop"))
        {
            shortenID = shortenID.Replace("prop", "p");
        }

        return shortenID;
    }

    /// <summary>
    /// Reverses QuestIdToQuestProgressId by restoring one prefix and then one category. "em/" is
    /// tried before "m/", and category codes match only with a trailing underscore, so "d/z_a"
    /// becomes "quest_daily_z_a" and then "quest_daily_zombie_a".
    /// </summary>
    public static string QuestProgressIdToQuestId ( string id )
    {
        string originalID = id;
        if (originalID.Contains("a/"))
        {
            originalID = originalID.Replace("a/", "quest_achievement_");
        }
        else if (originalID.Contains("d/"))
        {
            originalID = originalID.Replace("d/", "quest_daily_");
        }
        else if (originalID.Contains("em/"))
        {
            originalID = originalID.Replace("em/", "quest_elitemission_");
        }
        else if (originalID.Contains("m/"))
        {
            originalID = originalID.Replace("m/", "quest_mission_");
        }

        if (originalID.Contains("b_"))
        {
            originalID = originalID.Replace("b_", "ball_");
        }
        else if (originalID.Contains("be_"))
        {
            originalID = originalID.Replace("be_", "battleeffect_");
        }
        else if (originalID.Contains("e_"))
        {
            originalID = originalID.Replace("e_", "element_");
        }
        else if (originalID.Contains("s_"))
        {
            originalID = originalID.Replace("s_", "special_");
        }
        else if (originalID.Contains("z_"))
        {
            originalID = originalID.Replace("z_", "zombie_");
        }
        else if (originalID.Contains("k_"))
        {
            originalID = originalID.Replace("k_", "kicker_");
        }
        else if (originalID.Contains("p_"))
        {
            originalID = originalID.Replace("p_", "prop_");
        }

        return originalID;
    }

    /// <summary>
    /// The base clone returns a fresh Quest with default fields and doesn't copy this quest's data;
    /// subclasses override it to copy their own fields.
    /// </summary>
    public virtual Quest clone()
    {

        return new Quest();
    }

    /// <summary>
    /// Static, so one subscription hears claims from every quest instance.
    /// </summary>
    public static event Action<Quest> OnQuestClaimed = null;
}
