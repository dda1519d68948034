/// <summary>
/// Names character attributes by fixed integer values. The numbering is not sequential: the
/// high-level entries use 101 to 103, 20 is skipped before the resistances, and LifeRegeneration is
/// 1001, so the values cannot serve as contiguous array indices.
/// </summary>
public enum CharacterAttributeName
{
    Health = 0,
    Attack = 1,
    Defense = 2,
    ElementAttack = 3,
    CritDamage = 4,
    CritChance = 5,
    EnergyRefillSpeed = 6,
    SkillCooldownReduction = 7,
    HighLevelMagic = 101,
    HighLevelAttack = 102,
    HighLevelHealth = 103,
    MovementSpeed = 8,
    AttackInterval = 9,
    AttackRange = 10,
    HealthDropNum = 11,
    HealthDropChance = 12,
    Damage = 13,
    BallCooldownReduction = 14,
    NullfiyWeight = 15,
    Telegraph = 16,
    RemainPoison = 17,
    RemainBleed = 18,
    RemainMark = 19,
    ElementResistance_Fire = 21,
    ElementResistance_Water = 22,
    ElementResistance_Electricity = 23,
    ElementResistance_Nature = 24,
    LifeRegeneration = 1001
}
