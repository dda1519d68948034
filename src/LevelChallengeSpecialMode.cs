/*
 * Gives special-mode challenges a fixed lifecycle. SetCondition always accepts and StartTracking
 * marks the challenge running. StopTracking fails it on a lost battle, and otherwise, if it is
 * still running, settles it through CheckResult.
 */
using UnityEngine;

// Base class of heavy zombie / invert flipper etc.
public class LevelChallengeSpecialMode : LevelChallenge
{
    public LevelChallengeSpecialMode() 
    {}

    public override bool SetCondition (LevelChallengeData data)
    {
        base.SetCondition(data);
        return true;
    }

    public override string GetCondition ()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }

        return string.Format(m_textData.description);
    }

    public override void StartTracking ()
    {
        state = State.running;
    }

    public override void StopTracking ()
    {
        // A battle that is over without a win fails the challenge directly, skipping both Succeed
        // and Fail.
        if
        (
            SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.battleOver &&
            SingleInstance<BattleController>.Instance.CurrentBattleResult != BattleController.Result.win
        )
        {
            state = State.failed;
        }
        else if (state == State.running)
        {
            // In this class CheckResult returns true for a running state, so this branch succeeds
            // unless a subclass overrides CheckResult.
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

    public override string GetProgressInfo ()
    {
        // A challenge already completed once shows no progress text.
        if (state == State.completedOnce) return string.Empty;

        if (state == State.running) return generalText_Running;
        else if (state == State.success) return generalText_Success;
        else if (state == State.failed) return generalText_Failed;

        return string.Empty;
    }

    protected override bool CheckResult ()
    {
        return state != State.failed;
    }
}
