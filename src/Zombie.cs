using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Zombie character.
/// Gets updated attributes by calculating from base attributes and applied effects.
/// Game object should have the ZombieLogic component to handle Logic.
/// </summary>
[System.Serializable]
public class Zombie : Character {
	/// <summary>
	/// Unknown zombie, MUST have.
	/// </summary>
	public static Zombie UnknownZombie = new Zombie("unknown");

    /// <summary>
    /// Base data contains some general info.
    /// </summary>
    protected ZombieData baseData;
	/// <summary>
	/// Weight to take away when assists beam.
	/// </summary>
    protected int tempWeight;
	/// <summary>
	/// Boss zombie do not have film to help beam
	/// </summary>
    protected bool isBoss;
	/// <summary>
	/// Level of this zombie.
	/// </summary>
	private int tier;
    /// <summary>
    /// Max tier of this zombie.
    /// </summary>
    private int maxTier = 3;

	public Zombie() {
		attributeMap = new Dictionary<CharacterAttributeName, CustomAttribute>();
	}
	
	/// <summary>
	/// Creates a zombie with the given name.
	/// </summary>
	/// <param name="_name"></param>
	public Zombie(string _name) {
		name = _name;
		attributeMap = new Dictionary<CharacterAttributeName, CustomAttribute>(13);
	}

	public ZombieData BaseData {
		get {
			return baseData;
		}
	}

	public override UnityEngine.Sprite Icon {
		get {
			Sprite sp = null;
			Singleton<GlobalGameController>.Instance.spriteList_Map.dictionary.TryGetValue(baseData.icon, out sp);
			return sp;
		}
	}

	public bool IsBoss {
		get {
			return isBoss;
		}
	}

	/// <summary>
	/// Returns a percentage amplifier for the tier, defaulting to 100 when the array is empty.
	/// Tiers beyond the array use its ends: tier 0 uses the first entry and tier 9 the last.
	/// </summary>
	public int GetGlobalBuffMultiplierAtTier(int tier, CharacterAttributeName characterAttributeName) {
		int index = tier - 1;
		int arrayCount = baseData.globalBuffMultiplierArrays.Length;
		index = Mathf.Clamp(index, 0, arrayCount - 1);
		int amplifier = 100;
		if (arrayCount > 0) {
			amplifier = baseData.globalBuffMultiplierArrays[index];
		}

		/// This is to remove the buff from higher tier on lower tier zombies
		/// Because tier 1 based buff for attack and element attack is too strong to play, in order to somewhat balance the game play,
		/// decrement the bonuss by percentage for tier 2 and 3 for these two attributes.
		if (tier == 3) {
			if (characterAttributeName == CharacterAttributeName.Attack ||
				characterAttributeName == CharacterAttributeName.ElementAttack) {
				// E.g. 200 becomes 140 at tier 3.
				amplifier = Mathf.RoundToInt(amplifier * 0.7f);
			}
		} else if (tier == 2) {
			if (characterAttributeName == CharacterAttributeName.Attack ||
				characterAttributeName == CharacterAttributeName.ElementAttack) {
				// E.g. 200 becomes 170 at tier 2.
				amplifier = Mathf.RoundToInt(amplifier * 0.85f);
			}
		}
		return amplifier;
	}

	/// <summary>
	/// Set attribute which will not change any more.
	/// </summary>
	/// <param name="id"></param>
	/// <param name="_base"></param>
	/// <returns></returns>
	public CustomAttribute SetAttribute(int id, float _base) {
		CharacterAttributeName name = (CharacterAttributeName)id;
		CustomAttribute att = new CustomAttribute();
		att.BaseValue = _base;
		attributeMap.Add(name, att);
		return att;
	}

