/*
 * Models a playable hero by combining its static definition, its per-player progress and the
 * values derived from both. LoadData builds the attribute map from a HeroData definition.
 * InitFromMetaData then attaches the saved HeroMetaData, which tier, costume and solo badges are
 * read from and written to, and restores XP and the four equipped skill slots. Leveling runs
 * through the CurXP setter, which raises the static XP and level-up events and recalculates the
 * three high-level attributes that the nested attributes derive from. Static helpers give evolve
 * costs, tier buffs and stone caps, and Rating folds skills, star, tier, stats and costume into
 * one battle power number.
 */
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZombieRollerz;

public class Hero: Character , ILevelable
{
	/// <summary>
	/// A negative value marks a borrowed hero; IsBorrowed and AbsoluteID both read it that way.
	/// </summary>
	protected int id;
    protected HeroData baseData;
    /// <summary>
    /// Saved per-player state. Tier, CostumeId and the solo badge methods go through it, and
    /// several of them do nothing or return defaults while it is null.
    /// </summary>
    public HeroMetaData metaData;
    protected string ballName;
    public int uses;
    public int kills;
    public int skillUses;
    public int deaths;
    /// <summary>
    /// Kept in step with metaData.didReceiveSkillPointFromBadge by setSkillPointFromBadge.
    /// </summary>
    public bool didReceiveSkillPointFromBadge = false;
    /// <summary>
    /// Four fixed slots: 0 ball modifier, 1 ultimate, 2 and 3 passives, as EquipSkill assigns them.
    /// </summary>
    private HeroSkilData[] equippedSkills;
    /// <summary>
    /// Reused buffer handed out by GetPassiveSkills.
    /// </summary>
    private HeroSkilData[] passiveSkills;
    private int curXP;
    private Sprite hero_icon;
    private Sprite dialo_icon;
    private Sprite soloBadge_icon;

    /// <summary>
    /// Weights used by Rating and RatingChangeAfterEvolve: one per unit of skill power, one per
    /// tier, and one per point of high-level stat.
    /// </summary>
    private const int BASE_BATTLEPOWER_SKILL = 100;
    private const int BASE_BATTLEPOWER_TIER = 50;
    private const float BASE_BATTLEPOWER_STAT = 0.7f;

    public bool available = true;

    public PowerupMetaData powerupData = new PowerupMetaData(PowerUp.Genre.none);

    public string ownerId = string.Empty;

    /// <summary>
    /// Static, so subscribers hear about every hero. These are raised only by the CurXP setter.
    /// </summary>
    public static event Action<Hero, int> OnHeroAddXp;
    public static event Action<Hero, int> OnHeroLevelup;
    public static event Action<Hero, int> OnHeroEvolved;

    public Hero(string _name)
    {
        name = _name;
        attributeMap = new Dictionary<CharacterAttributeName, CustomAttribute>();
        // All four slots start empty.
        equippedSkills = new HeroSkilData[] { HeroSkilData.None, HeroSkilData.None, HeroSkilData.None, HeroSkilData.None };
    }	

    public HeroSkilData[] Skills
    {
        get { return equippedSkills; }
    }

    /// <summary>
    /// Return the level of the specific skill owned by this hero
    /// </summary>
    public int GetrEquippedSkillLevel(string skillId)
    {
        // Returns the level from the first slot whose id matches, or 0 when no slot holds the
        // skill.
        for (int i = 0; i < equippedSkills.Length; i++)
        {
            if (equippedSkills[i].id == skillId)
            {
                return equippedSkills[i].level;
            }
        }
        return 0;
    }

    /// <summary>
    /// Equip a skill to this hero
    /// </summary>
    /// <param name="skillId"> id of the skill to be equipped</param>
    /// <param name="genre"> skill genre </param>
    /// <param name="index"> skill index, which spot the skill will be put at, default = 0 </param>
    /// <param name="level"> skill level</param>
    public void EquipSkill(string skillId, SkillMetaData.Genre genre,int index, int level)
    {
        // Unequip this skill from every other hero before
        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
        {
            // Borrowed heroes are skipped, so only the player's own heroes lose the skill. The
            // loop also reaches this hero when it is in the inventory, so a skill ends up in at
            // most one slot among owned heroes.
            if (hero.IsBorrowed)
            {
                continue;
            }
            hero.UnequipSkill(skillId);
        }

        // Normalize the index first
        if (genre == SkillMetaData.Genre.ballModifier)
        {
            index = 0;
        }
        else if (genre == SkillMetaData.Genre.ultimate)
        {
            index = 1;
        }
        else if (genre == SkillMetaData.Genre.passive)
        {
            index = Mathf.Clamp(index, 2, 3);
        }

        // Writes into the slot directly. For a genre not listed above, an index outside 0..3
        // throws IndexOutOfRangeException.
        Skills[index].id = skillId;
        Skills[index].level = level;
    }
    public void EquipSkill(SkillMetaData metaData, int index, int level)
    {
        // Unpacks the metadata's ID and genre into the main overload.
        EquipSkill(metaData.ID, metaData.SkillGenre, index, level);
    }

