/*
 * Shortens the attack interval of non-boss zombies activated while tracking, by a factor that
 * shrinks with level. StartTracking builds the shared modifier from the current level before
 * subscribing, so the handler never sees it unset. Every zombie gets the same modifier instance.
 */
using System;
using UnityEngine;

public class LevelChallengeZombieAttackFaster : LevelChallengeMod
{
    private AttributeModifier attackIntervalModifier;

    public LevelChallengeZombieAttackFaster()
    {
        type = Type.zombieAttackFaster;
    }

    private float attackIntervalMod
    {
        get
        {
            // Level 0 gives 0.5 and level 1 gives 0.3. Level 2 and above hit the 0.1 floor.
            return Mathf.Max(0.1f, 0.5f -  (level) * 0.2f);
        }
    }

    public override string GetCondition()
    {
        try
        {
            // Shows the inverse as a percent: 0.5 gives 200 and 0.3 gives 333.
            return string.Format(m_textData.description, Mathf.RoundToInt(1/attackIntervalMod * 100));
        }
        catch(Exception)
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();
        attackIntervalModifier = new AttributeModifier(attackIntervalMod, AttributeModifierAlgorithmType.LinearMultiplication);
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
            zombie.ZombieInstance.GetAttribute(CharacterAttributeName.AttackInterval).AddModifier(attackIntervalModifier);
        }
    }
}
