/*
 * Tracks a challenge that counts hits rather than kills: each zombie-damage event whose calculated
 * elementEffect is Relation.strong adds one. The challenge succeeds once the count reaches a
 * threshold from param1. StartTracking subscribes to DamagableZombieLogic.OnZombieDamaged, and
 * StopTracking unsubscribes and decides the outcome unless the battle was lost. The UI methods
 * report count against threshold.
 */
using UnityEngine;

public class LevelChallengePerformElementalStrongAttack : LevelChallenge
{
    /// <summary>
    /// Strong-element hits needed; 30 when param1 does not parse.
    /// </summary>
    private int threshold;
    /// <summary>
    /// Strong-element hits recorded so far.
    /// </summary>
    private int count;

    public LevelChallengePerformElementalStrongAttack()
    {
        type = Type.performElementalStrongAttack;
    }

    public override string GetCondition()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }

        try
        {
            return string.Format(m_textData.description, threshold);
        }
        catch (System.FormatException)
        {
            return m_textData.description;
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);

        // TryParse yields 0 on failure, which the default of 30 replaces; the method still returns
        // true.
        if (!int.TryParse(data.param1, out threshold))
        {
            threshold = 30;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                UnityEngine.Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", data.type.ToString());
            }
        }

        return true;
    }

    public override void StartTracking()
    {
        state = State.running;
        DamagableZombieLogic.OnZombieDamaged += DamagableZombieLogic_OnZombieDamaged;
    }

    private void DamagableZombieLogic_OnZombieDamaged(DamagableZombieLogic zombie, CalculatedDamageData damageData)
    {
        // Every damage event counts separately, so repeated strong hits on one zombie each add
        // one; no layer check is made.
        if (damageData.elementEffect == Relation.strong)
        {
            count++;
            PopupProgressUI(Color.green);

            if (CheckResult())
            {
                Succeed();
                // Unsubscribing stops further hits from counting; StopTracking's verdict runs only
                // if the state is still running.
                StopTracking();
            }
        }
    }

    public override void StopTracking()
    {
        DamagableZombieLogic.OnZombieDamaged -= DamagableZombieLogic_OnZombieDamaged;

        // A lost battle sets failed directly; otherwise a running challenge with, say, 20 of 30
        // hits calls Fail().
        if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.battleOver && SingleInstance<BattleController>.Instance.CurrentBattleResult != BattleController.Result.win)
        {
            state = State.failed;
        }
        else
        {
            if (state == State.running)
            {
                if (CheckResult())
                {
                    Succeed();
                }
                else
                {
                    Fail();
                }
            }
        }
    }

    public override string GetProgressInfo()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }

        if (state == State.completedOnce)
        {
            return string.Empty;
        }
        else if (state == State.running || state == State.failed)
        {
            try
            {
                // count fills {0} and threshold {1}; a bad template falls back to the generic text
                // for the current state.
                return string.Format(m_textData.progress, count, threshold);
            }
            catch (System.FormatException)
            {
                if (state == State.running)
                {
                    return generalText_Running;
                }
                else
                {
                    return generalText_Failed;
                }
            }
        }
        else if (state == State.success)
        {
            return generalText_Success;
        }

        return string.Empty;
    }

    public override float GetProgress()
    {
        if (state == State.completedOnce || state == State.idle)
        {
            return 0;
        }

        // Example: 12 of 30 gives 0.4; more hits than needed clamp to 1.
        return Mathf.Clamp01((float)count / (float)threshold);
    }

    protected override bool CheckResult()
    {
        return count >= threshold;
    }
}
