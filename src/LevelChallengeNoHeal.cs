/*
 * When tracking starts, sets the battle controller's preventHeroHealingLevel to
 * HealingLevel.Medium.
 */
using System;

public class LevelChallengeNoHeal : LevelChallengeMod
{

    public LevelChallengeNoHeal ()
    {
        type = Type.noHeal;
    }

    public override void StartTracking()
    {
        base.StartTracking();

        SingleInstance<BattleController>.Instance.preventHeroHealingLevel = HealingLevel.Medium;
    }
}
