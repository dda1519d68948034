/*
 * Gives non-boss zombies activated while tracking more defense and less health. StartTracking
 * builds both shared modifiers from the current level before subscribing. The handler adds both
 * modifiers and then refreshes MaxHP.
 */
using System;
using UnityEngine;

public class LevelChallengeZombieMoreDefense : LevelChallengeMod
{
    private float hpMod = 0.2f;
    private AttributeModifier defModifier;
    private AttributeModifier healthModifier;

    public LevelChallengeZombieMoreDefense()
    {
        type = Type.zombieMoreDefense;
    }

    private float defMod
    {
        get
        {
            // Level 1 gives 90.
            return 60 + level * 30;
        }
    }

    public override string GetCondition()
    {
        try
        {
            // Shows the defense, the health cut of 20 and the rounded share of damage that
            // DamageCalculator removes at that defense.
            return string.Format(m_textData.description, defMod, (hpMod * 100), Mathf.RoundToInt((1 - DamageCalculator.DamageMultiplierWithDefense(defMod)) * 100));
        }
        catch(Exception)
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();
        // A health factor of 0.8.
        healthModifier = new AttributeModifier(1 - hpMod, AttributeModifierAlgorithmType.LinearMultiplication);
        defModifier = new AttributeModifier(defMod, AttributeModifierAlgorithmType.Addition);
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
            zombie.ZombieInstance.GetAttribute(CharacterAttributeName.Defense).AddModifier(defModifier);
            zombie.ZombieInstance.GetAttribute(CharacterAttributeName.Health).AddModifier(healthModifier);
            // MaxHP is copied from the lowered health attribute so the health component matches
            // it.
            IHealth health = zombie.GetComponent<IHealth>();
            if(health != null)
                health.MaxHP = zombie.ZombieInstance.GetAttribute(CharacterAttributeName.Health).CurrentIntValue;
        }
    }
}
