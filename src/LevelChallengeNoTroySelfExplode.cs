/*
 * Fails the level challenge the moment any Troy zombie reaches the ship and explodes. Otherwise it
 * succeeds at the end of a won battle. StartTracking subscribes to the explosion event. The
 * handler fails the challenge, unsubscribes through StopTracking and shows a red popup. If no
 * explosion happens, StopTracking at battle end decides the result.
 */
using UnityEngine;

public class LevelChallengeNoTroySelfExplode : LevelChallenge
{
    public LevelChallengeNoTroySelfExplode()
    {
        type = LevelChallenge.Type.noTroySelfExplode;
    }

    public override string GetCondition()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }
        else
        {
            // Formats with no arguments, which only changes escaped braces. There is no
            // FormatException catch here, unlike in GetProgressInfo.
            return string.Format(m_textData.description);
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        // No parameters are needed, so the base result is returned unchanged.
        return base.SetCondition(data);
    }

    public override void StartTracking()
    {
        state = LevelChallenge.State.running;

        ZombieTroy.OnZombieTroyApproachToShipAndExplode += ZombieTroy_OnZombieTroyApproachToShipAndExplode;
    }

    void ZombieTroy_OnZombieTroyApproachToShipAndExplode(ZombieTroy troy)
    {
        // A single explosion is enough to fail. StopTracking then unsubscribes, so later
        // explosions are not handled.
        Fail();
        StopTracking();
        PopupProgressUI(Color.red);
    }

    public override void StopTracking()
    {
        ZombieTroy.OnZombieTroyApproachToShipAndExplode -= ZombieTroy_OnZombieTroyApproachToShipAndExplode;
        // A lost battle fails the challenge. If the challenge is still running here, no explosion
        // has failed it, so CheckResult passes and it succeeds.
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
                // The progress text takes no arguments. A text that contains placeholders throws,
                // and the general state text is shown instead.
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
        // Passes unless an explosion or a lost battle has already marked the challenge failed.
        return state != State.failed;
    }
}
