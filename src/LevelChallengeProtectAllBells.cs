/*
 * Fails the level challenge if any bell object is destroyed while the stage is being played.
 * Otherwise it succeeds at the end of a won battle. StartTracking subscribes to the death event of
 * every damagable object. The handler looks only at neutral-tagged objects carrying RingLogic. One
 * such death during the inStage state fails the challenge, unsubscribes and shows a red popup.
 */
using UnityEngine;

public class LevelChallengeProtectAllBells : LevelChallenge
{
    public LevelChallengeProtectAllBells()
    {
        type = LevelChallenge.Type.protectAllBells;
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
                // Formatting with no arguments only changes escaped braces. A stray placeholder
                // throws, and the raw description is returned instead.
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
        // No parameters are needed, so only the base setup runs.
        return base.SetCondition(data);
    }

    public override void StartTracking()
    {
        state = LevelChallenge.State.running;

        DamagableLogic.OnDamagableObjectDie += DamagablePropLogic_OnDamagableObjectDie;
    }

    void DamagablePropLogic_OnDamagableObjectDie(DamagableLogic sender)
    {
        // Only deaths of objects tagged neutral are examined. Enemies and the player's own objects
        // are ignored at this step.
        if (sender.gameObject.CompareTag(GlobalSettings.tag_neutral))
        {
            var inst = sender.GetComponent<RingLogic>();
            // The dead object must carry RingLogic, and the battle must be in the inStage state.
            // Ring deaths in any other battle state, such as after the battle is over, do not fail
            // the challenge.
            if (inst != null && SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage)
            {
                Fail();
                // Unsubscribes right after failing, so losing further bells changes nothing.
                StopTracking();
                PopupProgressUI(Color.red);
            }
        }
    }

    public override void StopTracking()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagablePropLogic_OnDamagableObjectDie;
        // A lost battle fails the challenge. If it is still running here, no bell was lost during
        // the stage, so CheckResult passes and it succeeds.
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
                // The progress text takes no arguments. Placeholders in it throw, and the general
                // state text is shown instead.
                return string.Format(m_textData.progress);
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

    protected override bool CheckResult()
    {
        // Passes unless a bell loss or a lost battle has already marked the challenge failed.
        return state != State.failed;
    }
}
