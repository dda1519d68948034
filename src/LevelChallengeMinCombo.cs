/*
 * Cancels zombie damage passing through the pre-damage callback list while the current combo is
 * below a level-scaled threshold. The callback is registered in StartTracking and removed in
 * StopTracking.
 */
using System.Collections.Generic; 

public class LevelChallengeMinCombo : LevelChallengeMod
{
    int threshold
    {
        get
        {
            // Level 0 gives 10 and level 1 gives 20.
            return 10 + level * 10;
        }
    }
    public LevelChallengeMinCombo()
    {
        type = Type.minCombo;
    }

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, threshold);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        DamagableZombieLogic.beforeZombieDamagedCallbackList.Add(BeforeZombieDamagedDelegate);
    }

    public override void StopTracking()
    {
        base.StopTracking();

        DamagableZombieLogic.beforeZombieDamagedCallbackList.Remove(BeforeZombieDamagedDelegate);
    }

    void BeforeZombieDamagedDelegate (DamagableZombieLogic zombie, ref CalculatedDamageData damageData)
    {
        // The combo is read at each hit and applied to any damage source. With threshold 10, a hit
        // at combo 9 is zeroed and a hit at combo 10 is left unchanged.
        int currentCombo = SingleInstance<BattleController>.Instance.comboManager.CurrentCombo;
        if (currentCombo < threshold) damageData.damage = 0;
    }
}
