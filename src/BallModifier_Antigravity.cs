/*
 * Antigravity skill item whose power grows with Level. Hitting a zombie adds or stacks an
 * antigravity battle effect that lifts it, and the static events of BattleEffectAntigravity call
 * back here for lift and landing damage. The Level setter precomputes lift duration and faint time
 * and sets the shared static canLift flag. Landing damage is chosen by the landed zombie's tier
 * and spreads to nearby enemies from level 5; at level 10 a landing can pass the effect on to its
 * neighbours once. Zombies immune to physical effects take element damage instead.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Ball modifier antigravity.
/// 
/// Lv 1 - 3: 球座失重, 劫持被擊中殭屍失重, 接觸不倒向劫持第一個被撞到的殭屍
/// Lv 2 - 3: 基礎被劫持秒數增加
/// Lv 3 - 5: 球座劫持殭屍後立即降落
/// Lv 4 - 3: 基礎被劫持秒數增加
/// Lv 5 - 3: 掉落時對半徑內殭屍造成屬性血量依等級傷害, 被影響殭屍立即處於出場狀態
/// Lv 6 - 3: 傷害倍率增加, 額外對無重力殭屍增加傷害, 爆炸範圍加倍, 額外提供1層重力
/// Lv 10 - 3: 傷害倍率增加, 石化殭屍在降落時有機率將重力射線散佈到附近殭屍
/// </summary>
public class BallModifier_Antigravity : BallModifier
{
	[Header("Level 1-5")]
	public float baseLiftDuration;
	public float liftDurationPerLevel;
	public float baseDamageScale;
	public float damageScalePerLevel;
	public float baseFaintTime;
	public float faintTimePerLevel;

	[Header("Level 3-5")]
	public float baseDamageScaleToNormal;
	public float damageScaleToNormalPerLevel;
	public float baseDamageScaleToElite;
	public float damageScaleToElitePerLevel;
	public float baseDamageScaleToMaster;
	public float damageScaleToMasterPerLevel;

	[Header("Level 5")]
	public float dropDamageRadius;
	public float affectedZombieHitStunTime;

	[Header("Level 6-10")]
	public float L6_BaseDamageMultiplier = 1f;
	public float L6_damageMultiplierPerlevel = 1f;
	public float L6_bonusMultiplierToUnliftableZombies = 2f;
	public float L6_bonusRadiusMultiplier = 2f;
	public bool L6_addBonusStacks = true;
	[Header("Level 10")]
	public bool L10_ApplyEffectToZombiesHitByFall = true;
	public float L10_baseBonusMultiplierToSingleDrop = 2f;

	protected float calculatedLiftDuration;
	protected float calculatedFaintTime;

	public const string kw_appendElement = "ballMod_antigravity_appendElement";

	public GameObject fx_instance;

	private GameObject fx_prefab;

	private BattleEffect.BasicParam antigravityEffectParam;

	private CalculatedDamageData elementDamage;

	protected float calculatedLiftDamage {
		get {
			// Steps are counted from level 1: level 1 uses baseDamageScale alone and level 4 adds
			// three steps of damageScalePerLevel, all multiplied by the owner's current
			// ElementAttack.
			return (baseDamageScale + damageScalePerLevel * (Level - 1)) * owner.GetAttribute((int)CharacterAttributeName.ElementAttack).CurrentValue;
		}
	}

	protected float calculatedDropDamageToNormal {
		get {
			if(Level >= 3) {
				// Steps are counted from level 3, so level 3 uses the base scale alone; below
				// level 3 the drop damage is zero.
				return (baseDamageScaleToNormal + damageScaleToNormalPerLevel * (Level - 3)) * owner.GetAttribute((int)CharacterAttributeName.ElementAttack).CurrentValue;
			}
			return 0f;
		}
	}

	protected float calculatedDropDamageToElite {
		get {
			if(Level >= 3) {
				return (baseDamageScaleToElite + damageScaleToElitePerLevel * (Level - 3)) * owner.GetAttribute((int)CharacterAttributeName.ElementAttack).CurrentValue;
			}
			return 0f;
		}
	}

	protected float calculatedDropDamageToMaster {
		get {
			if(Level >= 3) {
				return (baseDamageScaleToMaster + damageScaleToMasterPerLevel * (Level - 3)) * owner.GetAttribute((int)CharacterAttributeName.ElementAttack).CurrentValue;
			}
			return 0f;
		}
	}

	protected float calculatedBonusDropToSingleTarget {
		get {
			if(Level >= 10) {
				// Applies only at level 10 and above; with the default of 2, a lone target takes 3
				// times the drop damage.
				return 1f + L10_baseBonusMultiplierToSingleDrop;
			}
			return 1f;
		}
	}

	protected float calculatedBonusRadius {
		get {
			if(Level >= 6) {
				return L6_bonusRadiusMultiplier;
			}
			return 1f;
		}
	}

	protected float calculatedL6DamageMultiplier {
		get {
			if(Level >= 6) {
				// With the defaults, level 6 gives 1 + 1 + 0 = 2 and level 8 gives 1 + 1 + 2 = 4.
				return 1f + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6);
			}
			return 1f;
		}
	}

	protected override void Awake ()
	{
		base.Awake ();

		antigravityEffectParam.duration = 3f;
		antigravityEffectParam.initDegree = 0f;

		// Reserves 30 pooled instances of each effect this skill uses.
		Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.antigravity, 30);
		Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.voided, 30);
	}

	protected override void OnEnable ()
	{
		base.OnEnable ();

		if(owner != null) {
			// Seeds the cached element damage from the owner's ElementAttack;
			// applyEffectsToHitTarget overwrites it before each use.
			elementDamage.damage = owner.GetAttribute((int)CharacterAttributeName.ElementAttack).CurrentIntValue;
		}
		
		// These are static events, so every enabled antigravity modifier receives the lift, drop
		// and landing of every zombie.
		BattleEffectAntigravity.OnDropZombie += onDropZombie;
		BattleEffectAntigravity.OnLiftZombie += onLiftZombie;
		BattleEffectAntigravity.OnZombieLand += onZombieLand;
	}

	void OnDisable() {
		base.OnDisable ();

		BattleEffectAntigravity.OnDropZombie -= onDropZombie;
		BattleEffectAntigravity.OnLiftZombie -= onLiftZombie;
		BattleEffectAntigravity.OnZombieLand -= onZombieLand;
	}

	public override int Level {
		get {
			return base.Level;
		}
		set {
			base.Level = value;

			// Lv 2 UP - 基礎被劫持秒數增加
			calculatedLiftDuration = baseLiftDuration + liftDurationPerLevel * Mathf.Clamp(value - 1, 0, 4);
			// Lv 4 UP - 基礎僵直時間增加
			calculatedFaintTime = baseFaintTime + faintTimePerLevel * Mathf.Clamp(value - 1, 0, 4);

			// Lv 3 UP - 球座劫持殭屍後立即降落
			if(value >= 3) {
				// canLift is static, so the most recent Level set on any instance decides it for
				// all antigravity effects.
				BattleEffectAntigravity.canLift = true;
			}
			else {
				BattleEffectAntigravity.canLift = false;
			}
		}
	}

	private void onDropZombie(GameObject target) {
		
	}

	/// <summary>
	/// 喪屍失重時, 施予元素傷害
	/// </summary>
	/// <param name="target">Target.</param>
	private void onLiftZombie(GameObject target) {
		// Damage is the lift scale times the level-6 multiplier, truncated to int and dealt as
		// Nature element damage.
		CalculatedDamageData theDamage = new CalculatedDamageData();
		theDamage.source = owner.MyGameObject;
		theDamage.damage = (int) (calculatedLiftDamage * calculatedL6DamageMultiplier);
		theDamage.elementDamage = theDamage.damage;
		theDamage.elementType = ElementType.Nature;

		ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(theDamage));
	}
		
	/// <summary>
	/// 喪屍落地時, 對附近敵人施予一定量的元素傷害
	/// </summary>
	/// <param name="go">Go.</param>
	private void onZombieLand(GameObject go, bool canCascade) {
		// Lv 3 UP - 推倒及傷害
		if(Level >= 3) {
			Collider[] enemyColliders = new Collider[25];
			// The radius grows with the landed zombie's y scale and, with the defaults, doubles
			// from level 6. The 25-slot buffer caps how many colliders are counted. The landed
			// zombie itself is among them when it is on the enemy layer.
			int hitCount = Physics.OverlapSphereNonAlloc(go.transform.position, go.transform.localScale.y * dropDamageRadius * calculatedBonusRadius, enemyColliders, GlobalSettings.enemyLayer);

			// on land damage
			CalculatedDamageData dropDamage = new CalculatedDamageData();
			dropDamage.source = owner.MyGameObject;
			// Tier 1 or lower uses the normal scale, tier 2 the elite scale and anything higher
			// the master scale. The landed zombie's tier sets the damage for every enemy in the
			// sphere.
			int Tier = go.GetComponent<ZombieLogic>().Tier;
			if(Tier <= 1) {
				dropDamage.damage = (int) calculatedDropDamageToNormal;
			}
			else if(Tier == 2) {
				dropDamage.damage = (int) calculatedDropDamageToElite;
			}
			else {
				dropDamage.damage = (int) calculatedDropDamageToMaster;
			}

			dropDamage.damage = (int) (dropDamage.damage * calculatedL6DamageMultiplier);
			// The single-target bonus applies only when the sphere found exactly one collider, and
			// its multiplier exceeds 1 only from level 10.
			if(Level >= 6 && hitCount == 1) {
				dropDamage.damage = (int) (dropDamage.damage * calculatedBonusDropToSingleTarget);
			}

			dropDamage.elementDamage = dropDamage.damage;
			dropDamage.elementType = ElementType.Nature;

			for(int i=0; i<hitCount; ++i) {
				if(enemyColliders[i].gameObject == go) {
					if(Level >= 3) {
						ExecuteEvents.Execute<IOnAppyDamage>(enemyColliders[i].gameObject, null, (x, y) => x.OnApplyDamage(dropDamage));
					}
				}
				else if(Level >= 5) {
					ExecuteEvents.Execute<IOnAppyDamage>(enemyColliders[i].gameObject, null, (x, y) => x.OnApplyDamage(dropDamage));
					ExecuteEvents.Execute<IFaintable>(enemyColliders[i].gameObject, null, (x, y) => x.EnterHitRecovery(affectedZombieHitStunTime, HitDegree.mid, HitAnimWay.normal));

					// while on 10
					if(Level >= 10 && L10_ApplyEffectToZombiesHitByFall) {
						// Cascaded targets are passed isFromCascade true, which clears their own
						// cascade flag, so a chain stops after one hop.
						if(canCascade) {
							applyEffectsToHitTarget(enemyColliders[i].gameObject, true);
						}
					}
				}
			}
		}

		// The landed zombie faints at every level, for the time computed in the Level setter.
		ExecuteEvents.Execute<IFaintable>(go, null, (x, y) => x.EnterFaint(calculatedFaintTime));
	}
		
	public override void HitTarget(GameObject target) {
		base.HitTarget(target);
		applyEffectsToHitTarget(target, false);
	}

	void applyEffectsToHitTarget(GameObject target, bool isFromCascade) {
		if(CustomMethods.HasLayer(target, GlobalSettings.enemyLayer)) {
			// stackable shield blocking
			IShieldOwner shieldOwner = target.GetComponent<IShieldOwner>();
			// A shield with any stacks stops the skill by deactivating this modifier's object.
			if(shieldOwner != null && shieldOwner.Shield != null && shieldOwner.Shield.StackLevel > 0) {
				gameObject.SetActive(false);
				return;
			}

			if(ExecuteEvents.CanHandleEvent<IEffectable>(target)) {
				bool hasEffect = false;
				IEffectable targetEffectable = target.GetComponent<IEffectable>();
				IEffectImmune effectImmune = target.GetComponent<IEffectImmune>();

				// 檢查避免物理效果
				if(effectImmune != null && effectImmune.IsImmuneToEffect(BattleEffectGenre.physics)) {
					// Immune zombies take the owner's ElementAttack times the level-6 multiplier,
					// multiplied again from level 6 by the unliftable bonus (2 by default).
					elementDamage.damage = (int) (owner.GetAttribute((int)CharacterAttributeName.ElementAttack).CurrentIntValue * calculatedL6DamageMultiplier);
					if(Level >= 6) {
						elementDamage.damage = (int) (elementDamage.damage * L6_bonusMultiplierToUnliftableZombies);
					}

					ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(elementDamage));
				}
				// 檢查是否有基礎元素效果
				else {
					BattleEffect foundEffect = targetEffectable.GetEffect(BattleEffectName.antigravity);
					// A new effect takes its duration from the Level setter; a zombie already
					// under antigravity only gets more stacks.
					if(foundEffect == null) {
						BattleEffect battleEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.antigravity, owner);
						// Lv 2 UP - 基礎被劫持秒數增加
						antigravityEffectParam.duration = calculatedLiftDuration;
						antigravityEffectParam.initDegree = 0f;
						battleEffect.param = antigravityEffectParam;

						if(battleEffect != null) {
							battleEffect.Sender = owner;

							ExecuteEvents.Execute<IEffectable>(target, null, (x, y) => x.Add(battleEffect));
						}

						addStackToBattleEffect(battleEffect, isFromCascade);
					}
					else {
						addStackToBattleEffect(foundEffect, isFromCascade);
					}
				}
			}
		}
	}

	void addStackToBattleEffect(BattleEffect effect, bool isFromCascade) {
		// 檢查是否要將失重射到附近
		if(Level >= 10 && L10_ApplyEffectToZombiesHitByFall && !isFromCascade) {
			(effect as BattleEffectAntigravity).canCascadeEffectOnDrop = true;
		}
		else {
			(effect as BattleEffectAntigravity).canCascadeEffectOnDrop = false;
		}

		// 檢查是否要給予一層額外的失重
		if(Level >= 6 && L6_addBonusStacks) {
			// From level 6, the extra stack is added on every hit, to new and existing effects
			// alike.
			effect.AddStack(1);
		}
	}

	private void OnTriggerEnter(Collider other) {
		// Trigger contact counts as a hit only from level 10 and only on an object in hitLayer.
		if(Level >= 10 && CustomMethods.HasLayer(other.gameObject, hitLayer.value)) {
			HitTarget(other.gameObject);
		}
	}
}