    /// <summary>
    /// If the skill with skillId is equipped by this hero, then update its level if the input level is higher
    /// </summary>
    public void CompareSkillWithEquippedSkills(string skillId, int skillLevel)
    {
        // Only ever raises a level. A lower or equal level, or a skill that is not equipped,
        // leaves the slots untouched.
        for (int i = 0; i < equippedSkills.Length; i++)
        {
            if (equippedSkills[i].id == skillId && equippedSkills[i].level < skillLevel)
            {
                equippedSkills[i].level = skillLevel;
            }
        }
    }

    /// <summary>
    /// Unequip a skill from this hero
    /// </summary>
    public void UnequipSkill(string skillId)
    {
        // Clears every slot holding the id, not just the first.
        for (int i = 0; i < Skills.Length; i++)
        {
            if (string.Equals(skillId, Skills[i].id))
            {
                Skills[i].id = string.Empty;
                Skills[i].level = 0;
            }
        }
    }

    /// <summary>
    /// Unequip a skill if it's being owned by this hero
    /// </summary>
    public void UnequipSkill(HeroSkilData skillData)
    {
        // Matches by id only; the level carried in skillData is ignored.
        for (int i = 0; i < Skills.Length; i++)
        {
            if (string.Equals(skillData.id, Skills[i].id))
            {
                Skills[i].id = string.Empty;
                Skills[i].level = 0;
            }
        }
    }

    /// <summary>
    /// Unequip all skills this hero hold
    /// </summary>
    public void ResetSkill()
    {
		// Replaces the array instead of clearing its slots, so an array obtained earlier through
		// Skills still holds the old entries.
		equippedSkills = new HeroSkilData[] { HeroSkilData.None, HeroSkilData.None, HeroSkilData.None, HeroSkilData.None };
		if (metaData != null)
		{
			// Four null entries, which InitFromMetaData reads back as empty slots.
			metaData.skills = new string[4];
		}
    }

    /// <summary>
    /// Returns slot 0. If reading the array throws, it logs (when high-degree gameplay logging is
    /// enabled) and returns HeroSkilData.None.
    /// </summary>
    public HeroSkilData GetBallModifierSkill()
    {
        try
        {
            return Skills[0];
        }
        catch (Exception)
        {
			if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
			{
	            Debug.LogErrorFormat("Failed to find the skills array of hero {0}", id);
			}
            return HeroSkilData.None;
        }
    }

    /// <summary>
    /// Same as GetBallModifierSkill, but for slot 1, the ultimate.
    /// </summary>
    public HeroSkilData GetUltimateSkill()
    {
        try
        {
            return Skills[1];
        }
        catch (Exception)
        {
			if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
			{
            	Debug.LogErrorFormat("Failed to find the skills array of hero {0}", id);
			}
            return HeroSkilData.None;
        }
    }

    /// <summary>
    /// Copies slots 2 and 3 into one cached two-element array, so every caller gets the same array
    /// and a later call overwrites what an earlier caller holds. On failure it returns the buffer
    /// as far as it was filled.
    /// </summary>
    public HeroSkilData[] GetPassiveSkills()
    {
        if(passiveSkills == null)
        {
            passiveSkills = new HeroSkilData[2];
        }
        try
        {
            passiveSkills[0] = Skills[2];
            passiveSkills[1] = Skills[3];
            return passiveSkills;
        }
        catch (Exception)
        {
			if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
			{
            	Debug.LogErrorFormat("Failed to find the skills array of hero {0}", id);
			}
			return passiveSkills;
        }
    }
    
	#region	ILevelable
    /// <summary>
    /// Return the id of this hero
    /// </summary>
    public int ID
    {
		get { return id; }
    }
    /// <summary>
    /// Return the battle power of this hero
    /// </summary>
	public int Rating
	{
            get
            {
                // Battle power = int(sqrt(skill sum) × sqrt(star) × 100 + Tier × 50 + high-level
                // stats × 0.7) + costume power. Each equipped skill adds its level, and levels
                // above 5 count twice, so levels 4 and 6 give 4 + 12 = 16. With star 1, Tier 2,
                // stats 10 + 20 + 30 and no costume: 4 × 1 × 100 + 100 + 42 = 542.
                float skillPowerSum = 0f;
                for (int i = 0; i < equippedSkills.Length; i++)
                {
                        if (!string.IsNullOrEmpty(equippedSkills[i].id))
                        {
                                int skillLevel = equippedSkills[i].level;
                                skillPowerSum += skillLevel;
                                if (skillLevel > 5)
                                {
                                        skillPowerSum += skillLevel;
                                }
                        }
                }

                int bonusAtk3 = GetAttribute(CharacterAttributeName.HighLevelHealth).CurrentIntValue;
                int bonusAtk1 = GetAttribute(CharacterAttributeName.HighLevelAttack).CurrentIntValue;
                int bonusAtk2 = GetAttribute(CharacterAttributeName.HighLevelMagic).CurrentIntValue;

                int costumeBattlePower = 0;
                if (!String.IsNullOrEmpty(CostumeId))
                {
                    // Looks the costume item up by id; an id with no matching costume adds
                    // nothing.
                    Costume c = (Costume)Singleton<ItemPool>.Instance.items.Find(itm => (itm is Costume) && itm.ItemId == CostumeId);
                    if (c != null)
                    {
                        costumeBattlePower = c.battlePower;
                    }
                }
                float battlePower = (int)(Mathf.Sqrt(skillPowerSum) * Mathf.Sqrt(star) * BASE_BATTLEPOWER_SKILL + Tier * BASE_BATTLEPOWER_TIER + (bonusAtk1 + bonusAtk2 + bonusAtk3) * BASE_BATTLEPOWER_STAT) + costumeBattlePower;
                return (int)battlePower;
            }
	}

