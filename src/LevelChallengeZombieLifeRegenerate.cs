/*
 * Lowers the health of non-boss zombies activated while tracking and gives them life regeneration
 * sized from their new MaxHP. StartTracking fixes the health modifier and the regen multiplier for
 * the battle before subscribing. The handler then applies the health modifier, refreshes MaxHP and
 * adds a regen modifier for that zombie. Group leaders get half the regen.
 */
using System;
using UnityEngine;

public class LevelChallengeZombieLifeRegenerate : LevelChallengeMod
{
    private float hpMod = 0.15f;
    private AttributeModifier healthModifier;
    private AttributeModifier lifeRegenModifier;
    private float currentLifeRegenMultiplier;

    public LevelChallengeZombieLifeRegenerate()
    {
        type = Type.zombieLifeRegenerate;
    }

    private float LifeRegenMultiplier
    {
        get
        {
            // Any mode other than any, survival or adventure keeps 0.1. The other modes are clamped
            // to the 0.1 to 0.6 range.
            float multiplier = 0.1f;
            if(levelMode == LevelMode.any || levelMode == LevelMode.survival)
                multiplier = Mathf.Clamp((0.25f + 0.1f * level), 0.1f, 0.6f);
            else if(levelMode == LevelMode.adventure)
                multiplier = Mathf.Clamp((0.3f + 0.05f * level), 0.1f, 0.6f);
            
            return multiplier;
        }
    }

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, (hpMod * 100), (LifeRegenMultiplier * 100));
        }
        catch(Exception)
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();
        // A factor of 0.85, shown as 15 in the text.
        healthModifier = new AttributeModifier(1 - hpMod, AttributeModifierAlgorithmType.LinearMultiplication);
        // Only its algorithm type is used, and each zombie's regen modifier copies it.
        lifeRegenModifier = new AttributeModifier(1, AttributeModifierAlgorithmType.Addition);
        // Cached so every zombie in the battle uses the same multiplier.
        currentLifeRegenMultiplier = LifeRegenMultiplier;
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
            zombie.ZombieInstance.GetAttribute(CharacterAttributeName.Health).AddModifier(healthModifier);
            IHealth health = zombie.GetComponent<IHealth>();
            if(health != null)
            {
                // MaxHP is refreshed before the regen is computed, so the regen is based on the
                // lowered health.
                health.MaxHP = zombie.ZombieInstance.GetAttribute(CharacterAttributeName.Health).CurrentIntValue;
                float multi = 1;
                ZombieGroupLeader groupLeader = zombie.GetComponent<ZombieGroupLeader>();
                if(groupLeader != null)
                {
                    // A group leader with 200 MaxHP at 0.3 gets 30.
                    multi = 0.5f;
                }
                // Each zombie gets its own modifier, so a later zombie's value does not change the
                // regen of zombies already holding one. Example: 0.3 × 1 × 200 HP = 60.
                AttributeModifier regen = new AttributeModifier(Mathf.RoundToInt(currentLifeRegenMultiplier * multi * health.MaxHP), lifeRegenModifier.algorithmType);
                // Regen is added only when the zombie has an IHealth component, while the health
                // modifier is added either way.
                zombie.ZombieInstance.GetAttribute(CharacterAttributeName.LifeRegeneration).AddModifier(regen);
            }
        }
    }
}
