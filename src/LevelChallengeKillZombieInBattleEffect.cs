/*
 * Tracks a challenge that counts enemy deaths while a given battle effect is on them, succeeding
 * when the count reaches a threshold. SetCondition parses the effect name from param1 and the
 * threshold from param2, and returns false when either fails instead of falling back to a default.
 * On each enemy death the handler asks the dying object's IEffectable whether it carries the
 * effect, and BattleEffectName.none accepts any such enemy. GetCondition looks up a localized
 * effect name so the description can show it next to the threshold. StopTracking settles the
 * result at battle end.
 */
using UnityEngine;

public class LevelChallengeKillZombieInBattleEffect : LevelChallenge
{
    /// <summary>
    /// Kills required; parsed from param2 with no default.
    /// </summary>
    private int threshold;
    /// <summary>
    /// Effect the dying enemy must carry; none accepts every enemy that has an IEffectable.
    /// </summary>
    private BattleEffectName battleEffectName;
    /// <summary>
    /// Qualifying deaths since tracking began.
    /// </summary>
    private int count;

    public LevelChallengeKillZombieInBattleEffect()
    {
        type = Type.killZombieInBattleEffect;
    }

    public override string GetCondition()
    {
        if (m_textData == null)
        {
            return string.Empty;
        }

        try
        {
            // The lookup key is "be_" plus the enum name in lower case, so a value named Abc
            // becomes "be_abc".
            string effectSentence = "be_" + battleEffectName.ToString();
            effectSentence = effectSentence.ToLower();

            // When the key is found, the localized text replaces the key string in effectSentence.
            Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(effectSentence, out effectSentence);

            // threshold fills {0} and the effect text {1}.
            return string.Format(m_textData.description, threshold, effectSentence);
        }
        catch (System.FormatException)
        {
            return m_textData.description;
        }
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);

        if (!EnumExtensions.TryParseEnum<BattleEffectName>(battleEffectName, data.param1, out battleEffectName))
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TEST, DebugLogUtility.Degree.HIGH))
            {
                UnityEngine.Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing effect name from param_1.", data.type.ToString());
            }

            // Returning false reports the configuration as unusable; threshold is not parsed in
            // that case.
            return false;
        }

        if (!int.TryParse(data.param2, out threshold))
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TEST, DebugLogUtility.Degree.HIGH))
            {
                UnityEngine.Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", data.type.ToString());
            }

            // A non-integer param2 also rejects the configuration, though battleEffectName has
            // already been set by then.
            return false;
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
            IEffectable effectable = damagable.GetComponent<IEffectable>();
            if (effectable != null)
            {
                // The none check lets every enemy death with an IEffectable count, whatever
                // effects it carries.
                if (effectable.ContainsEffect(battleEffectName) || BattleEffectName.none == battleEffectName)
                {
                    count++;
                    PopupProgressUI(Color.green);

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

        // Lost battle: failed outright. Otherwise a still-running challenge succeeds if count
        // reached threshold, else Fail() is called.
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
                // count fills {0} and threshold {1}; a bad template falls back to the generic text
                // for the current state.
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

        // Example: 2 of 5 kills gives 0.4; more than 5 clamps to 1.
        return Mathf.Clamp01((float)count / (float)threshold);
    }

    protected override bool CheckResult()
    {
        return count >= threshold;
    }
}
