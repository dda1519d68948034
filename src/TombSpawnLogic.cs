/*
 * Runs one tomb's zombie spawning on top of the base spawner. Awake makes sure a usable sequence
 * exists for normal and elite difficulty, and StartSpawn starts the delayed spawn along with two
 * coroutines that shorten intervals and raise batch size over time. SpawnZombieCoroutine picks
 * either weighted-random endless spawning or fixed-order spawning for the current difficulty. Both
 * paths call Spawn, which chooses a slot and element and registers the zombie with the stage.
 * OnDeath stops every coroutine on this component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Logic of spawing of a certain group of zombies.
/// </summary>
public class TombSpawnLogic : ZombieSpawnerLogic, IAttributeContainerReference<Character>, IDeath {
	private Character character;
	/// <summary>
	/// Stays null until SetClassInstance receives a non-null character, and while it is null
	/// SpawnIntervalMultiplier returns 1.
	/// </summary>
	private CustomAttribute attribute_attackInterval;

	public int maxSpawnSpeed = 3;
	/// <summary>
	/// SpawnZombieCoroutine forces this to false when the battle is not endless.
	/// </summary>
	public bool randomSpawnSequenc = true;

	public TombSpawnLogic() : base() {
	}

	#region Interface IAttributeContainerReference
	/// <summary>
	/// Passing null clears the character but leaves attribute_attackInterval as it was.
	/// </summary>
	public void SetClassInstance(Character data) {
		this.character = data;

		if (character != null) {
			character.MyGameObject = gameObject;
			attribute_attackInterval = character.GetAttribute((int)CharacterAttributeName.AttackInterval);
		}
	}

	public Character GetClassInstance() {
		return character;
	}
	#endregion

	#region Interface IDeath
	/// <summary>
	/// Both parameters are ignored; stopping all coroutines ends the ramps and any spawn loop
	/// started here.
	/// </summary>
	public void OnDeath(int deadWay = 0, bool random = true) {
		StopAllCoroutines();
	}

	public void OnDisappear() { }
	#endregion

	protected override void Awake() {
		SetSlotGroup(spawnZombieSlotsGroup);
		float tempTimeStorage;
		// Swaps the bounds so that min <= max, e.g. 5 and 2 become 2 and 5.
		if (intervalMax < intervalMin) {
			tempTimeStorage = intervalMin;
			intervalMin = intervalMax;
			intervalMax = tempTimeStorage;
		}
		if (exitPath != null) {
			exitPath.transform.SetParent(transform.parent);
		}

		// Find returns the first match, and a solo sequence also counts as elite.
		SpawnZombieSequence normalSequence = spawnZombieSequenceList.Find(sequence => sequence.difficulty == LevelDifficulty.normal);
		SpawnZombieSequence eliteSequence = spawnZombieSequenceList.Find(
			sequence => sequence.difficulty == LevelDifficulty.elite || sequence.difficulty == LevelDifficulty.solo);
		if (normalSequence == null && eliteSequence == null) {
			// when wave configuration ("stage_" csv) is empty for zone Tomb, zombie will be empty zombie.
			// this logic add "Male" zombie on wave, so there will be something to fight against.
			normalSequence = new SpawnZombieSequence() {
				difficulty = LevelDifficulty.normal,
				list = new List<SpawnZombieSequenceData>() { new SpawnZombieSequenceData("Male", 10, 1) },
			};
			spawnZombieSequenceList.Add(normalSequence);
		} else if (eliteSequence == null && normalSequence != null) {
			eliteSequence = new SpawnZombieSequence();
			eliteSequence.difficulty = LevelDifficulty.elite;
			eliteSequence.list = new List<SpawnZombieSequenceData>(normalSequence.list);
			// Each entry is read, its tier is raised, and it is written back, so the copy changes
			// while normalSequence keeps its original tiers (tier 1 becomes 2).
			for (int i = 0; i < eliteSequence.list.Count; i++) {
				SpawnZombieSequenceData data = eliteSequence.list[i];
				data.tier++;
				eliteSequence.list[i] = data;
			}
			
			spawnZombieSequenceList.Add(eliteSequence);
		}
	}

	public override void SetActive(bool active) {
		// Only sets the flag and does not start or stop spawning.
		isActivated = active;
	}

	/// <summary>
	/// Spawn zombies. Also matches the element for zombies and hero.
	/// </summary>
	public void StartSpawn() {
		if (randomElement) {
			elementType = ElementRelation.GetRandomElement();
		}

		LevelDifficulty difficulty = SingleInstance<BattleController>.Instance.CurrentDifficulty;
		SpawnZombieSequence sequence = GetFirstZombieSequence(difficulty);
		if (sequence != null) {
			// Adds onto the current prefabAmountSum, which is the weight total used by the random
			// picker.
			for (int i = 0; i < sequence.list.Count; i++) {
				prefabAmountSum += sequence.list[i].amount;
			}
		}
		StartCoroutine(DelaySpawnCoroutine(delaySpawnTime));

		StartCoroutine(DecreasaeSpawnIntervalCoroutine());
		StartCoroutine(IncreaseSpawnSpeedCoroutine());
	}

	public float reduceSpawnIntervalPeriod = 10f;
	public float reduceSpawnIntervalAmount = 0.5f;
	[Tooltip("The minimal interval for decay")]
	public float minSpawnInterval = 1f;
	/// <summary>
	/// Lowers both bounds each period and clamps only min. With min 3, max 5, step 0.5 and floor 1,
	/// the fifth step drops min to 0.5, clamps it to 1, leaves max at 2.5, and the coroutine ends.
	/// </summary>
	IEnumerator DecreasaeSpawnIntervalCoroutine() {
		while (true) {
			yield return new WaitForSeconds(reduceSpawnIntervalPeriod);
			intervalMin -= reduceSpawnIntervalAmount;
			intervalMax -= reduceSpawnIntervalAmount;
			if (intervalMin < minSpawnInterval) {
				intervalMin = minSpawnInterval;
				yield break;
			}
		}
	}

	public int increaseSpawnSpeedPeriod = 20;
	public int increaseSpawnSpeedAmount = 1;
	/// <summary>
	/// Runs until stopped and keeps spawnSpeed within 1..maxSpawnSpeed.
	/// </summary>
	IEnumerator IncreaseSpawnSpeedCoroutine() {
		while (true) {
			yield return new WaitForSeconds(increaseSpawnSpeedPeriod);
			spawnSpeed += increaseSpawnSpeedAmount;
			spawnSpeed = Mathf.Clamp(spawnSpeed, 1, maxSpawnSpeed);
		}
	}

	IEnumerator SpawnRandomZombieCoroutine(SpawnZombieSequence sequence, bool _endlessMod) {
		WaitForSeconds waitForMaxAlivedZombieLimit = new WaitForSeconds(3f);
		// Loops only in endless mode. Each round first waits in 3-second steps while the alive
		// count is at its limit. It then spawns spawnSpeed copies of one weighted pick, one per
		// frame.
		while (enabled && _endlessMod != false) {
			while (BattleController.Instance.CurrentStage.alivedZombies.Count >= maxAlivedZombieAmountLimit) {
				yield return waitForMaxAlivedZombieLimit;
			}

			SpawnZombieSequenceData data = GetRandomSpawnZombieDataByAmountRatio(ref prefabAmountSum, sequence);
			int spawnCount = spawnSpeed;
			while (0 < spawnCount) {
				spawnCount -= 1;
				Spawn(ref data);
				yield return null;
			}

			float interval = UnityEngine.Random.Range(intervalMax, intervalMin) * SpawnIntervalMultiplier;
			yield return new WaitForSeconds(interval);
		}
	}

	IEnumerator SpawnFixedZombieCoroutine(SpawnZombieSequence sequence, bool _endlessMod) {
		WaitForSeconds waitForMaxAlivedZombieLimit = new WaitForSeconds(3f);
		// Walks the list in order and spawns each entry in batches of at most spawnSpeed, waiting
		// after each batch. Amount 7 at speed 3 gives batches of 3, 3 and 1 with three waits. The
		// alive limit is checked only before each entry.
		for (int i = 0; i < sequence.list.Count;) {
			while (BattleController.Instance.CurrentStage.alivedZombies.Count >= maxAlivedZombieAmountLimit) {
				yield return waitForMaxAlivedZombieLimit;
			}

			SpawnZombieSequenceData data = sequence.list[i];
			int count = data.amount;
			while (0 < count) {
				int spawnZombieNum = Mathf.Min(count, spawnSpeed);
				while (0 < spawnZombieNum) {
					count -= 1;
					spawnZombieNum -= 1;
					Spawn(ref data);
				}
				float interval = UnityEngine.Random.Range(intervalMax, intervalMin) * SpawnIntervalMultiplier;
				yield return new WaitForSeconds(interval);
			}

			++i;
			// In endless mode the index wraps to 0, so the loop never ends.
			if (_endlessMod && i >= sequence.list.Count) {
				i = 0;
			}
		}
	}

	protected override IEnumerator SpawnZombieCoroutine() {
		LevelDifficulty diffculty = BattleController.Instance.CurrentDifficulty;
		// At elite or higher, a non-negative override pins both bounds to one value.
		if (diffculty >= LevelDifficulty.elite && overrideEliteInterval >= 0) {
			intervalMin = intervalMax = overrideEliteInterval;
		}

		SpawnZombieSequence sequence = GetFirstZombieSequence(diffculty);
		if (!endlessMode) {
			// disable randomSpawning for battles that are not endless
			randomSpawnSequenc = false;
		}

		if (sequence != null) {
			if (randomSpawnSequenc) {
				yield return StartCoroutine(SpawnRandomZombieCoroutine(sequence, endlessMode));
			} else {
				yield return StartCoroutine(SpawnFixedZombieCoroutine(sequence, endlessMode));
			}
		}
	}

	/// <summary>
	/// Clamps the attack-interval attribute to 0.7..2, so a value of 3 at most doubles the wait.
	/// </summary>
	float SpawnIntervalMultiplier {
		get {
			if (attribute_attackInterval == null) { return 1f; }
			return Mathf.Clamp(attribute_attackInterval.CurrentValue, 0.7f, 2f);
		}
	}

	/// <summary>
	/// Randomly selects the position for zombie and calls Spawn in ZombiePool.
	/// </summary>
	public override void Spawn(ref SpawnZombieSequenceData data) {
		if (!string.IsNullOrEmpty(data.zombieName)) {
			// The position comes from the current slot before it advances.
			Vector3 pos = spawnZombieSlots[currentSpawnZombieSlotID].position;
			currentSpawnZombieSlotID = GetNextAvailableSpawnSlot(currentSpawnZombieSlotID);

			// The entry's own element wins, then the spawner's element, and randomSpawnElement
			// overrides both.
			ElementType element = ElementType.None;
			if (data.element != ElementType.None) {
				element = data.element;
			} else if (elementType != ElementType.None) {
				element = elementType;
			}

			if (randomSpawnElement) {
				element = ElementRelation.GetRandomElement();
			}

			Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
			Zombie zombie = Singleton<ZombiePool>.Instance.GetZombie(data.zombieName);
			// This applies only with exactly one hero. If the element, or the zombie's base
			// element when none was picked, is the one strong against that hero, it shifts to the
			// next enum value and wraps after 4 to 1.
			if (player.heroSequence.heros.Count == 1) {
				Hero hero = player.heroSequence.heros[0];
				ElementType strongElement = ElementRelation.GetStrongElement(hero.Element);
				if (strongElement == element || (zombie != null && element == ElementType.None && zombie.BaseElement == strongElement)) {
					int nextElement = (int)strongElement + 1;
					if (nextElement > 4) {
						nextElement = 1;
					}
					element = (ElementType)nextElement;
				}
			}

			GameObject go = Singleton<ZombiePool>.Instance.Spawn(data.zombieName, pos, Quaternion.LookRotation(Vector3.forward, Vector3.up),
				BattleController.Instance.CurrentStage.transform, 1f, data.tier, element);
			// When the pool returns null, nothing is registered.
			if (go != null) {
				BattleController.Instance.CurrentStage.AddZombie(go);
				ActivateZombie(go.GetComponent<ZombieLogic>());

				if (delegateOnZombieSpawned != null) {
					delegateOnZombieSpawned(this, go);
				}
			}
		}
	}

	SpawnZombieSequenceData GetRandomSpawnZombieDataByAmountRatio(ref int _prefabAmountSum, SpawnZombieSequence sequence) {
		// The picker draws from 0..sum inclusive and walks cumulative amounts. With amounts 10 and
		// 5, values 0–9 pick the first entry, 10–14 the second, and 15 falls through to the first.
		int val = UnityEngine.Random.Range(0, _prefabAmountSum + 1);
		int len = 0;
		for (int i = 0; i < sequence.list.Count; i++) {
			SpawnZombieSequenceData data = sequence.list[i];
			len += data.amount;
			if (val < len) {
				return data;
			}
		}

		return sequence.list.Count > 0 ? sequence.list[0] : new SpawnZombieSequenceData("Male", 1, 0);
	}
}