	/// <summary>
	/// Gets the attribut by id, which is CharacterAttributeName.
	/// </summary>
	/// <param name="id"></param>
	/// <returns></returns>
	public override CustomAttribute GetAttribute(int id) {
		CharacterAttributeName name = (CharacterAttributeName)id;
		CustomAttribute att = null;
		attributeMap.TryGetValue(name, out att);
		// A missing attribute returns null. It is logged only when gameplay logging allows it.
		if (att == null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW)) {
			Debug.LogError(string.Format("Failed to get attribut of {0}", name));
		}
		return att;
	}

	/// <summary>
	/// Copy a new zombie. This is to get a new object from cs data, with base data only.
	/// </summary>
	/// <returns></returns>
	public Zombie Clone() {
		// Builds a new instance from the shared base data, so tier and leveled values start fresh
		// rather than being copied.
		Zombie cloned = new Zombie(name);
		cloned.LoadData(baseData);
		return cloned;
	}

	/// <summary>
	/// Gets the level of this zombie.
	/// </summary>
	/// <value>The tier.</value>
	public override int Tier {
		get {
			return tier;
		}
	}

    /// <summary>
	/// The max level of this zombie.
	/// Setting max may extend the max of regular zombie
	/// </summary>
	/// <value>The max tier.</value>
	public override int MaxTier {
		get {
			// Bosses are capped at tier 2 whatever MaxTier was set to.
			if (isBoss) {
				return 2;
			} else
			{
                return maxTier;
            }

		}
        set
        {
            maxTier = value;
        }
	}

	/// <summary>
	/// Set level of this zombie and recals all attributes.
	/// </summary>
	/// <param name="_tier"></param>
	public override void SetTier(int _tier) {
		// Clamps to 1..MaxTier, so tier 0 becomes 1. Only attributes that have upgrade data get a
		// leveled value.
		tier = Mathf.Clamp(_tier, 1, MaxTier);
		CustomAttribute att = null;
		for (int i = 0; i < baseData.upgradeDataList.Count; i++) {
			if (attributeMap.TryGetValue(baseData.upgradeDataList[i].AttributeName, out att)) {
				float upgradedValue = baseData.upgradeDataList[i].GetAllUpgradedValue(tier, att.BaseValue);
				att.LeveledValue = upgradedValue;
			}
		}
	}

	/// <summary>
	/// Loads the data from ZombieData (cs class).
	/// </summary>
	/// <param name="_data"></param>
	public override void LoadData(CharacterData _data) {
		if (_data == null) {
			return;
		}

		ZombieData data = (ZombieData)_data;
		baseData = data;

		name = data.name;
		this.element = baseElement = data.Element;
		this.star = baseData.star;
		isBoss = data.isBoss;

		SetAttribute((int)CharacterAttributeName.Health, data.Health);
		SetAttribute((int)CharacterAttributeName.Attack, data.Attack);
		// Defense may fall to -30 and movement speed no lower than 0.15.
		SetAttribute((int)CharacterAttributeName.Defense, data.Defense).minValue = -30;
		SetAttribute((int)CharacterAttributeName.CritChance, data.CritChance);
		SetAttribute((int)CharacterAttributeName.CritDamage, data.CritDamageMultiplier);
		SetAttribute((int)CharacterAttributeName.ElementAttack, data.ElementAttack);
		SetAttribute((int)CharacterAttributeName.MovementSpeed, data.MovementSpeed).minValue = 0.15f;
		SetAttribute((int)CharacterAttributeName.AttackInterval, data.AttackInterval);
		SetAttribute((int)CharacterAttributeName.AttackRange, data.AttackRange);
		SetAttribute((int)CharacterAttributeName.NullfiyWeight, 0f);
		SetAttribute((int)CharacterAttributeName.Telegraph, 0f);
		SetAttribute((int)CharacterAttributeName.RemainPoison, 0f);
		SetAttribute((int)CharacterAttributeName.RemainBleed, 0f);
		SetAttribute((int)CharacterAttributeName.RemainMark, 0f);
		SetAttribute((int)CharacterAttributeName.LifeRegeneration, 0f);
		SetAttribute((int)CharacterAttributeName.ElementResistance_Fire, 0f);
		SetAttribute((int)CharacterAttributeName.ElementResistance_Water, 0f);
		SetAttribute((int)CharacterAttributeName.ElementResistance_Electricity, 0f);
		SetAttribute((int)CharacterAttributeName.ElementResistance_Nature, 0f);

		// Upgrade data is initialised after the attributes exist, ready for SetTier.
		for (int i = 0; i < baseData.upgradeDataList.Count; i++) {
			baseData.upgradeDataList[i].Init();
		}
	}
}
