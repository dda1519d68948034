/*
 * Slows a target with a stackable chill. Start adds multiplying modifiers to the target
 * character's movement speed and attack interval, may add a flat defense cut, pushes a blue tint,
 * and sets the duration of a later freeze. Update only counts the duration down, and Die removes
 * the same modifiers and resets the stack state. AddStack halves the speed multiplier once per
 * call below the cap; at the cap with canUpgradeToFreeze set, it adds a frozen effect from the
 * effect pool to the target.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectChill : BattleEffect 
{
	// hit当前阶段后，临时改变BattleEffectChill的属性使得Addstack时会发生效果
	public bool canUpgradeToFreeze = false;

	/// <summary>
	/// Created once in the constructor, then added to or removed from the target character as the
	/// effect starts and ends.
	/// </summary>
	private AttributeModifier speedMod, attackIntervalMod, defMod;
	private const float baseChilledSpeedMultipiler = 0.3f;
	private const float baseChilledAttackIntervalMultipiler = 1.5f;

	// single slow per stack
	private const float chilledSpeedMultiplierStep = 0.5f;

	private Character targetCharacter;

	private EffectableObjectColorMod colorMod;
	private Color frozenMainColor = new Color(200f/255f, 200f/255f, 200f/255f, 1);
	private Color frozenAdditiveColor = new Color(30f/255f, 60f/255f, 155f/255f, 1);

	public const float frozenEffectDurationMultiplier = 0.2f;
	/// <summary>
	/// Fraction of the chill duration that a freeze lasts; Die restores it to 0.2.
	/// </summary>
	public float currentFrozenEffectDurationMultiplier = frozenEffectDurationMultiplier;
	/// <summary>
	/// Set by talents that decorate the chill: how much longer it lasts.
	/// </summary>
	public float durationMultiplier = 1f;

	private float frozenColorDegree { get {
			return 1f;
		} }

	/// <summary>
	/// Parameters handed to any frozen effect that AddStack creates; Start sets its duration.
	/// </summary>
	private BattleEffect.BasicParam frozenParam;

	public BattleEffectChill(Character _sender) {
		attribute.name = BattleEffectName.chill;
		attribute.element = ElementType.Water;
		sender = _sender;

		genes = BattleEffectGenre.speedMod;

		// By default movement speed is multiplied by 0.3 and attack interval by 1.5; Start
		// replaces the speed value with param.initDegree when that is positive.
		speedMod = new AttributeModifier(baseChilledSpeedMultipiler, AttributeModifierAlgorithmType.LinearMultiplication);
		attackIntervalMod = new AttributeModifier(baseChilledAttackIntervalMultipiler, AttributeModifierAlgorithmType.LinearMultiplication);
		colorMod = new EffectableObjectColorMod("BattleEffectChill", true, frozenMainColor, true, frozenAdditiveColor);

		// A flat -5 to defense, applied only while the effect_frozen_reduceDef keyword is on.
		defMod = new AttributeModifier(-5f, AttributeModifierAlgorithmType.Addition);

		frozenParam = new BasicParam();

		param.duration = 10f;
		param.initDegree = 0.4f;
		currentFrozenEffectDurationMultiplier = frozenEffectDurationMultiplier;
		this.durationFade = true;

		isStackable = true;
	}

	public GameObject Target {
		get { return target; }
	}

	public override void Start (GameObject _target)
	{
		base.Start(_target);

		// A target that is already frozen does not take a chill.
		if (target_Effectable.ContainsEffect(BattleEffectName.frozen)) {
			Die();
			return;
		}

		// A non-positive duration stops Start here only when gameplay logging is enabled;
		// otherwise Start carries on with it.
		if (param.duration <= 0f && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW)) {
			Debug.LogError("fTime <= 0");
			return;
		}

		timer = Duration;

		if (param.initDegree > 0f) {
			speedMod.SetValue(param.initDegree);
		}

		stackLevel = 1;
		if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer)) {
			if (target.GetComponent<IAttributeContainerReference<Character>>() != null) {
				targetCharacter = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
			}
			if (targetCharacter != null) {
				// Movement speed takes the speed multiplier and attack interval its own multiplier;
				// Die and AddStack must use the same attributes.
				targetCharacter.GetAttribute(CharacterAttributeName.MovementSpeed).AddModifier(speedMod);
				targetCharacter.GetAttribute(CharacterAttributeName.AttackInterval).AddModifier(attackIntervalMod);
			}
		}

		// The defense cut does not depend on the enemy layer, so the character is looked up again
		// if the block above skipped it.
		if (target != null && Singleton<KeywordPool>.Instance.IsKeywordTrue("effect_frozen_reduceDef")) {
			if (targetCharacter == null) {
				IAttributeContainerReference<Character> characterRef = target.GetComponent<IAttributeContainerReference<Character>>();
				if (characterRef != null) {
					targetCharacter = characterRef.GetClassInstance();
				}
			}
			if (targetCharacter != null) {
				targetCharacter.GetAttribute(CharacterAttributeName.Defense).AddModifier(defMod);
			}
		}

		if (target_Effectable != null) {
			colorMod.additive = frozenAdditiveColor * frozenColorDegree;
			target_ChangeColorMod.PushColorChange(colorMod);
		}

		// hard-coded limit: maximum 30 seconds for frozen duration
		frozenParam.duration = (param.duration < 30f ? param.duration : 30f) * currentFrozenEffectDurationMultiplier;
		if (param.initDegree > 0f) {
			speedMod.SetValue(param.initDegree);
		}
	}
	
	/// <summary>
	/// base.Update is not called here; this timer alone decides when Die runs.
	/// </summary>
	public override void Update ()
	{
		if (!isActive) return;

		if (timer > 0f) {
			timer -= Time.deltaTime;
		} else if (timer <= 0f) {
			timer = 0f;
			Die();
		}
	}

	public override void Die()
	{
		// The speed multiplier goes back to 0.3, not initDegree; Start sets it again on the next
		// use.
		currentFrozenEffectDurationMultiplier = frozenEffectDurationMultiplier;
		ClearStack();

		speedMod.value = baseChilledSpeedMultipiler;
		if (targetCharacter != null) {
			targetCharacter.GetAttribute(CharacterAttributeName.MovementSpeed).RemoveModifier(speedMod);
			targetCharacter.GetAttribute(CharacterAttributeName.AttackInterval).RemoveModifier(attackIntervalMod);

			// The defense modifier is removed only if the keyword is still on at this point.
			if (Singleton<KeywordPool>.Instance.IsKeywordTrue("effect_frozen_reduceDef")) {
				targetCharacter.GetAttribute(CharacterAttributeName.Defense).RemoveModifier(defMod);
			}
		}

		if (target_Effectable != null) {
			target_ChangeColorMod.RemoveColorChange(colorMod.name);
		}

		canUpgradeToFreeze = false;
		// The cap drops to 1, so unless it is raised again, AddStack goes straight to the freeze
		// check.
		maxStackLevel = 1;
		base.Die();
	}

	public override void AddStack(int level=1)
	{
		if (!isStackable) return;

		if (target == null)
		{
			Die();
			return;
		}

		// Below the cap: refresh a running timer, add stacks clamped to the cap, halve the speed
		// multiplier once per call whatever the level (0.4 becomes 0.2), and add the modifier
		// again.
		if (stackLevel < maxStackLevel) 
		{
			if (timer > 0f) timer = Duration;
			stackLevel += level;
			stackLevel = Mathf.Clamp(stackLevel,0,maxStackLevel);
			speedMod.value *= chilledSpeedMultiplierStep;
			if (targetCharacter != null) {
                targetCharacter.GetAttribute(CharacterAttributeName.MovementSpeed).AddModifier(speedMod);
            }

			if (target_Effectable != null) {
				colorMod.additive = frozenAdditiveColor * frozenColorDegree;
				target_ChangeColorMod.PushColorChange(colorMod);
			}
		}

		// At the cap the chill either becomes a frozen effect built from frozenParam and added
		// through IEffectable, or just has its running timer refreshed.
		if (stackLevel == maxStackLevel) {
			// chilled to frozen
			if (canUpgradeToFreeze) 
			{
                BattleEffect _to_be_added = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.frozen, frozenParam, sender);
                if (_to_be_added != null)
                {
                    ExecuteEvents.Execute<IEffectable>(target, null, delegate(IEffectable x, BaseEventData data) { x.Add(_to_be_added, false); });
                }
			}
			else if (timer > 0f) {
				// for safety
				timer = Duration;
			}

			if (timer > 0f) {
				timer = Duration;
			}
		}
	}
}
