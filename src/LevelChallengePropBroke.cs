/*
 * Counts destroyed props and succeeds once the count reaches a goal read from param1.
 * StartTracking subscribes to the death event of every damagable object. The handler counts only
 * prop deaths, each with a green popup. The challenge succeeds and unsubscribes once cur reaches
 * goal, or StopTracking decides at battle end.
 */
using UnityEngine;

public class LevelChallengePropBroke: LevelChallenge
{
    /// <summary>
    /// Props to destroy. It comes from param1, with 30 as the fallback when parsing fails.
    /// </summary>
    int goal;

    /// <summary>
    /// Props destroyed since tracking started.
    /// </summary>
    int cur;

    public LevelChallengePropBroke()
    {
        type = LevelChallenge.Type.propBroke;
    }

    void HandleOnPropDie(DamagableLogic dl)
    {
        // Only DamagablePropLogic deaths count. For example, the 30th prop with goal 30 makes cur
        // 30.
        if(dl is DamagablePropLogic)
        {
            cur++;
            PopupProgressUI(Color.green);
        }

        // The goal check runs on every death event, including deaths that are not props. With a
        // goal of 0 or less, the first death of anything succeeds.
        if(cur >= goal)
        {
            Succeed();
            StopTracking();
        }
    }

    public override void StartTracking()
    {
        // The handler is subscribed before the state is set to running.
        DamagableLogic.OnDamagableObjectDie += HandleOnPropDie;
        state = State.running;
    }

    public override void StopTracking()
    {
        DamagableLogic.OnDamagableObjectDie -= HandleOnPropDie;

        // A lost battle always fails the challenge. Otherwise a still-running challenge succeeds
        // only if cur has reached goal.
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
				return string.Format(m_textData.description, goal);
			}
			catch(System.FormatException)
			{
				return m_textData.description;
			}
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);

        // Non-numeric param1 falls back to 30, and SetCondition still returns true.
        if (!int.TryParse(data.param1, out goal))
        {
            goal = 30;
        }
        return true;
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
                // Shows destroyed props against goal, for example "12/30". If the text's
                // placeholders do not fit, the general state text is used instead.
                return string.Format(m_textData.progress, cur, goal);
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

        // Fraction of goal reached, for example 12 of 30 gives 0.4, clamped to 1.
        return Mathf.Clamp01(((float)cur) / ((float)goal));
    }

    protected override bool CheckResult()
    {
        return cur >= goal;
    }
}
