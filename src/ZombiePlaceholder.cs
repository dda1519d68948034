/*
 * Marks a spawn point in a level. Initialize chooses the first unit in units whose difficulty
 * matches, then settles the zombie's element. When the player has exactly one hero, it moves any
 * element that hero is strong against to a different element. It spawns the zombie from the pool
 * at this object's position, rotation and parent. The spawned zombie becomes a group leader only
 * when both this placeholder and the caller allow it. Initialize returns the spawned object, or
 * null when no unit matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZombiePlaceholder : MonoBehaviour
{
	/// <summary>
	/// Element options supplied by the caller, used only when the chosen unit has no element of its
	/// own.
	/// </summary>
	[Serializable]
	public struct Param
	{
		public bool randomElement;
		public ElementType element;
	}

	public bool isLeader;
	
	public List<ZombiePlaceHolderUnit> units;
	
	private GameObject instance;

	public ZombiePlaceHolderUnit GetZombiePlaceHolderUnit (LevelDifficulty difficulty)
	{
		// Solo levels reuse the units defined for elite difficulty.
		if (difficulty == LevelDifficulty.solo)
			difficulty = LevelDifficulty.elite;
		
		// The first match in list order wins, and duplicates later in the list are ignored.
		for (int i = 0; i < units.Count; i++) {			
			if (units[i].difficulty == difficulty) {
				return units[i];
			}
		}
		return ZombiePlaceHolderUnit.None;
	}
	
	public GameObject Initialize (LevelDifficulty difficulty, Param param, bool canHaveLeader = false, ZombieGroupLeader.OverrideData leaderOverrideData = null)
	{
		var placeHolder = GetZombiePlaceHolderUnit(difficulty);

		if (!string.IsNullOrEmpty(placeHolder.zombieName)) {

			// The unit's own element wins over param.element; None from both picks a random element
			// when param.randomElement is set, else leaves the zombie template's base element in effect.
			ElementType elementType = ElementType.None;
			if (placeHolder.element != ElementType.None)
				elementType = placeHolder.element;
			else if (param.element != ElementType.None)
				elementType = param.element;
			else if (param.randomElement)
				elementType = ElementRelation.GetRandomElement();

			// Don't allow the element that the player's hero is strong against
			// Only applies when the player has a single hero
			Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
			Zombie zombieTemplate = Singleton<ZombiePool>.Instance.GetZombie (placeHolder.zombieName);

			if (player.heroSequence.heros.Count == 1) {
				Hero hero = player.heroSequence.heros [0];
				ElementType strongElementOfHero = ElementRelation.GetStrongElement (hero.Element);

				// This also catches the case where no element was chosen and the template's base
				// element is the one the hero is strong against.
				if ((strongElementOfHero == elementType) || 
					((zombieTemplate != null) &&
					((elementType == ElementType.None) && (zombieTemplate.BaseElement == strongElementOfHero))))
				{
					// The replacement element is the next enum value, wrapping from 4 back to 1; a
					// strong element of 2 becomes 3, and a strong element of 4 becomes 1.
					int elementTypeInt = (int)strongElementOfHero;
					++elementTypeInt;

					if (elementTypeInt > 4)
						elementTypeInt = 1;

					elementType = (ElementType)elementTypeInt;
				}
			}

			instance = Singleton<ZombiePool>.Instance.Spawn(placeHolder.zombieName, transform.position, transform.rotation, transform.parent, 1f, placeHolder.zombieTier, elementType);
			// Both flags must be true; a leader placeholder spawned without canHaveLeader gets no
			// leader component.
			if (isLeader) {
				if (canHaveLeader) {
					ZombieGroupLeader leader = instance.AddComponent<ZombieGroupLeader>();
					leader.overrideData = leaderOverrideData;
				}
			}
		} else {
			// Clearing instance keeps a zombie spawned by an earlier call from being returned.
			instance = null;
		}
		return instance;
	}
}
