/*
 * Shrinks a target for a timed spell. Start strips its equipment, clears its destination and
 * attack target, makes it unattackable, and divides its local scale and max HP by a factor while
 * keeping its HP fraction. It also spawns a pooled particle. Update keeps the particle over the
 * target, keeps the target no larger than its initial scale over the factor, and counts the timer
 * down to Die. Die restores scale, max HP and attackability and returns the particle to the pool,
 * while AddStack only resets a running timer.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectMinimizer : BattleEffect
{
	private Vector3 originalScale;

	private Vector3 initScale;

	private float originalMaxHealth;

	/// <summary>
	/// The path is resolved once per class. The prefab is loaded by the first constructor that
	/// finds it null and is shared by every instance. ClearReference drops it, so the next
	/// constructor loads it again.
	/// </summary>
	private static string particle_minimized_path = GlobalGameAssetManager.GetResourcePath("Particle_zombie_minimized", PrefabsGenre.Particles);

	private static GameObject particle_minimized_prefab;

	private GameObject minimizedInstance;

	private BattleInfo battleInfo;

	/// <summary>
	/// Both defaults are overwritten in Start before any use.
	/// </summary>
	private float morphTime = 20f;

	private float scale = 2f;

	public GameObject Target => target;

	public BattleEffectMinimizer(Character _sender)
	{
		attribute.name = BattleEffectName.minimizer;
		attribute.element = ElementType.Nature;
		sender = _sender;
		genes = BattleEffectGenre.faint;
		isStackable = true;
		if (particle_minimized_prefab == null)
		{
			particle_minimized_prefab = Resources.Load<GameObject>(particle_minimized_path);
		}
		battleInfo = new BattleInfo(Singleton<TextDatabase>.Instance.uielementData.panic, UIStatic.UI_color_positive, 55f);
	}

	public override void ClearReference()
	{
		particle_minimized_prefab = null;
	}

	public override void Start(GameObject _target)
	{
		base.Start(_target);
		// A non-positive duration falls back to 10 seconds.
		if (param.duration <= 0f)
		{
			param.duration = 10f;
		}
		morphTime = Duration;
		// A degree of 1 or less would not shrink the target, so it falls back to 2. For example,
		// initDegree 3 turns a local scale of (3,3,3) into (1,1,1).
		if (param.initDegree <= 1f)
		{
			scale = 2f;
		}
		else
		{
			scale = param.initDegree;
		}
		timer = morphTime;
		ExecuteEvents.Execute<IEquipmentOwner>(target, null, delegate(IEquipmentOwner x, BaseEventData y)
		{
			x.UnequipAll();
		});
		ExecuteEvents.Execute<IMovable>(target, null, delegate(IMovable x, BaseEventData y)
		{
			x.ClearDestination();
		});
		ExecuteEvents.Execute<IAttackable>(target, null, delegate(IAttackable x, BaseEventData y)
		{
			x.IsAttackable = false;
		});
		ExecuteEvents.Execute<IAttackable>(target, null, delegate(IAttackable x, BaseEventData y)
		{
			((IAttackTarget)x).SetAttackTarget(null);
		});
		originalScale = target.transform.localScale;
		target.transform.localScale /= scale;
		// Update clamps against initScale. It is the zombie's own initial scale when a ZombieLogic
		// exists, otherwise the scale the target had before shrinking.
		ZombieLogic zombie = target.GetComponent<ZombieLogic>();
		initScale = originalScale;
		if (zombie != null)
		{
			initScale = target.GetComponent<ZombieLogic>().getInitScale();
		}
		IHealth health = target.GetComponent<IHealth>();
		originalMaxHealth = health.MaxHP;
		// The fraction is taken before MaxHP changes. With 80 of 100 HP and scale 2, MaxHP becomes
		// 50 and CurrentHP becomes 40.
		float healthFraction = (float)health.CurrentHP / (float)health.MaxHP;
		health.MaxHP = (int)((float)health.MaxHP / scale);
		health.CurrentHP = (int)((float)health.MaxHP * healthFraction);
		minimizedInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_minimized_prefab, target.transform.position + Vector3.up * 0.2f);
		InfoQueue infoQueue = target.GetComponent<InfoQueue>();
		if (infoQueue != null)
		{
			infoQueue.Enqueue(battleInfo);
		}
	}

	public override void Update()
	{
		if (!isActive)
		{
			return;
		}
		if (minimizedInstance != null)
		{
			minimizedInstance.transform.position = target.transform.position + Vector3.up * 0.1f;
		}
		if (timer > 0f)
		{
			timer -= Time.deltaTime;
			// Only pulls the target back down when something has grown it past the shrunken size.
			// A smaller scale is left alone.
			if (target.transform.localScale.y > initScale.y / scale)
			{
				target.transform.localScale = initScale / scale;
			}
		}
		else if (timer <= 0f)
		{
			timer = 0f;
			Die();
		}
	}

	public override void Die()
	{
		if (target != null)
		{
			ExecuteEvents.Execute<IAttackable>(target, null, delegate(IAttackable x, BaseEventData y)
			{
				x.IsAttackable = true;
			});
			// Zombies reset through their own InitScale; other targets get the scale saved in
			// Start.
			ZombieLogic zombie = target.GetComponent<ZombieLogic>();
			if (zombie != null)
			{
				zombie.InitScale();
			}
			else
			{
				target.transform.localScale = originalScale;
			}
			IHealth health = target.GetComponent<IHealth>();
			// The ratio uses the shrunken values before MaxHP is restored. So 40 of 50 with an
			// original max of 100 comes back as 80, and damage taken while small carries over
			// proportionally.
			int currentHP = (int)((float)health.CurrentHP / (float)health.MaxHP * originalMaxHealth);
			health.MaxHP = (int)originalMaxHealth;
			health.CurrentHP = currentHP;
		}
		if (minimizedInstance != null)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(minimizedInstance);
			minimizedInstance = null;
		}
		base.Die();
	}

	public override void AddStack(int level = 1)
	{
		// Stacking does not shrink further. It only refills the timer, and only while the effect
		// is still running.
		if (isStackable && timer > 0f)
		{
			timer = Duration;
		}
	}
}
