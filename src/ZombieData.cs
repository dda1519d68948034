using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One zombie of the zombie database: base attributes, per tier upgrades and the cards the player
/// collects by killing it.
/// </summary>
[Serializable]
public class ZombieData : CharacterData
{
    /// <summary>
    /// What a collected card of this zombie adds; Player.GetTotalZombieCardMultiplier sums them.
    /// </summary>
    public enum ZombieCardType
    {
        GlobalRewardMultiplier,
        HeroHealth,
        HeroAttack,
        HeroElement,
        HeroFlatHealth,
        HeroFlatAttack,
        HeroFlatElement,
        HeroCritChance,
        HeroCritDamage,
        HeroSkillCooldownReduction,
        ZombieHealthReduction,
    }

    /// <summary>
    /// The card of one tier: its icon, what it adds per card level, and the kills each card level
    /// needs.
    /// </summary>
    [Serializable]
    public class ZombieCardStructure
    {
        public int associatedTier = 1;
        public ZombieCardType type;
        public string iconPath;
        public List<float> valuePerUpgrade = new List<float>();
        public int[] killsPerUpgrade = new int[] { };
    }

    /// <summary>
    /// Per tier multipliers of one attribute: tier 1 uses the first entry, tiers past the list the
    /// last one.
    /// </summary>
    [Serializable]
    public class UpgradeData
    {
        public CharacterAttributeName AttributeName;
        public float[] tierMultipliers = new float[] { 1f };

        public void Init()
        {
            if (tierMultipliers == null || tierMultipliers.Length == 0)
                tierMultipliers = new float[] { 1f };
        }

        public float GetAllUpgradedValue(int tier, float baseValue)
        {
            int index = Mathf.Clamp(tier - 1, 0, tierMultipliers.Length - 1);
            return baseValue * tierMultipliers[index];
        }
    }

    public bool isBoss;
    public int score;
    public bool useObjectPool;
    public bool canChangeElement;
    public List<ElementType> replacableElements = new List<ElementType>();

    public float Health;
    public float Attack;
    public float Defense;
    public float CritChance;
    public float CritDamageMultiplier;
    public float ElementAttack;
    public float MovementSpeed;
    public float AttackInterval;
    public float AttackRange;

    /// <summary>
    /// Percent amplifiers of global buffs per tier (tier 1 first).
    /// </summary>
    public int[] globalBuffMultiplierArrays = new int[] { };
    public List<UpgradeData> upgradeDataList = new List<UpgradeData>();
    public List<ZombieCardStructure> tiers = new List<ZombieCardStructure>();

    /// <summary>
    /// The card of the given tier, or null when this zombie has none.
    /// </summary>
    public ZombieCardStructure getZombieCardStructure(int tier)
    {
        return tiers.Find(zcs => zcs.associatedTier == tier);
    }

    /// <summary>
    /// Kills each card level of the tier's card needs; empty when there is no such card.
    /// </summary>
    public int[] getKillsPerUpgrade(int tier)
    {
        ZombieCardStructure zcs = getZombieCardStructure(tier);
        return zcs != null ? zcs.killsPerUpgrade : new int[] { };
    }
}
