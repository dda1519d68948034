/*
 * Turns the cloned ball into a mirror image of the main ball, reflected across a z-line a
 * level-dependent distance in front of the stage. The same component runs on both balls: the main
 * instance handles the shield effect and the lightning chain, while the clone instance repositions
 * itself in FixedUpdate and can fire projectiles at the main ball. CreateClone links them, giving
 * the main instance a reference to the clone's component and the clone a reference to the main
 * ball. On the clone, enemy hits raise the projectile count, and each raise expires after
 * projectile_duration seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class BallModifier_MirrorClone : BallModifier_Clone
{
	#region Mirror
	/// <summary>
	/// Set only on the main ball in CreateClone; HitTarget on the main ball calls ShootProjectile
	/// on it.
	/// </summary>
	private BallModifier_MirrorClone ballModifier_clone;
	public GameObject mainBall;
	public float baseCenterDistance = 22;
	public float centerDistanceReduction = -1f;
	/// <summary>
	/// Example: level 5 with defaults gives 22 + 4 * -1 = 18 units in front of the stage.
	/// </summary>
	public float centerDistance
	{
		get { return baseCenterDistance + (level - 1) * centerDistanceReduction; }
	}
	public float minDistance = 6f;
	#endregion

	#region Drone
	public float drone_baseDamageMultiplier = .3f;
	public float drone_damageIncrement = .1f;
	public SkillGrowableValue_Float drone_damageMul_v2;
	/// <summary>
	/// Example: level 3 gives 0.3 + 2 * 0.1 = 0.5, plus the drone_damageMul_v2 value for that
	/// level.
	/// </summary>
	private float DroneDamageMultiplier
	{
		get { return drone_baseDamageMultiplier + (level - 1) * drone_damageIncrement + drone_damageMul_v2.finalValue(level); }
	}
	#endregion

	[Header("Mirror")]
	public GameObject fx_hit;
#region Clone as a Mirror
	protected override void Awake()
	{
		base.Awake();
		// On the clone the regular and doll visuals are hidden and only the shield effect shows.
		if(pinballGameLogic.IsClone)
		{
			if(ball_main != null)
				ball_main.gameObject.SetActive(false);
			if(ball_doll != null)
				ball_doll.gameObject.SetActive(false);
			fx_lightingShield_instance.SetActive(true);
		}
		projectile_addAmountTime = new List<int>(projectile_amount_max);
	}
#endregion
	#region Lightning Chain
	[Header("Lightning Chain")]
	public int chain_level = 5;
	public GameObject chain_prefab;
	public SkillGrowableValue_Float chain_damageMul;
	private PinballBallChain chain_instance;
	public SkillGrowableValue_Float chain_interval;
	public SkillGrowableValue_Int chain_duration;
	private float chain_lastActivatedTime;
	#endregion
	#region Mirror Projectile
	[Header("Projectile")]
	public int projectile_level = 10;
	public GameObject projectile_prefab;
	public int projectile_flySpeed = 30;
	public int projectile_angle = 10;
	private int projectile_amount_current = 1;
	private int projectile_lastShootFrame;
	public int projectile_addAmountThreshold = 30;
	public int projectile_amount_max = 5;
	private int projectile_hitEnemyAmount;
	public int projectile_duration = 90;
	private List<int> projectile_addAmountTime;
	public int projectile_pauseMovementFrame = 20;
	#endregion
	protected override void OnEnable()
	{
		base.OnEnable();
		chain_lastActivatedTime = Time.time;
	}
	protected override void OnDisable()
	{
		base.OnDisable();
		if(chain_instance != null)
			chain_instance.gameObject.SetActive(false);
	}

	void FixedUpdate()
	{
		if(pinballGameLogic != null)
		{
			if(pinballGameLogic.IsClone)
			{
				// The clone holds still for projectile_pauseMovementFrame frames after each volley
				// before it resumes mirroring.
				bool pauseMovement = Time.frameCount - projectile_lastShootFrame <= projectile_pauseMovementFrame;
				// Mirror
				if(mainBall != null && !pauseMovement)
				{
					// Move to opposite position of main ball
					pinballGameLogic.transform.position = GetMirrorPosition(mainBall.transform.position);
				}

			}
			else
			{
				// Occupy right
				if(cloneBall != null && cloneBall.activeSelf)
				{
					// While the clone is out, the main ball shows the shield; otherwise the doll
					// is restored and the shield hidden.
					fx_lightingShield_instance.SetActive(true);
				}
				else // Show right
				{
					if(ball_doll != null && !ball_doll.gameObject.activeInHierarchy)
						ball_doll.gameObject.SetActive(true);

						fx_lightingShield_instance.SetActive(false);
				}

				// Lightning chain
				if(level >= chain_level)
				{
					// Every chain_interval seconds the chain is shown again; it is instantiated
					// once and then reused.
					if(Time.time - chain_lastActivatedTime > chain_interval.finalValue(level) && cloneBall != null)
					{
						if(chain_instance == null)
						{
							try
							{
								var chain_go = GameObject.Instantiate(chain_prefab);
								chain_instance = chain_go.GetComponent<PinballBallChain>();
								chain_instance.Initialize(pinballGameLogic.gameObject, 
									cloneBall.gameObject, owner);
								chain_instance.damageParam.elementMultiplier = chain_damageMul.finalValue(level);
							}
							catch
							{
							if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
								Debug.LogErrorFormat("Failed to spawn chain between main ball and clone ball for skill {0}", name);
							}
						}

						if(chain_instance != null)
						{
							chain_instance.gameObject.SetActive(true);
						}

						chain_lastActivatedTime = Time.time;
					}

					// The chain hides chain_duration seconds after its last activation, for
					// example shown at 0 and hidden after 3 with a duration of 3.
					if(Time.time - chain_lastActivatedTime > chain_duration.finalValue(level) && 
						chain_instance != null &&
						chain_instance.gameObject.activeSelf)
					{
						chain_instance.gameObject.SetActive(false);
					}
				}
			}
		}
	}

	private Vector3 GetMirrorPosition(Vector3 pos)
	{
		Vector3 newPos = pos;
		// The z is reflected about centerZ, then capped at maxZ so the clone never gets closer
		// than minDistance to the stage. Example: stage z 0, centerDistance 22, ball z -30 gives
		// -14; ball z -40 gives -4, capped to -6.
		float centerZ = SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - centerDistance;
		float maxZ = SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - minDistance;
		// Front side is negative Z.
		newPos.z = centerZ - (pos.z - centerZ);

		if(newPos.z > maxZ)
			newPos.z = maxZ;

		return newPos;
	}

	protected override void CreateClone()
	{
		base.CreateClone();
		if(cloneBall != null)
		{
			// Mirror
			cloneBall.transform.position = GetMirrorPosition(pinballGameLogic.transform.position);

			ballModifier_clone = cloneBall.GetComponentInChildren<BallModifier_MirrorClone>();
			ballModifier_clone.mainBall = pinballGameLogic.gameObject;

			// Drone
			cloneBallGameLogic.DamageMultiplier = DroneDamageMultiplier;

			PinballPhysicalLogic physics = cloneBall.GetComponent<PinballPhysicalLogic>();
			if(physics != null)
			{
				// With the collider a trigger, physics disabled and the body kinematic without
				// gravity, the clone moves only through the positions FixedUpdate writes.
				physics.GetComponent<Collider>().isTrigger = true;
				physics.enabled = false;
				physics.MyRigidBody.isKinematic = true;
				physics.MyRigidBody.useGravity = false;
			}
		}
	}

	protected override void EnableClone()
	{
		// The same physics settings are applied again each time the clone is enabled.
		base.EnableClone();
		if(cloneBall != null)
		{
			PinballPhysicalLogic physics = cloneBall.GetComponent<PinballPhysicalLogic>();
			if(physics != null)
			{
				physics.GetComponent<Collider>().isTrigger = true;
				physics.enabled = false;
				physics.MyRigidBody.isKinematic = true;
				physics.MyRigidBody.useGravity = false;
			}
		}
	}

#region Projectile
	public override void HitTarget (GameObject target)
	{
		base.HitTarget (target);

		// Spawn effect on clone ball
		if(CustomMethods.HasLayer(target, hitLayer.value) && pinballGameLogic.IsClone)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, target.transform.position + Vector3.up);
			// Only the clone counts hits, and only while its projectile count is below
			// projectile_amount_max.
			if(level >= projectile_level && projectile_amount_current < projectile_amount_max)
			{
				projectile_hitEnemyAmount++;
				// The count rises on the hit after the threshold; with 30, the 31st hit raises it
				// and resets the counter.
				if(projectile_hitEnemyAmount > projectile_addAmountThreshold)
				{
					projectile_hitEnemyAmount = 0;
					projectile_amount_current++;
					// Each raise stores its time rounded up to whole seconds, so ShootProjectile
					// can expire it later.
					projectile_addAmountTime.Add(Mathf.CeilToInt(Time.time));
				}
			}
		}

		// Spawn projectiles to shoot main ball, on successful shoot.
		if(level >= projectile_level && CustomMethods.HasLayer(target, hitLayer.value)
			&& pinballGameLogic.IsDirectShoot)
		{
			// A direct shot by the main ball that hits the layer makes the clone fire back at the
			// main ball.
			ballModifier_clone.ShootProjectile();
		}
	}
	public void ShootProjectile()
	{
		projectile_lastShootFrame = Time.frameCount;

		// Remove expired projectile amount
		for(int i = projectile_addAmountTime.Count - 1; i >= 0; i--)
		{
			// Each raise older than projectile_duration seconds is removed and lowers the count by
			// one.
			if(Time.time - projectile_addAmountTime[i] > projectile_duration)
			{
				projectile_addAmountTime.RemoveAt(i);
				projectile_amount_current -= 1;
			}
		}

		// At least one projectile is always fired, and never more than projectile_amount_max.
		projectile_amount_current = Mathf.Clamp(projectile_amount_current, 1, projectile_amount_max);

		for(int i = 0; i < projectile_amount_current; i++)
		{
			// A failure on one projectile is swallowed so the rest of the volley still fires.
			try
			{
				Vector3 begin = pinballGameLogic.transform.position;
				Vector3 end = begin;
				end = mainBall.transform.position;
				Vector3 direction = end - begin;
				direction.Normalize();

				// Fans the shots evenly around the line to the main ball; 3 shots at 10 degrees go
				// at -10, 0 and 10, and 2 shots at -5 and 5.
				float currentAngle = (0.5f - (0.5f) * (projectile_amount_current) + i) * projectile_angle;
				direction = Quaternion.Euler(0, currentAngle, 0) * direction;
				// Each shot aims at a point 30 units along its fanned direction, not at the main
				// ball itself.
				end = begin + direction * 30;

				var projectileInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(projectile_prefab, begin);
				var projectile = projectileInstance.GetComponent<GenericAmmo>();
				projectile.SetOwner(owner);
				projectile.SetActive(true);
				projectile.MoveTo(end, projectile_flySpeed, 10);
			}
			catch
			{
			}
		}
	}
#endregion 
}
