/*
 * Randomly places pooled Troy objects on free troy-capable points. The same weight-gated trials as
 * the tomb spawner apply, with no score budget. The failure adjustment comes once per call, only
 * if nothing spawned, and the weight is clamped at the end of every call that passes the phase
 * check.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class SurvivalModeTroySpawner : MonoBehaviour, IActive {
    public SurvivalModeSpawnableObject prefab;
	public SurvivalModeSpawnerAttribute spawnAttribute;
	public float tempWeight;

	List<StageCoordinatePoint> validCoordinates;
	bool isActive = false;

	StageCoordinatePoint currentSpawnPoint;

	public void SetActive(bool active) {
		isActive = active;

		if (active) {
			validCoordinates = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea.pointList.FindAll(x => (x.supportedMode & StageModeMask.troy) > 0);
			tempWeight = spawnAttribute.initWeght;
		}
	}
	public bool IsActivated {
		get {
			return isActive;
		}
	}

	public bool Spawn() {
		if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase < spawnAttribute.minPhase) {
			return false;
		}

		bool isSpawned = false;

		CustomMethods.ShuffleList(validCoordinates);

		currentSpawnPoint = null;

		int spawnedTroyNum = 0;

		// Trials are the floored difficulty ratio, so 3.9 gives 3 trials and a ratio below 1 gives
		// none.
		int numberOfRandomTrial = Mathf.FloorToInt(((SurvivalModeStageController)SingleInstance<BattleController>.Instance.CurrentStage).LevelDifficultyToBasicDifficulty);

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

				int tier = 1;
				// A ratio above 4 gives tier 2; anything lower gives tier 1.
				if (stage.LevelDifficultyToBasicDifficulty > 4f) {
					tier = 2;
				}

				GameObject troy = Singleton<ZombiePool>.Instance.Spawn(
					"Troy", 
					currentSpawnPoint.position + Vector3.up * prefab.transform.position.y, 
					Quaternion.identity, 
					transform, 
					1f, 
					tier, 
					ElementType.None
				);

				ExecuteEvents.Execute<IActive>(troy, null, (x,y)=>x.SetActive(true));

				tempWeight += spawnAttribute.weightChangeOnSuccess;

				spawnedTroyNum++;
				isSpawned = true;
			} 
		}
		// A failed call moves the weight once, however many rolls missed.
		if (spawnedTroyNum == 0) {
			tempWeight += spawnAttribute.weightChangeOnFailure;
		}

		tempWeight = Mathf.Clamp(tempWeight, spawnAttribute.minWeight, spawnAttribute.maxWeight);

		return isSpawned;
	}
}