    /// <summary>
    /// Estimates the battle power gained by evolving one tier: the rise in cumulative tier buff,
    /// times 3, weighted by 0.7, plus the fixed 50 per tier. From Tier 1: buffs 24 − 4 = 20, × 3 =
    /// 60, × 0.7 = 42, + 50 = 92.
    /// </summary>
    public int RatingChangeAfterEvolve()
    {
        int ratingAfterEvolve = AllBonusBuffFromTier(Tier + 1);
        int ratingCurrent = AllBonusBuffFromTier(Tier);
        int dif = ratingAfterEvolve - ratingCurrent;
        dif *= 3;
        int difBP = (Mathf.RoundToInt(dif * BASE_BATTLEPOWER_STAT) + BASE_BATTLEPOWER_TIER);
        return difBP;
    }

	/// Is this hero available to use ?
	public bool IsAvailable
	{
		// Backed by the public available field, which Clone copies.
		get { return available; }
	}
	#endregion

    public int AbsoluteID
    {
        // Gives the positive id for borrowed heroes, whose id is negative.
        get { return Mathf.Abs(id); }
    }

    public string CostumeId
    {
        get
        {
            // Without metaData the getter returns empty and the setter discards the value, so a
            // costume id assigned before metaData is attached does not persist.
            if (metaData != null)
            {
                return metaData.costumeId;
            }
            return string.Empty;
        }
        set
        {
            if (metaData != null)
            {
                metaData.costumeId = value;
            }
        }
    }

    public Costume Costume
    {
        get
        {
            // With no costume id, the first pool costume whose HeroId matches this hero is adopted
            // and stored back through CostumeId.
            if (string.IsNullOrEmpty(CostumeId))
            {
                // Try to set the default costume when we don't have one
                int indx = Singleton<ItemPool>.Instance.items.FindIndex(itm => itm.Type == ItemType.costume && (((Costume)itm).HeroId == id));
                if (indx > -1)
                {
                    CostumeId = Singleton<ItemPool>.Instance.items[indx].ItemId;
                }
            }

            // Returns null when no costume item carries the id.
            int costumeIndex = Singleton<ItemPool>.Instance.items.FindIndex(itm => itm.Type == ItemType.costume && itm.ItemId == CostumeId);
            if (costumeIndex > -1)
            {
                return (Costume)Singleton<ItemPool>.Instance.items[costumeIndex];
            }
            return null;
        }
    }

    public int CostumeNoticeDots
    {
        get
        {
            int dots = 0;
            // Counts this hero's costumes that are still locked and whose unlock condition is now
            // met, leaving out those with an always-succeeding condition.
            foreach (Costume c in Singleton<ItemPool>.Instance.CostumeList)
            {
                // We only bother with effective costumes
                if (c.HeroId == ID && c.IsUnlocked == false && c.condition.MeetCondition() && c.condition is Condition_AlwaysSuccess == false)
                {
                    dots ++;
                }
            }
            return dots;
        }
    }

    public HeroData BaseData
    {
        get { return baseData; }
    }

    public string BallName
    {
		get
		{
			string finalBallName = ballName;
			// While the Halloween event is active, every hero reports the same ball name. The
			// stored name is left as it is and comes back once the event ends.
			if (Halloween.IsActivated)
			{
				finalBallName = "halloween";
			}
			return finalBallName;
		}
        set
        {
			ballName = value;
        }
    }

    public override GameObject GetPrefab()
    {
		// Loads from a Resources path given by the definition, so LoadData must have run first. A
		// missing asset, or one that is not a GameObject, yields null.
		return Resources.Load(baseData.prefab) as GameObject;
    }

    public override Sprite Icon
    {
        get
        {
            // A costume that overrides the icon takes precedence over the cached hero icon and
            // leaves that cache untouched.
            if(Costume != null && Costume.doOverrideHeroIcon)
            {
                return Costume.OverrideHeroIcon;
            }

			if(hero_icon != null)
			{
				return hero_icon;
			}

			// Cached after the first load. ClearIcon unloads it, so the next access loads it
			// again.
			hero_icon = Resources.Load<Sprite>("Sprites/" + baseData.icon);
			return hero_icon;
        }
    }

