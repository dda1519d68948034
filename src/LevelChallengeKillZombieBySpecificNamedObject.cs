/*
 * Counts zombie kills dealt by objects whose name contains a configured keyword, and completes at
 * a threshold. SetCondition needs three parameters: the name keyword, the count and a display name
 * for the condition text. StartTracking subscribes to zombie damage events. A damage event whose
 * zombie's HP has dropped to zero, caused by a matching source, counts as a kill. The challenge
 * succeeds and unsubscribes at the threshold, or StopTracking decides at battle end.
 */
using UnityEngine;
using System.Linq;

public class LevelChallengeKillZombieBySpecificNamedObject : LevelChallenge
{
    /// <summary>
    /// Normalized keyword taken from param1 and matched against the damage source's normalized
    /// name.
    /// </summary>
    string objectNameKeyword;

    /// <summary>
    /// Raw param3, used as a lookup key for a localized name in the condition text.
    /// </summary>
    string objectDisplayName;

    int threshold;

    int count;

    public LevelChallengeKillZombieBySpecificNamedObject()
    {
        type = LevelChallenge.Type.killZombieBySpecificNamedObject;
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
                // Both locals start as the display name. TryGetValue overwrites descriptionName
                // even when it misses, so the last branch formats with objectDisplayName directly.
                var descriptionName = objectDisplayName;
                var keyName = objectDisplayName;
                // The lowercased key is tried first, then the exact key. If both miss, the raw
                // param3 text is shown. The description receives {0} = threshold and {1} = name.
                if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(keyName.ToLower(), out descriptionName))
                {
                    return string.Format(m_textData.description, threshold, descriptionName);
                }
                else if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(keyName, out descriptionName))
                {
                    return string.Format(m_textData.description, threshold, descriptionName);
                }
                else
                {
                    return string.Format(m_textData.description, threshold, objectDisplayName);
                }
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

        // Every parameter is required. Any missing or invalid one logs a message when gameplay
        // logging allows it and makes SetCondition return false.
        if (string.IsNullOrEmpty(data.param1))
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogFormat("Failed to set condition of challenge {0}. Param_1 is empty.", data.type.ToString());
            }
            return false;
        }

        // TryParse writes 0 to threshold when it fails, so a rejected condition leaves threshold
        // at 0.
        if (!int.TryParse(data.param2, out threshold))
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogFormat("Failed to set condition of challenge {0}. Error while parsing threshold from param_2.", data.type.ToString());
            }
            return false;
        }

        if (string.IsNullOrEmpty(data.param3))
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogFormat("Failed to set condition of challenge {0}. Param_3 is empty.", data.type.ToString());
            }
            return false;
        }

        // The keyword is stored normalized with the same helper that is applied to source names in
        // the handler, so both sides of the match use the same form.
        objectNameKeyword = data.param1.KeepAlphabeticalAndTransToLower();

        objectDisplayName = data.param3;

        return true;
    }

    public override void StartTracking()
    {
        state = LevelChallenge.State.running;

        DamagableZombieLogic.OnZombieDamaged += DamagableZombieLogic_OnZombieDamaged;
    }

    void DamagableZombieLogic_OnZombieDamaged(DamagableZombieLogic zombie, CalculatedDamageData damageData)
    {
        // An empty name stands in for a missing source so the normalization below has a string to
        // work on. The null check in the condition still rejects these events.
        string sourceName = damageData.source == null ? string.Empty : damageData.source.name;

        // Counts only hits that leave the zombie at zero or less HP, come from a source whose
        // normalized name contains the keyword, and land on a zombie without SuicideBomberMove.
        if (damageData.source != null && zombie.CurrentHP <= 0 && sourceName.KeepAlphabeticalAndTransToLower().ContainsString(objectNameKeyword, System.StringComparison.OrdinalIgnoreCase) && zombie.GetComponent<SuicideBomberMove>() == null)
        {
            count++;
            PopupProgressUI(Color.green);
            // Reaching the threshold succeeds and unsubscribes, so further kills are not counted.
            if (CheckResult())
            {
                Succeed();
                StopTracking();
            }
        }
    }

    public override void StopTracking()
    {
        DamagableZombieLogic.OnZombieDamaged -= DamagableZombieLogic_OnZombieDamaged;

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
                // Shows kills against threshold, for example "2/5". If the placeholders do not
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

        // Fraction of the threshold reached, for example 2 of 5 gives 0.4, clamped to 1.
        return Mathf.Clamp01(((float)count) / ((float)threshold));
    }

    protected override bool CheckResult()
    {
        return count >= threshold;
    }
}
