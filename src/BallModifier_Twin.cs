/*
 * Gives a ball a companion clone and, from level 3, short-lived small clones, with damage and
 * counts that grow with level. On the main ball, a hit on an enemy or destructible creates or
 * re-enables a single clone ball. A fast collision between the main ball and that clone spawns a
 * small "twins_illusion" ball. Small clones are tracked in one array that the main ball hands to
 * the clone's own modifier, so both sides see the same set. From projectiles_level, direct-shot
 * hits on enemies make small clones home onto the target (clone side) or fire projectiles at it
 * (main side).
 */
using UnityEngine;

public class BallModifier_Twin : BallModifier_Clone
{
	public float mainBallDamageMultiplier
	{
		get
		{
			// Linear growth plus a tier-2 bonus; at level 3 with the defaults this is 0.6 + 2 *
			// 0.1 = 0.8 plus the tier-2 value.
			return this.baseMainBallDamageMultiplier + (this.level - 1) * this.mainBallDamageMultiplierGrowth + this.mainBallDamageMutplier_tier2.finalValue(this.level);
		}
	}

	public float cloneBallDamageMultiplier
	{
		get
		{
			return this.baseCloneBallDamageMultplier + (this.level - 1) * this.cloneBallDamageMultplierGrowth + this.cloneBallDamageMutplier_tier2.finalValue(this.level);
		}
	}

	public int MaxSmallCloneBallAmount
	{
		get
		{
			// Small clones start at level 3; with the defaults level 3 gives 1, level 4 gives 2,
			// and level 5 or higher is capped at 3.
			if (this.level < 3)
			{
				return 0;
			}
			int uncappedAmount = this.smallCloneBall_baseAmount + (this.level - 3) * this.smallCloneBall_amountIncrement;
			return Mathf.Min(uncappedAmount, this.smallCloneBall_maxAmount);
		}
	}

	public int SmallCloneBallLifetime
	{
		get
		{
			return this.smallCloneBall_lifetime + this.smallCloneBall_lifetime_tier2.finalValue(this.level);
		}
	}

	public float SmallCloneBallDamageMultiplier
	{
		get
		{
			return this.smallCloneBallDamageMultiplier + this.smallCloneBallDamageMul_tier2.finalValue(this.level);
		}
	}