	public virtual Sprite DialogIcon
	{
        get
        {
			if (dialo_icon != null)
            {
                return dialo_icon;
            }

			dialo_icon = Resources.Load<Sprite>("Sprites/" + baseData.dialog_icon);
			return dialo_icon;
        }
    }

    public Sprite BallIcon
    {
        get
        {
			return null;
        }
    }

    public Sprite SkillIcon
    {
        get
        {
			return null;
        }
    }

    public Sprite PassiveIcon
    {
        get
        {
			return null;
        }
    }

    public Sprite SoloBadgeIcon
    {
        get
        {
			// Loaded lazily on first access and kept until ClearIcon.
			if(soloBadge_icon == null)
			{
				soloBadge_icon = Resources.Load<Sprite>("Sprites/" + baseData.soloBadgeIcon);
			}
			return soloBadge_icon;
        }
    }


	/// <summary>
	/// Unloads the three cached sprites and drops the references, so Icon, DialogIcon and
	/// SoloBadgeIcon reload them on their next use.
	/// </summary>
	public void ClearIcon()
	{
		if(hero_icon != null)
		{
			Resources.UnloadAsset(hero_icon);
		}
		if(dialo_icon != null)
		{
			Resources.UnloadAsset(dialo_icon);
		}
		if(soloBadge_icon != null)
		{
			Resources.UnloadAsset(soloBadge_icon);
		}
		hero_icon = dialo_icon = soloBadge_icon = null;
	}

    /// <summary>
    /// Create a clone of this hero
    /// </summary>
    public Hero Clone()
    {
        // The copy gets only the definition and availability. MetaData, XP, skills, counters and
        // owner are not carried over, so its Tier reads 0 until metaData is attached.
        Hero clone = new Hero(name);
        clone.LoadData(baseData);
        clone.available = this.available;
        return clone;
    }

    /// <summary>
    /// Is this a borrowed hero?
    /// </summary>
    public bool IsBorrowed
    {
        get
        {
            return id < 0;
        }
    }

    /// <summary>
    /// Cached references filled on first access by the matching properties below.
    /// </summary>
    CustomAttribute attr_high_health;
    CustomAttribute attr_high_attack;
    CustomAttribute attr_high_magic;
    /// <summary>
    /// Return High Attribute 1: Health 
    /// </summary>
    public CustomAttribute Attribute_HighLevelHealth
    {
        get 
        {
            // Fetched lazily. Before LoadData the lookup yields null, and because the check is on
            // null it is retried on the next access.
            if(attr_high_health == null)
            {
                attr_high_health = GetAttribute(CharacterAttributeName.HighLevelHealth);
            }
            return attr_high_health; 
        }
    }
    /// <summary>
    /// Return High Attribute 2: Attack Damage 
    /// </summary>
    public CustomAttribute Attribute_HighLevelAttack
    {
        get 
        {
            if(attr_high_attack == null)
            {
                attr_high_attack = GetAttribute(CharacterAttributeName.HighLevelAttack);
            }
            return attr_high_attack; 
        }
    }
    /// <summary>
    /// Return High Attribute 3: Magic Damage 
    /// </summary>
    public CustomAttribute Attribute_HighLevelMagic
    {
        get 
        {
            if(attr_high_magic == null)
            {
                attr_high_magic = GetAttribute(CharacterAttributeName.HighLevelMagic);
            }
            return attr_high_magic; 
        }
    }

    CustomAttribute atttribute_Damgae;
	/// <summary>
	/// Damage Multiplier Attribute.
	/// </summary>
    public CustomAttribute Attribute_Damage
    {
        get 
        {
            if(atttribute_Damgae == null)
            {
                // Maps to the Attack attribute, not to the separate Damage attribute.
                atttribute_Damgae = GetAttribute(CharacterAttributeName.Attack);
            }
            return atttribute_Damgae; 
        }
    }

    CustomAttribute attribute_ElementAttack;
	/// <summary>
	/// Element Damage Multiplier Attribute.
	/// </summary>
    public CustomAttribute Attribute_ElementDamage
    {
        get 
        {
            if(attribute_ElementAttack == null)
            {
                attribute_ElementAttack = GetAttribute(CharacterAttributeName.ElementAttack);
            }
            return attribute_ElementAttack; 
        }
    }

    CustomAttribute attribute_CritChance;
	/// <summary>
	/// Attribute of crit chance multiplier
	/// </summary>
    public CustomAttribute Attribute_CritChance
    {
        get 
        {
            if(attribute_CritChance == null)
            {
                attribute_CritChance = GetAttribute(CharacterAttributeName.CritChance);
            }
            return attribute_CritChance; 
        }
    }

    CustomAttribute attribute_CritDamage;
    /// <summary>
    /// Attribute of crit Damage multiplier
    /// </summary>
    public CustomAttribute Attribute_CritDamage
    {
        get 
        {
            if(attribute_CritDamage == null)
            {
                attribute_CritDamage = GetAttribute(CharacterAttributeName.CritDamage);
            }
            return attribute_CritDamage; 
        }
    }

