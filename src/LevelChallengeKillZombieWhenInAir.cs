/*
 * Tracks a challenge that counts enemies whose ZombieLogic has isInTheAir set when they die, and
 * succeeds when the count reaches a threshold from param1. StartTracking subscribes to the global
 * death event, and each airborne kill increments the count, shows a green popup and may complete
 * the challenge at once. StopTracking unsubscribes and decides the outcome, forcing failure when
 * the battle is over and not won. The text and progress methods present count against threshold.
 */
using UnityEngine;

public class LevelChallengeKillZombieWhenInAir : LevelChallenge
{
    /// <summary>
    /// Required airborne kills; 10 when param1 is not an integer.
    /// </summary>
    private int threshold;
    /// <summary>
    /// Airborne kills counted so far.
    /// </summary>
    private int count;

    public LevelChallengeKillZombieWhenInAir()
    {
        type = Type.killZombieWhenInAir;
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

        // TryParse leaves 0 on failure, replaced by the default of 10; the method returns true
        // regardless.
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
            // Enemies lacking a ZombieLogic component are ignored.
            ZombieLogic zombie = damagable.GetComponent<ZombieLogic>();
            if (zombie != null)
            {
                // Only the flag's value at the moment of death decides whether the kill counts.
                if (zombie.isInTheAir)
                {
                    count++;
                    PopupProgressUI(Color.green);

                    if (CheckResult())
                    {
                        Succeed();
                        // Detaching the handler prevents further counting; StopTracking's verdict
                        // branch runs only if the state is still running.
                        StopTracking();
                    }
                }
            }
        }
    }

    public override void StopTracking()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;

        // Lost battle means failed; otherwise a still-running challenge succeeds with count at or
        // above threshold, e.g. 10 of 10, and fails below it.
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
                // count fills {0} and threshold {1}; a mismatched template yields the generic
                // running or failed text.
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

        // Example: 7 of 10 gives 0.7; larger counts clamp to 1.
        return Mathf.Clamp01((float)count / (float)threshold);
    }

    protected override bool CheckResult()
    {
        return count >= threshold;
    }
}
