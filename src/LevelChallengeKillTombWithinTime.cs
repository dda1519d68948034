/*
 * Tracks a challenge about destroying enemy tombs quickly: an enemy dying with a TombLogic counts
 * when its LifeTime is at most timeThreshold. The challenge succeeds once amountThreshold such
 * tombs are counted. SetCondition reads the time limit from param1 and the required amount from
 * param2, each with its own default. StartTracking hooks the global death event, and StopTracking
 * unhooks it and decides success or failure unless the battle was lost. The UI methods report
 * count against amountThreshold, while the description shows both limits.
 */
using UnityEngine;

public class LevelChallengeKillTombWithinTime : LevelChallenge
{
    /// <summary>
    /// Tombs destroyed within the time limit so far.
    /// </summary>
    private int count = 0;
    /// <summary>
    /// Inclusive upper bound on a tomb's LifeTime for it to count; param1, default 10.
    /// </summary>
    private int timeThreshold = 10;
    /// <summary>
    /// Number of qualifying tombs needed; param2, default 1.
    /// </summary>
    private int amountThreshold = 1;

    public LevelChallengeKillTombWithinTime()
    {
        type = Type.killTombWithinTime;
    }

    public override string GetCondition()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }

        try
        {
            // The description takes the amount as {0} and the time limit as {1}, the reverse of
            // the param1/param2 order in SetCondition.
            return string.Format(m_textData.description, amountThreshold, timeThreshold);
        }
        catch (System.FormatException)
        {
            return m_textData.description;
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);

        // Each parse falls back separately, so a bad param1 with a good param2 keeps the parsed
        // amount; TryParse's 0 on failure is overwritten by the default.
        if (!int.TryParse(data.param1, out timeThreshold))
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                UnityEngine.Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_1.", data.type.ToString());
            }

            timeThreshold = 10;
        }

        if (!int.TryParse(data.param2, out amountThreshold))
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                UnityEngine.Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", data.type.ToString());
            }

            amountThreshold = 1;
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
            TombLogic zombie = damagable.GetComponent<TombLogic>();
            if (zombie != null)
            {
                // Example: with timeThreshold 10, a tomb whose LifeTime is 8 or exactly 10 counts,
                // one at 12 does not.
                if (zombie.LifeTime <= timeThreshold)
                {
                    count++;
                    PopupProgressUI(Color.green);

                    // With the default amountThreshold of 1, the first qualifying tomb completes
                    // the challenge.
                    if (CheckResult())
                    {
                        Succeed();
                        StopTracking();
                    }
                }
            }
        }
    }

    public override void StopTracking()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;

        // A lost battle marks the challenge failed; otherwise a still-running one succeeds only if
        // count reached amountThreshold.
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
                // Progress text shows count as {0} against amountThreshold as {1}, not the time
                // limit.
                return string.Format(m_textData.progress, count, amountThreshold);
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

        // Example: 1 of 2 tombs gives 0.5; values above the amount clamp to 1.
        return Mathf.Clamp01((float)count / (float)amountThreshold);
    }

    protected override bool CheckResult()
    {
        return count >= amountThreshold;
    }
}