    CustomAttribute atttribute_EnergyRefill;
	/// <summary>
	/// Speed multiplier of energy refill.
	/// </summary>
    public CustomAttribute Attribute_EnergyRefill
    {
        get
        {
            if(atttribute_EnergyRefill == null)
            {
                atttribute_EnergyRefill = GetAttribute(CharacterAttributeName.EnergyRefillSpeed);
            }
            return atttribute_EnergyRefill;
        }
    }

    public static int NextLevelXP(int nextLevel)
    {
        // Total XP needed to reach the given level; Level compares CurXP against this.
        return HeroXpRequirement.GetTotalXpAtLevel(nextLevel);
    }

    public static int CurrentToNextLevelXP(int nextLevel)
    {
        return HeroXpRequirement.GetXpToLevel(nextLevel);
    }

    /// <summary>
    /// Soul stones needed to evolve into nextTier: 7 for tier 1, then a triangular number times
    /// HERO_EVOLVE_SOULDSTONE_PARAM for tiers 2 and 3 (3 × param and 6 × param). Tiers 4 and 5 need
    /// a fixed 72 and 96, and any higher tier 120. Tier 0 gives 0.
    /// </summary>
    public static int NextTierSoulStone(int nextTier)
    {
        if(nextTier == 1)
        {
            return 7;
        }

        if(nextTier > 5)
        {
            return 10 * 12;
        }
        
        if(nextTier == 5)
        {
            return 8 * 12;
        }

        if(nextTier == 4)
        {
            return 6 * 12;
        }

        // (1 + n) × n is always even, so the halving is exact before the multiply.
        return (1 + nextTier) * nextTier / 2 * Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.HERO_EVOLVE_SOULDSTONE_PARAM;
    }

    public static int NextTierCoins(int nextTier)
    {
        // Coins grow with the square of the tier times HERO_EVOLVE_COIN_PARAM. Tier 1 is halved
        // with integer division, so with a param of 5 it costs 2 rather than 5.
        int coins = nextTier * nextTier * Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.HERO_EVOLVE_COIN_PARAM;
        if(nextTier == 1)
        {
            coins = coins / 2;
        }
        return coins;
    }

    /// <summary>
    /// Buff added by a single tier: 0 at or below 0, then 4 and 20 for tiers 1 and 2. Tiers 3–4 add
    /// 48, tiers 5–6 add 64, and every tier from 7 up adds 72.
    /// </summary>
    public static int BonusBuffOfOneTier(int tier)
    {
        if (tier <= 0)
        {
            return 0;
        }

        if (tier == 1)
        {
            return 4;
        }

        if (tier == 2)
        {
            return 20;
        }

        if (tier < 5)
        {
            return 48;
        }

        if (tier < 7)
        {
            return 64;
        }

        return 72;
    }

    /// <summary>
    /// Cumulative buff for tiers 1 through tier, so tier 3 gives 4 + 20 + 48 = 72. Zero or negative
    /// tiers sum to 0.
    /// </summary>
    public static int AllBonusBuffFromTier(int tier)
    {
        int buffs = 0;
        for (int i = 1; i <= tier; i++)
        {
            buffs += BonusBuffOfOneTier(i);
        }
        return buffs;
    }

