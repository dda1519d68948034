/*
 * Lowers the target's fire, nature, water and electricity resistances for a duration. Start adds
 * one shared negative Addition modifier to all four attributes and spawns an effect that Update
 * keeps above the target. Die removes the modifier from each attribute and returns the effect to
 * the pool.
 */
using UnityEngine;

public class BattleEffectReduceElementalResistance : BattleEffect
{
	private const string PREFAB_PATH = "Prefabs/Particles/Particle_ReduceElementalResistance_01";
	private const int BASE_RESISTANCE_REDUCTION = 10;

	private Character targetCharacter;
	private AttributeModifier resistanceModifier;

	private GameObject fxInstance;
	private float taretHeight;
	private static GameObject fxPrefab;

	public BattleEffectReduceElementalResistance(Character _sender)
	{
		attribute.name = BattleEffectName.reduceElementalResistance;
		attribute.element = ElementType.None;

		sender = _sender;

		genes = BattleEffectGenre.debuff;

        resistanceModifier = new AttributeModifier(-BASE_RESISTANCE_REDUCTION, AttributeModifierAlgorithmType.Addition);

		durationFade = true;
		isStackable = true;
		dieOnTargetDeath = true;
		IsStackable = false;
	}

	public GameObject Target
	{
		get
		{
			return target;
		}
	}

	public override void Start(GameObject _target)
	{
		base.Start(_target);
		
		if (!isActive)
			return;

		if (fxPrefab == null)
		{
			fxPrefab = Resources.Load<GameObject>(PREFAB_PATH);
		}

		// With no positive duration, Start stops here, before any modifier or effect is added, so
		// Die has nothing to remove.
		if(param.duration <= 0)
		{
			if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
				Debug.LogError("fTime <= 0");
			return;
		}
		
		timer = Duration;
		// The reduction is at least 10: an initDegree of 25 gives -25, while 4 or 0 give -10. The
		// sign of initDegree is ignored, so -15 gives -15.
		resistanceModifier.value = Mathf.Min(-Mathf.Abs(param.initDegree), -BASE_RESISTANCE_REDUCTION);
		taretHeight = ObjectPhysicScale.GetGameObjectPhysicScale(target).y;
		
		// The modifier goes on only when the target exposes a Character; a null targetCharacter
		// also skips the removal in Die.
		targetCharacter = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
		if (targetCharacter != null)
		{
			targetCharacter.GetAttribute(CharacterAttributeName.ElementResistance_Fire).AddModifier(resistanceModifier);
			targetCharacter.GetAttribute(CharacterAttributeName.ElementResistance_Nature).AddModifier(resistanceModifier);
			targetCharacter.GetAttribute(CharacterAttributeName.ElementResistance_Water).AddModifier(resistanceModifier);
			targetCharacter.GetAttribute(CharacterAttributeName.ElementResistance_Electricity).AddModifier(resistanceModifier);
		}

		fxInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fxPrefab, FxPosition(Vector3.zero, target.transform.position), fxPrefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
	}
	
	/// <summary>
	/// Writes into the passed vector and returns it; the point sits 1 unit above the target's
	/// physics height.
	/// </summary>
	private Vector3 FxPosition(Vector3 pos, Vector3 targetPos)
	{
		pos.Set(targetPos.x, targetPos.y + taretHeight + 1, targetPos.z);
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

		if (targetCharacter != null)
		{
			targetCharacter.GetAttribute(CharacterAttributeName.ElementResistance_Fire).RemoveModifier(resistanceModifier);
			targetCharacter.GetAttribute(CharacterAttributeName.ElementResistance_Nature).RemoveModifier(resistanceModifier);
			targetCharacter.GetAttribute(CharacterAttributeName.ElementResistance_Water).RemoveModifier(resistanceModifier);
			targetCharacter.GetAttribute(CharacterAttributeName.ElementResistance_Electricity).RemoveModifier(resistanceModifier);
		}

		maxStackLevel = 1;
		base.Die();
	}

	/// <summary>
	/// Each stack adds a full Duration, so 2 seconds left plus a 5-second Duration gives 7; the
	/// modifier value stays the same.
	/// </summary>
	public override void AddStack(int level = 1)
	{
		base.AddStack(level);
		
		timer += Duration;
	}
}
