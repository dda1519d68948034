/*
 * Tracks a challenge that counts enemies dying with a ZombieWarriorEquipmentLogic whose first
 * equipment entry is no longer equipped, succeeding once the count reaches a threshold read from
 * param1. StartTracking attaches a handler to the global death event. Each qualifying death
 * increments the counter, shows a green popup and can end the challenge at once. StopTracking
 * detaches the handler and settles the result, treating a lost battle as failure and otherwise
 * comparing count with threshold. The text and progress methods format these two numbers for the
 * UI.
 */
using UnityEngine;

public class LevelChallengeKillShieldZombieWithNoShield : LevelChallenge
{
    /// <summary>
    /// Required kills; defaults to 10 when param1 is not an integer.
    /// </summary>
    private int threshold;
    /// <summary>
    /// Qualifying deaths since tracking started.
    /// </summary>
    private int count;

    public LevelChallengeKillShieldZombieWithNoShield()
    {
        type = Type.killShieldZombieWithNoShield;
    }

    public override string GetCondition()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }

        try
        {
            return string.Format(m_textData.description, threshold);
        }
        catch (System.FormatException)
        {
            return m_textData.description;
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);

        // On a failed parse TryParse writes 0, which the default of 10 then replaces; the method
        // returns true either way, so the challenge is never rejected.
        if (!int.TryParse(data.param1, out threshold))
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                UnityEngine.Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", data.type.ToString());
            }

            threshold = 10;
        }

        return true;
    }

    public override void StartTracking()
    {
        state = State.running;
        DamagableLogic.OnDamagableObjectDie += DamagableZombieLogic_OnDamagableObjectDie;
    }

    private void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagable)
    {
        if (CustomMethods.HasLayer(damagable.gameObject, GlobalSettings.enemyLayer))
        {
            // Enemies without this component are skipped entirely.
            ZombieWarriorEquipmentLogic zombie = damagable.GetComponent<ZombieWarriorEquipmentLogic>();
            if (zombie != null)
            {
                // The length check keeps the index below from throwing on an empty equipment list;
                // such enemies never count.
                if (zombie.Equipoments.Count > 0)
                {
                    // Only the first entry is examined; any state other than Equipped counts as
                    // shieldless.
                    if (zombie.Equipoments[0].State != EquipmentState.Equipped)
                    {
                        count++;
                        PopupProgressUI(Color.green);

                        if (CheckResult())
                        {
                            Succeed();
                            // Detaching here stops further deaths from raising count;
                            // StopTracking's own verdict runs only while the state is still
                            // running.
                            StopTracking();
                        }
                    }
                }
            }
        }
    }

    public override void StopTracking()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;

        // Battle over without a win sets failed straight away; otherwise a still-running challenge
        // is decided by CheckResult, e.g. count 7 of 10 when a won battle ends calls Fail().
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

    public override string GetProgressInfo()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }

        if (state == State.completedOnce)
        {
            return string.Empty;
        }
        else if (state == State.running || state == State.failed)
        {
            try
            {
                // count fills {0} and threshold {1}; a mismatched template falls back to the
                // generic text for the current state.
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
        else if (state == State.success)
        {
            return generalText_Success;
        }

        return string.Empty;
    }

    public override float GetProgress()
    {
        if (state == State.completedOnce || state == State.idle)
        {
            return 0;
        }

        // Example: 4 kills of 10 gives 0.4; 11 kills clamps to 1.
        return Mathf.Clamp01((float)count / (float)threshold);
    }

    protected override bool CheckResult()
    {
        return count >= threshold;
    }
}
