/*
 * Tracks a challenge that fails as soon as any object on the character layer dies, and otherwise
 * succeeds when tracking stops after a battle that was not lost. It has no numeric parameters; the
 * state alone carries the result.
 */
using UnityEngine;

public class LevelChallengeNoHumanDie : LevelChallenge
{
    public LevelChallengeNoHumanDie()
    {
        type = Type.noHumanDie;
    }

    public override string GetCondition()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }

        try
        {
            // Formatting with no arguments means a template containing placeholders throws
            // FormatException, and the raw text is returned.
            return string.Format(m_textData.description);
        }
        catch (System.FormatException)
        {
            return m_textData.description;
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);

        return true;
    }

    public override void StartTracking()
    {
        state = State.running;
        DamagableLogic.OnDamagableObjectDie += DamagableZombieLogic_OnDamagableObjectDie;
    }

    private void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagable)
    {
        // Only deaths on the character layer matter; enemy deaths are ignored.
        if (CustomMethods.HasLayer(damagable.gameObject, GlobalSettings.characterLayer))
        {
            // Fail runs first, then StopTracking detaches the handler so later deaths are not
            // handled again, and the red popup shows the failure.
            Fail();

            StopTracking();

            PopupProgressUI(Color.red);
        }
    }

    public override void StopTracking()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;

        if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.battleOver && SingleInstance<BattleController>.Instance.CurrentBattleResult != BattleController.Result.win)
        {
            state = State.failed;
        }
        else
        {
            if (state == State.running)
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
    }

    /// <summary>
    /// No m_textData check is needed here because every branch returns either empty text or one of
    /// the general texts.
    /// </summary>
    public override string GetProgressInfo()
    {
        if (state == State.completedOnce)
        {
            return string.Empty;
        }
        else if (state == State.running)
        {
            return string.Format(generalText_Running);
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
        // Passes unless the challenge has already failed; e.g. StopTracking at a won battle's end
        // with the state still running calls Succeed().
        return state != State.failed;
    }
}
