using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Saved state of one owned (or borrowed) hero, kept in PlayerSave.HerosData.heros. Hero.InitFromMetaData
/// reads it and UpdateFromHero writes it back.
/// </summary>
[Serializable]
public class HeroMetaData
{
    public int id;
    public int currentXP;
    public int tier;
    public string ownerId = string.Empty;
    public bool isBorrowed;
    public string costumeId;

    public int uses;
    public int kills;
    public int skillUses;
    public int deaths;
    public bool didReceiveSkillPointFromBadge;

    /// <summary>
    /// The four equipped slots in HeroSkilData string form; an empty entry is an empty slot.
    /// </summary>
    public string[] skills = new string[4];
    public List<int> completedSoloLevels = new List<int>();

    public HeroMetaData()
    {
    }

    public HeroMetaData(int _id, int _tier)
    {
        id = _id;
        tier = _tier;
    }

    /// <summary>
    /// Level reached with currentXP, capped at the tier's maximum as Hero.Level is.
    /// </summary>
    public int Level
    {
        get
        {
            int lvl = 1;
            int maxLevel = Mathf.Min((tier + 1) * 10, 60);
            while (lvl < maxLevel && currentXP >= HeroXpRequirement.GetTotalXpAtLevel(lvl + 1))
                lvl++;
            return lvl;
        }
    }

    /// <summary>
    /// Copies the hero's progress and equipped skills into this record (tier and costume already
    /// write through to it).
    /// </summary>
    public void UpdateFromHero(Hero hero)
    {
        currentXP = hero.CurXP;
        tier = hero.Tier;
        uses = hero.uses;
        kills = hero.kills;
        skillUses = hero.skillUses;
        deaths = hero.deaths;
        didReceiveSkillPointFromBadge = hero.didReceiveSkillPointFromBadge;

        HeroSkilData[] slots = hero.Skills;
        skills = new string[slots.Length];
        for (int i = 0; i < slots.Length; i++)
            skills[i] = slots[i].ToStringData();
    }
}
