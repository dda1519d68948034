/*
 * Grants a target a grey void armor for Duration, and initDegree picks one of two modes. At 1 or
 * more the target is made invulnerable. Below 1, a shared pre-damage callback cuts its damage by
 * that fraction, and its movement speed and life regeneration get modifiers. Both modes multiply
 * the zombie's mass, turn its collider on, play a sound and push a high-priority colour change.
 * Die checks initDegree again to undo the same mode, so the degree must not change between Start
 * and Die.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectVoidArmor : BattleEffect
{
	private const float resistToSpeedMult = 0.5f;

	private EffectableObjectColorMod colorMod;

	public static AudioClip sfx_timestopActivate;

	private Character targetCharacter;

	private CharacterAnimLogic animLogic;

	private ZombieLogic targetZombieLogic;

	/// <summary>
	/// When false, Start ends any fury effect on the target. Die resets it to false, so each
	/// application that allows fury must set it again.
	/// </summary>
	public bool canStackWithFury;

	private AttributeModifier animSpeedModifier;

	private AttributeModifier speedModifier;

	private AttributeModifier lifeRegenModifier;

	private UnityEngine.Color voidArmorMainColor = new Color(150f / 255f, 150f / 255f, 150f / 255f);

	private UnityEngine.Color voidArmorAdditiveColor = new Color(150f / 255f, 150f / 255f, 150f / 255f);

	private RimProperty voidArmorRimColor = new RimProperty(true, new Color(100f / 255f, 100f / 255f, 100f / 255f), 1.5f);

	/// <summary>
	/// One static modifier is shared by every void armor. Adding and removing it relies on the same
	/// instance each time.
	/// </summary>
	private static AttributeModifier attrMass_MassMultiplier = new AttributeModifier(5f, AttributeModifierAlgorithmType.LinearMultiplication);

	/// <summary>
	/// Per instance, so each live void armor scales its own target's damage by its own degree.
	/// </summary>
	private float damageResistance = 1f;

	public GameObject Target => target;

	public BattleEffectVoidArmor(Character _sender)
	{
		attribute.name = BattleEffectName.voidArmor;
		attribute.element = ElementType.Nature;
		// The constructor sees whatever initDegree holds at construction. Start sets the real
		// value with SetValue, e.g. degree 0.4 gives a speed multiplier of 0.8.
		speedModifier = new AttributeModifier(1f - param.initDegree * 0.5f, AttributeModifierAlgorithmType.LinearMultiplication);
		durationFade = true;
		sender = _sender;
		genes = BattleEffectGenre.ignoreImmunity;
		canBePurged = false;
		colorMod = new EffectableObjectColorMod
		{
			name = "VoidArmor",
			main = voidArmorMainColor,
			additive = voidArmorAdditiveColor,
			rim = voidArmorRimColor,
			changeAdditive = true,
			changeMain = true,
			grayScale = true,
			priority = 99999
		};
		dieOnTargetDeath = true;
		isStackable = true;
		if (sfx_timestopActivate == null)
		{
			sfx_timestopActivate = Resources.Load<AudioClip>("Audio/sfx_exorcistSeal");
		}
		animSpeedModifier = new AttributeModifier(1f, AttributeModifierAlgorithmType.Equal);
		// This modifier is built with value 0 and the Equal algorithm and is applied to life
		// regeneration in the partial-resistance mode.
		lifeRegenModifier = new AttributeModifier(0f, AttributeModifierAlgorithmType.Equal);
	}

	public override void ClearReference()
	{
		sfx_timestopActivate = null;
	}

	public override void Start(GameObject _target)
	{
		base.Start(_target);
		if (!canStackWithFury)
		{
			IEffectable effectable = target.GetComponent<IEffectable>();
			if (effectable != null)
			{
				BattleEffect effect = effectable.GetEffect(BattleEffectName.fury);
				if (effect != null)
				{
					effect.Die();
				}
			}
		}
		// Only targets on the enemy layer resolve a Character. Only they receive the speed and
		// regeneration modifiers.
		if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
		{
			IAttributeContainerReference<Character> characterReference = target.GetComponent<IAttributeContainerReference<Character>>();
			if (characterReference != null)
			{
				targetCharacter = characterReference.GetClassInstance();
			}
		}
		targetZombieLogic = _target.GetComponent<ZombieLogic>();
		// Returns early only when gameplay logging at this level is enabled.
		if (Duration <= 0f && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
		{
			Debug.LogError("fTime <= 0");
			return;
		}
		timer = Duration;
		// Full degree relies on invulnerability, so damageResistance stays at 1 and no damage
		// callback is registered.
		if (param.initDegree >= 1f)
		{
			damageResistance = 1f;
			ExecuteEvents.Execute<IInvulnerable>(target, null, delegate(IInvulnerable x, BaseEventData y)
			{
				x.EnterInvulnerable(Duration);
			});
		}
		else
		{
			speedModifier.SetValue(1f - param.initDegree * 0.5f);
			damageResistance = param.initDegree;
			// The callback list is static and shared by all zombies, which is why the handler
			// compares the zombie with target. Die must remove it, or it would keep filtering
			// damage after the effect ends.
			DamagableZombieLogic.beforeZombieDamagedCallbackList.Add(DamagableZombieLogic_BeforeZombieDamaged);
			if (targetCharacter != null)
			{
				targetCharacter.GetAttribute(CharacterAttributeName.MovementSpeed).AddModifier(speedModifier);
				targetCharacter.GetAttribute(CharacterAttributeName.LifeRegeneration).AddModifier(lifeRegenModifier);
			}
		}
		targetZombieLogic.AddMassModifier(attrMass_MassMultiplier);
		ExecuteEvents.Execute<CharacterPhysics>(target, null, delegate(CharacterPhysics x, BaseEventData y)
		{
			x.ToggleCollider(true);
		});
		AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_timestopActivate, false);
		if (target_Effectable != null)
		{
			target_ChangeColorMod.PushColorChange(colorMod);
		}
	}

	/// <summary>
	/// Runs for every damaged zombie. It scales each damage field by (1 - damageResistance) with
	/// truncation toward zero, so degree 0.75 turns 40 damage into 10.
	/// </summary>
	private void DamagableZombieLogic_BeforeZombieDamaged(DamagableZombieLogic zombie, ref CalculatedDamageData damageData)
	{
		if (zombie.gameObject == target)
		{
			damageData.baseDamage = (int)(damageData.baseDamage * (1f - damageResistance));
			damageData.damage = (int)(damageData.damage * (1f - damageResistance));
			damageData.elementDamage = (int)(damageData.elementDamage * (1f - damageResistance));
			damageData.physicalDamage = (int)(damageData.physicalDamage * (1f - damageResistance));
			// A hit that truncates below 1, such as 3 at degree 0.75, still deals 1 total, 1
			// physical and 1 element damage. baseDamage is not raised.
			if (damageData.damage < 1)
			{
				damageData.damage = 1;
				damageData.physicalDamage = 1;
				damageData.elementDamage = 1;
			}
		}
	}

	public override void Update()
	{
		if (isActive)
		{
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
	}

	public override void Die()
	{
		if (target_Effectable != null)
		{
			target_ChangeColorMod.RemoveColorChange(colorMod.name);
		}
		if (animLogic != null)
		{
			animLogic.RemoveAnimatorSpeedModifier(animSpeedModifier);
		}
		// The mode is chosen by the same threshold as Start, so only the modifiers and callback
		// that Start added are removed.
		if (param.initDegree < 1f)
		{
			if (targetCharacter != null)
			{
				targetCharacter.GetAttribute(CharacterAttributeName.MovementSpeed).RemoveModifier(speedModifier);
				targetCharacter.GetAttribute(CharacterAttributeName.LifeRegeneration).RemoveModifier(lifeRegenModifier);
			}
			DamagableZombieLogic.beforeZombieDamagedCallbackList.Remove(DamagableZombieLogic_BeforeZombieDamaged);
		}
		else
		{
			ExecuteEvents.Execute<IInvulnerable>(target, null, delegate(IInvulnerable x, BaseEventData y)
			{
				x.ExitInvulnerable();
			});
		}
		if (targetZombieLogic != null)
		{
			targetZombieLogic.RemoveMassModifier(attrMass_MassMultiplier);
		}
		canStackWithFury = false;
		base.Die();
	}

	public override void AddStack(int level = 1)
	{
		// Refreshing the timer also renews invulnerability in full-degree mode, so the
		// invulnerability lasts as long as the effect.
		if (isStackable && timer > 0f)
		{
			timer = Duration;
			if (param.initDegree >= 1f)
			{
				ExecuteEvents.Execute<IInvulnerable>(target, null, delegate(IInvulnerable x, BaseEventData y)
				{
					x.EnterInvulnerable(Duration);
				});
			}
		}
	}
}
