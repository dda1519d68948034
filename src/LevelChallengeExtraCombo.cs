/*
 * Grants one bonus combo at fixed steps of a running combo. The combo-added handler compares the
 * combo against a target that starts at 2. When the target is reached, it adds a combo through the
 * combo manager and moves the target on, and the combo-stop handler resets the target.
 */
using UnityEngine;

public class LevelChallengeExtraCombo : LevelChallengeMod
{
    int comboThreshold = 2;
    int estimatedNextComboValue;

    public LevelChallengeExtraCombo ()
    {
        type = Type.extraCombo;
    }

    public override string GetCondition ()
    {
        try
        {
            return string.Format(m_textData.description, comboThreshold);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        estimatedNextComboValue = comboThreshold;

        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
        ComboManager.OnComboStop += ComboManager_OnComboStop;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
        ComboManager.OnComboStop -= ComboManager_OnComboStop;
    }

    void ComboManager_OnComboAdded (int currentCombo)
    {
        if (currentCombo >= estimatedNextComboValue)
        {
            // The target goes 2, 5, 8 and so on, in steps of comboThreshold + 1. It is moved
            // before AddCombo, so any combo-added event raised during that call is measured
            // against the new target.
            estimatedNextComboValue = estimatedNextComboValue + 1 + comboThreshold;
            SingleInstance<BattleController>.Instance.comboManager.AddCombo();
        }
    }

    void ComboManager_OnComboStop (int currentCombo)
    {
        estimatedNextComboValue = comboThreshold;
    }
}
