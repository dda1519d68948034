/*
 * Counts direct pinball shots that hit objects during a battle and succeeds once the count reaches
 * a threshold read from the challenge data. SetCondition must run before StartTracking so
 * threshold holds the parsed value. StartTracking subscribes the hit handler, which raises count
 * and can end the challenge early. StopTracking unsubscribes and judges count against threshold
 * unless the battle was lost. GetCondition, GetProgressInfo and GetProgress turn count and
 * threshold into text and a 0 to 1 fraction.
 */
using UnityEngine;

public class LevelChallengeBullsEyeAmount : LevelChallenge
{
    private int count;
    private int threshold = 15;

    public LevelChallengeBullsEyeAmount()
    {
        type = Type.bullsEyeAmount;
    }

    public override string GetCondition()
    {
        if(m_textData == null)
            return string.Empty;

        try
        {
            // The description takes threshold as {0}. A description that uses a higher index or
            // has unbalanced braces throws FormatException and falls back to the raw text.
            return string.Format(m_textData.description, threshold);
        }
        catch(System.FormatException)
        {
            return m_textData.description;
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);
        if(!int.TryParse(data.param1, out threshold))
        {
            if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
                Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", data.type.ToString());
            // int.TryParse writes 0 into threshold when it fails, so the default 15 is restored
            // here. Otherwise count >= 0 would pass at once.
            threshold = 15;
        }
        
        return true;
    }

    public override void StartTracking()
    {
        state = State.running;
        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
    }

    private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
    {
        if(isDirectShoot)
        {
            // Only direct shots count, and each one adds one.
            ++count;
            PopupProgressUI(Color.green);
            if(CheckResult())
            {
                Succeed();
                // Unsubscribes right away, so later hits no longer change count.
                StopTracking();
            }
        }
    }

    public override void StopTracking()
    {
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
        // A battle that ended without a win sets failed directly and returns before count is
        // judged.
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
        if(m_textData == null)
            return string.Empty;

        if(state == State.completedOnce)
            return string.Empty;
        else if(state == State.running || state == State.failed)
        {
            try
            {
                // {0} is count and {1} is threshold, for example 6 and 15. A failed challenge
                // still shows how far it got.
                return string.Format(m_textData.progress, count, threshold);
            }
            catch(System.FormatException)
            {
                if(state == State.running)
                    return generalText_Running;
                else return generalText_Failed;
            }
        }
        else if(state == State.success)
            return generalText_Success;

        return string.Empty;
    }

    public override float GetProgress()
    {
        if(state == State.completedOnce || state == State.idle)
            return 0;
        // For example, 6 hits of 15 give 0.4, and 20 hits give 1.33, clamped to 1.
        return Mathf.Clamp01((float)count / threshold);
    }

    protected override bool CheckResult()
    {
        return count >= threshold;
    }
}
