/*
 * Raises the attack of non-boss zombies activated while tracking by a level-based factor. The
 * modifier is built in StartTracking, once the level is known. One instance is shared by every
 * zombie.
 */
using System;
using UnityEngine;

public class LevelChallengeZombieAttackPowerAugment : LevelChallengeMod
{
    private AttributeModifier attackModifier;

    public LevelChallengeZombieAttackPowerAugment()
    {
        type = Type.zombieAttackPowerAugment;
    }

    private float AttackPowerMul
    {
        get
        {
            // Level 1 gives 1.7, shown as 170.
            return 1.4f + 0.3f * level;
        }
    }

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, AttackPowerMul * 100);
        }
        catch(Exception)
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();
        // Built before subscribing so the handler always has a modifier to apply.
        attackModifier = new AttributeModifier(AttackPowerMul, AttributeModifierAlgorithmType.LinearMultiplication);
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking()
    {
        base.StopTracking();
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        if(zombie.ZombieInstance != null && !zombie.ZombieInstance.IsBoss)
        {
            zombie.ZombieInstance.GetAttribute(CharacterAttributeName.Attack).AddModifier(attackModifier);
        }
    }
}
