/*
 * Raises bull's-eye damage and lowers zombie damage, both by amounts that grow with level. Both
 * modifiers are added to the BattleController once, when tracking starts.
 */
using System;
using UnityEngine;

public class LevelChallengeDirectHitAugment : LevelChallengeMod
{
    public LevelChallengeDirectHitAugment()
    {
        type = Type.directHitAugment;
    }

    private float directHitDamageMultiplier
    {
        get{ return 8 + 7*level;}
    }

    private float nonDirectHitDamageMultiplier
    {
        // At level 1 the direct multiplier is 15 and the other is 0.4, shown as 1500 and 40.
        get{ return 0.2f + 0.2f * level;}
    }

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, (directHitDamageMultiplier * 100), (nonDirectHitDamageMultiplier * 100));
        }
        catch(Exception)
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();
        // The bull's-eye multiplier gains the sum of both values, 15.4 at level 1.
        SingleInstance<BattleController>.Instance.BullsEyeDamageMultiplier.AddModifier(new AttributeModifier(nonDirectHitDamageMultiplier + directHitDamageMultiplier , AttributeModifierAlgorithmType.Addition));
        // Zombie damage is scaled by 1 minus the smaller value, 0.6 at level 1.
        SingleInstance<BattleController>.Instance.zombieDamageMultiplier.AddModifier(new AttributeModifier(1 - nonDirectHitDamageMultiplier , AttributeModifierAlgorithmType.LinearMultiplication));

    }
}
