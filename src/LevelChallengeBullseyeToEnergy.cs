/*
 * Replaces passive energy regeneration with energy earned from bullseye shots. StartTracking
 * builds one regen modifier and applies it to every hero already in the sequence, and through the
 * hero-added event to heroes joining mid-battle. It also disables energy items. Each direct ball
 * hit on an enemy then adds a level-scaled amount of energy to the current player.
 */
using UnityEngine;

public class LevelChallengeBullseyeToEnergy : LevelChallengeMod
{
    int addEnergy_energy
    {
        get
        {
            // Level 0 gives 6 energy per bullseye and level 1 gives 4.
            return 6 - 2 * level;
        }
    }

    AttributeModifier energyRegenModifier;

    public LevelChallengeBullseyeToEnergy ()
    {
        type = Type.bullseyeToEnergy;
    }

    public override string GetCondition ()
    {
        try
        {
            return string.Format(m_textData.description, addEnergy_energy);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();

        // Built before the loop and the event subscription because both hand this same instance to
        // heroes, so one AttributeModifier object is shared by every hero passed to
        // DisableEnergyRegen.
        energyRegenModifier = new AttributeModifier(0f, AttributeModifierAlgorithmType.Equal);
        // Disable energy regen for all heroes in the sequence.
        foreach (var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            DisableEnergyRegen(hero);
        }
        SingleInstance<BattleController>.Instance.disableEnergyItem = true;

        // Disable energy regen for reserved heroes.
        HeroSequence.OnHeroAddedInBattle += HeroSequence_OnHeroAddedInBattle;
        
        // Pinball logic
        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        HeroSequence.OnHeroAddedInBattle -= HeroSequence_OnHeroAddedInBattle;
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
    }

    void DisableEnergyRegen(Hero hero)
    {
        hero.GetAttribute(CharacterAttributeName.EnergyRefillSpeed).AddModifier(energyRegenModifier);
    }

    void HeroSequence_OnHeroAddedInBattle(Hero hero)
    {
        DisableEnergyRegen(hero);
    }

    void PinballGameLogic_OnBallHitObject (PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot)
    {
        // A direct shot that hits anything not on the enemy layer gives no energy.
        if (isDirectShoot && CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
        {
            var player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
            player.AddEnergy(addEnergy_energy);
        }
    }
}
