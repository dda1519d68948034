/*
 * This buff keeps combos alive across misses when it runs in the battle scene. It stops the
 * ComboManager from clearing the combo when the ball is retrieved and remembers the last combo
 * reached. When a combo stops, it rolls a chance to restore a percentage of that combo. It also
 * cuts the ball-retrieve cooldown by 1 each time the combo reaches a multiple of a set threshold.
 * Run and Stop pair the two ComboManager event subscriptions with the resetComboOnBallRetrieved
 * flag.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayFab.Json;

[CreateAssetMenu(fileName = "Buff_studio_combo_inf", menuName = "Custom/Buff/Infinite Combo")]
public class Buff_Combo_Infinite : Buff
{
    // Recover combo if Ball fails to hit target.
    private int recoverComboChance;
    // If succeed, recover the combo to previous combo * "RecoverComboPercentage percents" 
    private int recoverComboPercentage;

    /// <summary>
    /// Each multiple of this combo count cuts the retrieve cooldown by 1. A value of 0 or less
    /// disables the cut, and that check also avoids a modulo by zero.
    /// </summary>
    private int reduceReloadingCooldownThreshold;

    /// <summary>
    /// This holds the last combo reported by OnComboAdded, and 0 means there is nothing to restore.
    /// </summary>
    private int previousCombo;

    /// <summary>
    /// Init reads recoverComboChance, recoverComboPercentage and reduceReloadingCooldownThreshold.
    /// The first value that fails to parse returns false, and a field whose key is absent stays at
    /// 0.
    /// </summary>
    public override bool Init(string data)
    {
        try
        {
            var dictionary = JsonWrapper.DeserializeObject<Dictionary<string, string>>(data);
            foreach (var kvp in dictionary)
            {
                if (kvp.Key == "recoverComboChance" && !int.TryParse(kvp.Value, out recoverComboChance))
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff infinite combo.");
                    return false;
                }
                if (kvp.Key == "recoverComboPercentage" && !int.TryParse(kvp.Value, out recoverComboPercentage))
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff infinite combo.");
                    return false;
                }
                if (kvp.Key == "reduceReloadingCooldownThreshold" && !int.TryParse(kvp.Value, out reduceReloadingCooldownThreshold))
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                        Debug.LogError("There is some error while initializaing the buff infinite combo.");
                    return false;
                }
            }
        }
        catch(System.Exception e)
        {
            Debug.LogError(e);
            return false;
        }
        return true;
    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(base.GetDescription(), recoverComboChance, recoverComboPercentage,
                reduceReloadingCooldownThreshold);
        }
        catch
        {
            return base.GetDescription();
        }
    }

    public override void Run(GameObject buffOwner)
    {
        // This buff only works on stage scene
        if(GlobalGameController.currentScene != "BattleScene")
        {
            return;
        }

        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
        ComboManager.OnComboStop += ComboManager_OnComboStop;

        SingleInstance<BattleController>.Instance.comboManager.resetComboOnBallRetrieved = false;
    }

    public override void Stop()
    {
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
        ComboManager.OnComboStop -= ComboManager_OnComboStop;

        // The flag is restored only in the battle scene, and the catch swallows any failure to
        // reach the ComboManager.
        if(GlobalGameController.currentScene != "BattleScene")
        {
            return;
        }

        try
        {
            SingleInstance<BattleController>.Instance.comboManager.resetComboOnBallRetrieved = true;
        }
        catch
        {

        }
    }

    private void ComboManager_OnComboStop(int currentCombo)
    {
        if (previousCombo <= 0)
        {
            return;
        }

        // The roll runs from 0 to 99, so a recoverComboChance of 25 restores the combo on 25 of
        // 100 values.
        int chanceOutcome = UnityEngine.Random.Range(0, 100);
        bool recoverComboOutcome = chanceOutcome < recoverComboChance;
        if (recoverComboOutcome)
        {
            // For example, a previous combo of 17 at 50 percent gives 8.5, which Mathf.RoundToInt
            // rounds to even, 8. A result of 0 adds nothing.
            int combo = Mathf.RoundToInt((previousCombo * recoverComboPercentage / 100f));
            if (combo > 0)
            {
                try
                {
                    SingleInstance<BattleController>.Instance.comboManager.AddCombo(combo);
                }
                catch(System.NullReferenceException)
                {
                    // If this buff is not run in the stage
                }
            }
        }
        else
        {
            // Clearing the value on a failed roll means a later stop with no new combo does
            // nothing. A successful roll leaves previousCombo as it was.
            previousCombo = 0;
        }
    }

    private void ComboManager_OnComboAdded(int currentCombo)
    {
        previousCombo = currentCombo;
        // For example, with a threshold of 10 the combos 10, 20 and 30 each cut the cooldown by 1,
        // while 15 does not.
        if (currentCombo > 0 && reduceReloadingCooldownThreshold > 0 && currentCombo % reduceReloadingCooldownThreshold == 0)
        {
            try
            {
                SingleInstance<BattleController>.Instance.AddRetrieveBallCooldown(-1);
            }
            catch (System.NullReferenceException)
            {
                // If this buff is not run in the stage
            }
        }
    }
}
