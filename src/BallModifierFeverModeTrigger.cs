/*
 * Fever-mode hitbox created by BallModifier.EnterFever. SetOwner links it to that modifier, scales
 * its damage by the survival tier and places a wind effect on the ground. Each frame, Update spins
 * the modifier's parent and keeps the wind under the ball, and OnEnable and OnDisable show and
 * hide the wind together with the trigger. On trigger entry it damages hit objects that are not
 * characters, launches dead zombies with an impulse scaled by ball speed, knocks living ones down,
 * and switches off IActive ground surfaces.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(SphereCollider), typeof(Rigidbody))]
public class BallModifierFeverModeTrigger : MonoBehaviour, IHasOwner<BallModifier>
{
	public LayerMask hitLayer;
	public GameObject fx_feverMode_wind_prefab;
	public GameObject particle_zombie_flyingTail_prefab;
	public DamageCalculator.Param damageParam;

	private BallModifier ballMod;

	private GameObject fx_feverMode_wind_instance;
	private Vector3 fx_wind_position;

	// fever mode damage constants
	private const float feverModeExplosionForce = 12000f;
	private const float feverModeExplosionTorque = 12000f;
	private const float feverModeRotateSpeed = -800f;
	private const int feverModePropDamageMultiplier = 20;
	private const float feverModeBallHitForce = 2000f;
	private const float feverModeBallHitTorque = 2000f;
	private const float feverModeAttackMultiplier = 10f;
	private CalculatedDamageData feverModeDamage;

	void OnEnable() {
		if(fx_feverMode_wind_instance != null) {
			fx_feverMode_wind_instance.SetActive(true);
		}
	}

	void OnDisable() {
		if(fx_feverMode_wind_instance != null) {
			fx_feverMode_wind_instance.SetActive(false);
		}
	}

	void Update() {
		if(ballMod != null) {
			// At -800 degrees per second, one frame at 60 fps turns the parent about 13.3 degrees
			// around the vertical axis.
			ballMod.transform.parent.Rotate(Vector3.up * feverModeRotateSpeed * Time.deltaTime);

			if(fx_feverMode_wind_instance != null) {
				fx_wind_position = ballMod.transform.position;
				// Pins the effect to ground height directly below the ball.
				fx_wind_position.y = 0f;
				fx_feverMode_wind_instance.transform.position = fx_wind_position;
			}
		}
	}

	private void OnTriggerEnter(Collider other) {
		// Hits are ignored until SetOwner has run.
		if(ballMod == null) {
			return;
		}

		GameObject hit = other.gameObject;
		if(CustomMethods.HasLayer(other.gameObject, hitLayer.value)) {
			// 如果撞到的不是角色, 則依照道具面板上的狀態增益計算道具傷害
			if(!CustomMethods.HasLayer(hit, GlobalSettings.characterLayer) && ballMod != null) {
				// Damage comes from the owner's stats, using the attack multiplier that SetOwner
				// set on damageParam.
				feverModeDamage = DamageCalculator.Calculate(ballMod.GetOwner(), null, 1f, gameObject, damageParam);
				ExecuteEvents.Execute<IOnAppyDamage>(hit, null, (x, y) => x.OnApplyDamage(feverModeDamage));
			}

			// 如果撞到的是殭屍
			if(CustomMethods.HasLayer(hit, GlobalSettings.enemyLayer)) {
				IHealth zombieHealth = hit.GetComponent<IHealth>();
				if(zombieHealth != null) {
					// 已死亡的殭屍
					if(zombieHealth.IsDead) {
						// A dead zombie is blown upward with 11 and, through the OnFallOnGround
						// callback, removed once it comes down.
						ExecuteEvents.Execute<IFaintable>(hit, null, (x, y) => x.BlowIntoAir(11f, false, OnFallOnGround));
						Rigidbody zombieRigidbody = hit.GetComponent<Rigidbody>();
						if(zombieRigidbody != null) {
							// 角度由被撞擊殭屍的位置及道具球位置計算
							Vector3 forceDir = hit.transform.position - ballMod.MyBallPhysic.LastestPastFrame;
							forceDir.y = 0f;
							forceDir = forceDir.normalized;
							// The horizontal push direction is turned 80 degrees about the
							// vertical axis, then y is set to 1 without renormalizing. The impulse
							// therefore has equal horizontal and vertical parts, so the launch
							// leaves at 45 degrees.
							forceDir = Quaternion.AngleAxis(-80f, Vector3.up) * forceDir;
							forceDir.y = 1f;

							// 力道由球速決定
							float forceValue = feverModeBallHitForce;
							float lerpValue = ballMod.MyBallPhysic.MyRigidBody.velocity.magnitude / ballMod.MyBallPhysic.currentMaxSpeed;
							// The speed ratio picks a force between 1000 and 3000. At a speed of
							// 10 against a max of 20 the ratio is 0.5 and the force is 2000.
							// Mathf.Lerp clamps the ratio, so any speed at or above the max gives
							// 3000.
							forceValue = Mathf.Lerp(0.5f * forceValue, 1.5f * forceValue, lerpValue);

							zombieRigidbody.AddForce(forceDir * forceValue, ForceMode.Impulse);
							zombieRigidbody.AddRelativeTorque(hit.transform.forward * feverModeBallHitTorque, ForceMode.Impulse);

							// zombie flying tail trail effect
							if(particle_zombie_flyingTail_prefab != null) {
								SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_zombie_flyingTail_prefab, hit.transform.position, Quaternion.identity, hit.transform);
							}
						}
					}
					// 未死亡的殭屍
					else {
						// 持續被以風壓面板道具倒地, 直到掉落地上後被處理
						ExecuteEvents.Execute<IFaintable>(hit, null, (x, y) => x.FallDown(feverModeExplosionForce * 0.0005f));
					}
				}
			}
			// 如果撞到牆壁, 關閉道具
			else if(CustomMethods.HasLayer(hit, GlobalSettings.groundSurfaceLayer)) {
				ExecuteEvents.Execute<IActive>(hit, null, (x, y) => x.SetActive(false));
			}
		}
	}

	public void SetOwner(BallModifier _owner) {
		ballMod = _owner;

		// 依存活世界的波數放大殭屍相關屬性.(風壓面板)
		// 在風壓面板中的屬性使用'乘'
		int currentSurvivalModeTier = Singleton<GlobalGameController>.Instance.currentSurvivalModeTier;
		float currentSurvivalModeZombieAttributeMultiplier = GlobalSettings.SurvivalModeZombieExtraAttributeMultiplier(currentSurvivalModeTier);
		// The tier multiplier is divided by 4 and clamped to 1–20. A multiplier of 8 gives 2 and
		// an attack multiplier of 20, while any multiplier up to 4 leaves the base of 10.
		float additionalDamageMultiplier = Mathf.Clamp(currentSurvivalModeZombieAttributeMultiplier / 4f, 1f, 20f);

		damageParam.attackMultiplier = feverModeAttackMultiplier * additionalDamageMultiplier;

		// The wind effect is created only once. It is not parented to the trigger, so Update moves
		// it each frame.
		if(fx_feverMode_wind_prefab != null && fx_feverMode_wind_instance == null) {
			Vector3 windPosition = transform.position;
			windPosition.y = 0f;
			fx_feverMode_wind_instance = Instantiate(fx_feverMode_wind_prefab, windPosition, fx_feverMode_wind_prefab.transform.rotation);
		}
	}

	public BallModifier GetOwner() {
		return ballMod;
	}

	/// <summary>
	/// 初始力道被吸收後，殭屍開始自由落體
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="characterPhysic">Character physic.</param>
	private void OnFallOnGround(GameObject target, CharacterPhysics characterPhysic) {
        if (target != null && target.activeSelf) {
			// Only an active target is killed and then told to disappear.
			ExecuteEvents.Execute<IDeath> (target, null, (x, y) => x.OnDeath (0));
			ExecuteEvents.Execute<IDeath> (target, null, (x, y) => x.OnDisappear ());
		}
	}
}
