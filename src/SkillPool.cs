/*
 * Loads skill definitions from the "skill" configuration JSON into a list sorted by ID with hidden
 * skills removed, then answers lookups over that list and combines it with the current player's
 * save to report owned levels and owned counts. Init must run before any query, because the skill
 * list stays null until then. While enabled, the pool listens for scene-load start and calls
 * ClearIconReference on every skill when "BattleScene" begins loading. A private debug routine
 * logs genre and rarity counts, and checks each skill's element against a fixed hero-to-element
 * table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class SkillPool : Singleton<SkillPool>
{
	/// <summary>
	/// Kept after Init so the debug routine can walk the raw serialized entries, hidden ones
	/// included.
	/// </summary>
	private SkillDatabase database;

	/// <summary>
	/// Sorted by ID and free of hidden skills once Init has run.
	/// </summary>
	private List<SkillMetaData> skills;

	private void OnEnable()
	{
		// Paired with the removal in OnDisable. Delegates built from the same target and method
		// compare equal, so the new instance created there still unsubscribes this one.
		GlobalGameController.OnLoadSceneStart += new Action<string>(GlobalGameController_OnLoadSceneStart);
	}

	private void OnDisable()
	{
		GlobalGameController.OnLoadSceneStart -= new Action<string>(GlobalGameController_OnLoadSceneStart);
	}

	private void GlobalGameController_OnLoadSceneStart(string sceneName)
	{
		if (sceneName == "BattleScene")
		{
			foreach (SkillMetaData skill in skills)
			{
				skill.ClearIconReference();
			}
		}
	}

	public void Init()
	{
		string configurationFile = Singleton<GlobalGameController>.Instance.m_Configuration.GetConfigurationFile("skill");
		database = JsonIO.Deserialization<SkillDatabase>(configurationFile);
		// The capacity of 99 is only a starting size; the list grows past it if the database holds
		// more entries.
		skills = new List<SkillMetaData>(99);
		foreach (SkillMetaData.SerializedData skillDatum in database.skillData)
		{
			SkillMetaData item = new SkillMetaData(skillDatum);
			skills.Add(item);
		}
		// Sorting happens before RemoveAll, and RemoveAll keeps the relative order of the
		// remaining items. IDs are compared as strings, so "S10" sorts before "S9".
		skills.Sort((SkillMetaData s1, SkillMetaData s2) => s1.ID.CompareTo(s2.ID));
		skills.RemoveAll((SkillMetaData smd) => smd.IsHidden);
	}

	public List<SkillMetaData> GetAllSkills()
	{
		return skills;
	}

	/// <summary>
	/// Appends one level string per pooled skill in ID order, using "0" for unowned skills, with no
	/// separator. Example: skills A, B, C where A is owned at level 3 and C at level 12 gives
	/// "3012". A level of 10 or more adds two characters.
	/// </summary>
	public string getAllSkillLevels()
	{
		string skillLevels = string.Empty;
		int ownedIndex;
		foreach (SkillMetaData smd in skills)
		{
			// A linear search of the owned list for every pooled skill.
			ownedIndex = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills.FindIndex((SkillMetaData.ProgressData sk) => sk.id == smd.ID);
			skillLevels = ((ownedIndex < 0) ? (skillLevels + "0") : (skillLevels + Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills[ownedIndex].level.ToString()));
		}
		return skillLevels;
	}

	/// <summary>
	/// Returns a new list on each call, so callers can change it without touching the pool.
	/// </summary>
	public List<SkillMetaData> GetAllSkills(SkillMetaData.Genre genre)
	{
		return skills.FindAll((SkillMetaData sk) => sk.SkillGenre == genre);
	}

	/// <summary>
	/// Returns a count rather than a list: the number of skills of this genre, valid for the hero
	/// and element, that appear in the save's owned skills.
	/// </summary>
	public int GetAllSkills(SkillMetaData.Genre genre, int heroID, ElementType elem)
	{
		List<SkillMetaData> tempList = skills.FindAll((SkillMetaData sk) => sk.SkillGenre == genre && sk.IsValidForHero(heroID, elem));
		int ownedCount = 0;
		for (int i = 0; i < tempList.Count; i++)
		{
			// The lambda captures i, but FindIndex runs at once, so it reads the current value of
			// i.
			if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills.FindIndex((SkillMetaData.ProgressData sk) => sk.id == tempList[i].ID) >= 0)
			{
				ownedCount++;
			}
		}
		return ownedCount;
	}

	public List<SkillMetaData> GetSkills(Predicate<SkillMetaData> match)
	{
		return skills.FindAll(match);
	}

	public SkillMetaData GetSkill(Predicate<SkillMetaData> match)
	{
		// Find returns null when nothing matches.
		return skills.Find(match);
	}

	public SkillMetaData GetSkill(string id)
	{
		return skills.Find((SkillMetaData s) => s.ID == id);
	}

	/// <summary>
	/// Instantiates from a Clone of the pooled entry rather than from the entry itself. Returns
	/// null for an unknown ID or a hidden ID.
	/// </summary>
	public SkillLogic GetSkillLogicInstance(string id, Transform parent, int level = 1)
	{
		SkillMetaData skill = GetSkill(id);
		if (skill != null)
		{
			SkillMetaData skillMetaData = skill.Clone();
			return skillMetaData.InstantiateSkillLogic(parent, level);
		}
		return null;
	}

	public bool CompareSkillIdWithCondition(string skillId, Predicate<SkillMetaData> condition)
	{
		// An unknown ID returns false without calling the condition.
		int skillIndex = skills.FindIndex((SkillMetaData s) => s.ID == skillId);
		if (skillIndex > -1)
		{
			return condition(skills[skillIndex]);
		}
		return false;
	}

	private void debugShowAllSkills()
	{
		// Runs only when both the test-skill-text flag and the high test log level are on.
		if (!Singleton<GlobalGameController>.Instance.m_initData.testSkillTextData || !DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TEST, DebugLogUtility.Degree.HIGH))
		{
			return;
		}
		int count = skills.Count;
		int ballModifierCount = skills.FindAll((SkillMetaData smd) => smd.SkillGenre == SkillMetaData.Genre.ballModifier).Count;
		int ultimateCount = skills.FindAll((SkillMetaData smd) => smd.SkillGenre == SkillMetaData.Genre.ultimate).Count;
		int passiveCount = skills.FindAll((SkillMetaData smd) => smd.SkillGenre == SkillMetaData.Genre.passive).Count;
		int normalCount = skills.FindAll((SkillMetaData smd) => smd.SkillRarity == SkillMetaData.Rarity.normal).Count;
		int epicCount = skills.FindAll((SkillMetaData smd) => smd.SkillRarity == SkillMetaData.Rarity.epic).Count;
		int legendaryCount = skills.FindAll((SkillMetaData smd) => smd.SkillRarity == SkillMetaData.Rarity.legendary).Count;
		Debug.LogFormat("<color=red>[Skill Pool]</color>: Total Skills:{0},BallMods:{1},Ultimates:{2},Passives:{3},Normals:{4},Epics:{5},Legendaries:{6}", count, ballModifierCount, ultimateCount, passiveCount, normalCount, epicCount, legendaryCount);
		// Walks the raw database, so hidden skills are checked too. Only ballModifier and ultimate
		// genres are compared with the hero table.
		foreach (SkillMetaData.SerializedData skillDatum in database.skillData)
		{
			if ((skillDatum.genre == SkillMetaData.Genre.ballModifier || skillDatum.genre == SkillMetaData.Genre.ultimate) && skillDatum.element != heroElementCheck(skillDatum.heroId))
			{
				Debug.LogFormat("<color=red>[Skill Pool]</color>: The skill: {0} has element type: {1}, but its hero has element type: {2}", skillDatum.id, skillDatum.element, heroElementCheck(skillDatum.heroId));
			}
		}
		// Reserves about 500 characters per skill.
		StringBuilder stringBuilder = new StringBuilder(skills.Count * 50 * 10);
		foreach (SkillMetaData skill in skills)
		{
			string displayName = skill.DisplayName;
			if (string.IsNullOrEmpty(displayName))
			{
				Debug.LogErrorFormat("Skil {0} has invalid display name", skill.ID);
			}
			// Levels run from 1 to MaxLevel inclusive, matching the 1-based level used by
			// Description.
			for (int i = 1; i <= skill.MaxLevel; i++)
			{
				string description = skill.Description(i);
				if (string.IsNullOrEmpty(description))
				{
					Debug.LogErrorFormat("Skil {0} has invalid description at level {1}", skill.ID, i);
				}
				stringBuilder.AppendFormat("Skill {0} lvl {1} -> {2}\n", skill.DisplayName, i, skill.Description(i));
			}
			stringBuilder.AppendLine();
		}
		Debug.Log(stringBuilder.ToString());
	}

	/// <summary>
	/// A fixed table of two hero IDs per element. For example, 10005 maps to Fire. Any other ID
	/// gives None.
	/// </summary>
	private ElementType heroElementCheck(int id)
	{
		if (id == 10001 || id == 10005)
		{
			return ElementType.Fire;
		}
		if (id == 10002 || id == 10007)
		{
			return ElementType.Water;
		}
		if (id == 10003 || id == 10006)
		{
			return ElementType.Electricity;
		}
		if (id == 10004 || id == 10008)
		{
			return ElementType.Nature;
		}
		return ElementType.None;
	}
}
