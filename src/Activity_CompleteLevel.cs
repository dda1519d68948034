/*
 * Describes and counts level completions that meet a set of optional constraints. Integer limits
 * use -1 for "no constraint" and the enums use an any value. formatTiers turns each active
 * constraint into one dash-prefixed line, and set applies a reported amount only when every active
 * constraint passes. add forwards to set with the amount raised by currentAmount, so the same
 * filter guards both.
 */
using System;
using System.Collections.Generic;
using ZombieRollerz;
using UnityEngine;

[System.Serializable]
public class Activity_CompleteLevel : Activity_PlayerAction
{
    public levelCompleteQuest.resultType myResultType;
    public levelCompleteQuest.difficultyType levelDifficulty;
    public levelCompleteQuest.heroCombinationType mHCombType;
    /// <summary>
    /// -1 disables each of these limits; set tests them with "&lt; 0", so any negative value also
    /// disables them.
    /// </summary>
    public int levelID = -1;
    public int minDeaths = -1;
    public int maxSkillUses = -1;
    public int maxDmgRec = -1;
    public int maxTime = -1;
    public LevelMode levelMode = LevelMode.any;
    /// <summary>
    /// Hero IDs for the combination rule, compared with IDs converted from the played HeroSequence.
    /// </summary>
    public List<int> myHeroSequence = new List<int>();

    public override string getIDSuffix
    {
        get
        {
            return "_CL";
        }
    }

