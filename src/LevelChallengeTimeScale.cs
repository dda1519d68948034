/*
 * Sets the slow-motion base time scale multiplier from the challenge parameter for the battle, and
 * judges the result when tracking stops.
 */
using UnityEngine;
using System.Globalization;
public class LevelChallengeTimeScale : LevelChallenge
{
    float baseTimeScale = 1f;

    public LevelChallengeTimeScale()
    {
        type = Type.timeScale;
    }
    public override string GetCondition()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }
        try
        {
            return string.Format(m_textData.description, baseTimeScale*100);
        }
        catch (System.FormatException)
        {
            return m_textData.description;
        }
    }
    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);
        // Parsed with the invariant culture and not clamped; unparseable text gives 2. The
        // description shows the value times 100, so 0.5 appears as 50.
        if (!float.TryParse(data.param1, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out baseTimeScale))
        {
            baseTimeScale = 2f;
        }
        return true;
    }
    public override void StartTracking()
    {
        state = State.running;
        SingleInstance<PinballUtility>.Instance.slowMotion.baseTimeScaleMultiplier = baseTimeScale;
    }
    public override void StopTracking()
    {
        // A finished battle that is not a win marks the challenge failed directly, without going
        // through Fail. Otherwise a running challenge is judged; because state is running there,
        // CheckResult returns true and Succeed runs.
        if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.battleOver && SingleInstance<BattleController>.Instance.CurrentBattleResult != BattleController.Result.win)
        {
            state = State.failed;
        }
        else if (state == State.running)
        {
            if(CheckResult())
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
        // completedOnce shows nothing, and the three tracked states map to the shared running,
        // success and failed texts.
        if (state == State.completedOnce)
        {
            return string.Empty;
        }
        if (state == State.running)
        {
            return generalText_Running;
        }
        else if (state == State.success)
        {
            return generalText_Success;
        }
        else if (state == State.failed)
        {
            return generalText_Failed;
        }
        return string.Empty;
    }

    protected override bool CheckResult()
    {
        return state != State.failed;
    }
}