	public override int Level
	{
		get
		{
			return base.Level;
		}
		set
		{
			// The level is set on the base first so that the amount and radius checks below read
			// the new level.
			base.Level = value;
			if (this.MaxSmallCloneBallAmount > 0)
			{
				// A fresh array replaces any earlier one, sized to the current cap; when the cap
				// is 0 the previous array is kept.
				this.clones = new GameObject[this.MaxSmallCloneBallAmount];
			}
			if (this.level >= 5)
			{
				this.overrideSmallCloneBallRadius = true;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Built once and reused for every small clone spawned in HitTarget.
		this.ballRadiusModifier = new AttributeModifier(this.smallCloneBallRadius, AttributeModifierAlgorithmType.Equal);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// A clone shows the doll model and the shield effect in place of the main model; only the
		// main ball takes the main damage multiplier.
		if (this.pinballGameLogic.IsClone)
		{
			if (this.ball_main != null)
			{
				this.ball_main.gameObject.SetActive(false);
			}
			if (this.ball_doll != null)
			{
				this.ball_doll.gameObject.SetActive(true);
			}
			if (this.fx_lightingShield_instance != null)
			{
				this.fx_lightingShield_instance.SetActive(true);
				return;
			}
		}
		else
		{
			this.pinballGameLogic.DamageMultiplier = this.mainBallDamageMultiplier;
		}
	}

	protected override void Update()
	{
		base.Update();
		// On the main ball, the shield effect is shown while its clone is out; otherwise the doll
		// is shown again and the shield hidden.
		if (this.pinballGameLogic != null && !this.pinballGameLogic.IsClone)
		{
			if (this.cloneBall != null && this.cloneBall.activeSelf)
			{
				if (this.fx_lightingShield_instance != null)
				{
					this.fx_lightingShield_instance.SetActive(true);
				}
			}
			else
			{
				if (this.ball_doll != null && !this.ball_doll.gameObject.activeInHierarchy)
				{
					this.ball_doll.gameObject.SetActive(true);
				}
				if (this.fx_lightingShield_instance != null)
				{
					this.fx_lightingShield_instance.SetActive(false);
				}
			}
		}
	}

	protected override void CreateClone()
	{
		base.CreateClone();
		this.cloneBallGameLogic.dealOutOfBoundDamageAsClone = true;
	}

	public override void HitTarget(GameObject target)
	{
		if (this.level >= this.projectiles_level && this.pinballGameLogic.IsDirectShoot && CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
		{
			if (this.pinballGameLogic.IsClone)
			{
				for (int i = 0; i < this.clones.Length; i++)
				{
					if (this.clones[i] != null && this.clones[i].activeSelf)
					{
						Vector3 toTarget = target.transform.position - this.clones[i].transform.position;
						toTarget.y = 0f;
						PinballPhysicalLogic clonePhysics = this.clones[i].GetComponent<PinballPhysicalLogic>();
						if (clonePhysics != null)
						{
							clonePhysics.SetHomingTarget(target, 0.5f, false);
							clonePhysics.ShowHomingVfx(this.homing_vfx_prefab);
						}
					}
				}
			}
			else
			{
				for (int j = 0; j < this.clones.Length; j++)
				{
					if (this.clones[j] != null && this.clones[j].activeSelf)
					{
						this.SpawnProjectileTowardMainball(this.clones[j].transform.position, target.transform.position);
					}
				}
			}
		}
		// Everything below is for the main ball only, so clones never create further clones or
		// small clones.
		if (this.pinballGameLogic.IsClone || !this.canSpawnClone)
		{
			return;
		}
		if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer | GlobalSettings.destructable))
		{
			if (this.cloneBall == null)
			{
				// CloneBall returns null when no clone is made; in that case cloneBall stays null
				// and the next qualifying hit tries again.
				this.cloneBallGameLogic = this.pinballGameLogic.CloneBall(true, true, true, true);
				if (this.cloneBallGameLogic != null)
				{
					this.cloneBall = this.cloneBallGameLogic.gameObject;
					this.cloneBallGameLogic.DamageMultiplier = this.cloneBallDamageMultiplier;
					if (this.ball_doll != null)
					{
						this.ball_doll.gameObject.SetActive(false);
					}
				}
				// Hands the shared small-clone array to the clone's modifier; if the cast fails or
				// a reference is null, the exception is swallowed and the array is not shared.
				try
				{
					((BallModifier_Twin)this.cloneBallGameLogic.m_Modifier).clones = this.clones;
				}
				catch
				{
				}
			}
			else if (!this.cloneBall.activeSelf)
			{
				this.cloneBall.SetActive(true);
				// A clone that was deactivated is reused and placed one unit ahead of the main
				// ball along world forward.
				this.cloneBall.transform.position = this.MyBall.transform.position + Vector3.forward;
				if (this.ball_doll != null)
				{
					this.ball_doll.gameObject.SetActive(false);
				}
			}
		}
		// The ball-layer test takes a layer mask, hence 1 << target.layer; spawns are at least
		// collisionInterval apart and only happen while the main ball is on the ground.
		if (this.MaxSmallCloneBallAmount > 0 && CustomMethods.HasLayer(1 << target.layer, GlobalSettings.ballLayer) && Time.time - this.lastCollisionTime > this.collisionInterval && this.pinballPhysicLogic.IsOnGround)
		{
			// Recount live small clones and null out slots whose clone is gone or inactive,
			// freeing them for reuse.
			this.validCloneAmount = 0;
			for (int k = 0; k < this.clones.Length; k++)
			{
				if (this.clones[k] != null && this.clones[k].activeSelf)
				{
					this.validCloneAmount++;
				}
				else
				{
					this.clones[k] = null;
				}
			}
			if (this.validCloneAmount >= this.MaxSmallCloneBallAmount)
			{
				return;
			}
			// Only a collision with this ball's own clone counts.
			if (this.cloneBall == target)
			{
				Vector3 position = SingleInstance<BattleController>.Instance.CurrentStage.transform.position;
				// No spawn when the current stage lies at most 5 units beyond the ball along z.
				if (position.z - this.pinballGameLogic.transform.position.z <= 5f)
				{
					return;
				}
				// Squared speeds avoid square roots; with the default threshold of 10 the limit is
				// 100, so at least one of the two balls must move faster than 10.
				float ballSpeedSqr = this.pinballPhysicLogic.MyRigidBody.velocity.sqrMagnitude;
				float cloneSpeedSqr = this.cloneBall.GetComponent<Rigidbody>().velocity.sqrMagnitude;
				float thresholdSqr = this.collisionVelocityThreshold * this.collisionVelocityThreshold;
				if (ballSpeedSqr <= thresholdSqr && cloneSpeedSqr <= thresholdSqr)
				{
					return;
				}
				// The timestamp is taken only once a spawn is certain, so rejected collisions
				// don't restart the interval.
				this.lastCollisionTime = Time.time;
				SpawnPinballParam param = new SpawnPinballParam
				{
					name = "twins_illusion",
					position = this.pinballGameLogic.transform.position,
					isClone = true,
					owner = this.owner
				};
				PinballGameLogic smallClone = Singleton<PinballPool>.Instance.Spawn(param).GetComponent<PinballGameLogic>();
				smallClone.DamageMultiplier = this.SmallCloneBallDamageMultiplier;
				// With the defaults the lifetime is 10 plus the tier-2 bonus.
				smallClone.DelayDisappear(this.SmallCloneBallLifetime);
				PinballPhysicalLogic smallClonePhysics = smallClone.GetComponent<PinballPhysicalLogic>();
				if (this.overrideSmallCloneBallRadius)
				{
					smallClonePhysics.RadiusAttribute.AddModifier(this.ballRadiusModifier);
					smallClonePhysics.ApplyBallPhysicalAttributes(true);
				}
				smallClonePhysics.AdjustVerticalPositionOnGround(true);
				AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, this.sfx_cloneBallCreate, false);
				// When the array was sized to MaxSmallCloneBallAmount, fewer live clones than the
				// cap means a nulled slot exists for the new clone.
				for (int l = 0; l < this.clones.Length; l++)
				{
					if (this.clones[l] == null)
					{
						this.clones[l] = smallClone.gameObject;
						return;
					}
				}
			}
		}
	}