    public override string formatTiers()
    {
        List<string> description = new List<string>();
        // Only active constraints produce a line; with none active the result is an empty string.
        if(levelID != -1)
        {
            string levelDesc = string.Empty;
            if(myResultType == levelCompleteQuest.resultType.any){ levelDesc = Singleton<TextDatabase>.Instance.uielementData.quest_lq_complete_specificLevels_any; }
            if(myResultType == levelCompleteQuest.resultType.win){ levelDesc = Singleton<TextDatabase>.Instance.uielementData.quest_lq_complete_specificLevels_win; }
            if(myResultType == levelCompleteQuest.resultType.lose){ levelDesc = Singleton<TextDatabase>.Instance.uielementData.quest_lq_complete_specificLevels_lose; }
            
            // Uses the raw level ID when no MapManager instance exists.
            if(SingleInstance<MapManager>.Instance != null)
                description.Add(string.Format(levelDesc, SingleInstance<MapManager>.Instance.getLevelName(levelID)));
            else
                description.Add(string.Format(levelDesc, levelID));
        }
        if (minDeaths != -1)
        {
            description.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_minDeaths, minDeaths));
        }
        if (maxSkillUses != -1)
        {
            description.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_maxSkills, maxSkillUses));
        }
        if (maxDmgRec != -1)
        {
            description.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_maxDamage, maxDmgRec));
        }
        if (maxTime != -1)
        {
            description.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_maxTime, maxTime));
        }
        if (levelDifficulty != levelCompleteQuest.difficultyType.any)
        {
            // The difficulty label is looked up by the lowercased enum name.
            description.Add(string.Format(Singleton<TextDatabase>.Instance.uielementData.quest_lq_difficulty, Singleton<TextDatabase>.Instance.uielementDict[levelDifficulty.ToString().ToLower()]));
        }
        if(mHCombType != levelCompleteQuest.heroCombinationType.any)
        {
            // The text key depends on the combination type, and its {0} receives the comma-joined
            // hero names.
            description.Add(string.Format(Singleton<TextDatabase>.Instance.uielementDict["quest_lq_hero_" + mHCombType.ToString()],heroSequenceConversion()));
        }
        string longDescription = string.Empty;
        // Puts a dash before each line and a newline between lines: two lines A and B give
        // "-A\n-B", with no trailing newline.
        for(int i = 0; i < description.Count; i++)
        {
            if(i + 1 < description.Count)
            {
                longDescription = longDescription + "-" + description[i] + "\n";
            }else{
                longDescription = longDescription + "-" + description[i];
            }
        }
        return longDescription;
    }

    public override string formatTitle()
    {
        return Singleton<TextDatabase>.Instance.uielementData.ea_CompleteLevel;
    }

    /// <summary>
    /// Joins localized hero names with commas and no spaces; removeSpaceAndLowercase turns each
    /// template name into its text key. Example: IDs [3, 7] give "name3,name7".
    /// </summary>
    public string heroSequenceConversion()
    {
        string strOut = string.Empty;
        for(int i = 0; i < myHeroSequence.Count; i++)
        {
            if(i + 1 < myHeroSequence.Count)
            {
                strOut = strOut + Singleton<TextDatabase>.Instance.uielementDict[removeSpaceAndLowercase(Singleton<HeroPool>.Instance.GetHeroTemplate(myHeroSequence[i]).Name)] + ",";
            }else{
                strOut = strOut + Singleton<TextDatabase>.Instance.uielementDict[removeSpaceAndLowercase(Singleton<HeroPool>.Instance.GetHeroTemplate(myHeroSequence[i]).Name)];
            }
        }
        return strOut;
    }

    /// <summary>
    /// Splitting on spaces and rejoining drops every space before lowercasing, so "Big Roller"
    /// becomes "bigroller".
    /// </summary>
    public string removeSpaceAndLowercase(string input)
    {
        string strOut = string.Empty;
        string[] splitWords = input.Split(' ');
        foreach(string word in splitWords)
        {
            strOut = strOut + word;
        }
        strOut = strOut.ToLower();
        return strOut;
    }

    /// <summary>
    /// Passes value + currentAmount to set; if any constraint fails, the amount stays as it was.
    /// </summary>
    public void add(int value, BattleController.Result result, HeroSequence hs, int level = -1, LevelMode lMode = LevelMode.any, LevelDifficulty lDifficulty = LevelDifficulty.normal, int mDeaths = 0, int sUses = 0, int dRec = 0, int mTime = 0)
    {
        set(value + currentAmount, result, hs, level, lMode, lDifficulty, mDeaths, sUses, dRec, mTime);
    }

    /// <summary>
    /// Each nested check either passes or returns with currentAmount unchanged. Example: maxTime
    /// 120 with mTime 150 fails at the time check, so nothing is set. The defaults of 0 for deaths,
    /// skill uses, damage and time pass every non-negative limit.
    /// </summary>
    public void set(int value, BattleController.Result result,HeroSequence hs, int level = -1, LevelMode lMode = LevelMode.any, LevelDifficulty lDifficulty = LevelDifficulty.normal, int mDeaths = 0, int sUses = 0, int dRec = 0, int mTime = 0)
    {
        // A call without a level (default -1) matches only when levelID is unset.
        if(levelID < 0 || level == levelID)
        {
            if(myResultType == levelCompleteQuest.resultType.any || levelCompleteQuest.convertResult(result) == myResultType)
            {
                // mDeaths must not exceed minDeaths: a value of 2 accepts 0, 1 or 2 deaths.
                if(minDeaths < 0 || mDeaths <= minDeaths)
                {
                    if(maxSkillUses < 0 || sUses <= maxSkillUses)
                    {
                        if(maxDmgRec < 0 || dRec <= maxDmgRec)
                        {
                            if(maxTime < 0 || mTime <= maxTime)
                            {
                                if(levelMode == LevelMode.any || lMode == levelMode)
                                {
                                    if(levelDifficulty == levelCompleteQuest.difficultyType.any || levelDifficulty == levelCompleteQuest.convertDifficulty(lDifficulty))
                                    {
                                        if(mHCombType == levelCompleteQuest.heroCombinationType.any)
                                        {
                                            currentAmount = value;
                                        }else{
                                            // The played heroes are converted once and used by all
                                            // three list checks below.
                                            List<int> levelHeroSequence = levelCompleteQuest.convertHeroSequence(hs);
                                            // Forbidden: any listed hero in the played team blocks
                                            // the update.
                                            if(mHCombType == levelCompleteQuest.heroCombinationType.forbidden)
                                            {
                                                foreach(int heroInMyHS in myHeroSequence)
                                                {
                                                    if(levelHeroSequence.Contains(heroInMyHS))
                                                    {
                                                        return;
                                                    }
                                                }
                                                currentAmount = value;
                                            }else if(mHCombType == levelCompleteQuest.heroCombinationType.required)
                                            {
                                                foreach(int heroInMyHS in myHeroSequence)
                                                {
                                                    if(!levelHeroSequence.Contains(heroInMyHS))
                                                    {
                                                        return;
                                                    }
                                                }
                                                currentAmount = value;
                                            }else if(mHCombType == levelCompleteQuest.heroCombinationType.combination)
                                            {
                                                // Combination: the team size must equal the list
                                                // size and every listed hero must be present, so
                                                // [1,2] matches a team of heroes 1 and 2 in any
                                                // order but not a team of 1, 2 and 3.
                                                if(levelHeroSequence.Count == myHeroSequence.Count)
                                                {
                                                    foreach(int heroInMyHS in myHeroSequence)
                                                    {
                                                        if (!levelHeroSequence.Contains(heroInMyHS))
                                                        {
                                                            return;
                                                        }
                                                    }
                                                    currentAmount = value;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
