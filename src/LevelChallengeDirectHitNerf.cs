/*
 * When tracking starts, adds a negative, level-scaled amount to the battle controller's bullseye
 * damage multiplier.
 */
using UnityEngine;

public class LevelChallengeDirectHitNerf : LevelChallengeMod
{
    float directHitDamageReduction
    {
        get
        {
            // Level 0 gives -1.5 and level 1 gives -2.5. From level 2 on, -1.5 - level falls below
            // -3 and is clamped to -3, which GetCondition shows as -300.
            return Mathf.Max(-3, -1.5f - level);
        }
    }

    public LevelChallengeDirectHitNerf ()
    {
        type = Type.directHitNerf;
    }

    public override string GetCondition ()
    {
        try
        {
            return string.Format(m_textData.description, directHitDamageReduction * 100);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking ()
    {
        base.StartTracking();

        SingleInstance<BattleController>.Instance.BullsEyeDamageMultiplier.AddModifier(new AttributeModifier(directHitDamageReduction, AttributeModifierAlgorithmType.Addition));
    }
}
