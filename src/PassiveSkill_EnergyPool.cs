/*
 * Raises the current player's maximum energy once the battle has begun and, from level 5, lowers
 * each hero's skill energy cost through a per-hero multiplier modifier kept in a dictionary keyed
 * by hero ID. OnEnable subscribes to the hero-added and skill-finished events and starts a
 * coroutine that waits for the battle to begin. That coroutine adds the max-energy modifier,
 * applies the cost reduction to every hero and, at level 10, grants energy equal to the maximum.
 * Each finished cast moves that hero's multiplier 0.04 toward 1, and OnDisable unsubscribes and
 * removes the modifiers it can reach.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This lets player have more energies for their skill, and let the skill cost less energies
/// </summary>
public class PassiveSkill_EnergyPool : PassiveSkill
{
	AttributeModifier increaseMaxEnergyModifier;
	/// <summary>
	/// An entry is created by the first ApplySkillEnergyDeduction call for a hero and reused
	/// afterwards, so the same modifier object is the one OnDisable removes.
	/// </summary>
	Dictionary<int, AttributeModifier> reduceSkillEnergyModifier = new Dictionary<int, AttributeModifier> ();

	bool activeReduceEnergy => level >= 5;
	bool activeFullEnergy => level >= 10;
	const float effectDeduction = 0.04f;
	/// <summary>
	/// Level 5 gives 0.1 and each level above it adds 0.04, so level 10 gives 0.3; levels below 5
	/// give 0.
	/// </summary>
	float reduceEnergy
	{
		get
		{
			switch (level)
			{
			case 5: 
			case 6: 
			case 7: 
			case 8: 
			case 9: 
			case 10: 
				return (level - 5) * effectDeduction + 0.1f; 
			default: 
				return 0; 
			}
		}
	}
	/// <summary>
	/// Five plus 5 per level, with levels capped at 5: level 3 gives 20 and levels 5 to 9 give 30.
	/// Level 10 adds a further 30, for 60.
	/// </summary>
	int deltaEnergy
	{
		get
		{
			switch (level)
			{
			case 10: 
				return 5 + 5 * Mathf.Min (5, level) + 30; 
			default: 
				return 5 + 5 * Mathf.Min (5, level); 
			}
		}
	}

	void OnEnable ()
	{
		HeroSequence.OnHeroAddedInBattle += HeroSequence_OnHeroAddedInBattle;
		HeroSpellCaster.OnHeroCastSkillFinished += HeroSpellCaster_OnHeroCastSkillFinished;
		StartCoroutine (DelayStart ());
	}

	/// <summary>
	/// The hero must already have an entry from ApplySkillEnergyDeduction; otherwise the handler
	/// logs and returns without changing anything.
	/// </summary>
	void HeroSpellCaster_OnHeroCastSkillFinished (Hero hero, UltimateSkill skill)
	{
		if (activeReduceEnergy)
		{
			if (!reduceSkillEnergyModifier.ContainsKey (hero.ID))
			{
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                    Debug.LogError("reduceSkillEnergyModifier doesn't contain key: " + hero.ID.ToString());
				return;
			}
			var modifier = reduceSkillEnergyModifier [hero.ID];
			// At level 5 the multiplier starts at 0.9, then becomes 0.94 and 0.98 after two casts,
			// and Mathf.Min holds it at 1 from the third cast on, so the reduction fades with use.
			modifier.SetValue (Mathf.Min (1f, reduceSkillEnergyModifier [hero.ID].value + effectDeduction));
			reduceSkillEnergyModifier [hero.ID] = modifier;
			// ApplySkillEnergyDeduction finds the existing entry and adds it to the hero's current
			// skill once one is set.
			ApplySkillEnergyDeduction (hero);
		}
	}

	void OnDisable ()
	{
		HeroSequence.OnHeroAddedInBattle -= HeroSequence_OnHeroAddedInBattle;
		HeroSpellCaster.OnHeroCastSkillFinished -= HeroSpellCaster_OnHeroCastSkillFinished;
		var player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
		player.RemoveMaxEnergyModifier (increaseMaxEnergyModifier);

		// The max-energy modifier above is removed in any scene; per-hero skill modifiers are
		// removed only in the battle scene.
		if (GlobalGameController.currentScene != "BattleScene")
			return;
		
		foreach (var hero in player.heroSequence.heros)
		{
			if (hero != null && hero.MyGameObject != null)
			if (reduceSkillEnergyModifier.ContainsKey (hero.ID))
			{
				var spellCaster = hero.MyGameObject.GetComponent<HeroSpellCaster> ();
				if (spellCaster != null && spellCaster.CurrentSkill != null)
				{
					spellCaster.CurrentSkill.EnergyCostAttribute.RemoveModifier (reduceSkillEnergyModifier [hero.ID]);
				}
			}
		}
	}

	IEnumerator DelayStart ()
	{
		// Nothing is applied until BattleController reports that the battle has begun.
		yield return new WaitUntil (() => SingleInstance<BattleController>.Instance.IsBattleBegan);
		var player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
		increaseMaxEnergyModifier = new AttributeModifier (deltaEnergy, AttributeModifierAlgorithmType.Addition);
		player.AddMaxEnergyModifier (increaseMaxEnergyModifier);
		if (activeReduceEnergy)
		{
			foreach (var hero in player.heroSequence.heros)
			{
				ApplySkillEnergyDeduction (hero);
			}
		}

		if (activeFullEnergy)
		{
			// At level 10 the player receives energy equal to MaxEnergy, read after the max-energy
			// modifier was added.
			player.AddEnergy (player.energyInventory.MaxEnergy);
		}
	}

	void HeroSequence_OnHeroAddedInBattle (Hero hero)
	{
		if (activeReduceEnergy)
		{
			ApplySkillEnergyDeduction (hero);
		}
	}

	/// <summary>
	/// On the first call for a hero, this creates the modifier with value 1 - reduceEnergy (0.9 at
	/// level 5). Attaching it is left to a coroutine run on the hero's own spell caster.
	/// </summary>
	void ApplySkillEnergyDeduction (Hero hero)
	{
		if (hero == null || hero.MyGameObject == null)
			return;

		AttributeModifier modifier;
		if (reduceSkillEnergyModifier.ContainsKey (hero.ID))
			modifier = reduceSkillEnergyModifier [hero.ID];
		else
		{
			modifier = new AttributeModifier (1 - reduceEnergy, AttributeModifierAlgorithmType.LinearMultiplication);
			reduceSkillEnergyModifier [hero.ID] = modifier;
		}
		var spellCaster = hero.MyGameObject.GetComponent<HeroSpellCaster> ();
		if (spellCaster != null)
		{
			spellCaster.StartCoroutine (ReduceEnergyCostForOneHeroCoroutine (hero, spellCaster));
		}
	}

	IEnumerator ReduceEnergyCostForOneHeroCoroutine (Hero hero, HeroSpellCaster spellCaster)
	{
		// The modifier can only be attached once the caster has a current skill, so this waits for
		// one.
		yield return new WaitUntil (() => spellCaster.CurrentSkill != null);

		spellCaster.CurrentSkill.EnergyCostAttribute.AddModifier (reduceSkillEnergyModifier [hero.ID]);

		// When this hero is the player's current hero, the skill button is reset to it; any
		// exception is logged instead of propagating.
		try
		{
			if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero == spellCaster.GetClassInstance ())
				SingleInstance<BattleUILogic>.Instance.battleButtonSkill.SetSkill (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
		} catch
		{
            DebugLogUtility.LogError(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH, "Failed to refresh the skill for skill button.");
		}
	}
}
