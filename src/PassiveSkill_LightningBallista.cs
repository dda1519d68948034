/*
 * Turns the cannon shot into a lightning ballista. While enabled, it disables strategy mode and
 * sets the strategy slow-motion degree, and it restores both on disable. When a cannon fires, a
 * projectile effect follows the main ball until it hits a zombie, lands, or the ball is gone. A
 * ballista hit deals impact damage plus a bonus based on the target's max HP. From level 5 it also
 * causes an area blast that shocks every living zombie in range. From level 10 the blast adds
 * HP-based damage to the other zombies it hits and shortens the ball-retrieve cooldown once for
 * each of them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Lightning Ballista passive skill . Use during battle and do as much as the author wants.
/// </summary>
public class PassiveSkill_LightningBallista : PassiveSkill {
	public float overrideSlowMotion = 0.5f;

	public SkillGrowableValue_Float hitDamageMultiplier;
	public SkillGrowableValue_Float hitDamageMultiplier_tier2;
	public SkillGrowableValue_Float damageMulToMaxHp;
	public DamageCalculator.Param hitDamageParam;

	[Header( "Lvl 5+ AOE damage" )]
	public bool doAoeDamage;
	public SkillGrowableValue_Float explosionDamageMultiplier;
	public float explosionRadius = 3f;

	// For level 10
	[Header ("Stronger AOE")]
	public int strongerAOE_level = 10;
	public float strongerAOE_cooldownReduction = 1f;
	public float strongAOE_hpDamageMul = .5f;

	public DamageCalculator.Param aoeDamageParam;
	public BattleEffect.BasicParam effectShock_param;

	public float hpDamageEffectToBoss = .1f;
	public AudioClip audio_impact;
	public AudioClip audio_impact2;

	public GameObject fx_lightningProjectile_prefab;
	public GameObject fx_lightningImpact;
	private GameObject fx_lightningProjectile_instance;
	private Coroutine attachFxToBallCoroutine;

	// Actual script
	override public int Level {
		get { return base.Level; }
		set {
			base.Level = value;
			// Once this setter reaches level 5, the area blast is turned on and is not turned off
			// here. The field is public, so it can also be set directly.
			if (level >= 5) {
				doAoeDamage = true;
			}
		}
	}
	public float DamageMultiplierToMaxHp {
		get {
			// The level used here is capped at 5, so the max-HP share stops growing after level 5.
			int lvForHpMultiplier = Mathf.Min (level, 5);
			return damageMulToMaxHp.finalValue (lvForHpMultiplier);
		}
	}
	/// <summary>
	/// Impact damage uses both growth tables added together at the current level.
	/// </summary>
	public float ImpactDamageMultiplier { get { return hitDamageMultiplier.finalValue (level) + hitDamageMultiplier_tier2.finalValue (level); } }
	public float AoeDamageMultiplier { get { return explosionDamageMultiplier.finalValue (level); } }
	private void OnEnable ()
	{
		CannonLogic.OnCannonActivated += CannonLogic_OnCannonActivated;
		SingleInstance<BattleController>.Instance.strategyModeSlowMotionDegree = overrideSlowMotion;
		SingleInstance<BattleController>.Instance.forbidStrategy = true;
		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += PinballPhysicalLogic_onPinballHitZombieFromBallistaShoot;
		PinballPhysicalLogic.OnLandOnground += PinballPhysicalLogic_OnLandOnground;

	}
	private void OnDisable ()
	{
		CannonLogic.OnCannonActivated -= CannonLogic_OnCannonActivated;
		SingleInstance<BattleController>.Instance.forbidStrategy = false;
		SingleInstance<BattleController>.Instance.strategyModeSlowMotionDegree = .1f;
		PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= PinballPhysicalLogic_onPinballHitZombieFromBallistaShoot;
		PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;
	}
	private void Awake ()
	{
		// One effect instance is made up front and reused for every shot, shown and hidden as
		// needed.
		fx_lightningProjectile_instance = GameObject.Instantiate (fx_lightningProjectile_prefab);
		fx_lightningProjectile_instance.SetActive (false);
	}
	IEnumerator attachFXToBall ()
	{
		fx_lightningProjectile_instance.SetActive (true);

		// The loop moves the effect to the ball every frame. It stops when there is no main ball
		// or when something else hides the effect, such as a hit or a landing. It then clears its
		// own handle.
		while (SingleInstance<BattleController>.Instance.MainBall != null && (fx_lightningProjectile_instance != null && fx_lightningProjectile_instance.activeSelf)) {
			fx_lightningProjectile_instance.transform.position = SingleInstance<BattleController>.Instance.MainBall.transform.position;
			yield return null;
		}

		fx_lightningProjectile_instance.SetActive (false);
		attachFxToBallCoroutine = null;
	}

	private void CannonLogic_OnCannonActivated (CannonLogic cannon)
	{
		// A new cannon shot stops any previous follow loop first, so only one loop moves the
		// shared effect.
		if (attachFxToBallCoroutine != null) {
			StopCoroutine (attachFxToBallCoroutine);
		}
		attachFxToBallCoroutine = StartCoroutine (attachFXToBall ());
	}

	private void PinballPhysicalLogic_onPinballHitZombieFromBallistaShoot (PinballPhysicalLogic pinball, GameObject zombie, ref bool keepDefaultLogic)
	{
		fx_lightningProjectile_instance.SetActive (false);

		SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (fx_lightningImpact, pinball.transform.position);

		//===============================
		// Hit zombie HP check before doing impact damage
		IHealth hp = zombie.GetComponent<IHealth> ();
		Character defenderChar = null;
		// Impact damage only applies to a target that has health and is not dead. The area blast
		// below runs either way.
		if (hp != null && !hp.IsDead) {
			var zChar = zombie.GetComponent<IAttributeContainerReference<Character>> ();
			if (zChar != null) {
				defenderChar = zChar.GetClassInstance ();
			}

			//===============================
			// Impact damage
			hitDamageParam.elementMultiplier = ImpactDamageMultiplier;
			CalculatedDamageData hitDamage = DamageCalculator.Calculate (owner, defenderChar, 1, this.gameObject, hitDamageParam);
			// HP-based damage is added on top of the calculated hit damage. See
			// AppendHpProportionalDamage.
			hitDamage.damage += AppendHpProportionalDamage (defenderChar, hp, DamageMultiplierToMaxHp);
			ExecuteEvents.Execute<IOnAppyDamage> (zombie, null, (x, y) => x.OnApplyDamage (hitDamage));
		}

		//===============================
		// Explosion damage
		if (doAoeDamage) {
			aoeDamageParam.elementMultiplier = AoeDamageMultiplier;
			float explosionAccumulatedDamage = (int)(owner.GetAttribute (GlobalSettings.basicDamageAttr).CurrentValue * explosionDamageMultiplier.finalValue (level));
			CalculatedDamageData explosionDamageData = DamageCalculator.Calculate (owner, defenderChar, 1, this.gameObject, aoeDamageParam);
			int defaultExplosionDamage = explosionDamageData.damage;

			float radiusSqr = explosionRadius * explosionRadius;
			for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++) {
				GameObject targetZombie = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies [i];
				if (CustomMethods.GetSquaredHorizontalDistance (targetZombie.transform.position, pinball.transform.position) <= radiusSqr) {
					// The damage is reset for each target, because a level 10 extra from one
					// zombie must not carry over to the next.
					explosionDamageData.damage = defaultExplosionDamage;

					// Level 10+, deal additional damage & cooldown reduction every additional zombie hit
					if (level >= strongerAOE_level && targetZombie != zombie) {
						Character targetChar = null;
						var targetComponent = targetZombie.GetComponent<IAttributeContainerReference<Character>> ();
						if (targetComponent != null) {
							targetChar = targetComponent.GetClassInstance ();
						}
						IHealth targetHealth = targetZombie.GetComponent<IHealth> ();

						// Other zombies get a reduced share of the max-HP bonus, scaled by
						// strongAOE_hpDamageMul.
						explosionDamageData.damage += AppendHpProportionalDamage (targetChar, targetHealth, DamageMultiplierToMaxHp * strongAOE_hpDamageMul);

						// Each extra zombie caught in the blast takes
						// strongerAOE_cooldownReduction off the ball-retrieve cooldown.
						SingleInstance<BattleController>.Instance.AddRetrieveBallCooldown (-strongerAOE_cooldownReduction);
					}

					ExecuteEvents.Execute<IOnAppyDamage> (targetZombie, null, (x, y) => x.OnApplyDamage (explosionDamageData));
					IEffectable effectable = targetZombie.GetComponent<IEffectable> ();
					if (effectable != null) {
						BattleEffect shockEffect = Singleton<BattleEffectPool>.Instance.Get (BattleEffectName.shock, effectShock_param, owner);
						effectable.Add (shockEffect);
					}
				}
			}
			AudioManager.PlayAudio (Singleton<AudioManager>.Instance.audioSource_FX, audio_impact);
			AudioManager.PlayAudio (Singleton<AudioManager>.Instance.audioSource_FX, audio_impact2);
		}


	}

	/// <summary>
	/// Returns round(MaxHP * multiplier), or 0 when there is no health component. Against a boss
	/// the multiplier is first scaled by hpDamageEffectToBoss. For example, MaxHP 1000 with a
	/// multiplier of 0.2 and a boss factor of 0.1 gives 20.
	/// </summary>
	private int AppendHpProportionalDamage (Character defender, IHealth defenderHealth, float damageMulToMaxHp)
	{
		if (defenderHealth == null) return 0;
		int extraHpDamage = 0;

		// Consider boss HP-referenced damage reduction
		if (defender != null && defender is Zombie) {
			if ((defender as Zombie).IsBoss) {
				damageMulToMaxHp *= hpDamageEffectToBoss;
			}
		}

		extraHpDamage += Mathf.RoundToInt (defenderHealth.MaxHP * damageMulToMaxHp);
		return extraHpDamage;
	}

	private void PinballPhysicalLogic_OnLandOnground (PinballPhysicalLogic pinball)
	{
		// Landing ends the follow loop and hides the projectile effect.
		if (attachFxToBallCoroutine != null) {
			StopCoroutine (attachFxToBallCoroutine);
			attachFxToBallCoroutine = null;
		}
		fx_lightningProjectile_instance.SetActive (false);

	}
}
