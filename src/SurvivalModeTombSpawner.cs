/*
 * Places pooled tombs on free tomb-capable stage points in survival mode and chooses the zombie
 * each tomb will release. SetActive(true) must run first: it gathers the points and resets the
 * spawn weight, and Spawn relies on both. Spawn runs a fixed sequence when the current phase has
 * one. Otherwise it makes random trials, each gated by the weight and the phase score budget. Both
 * paths end in SpawnTomb, which derives a tier from the difficulty ratio, sets up the tomb's first
 * spawn entry and adjusts the shared weight.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SurvivalModeTombSpawner : MonoBehaviour, IActive {
	[System.Serializable]
	public struct SummonedZombieTypeToTier {
		public int tier;
		public ZombieLogic[] zombies;
	}
	public SummonedZombieTypeToTier[] zombieTypes;
	public SurvivalModeSpawnableObject tombPrefab;
	public GameObject tombSpawnSlotGroup;
	[System.Serializable]
	public struct FixedTombSpawn {
		public int phase;
		public int amount;
		public string fixedZombieType;
	}
	public List<FixedTombSpawn> fixedSpawnList;
	public SurvivalModeSpawnerAttribute spawnAttribute;
	public float scoreMultiplier = 2f;
	/// <summary>
	/// A trial succeeds when a roll in [0,1] is at most this value; successes add
	/// weightChangeOnSuccess and failed trials add weightChangeOnFailure.
	/// </summary>
	public float tempWeight;
	/// <summary>
	/// Kept from Awake so that raising the cost uses the base score and does not compound: with a
	/// base of 10 and a multiplier of 2, every call sets 20 rather than 40, 80 and so on.
	/// </summary>
	int initScore;

	List<StageCoordinatePoint> validCoordinates;
	bool isActive = false;

	StageCoordinatePoint currentSpawnPoint;

	public void SetActive(bool active) {
		isActive = active;

		if (active) {
			// Keeps only points whose mode mask includes the tomb bit.
			validCoordinates = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea.pointList.FindAll(x => (x.supportedMode & StageModeMask.tomb) > 0);
			tempWeight = spawnAttribute.initWeght;

		}
	}
	public bool IsActivated {
		get {
			return isActive;
		}
	}

	void Awake() {
		initScore = spawnAttribute.score;
	}

	public bool Spawn() {
		if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase < spawnAttribute.minPhase) {
			return false;
		}

		// Above a ratio of 3, each random tomb takes the multiplied score from the phase budget.
		if (((SurvivalModeStageController)SingleInstance<BattleController>.Instance.CurrentStage).LevelDifficultyToBasicDifficulty > 3f) {
			spawnAttribute.score = (int)(initScore * scoreMultiplier);
		}


		currentSpawnPoint = null;

		// Shuffling first means the scans below, which take the first free unlocked point, land on
		// a random spot.
		CustomMethods.ShuffleList(validCoordinates);

		// The first fixed entry for the current phase replaces random spawning for this call, and
		// it takes nothing from the score budget.
		for (int i = 0; i < fixedSpawnList.Count; i++) {
			FixedTombSpawn fixedTombSpawn = fixedSpawnList[i];
			if (fixedTombSpawn.phase == SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase) {
				return SpawnFixedTombSequence(fixedTombSpawn);
			}
		}

		bool isSpawned = false;

		isSpawned = SpawnRandomTombs();

		// The clamp runs only after the random path.
		tempWeight = Mathf.Clamp(tempWeight, spawnAttribute.minWeight, spawnAttribute.maxWeight);

		return isSpawned;
	}

	bool SpawnRandomTombs() {
		bool isSpawned = false;
		int spawnedTombNum = 0;

		// Trials equal the rounded difficulty ratio, so 2.6 gives 3 trials. The loop also ends
		// once tempWeight drops below zero.
		int numberOfRandomTrial = Mathf.RoundToInt(((SurvivalModeStageController)SingleInstance<BattleController>.Instance.CurrentStage).LevelDifficultyToBasicDifficulty);

		while (numberOfRandomTrial > 0 && tempWeight >= 0f) {
			numberOfRandomTrial--;

			float randomNum = Random.Range(0f, 1f);

			if (randomNum <= tempWeight) {
				for (int i = 0; i < validCoordinates.Count; i++) {
					if (validCoordinates [i].isUnlocked && validCoordinates [i].currentState == StageCoordinatePoint.State.empty) {
						currentSpawnPoint = validCoordinates[i];
						break;
					}
				}

				if (currentSpawnPoint == null) {
					break;
				}

				SurvivalModeStageController stage = (SurvivalModeStageController)SingleInstance<BattleController>.Instance.CurrentStage;

				// The cost is checked against the remaining budget and subtracted before the tomb
				// is placed, so spawning stops at the first tomb the budget can't cover.
				if (spawnAttribute.score > stage.ZombieSpawnerManager.CurrentPhaseScore) {
					break;
				}

				stage.ZombieSpawnerManager.CurrentPhaseScore -= spawnAttribute.score;

				SpawnTomb(currentSpawnPoint, ref spawnedTombNum, string.Empty);

				isSpawned = true;
			} else {
				// Each failed roll adjusts the weight at once, so it affects the next trial in the
				// same call.
				tempWeight += spawnAttribute.weightChangeOnFailure;
			}
		}

		return isSpawned;
	}

	bool SpawnFixedTombSequence(FixedTombSpawn fixedTombSpawn) {
		bool isSpawned = false;

		int tombNum = fixedTombSpawn.amount;
		int spawnedTombNum = 0;

		while (tombNum > 0) {
			tombNum--;

			for (int i = 0; i < validCoordinates.Count; i++) {
				if (validCoordinates [i].isUnlocked && validCoordinates [i].currentState == StageCoordinatePoint.State.empty) {
					currentSpawnPoint = validCoordinates[i];
					break;
				}
			}

			if (currentSpawnPoint == null) {
				break;
			}

			SpawnTomb(currentSpawnPoint, ref spawnedTombNum, fixedTombSpawn.fixedZombieType);

			isSpawned = true;
		}

		return isSpawned;
	}

	/// <summary>
	/// Tier comes from the difficulty ratio: 7 or more gives 3, 3 or more gives 2, and anything
	/// lower gives 1, so a ratio of 5 yields tier 2. The tomb is pooled 5 units below the point.
	/// </summary>
	void SpawnTomb(StageCoordinatePoint coordinate, ref int spawnedTombNum, string fixedZombieType) {
		SurvivalModeStageController stage = (SurvivalModeStageController)SingleInstance<BattleController>.Instance.CurrentStage;

		int tier = 1;
		if (stage.LevelDifficultyToBasicDifficulty >= 7f) {
			tier = 3;
		}
		else if (stage.LevelDifficultyToBasicDifficulty >= 3f) {
			tier = 2;
		}

		GameObject tomb = Singleton<ZombiePool>.Instance.Spawn(
			"Tomb", 
			coordinate.position - Vector3.up * 5f, 
			Quaternion.identity, 
			transform, 
			1f, 
			tier, 
			ElementType.None
		);

		ExecuteEvents.Execute<IActive>(tomb, null, (x,y)=>x.SetActive(true));

		tomb.GetComponent<SurvivalModeSpawnableObject>().Occupier.Occupy(coordinate);

		//Set tomb spawn zombie's type depends on tomb type
		var tombSpawnSequence = tomb.GetComponent<TombSpawnLogic>();
		// Only the first entry of the first spawn sequence is retargeted.
		var spawnZombie = tombSpawnSequence.spawnZombieSequenceList[0].list[0];

		if (string.IsNullOrEmpty(fixedZombieType)) {
			for (int i = 0; i < zombieTypes.Length; i++) {
				if (zombieTypes[i].tier == tier) {
					var zombieSet = zombieTypes[i].zombies;

					// The integer Random.Range excludes its upper bound, so any index of the set
					// can be drawn. If no entry matches the tier, the name set on the prefab
					// stays.
					ZombieLogic zombie = zombieSet[UnityEngine.Random.Range(0, zombieSet.Length)];
					spawnZombie.zombieName = zombie.zombieName;
					break;
				}
			}
		}
		else {
			spawnZombie.zombieName = fixedZombieType;
		}

		tombSpawnSequence.spawnZombieSequenceList[0].list[0] = spawnZombie;

		//Instantiate Tomb pattern sequence for each tomb orb
		if (tombSpawnSlotGroup != null) {
			// Each tomb gets its own copy of the slot group, parented to it and handed to its
			// TombSpawnLogic.
			GameObject zombieSlotGroup = GameObject.Instantiate(tombSpawnSlotGroup, tomb.transform.position, Quaternion.identity);

			zombieSlotGroup.transform.SetParent(tomb.transform);

			tomb.GetComponent<TombSpawnLogic>().SetSlotGroup(zombieSlotGroup.transform);
		}

		// The tier is pushed to every IEvolvable handler on the tomb before it is activated again.
		ExecuteEvents.Execute<IEvolvable>(tomb.gameObject, null, (x, y) => x.SetTier(tier));

		ExecuteEvents.Execute<IActive>(tomb.gameObject, null, (x, y) => x.SetActive(true));

		tempWeight += spawnAttribute.weightChangeOnSuccess;

		spawnedTombNum++;
	}
}
