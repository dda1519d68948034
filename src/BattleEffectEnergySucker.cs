/*
 * Drains the player's energy toward the target for a fixed time. Every 3 seconds, Update starts a
 * coroutine on the target's EffectableObject that takes 4 energy from the player's inventory and
 * flies an energy item from the current hero to a point above the target. Meanwhile a looping
 * effect follows the target until the timer runs out, and Die then returns both objects to the
 * pool.
 */
using UnityEngine;
using System.Collections;

public class BattleEffectEnergySucker : BattleEffect
{
	private const string fx_prefab_path = "Prefabs/Particles/Particle_EnergySucker";
	private const string energy_prefab_path = "Prefabs/Items/item_energy_nouse";
	private const float suckEnergy_interval  = 3;
	private const int suckEnergy_amount = 4;
	private const float suckEnergy_flySpeed = 15;

	private GameObject fxInstance;
	private GameObject energyInstance;
	/// <summary>
	/// The target's physics height minus 0.1. FxPosition adds 1 more, so a 2-unit target gets its
	/// effects 2.9 units above its pivot.
	/// </summary>
	private float taretHeight;

	private static GameObject fxPrefab;
	private static GameObject energyPrefab;

	private float suckEnergyTimer;
	private EffectableObject targetEffectableObject;
	private EnergyInventory energyInventory;

	public BattleEffectEnergySucker(Character _sender)
	{
		attribute.name = BattleEffectName.energySucker;
		attribute.element = ElementType.None;

		sender = _sender;

        durationFade = false;
		isStackable = false;
		dieOnTargetDeath = true;
	}

	public GameObject Target
	{
		get
		{
			return target;
		}
	}

    public override void ClearReference()
    {
        base.ClearReference();
        fxPrefab = null;
        energyPrefab = null;
    }

    public override void Start(GameObject _target)
	{
		base.Start(_target);
		
		if (!isActive)
			return;
		
		if(param.duration <= 0)
		{
			if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
				Debug.LogError("fTime <= 0");
			return;
		}
		
		taretHeight = ObjectPhysicScale.GetGameObjectPhysicScale(target).y - 0.1f;
		energyInventory = Singleton<GlobalGameController>.Instance.CurrentPlayer.energyInventory;
		targetEffectableObject = target.GetComponent<EffectableObject>();
		
		if (energyPrefab == null)
		{
			energyPrefab = Resources.Load<GameObject>(energy_prefab_path);
		}
		
		if (fxPrefab == null)
		{
			fxPrefab = Resources.Load<GameObject>(fx_prefab_path);
		}
		
		if (fxPrefab != null)
		{
			fxInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fxPrefab, FxPosition(target.transform.position), fxPrefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
			fxInstance.transform.localRotation = Quaternion.identity;
		}
		
		timer = Duration;
		suckEnergyTimer = suckEnergy_interval;
	}

	private Vector3 FxPosition(Vector3 targetPos)
	{
		Vector3 pos = new Vector3(targetPos.x, targetPos.y + taretHeight + 1, targetPos.z);
		return pos;
	}

	public override void Update()
	{
		if (!isActive)
			return;
		
		// When the interval has passed but the player holds fewer than 4 energy, suckEnergyTimer
		// stays at or below zero, so this check repeats every frame until enough energy exists.
		if(suckEnergyTimer > 0)
		{
			suckEnergyTimer -= Time.deltaTime;
		}
		else if (energyInventory != null && energyInventory.currentEnergy >= suckEnergy_amount && targetEffectableObject != null)
		{
			// Runs on the target's component, so the flight stops with that component. A flight
			// lasts at most 2 seconds, less than the 3-second interval, so energyInstance holds
			// one item at a time.
			targetEffectableObject.StartCoroutine( SuckEnergy(suckEnergy_amount, target) );
			suckEnergyTimer = suckEnergy_interval;
		}
		
		if (fxInstance != null)
		{
			fxInstance.transform.position = FxPosition(target.transform.position);
		}
		
		// Death is triggered once the timer reaches zero or goes below it.
		if (timer > 0)
		{
			timer -= Time.deltaTime;
		}
		else if (timer <= 0)
		{
			timer = 0;
			Die();
		}
	}

	public override void Die()
	{
		if (SingleInstance<BattleController>.Instance != null &&
			SingleInstance<BattleController>.Instance.gameObjectPool != null)
		{
			if (fxInstance != null)
			{
				SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fxInstance);
			}
			if (energyInstance != null)
			{
				SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(energyInstance);
			}
		}
		
		// Clearing energyInstance also ends a running SuckEnergy loop, because its condition
		// checks this field.
		fxInstance = null;
		energyInstance = null;
		ClearStack();
		
		maxStackLevel = 1;
		
		base.Die();
	}
	
	/// <summary>
	/// Energy is taken at launch, not on arrival. The item moves at 15 units per second toward the
	/// point above the target, which is recomputed each frame as the target moves. It stops after 2
	/// seconds or once it is within about 0.55 units (squared distance 0.3).
	/// </summary>
	private IEnumerator SuckEnergy(int amount, GameObject suckToObject)
	{
		energyInventory.Lose(amount);

		float flyTimer = suckEnergy_interval - 1;
		Vector3 startPosition = ObjectPhysicScale.GetGameObjectPhysicTop(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject);
		
		energyInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(energyPrefab, startPosition);
		Vector3 targetPos = FxPosition(suckToObject.transform.position);
		
		while (
			energyInstance != null &&
			suckToObject != null &&
			flyTimer > 0 && Vector3.SqrMagnitude(energyInstance.transform.position - targetPos) > 0.3f
			)
		{
			flyTimer -= Time.deltaTime;
			
			Vector3 dir = targetPos - energyInstance.transform.position;
			dir.Normalize();
			energyInstance.transform.Translate(dir * suckEnergy_flySpeed * Time.deltaTime, Space.World);
			
			yield return null;
			targetPos = FxPosition(suckToObject.transform.position);
		}

		if (energyInstance != null)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(energyInstance);
			energyInstance = null;
		}
	}
}
