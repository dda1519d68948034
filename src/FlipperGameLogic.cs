/*
 * Resolves a flipper hitter touching an enemy or a destructible object. For an enemy it plays a
 * hit sound, spawns rate-limited cut effects and builds damage from the base value plus a research
 * bonus. Static beforeFlipperHitZombie hooks may then change the damage, the kick direction and
 * the force, after which the execution rule can apply. Finally it applies damage, the knock-up and
 * a clamped force, then notifies afterFlipperHitZombie. Hits are ignored until OnBattleBegan, and
 * each stage start resets the effect limiting.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class FlipperGameLogic : MonoBehaviour {
	private bool initialized = false;

	/// <summary>
	/// The ref parameters let subscribers change the damage, kick direction and force before they
	/// are used. The delegates are static, so they apply to every flipper.
	/// </summary>
	public delegate void BeforeFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, ref CalculatedDamageData damageData, ref Vector3 kickZombieDirection, ref float kickZombieForce);
	public delegate void AfterFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, CalculatedDamageData damageData);

	public static BeforeFlipperHitZombie beforeFlipperHitZombie;
	public static AfterFlipperHitZombie afterFlipperHitZombie;


	[Header("Hit Zombie Logic")]

	public int baseHitZombieDamage = 20;

	public Vector3 baseKickZombieDirection = new Vector3(0, 0.75f, -1);

	public float baseKickZombieForce = 1500000;

	public int maxKickZombieForce = 2900000;

	[Header("Hit Zombie Fx")]

	public GameObject particleFlipperCutsZombie;

	public GameObject particleFlipperCutsZombiePart2;

	public int maxSpawnFlipperHitFxCount = 3;


	/// <summary>
	/// Counts down the hits left before the next random effect roll.
	/// </summary>
	private int currentSpawnFlipperHitFxCount = 0;

	private bool spawnedFirstFlipperHitFx = false;

	private float particleFlipperCutsZombiePart2Chance = 0.5f;

	[Header("SFX")]

	public AudioClip[] sfx_flipperHit;

	private AudioSource m_Audio;


	private CalculatedDamageData flipperHitDamage;

	/// <summary>
	/// Counts hits across all enemies, not per target.
	/// </summary>
	private int executionHits;

	private int flipperBonusDamage;

	/// <summary>
	/// Zero turns the execution rule off.
	/// </summary>
	private int executionHitRequirement;

	void OnEnable() {
		BattleController.OnBattleBegan += GameController_OnBattleBegan;
		BattleController.OnStageStart += HandleOnLevelStart;
	}

	void OnDisable() {
		BattleController.OnBattleBegan -= GameController_OnBattleBegan;
		BattleController.OnStageStart -= HandleOnLevelStart;
	}

	// Use this for initialization
	void Start() {
		m_Audio = GetComponent<AudioSource>();
		flipperHitDamage = new CalculatedDamageData(baseHitZombieDamage, Relation.none, false, gameObject);
		if (Singleton<ResearchPool>.Instance != null) {
			executionHitRequirement = Singleton<ResearchPool>.Instance.getInteger(researchType.ship_flipper_default, upgradeType.ship_flipper_execution);
			flipperBonusDamage = Singleton<ResearchPool>.Instance.getInteger(researchType.ship_flipper_default, upgradeType.ship_fipper_damage);
		}
	}

	public void OnHitterTriggerEnter(GameObject other) {
		if (!initialized) {
			return;
		}
		if (CustomMethods.HasLayer(other, GlobalSettings.enemyLayer)) {
			if (m_Audio != null) {
				AudioManager.PlayAudio(m_Audio, sfx_flipperHit);
			}

			// After the first hit of a stage, effects are rolled only when the counter is 0, and
			// each effect has a 50% chance. With a maximum of 3, the rolls fall on hits 2, 6, 10
			// and so on.
			if (!spawnedFirstFlipperHitFx) {
				SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particleFlipperCutsZombie, other.transform.position + Vector3.up * 0.5f, Quaternion.identity);
				spawnedFirstFlipperHitFx = true;
			} else {
				if (currentSpawnFlipperHitFxCount == 0) {
					if (UnityEngine.Random.Range(0f, 1f) < particleFlipperCutsZombiePart2Chance) {
						SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particleFlipperCutsZombie, other.transform.position + Vector3.up * 0.5f, Quaternion.identity);
					}

					if (UnityEngine.Random.Range(0f, 1f) < particleFlipperCutsZombiePart2Chance) {
						SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particleFlipperCutsZombiePart2, other.transform.position + Vector3.up * 0.5f + new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, UnityEngine.Random.Range(-1f, 1f)), Quaternion.identity);
					}
					currentSpawnFlipperHitFxCount = maxSpawnFlipperHitFxCount;
				} else {
					currentSpawnFlipperHitFxCount--;
				}
			}


			Vector3 curKickZombieDirection = baseKickZombieDirection;
			float curKickZombieForce = baseKickZombieForce;
			flipperHitDamage.damage = baseHitZombieDamage + flipperBonusDamage;

			if (beforeFlipperHitZombie != null) {
				beforeFlipperHitZombie(this, other, ref flipperHitDamage, ref curKickZombieDirection, ref curKickZombieForce);
			}

			if (executionHitRequirement != 0) {
				// The check sees the count from before this hit. With a requirement of 5, the 7th
				// hit is the first that can execute. A target above half health does not reset the
				// count, so the next eligible target is executed.
				if (executionHits > executionHitRequirement) {
					//target hp <= 50% max hp
					IHealth hp = other.GetComponent<IHealth>();
					if (hp != null) {
						if ((((float)hp.CurrentHP / (float)hp.MaxHP) <= 0.5)) {
							flipperHitDamage = CalculatedDamageData.Max;
							executionHits = 0;
						}
					}
				}
			}
			executionHits++;

			// Damage is sent to every enemy before the hittable check, so targets that ignore
			// flipper hits still take damage.
			ExecuteEvents.Execute<IOnAppyDamage>(other, null, (x, y) => x.OnApplyDamage(flipperHitDamage, true));
			IFlipperHittable hitable = other.GetComponent<IFlipperHittable>();
			if (hitable != null && !hitable.IgnoreFlipperHit) {
				Rigidbody rb = other.GetComponent<Rigidbody>();

				ExecuteEvents.Execute<IFaintable>(other, null, (x, y) => x.BlowIntoAir(3));
				//try to kill zombie
				curKickZombieForce = Mathf.Min(maxKickZombieForce, curKickZombieForce);
				rb.AddForce(curKickZombieDirection * curKickZombieForce);
			}

			if (afterFlipperHitZombie != null) {
				afterFlipperHitZombie(this, other, flipperHitDamage);
			}
		}

		// This is a separate check rather than an else, so an object that matches both layers
		// takes both kinds of hit.
		if (CustomMethods.HasLayer(other, GlobalSettings.destructable)) {
			if (m_Audio != null) {
				AudioManager.PlayAudio(m_Audio, sfx_flipperHit);
			}
			//only hit touchable target
			CalculatedDamageData hitPropDamage = CalculatedDamageData.One;
			ExecuteEvents.Execute<IOnAppyDamage>(other, null, (x, y) => x.OnApplyDamage(hitPropDamage, true));
		}
	}

	private void HandleOnLevelStart(int curLevel) {
		currentSpawnFlipperHitFxCount = 0;
		spawnedFirstFlipperHitFx = false;
	}

	private void GameController_OnBattleBegan() {
		initialized = true;
	}
}
