/*
 * Tracks a streak challenge that succeeds when threshold enemies die within a window of time
 * seconds, measured from the first kill of the current streak. Every death on the enemy layer
 * counts, with no component check. A kill arriving after the window has passed starts a new streak
 * at 1. StopTracking settles the result from the last streak when the battle ends without a loss.
 */
using UnityEngine;

public class LevelChallengeKillZombieWithinTime : LevelChallenge
{
    /// <summary>
    /// Kills in the current streak.
    /// </summary>
    private int count = 0;
    /// <summary>
    /// Time.time at which the current streak began; starts at 0.
    /// </summary>
    private float lastCountTime;
    /// <summary>
    /// Kills needed in one streak; param1, default 10.
    /// </summary>
    private int threshold = 10;
    /// <summary>
    /// Window length in seconds; param2, default 5.
    /// </summary>
    private int time = 5;

    public LevelChallengeKillZombieWithinTime()
    {
        type = Type.killZombieWithinTime;
    }

    public override string GetCondition()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }

        try
        {
            return string.Format(m_textData.description, threshold, time);
        }
        catch (System.FormatException)
        {
            return m_textData.description;
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);

        if (!int.TryParse(data.param1, out threshold))
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                UnityEngine.Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_1.", data.type.ToString());
            }

            threshold = 10;
        }

        if (!int.TryParse(data.param2, out time))
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                UnityEngine.Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", data.type.ToString());
            }

            time = 5;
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
            // The window is measured from the streak's first kill, since lastCountTime changes
            // only here. Example with time 5 and threshold 3: kills at 10.0, 12.0 and 14.5 give
            // counts 1, 2, 3 and succeed; a kill at 15.5 instead of 14.5 would start a new streak.
            if (Time.time - lastCountTime > time)
            {
                lastCountTime = Time.time;
                // The restart uses 1 because this kill belongs to the new streak; CheckResult is
                // not consulted on this branch.
                count = 1;
            }
            else
            {
                // Early in the battle lastCountTime is still 0, so with time 5 a kill at Time.time
                // 3 lands here and count goes from 0 to 1.
                count++;

                if (CheckResult())
                {
                    Succeed();
                    StopTracking();
                }
            }
        }
    }

    public override void StopTracking()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;

        // A lost battle means failed; otherwise a running challenge passes only if the last streak
        // reached threshold.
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
                // Progress shows the current streak against threshold, so the shown count can drop
                // back after a reset.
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

        // Example: a streak of 4 with threshold 10 gives 0.4.
        return Mathf.Clamp01((float)count / (float)threshold);
    }

    protected override bool CheckResult()
    {
        return count >= threshold;
    }
}
