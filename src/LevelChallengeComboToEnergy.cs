/*
 * Replaces passive energy regeneration with energy awarded at combo milestones. StartTracking
 * applies one shared regen modifier to current and later-added heroes, disables energy items and
 * listens for combo changes. Each time the combo reaches a positive multiple of the base
 * threshold, the player gets a base amount plus a bonus at multiples of 20, capped at 5.
 */
using Rewired;
using UnityEngine;

public class LevelChallengeComboToEnergy : LevelChallengeMod
{

    int addEnergy_baseEnergy = 2;

    int addEnergy_extraComboThreshold = 20;

    int addEnergy_max = 5;

    int addEnergy_baseComboThreshold
    {
        get
        {
            // Level 0 gives 10 and level 1 gives 15.
            return 10 + 5 * level;
        }
    }

    AttributeModifier energyRegenModifier;

    public LevelChallengeComboToEnergy ()
    {
        type = Type.comboToEnergy;
    }

    public override string GetCondition ()
    {
        try
        {
            return string.Format(m_textData.description, addEnergy_baseComboThreshold, addEnergy_baseEnergy);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        // Created before the hero loop and the hero-added subscription, because both apply this
        // same instance.
        energyRegenModifier = new AttributeModifier(0f, AttributeModifierAlgorithmType.Equal);
        // Disable energy regen for all heroes in the sequence.
        foreach (var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            DisableEnergyRegen(hero);
        }
        SingleInstance<BattleController>.Instance.disableEnergyItem = true;

        HeroSequence.OnHeroAddedInBattle += HeroSequence_OnHeroAddedInBattle;
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        HeroSequence.OnHeroAddedInBattle -= HeroSequence_OnHeroAddedInBattle;
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }

    void DisableEnergyRegen(Hero hero)
    {
        hero.GetAttribute(CharacterAttributeName.EnergyRefillSpeed).AddModifier(energyRegenModifier);
    }

    void HeroSequence_OnHeroAddedInBattle(Hero hero)
    {
        DisableEnergyRegen(hero);
    }

    void ComboManager_OnComboAdded (int currentCombo)
    {
        // Combo 0 is excluded because 0 is a multiple of any threshold.
        if (currentCombo > 0 && currentCombo % addEnergy_baseComboThreshold == 0)
        {
            int addEnergy = 0;
            // At level 0, combo 10 gives 2 and combo 20 gives 2 + 1 = 3. Combo 40 gives 4 and
            // combo 60 gives 5, while combo 80 gives 2 + 4 = 6, which the cap lowers to 5.
            if (currentCombo % addEnergy_extraComboThreshold == 0)
            {
                addEnergy = currentCombo / addEnergy_extraComboThreshold;
            }
            addEnergy = addEnergy_baseEnergy + addEnergy ;
            addEnergy = Mathf.Min(addEnergy_max, addEnergy);

            Singleton<GlobalGameController>.Instance.CurrentPlayer.AddEnergy(addEnergy);
        }
    }
}
