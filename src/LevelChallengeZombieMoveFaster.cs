/*
 * Speeds up non-boss zombies activated while tracking and lowers their health. StartTracking
 * builds both shared modifiers from the current level before subscribing. The handler adds the
 * speed and health modifiers and copies the new health into MaxHP.
 */
using System;
using UnityEngine;

public class LevelChallengeZombieMoveFaster : LevelChallengeMod
{
    private AttributeModifier healthModifier;
    private AttributeModifier moveSpeedModifier;

    private float hpMod = 0.1f;
    public LevelChallengeZombieMoveFaster()
    {
        type = Type.zombieMoveFaster;
    }

    private float moveSpeedmod
    {
        get
        {
            // Level 0 adds 0.5 and level 1 adds 1.0 to movement speed.
            return 0.5f + (level) * 0.5f;
        }
    }

    public override string GetCondition()
    {
        try
        {
            // The text receives only the health cut, 10.
            return string.Format(m_textData.description, (hpMod * 100));
        }
        catch(Exception)
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();
        // A health factor of 0.9.
        healthModifier = new AttributeModifier(1 - hpMod, AttributeModifierAlgorithmType.LinearMultiplication);
        moveSpeedModifier = new AttributeModifier(moveSpeedmod, AttributeModifierAlgorithmType.Addition);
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
            zombie.ZombieInstance.GetAttribute(CharacterAttributeName.MovementSpeed).AddModifier(moveSpeedModifier);
            zombie.ZombieInstance.GetAttribute(CharacterAttributeName.Health).AddModifier(healthModifier);
            // MaxHP is refreshed so the health component matches the lowered attribute.
            IHealth health = zombie.GetComponent<IHealth>();
            if(health != null)
                health.MaxHP = zombie.ZombieInstance.GetAttribute(CharacterAttributeName.Health).CurrentIntValue;
        }
    }
}
