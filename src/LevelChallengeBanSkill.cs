/*
 * Fails a level challenge as soon as any skill button is clicked during tracking. StartTracking
 * subscribes to the skill-button event, the handler fails the challenge and unsubscribes, and
 * StopTracking also resolves the outcome when the battle ends.
 */
using UnityEngine;

public class LevelChallengeBanSkill : LevelChallenge
{
    public LevelChallengeBanSkill()
    {
        type = LevelChallenge.Type.banSkill;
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
                // Formatting with no arguments turns escaped braces such as "{{" into "{". A
                // placeholder like "{0}" throws FormatException, and the catch then returns the
                // raw description.
                return string.Format(m_textData.description);
            }
            catch (System.FormatException)
            {
                return m_textData.description;
            }
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        // This challenge needs no parameters, so only the base setup runs and its result is
        // returned as is.
        return base.SetCondition(data);
    }

    public override void StartTracking()
    {
        state = State.running;

        BattleButtonSkill.OnSkillButtonClicked += BattleButtonSkill_OnSkillButtonClicked;
    }

    void BattleButtonSkill_OnSkillButtonClicked()
    {
        // A single click is enough to fail. StopTracking then unsubscribes the handler so later
        // clicks are not handled.
        Fail();
        StopTracking();
    }

    public override void StopTracking()
    {
        // The handler is removed first so that it stays subscribed only until tracking stops.
        BattleButtonSkill.OnSkillButtonClicked -= BattleButtonSkill_OnSkillButtonClicked;

        // A lost battle fails the challenge. If the challenge is still running when tracking
        // stops, nothing has failed it, so CheckResult passes and Succeed is called.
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
        // Maps each state to the matching shared general text. completedOnce and any other state
        // return an empty string.
        if (state == LevelChallenge.State.completedOnce)
        {
            return string.Empty;
        }

        else if (state == LevelChallenge.State.running)
        {
            return generalText_Running;
        }

        else if (state == LevelChallenge.State.success)
        {
            return generalText_Success;
        }

        else if (state == LevelChallenge.State.failed)
        {
            return generalText_Failed;
        }

        else
        {
            return string.Empty;
        }
    }

    protected override bool CheckResult()
    {
        return state != State.failed;
    }
}
