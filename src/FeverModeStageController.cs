/*
 * Reacts to the fever start and stop event. On start, it repeatedly spawns batches of dancing
 * zombies that rise from below ground into the stage's main zone. On stop, it halts spawning and
 * kills the zombies it tracked. The event is subscribed in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System;

public class FeverModeStageController : MonoBehaviour
{
	public string zombieName = "Farmer";
	public int spawnZombieQuantity = 5;
	public float spawnZombieInterval = 3f;

	void OnEnable()
	{
		HeroFeverManager.OnEnterFever += HeroPowerUpManager_OnEnterFever;
	}

	void OnDisable()
	{
		HeroFeverManager.OnEnterFever -= HeroPowerUpManager_OnEnterFever;
	}

	List<GameObject> zombies;
	void Awake()
	{
		zombies = new List<GameObject>();
		effectDanceParam = new BattleEffect.BasicParam();
		// A long duration so the dance lasts for the whole fever.
		effectDanceParam.duration = 9999;
	}

	bool inFever = false;

	IEnumerator SpawnZombieCoroutine()
	{
		// Each batch tries spawnZombieQuantity spawns and skips any spawn while 10 or more zombies
		// are alive, yielding one frame after each spawn. After the interval, a fresh coroutine
		// repeats this until StopAllCoroutines ends it.
		for(int i = 0; i < spawnZombieQuantity; ++i)
		{
			if(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count < 10)
			{
				SpawnZombie();
				yield return null;
			}
		}

		yield return new WaitForSeconds(spawnZombieInterval);

		StartCoroutine(SpawnZombieCoroutine());
	}



	BattleEffect.BasicParam effectDanceParam;	
	void SpawnZombie()
	{
		Rect2D spawnArea = SingleInstance<BattleController>.Instance.CurrentStage.MainZone;

		Vector3 spawnLocation = Rect2D.GetRandomLocation(spawnArea,3f);
		// Spawns 3 units below ground level, facing the ship horizontally.
		spawnLocation.y = 0;
		
		Vector3 lookDirection = SingleInstance<BattleController>.Instance.ShipStim.transform.position - spawnLocation;		
		lookDirection.y = 0;

		GameObject newZombie = Singleton<ZombiePool>.Instance.Spawn(zombieName, spawnLocation + Vector3.down * 3f, Quaternion.LookRotation(lookDirection,Vector3.up), SingleInstance<BattleController>.Instance.CurrentStage.transform);
		if(newZombie != null)
		{
			// Movement, collider and physics are off while the zombie rises. The tween moves it up
			// over 1 second and then calls ResetPhysics on the zombie.
			ExecuteEvents.Execute<IActive>(newZombie, null, (x, y) => x.SetActive(true));
			ExecuteEvents.Execute<IMovable>(newZombie, null, (x, y) => x.IsMovable = false);
			ExecuteEvents.Execute<CharacterPhysics>(newZombie, null, (x, y) => x.ToggleCollider(false));
			ExecuteEvents.Execute<CharacterPhysics>(newZombie, null, (x, y) => x.CurrentRigidbody.isKinematic = true);

			zombies.Add(newZombie);

			// add effect
			BattleEffect battleEffectDance = Singleton<BattleEffectPool>.Instance.Spawn(BattleEffectName.dance);
			if(battleEffectDance != null)
			{
				battleEffectDance.param = this.effectDanceParam;
				ExecuteEvents.Execute<IEffectable>(newZombie, null, (x, y) => x.Add(battleEffectDance,false));
			}

			iTween.MoveTo(newZombie, iTween.Hash("position", spawnLocation, "time", 1, "easetype", iTween.EaseType.easeInOutSine, "oncomplete", "ResetPhysics", "oncompletetarget", newZombie));
		}

	}


	void HeroPowerUpManager_OnEnterFever (bool enterFever)
	{
		inFever = enterFever;
		if (inFever) 
		{
			// In survival before phase 10 nothing spawns, but inFever is still recorded as true.
			if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival && SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase < 10)
			{
				return;
			}
			StartCoroutine (SpawnZombieCoroutine ());
		} 
		else 
		{
			// Stops the spawn loop along with any other coroutine running on this component.
			StopAllCoroutines ();
			for(int i = 0; i < zombies.Count; ++i)
			{
				if(zombies[i] != null && zombies[i].activeSelf)
				{
					// Kills every spawned zombie that is still active when fever ends; the list
					// is cleared afterwards.
					ExecuteEvents.Execute<IDeath>(zombies[i], null, (x,y) => x.OnDeath(0, true));
				}
			}
			zombies.Clear();
		}
	}
}
