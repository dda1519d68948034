/*
 * Speeds up a character for the effect's duration by adding a movement-speed multiplier and an
 * attack-interval multiplier to its attributes. Start adds both modifiers and shows a pooled
 * particle effect that Update keeps on the target while the timer runs down. Die removes the
 * modifiers and returns the particle effect before the base clears the target.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectAccelerate : BattleEffect
{
	public BattleEffectAccelerate(Character _sender)
	{
		this.attribute.name = BattleEffectName.accelerate;
		this.attribute.element = ElementType.None;
		this.sender = _sender;
		this.genes = BattleEffectGenre.speedMod;
		this.speedMod = new AttributeModifier(this.speedMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
		this.attackIntervalMod = new AttributeModifier(this.attackIntervalMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
		if (BattleEffectAccelerate.particle_accelerationBuff_prefab == null)
		{
			// The prefab is loaded into a static cache shared by every instance, and only while
			// that cache is empty.
			BattleEffectAccelerate.particle_accelerationBuff_prefab = Resources.Load<GameObject>(BattleEffectAccelerate.particle_accelerationBuff_path);
		}
	}

	public override void ClearReference()
	{
		// Clears the shared cache, so the next constructor loads the prefab again.
		BattleEffectAccelerate.particle_accelerationBuff_prefab = null;
	}

	public override void Start(GameObject _target)
	{
		base.Start(_target);
		// The speed multiplier is replaced by the param's initial degree, so the 1.2 default is
		// only in effect until Start; the attack-interval multiplier stays at 0.8.
		this.speedMod.SetValue(this.param.initDegree);
		if (ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(this.target))
		{
			this.targetCharacter = this.target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
		}
		// Without a character reference no modifiers are added, but the timer and particle effect
		// still run.
		if (this.targetCharacter != null)
		{
			this.targetCharacter.GetAttribute(CharacterAttributeName.MovementSpeed).AddModifier(this.speedMod);
			this.targetCharacter.GetAttribute(CharacterAttributeName.AttackInterval).AddModifier(this.attackIntervalMod);
		}
		this.timer = this.Duration;
		this.accelerationBuffInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(BattleEffectAccelerate.particle_accelerationBuff_prefab, this.target.transform.position + Vector3.up * 0.2f, null);
	}

	public override void Update()
	{
		// A destroyed or cleared target ends the effect at once.
		if (this.target == null)
		{
			this.Die();
			return;
		}
		base.Update();
		if (this.accelerationBuffInstance != null)
		{
			this.accelerationBuffInstance.transform.position = this.target.transform.position + Vector3.up * 0.1f;
		}
		if (this.timer > 0f)
		{
			this.timer -= Time.deltaTime;
			return;
		}
		if (this.timer <= 0f)
		{
			this.timer = 0f;
			this.Die();
		}
	}

	public override void Die()
	{
		// Modifiers are removed before base.Die, while the character reference is still set.
		if (this.targetCharacter != null)
		{
			this.targetCharacter.GetAttribute(CharacterAttributeName.MovementSpeed).RemoveModifier(this.speedMod);
			this.targetCharacter.GetAttribute(CharacterAttributeName.AttackInterval).RemoveModifier(this.attackIntervalMod);
		}
		if (this.accelerationBuffInstance != null)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(this.accelerationBuffInstance);
			this.accelerationBuffInstance = null;
		}
		base.Die();
	}

	private AttributeModifier speedMod;

	private AttributeModifier attackIntervalMod;

	private Character targetCharacter;

	private static GameObject particle_accelerationBuff_prefab;

	private GameObject accelerationBuffInstance;

	private float speedMultiplier = 1.2f;

	private float attackIntervalMultiplier = 0.8f;

	private static string particle_accelerationBuff_path = GlobalGameAssetManager.GetResourcePath("Particle_zombie_acceleration", PrefabsGenre.Particles);
}
