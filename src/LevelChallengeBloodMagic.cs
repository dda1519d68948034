/*
 * Turns on blood magic in the battle controller when tracking starts. It passes a fixed energy
 * requirement of 15 and a regen value that scales with level, and GetCondition shows the same two
 * numbers in the challenge description.
 */
using UnityEngine;

public class LevelChallengeBloodMagic : LevelChallengeMod
{
    int energyRegenToHp
    {
        get
        {
            // Level 0 gives 3 and level 1 gives 1, since each level lowers the value by 2.
            return 3 - 2 * level;
        }
    }

    const int energyRequirementToHp = 15;

    public LevelChallengeBloodMagic ()
    {
        type = Type.bloodMagic;
    }

    public override string GetCondition ()
    {
        try
        {
            // If the description has more placeholders than the two values passed, or the text
            // data is missing, the exception is caught and the base condition text is returned
            // instead.
            return string.Format(m_textData.description, energyRequirementToHp, energyRegenToHp);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        SingleInstance<BattleController>.Instance.bloodMagic = true;
        SingleInstance<BattleController>.Instance.bloodMagicEnergyToHpMul = energyRequirementToHp;
        SingleInstance<BattleController>.Instance.bloodMagicEnergyRegenToHpMul = energyRegenToHp;
    }
}
