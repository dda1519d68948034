/*
 * Base for modifier challenges that change battle rules rather than count player actions.
 * StartTracking marks the challenge running, and StopTracking judges it. Because CheckResult
 * passes in any state other than failed, a running challenge succeeds unless the battle was lost.
 * Subclasses call these base methods and add their own hooks.
 */
using UnityEngine;

public class LevelChallengeMod : LevelChallenge
{
     public LevelChallengeMod()
    {
    }

    public override string GetCondition()
    {
        if(m_textData == null)
            return string.Empty;
        
        // With no arguments, Format only turns doubled braces into single ones.
        return string.Format(m_textData.description);
            
    }
    
    public override void StartTracking()
    {
        state = State.running;
    }

    public override void StopTracking()
    {
        if(SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.battleOver)
        {
            if(SingleInstance<BattleController>.Instance.CurrentBattleResult != BattleController.Result.win)
            {
                state = State.failed;
                return;
            }
        }
        if(state == State.running)
        {
            if(CheckResult())
                Succeed();
            else
                Fail();
        }
    }

    public override string GetProgressInfo()
    {
        if(state == State.completedOnce)
            return string.Empty;
        else if(state == State.running)
            return generalText_Running;
        else if(state == State.success)
            return generalText_Success;
        else if(state == State.failed)
            return generalText_Failed;

        // Idle and any other unlisted state show no text.
        return string.Empty;
    }

    protected override bool CheckResult()
    {
        return state != State.failed;
    }
}
