/*
 * Boosts energy refill for every hero with one additive modifier once the battle begins, and plays
 * an effect on the skill button's energy panel. From level 5, each activated zombie that has an
 * ice mage spell caster gets a multiplier on its spell interval. At level 10, a hero hit by a mage
 * elemental ammo object on the ignore-ball-zombie layer gives the player 40% of max energy.
 * OnDisable unsubscribes, removes both modifiers from heroes and living zombies, and stops the
 * effect.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// This let player refill energies constantly, as well as refilling when hit by a mage's elemental ammo
/// </summary>
public class PassiveSkill_EnergyPump : PassiveSkill
{
	AttributeModifier mageCdModifier;
	AttributeModifier energyRefillModifier;
	private EnergyPanel ep;
	const float getMaxEnergy = 0.4f;

	/// <summary>
	/// Gives 0.1 at level 1 rising to 0.3 at level 5, then 0.03 more per level, so level 10 gives
	/// 0.45.
	/// </summary>
	float morepersec
	{
		get
		{
			if (level <= 5)
			{
				return 0.05f + 0.05f * level;
			} else
			{
				return 0.3f + 0.03f * (level - 5);
			}
		}
	}

	float mageCdMultiplier
	{
		get
		{
			switch (level)
			{
			case 5: 
				return 1.1f; 
			case 6: 
				return 1.2f; 
			case 7: 
				return 1.35f; 
			case 8: 
				return 1.5f; 
			case 9: 
				return 1.65f; 
			case 10: 
				return 1.8f; 
			default: 
				return 1f; 
			}
		}
	}

	bool activeMageCDUp => level >= 5;
	bool activeDamageToEnergy => level >= 10;

	void OnEnable ()
	{
		ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
		DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
		// Created with value 0; the real multiplier is set each time an ice mage activates, and
		// this one shared object is added to every mage.
		mageCdModifier = new AttributeModifier (0, AttributeModifierAlgorithmType.LinearMultiplication);
		StartCoroutine (DelayStart ());
	}

	void ZombieLogic_OnZombieActivated (ZombieLogic zl)
	{
		if (!activeMageCDUp)
			return;

		var iceMage = zl.GetComponent<ZombieIceMageSpellCaster> ();
		if (iceMage == null)
			return;
		// Scales the mage's spell interval by 1.1 at level 5, rising to 1.8 at level 10.
		mageCdModifier.SetValue (mageCdMultiplier);
		iceMage.spellIntervalAttribute.AddModifier (mageCdModifier);
	}

	void DamagableHeroLogic_OnHeroDamaged (Hero hero, CalculatedDamageData data)
	{
		if (activeDamageToEnergy && data.source != null 
			&& CustomMethods.HasLayer(data.source, GlobalSettings.ignoreBallZombieLayer)
			&& data.source.GetComponent<MageEementalAmmo>() != null)
		{
			var player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
			// With MaxEnergy 100 this adds 40; the cast to int drops any fraction.
			player.AddEnergy ((int)(getMaxEnergy * player.energyInventory.MaxEnergy));
		}
	}

	void OnDisable ()
	{
		ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
		DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
		foreach (var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
		{
			// Removes the same shared object that DelayStart added to each hero.
			hero.Attribute_EnergyRefill.RemoveModifier (energyRefillModifier);
		}

		foreach (var g in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies)
		{
			var iceMage = g.GetComponent<ZombieIceMageSpellCaster> ();
			if (iceMage != null)
			{
				iceMage.spellIntervalAttribute.RemoveModifier (mageCdModifier);
			}
		}
        if (ep != null)
            ep.StopVfx();
	}

	IEnumerator DelayStart ()
	{
		yield return new WaitUntil (() => SingleInstance<BattleController>.Instance.IsBattleBegan);
		energyRefillModifier = new AttributeModifier (morepersec, AttributeModifierAlgorithmType.Addition);
		foreach (var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
		{
			hero.Attribute_EnergyRefill.AddModifier (energyRefillModifier);
		}
        // The panel reference is kept so OnDisable can stop its effect.
        ep=SingleInstance<BattleUILogic>.Instance.battleButtonSkill.GetComponentInChildren<EnergyPanel>();
        ep.PlayVfx();
    }
}
