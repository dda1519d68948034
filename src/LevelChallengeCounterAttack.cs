/*
 * Counts counter-attack hits on zombies and succeeds once the count reaches a configured
 * threshold. SetCondition reads the threshold from param1. StartTracking subscribes to zombie
 * damage events, and each counter hit bumps count and shows a green progress popup. The challenge
 * succeeds and unsubscribes early at the threshold, or StopTracking decides at battle end.
 */
using UnityEngine;

public class LevelChallengeCounterAttack : LevelChallenge
{
    /// <summary>
    /// Counter hits needed. It comes from param1, with 30 as the fallback when parsing fails.
    /// </summary>
    int threshold;

    /// <summary>
    /// Counter hits seen since tracking started.
    /// </summary>
    int count;

    public LevelChallengeCounterAttack()
    {
        type = LevelChallenge.Type.counterAttack;
    }

    public override string GetCondition()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }
        else
        {
            try
            {
                return string.Format(m_textData.description, threshold);
            }
			catch (System.FormatException)
			{
				return m_textData.description;
			}
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);

        // Unparsable input, such as an empty param1, falls back to 30 and still returns true, so
        // the challenge is usable with the default.
        if (!int.TryParse(data.param1, out threshold))
        {
            threshold = 30;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", data.type.ToString());
            }
        }

        return true;
    }

    public override void StartTracking()
    {
        state = LevelChallenge.State.running;

        DamagableZombieLogic.OnZombieDamaged += DamagableZombieLogic_OnZombieDamaged;
    }

    void DamagableZombieLogic_OnZombieDamaged(DamagableZombieLogic zombie, CalculatedDamageData damageDataq)
    {
        // Only hits flagged as counters count, and every such hit counts, whichever zombie it
        // lands on.
        if (damageDataq.isCounter)
        {
            count++;
            PopupProgressUI(Color.green);
            // Reaching the threshold succeeds at once and unsubscribes, so no further counter hits
            // are counted.
            if (CheckResult())
            {
                Succeed();
                StopTracking();
            }
        }

    }

    public override void StopTracking()
    {
        DamagableZombieLogic.OnZombieDamaged -= DamagableZombieLogic_OnZombieDamaged;

        // A lost battle always fails the challenge. If it is still running at that point, success
        // is decided by whether count has reached threshold.
        if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.battleOver &&
            SingleInstance<BattleController>.Instance.CurrentBattleResult != BattleController.Result.win)
        {
            state = LevelChallenge.State.failed;
        }
        else if (state == LevelChallenge.State.running)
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

    public override string GetProgressInfo()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }

        if (state == LevelChallenge.State.completedOnce)
        {
            return string.Empty;
        }

        else if (state == LevelChallenge.State.running ||
                 state == LevelChallenge.State.failed)
        {
            
			try
			{
				// Fills the progress text with count and threshold, for example "{0}/{1}" gives
				// "12/30". If the text's placeholders do not fit, the general state text is used
				// instead.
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

        else if (state == LevelChallenge.State.success)
        {
            return generalText_Success;
        }

        else
        {
            return string.Empty;
        }
    }

    public override float GetProgress()
    {
        if (state == State.completedOnce ||
            state == State.inactive)
        {
            return 0;
        }

        // Fraction of the threshold reached: 12 of 30 gives 0.4, and 45 of 30 is clamped to 1.
        return Mathf.Clamp01(((float)count) / ((float)threshold));
    }

    protected override bool CheckResult()
    {
        return count >= threshold;
    }
}
