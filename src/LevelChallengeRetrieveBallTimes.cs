/*
 * Limits how many times the reload button may be pressed during a battle. It is an inverted
 * counter: count rises with each press, and the challenge fails as soon as count exceeds the
 * threshold. StartTracking subscribes to the reload-button event, and each press bumps count and
 * shows a popup. Going over the limit fails the challenge and unsubscribes. A won battle that
 * stays within the limit succeeds in StopTracking.
 */
using UnityEngine;
using System.Linq;

public class LevelChallengeRetrieveBallTimes : LevelChallenge
{
    /// <summary>
    /// Highest allowed number of presses. It comes from param1, and 0 means no presses at all are
    /// allowed.
    /// </summary>
    int threshold;

    int count;

    public LevelChallengeRetrieveBallTimes() : base()
    {
        type = LevelChallenge.Type.retrieveBallTimes;
        // Progress counts toward failure rather than success for this challenge.
        negativeProgress = true;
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

        // Non-numeric or negative input falls back to 1. An explicit 0 is kept as a valid limit.
        if (!int.TryParse(data.param1, out threshold) || threshold < 0)
        {
            threshold = 1;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_1.", data.type.ToString());
            }
        }

        return true;
    }

    public override void StartTracking()
    {
        state = LevelChallenge.State.running;

        BattleButtonReload.OnReloadButtonClicked += BattleButtonReload_OnReloadButtonClicked;
    }

    void BattleButtonReload_OnReloadButtonClicked()
    {
        // Every press counts, including the one that crosses the limit. Even the press that causes
        // failure shows a green popup.
        count++;
        PopupProgressUI(Color.green);
        // With threshold 2, the third press makes count 3, which is greater than 2, so the
        // challenge fails and stops listening.
        if (!CheckResult())
        {
            Fail();
            StopTracking();
        }
    }

    public override void StopTracking()
    {
        BattleButtonReload.OnReloadButtonClicked -= BattleButtonReload_OnReloadButtonClicked;

        // A lost battle always fails the challenge. Otherwise a still-running challenge succeeds
        // because count is still at or below threshold.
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
                // Shows presses against the limit, for example "1/2". If the placeholders do not
                // fit, the general state text is used instead.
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

        // Divides by threshold + 1, so a limit of 0 never divides by zero and the value first
        // reaches 1 on the press that breaks the limit. With threshold 2, one press gives about
        // 0.33 and three presses give 1.
        return Mathf.Clamp01(((float)count) / (float)(threshold + 1));
    }

    protected override bool CheckResult()
    {
        // Passes while presses are at or below the limit, for example count 2 with threshold 2.
        return threshold >= count;
    }
}