	private void SpawnProjectileTowardMainball(Vector3 startPosition, Vector3 destination)
	{
		try
		{
			// The target is flattened to the start height, and the end point is pushed 30 units
			// past it so the projectile flies through the target.
			destination.y = startPosition.y;
			Vector3 direction = (destination - startPosition).normalized;
			destination += direction * 30f;
			GameObject projectile = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(this.projectiles_prefab, startPosition);
			GenericAmmo ammo = projectile.GetComponent<GenericAmmo>();
			ammo.SetActive(true);
			ammo.SetOwner(this.owner);
			ammo.MoveTo(destination, this.projectiles_moveSpeed, 10f);
		}
		catch
		{
		}
	}

	public SkillGrowableValue_Float mainBallDamageMutplier_tier2;

	public SkillGrowableValue_Float cloneBallDamageMutplier_tier2;

	public AudioClip sfx_cloneBallCreate;

	public SkillGrowableValue_Float smallCloneBallDamageMul_tier2;

	public SkillGrowableValue_Int smallCloneBall_lifetime_tier2;

	/// <summary>
	/// Shared between the main ball and its clone's modifier through HitTarget.
	/// </summary>
	protected GameObject[] clones;

	protected int validCloneAmount;

	protected const string smallCloneBall_Name = "twins_illusion";

	[Header("Lvl 5 Small Cloneball Radius+")]
	public bool overrideSmallCloneBallRadius;

	protected AttributeModifier ballRadiusModifier;

	public GameObject projectiles_prefab;

	public GameObject homing_vfx_prefab;

	[Header("Twins")]
	public float baseMainBallDamageMultiplier = 0.6f;

	public float mainBallDamageMultiplierGrowth = 0.1f;

	public float baseCloneBallDamageMultplier = 0.4f;

	public float cloneBallDamageMultplierGrowth = 0.1f;

	[Header("Lvl 3-4 Small Cloneball")]
	public int smallCloneBall_baseAmount = 1;

	public int smallCloneBall_amountIncrement = 1;

	public int smallCloneBall_maxAmount = 3;

	public float collisionVelocityThreshold = 10f;

	public float smallCloneBallDamageMultiplier = 0.5f;

	public int smallCloneBall_lifetime = 10;

	protected float collisionInterval = 0.5f;

	/// <summary>
	/// Starts far in the past so the first collision passes the interval check.
	/// </summary>
	protected float lastCollisionTime = -99f;

	public float smallCloneBallRadius = 1f;

	[Header("Projectiles")]
	public int projectiles_level = 10;

	public int projectiles_moveSpeed = 15;
}
