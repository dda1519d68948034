/*
 * Multiplies the mass of every zombie activated while tracking by a level-scaled factor. It uses
 * one shared modifier that the activation handler hands to each zombie.
 */
using UnityEngine;

public class LevelChallengeHeavyZombie : LevelChallengeSpecialMode
{
    AttributeModifier massModifier;
    float MassMultiplier
    {
        get
        {
            return 7 + level * 8;
        }
    }

    public LevelChallengeHeavyZombie ()
    {
        type = Type.heavyZombie;
        // Created with the level at construction time; StartTracking writes the current value
        // again before any zombie receives it.
        massModifier = new AttributeModifier(MassMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
    }

    public override string GetCondition ()
    {
        try
        {
            // Level 0 gives 7 (shown as 700) and level 1 gives 15 (shown as 1500).
            return string.Format(m_textData.description, MassMultiplier * 100f);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking ()
    {
        state = State.running;
        massModifier.value = MassMultiplier;

        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking ()
    {
        base.StopTracking();

        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    void ZombieLogic_OnZombieActivated (ZombieLogic zombie)
    {
        // Increase mass.
        zombie.AddMassModifier(massModifier);
    }
}
