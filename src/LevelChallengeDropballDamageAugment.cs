/*
 * When tracking starts, adds a level-scaled amount to the battle controller's
 * pinballOutOfBoundDamageMultiplier, and the description shows it as a percentage.
 */
using UnityEngine;

public class LevelChallengeDropballDamageAugment : LevelChallengeMod
{
    float dropBallDamageMulAdder
    {
        get
        {
            // Level 0 gives 0.2 (shown as 20) and level 1 gives 0.4 (shown as 40).
            return 0.2f + level * 0.2f;
        }
    }

    public LevelChallengeDropballDamageAugment ()
    {
        type = Type.dropBallDamageAugment;
    }

    public override string GetCondition ()
    {
        try
        {
            return string.Format(m_textData.description, dropBallDamageMulAdder * 100);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        SingleInstance<BattleController>.Instance.pinballOutOfBoundDamageMultiplier.AddModifier(new AttributeModifier(dropBallDamageMulAdder, AttributeModifierAlgorithmType.Addition));
    }
}
