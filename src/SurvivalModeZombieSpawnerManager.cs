/*
 * Runs the zombie spawning for each phase of survival mode. StartNewPhase resets the score, stops
 * any running phase coroutine and starts StartNewPhaseCoroutine. That coroutine may activate one
 * more side spawner, enables eligible formation spawners and picks a parameter set. It then walks
 * that set's entries in priority order, handing special and formation entries to their own
 * coroutines. Patterns reported by spawners through a static event are collected until the next
 * phase starts. Element types are shuffled once per phase and dealt out in turn, so consecutive
 * spawners get different elements until the list wraps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class SurvivalModeZombieSpawnerManager : MonoBehaviour {
	[System.Serializable]
	public struct SpawnerParams {
		public int phase;
		public List<Param> list;

		[System.Serializable]
		public struct Param {
			public SurvivalModeZombieSpawnerManager.SpawnerType type;
			public int priority;
			public float timeToNextSpawner;
			public int maxNum;
		}
	}

	public enum SpawnerType {
		sequential, formation, special, tomb, troy,
	}

	public bool allSpawningCompleted { get; set; }
	public int CurrentPhaseScore {
		get { return currentPhaseScore; }
		// Kept between 0 and LevelDifficulty; for example, 12 with a difficulty of 10 is stored as
		// 10 and -3 as 0.
		set { currentPhaseScore = Mathf.Clamp(value, 0, CurrentStageController.LevelDifficulty); }
	}
	public List<SurvivalModeZombiePattern> ActivatePatternList { get { return activatePatternList; } }
	private SurvivalModeStageController CurrentStageController { get { return (SurvivalModeStageController) BattleController.Instance.CurrentStage; } }
	public bool AllSpawnersActivated { get { return inactivedSideSpawnerList.Count == 0; } }

	public SpawnerParams defaultSpawnerParam;
	public SpawnerParams spawnerParamAtMiniBossLevel;
	public SpawnerParams spawenrParamAtBossLevel;
	public List<SpawnerParams> spawnerParamList;
	public List<SurvivalModeZombieSpawner> inactivedSideSpawnerList;
	public List<SurvivalModeZombieSpawner> formationSpawnerList;
	public List<SurvivalModeZombieSpawner> specialSpawnerList;
	/// <summary>
	/// Phases at which one more side spawner is activated. An entry is removed once it has been
	/// used successfully.
	/// </summary>
	public List<int> activateSpawnerPhaseList = new List<int>() { 6, 10, 15 };

	private List<SurvivalModeZombieSpawner> activatedSideSpawnerList;
	private List<SurvivalModeZombieSpawner> activatedFormationSpawnerList;
	private List<SurvivalModeZombiePattern> activatePatternList;
	private SurvivalModeTombSpawner tombSpawner;
	private SurvivalModeTroySpawner troySpawner;
	/// <summary>
	/// Every ElementType value except the first declared one, filled in Awake and shuffled at each
	/// phase start.
	/// </summary>
	private ElementType[] elements;
	public int currentPhaseScore;

	private void OnEnable() {
		SurvivalModeZombieSpawner.OnSurvivalModeZombieSpawnerFinishSpawnPattern += OnZombiePatternSpawned;
	}

	private void OnDisable() {
		SurvivalModeZombieSpawner.OnSurvivalModeZombieSpawnerFinishSpawnPattern -= OnZombiePatternSpawned;
	}

	private void Awake() {
		tombSpawner = transform.parent.GetComponentInChildren<SurvivalModeTombSpawner>();
		troySpawner = transform.parent.GetComponentInChildren<SurvivalModeTroySpawner>();
		// Ascending priority, so entries with lower numbers run first.
		defaultSpawnerParam.list.Sort((x, y) => x.priority.CompareTo(y.priority));
		activatedSideSpawnerList = new List<SurvivalModeZombieSpawner>();
		activatedFormationSpawnerList = new List<SurvivalModeZombieSpawner>();
		activatePatternList = new List<SurvivalModeZombiePattern>();

		var allElementType = (ElementType[]) System.Enum.GetValues(typeof(ElementType));
		// The first enum value is skipped: index i here holds enum value i+1.
		elements = new ElementType[allElementType.Length-1];
		for (int i = 0; i < allElementType.Length - 1; i++) {
			elements[i] = allElementType[i + 1];
		}
	}

	public bool ActivateRandomEmptySpawner() {
		var spawner = GetRandomEmptySpawner();
		if (spawner != null) {
			inactivedSideSpawnerList.Remove(spawner);
			activatedSideSpawnerList.Add(spawner);
			spawner.SetActive(true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only inactive spawners whose minPhase has been reached qualify; returns null when none does.
	/// </summary>
	public SurvivalModeZombieSpawner GetRandomEmptySpawner() {
		var emptySpawners = inactivedSideSpawnerList.FindAll((spawner) => spawner.minPhase <= BattleController.Instance.CurrentStage.CurrentPhase);
		if (emptySpawners.Count > 0) {
			int index = Random.Range(0, emptySpawners.Count);
			return emptySpawners[index];
		}
		return null;
	}

	public void StartNewPhase(int phase) {
		allSpawningCompleted = false;
		this.CurrentPhaseScore = CurrentStageController.currentLevelDifficulty;
		// Stops the previous phase's coroutine and the special and formation coroutines it started
		// on this component. Spawning coroutines that run on the spawners themselves keep going.
		StopAllCoroutines();
		StartCoroutine(StartNewPhaseCoroutine(phase));
	}

	public IEnumerator StartNewPhaseCoroutine(int phase) {
		activatePatternList.Clear();
        CustomMethods.ShuffleArray(elements);
        bool spawnedTomb = false;

        // Finds the first listed phase at or below this one. With {6,10,15} at phase 7 it finds
        // index 0, and on success 6 is removed, leaving {10,15}. Phase 1 activates a spawner
        // without consuming an entry.
        int index = activateSpawnerPhaseList.FindIndex((p) => p <= phase);
		if (index > -1 || phase == 1) {
            if (!AllSpawnersActivated) {
                // active spawner theo phase
                if (ActivateRandomEmptySpawner()) {
                    if (index > -1) activateSpawnerPhaseList.RemoveAt(index);
                }
			}
        }

        // Formation spawners join the activated list once their minPhase is reached and are never
        // removed.
        for (int i = 0; i < formationSpawnerList.Count; i++) {
            var spawner = formationSpawnerList[i];
            if (spawner.minPhase <= BattleController.Instance.CurrentStage.CurrentPhase) {
                if (!activatedFormationSpawnerList.Contains(spawner))
                    activatedFormationSpawnerList.Add(spawner);
            } 
        }

		// The struct is copied, but its list is shared, so the sorts below reorder the serialized
		// lists in place.
		SpawnerParams spawnerParam = defaultSpawnerParam;
		int spawnerParamId = spawnerParamList.FindIndex((SpawnerParams param) => param.phase == phase);
		if (spawnerParamId > -1) {
			spawnerParam = spawnerParamList[spawnerParamId];
			spawnerParam.list.Sort((x, y) => x.priority.CompareTo(y.priority));
		}

		// Example: with period 5 this is phase 16. The mini-boss formation maxNum grows by one
		// here, while the parameter set chosen above is kept.
		if (CurrentStageController.CurrentPhase == (CurrentStageController.period * 3 + 1)) {
			int id = spawnerParamAtMiniBossLevel.list.FindIndex((p) => p.type == SpawnerType.formation);
			if (id > -1) {
				var param = spawnerParamAtMiniBossLevel.list[id];
				param.maxNum += 1;
				// Param is a struct, so the changed copy must be written back for the increment to
				// persist.
				spawnerParamAtMiniBossLevel.list[id] = param;
			}
		} else if (CurrentStageController.IsBossPhase) {
			spawnerParam = spawenrParamAtBossLevel;
			spawnerParam.list.Sort((x, y) => x.priority.CompareTo(y.priority));
		} else if (CurrentStageController.IsMiniBossPhase) {
			spawnerParam = spawnerParamAtMiniBossLevel;
			spawnerParam.list.Sort((x, y) => x.priority.CompareTo(y.priority));
		}

		if (phase == 1) {
			if (tombSpawner != null) tombSpawner.SetActive(true);
			if (troySpawner != null) troySpawner.SetActive(true);
			for (int i = 0; i < formationSpawnerList.Count; i++) formationSpawnerList[i].SetActive(true);
			for (int i = 0; i < specialSpawnerList.Count; i++) specialSpawnerList[i].SetActive(true);
		}

		for (int i = 0; i < spawnerParam.list.Count; i++) {
			var param = spawnerParam.list[i];

			if (param.type == SpawnerType.special) {
				yield return StartCoroutine(RunSpecialSpawn(param));

			} else if (param.type == SpawnerType.formation) {
				yield return StartCoroutine(RunFormationSpawn(param));
				
			} else if (param.type == SpawnerType.tomb) {
				// Remembers whether a tomb spawned, so a later troy entry is skipped. This only
				// works if the tomb entry sorts before the troy entry.
				if (tombSpawner != null && tombSpawner.IsActivated) spawnedTomb = tombSpawner.Spawn();

			} else if (param.type == SpawnerType.troy) {
				if (troySpawner != null && troySpawner.IsActivated && !spawnedTomb) troySpawner.Spawn();

			} else if (param.type == SpawnerType.sequential) {
				// spawn lần lượt
				var spawnDelay = 0f;
                // Both loops below read the same shuffled order. Each of the first min(count,
                // maxNum) spawners gets a wave registered before any of them starts spawning.
                CustomMethods.ShuffleList(activatedSideSpawnerList);
                for (int j = 0; j < Mathf.Min(activatedSideSpawnerList.Count, param.maxNum); j++) {
                    var spawner = activatedSideSpawnerList[j];
                    spawner.MyZombieWave.AddWave();
                }
                var elementID = 0;
                for (int j = 0; j < Mathf.Min(activatedSideSpawnerList.Count, param.maxNum); j++) {
					var spawner = activatedSideSpawnerList[j];

					// Spawners that are inactive or need a higher difficulty are skipped, and they
					// cause no wait.
					if (spawner.IsActivated && spawner.minSpawnDifficulty <= CurrentStageController.LevelDifficulty) {

						if (j > 0) spawnDelay += param.timeToNextSpawner;

						if (elementID >= elements.Length) elementID = 0;
						var elementType = elements[elementID];
						var player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
						// With exactly one hero, elements the hero is weak against are passed
						// over. The index advances and wraps until a non-weak element is found.
						if (player.heroSequence.heros.Count == 1) {
							var hero = player.heroSequence.heros[0];
							var isFound = false;
							while (!isFound) {
								var relation = ElementRelation.GetElementRelation(hero.Element, elementType);
								if (relation == Relation.weak) {
									elementID++;
									if (elementID >= elements.Length) elementID = 0;
									elementType = elements[elementID];
								} else {
									isFound = true;
								}
							}
						}
						elementID++;

						// Sends the chosen element to every IElemental handler on the spawner's
						// GameObject.
						ExecuteEvents.Execute<IElemental>(spawner.gameObject, null, (x, y) => x.SetElement(elementType));
						spawner.StartCoroutine(spawner.StartSpawnZombies(0));

						yield return new WaitForSeconds(param.timeToNextSpawner);
					}
				}
			} 
		}
		// Set only after every entry has been processed; StartNewPhase clears it again.
		allSpawningCompleted = true;
	}

	private void OnZombiePatternSpawned(SurvivalModeZombieSpawner spawner) {
		activatePatternList.Add(spawner.CurrentPattern);
	}

	/// <summary>
	/// Special spawners do not have to be activated. Each selected spawner starts without being
	/// waited on, then a pause follows.
	/// </summary>
	private IEnumerator RunSpecialSpawn(SpawnerParams.Param param) {
		if (specialSpawnerList.Count > 0) {
            CustomMethods.ShuffleList(specialSpawnerList);
            for (int i = 0; i < Mathf.Min(specialSpawnerList.Count, param.maxNum); i++) {
                var spawner = specialSpawnerList[i];
                spawner.MyZombieWave.AddWave();
            }

            var elementID = 0;
			for (int i = 0; i < Mathf.Min(specialSpawnerList.Count, param.maxNum); i++) {
				var spawner = specialSpawnerList[i];
				if (elementID >= elements.Length) elementID = 0;
				var elementType = elements[elementID++];
				ExecuteEvents.Execute<IElemental>(spawner.gameObject, null, (x, y) => x.SetElement(elementType));
				spawner.StartCoroutine(spawner.StartSpawnZombies(0));

				// Example: timeToNextSpawner 2, phase 6, period 3 gives 2*6/3 = 4 seconds.
				var delay = param.timeToNextSpawner * Mathf.CeilToInt(CurrentStageController.CurrentPhase) / CurrentStageController.period;
				yield return new WaitUntil(() => {
					// The pause ends early once at most one zombie is alive.
					if (delay < 0 || CurrentStageController.alivedZombies.Count <= 1) {
						return true;
					}
					delay -= Time.deltaTime;
					return false;
				});
			}
		}
	}

	private IEnumerator RunFormationSpawn(SpawnerParams.Param param) {
		if (activatedFormationSpawnerList.Count > 0) {
            CustomMethods.ShuffleList(activatedFormationSpawnerList);
            var maxSpawner = Mathf.Min(activatedFormationSpawnerList.Count, param.maxNum);
            for (int i = 0; i < maxSpawner; i++) {
                var spawner = activatedFormationSpawnerList[i];
                spawner.MyZombieWave.AddWave();
            }

            var elementID = 0;
			for (int i = 0; i < maxSpawner; i++) {
				var spawner = activatedFormationSpawnerList[i];
				if (elementID >= elements.Length) elementID = 0;
				var elementType = elements[elementID++];
				ExecuteEvents.Execute<IElemental>(spawner.gameObject, null, (x, y) => x.SetElement(elementType));
				// Unlike special spawns, this waits for the spawner's whole spawning coroutine
				// before the pause starts.
				yield return spawner.StartCoroutine(spawner.StartSpawnZombies(0));

				var delay = param.timeToNextSpawner * Mathf.CeilToInt(CurrentStageController.CurrentPhase) / CurrentStageController.period;
				yield return new WaitUntil(() => {
					if (delay < 0 || CurrentStageController.alivedZombies.Count <= 1) {
						return true;
					}
					delay -= Time.deltaTime;
					return false;
				});
			}
		}
	}
}
