/*
 * Gives the player's flippers a fire effect whose strength depends on the skill level. At level 1
 * and up, every flipper hit on a zombie applies a burn. From level 3 the flipper damage grows, and
 * from level 5 nature-element zombies take extra damage. From level 6 a per-frame coroutine builds
 * a heat charge while a flipper touches the ball, tints the main ball by that charge, and lets the
 * ball burn and damage enemies it hits. At level 10, each zombie a flipper hits is also given a
 * delayed explosion. Setup waits for a BattleController, either at enable or at battle start, and
 * the heat loop does nothing until that setup has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Incendiary Flippers passive skill . Use during battle and do as much as the author wants.
/// </summary>
public class PassiveSkill_IncendiaryFlippers : PassiveSkill {
	[Header ("Level 1-5")]
	public float baseBurningDuration;
	public float burningDurationIncreasePerLevel;

	[Header ("Level 3-5")]
	public float baseFlipperDamageBonusScale;
	public float flipperDamageBonusScalePerLevel;

	[Header ("Level 5")]
	public float bonusDamageToNatureElem;

	[Header ("Level 6-10")]
	public float L6_BaseDamageMultiplier = 1f;
	public float L6_damageMultiplierPerlevel = 1f;
	public GameObject L6_ImpactVFX;
	public float L6_baseChargeRate = 1f;
	public float L6_chargeRatePerLevel = .1f;
	public float L6_heatLossRate = 1f;
	public float L6_baseMaxCharge = 3f;
	public float L6_maxChargePerLevel = .5f;
	public float L6_chargeToDamageMultiplier = 1f;

	public Gradient L6_GradientColor;
	public Gradient L6_GradientAdditive;
	/// <summary>
	/// Charge gained per second while a flipper touches the ball. It is recomputed in the Level
	/// setter from level 6 up. For example, level 8 with the default values gives 1 + 0.1 * 2 =
	/// 1.2.
	/// </summary>
	protected float L6_calculatedChargeRate;
	/// <summary>
	/// Upper clamp for currentCharge, set in the Level setter. For example, level 8 with the
	/// default values gives 3 + 0.5 * 2 = 4.
	/// </summary>
	protected float L6_calculatedMaxCharge;
	

	[Header ("Level 10")]
	public float explosionDamage;
	public Vector3 explosionOffset;
	public float explosionDelay = 1f;
	public GameObject explosionPrefab;
	public LayerMask effectableLayer;
	public ExplosionParameter explosionData;
	public ExplosionPhysicsParameter explosionPhysicData;
	public BattleEffectName elementalEffect;
	public BattleEffect.BasicParam elementalEffectParam;
	public DamageCalculator.Param damageParam;
	/// <summary>
	/// Heat charge built by heatedChargeCoroutine, kept within 0 and L6_calculatedMaxCharge. It is
	/// reset to zero on enable, on disable and on a hero switch.
	/// </summary>
	protected float currentCharge;
	protected ChangeColorLogic currentBallChangeColorLogic;
	protected PinballGameLogic currentPinballGameLogic;
	protected const string ColorChangeID = "IncFlipperColorChange";
	protected EffectableObjectColorMod MyColorMod;
	/// <summary>
	/// Zombies that already have an explosion pending. This stops a second flipper hit during
	/// explosionDelay from scheduling another explosion on the same zombie.
	/// </summary>
	List<GameObject> targetsToExplode = new List<GameObject> ();
	protected bool isHeatedCoroutineRunning;

	[Header ("FX")]
	public GameObject flipperAttachment;
	public GameObject zombieAttachment;
	public Material flipperFireMaterial;

// Script variables
	protected float		calculatedBurningDuration;
	protected float		calculatedFlipperBonus;
	protected float		calculatedL6DamageMultiplier {
		get {
			// Below level 6 the multiplier is 1, so damage is unchanged. With the default values,
			// level 6 gives 1 + 1 + 0 = 2 and level 8 gives 1 + 1 + 2 = 4.
			if (Level >= 6) {
				return 1 + L6_BaseDamageMultiplier + L6_damageMultiplierPerlevel * (Level - 6);
			} else {
				return 1f;
			}
		}
	}

	protected FlipperPhysicalLogic	fpl_left;
	protected FlipperPhysicalLogic	fpl_right;
	protected GameObject			fxInstanceLeft;
	protected GameObject			fxInstanceRight;
	protected ChangeMaterialLogic	cml_left;
	protected ChangeMaterialLogic	cml_right;
	private bool					initialized = false;

// Public properties
	public override int Level {
		get {
			return base.Level;
		}
		set {
			base.Level = value;
			// Level 1 gets the base duration. For example, a base of 3 with 0.5 per level gives 3
			// + 0.5 * 3 = 4.5 seconds at level 4.
			calculatedBurningDuration = baseBurningDuration + burningDurationIncreasePerLevel * (value - 1);

			if (Level >= 6) {
				L6_calculatedChargeRate = L6_baseChargeRate + L6_chargeRatePerLevel * (Level - 6);
				L6_calculatedMaxCharge = L6_baseMaxCharge + L6_maxChargePerLevel * (Level - 6);

				// The flag stops a second heat loop from starting when Level is set more than
				// once.
				if (!isHeatedCoroutineRunning) {
					StartCoroutine (heatedChargeCoroutine ());
				}
			}
		}
	}
	public float CalculatedFlipperBonus {
		get {
			// The bonus scales with the owner's basic damage attribute. Level 3 uses only the base
			// scale, and level 5 adds two per-level steps.
			if (Level >= 3 && owner != null) {
				return (baseFlipperDamageBonusScale + flipperDamageBonusScalePerLevel * (Level - 3)) * owner.GetAttribute (GlobalSettings.basicDamageAttr).CurrentValue;
			} else {
				return 0;
			}
		}
	}

// C# message callbacks
	void OnEnable () {
		BattleController.OnBattleBegan += onBattleBegan;
		FlipperGameLogic.beforeFlipperHitZombie += beforeFlipperHitZombie;
		HeroSequence.OnSwitchedHero += onHeroChange;
		PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;

		// If the battle controller already exists, the flippers are set up now. Otherwise
		// onBattleBegan does it later.
		if (SingleInstance<BattleController>.Instance != null) {
			initIncendiaryFlippers ();
		}

		if (Level >= 6) {
			currentCharge = 0f;
			if (!isHeatedCoroutineRunning) {
				StartCoroutine (heatedChargeCoroutine ());
			}
		}
	}

	void OnDisable () {
		BattleController.OnBattleBegan -= onBattleBegan;
		FlipperGameLogic.beforeFlipperHitZombie -= beforeFlipperHitZombie;
		HeroSequence.OnSwitchedHero -= onHeroChange;
		PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;

		Destroy (fxInstanceLeft);
		Destroy (fxInstanceRight);

		cml_left.removeMaterial (flipperFireMaterial);
		cml_right.removeMaterial (flipperFireMaterial);

		// Clearing the flag lets the next OnEnable start a new heat loop.
		isHeatedCoroutineRunning = false;
		currentCharge = 0;

		if (currentBallChangeColorLogic != null) {
			currentBallChangeColorLogic.RemoveColorChange (ColorChangeID);
		}
		targetsToExplode.Clear ();
	}

// Script event handlers
	void onBattleBegan () {
		initIncendiaryFlippers ();
	}

// Script methods
	public void initIncendiaryFlippers () {
		// Only the first call does any work. Both OnEnable and onBattleBegan call this method.
		if (initialized) {
			return;
		}
		// Reassign flippers in case they change something
		if (fpl_left == null || fpl_right == null) {
			fpl_left = SingleInstance<BattleController>.Instance.Ship.leftFlipper;
			fpl_right = SingleInstance<BattleController>.Instance.Ship.rightFlipper;
			cml_left = fpl_left.GetComponent<ChangeMaterialLogic> ();
			cml_right = fpl_right.GetComponent<ChangeMaterialLogic> ();

			// A copy of flipperAttachment is parented to each flipper and reset to the flipper's
			// local origin, rotation and unit scale. The fire material is added on top of the
			// flipper's own material, and OnDisable removes both.
			GameObject effect = Instantiate (flipperAttachment) as GameObject;
			effect.transform.SetParent (fpl_left.transform);
			effect.transform.localScale = Vector3.one;
			effect.transform.localPosition = Vector3.zero;
			effect.transform.localRotation = Quaternion.identity;
			fxInstanceLeft = effect;

			effect = Instantiate (flipperAttachment) as GameObject;
			effect.transform.SetParent (fpl_right.transform);
			effect.transform.localScale = Vector3.one;
			effect.transform.localPosition = Vector3.zero;
			effect.transform.localRotation = Quaternion.identity;
			fxInstanceRight = effect;

			cml_left.addMaterial (flipperFireMaterial);
			cml_right.addMaterial (flipperFireMaterial);
		}

		initialized = true;
	}

	/// <summary>
	/// Runs before a flipper's damage reaches a zombie, and changes the damage through the ref
	/// data. For example, damage 10 with a flipper bonus of 5 becomes 15. A nature bonus of 0.5
	/// adds (int)7.5 = 7, giving 22. An L6 multiplier of 2 then gives 44.
	/// </summary>
	void beforeFlipperHitZombie (FlipperGameLogic flipper, GameObject zombie, ref CalculatedDamageData damageData, ref Vector3 kickZombieDirection, ref float kickZombieForce) {

		// The burn only goes on objects that have an IEffectable handler.
		if (zombie.CanHandleEvent<IEffectable> ()) {
			BattleEffect fireEffect = Singleton<BattleEffectPool>.Instance.Get (BattleEffectName.burn, owner);
			fireEffect.param.duration = calculatedBurningDuration;
			fireEffect.param.initDegree = 1f;

			if (fireEffect != null) {
				ExecuteEvents.Execute<IEffectable> (zombie, null, (x, y)=>x.Add (fireEffect));
			}
		}

		// Spawn the optional fx
		if (zombie.transform.Find (zombieAttachment.name) == null) {
			GameObject effect = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (zombieAttachment, zombie.transform.position + Vector3.up);
			effect.transform.SetParent (zombie.transform);
			effect.transform.localPosition = Vector3.up;
		}

		// Adding flipper bonus
		if (Level >= 3) {
			damageData.damage = (int)(damageData.damage + CalculatedFlipperBonus);

			// Check for nature element zombies
			if (Level >= 5 && zombie.GetComponent<ZombieLogic> ().ZombieInstance.Element == ElementType.Nature) {
				damageData.damage += (int)(damageData.damage * bonusDamageToNatureElem);
			}

			// The L6 multiplier is applied last, so it scales the flat bonus and the nature bonus
			// as well.
			damageData.damage = (int)(damageData.damage * calculatedL6DamageMultiplier);
		}

		// Try spawn explosion
		if (Level >= 10 && !targetsToExplode.Contains (zombie)) {
			StartCoroutine (explodeTarget (zombie));
		}
	}

	// Utility function
	public void igniteTarget (GameObject target) {
		if (target.CanHandleEvent<IEffectable> ()) {
			BattleEffect fireEffect = Singleton<BattleEffectPool>.Instance.Get (BattleEffectName.burn, owner);
			fireEffect.param.duration = calculatedBurningDuration;
			fireEffect.param.initDegree = 1f;

			if (fireEffect != null) {
				ExecuteEvents.Execute<IEffectable> (target, null, (x, y)=>x.Add (fireEffect));
			}
		}
	}

	// Coroutine for heated charging (level 6 functionality)
	private IEnumerator heatedChargeCoroutine () {
		isHeatedCoroutineRunning = true;
		currentCharge = 0f;

		// Runs once per frame. It does nothing until initIncendiaryFlippers has set the flipper
		// references.
		while (true) {
			if (initialized) {
				if (fpl_left.IsTouchingBall || fpl_right.IsTouchingBall) {
					// Charge rises while either flipper touches the ball and falls at
					// L6_heatLossRate otherwise. With rate 1.2 and a max of 4, about 3.3 seconds
					// of contact fills the charge, and 4 seconds apart from the flippers empties
					// it at a loss rate of 1.
					currentCharge += L6_calculatedChargeRate * Time.deltaTime;
				} else {
					currentCharge -= L6_heatLossRate * Time.deltaTime;
				}
				currentCharge = Mathf.Clamp (currentCharge, 0, L6_calculatedMaxCharge);

				// While there is any charge, the ball tint is refreshed every frame. At zero
				// charge the tint is removed.
				if (currentCharge > 0) {
					updateColorChangeLogic ();
				} else {
					if (currentBallChangeColorLogic != null) {
						currentBallChangeColorLogic.RemoveColorChange (ColorChangeID);
					}
				}
			}

			yield return null;
		}
	}

	private void updateColorChangeLogic () {
		if (Level < 6) {
			return;
		}

		// Caches the main ball and its ChangeColorLogic on first use.
		if (currentBallChangeColorLogic == null) {
			currentPinballGameLogic = SingleInstance<BattleController>.Instance.MainBall;
			currentBallChangeColorLogic = SingleInstance<BattleController>.Instance.MainBall.GetComponent<ChangeColorLogic> ();
		}

		if (currentBallChangeColorLogic != null) {
			// If the battle's main ball has changed, the tint is removed from the old ball and the
			// cache moves to the new one. The new ball gets its tint on the next call.
			if (currentPinballGameLogic != SingleInstance<BattleController>.Instance.MainBall) {
				currentBallChangeColorLogic.RemoveColorChange (ColorChangeID);
				currentPinballGameLogic = SingleInstance<BattleController>.Instance.MainBall;
				currentBallChangeColorLogic = SingleInstance<BattleController>.Instance.MainBall.GetComponent<ChangeColorLogic> ();
			} else {
				currentBallChangeColorLogic.RemoveColorChange (ColorChangeID);
				// The old modifier is removed before a new one is pushed, so there is only one
				// entry with this ID at a time. Both gradients are sampled at charge / max. For
				// example, a charge of 2 out of 4 samples them at 0.5.
				MyColorMod = new EffectableObjectColorMod (ColorChangeID, true, L6_GradientColor.Evaluate (currentCharge / L6_calculatedMaxCharge), true, L6_GradientAdditive.Evaluate (currentCharge / L6_calculatedMaxCharge));
				MyColorMod.priority = 1;
				currentBallChangeColorLogic.PushColorChange (MyColorMod);
			}
		}
	}

	// Fire the zombie
	void PinballGameLogic_OnBallHitObject (PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot) {
		// Hit a zombie
		if (CustomMethods.HasLayer (target, GlobalSettings.enemyLayer) && Level >= 6) {
			// The ball only hurts zombies while it carries some charge. The damage is charge *
			// L6_chargeToDamageMultiplier * basic damage. For example, 2 * 1 * 50 = 100, and the
			// same value is used as element damage.
			if (target != null && target.GetComponent<ZombieLogic> () && currentCharge > 0) {
				igniteTarget (target);
				GameObject effect = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (L6_ImpactVFX, target.transform.position + Vector3.up);

				CalculatedDamageData damageData = new CalculatedDamageData (1, Relation.none, false);
				damageData.damage = (int)(currentCharge * L6_chargeToDamageMultiplier * owner.GetAttribute (GlobalSettings.basicDamageAttr).CurrentValue);
				damageData.elementDamage = damageData.damage;

				ExecuteEvents.Execute<IOnAppyDamage> (target, null, (x, y)=>x.OnApplyDamage (damageData));
			}
		}
	}

	void onHeroChange (Hero theHero) {
		// Charge is cleared when the hero switches. The tint is refreshed at once, and the next
		// heat frame removes it if the charge stays at zero.
		currentCharge = 0f;
		updateColorChangeLogic ();
	}

	// Explodes a target after a certain delay
	IEnumerator explodeTarget (GameObject target) {
		// The zombie stays in the list for the whole delay, and it is removed after the explosion
		// has spawned.
		targetsToExplode.Add (target);
		yield return new WaitForSeconds (explosionDelay);
		explode (target);
		targetsToExplode.Remove (target);
	}

	// Spawns a explosion at a given target
	private void explode (GameObject target) {
		GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (explosionPrefab, target.transform.position + explosionOffset, Quaternion.identity);
		GenericBomb bomb = go.GetComponent<GenericBomb> ();
		bomb.effectableLayer = effectableLayer;
		bomb.explosionData = explosionData;
		bomb.explosionPhysicData = explosionPhysicData;
		bomb.elementalEffect = elementalEffect;
		bomb.elementalEffectParam = elementalEffectParam;
		bomb.SetOwner (owner);
		bomb.damageParam = damageParam;
		// Base damage is explosionDamage * basic damage * the L6 multiplier. For example, 2 * 50 *
		// 6 = 600 at level 10 with the default values.
		bomb.damageParam.baseDamage = explosionDamage * owner.GetAttribute (GlobalSettings.basicDamageAttr).CurrentValue * calculatedL6DamageMultiplier;
		bomb.Explode ();
	}
}
