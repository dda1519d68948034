/*
 * Adds a level-based amount to the BattleController's extra elemental relation effect while
 * tracking, and clears it when tracking stops.
 */
using System;
using UnityEngine;

public class LevelChallengeElementalRelationAugment : LevelChallengeMod
{
    public LevelChallengeElementalRelationAugment()
    {
        type = Type.elementalRelationAugment;
    }

    private float elementEffectMod
    {
        get
        {
            // Level 1 gives 0.8, shown as 80.
            return 0.5f + (level) * 0.3f;
        }
    }

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, (elementEffectMod * 100));
        }
        catch(Exception)
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();
        SingleInstance<BattleController>.Instance.extraElementalRelationEffect += elementEffectMod;
    }

    public override void StopTracking()
    {
        base.StopTracking();
        // Stop sets the field to 0 instead of subtracting this challenge's amount, so any other
        // additions to it are cleared as well.
        SingleInstance<BattleController>.Instance.extraElementalRelationEffect = 0;
    }
}
