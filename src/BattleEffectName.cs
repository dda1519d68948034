/// <summary>
/// Identifies battle effects by number, with zero meaning none. Values are explicit and contiguous
/// from 0 to 26, so stored numbers keep their meaning only while these assignments stay fixed.
/// </summary>
public enum BattleEffectName
{
    none = 0,
    frozen = 1,
    burn = 2,
    dance = 3,
    chill = 4,
    fury = 5,
    accelerate = 6,
    poisoned = 7,
    shock = 8,
    dimish = 9,
    blind = 10,
    oil = 11,
    timestop = 12,
    minimizer = 13,
    voided = 14,
    exorcised = 15,
    antigravity = 16,
    cursedFire = 17,
    reduceDefense = 18,
    charm = 19,
    energySucker = 20,
    reverse = 21,
    tank = 22,
    reduceDefensePercent = 23,
    voidArmor = 24,
    reduceElementalResistance = 25,
    lost = 26,
}
