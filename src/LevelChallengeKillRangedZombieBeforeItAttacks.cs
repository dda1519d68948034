/*
 * Tracks a level challenge that counts enemies dying with a BasicCharacterRangeAttack component
 * whose AttackAmount is still zero or less, and succeeds once that count reaches a configured
 * threshold. SetCondition reads the threshold, and StartTracking subscribes a handler to the
 * global death event. Each qualifying death bumps the counter, flashes a green popup and may
 * finish the challenge early. StopTracking unsubscribes and settles the final state: a lost battle
 * marks it failed, otherwise a still-running challenge succeeds or fails by CheckResult. The text
 * and progress methods turn threshold and count into UI strings and a 0..1 fraction.
 */
using UnityEngine;

public class LevelChallengeKillRangedZombieBeforeItAttacks : LevelChallenge
{
    /// <summary>
    /// Required kills, from param1; 15 when that value is not an integer.
    /// </summary>
    private int threshold;
    /// <summary>
    /// Qualifying deaths seen since tracking began; only ever increases.
    /// </summary>
    private int count;

    public LevelChallengeKillRangedZombieBeforeItAttacks()
    {
        type = Type.killRangedZombieBeforeItAttacks;
    }

    public override string GetCondition()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }

        try
        {
            // The description template receives the threshold as {0}; a template whose
            // placeholders don't fit throws FormatException and is shown unformatted.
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

        // int.TryParse leaves threshold at 0 on failure, so the default must be assigned
        // afterwards; e.g. param1 "abc" gives 15. The method still returns true, so a bad value
        // never rejects the challenge.
        if (!int.TryParse(data.param1, out threshold))
        {
            threshold = 15;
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
        // The event is static, so the handler stays attached across all damagable objects until
        // StopTracking removes it.
        DamagableLogic.OnDamagableObjectDie += DamagableZombieLogic_OnDamagableObjectDie;
    }

    private void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagable)
    {
        if (CustomMethods.HasLayer(damagable.gameObject, GlobalSettings.enemyLayer))
        {
            BasicCharacterRangeAttack zombie = damagable.GetComponent<BasicCharacterRangeAttack>();
            if (zombie != null)
            {
                // Only ranged enemies whose AttackAmount is not above zero count; one with any
                // positive value is ignored.
                if (zombie.AttackAmount <= 0)
                {
                    count++;
                    PopupProgressUI(Color.green);

                    if (CheckResult())
                    {
                        Succeed();
                        // StopTracking detaches the handler so later deaths are not counted; its
                        // own verdict only runs if the state is still running.
                        StopTracking();
                    }
                }
            }
        }
    }

    public override void StopTracking()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;

        // A battle that is over and not won forces the failed state directly, without calling
        // Fail; every other case is judged below.
        if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.battleOver && SingleInstance<BattleController>.Instance.CurrentBattleResult != BattleController.Result.win)
        {
            state = State.failed;
        }
        else
        {
            if (state == State.running)
            {
                // Example: threshold 15 and count 12 when a won battle ends gives Fail(); count 15
                // gives Succeed().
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
                // The progress template receives count as {0} and threshold as {1}; on a format
                // error the generic running or failed text stands in.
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

        // Example: 3 of 15 gives 0.2; counts past the threshold clamp to 1. Idle and completedOnce
        // report 0.
        return Mathf.Clamp01((float)count / (float)threshold);
    }

    protected override bool CheckResult()
    {
        return count >= threshold;
    }
}
