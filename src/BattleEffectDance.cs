/*
 * Makes a target dance. Start puts it in faint for the duration, plays the dance animation,
 * unequips it and may apply a defense modifier; Die reverses each of these and clears the optional
 * behaviours. Update counts the timer down and, for each behaviour flag set from outside, pulls
 * the rigidbody toward the stage center, deals stack-scaled damage that can crit, or pushes it
 * back along z, each on its own interval. AddStack acts only while damage is enabled: it extends
 * the faint and speeds up the animator as stacks grow.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectDance : BattleEffect 
{

	// when this debuff is caused by Kira:

	// global skill OR destruction charms:
	public bool canBeSuckedToCenter = false;
	public float suckInterval = 0.5f;
	public float suckForce = 100000f;
	/// <summary>
	/// This and the other last-time fields start at -99, so each timed action fires on the first
	/// Update where its flag is set.
	/// </summary>
	private float lastSuckTime = -99;

	// Fink's upgrade 1:
	// all zombies that are hit in the AOE will be forced to move towards the center of the Stage
	// the longer the effect stays, each time the zombies get hit will deal more damage

	public bool canDealDOTDamage = false;
	public float baseDamage = 0f;
	public float damageInterval = 1.0f;
	private float lastDamageTime = -99;
	/// <summary>
	/// These scale the sender's own crit chance and crit damage in the damage roll in Update.
	/// </summary>
	public float critChanceMultiplier = 0.2f;
	public float critDamageMultiplier = 1f;

	// Mumu's upgrade 1:
	// all zombies that are hit in the AOE will be pushed backwards on z axis
	// all zombies will be forced to play dance animation and discontinue its logic flows
	public bool canPushBackZombie = false;
	public float pushbackForce = 10000f;
	public float pushbackInterval = 1.0f;
	private float lastPushbackTime = -99;

	public DanceType danceType = DanceType.fancy;

	EffectableObjectColorMod colorMod;
	Color danceAdditiveColor = new Color(150f / 255f, 20f / 255f, 120f / 255f);

	private AttributeModifier defMod;
	private Rigidbody targetRigidBody;
	private CustomAttribute defAttribute;
	private AnimationClip targetAnimationClip;

	public BattleEffectDance(Character _sender) 
	{
		attribute.name = BattleEffectName.dance;
		attribute.element = ElementType.Electricity;
		sender = _sender;

		genes = BattleEffectGenre.dance;

		colorMod = new EffectableObjectColorMod("BattleEffectDance", false, Color.white, true, danceAdditiveColor);
		// Start sets its value from param.initDegree; it uses the Equal algorithm rather than
		// Addition.
		defMod = new AttributeModifier(0f, AttributeModifierAlgorithmType.Equal);

		isStackable = true;
		stackLevel = 1;
		// A cap this high means AddStack keeps adding stacks while damage is enabled.
		MaxStackLevel = 9999;

		durationFade = false;

		// AddStack adds it to the target's animator speed and Die removes it.
		animSpeedMod = new AttributeModifier(0f, AttributeModifierAlgorithmType.Addition);
	}

	public override void Start (GameObject _target)
	{
		base.Start (_target);

		timer = Duration;

		// The result is always zero or negative, so initDegree 3 and -3 both give -3; the modifier
		// is added only when it is below zero.
		defMod.value = - (Mathf.Abs(param.initDegree));

		ExecuteEvents.Execute<IFaintable>(target, null, delegate(IFaintable x, BaseEventData data) { x.EnterFaint(Duration); });
		ExecuteEvents.Execute<CharacterAnim>(target, null, delegate(CharacterAnim x, BaseEventData data) { x.OnAnimDance(danceType); });

		ExecuteEvents.Execute<IEquipmentOwner>(target, null, delegate(IEquipmentOwner x, BaseEventData data) { x.UnequipAll(); });

		if (defMod.value < 0f && ExecuteEvents.CanHandleEvent<IAttributeContainerReference<Character>>(target)) {
			Character targetCharacter = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
			if (targetCharacter != null) {
				defAttribute = targetCharacter.GetAttribute(CharacterAttributeName.Defense);
				if (defAttribute != null) {
					defAttribute.AddModifier(defMod);
				}
			}
		}

		// Cached for the pull and push forces.
		targetRigidBody = target.GetComponent<Rigidbody>();
	}
	

	public override void Update ()
	{
		if (!isActive) return;

		if (timer > 0f) {
			timer -= Time.deltaTime;
		} else if (timer < 0f) {
			timer = 0f;
			Die();
		}

		// 使用位移强制装置位置的方法
		if (canBeSuckedToCenter && Time.time - lastSuckTime > suckInterval && targetRigidBody != null) {
			lastSuckTime = Time.time;
			Vector3 deltaVector = SingleInstance<BattleController>.Instance.CurrentStage.StageCenter - target.transform.position;
			// The pull applies only beyond 4 units from the stage center (squared distance 16), as
			// a fixed force in that direction.
			if (deltaVector.sqrMagnitude > 16f) {
				Vector3 deltaNormalVector = deltaVector.normalized;
				targetRigidBody.AddForce(deltaNormalVector * suckForce, ForceMode.Force);
			}
		}

		// Damage is credited to the sender's object unless a source was already set.
		if (sender != null) {
			if (OverrideDamageSource == null) OverrideDamageSource = sender.MyGameObject;
		}
		if (canDealDOTDamage && Time.time - lastDamageTime > damageInterval) {
			lastDamageTime = Time.time;
			CalculatedDamageData damageData = CalculatedDamageData.One;
			// Damage grows linearly with stacks: baseDamage 10 at stack 3 gives 30 per tick.
			damageData = new CalculatedDamageData(baseDamage * Mathf.Clamp(stackLevel, 1, MaxStackLevel), Relation.none, false, OverrideDamageSource);
			// The sender's crit chance and crit damage are used, each
			// scaled by the fields on this effect.
			if (sender != null && UnityEngine.Random.Range(0f, 1f) < sender.GetAttribute(CharacterAttributeName.CritChance).CurrentValue * critChanceMultiplier) {
				damageData.damage = (int)(damageData.damage * sender.GetAttribute(CharacterAttributeName.CritDamage).CurrentValue * critDamageMultiplier);
				damageData.isCritical = true;
			}
			damageData.elementDamage = damageData.damage;
			ExecuteEvents.Execute<IOnAppyDamage>(target, null, delegate(IOnAppyDamage x, BaseEventData data) { x.OnApplyDamage(damageData, true); });
		}

		if (canPushBackZombie && Time.time - lastPushbackTime > pushbackInterval) {
			lastPushbackTime = Time.time;
			// An impulse along -z every pushbackInterval seconds.
			targetRigidBody.AddForce(-Vector3.forward * pushbackForce, ForceMode.Impulse);
		}
	}

	AttributeModifier animSpeedMod;

	public override void AddStack(int level=1)
	{
		if (!isStackable) return;

		if (target == null)
		{
			Die();
			return;
		}

		// Each stack refreshes the timer and the faint.
		if (canDealDOTDamage && stackLevel < maxStackLevel) 
		{
			timer = Duration;
			ExecuteEvents.Execute<IFaintable>(target, null, delegate(IFaintable x, BaseEventData data) { x.EnterFaint(Duration); });
			stackLevel += level;
			// The animator speed bonus is stacks / 4, capped at 1: stack 2 gives 0.5, and stack 4
			// or more gives 1.
			animSpeedMod.value = Mathf.Clamp(stackLevel / 4f, 0, 1f);
			ExecuteEvents.Execute<CharacterAnimLogic>(target, null, delegate(CharacterAnimLogic x, BaseEventData data) { x.AddAnimatorSpeedModifier(animSpeedMod); });
		}
	}

	public override void Die ()
	{
		// Undoes Start: ends the dance animation, re-equips the target and ends the faint.
		ExecuteEvents.Execute<CharacterAnim>(target, null, delegate(CharacterAnim x, BaseEventData data) { x.OnAnimDanceOver(); });
		ExecuteEvents.Execute<IEquipmentOwner>(target, null, delegate(IEquipmentOwner x, BaseEventData data) { x.EquipAll(); });
		ExecuteEvents.Execute<IFaintable>(target, null, delegate(IFaintable x, BaseEventData data) { x.ExitFaint(); });

		if (defAttribute != null) {
			defAttribute.RemoveModifier(defMod);
			defAttribute = null;
		}

		// The flags are cleared, so each new dance must turn its behaviours on again.
		stackLevel = 1;
		canDealDOTDamage = false;
		canBeSuckedToCenter = false;
		canPushBackZombie = false;
		ExecuteEvents.Execute<CharacterAnimLogic>(target, null, delegate(CharacterAnimLogic x, BaseEventData data) { x.RemoveAnimatorSpeedModifier(animSpeedMod); });
		base.Die ();
	}
}
