/*
 * Counts combo events and, every comboThreshold combos, raises the BattleController's bounce
 * strength and pinball max velocity multipliers to ballVelocityMultiplier for duration real-time
 * seconds. Start resets the counter and subscribes to ComboManager.OnComboAdded. The handler runs
 * SlowMotionCoroutine on the BattleController, which sets both multipliers, waits, then puts them
 * back to 1. End unsubscribes and writes 1 to both at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
public class TalentPassive_Alien_FasterThanLight : TalentPassive
{
    /// <summary>
    /// Remaining boost time in unscaled seconds; zero or below means no boost is running.
    /// </summary>
    float slowMotionTimer = 0;
    int count = 0;
    int comboThreshold = 20;

    float ballVelocityMultiplier = 2;
    float duration = 8;


    public TalentPassive_Alien_FasterThanLight(Talent.SerializedData _data)
    {
        data = _data;
        // comboThreshold must be nonzero, since the handler takes count modulo it.
        if (!int.TryParse(data.param_1, out comboThreshold))
        {
            comboThreshold = 20;
        }
        if (!float.TryParse(data.param_2, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ballVelocityMultiplier))
        {
            ballVelocityMultiplier = 2;
        }
        if (!float.TryParse(data.param_3, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out duration))
        {
            duration = 8f;
        }
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }

        base.Start(hero);
        count = 0;
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;

    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], comboThreshold, duration);
        }
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    private IEnumerator SlowMotionCoroutine()
    {
        slowMotionTimer = duration;
        SingleInstance<BattleController>.Instance.normalBounceStengthMultiplier = ballVelocityMultiplier;
        SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler = ballVelocityMultiplier;
        // Index of the hero with this AbsoluteID in the player's hero sequence, or -1 when none
        // matches, in which case no dialog shows.
        int id = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.FindIndex(h => h.AbsoluteID == 10008);

        if (id > -1)
        {
            Singleton<DialogManager>.Instance.HeroIconFastDialog(id, Singleton<TextDatabase>.Instance.uielementData.special_dialog_ftl);

        }
        yield return new WaitUntil(() =>
        {
            if (slowMotionTimer <= 0)
            {
                return true;
            }
            // Unscaled time, so a changed time scale does not stretch the boost: with duration 8
            // it lasts about 8 real seconds.
            slowMotionTimer -= Time.unscaledDeltaTime;
            return false;
        });
        SingleInstance<BattleController>.Instance.normalBounceStengthMultiplier = 1;
        SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler = 1;
    }

    private void ComboManager_OnComboAdded(int curCombo)
    {
        // if in special timing, do not trigger.
        if (SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler > 1)
        {
            return;
        }

        count++;
        // count is reset on each trigger, so with 20 this fires on the 20th combo counted after
        // the previous trigger.
        if (count % comboThreshold == 0)
        {
            if (slowMotionTimer <= 0)
            {
                SingleInstance<BattleController>.Instance.StartCoroutine(SlowMotionCoroutine());
            }
            else
            {
                // Reaching this requires the shared multiplier to be 1 or less, as when
                // ballVelocityMultiplier is 1 or less, because larger values return early above.
                slowMotionTimer += duration;
            }
            count = 0;

        }
    }

    private void ComboManager_OnComboStop(int curCombo)
    {

    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }

        base.End(hero);
        count = 0;
        // A running coroutine keeps going after this; when its timer runs out it writes 1 to both
        // multipliers again.
        SingleInstance<BattleController>.Instance.normalBounceStengthMultiplier = 1;
        SingleInstance<BattleController>.Instance.pinballMaxVelocityMultipiler = 1;

        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }
}
