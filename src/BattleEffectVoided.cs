/*
 * Knocks a target into a timed voided state. Start faints it for Duration, plays the explosion
 * animation, pins its mass, and saves then loosens its Rigidbody drag and constraints before
 * spinning it with random torque. It also spawns a pooled particle, darkens its colours and strips
 * its equipment. Update keeps the particle over the target and counts down to Die. Die restores
 * the saved physics values, removes the mass modifier and colour, stands the target up and returns
 * the particle.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectVoided : BattleEffect
{
	private EffectableObjectColorMod colorMod;

	/// <summary>
	/// The path is static and the prefab is lazily loaded and shared by all instances.
	/// ClearReference forces a reload by the next constructor.
	/// </summary>
	private static string particle_voided_path = GlobalGameAssetManager.GetResourcePath("Particle_zombie_voided", PrefabsGenre.Particles);

	private static GameObject particle_voided_prefab;

	private GameObject voidedInstance;

	private float originalDrag;

	private float originalAngularDrag;

	private RigidbodyConstraints originalConstraints;

	private float voidedTime = 60f;

	private ZombieLogic targetZombieLogic;

	private UnityEngine.Color frozenMainColor = new Color(25f / 255f, 25f / 255f, 25f / 255f);

	private UnityEngine.Color frozenAdditiveColor = new Color(15f / 255f, 15f / 255f, 15f / 255f);

	/// <summary>
	/// This single static modifier is added in Start and removed in Die by the same reference.
	/// </summary>
	private static AttributeModifier massAttr_setMass = new AttributeModifier(10f, AttributeModifierAlgorithmType.Equal);

	public GameObject Target => target;

	public BattleEffectVoided(Character _sender)
	{
		attribute.name = BattleEffectName.voided;
		attribute.element = ElementType.None;
		sender = _sender;
		genes = BattleEffectGenre.physics;
		colorMod = new EffectableObjectColorMod("BattleEffectVoided", true, frozenMainColor, true, frozenAdditiveColor);
		if (particle_voided_prefab == null)
		{
			particle_voided_prefab = Resources.Load<GameObject>(particle_voided_path);
		}
		isStackable = true;
	}

	public override void ClearReference()
	{
		particle_voided_prefab = null;
	}

	public override void Start(GameObject _target)
	{
		base.Start(_target);
		if (Duration <= 0f && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
		{
			Debug.LogError((object)"fTime <= 0");
			return;
		}
		timer = Duration;
		targetZombieLogic = _target.GetComponent<ZombieLogic>();
		ExecuteEvents.Execute<IFaintable>(target, null, delegate(IFaintable x, BaseEventData y)
		{
			x.EnterFaint(Duration);
		});
		// The target must carry a ZombieAnimLogic. Die calls it again to play the stand-up
		// animation.
		target.GetComponent<ZombieAnimLogic>().OnAnimExplosion();
		Rigidbody targetRigidbody = target.GetComponent<Rigidbody>();
		if (targetRigidbody != null)
		{
			if (targetZombieLogic != null)
			{
				targetZombieLogic.AddMassModifier(massAttr_setMass);
			}
			// The originals are saved only when a Rigidbody exists, which matches the same check
			// in Die that writes them back.
			originalDrag = targetRigidbody.drag;
			originalAngularDrag = targetRigidbody.angularDrag;
			originalConstraints = targetRigidbody.constraints;
			targetRigidbody.drag = 0.1f;
			targetRigidbody.angularDrag = 0f;
			// Assigning the mask replaces all earlier constraints. Only vertical position stays
			// frozen, so the body can slide and rotate freely.
			targetRigidbody.constraints = RigidbodyConstraints.FreezePositionY;
			// The integer overload of Random.Range excludes its upper bound, so each axis is -1 or
			// 0. The torque is for example (-9000, 0, -9000), and can be zero on every axis.
			targetRigidbody.AddTorque(new Vector3(Random.Range(-1, 1), Random.Range(-1, 1), Random.Range(-1, 1)) * 9000f);
		}
		voidedInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_voided_prefab, target.transform.position + Vector3.up * 0.2f);
		if (target_Effectable != null)
		{
			target_ChangeColorMod.PushColorChange(colorMod);
		}
		ExecuteEvents.Execute<IEquipmentOwner>(target, null, delegate(IEquipmentOwner x, BaseEventData y)
		{
			x.UnequipAll();
		});
	}

	public override void Update()
	{
		if (!isActive)
		{
			return;
		}
		if (voidedInstance != null)
		{
			voidedInstance.transform.position = target.transform.position + Vector3.up * 0.1f;
		}
		if (timer > 0f)
		{
			timer -= Time.deltaTime;
		}
		else if (timer <= 0f)
		{
			timer = 0f;
			Die();
		}
	}

	public override void Die()
	{
		if (target_Effectable != null)
		{
			target_ChangeColorMod.RemoveColorChange(colorMod.name);
		}
		if (target != null)
		{
			Rigidbody targetRigidbody = target.GetComponent<Rigidbody>();
			if (targetRigidbody != null)
			{
				if (targetZombieLogic != null)
				{
					targetZombieLogic.RemoveMassModifier(massAttr_setMass);
				}
				targetRigidbody.drag = originalDrag;
				targetRigidbody.angularDrag = originalAngularDrag;
				targetRigidbody.constraints = originalConstraints;
			}
			target.GetComponent<ZombieAnimLogic>().OnAnimStandUp();
		}
		if (voidedInstance != null)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(voidedInstance);
			voidedInstance = null;
		}
		base.Die();
	}

	public override void AddStack(int level = 1)
	{
		if (isStackable && timer > 0f)
		{
			timer = Duration;
			// A refresh restarts both the timer and the faint, so the target stays down for the
			// full new Duration.
			ExecuteEvents.Execute<IFaintable>(target, null, delegate(IFaintable x, BaseEventData y)
			{
				x.EnterFaint(Duration);
			});
		}
	}
}
