using System;

/// <summary>
/// A rule that follows the player's skills: the level of skillID, or with no skillID how many
/// skills the player owns.
/// </summary>
[Serializable]
public class Activity_SkillOwnership : Activity_PlayerAction
{
    public string skillID;

    public override string getIDSuffix
    {
        get
        {
            return "_ASO";
        }
    }

    public override string formatTiers()
    {
        return string.Empty;
    }

    public override string formatTitle()
    {
        string title;
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("ea_skillOwnership", out title))
            return title;
        return string.Empty;
    }

    public void updateProgress()
    {
        PlayerSave save = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave;
        if (string.IsNullOrEmpty(skillID))
        {
            currentAmount = save.skillData.ownedSkills.Count;
            return;
        }
        SkillMetaData.ProgressData owned = save.skillData.ownedSkills.Find(s => s.id == skillID);
        currentAmount = owned != null ? owned.level : 0;
    }
}
