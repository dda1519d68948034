/*
 * Makes ranged non-boss zombies tougher and counter damage stronger, both scaled by level.
 * StartTracking builds the shared health modifier before subscribing to zombie activation, so the
 * handler never sees it unset. It then adds the counter damage modifier to the BattleController
 * once. Each zombie activated while tracking gets the health modifier in the handler.
 */
using System;
using UnityEngine;

public class LevelChallengeCounterAttackAugment : LevelChallengeMod
{
    private AttributeModifier healthModifier;

    public LevelChallengeCounterAttackAugment()
    {
        type = Type.counterAttackAugment;
    }

    private float hpMod
    {
        get
        {
            // Level 1 gives 0.6, so the health factor is 1.6 and the text shows 60.
            return 0.4f + 0.2f * level;
        }
    }

    private float counterAttackMultiplier
    {
        get {return 4 + 2*level;}
    }

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, (hpMod * 100), counterAttackMultiplier * 100);
        }
        catch(Exception)
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();
        healthModifier = new AttributeModifier(1 + hpMod, AttributeModifierAlgorithmType.LinearMultiplication);
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
        // At level 1 the multiplier is 6. It is added as a factor of 7, while the text shows 600.
        SingleInstance<BattleController>.Instance.CounterDamageMultiplier.AddModifier(new AttributeModifier(1 + counterAttackMultiplier , AttributeModifierAlgorithmType.LinearMultiplication));
    }

    public override void StopTracking()
    {
        base.StopTracking();
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        // Only zombies carrying a BasicCharacterRangeAttack component qualify.
        if(zombie.ZombieInstance != null && !zombie.ZombieInstance.IsBoss && zombie.GetComponent<BasicCharacterRangeAttack>() != null)
        {
            zombie.ZombieInstance.GetAttribute(CharacterAttributeName.Health).AddModifier(healthModifier);
            IHealth health = zombie.GetComponent<IHealth>();
            // MaxHP is refreshed from the attribute so the health component uses the raised value.
            if(health != null)
                health.MaxHP = zombie.ZombieInstance.GetAttribute(CharacterAttributeName.Health).CurrentIntValue;
        }
    }
}
