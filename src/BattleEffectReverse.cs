/*
 * Turns a target around for a while. Start saves and clears its path and destination, sends it 40
 * units along Vector3.back from the ShipStim position, and marks its attacks as confused. Update
 * keeps an effect above the target and ends the effect when the timer runs out; Die restores the
 * saved path, destination and attack status.
 */
using UnityEngine;

public class BattleEffectReverse : BattleEffect
{
	private const string PREFAB_PATH = "Prefabs/Particles/Particle_Reverse";
	private const float maxDuration = 8;

	private static GameObject fxPrefab;
	private GameObject fxInstance;

	private BasicCharacterMove movable;
	private ISetAttackConfusedStatus attackConfused;
	private float targetHeight;

	private bool stackable = false;
	private CustomPath oldPath;
	/// <summary>
	/// Vector3.one marks that no destination was saved; Die restores the destination only when this
	/// differs.
	/// </summary>
	private Vector3 oldDestination = Vector3.one;

	public BattleEffectReverse(Character _sender)
	{
		attribute.name = BattleEffectName.reverse;
		attribute.element = ElementType.None;

		sender = _sender;

		genes = BattleEffectGenre.debuff;
		durationFade = true;
		isStackable = true;
		dieOnTargetDeath = true;
	}

	public GameObject Target
	{
		get
		{
			return target;
		}
	}

	public void SetStackable(bool _stackable)
	{
		stackable = _stackable;
	}
	public override void Start(GameObject _target)
	{
		base.Start(_target);
		
		// Every failed precondition calls Die, so an effect that cannot apply is torn down at
		// once.
		if (!isActive)
		{
			Die();
			return;
		}
		
		if(param.duration <= 0)
		{
			if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
				Debug.LogError("fTime <= 0");
			Die();
			return;
		}

		movable = target.GetComponent<BasicCharacterMove>();
		if (movable == null)
		{
			Die();
			return;
		}

		attackConfused = target.GetComponent<ISetAttackConfusedStatus>();
		if (attackConfused == null)
		{
			Die();
			return;
		}
		
		if (fxPrefab == null)
		{
			fxPrefab = Resources.Load<GameObject>(PREFAB_PATH);
		}

		timer = Duration;
		targetHeight = ObjectPhysicScale.GetGameObjectPhysicScale(target).y;
		fxInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fxPrefab, FxPosition(Vector3.zero, target.transform.position), Quaternion.identity, SingleInstance<BattleController>.Instance.CurrentStage.transform);

		// The path is saved and cleared before the new destination is set; Die puts it back after
		// restoring the destination.
		if (movable.CurrentPath != null)
		{
			oldPath = movable.CurrentPath;
			movable.SetPath(null);
		}
		if (movable.HasDestination)
		{
			movable.ClearDestination();
			oldDestination = movable.CurrentDestination;
		}
		movable.SetDestination(SingleInstance<BattleController>.Instance.ShipStim.transform.position + Vector3.back * 40);

		attackConfused.SetAttackConfusedStatus(true);
	}

	private Vector3 FxPosition(Vector3 pos, Vector3 targetPos)
	{
		pos.Set(targetPos.x, targetPos.y + targetHeight + 1, targetPos.z);
		return pos;
	}

	public override void Update()
	{
		if (!isActive)
			return;
		
		if (timer > 0)
		{
			timer -= Time.deltaTime;

			if (fxInstance != null)
			{
				fxInstance.transform.position = FxPosition(fxInstance.transform.position, target.transform.position);
			}
		}
		else if (timer <= 0)
		{
			timer = 0;
			Die();
			return;
		}
	}

	public override void Die()
	{
		if (fxInstance != null &&
			SingleInstance<BattleController>.Instance != null &&
			SingleInstance<BattleController>.Instance.gameObjectPool != null)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fxInstance);
		}
		fxInstance = null;

		ClearStack();
		maxStackLevel = 1;
		// stackable goes back to false, so SetStackable must be called again before a later Start
		// stacks by extension.
		stackable = false;

		if (movable != null && oldDestination != Vector3.one)
		{
			movable.SetDestination(oldDestination);
			oldDestination = Vector3.one;
		}

		if (attackConfused != null)
		{
			attackConfused.SetAttackConfusedStatus(false);
			attackConfused = null;
		}

		if (oldPath != null)
		{
			movable.SetPath(oldPath);
			oldPath = null;
		}

		base.Die();
	}

	/// <summary>
	/// When stackable, the timer is extended only while the total stays under 8 seconds: 3 left
	/// plus a 4-second Duration gives 7, but 5 left stays at 5. Otherwise the timer is reset to
	/// Duration.
	/// </summary>
	public override void AddStack(int level = 1)
	{
		base.AddStack(level);

		if (stackable)
		{
			if (timer + Duration < maxDuration)
				timer += Duration;
		}
		else
			timer = Duration;

    }
}
