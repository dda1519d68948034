/*
 * Counts deaths of evolved shield-carrying enemies whose fatal blow came from a flipper, and
 * completes when the count reaches a threshold. SetCondition reads the threshold from param1.
 * StartTracking subscribes to the death event of every damagable object. The handler filters by
 * layer, component, tier and killing source, then bumps count and shows a green popup. The
 * challenge succeeds and unsubscribes at the threshold, or StopTracking decides when the battle
 * ends.
 */
using UnityEngine;
using System.Linq;

public class LevelChallengeKillEliteShieldZombieByFlipper : LevelChallenge
{
    /// <summary>
    /// Qualifying kills needed. It comes from param1, with 3 as the fallback when parsing fails.
    /// </summary>
    int threshold;

    int count;

    public LevelChallengeKillEliteShieldZombieByFlipper()
    {
        type = LevelChallenge.Type.killEliteShieldZombieByFlipper;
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

        // Non-numeric param1 falls back to 3, and the condition still counts as set.
        if (!int.TryParse(data.param1, out threshold))
        {
            threshold = 3;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", data.type.ToString());
            }
        }

        return true;
    }

    public override void StartTracking()
    {
        state = LevelChallenge.State.running;

        DamagableLogic.OnDamagableObjectDie += DamagableZombieLogic_OnDamagableObjectDie;
    }

    void DamagableZombieLogic_OnDamagableObjectDie(DamagableLogic damagable)
    {
        // Only deaths of objects on the enemy layer are considered.
        if (damagable.gameObject.HasLayer(GlobalSettings.enemyLayer))
        {
            var zombieWarrrior = damagable.GetComponent<ZombieWarriorSpellCaster>();
            // The dying object must carry ZombieWarriorSpellCaster and be at tier 2 or higher
            // through its IEvolvable component. A tier 1 warrior is ignored.
            if (zombieWarrrior != null && zombieWarrrior.GetComponent<IEvolvable>().Tier >= 2)
            {
                // The fatal damage source must exist and carry FlipperHitterLogic. A warrior
                // killed by any other source does not count.
                if (damagable.LastFatalDamageSource != null && damagable.LastFatalDamageSource.GetComponent<FlipperHitterLogic>() != null)
                {
                    count++;
                    PopupProgressUI(Color.green);
                    // Succeeds and unsubscribes as soon as the count reaches threshold, so later
                    // kills are not counted.
                    if (CheckResult())
                    {
                        Succeed();
                        StopTracking();
                    }
                }

            }
        }
    }

    public override void StopTracking()
    {
        DamagableLogic.OnDamagableObjectDie -= DamagableZombieLogic_OnDamagableObjectDie;

        // A lost battle always fails the challenge. Otherwise a still-running challenge succeeds
        // only if count has reached threshold.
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
                // Shows kills against threshold, for example "1/3". If the text's placeholders do
                // not fit, the general state text is used instead.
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

        // Fraction of the threshold reached, for example 1 of 3 gives about 0.33, clamped to 1 at
        // or above threshold.
        return Mathf.Clamp01(((float)count) / ((float)threshold));
    }

    protected override bool CheckResult()
    {
        return count >= threshold;
    }
}
