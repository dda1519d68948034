using System;
using UnityEngine;

/// <summary>
/// Turns an attacker's attributes into CalculatedDamageData: physical share from Attack, element
/// share from ElementAttack, the element relation against the defender, the defender's defense and
/// the attacker's crit. The battle's zombieDefenseReduction lowers a zombie's defense, and a crit on
/// a zombie below fatalHealthThreshold of its health is multiplied by fatalDamageMultiplier.
/// </summary>
public static class DamageCalculator
{
    /// <summary>
    /// How one kind of hit scales the attacker's attributes.
    /// </summary>
    [Serializable]
    public struct Param
    {
        public float attackMultiplier;
        public float elementMultiplier;
        public float critChanceMultiplier;
        public float critDamageMultiplier;
        /// <summary>
        /// Added to the physical share; with damageMode fixedValue it is the whole damage before the
        /// hit's multiplier.
        /// </summary>
        public float baseDamage;
        public DamageMode damageMode;
        public bool considerElementRelation;
        public bool ignoreDefense;
        /// <summary>
        /// When individualElementType is set, element is used instead of the attacker's element.
        /// </summary>
        public bool individualElementType;
        public ElementType element;
        /// <summary>
        /// A non-zero range clamps the damage between x and y.
        /// </summary>
        public Vector2 damageRange;

        /// <summary>
        /// An ordinary hit: full attack and element attack, crit and element relation.
        /// </summary>
        public static Param None
        {
            get { return Make(1f, 1f); }
        }

        public static Param Physic
        {
            get { return Make(1f, 0f); }
        }

        public static Param Elemental
        {
            get { return Make(0f, 1f); }
        }

        private static Param Make(float attack, float element)
        {
            Param param = default(Param);
            param.attackMultiplier = attack;
            param.elementMultiplier = element;
            param.critChanceMultiplier = 1f;
            param.critDamageMultiplier = 1f;
            param.considerElementRelation = true;
            return param;
        }
    }

    /// <summary>
    /// Element damage gains (or loses) this share on a strong (or weak) relation.
    /// </summary>
    public const float ELEMENT_RELATION_EFFECT = 0.5f;

    public static CalculatedDamageData Calculate(Character attacker, Character defender, float multiplier, GameObject source)
    {
        return Calculate(attacker, defender, multiplier, source, Param.None);
    }

    public static CalculatedDamageData Calculate(Character attacker, Character defender, float multiplier, GameObject source, Param param)
    {
        BattleController battle = SingleInstance<BattleController>.Instance;
        CalculatedDamageData data = new CalculatedDamageData(0, Relation.none, false, source);
        data.elementType = param.individualElementType || attacker == null ? param.element : attacker.Element;

        float physical;
        float element;
        if (param.damageMode == DamageMode.fixedValue)
        {
            physical = param.baseDamage * multiplier;
            element = 0f;
        }
        else
        {
            physical = (Value(attacker, CharacterAttributeName.Attack, 0f) * param.attackMultiplier + param.baseDamage) * multiplier;
            element = Value(attacker, CharacterAttributeName.ElementAttack, 0f) * param.elementMultiplier * multiplier;
        }

        if (defender != null)
        {
            if (param.considerElementRelation)
            {
                data.elementEffect = ElementRelation.GetElementRelation(data.elementType, defender.Element);
                element *= ElementRelationMultiplier(data.elementEffect);
            }
            if (!param.ignoreDefense)
            {
                float defense = Value(defender, CharacterAttributeName.Defense, 0f);
                if (defender is Zombie && battle != null)
                {
                    defense -= battle.zombieDefenseReduction;
                }
                physical *= DamageMultiplierWithDefense(defense);
            }
        }

        data.baseDamage = Mathf.RoundToInt(physical + element);

        float critChance = Value(attacker, CharacterAttributeName.CritChance, 0f) * param.critChanceMultiplier;
        if (critChance > 0f && UnityEngine.Random.value < critChance)
        {
            data.isCritical = true;
            float critDamage = Value(attacker, CharacterAttributeName.CritDamage, 1f) * param.critDamageMultiplier;
            if (defender is Zombie && battle != null && defender.MyHealth != null
                && defender.MyHealth.CurrentHP < defender.MyHealth.MaxHP * battle.fatalHealthThreshold)
            {
                critDamage *= battle.fatalDamageMultiplier;
            }
            physical *= critDamage;
            element *= critDamage;
        }

        data.physicalDamage = Mathf.RoundToInt(physical);
        data.elementDamage = Mathf.RoundToInt(element);
        data.damage = data.physicalDamage + data.elementDamage;

        if (param.damageRange != Vector2.zero)
        {
            data.damage = Mathf.Clamp(data.damage, Mathf.RoundToInt(param.damageRange.x), Mathf.RoundToInt(param.damageRange.y));
        }
        return data;
    }

    /// <summary>
    /// Damage of a prop: a fixed amount of the given element, with the relation against the
    /// defender when there is one.
    /// </summary>
    public static CalculatedDamageData PropCalculate(ElementType elementType, float damage, Character defender, GameObject source)
    {
        CalculatedDamageData data = new CalculatedDamageData(0, Relation.none, false, source);
        data.elementType = elementType;
        if (defender != null)
        {
            data.elementEffect = ElementRelation.GetElementRelation(elementType, defender.Element);
        }
        data.damage = data.baseDamage = Mathf.RoundToInt(damage * ElementRelationMultiplier(data.elementEffect));
        if (elementType == ElementType.None)
        {
            data.physicalDamage = data.damage;
        }
        else
        {
            data.elementDamage = data.damage;
        }
        return data;
    }

    public static float ElementRelationMultiplier(Relation relation)
    {
        float extra = 0f;
        BattleController battle = SingleInstance<BattleController>.Instance;
        if (battle != null)
        {
            extra = battle.extraElementalRelationEffect;
        }
        switch (relation)
        {
            case Relation.strong:
                return 1f + ELEMENT_RELATION_EFFECT + extra;
            case Relation.weak:
                return Mathf.Max(0f, 1f - ELEMENT_RELATION_EFFECT - extra);
            default:
                return 1f;
        }
    }

    /// <summary>
    /// Share of the damage that passes a defense: 1 at 0, falling towards 0 as defense grows, above
    /// 1 for a negative defense. Example: defense 10 gives 1 - 0.6 / 1.6 = 0.625.
    /// </summary>
    public static float DamageMultiplierWithDefense(float defense)
    {
        return 1f - 0.06f * defense / (1f + 0.06f * Mathf.Abs(defense));
    }

    /// <summary>
    /// Resistance is in percent: 70 lets 30% through, -120 gives 220%.
    /// </summary>
    public static float DamageMultiplierElementResistance(float resistance)
    {
        return 1f - resistance / 100f;
    }

    /// <summary>
    /// True when the damage came from an object holding a zombie.
    /// </summary>
    public static bool IsDamageFromZombie(CalculatedDamageData damageData)
    {
        if (damageData.source == null)
        {
            return false;
        }
        IAttributeContainerReference<Character> reference = damageData.source.GetComponent<IAttributeContainerReference<Character>>();
        return reference != null && reference.GetClassInstance() is Zombie;
    }

    private static float Value(Character character, CharacterAttributeName name, float fallback)
    {
        if (character == null)
        {
            return fallback;
        }
        CustomAttribute attribute = character.GetAttribute((int)name);
        return attribute != null ? attribute.CurrentValue : fallback;
    }
}