    public bool HasFinishedSoloLevel(int levelId)
    {
        // Requires metaData to be attached.
        for (int i = 0; i < metaData.completedSoloLevels.Count; i++)
        {
            if (metaData.completedSoloLevels[i] == levelId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Records a completed solo level once and returns true only for a new one. Every
    /// HERO_BADGESPERSKILLPOINT-th completion flags a skill point; with a setting of 5, the 5th and
    /// 10th set it. This method only ever sets the flag to true.
    /// </summary>
    public bool FinishSololevel(int levelId)
    {
        if(!metaData.completedSoloLevels.Contains(levelId))
        {
  			metaData.completedSoloLevels.Add(levelId);
            if(metaData.completedSoloLevels.Count % Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.HERO_BADGESPERSKILLPOINT == 0)
            {
                setSkillPointFromBadge(true);
            }
            return true;
        }
        return false;
    }

    public void ClearSoloProgress()
    {
		// Leaves didReceiveSkillPointFromBadge as it is.
		metaData.completedSoloLevels.Clear();
    }

    public void setSkillPointFromBadge(bool toggle)
    {
        // Keeps the field and the metaData copy in step; metaData must be attached.
        didReceiveSkillPointFromBadge = toggle;
        metaData.didReceiveSkillPointFromBadge = toggle;
    }

    public int FinishedSoloLevelAmount
    {
		get
		{
			if(metaData == null || metaData.completedSoloLevels == null)
			{
				return 0;
			}
        	return metaData.completedSoloLevels.Count;
		}
    }
    
    /// <summary>
    /// Creates an attribute with a base value and per-level growth, and registers it under the
    /// index's attribute name. Dictionary.Add throws on a repeated name, so each attribute can be
    /// set only once per hero.
    /// </summary>
    CustomAttribute SetAttribute(int index, float _base, float growth = 1)
    {        
        CharacterAttributeName name = (CharacterAttributeName)index;           
        CustomHeroAttribute attribute = new CustomHeroAttribute();
        attribute.hero = this;    
        attribute.BaseValue = _base;       
        attribute.growth = growth;        
        attributeMap.Add(name, attribute);
        return attribute;
    }

    /// <summary>
    /// Creates an attribute whose value derives from a high-level attribute through the given
    /// conversion function.
    /// </summary>
    CustomAttribute SetAttribute(int index, float _base, CustomAttribute highLevelAttribute, Func<float, float> highLevelAttributeAlgorithm)
    {        
        CharacterAttributeName name = (CharacterAttributeName)index;           
        CustomHeroAttribute attribute = new CustomHeroAttribute();
        attribute.hero = this;    
        attribute.BaseValue = _base;        

        attribute.highLevelAttribute = highLevelAttribute;
        attribute.highLevelAttributeAlgorithm = highLevelAttributeAlgorithm;

        attributeMap.Add(name, attribute);
        return attribute;
    }

    /// <summary>
    /// Shared scratch field for TryGetValue. GetAttribute returns null for any attribute that was
    /// never set.
    /// </summary>
    CustomAttribute tempAttribute;
    public override CustomAttribute GetAttribute (int attributeID)
    {
        CharacterAttributeName tempName = (CharacterAttributeName)attributeID;            

        attributeMap.TryGetValue(tempName, out tempAttribute);
        return tempAttribute;
    }
	/// <summary>
	/// Load hero characters from json data file
	/// </summary>
    public override void LoadData(CharacterData _data)
    {
        // A null definition leaves the hero unchanged. A definition that is not HeroData makes the
        // cast throw, and because SetAttribute uses Add, a second load on the same hero throws.
        if(_data == null) return;

        HeroData data = (HeroData)_data;
        baseData = data;

        name = baseData.name;
        id = baseData.id; 
        element = baseElement = baseData.Element;
        star = baseData.star;   

        // ==================================================     
        // Attributes
        // =================================================    

        // High level attributes
        CustomHeroAttribute attrHighLvl_Health = (CustomHeroAttribute)SetAttribute((int)CharacterAttributeName.HighLevelHealth, (float)baseData.BaseHighLvlHealth, baseData.HealthGrowth);
        CustomHeroAttribute attrHighLvl_Attack = (CustomHeroAttribute)SetAttribute((int)CharacterAttributeName.HighLevelAttack, (float)baseData.BaseHighLvlAttack, baseData.AttackGrowth);
        CustomHeroAttribute attrHighLvl_Magic = (CustomHeroAttribute)SetAttribute((int)CharacterAttributeName.HighLevelMagic, (float)baseData.BaseHighLvlMagic, baseData.MagicGrowth);

        // Flagged as high-level and given a per-solo-badge modifier from the definition. The CurXP
        // setter recalculates these whenever XP changes below max level.
        attrHighLvl_Health.highLevel = true;
        attrHighLvl_Attack.highLevel = true;
        attrHighLvl_Magic.highLevel = true;

        attrHighLvl_Health.modifierPerSoloBadge = baseData.HealthModPerSoloBadge;
        attrHighLvl_Attack.modifierPerSoloBadge = baseData.AttackModPerSoloBadge;
        attrHighLvl_Magic.modifierPerSoloBadge = baseData.MagicModPerSoloBadge;

        // Normal (nested) attributes
        SetAttribute((int)CharacterAttributeName.Health, 80f, 
        attrHighLvl_Health, Character.HighLevelAttributeToHealth);
        // Each normal attribute starts from a fixed base (Health 80, Attack 20, ElementAttack 20,
        // the rest 0) and is fed by one high-level attribute. High-level health feeds Health and
        // Defense; high-level attack feeds Attack and both crit stats; high-level magic feeds
        // energy refill, element attack and skill cooldown.
        SetAttribute((int)CharacterAttributeName.Attack, 20f,
        attrHighLvl_Attack, Character.HighLevelAttributeToAttack);
        SetAttribute((int)CharacterAttributeName.Defense, 0f,
        attrHighLvl_Health, Character.HighLevelAttributeToDefense);
        
        SetAttribute((int)CharacterAttributeName.CritChance, 0f,
        attrHighLvl_Attack, Character.HighLevelAttributeToCritChance);
        SetAttribute((int)CharacterAttributeName.CritDamage, 0f,
        attrHighLvl_Attack, Character.HighLevelAttributeToCritDamage);
        SetAttribute((int)CharacterAttributeName.EnergyRefillSpeed, 0f,
        attrHighLvl_Magic, Character.HighLevelAttributeToEnergyRefillSpeed);
        SetAttribute((int)CharacterAttributeName.ElementAttack, 20f,
        attrHighLvl_Magic, Character.HighLevelAttributeToElementAttack);
        SetAttribute((int)CharacterAttributeName.SkillCooldownReduction, 0f,
        attrHighLvl_Magic, Character.HighLevelAttributeToSkillCooldown);
       
        // These four have no high-level source and use a growth of 1.
        SetAttribute((int)CharacterAttributeName.Damage, 0f, 1);
        
        SetAttribute((int)CharacterAttributeName.BallCooldownReduction, 0f, 1);
        
        SetAttribute((int)CharacterAttributeName.AttackInterval, 0f, 1);
        
        SetAttribute((int)CharacterAttributeName.AttackRange, 0f, 1);

		ballName = baseData.defaultBall;
        // Stored only if metaData is already attached, since the CostumeId setter writes through
        // it.
        CostumeId = "costume_" + CustomMethods.KeepAlphabeticalAndTransToLower(name) + "_default";
    }

	/// <summary>
	/// Initialize from a hero metadata
	/// </summary>
	/// <param name="meta">Metadata.</param>
    public void InitFromMetaData(HeroMetaData meta)
    {
        // Attached first so that Tier, MaxLevel and Level read the saved tier while the CurXP
        // setter runs. LoadData must run before this, because below max level that setter
        // recalculates the high-level attributes LoadData creates.
        metaData = meta;
        id = meta.id;
        CurXP = meta.currentXP;
        // Writes the same tier back, clamped to 0..MaxTier.
        SetTier(meta.tier);

        kills = meta.kills;
        uses = meta.uses;
        skillUses = meta.skillUses;
        deaths = meta.deaths;
        didReceiveSkillPointFromBadge = meta.didReceiveSkillPointFromBadge;
        ownerId = meta.ownerId;

        // meta.skills may hold up to four entries, one per slot. Null or empty strings become
        // empty slots, and any other string is parsed in place into its slot.
        for (int i = 0; i < meta.skills.Length; i++)
        {
            if (string.IsNullOrEmpty(meta.skills[i]))
            {
                equippedSkills[i] = HeroSkilData.None;
            }
            else
            {
                equippedSkills[i].LoadFromStringData(meta.skills[i]);
            }
        }
    }
    
    /// <summary>
    /// Instantiates the definition's prefab at the origin with the prefab's own rotation, assigns
    /// it to gameObject, and passes this hero to each component on that root object implementing
    /// IAttributeContainerReference&lt;Character&gt;. If the prefab cannot be loaded, the current
    /// gameObject is returned unchanged.
    /// </summary>
    public GameObject InstantiateGameObject()
    {
        GameObject original = GetPrefab();
        if(original != null)
        {
			// By default, prefab rotation is different (e.g. rotate X by 90). 
			// This will help us make sure that we get the right rotation.
			gameObject = UnityEngine.Object.Instantiate(original, Vector3.zero, original.transform.rotation) as GameObject;
            ExecuteEvents.Execute<IAttributeContainerReference<Character>>(gameObject, null, (x,y) => x.SetClassInstance(this));
        }

        original = null;
        return gameObject;
    }

    public string Tooltip_HighLevelHealth
    {
        get 
        {
            // Fills the health template with current Health and the damage reduction percent from
            // Defense; a damage multiplier of 0.75 shows as 25.
            int value = GetAttribute(CharacterAttributeName.Health).CurrentIntValue;

            float skillResponsibleDef = GetAttribute(CharacterAttributeName.Defense).CurrentIntValue;
            float damageReceive = 1 - DamageCalculator.DamageMultiplierWithDefense(skillResponsibleDef);
            
            string s = string.Format(Singleton<TextDatabase>.Instance.uielementData.t_highLvlHealth, value, damageReceive * 100);
            return s;
        }
    }

    public string Tooltip_HighLevelAttack
    {
        get 
        {
           // Fills the attack template with Attack, followed by the crit chance and crit damage
           // values scaled to percentages.
           int value = GetAttribute(CharacterAttributeName.Attack).CurrentIntValue;
 
           float atkSpd =  GetAttribute(CharacterAttributeName.CritChance).CurrentValue;
           float critChance = GetAttribute(CharacterAttributeName.CritDamage).CurrentValue;

           string s = string.Format(Singleton<TextDatabase>.Instance.uielementData.t_highLvlAttack, value, atkSpd * 100, critChance * 100);
           return s;
        }
    }

    public string Tooltip_HighLevelMagic
    {
        get 
        {
            int value = GetAttribute(CharacterAttributeName.ElementAttack).CurrentIntValue;
 
            // The energy refill value is passed as it is, not scaled by 100 like the other tooltip
            // values.
            float elementChance = GetAttribute(CharacterAttributeName.EnergyRefillSpeed).CurrentValue;

            string s = string.Format(Singleton<TextDatabase>.Instance.uielementData.t_highLvlMagic, value, elementChance);
            
            return s;
        }
    }

    string ModifierName(string prefix, CharacterAttributeName attributeName)
    {
        // Builds names such as "prefix_Health" from a prefix and an attribute's enum name.
        return string.Format("{0}_{1}", prefix, attributeName.ToString());
    }

    /// <summary>
    /// One modifier instance is reused, so each call updates its value rather than building a new
    /// one.
    /// </summary>
    AttributeModifier hpModifierFromHeroStone = new AttributeModifier(0, AttributeModifierAlgorithmType.Addition);
    public void AddBonusAttributeFromHeroStone()
    {
        // Borrowed heroes get no stone bonus.
        if (IsBorrowed)
        {
            return;
        }

        ZombieRollerz.Item soulStone = Singleton<ItemPool>.Instance.items.Find(_item => (_item is SoulStone) && ((SoulStone)_item).heroID == id);
        if (soulStone != null)
        {
            int amount = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(soulStone.ItemId);
            // Each stone up to the tier cap adds 5 health; at Tier 1 the cap is 30, so 40 stones
            // give 150.
            amount = Mathf.Min(MaxAmountOfHeroStoneToAddBonusAttribute(Tier), amount);
            hpModifierFromHeroStone.value = amount * 5;
            GetAttribute(CharacterAttributeName.Health).AddModifier(hpModifierFromHeroStone);
        }
        else
        {
            // When the pool has no soul stone item for this hero, the bonus is removed.
            GetAttribute(CharacterAttributeName.Health).RemoveModifier(hpModifierFromHeroStone);
        }
    }

    /// <summary>
    /// Stone cap by tier, with the tier shifted up by one before the switch. Tier 0 caps at 10,
    /// Tier 5 at 160 and Tier 7 at 320; any tier outside 0..7 gives 0.
    /// </summary>
    public static int MaxAmountOfHeroStoneToAddBonusAttribute(int tier)
    {
        int maxAmountOfStoneToAddBonus = 0;
        tier = tier + 1;
        switch (tier)
        {
            case 1:
                maxAmountOfStoneToAddBonus = 10;
                break;
            case 2:
                maxAmountOfStoneToAddBonus = 30;
                break;
            case 3:
                 maxAmountOfStoneToAddBonus = 50;
                break;
            case 4:
                 maxAmountOfStoneToAddBonus = 80;
                break;
            case 5:
                 maxAmountOfStoneToAddBonus = 120;
                break;
            case 6:
                 maxAmountOfStoneToAddBonus = 160;
                break;
            case 7:
                 maxAmountOfStoneToAddBonus = 240;
                break;
            case 8:
                 maxAmountOfStoneToAddBonus = 320;
                break;
        }
        return maxAmountOfStoneToAddBonus;
    }

    public int CurXP
    {
        get
        {
            return curXP;
        }
        set
        {
            // The delta is taken before the store, so it is negative when XP is lowered.
            int xp = value - curXP;
            int oldLvl = Level;

            // At max level the new XP is stored with no events and no attribute update.
            if(oldLvl >= MaxLevel)
            {
                curXP = value;
                return;
            }

            curXP = value; 

            if(OnHeroAddXp != null)
            {
                OnHeroAddXp(this, xp);
            }

            // Level is recomputed from the new XP. Level-up fires once, with the final level, even
            // when several levels are gained at once.
            int newLvl = Level;
            if(newLvl > oldLvl)
            {
                if(OnHeroLevelup != null)
                {
                	OnHeroLevelup(this, Level);
                }
            }

            // Update high level attributes
            Attribute_HighLevelHealth.CalculateLeveledValue(newLvl - 1);
            // Levels are passed zero-based, so level 1 gives 0. These run on every XP change below
            // max level, including changes that leave the level the same.
            Attribute_HighLevelAttack.CalculateLeveledValue(newLvl - 1);
            Attribute_HighLevelMagic.CalculateLeveledValue(newLvl - 1);
        }
    }

    public int Level 
    {
        get
        {
            // Walks up from level 1 while XP reaches the total needed for the next level, then
            // caps at MaxLevel. XP below level 2's total gives 1.
            int lvl = 1;
            while(CurXP >= NextLevelXP(lvl + 1))
            {
                lvl++;
            }

            lvl = Mathf.Clamp(lvl, 0, MaxLevel);

            return lvl;
        }
        set 
        {
            // Clamped to 1..MaxLevel and converted to that level's total XP, so setting a level
            // goes through the CurXP setter and its events.
            int lvl = value;
            lvl = Mathf.Clamp(lvl, 1, MaxLevel);
            CurXP = NextLevelXP(lvl);
        }
    }

    public int MaxLevel
    {
        get
        {
            // Ten levels per tier step, capped at 60: Tier 0 allows 10, Tier 2 allows 30 and Tier
            // 5 allows 60.
            return Mathf.Min((Tier + 1) * 10, 60);
        }
    }

    public override void SetTier(int _tier)
    {
        // Without metaData the tier is stored nowhere, and Tier reads 0.
        if (metaData == null)
        {
            return;
        }
        metaData.tier = Mathf.Clamp(_tier, 0, MaxTier);
    }

    public override int Tier
    {
        get
        {
            if (metaData == null)
            {
                return 0;
            }
            return metaData.tier;
        }
    }

    /// <summary>
    /// Default cap of 5, the tier at which MaxLevel reaches its 60 cap.
    /// </summary>
    int maxTier = 5;
    public override int MaxTier 
    { 
        get{ return maxTier; } 
        set{ maxTier = value; }
    }
}
