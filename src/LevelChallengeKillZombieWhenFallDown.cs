/*
 * Tracks a challenge that counts enemies dying while knocked down, meaning their IFaintable
 * reports IsFallDown at the moment of death. It succeeds once the count reaches a threshold from
 * param1. StartTracking subscribes a handler to the global death event, and each qualifying death
 * increments the count, pops green progress feedback and may finish the challenge early.
 * StopTracking unsubscribes and resolves the outcome, with a lost battle forcing failure. The
 * remaining methods format the threshold and progress for the UI.
 */
using UnityEngine;

public class LevelChallengeKillZombieWhenFallDown : LevelChallenge
{
    /// <summary>
    /// Required kills; 10 when param1 does not parse.
    /// </summary>
    private int threshold;
    /// <summary>
    /// Knocked-down kills counted so far.
    /// </summary>
    private int count;

    public LevelChallengeKillZombieWhenFallDown()
    {
        type = Type.killZombieWhenFallDown;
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

        // TryParse sets threshold to 0 on failure, so the default is assigned right after; the
        // challenge is still accepted.
        if (!int.TryParse(data.param1, out threshold))
        {
            threshold = 10;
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
        DamagableLogic.OnDamagableObjectDie += DamagableZombieLogic_OnDamagableObjectDie;
    }

    private void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagable)
    {
        if (CustomMethods.HasLayer(damagable.gameObject, GlobalSettings.enemyLayer))
        {
            // Enemies without an IFaintable component can never count.
            IFaintable faitingable = damagable.GetComponent<IFaintable>();
            if (faitingable != null)
            {
                // The flag is read when the death event fires, so only the enemy's state at that
                // moment matters.
                if (faitingable.IsFallDown)
                {
                    count++;
                    PopupProgressUI(Color.green);

                    if (CheckResult())
                    {
                        Succeed();
                        // Unsubscribing here ends counting; StopTracking re-evaluates only if the
                        // state is still running.
                        StopTracking();
                    }
                }
            }
        }
    }

    public override void StopTracking()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;

        // A lost battle sets failed directly; otherwise a running challenge with, say, 6 of 10
        // kills calls Fail().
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

        // Example: 5 of 10 gives 0.5; the result never exceeds 1.
        return Mathf.Clamp01((float)count / (float)threshold);
    }

    protected override bool CheckResult()
    {
        return count >= threshold;
    }
}
