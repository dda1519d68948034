 /// <summary>
 /// Whenever the combo reaches a positive multiple of a level-scaled requirement (6 at level 0, 9
 /// at level 1, so 9, 18, 27 and so on), shortens the ball retrieval cooldown by 1 through the
 /// battle controller. The combo handler is attached in StartTracking and detached in StopTracking.
 /// </summary>
 public class LevelChallengeComboToReloadCooldown : LevelChallengeMod
 {
    int comboRequirement
    {
        get
        {
            return 6 + level * 3;
        }
    }

    int cooldownReduction = 1;

    public LevelChallengeComboToReloadCooldown ()
    {
        type = Type.comboToReloadCooldown;
    }

    public override string GetCondition ()
    {
        try
        {
            return string.Format(m_textData.description, comboRequirement, cooldownReduction);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking ()
    {
        base.StartTracking();

        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
    }

    public override void StopTracking ()
    {
        base.StopTracking();

        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }

    void ComboManager_OnComboAdded(int currentCombo)
    {
        if (currentCombo > 0 && currentCombo % comboRequirement == 0)
        {
            SingleInstance<BattleController>.Instance.AddRetrieveBallCooldown(-cooldownReduction);
        }
    }
 }
