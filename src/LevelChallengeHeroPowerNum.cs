/*
 * Succeeds when the battle's total skill uses reach a goal. There is no event to listen to; the
 * challenge reads BattleController.skillUsesTotal whenever it needs the current value. Success can
 * be granted early, when progress text is requested, or at battle end in StopTracking.
 */
using UnityEngine;

public class LevelChallengeHeroPowerNum: LevelChallenge
{
    /// <summary>
    /// Skill uses required. It comes from param1, with 10 as the fallback when parsing fails.
    /// </summary>
    int goal;

    public LevelChallengeHeroPowerNum()
    {
        type = LevelChallenge.Type.heroPowerNum;
    }

    public override void StartTracking()
    {
        // Only the state changes here, because progress is read from BattleController rather than
        // collected from events.
        state = State.running;
    }

    public override void StopTracking()
    {
        // A lost battle always fails the challenge. Otherwise a still-running challenge succeeds
        // only if the skill-use total has reached goal.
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

        // Non-numeric param1 falls back to a goal of 10, and SetCondition still returns true.
        if (!int.TryParse(data.param1, out goal))
        {
            goal = 10;
        }
        return true;
    }

    public override string GetProgressInfo()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }

        // Asking for progress text also checks for success. Once the total reaches goal while
        // running, the challenge succeeds here, before the battle ends.
        if (state == State.running && CheckResult())
        {
            Succeed();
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
                // Shows the battle's skill-use total against goal, for example "4/10".
                return string.Format(m_textData.progress, SingleInstance<BattleController>.Instance.skillUsesTotal, goal);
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

        // Fraction of goal used: 4 uses out of 10 gives 0.4, and anything at or above goal gives
        // 1.
        return Mathf.Clamp01(((float)SingleInstance<BattleController>.Instance.skillUsesTotal) / ((float)goal));
    }

    protected override bool CheckResult()
    {
        return SingleInstance<BattleController>.Instance.skillUsesTotal >= goal;
    }
}
