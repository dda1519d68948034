/*
 * Lets the ball drop timed bombs when both flippers are tapped together, limited by an energy
 * count that refills as bombs explode. Update reads flipper input each frame and calls SpawnBomb,
 * which spends one energy; at triggerBomb_level and above, holding both flippers while bombs exist
 * runs a timed charge that slows the ball and then detonates every tracked bomb at once. Energy is
 * shared between AddEnergy, LoseEnergy and the explode callback, and is shown as pooled indicator
 * objects under fx_chargeIndicatorGroup that trail the ball. Higher levels add armor reduction to
 * bombs and a chance-based shockwave when a bomb is placed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class BallModifier_Mine : BallModifier
{
	/// <summary>
	/// Fuse length is delayExplosionTime_base plus delayExplosionTime_reduction per level above 1,
	/// floored at delayExplosionTime_min (see delayExplosionTime).
	/// </summary>
	public float delayExplosionTime_base = 4.5f;
	public float delayExplosionTime_reduction = -0.3f;
	public float delayExplosionTime_min = 3f;
	public float install_delayAfterMidlineShoot = 0.3f;
	private float lastSpawnBombTime = -99f;

	[Header("Bomb")]
	public GameObject bomb_prefab;
	/// <summary>
	/// Bombs that can still be placed, kept between 0 and spawnBomb_maxEnergyCap by AddEnergy;
	/// placing a bomb is blocked while it is 0.
	/// </summary>
	private int spawnBomb_energy;
	private int install_lastLeftFlipperFrame;
	private int install_lastRightFlipperFrame;
	private float install_lastMidlineShootTime;
	private Animator ball_anim;
	private int ball_anim_hash_isCharged;
	/// <summary>
	/// Bombs placed by this skill that TriggerAllBombs may detonate; inactive or destroyed entries
	/// are pruned lazily when the list is walked.
	/// </summary>
	private List<GameObject> existedBombs;
	[Header("Charge Indicator")]
	public GameObject fx_chargeIndicatorPrefab;
	public Transform fx_chargeIndicatorGroup;
	public float fx_chargeIndicatorPositionOffset = 1f;
	public int fx_chargeIndicatorSmooth = 10;

	[Header ("Trigger Explosion")]
	public int triggerBomb_level = 4;
	public float triggerBomb_duration_base = 1f;
	public float triggerBomb_duration_growth = -0.5f;
	public float triggerBomb_duration_min = 0.7f;
	/// <summary>
	/// True while both flippers are held and the trigger countdown runs;
	/// triggerBomb_startPrepareTime marks when it began.
	/// </summary>
	public bool triggerBomb_preparing;
	public float triggerBomb_startPrepareTime;

	[Header("Timer UI")]
	public GameObject triggerBomb_timer_prefab;
	private UIBar triggerBomb_timer_instance;
	public Vector3 triggerBomb_timer_posOffset;
	public Color triggerBomb_timer_color = Color.green;

	[Header("Armer-Pierce")]
	public SkillGrowableValue_Int pierce_value;
	public int pierce_duration = 10;

	private AttributeModifier ball_maxVelocityModifier;
	[Header("Ball Physics")]
	public float ball_maxVelocityMultiplier = 0.6f;
	public float ball_limitVelocityTime = 0.05f;
	public float ball_limitVelocity = 0.4f;

	[Header("Deploy Shockwave")]
	public int shockWave_level = 10;
	public ParticleSystem shockWave_fx;
	public int shockWave_radius = 5;
	public DamageCalculator.Param shockWave_damageParam;
	public int shockWave_knockDownDuration = 4;
	public float shockWave_critChanceMul = 1f;
	public SkillGrowableValue_Float shockWave_oilEffectDegree;
	public BattleEffect.BasicParam shockWave_oilEffectParam;
	/// <summary>
	/// Reused OverlapSphere buffer of 5, so one shockwave affects at most 5 enemy colliders.
	/// </summary>
	private Collider[] shockWave_enemies;


	/// <summary>
	/// Seconds left during which a grounded ball is held to ball_limitVelocity; set by HitTarget
	/// and cleared as soon as the ball leaves the ground.
	/// </summary>
	private float limitBallVelocityTimer;

	protected override void Awake()
	{
		base.Awake();
		existedBombs = new List<GameObject>(10);
		ignoreNormalBounceBallHitModifier = true;

		ball_anim_hash_isCharged = Animator.StringToHash("isCharged");
		ball_anim = pinballGameLogic.GetComponentInChildren<Animator>();

		Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.burn, 30);

		ball_maxVelocityModifier = new AttributeModifier(ball_maxVelocityMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);

		// Starts with full energy, so 2 bombs below level 3 and 3 from level 3 on, each with an
		// indicator spawned.
		AddEnergy(spawnBomb_maxEnergyCap);

		if(triggerBomb_timer_prefab != null)
		{
			// The timer bar lives under the world UI rather than the ball, so Update moves it to
			// the ball each frame while it is shown.
			triggerBomb_timer_instance = GameObject.Instantiate(
				triggerBomb_timer_prefab, 
				SingleInstance<WorldUILogic>.Instance.transform).GetComponent<UIBar>();
			triggerBomb_timer_instance.realFill.color = triggerBomb_timer_color;
			triggerBomb_timer_instance.gameObject.SetActive(false);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		CancelPrepareToTriggerAllBomb();
		if(fx_chargeIndicatorGroup != null)
		{
			// Detaching the indicator group to world space lets Update drag each indicator after
			// the ball as a trail instead of moving rigidly with it.
			fx_chargeIndicatorGroup.transform.SetParent(null);
			fx_chargeIndicatorGroup.gameObject.SetActive(true);
		}
		// The speed modifier and the both-flippers subscription are paired with removal in
		// OnDisable, so toggling the component does not stack them.
		pinballPhysicLogic.MaxSpeedAttribute.AddModifier(ball_maxVelocityModifier);
		FlipperPhysicalLogic.OnBothFlippersPressed += FlipperPhysicalLogic_OnBothFlippersPressed;
	}
	protected override void OnDisable()
	{
		base.OnDisable();
		if(fx_chargeIndicatorGroup != null)
		{
			fx_chargeIndicatorGroup.gameObject.SetActive(false);
		}
		pinballPhysicLogic.MaxSpeedAttribute.RemoveModifier(ball_maxVelocityModifier);
		FlipperPhysicalLogic.OnBothFlippersPressed -= FlipperPhysicalLogic_OnBothFlippersPressed;

		if(triggerBomb_timer_instance != null)
			triggerBomb_timer_instance.gameObject.SetActive(false);
	}

	#region Update
	protected override void Update()
	{
		base.Update();

		// Placing is suppressed for install_delayAfterMidlineShoot seconds after a both-flippers
		// midline shot, so that same press does not also drop a bomb.
		if(Time.time - install_lastMidlineShootTime > install_delayAfterMidlineShoot)
		{
			// Install bomb
			if(pinballPhysicLogic.IsAtCenterOfBothFlippers == false && spawnBomb_energy > 0)
			{
				InputController inputController = SingleInstance<InputController>.Instance;

				if(inputController.IsPressingLeftDown)
					install_lastLeftFlipperFrame = Time.frameCount;
				if(inputController.IsPressingRightDown)
					install_lastRightFlipperFrame = Time.frameCount;

				// Both flippers must go down within two frames of each other: the frame ages
				// summed must be at most 2 and one press must be this frame. Example: left at
				// frame 100, right at 101 gives 1 + 0 = 1 at frame 101, so a bomb spawns; right at
				// 103 gives 3 + 0, so none does.
				if((Time.frameCount - install_lastLeftFlipperFrame)
				+ (Time.frameCount - install_lastRightFlipperFrame) <= 2
				&& (install_lastLeftFlipperFrame == Time.frameCount || install_lastRightFlipperFrame == Time.frameCount))
					SpawnBomb();
			}
		}

		if(level >= triggerBomb_level)
		{
			InputController inputController = SingleInstance<InputController>.Instance;

			// Prepare to trigger bombs, if pressing both flippers.
			if(existedBombs.Count > 0
			&& inputController.IsPressingLeft
			&& inputController.IsPressingRight)
			{
				if(triggerBomb_preparing)
				{
					// After a 0.25 second grace the ball is slowed every frame of the charge,
					// holding it near the bombs.
					if(Time.time - triggerBomb_startPrepareTime > 0.25f)
					{
						LimitBallVelocity();
					}
					// Cancelling first clears the preparing flag and hides the bar, so the next
					// held frame must start a fresh countdown.
					if(Time.time - triggerBomb_startPrepareTime > triggerBomb_duration)
					{
						CancelPrepareToTriggerAllBomb();
						TriggerAllBombs();
					}
				}
				else
				{
					EnterPrepareToTriggerAllBombs();
				}
			}
			else
			{
				CancelPrepareToTriggerAllBomb();
			}

			if(triggerBomb_timer_instance != null && triggerBomb_timer_instance.gameObject.activeSelf)
			{
				triggerBomb_timer_instance.transform.position = pinballGameLogic.transform.position + triggerBomb_timer_posOffset;
				if(triggerBomb_preparing)
				{
					// Bar fill is elapsed charge time over triggerBomb_duration, clamped to 0..1;
					// with a duration of 1 second, 0.4 seconds in shows 0.4.
					triggerBomb_timer_instance.SetValue(Mathf.Clamp01( (Time.time - triggerBomb_startPrepareTime) / triggerBomb_duration ));
				}
			}
		}

		// The clamp only runs while the ball is grounded; once it leaves the ground the remaining
		// time is dropped instead of paused.
		if(limitBallVelocityTimer > 0 && pinballPhysicLogic.IsOnGround)
		{
			LimitBallVelocity();
			limitBallVelocityTimer -= Time.deltaTime;
		}
		else
		{
			limitBallVelocityTimer = 0;
		}

		// Adjust fx_chargeIndicators trails to the ball
		if(fx_chargeIndicatorGroup != null)
		{
			int childCount = fx_chargeIndicatorGroup.childCount;
			for(int i = 0; i < childCount; i++)
			{
				Transform indicator = fx_chargeIndicatorGroup.GetChild(i);

				// Indicators already within fx_chargeIndicatorPositionOffset of the ball stay put,
				// leaving a small cluster around it.
				if(Vector3.SqrMagnitude(indicator.position - transform.position) < (fx_chargeIndicatorPositionOffset * fx_chargeIndicatorPositionOffset))
					continue;

				Vector3 follow = transform.position;
				// Each indicator chases the one before it and the first chases the ball, producing
				// a chain-like trail.
				if(i > 0)
					follow = fx_chargeIndicatorGroup.GetChild(i-1).position ; // the next indicator
				// The interpolation factor is fx_chargeIndicatorSmooth times the frame time, so at
				// 10 and 60 fps each step covers about a sixth of the gap.
				indicator.transform.position = Vector3.Slerp(
					indicator.transform.position, 
					follow,
					fx_chargeIndicatorSmooth * Time.deltaTime);
			}
		}
	}
	#endregion

	#region Explosion & Energy
	/// <summary>
	/// Counts active bombs from the end so RemoveAt does not skip entries, and refunds one energy
	/// for each dead slot it removes.
	/// </summary>
	private int GetExistingBombAmount()
	{
		int amount = 0;
		for(int i = existedBombs.Count - 1; i >= 0; i--)
		{
			GameObject bomb = existedBombs[i];
			if(bomb != null && bomb.activeSelf)
			{
				amount++;
			}
			else // Collect empty slots
			{
				existedBombs.RemoveAt(i);
				AddEnergy(1);
			}
		}
		return amount;
	}
	/// <summary>
	/// Clamps the gain to the room left under the cap; when already at or above the cap nothing is
	/// added and no indicator spawns.
	/// </summary>
	private void AddEnergy(int energy)
	{
		if(spawnBomb_energy < spawnBomb_maxEnergyCap)
		{
			// Example: cap 3, energy 2, asked for 2 gives min(1, 2) = 1, so one energy and one
			// indicator are added.
			energy = Mathf.Min(spawnBomb_maxEnergyCap - spawnBomb_energy, energy);
			spawnBomb_energy += energy;
			// The charged animation turns on only when energy goes from 0 to 1.
			if(spawnBomb_energy == 1)
				ball_anim.SetBool(ball_anim_hash_isCharged, true);

			for(int i = 0; i < energy; i++)
			{
				SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_chargeIndicatorPrefab, transform.position, fx_chargeIndicatorGroup);
			}
		}
	}
	/// <summary>
	/// Level below 3 allows 2 stored bombs, level 3 and above allows 3.
	/// </summary>
	private int spawnBomb_maxEnergyCap
	{
		get
		{
			int cap = 2;
			if(level >= 3)
				cap = 3;
			return cap;
		}
	}

	private void LoseEnergy()
	{
		if(spawnBomb_energy >= 0)
		{
			spawnBomb_energy--;

			int childCount = fx_chargeIndicatorGroup.childCount;
			if(childCount > 0)
			{
				// Returns the last indicator child to the pool, keeping the indicator count in
				// step with the energy.
				SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool( fx_chargeIndicatorGroup.GetChild(childCount-1).gameObject);
			}

			if(spawnBomb_energy == 0)
				ball_anim.SetBool(ball_anim_hash_isCharged, false);
		}
	}
	private void AdjustChargeIndicatorAlignment()
	{
		int count = fx_chargeIndicatorGroup.childCount;
		if(count <= 0)
			return;
		// Spreads indicators evenly around the vertical axis at fx_chargeIndicatorPositionOffset;
		// 3 indicators sit 120 degrees apart, and integer division gives 7 indicators 51 degrees
		// each.
		int internalAngle = 360 / count;

		for(int i = 0; i < count; i++)
		{
			fx_chargeIndicatorGroup.GetChild(i).localPosition = Quaternion.Euler(0, i * internalAngle, 0) * Vector3.forward * fx_chargeIndicatorPositionOffset;
		}
	}
	private GameObject SpawnBomb()
	{
		GameObject bombInstance = null;
		GenericBomb bomb = null;

		// Drops the bomb at a random horizontal point near the ball, parented to the current stage
		// so it stays behind when the ball moves.
		Vector3 pos = CustomMethods.RandomHorizontalPointInsideUnit(pinballGameLogic.transform.position, 0.5f, 0.1f);

		bombInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(bomb_prefab, pos, bomb_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);

		if(bombInstance != null)
		{	
			bomb = bombInstance.GetComponent<GenericBomb>();

			if(bomb != null)
			{
				// Configures the pooled bomb on every spawn, and subscribes OnGenericBombExplode
				// so its explosion refunds energy.
				bomb.damageParam.elementMultiplier = BombDamageMultiplier;
				bomb.SetOwner(owner);
				bomb.OnGenericBombExplode += OnGenericBombExplode;
				bomb.Explode(bomb.explosionData, delayExplosionTime);
				if(level >= pierce_value.level)
				{
					bomb.elementalEffect = BattleEffectName.reduceDefense;
					bomb.elementalEffectParam.duration = pierce_duration;
					bomb.elementalEffectParam.initDegree = pierce_value.finalValue(level);
				}
			}
			// Energy is spent whenever an instance is obtained, even if it lacks a GenericBomb
			// component.
			LoseEnergy();

			lastSpawnBombTime = Time.time;
			existedBombs.Add(bombInstance);
			ExecuteEvents.Execute<IActive>(bombInstance, null,(x,y)=> x.SetActive(true));

			if(level >= shockWave_level)
			{
				SpawnShockWave(pos);
			}
		}

		return bombInstance;
	}

	/// <summary>
	/// Example: level 5 gives 4.5 + 4 * -0.3 = 3.3 seconds; from level 6 on the result is at most
	/// 3, so it stays at 3.
	/// </summary>
	private float delayExplosionTime
	{
		get
		{
			return Mathf.Max(delayExplosionTime_base + (level - 1) * delayExplosionTime_reduction,
				delayExplosionTime_min);
		}
	}


	/// <summary>
	/// Levels 1 to 4 give 4.5, 5, 5.5, 6; level 5 gives 7; levels 6 to 10 add 2.5 per level up to
	/// 19.5 at level 10; any other level falls back to 1.
	/// </summary>
	private float BombDamageMultiplier
	{
		get
		{
			float multiplier = 1;
			switch(level)
			{
			case 1 :
			case 2 :
			case 3 :
			case 4 :
				multiplier = 4.5f + ((level - 1) * 0.5f);
				break;
			case 5 :
				multiplier = 7;
				break;
			case 6 :
			case 7 :
			case 8 :
			case 9 :
			case 10 :
				multiplier = 7f + (2.5f) * (level - 5);
				break;
			}

			return multiplier;
		}
	}
	#endregion

	#region Trigger Explosion
	public float triggerBomb_duration
	{
		get
		{
			if(level < triggerBomb_level)
				return 1;
			
			// Charge time starts at triggerBomb_duration_base at triggerBomb_level and changes by
			// triggerBomb_duration_growth per level above it, floored at triggerBomb_duration_min;
			// with the defaults, level 4 gives 1 second and level 5 gives max(0.7, 0.5) = 0.7.
			return Mathf.Max(triggerBomb_duration_min, 
				triggerBomb_duration_base + (level - triggerBomb_level) * triggerBomb_duration_growth);
		}
	}
	private void CancelPrepareToTriggerAllBomb()
	{
		if(triggerBomb_preparing)
		{
			triggerBomb_preparing = false;
			if(triggerBomb_timer_instance != null)
				triggerBomb_timer_instance.gameObject.SetActive(false);
		}
	}
	private void EnterPrepareToTriggerAllBombs()
	{
		// Requiring more than 5 frames since either flipper went down keeps the same double tap
		// that places a bomb from also starting the trigger charge.
		if(!triggerBomb_preparing
		&& Time.frameCount - install_lastLeftFlipperFrame > 5
		&& Time.frameCount - install_lastRightFlipperFrame > 5)
		{
			triggerBomb_preparing = true;
			triggerBomb_startPrepareTime = Time.time;
			if(triggerBomb_timer_instance != null)
				triggerBomb_timer_instance.gameObject.SetActive(true);
		}
	}
	/// <summary>
	/// Detonates each live bomb with zero delay through IBomb and prunes dead slots; energy comes
	/// back through each bomb's explode callback, not here.
	/// </summary>
	private void TriggerAllBombs()
	{
		for(int i = existedBombs.Count - 1; i >= 0; i--)
		{
			GameObject bomb = existedBombs[i];
			if(bomb != null && bomb.activeSelf)
			{
				ExecuteEvents.Execute<IBomb>(bomb, null, (x, y)=>x.Explode(0));
			}
			else // Collect empty slots
			{
				existedBombs.RemoveAt(i);
			}
		}
	}
	#endregion

	public override void HitTarget (GameObject target)
	{
		base.HitTarget (target);
		if(CustomMethods.HasLayer(target.gameObject, GlobalSettings.enemyLayer) && pinballGameLogic.IsDirectShoot)
		{
			// A direct hit on an enemy briefly caps ball speed while it is grounded.
			limitBallVelocityTimer = ball_limitVelocityTime;
		}
	}
	/// <summary>
	/// Keeps direction and only scales speed down to ball_limitVelocity; slower velocities are left
	/// untouched.
	/// </summary>
	private void LimitBallVelocity()
	{
		Vector3 velocity = pinballPhysicLogic.MyRigidBody.velocity;
		if(velocity.sqrMagnitude > (ball_limitVelocity * ball_limitVelocity))
		{
			pinballPhysicLogic.MyRigidBody.velocity = velocity.normalized * ball_limitVelocity;
		}
	}
	private void OnGenericBombExplode(GenericBomb bomb)
	{
		// While disabled, explosions refund no energy and leave the list and handler as they are.
		if(enabled == false)
			return;

		AddEnergy(1);

		// Clearing the delegate drops every handler, so a pooled bomb reused later carries only
		// the handler its next SpawnBomb adds.
		bomb.OnGenericBombExplode = null;
		if(existedBombs.Contains(bomb.gameObject))
			existedBombs.Remove(bomb.gameObject);
	}

	void FlipperPhysicalLogic_OnBothFlippersPressed ()
	{
		install_lastMidlineShootTime = Time.time;
	}

	private void SpawnShockWave(Vector3 position)
	{
		// The shockwave fires with probability equal to the owner's crit chance times
		// shockWave_critChanceMul; with 0.2 crit and multiplier 1, a roll above 0.2 cancels it.
		float critChance = owner.GetAttribute(CharacterAttributeName.CritChance).CurrentValue * shockWave_critChanceMul;
		float rand = Random.Range(0f, 1f);
		if(rand > critChance)
			return;

		if(shockWave_enemies == null)
		{
			shockWave_enemies = new Collider[5];
		}

		shockWave_fx.Play();

		// Damage is calculated once per shockwave and the same result is applied to every enemy
		// found.
		CalculatedDamageData shockWaveDamage = DamageCalculator.Calculate(owner, null, 1, gameObject, shockWave_damageParam);
		int amount = Physics.OverlapSphereNonAlloc(position, shockWave_radius, 
			shockWave_enemies, GlobalSettings.enemyLayer);
		for(int i = 0; i < amount; i++)
		{
			Collider e = shockWave_enemies[i];
			// The camera shakes once per enemy hit, so more enemies in range mean repeated shakes.
			SingleInstance<PinballUtility>.Instance.CameraShake(0.3f, 1f, 60f, 0, false);

			// Deal damage
			ExecuteEvents.Execute<IOnAppyDamage>(
				e.gameObject, 
				null, (x, y) => 
				x.OnApplyDamage(shockWaveDamage, true));

			ExecuteEvents.Execute<IFaintable>(
				e.gameObject, 
				null, (x,y)=> 
				x.FallDown(shockWave_knockDownDuration, true, true, FallDownAnimWay.random));
			
			var effectable = e.GetComponent<IEffectable>();
			if(effectable != null)
			{
				// Writes the level-scaled degree into the shared oil parameter just before each
				// effect is taken from the pool.
				shockWave_oilEffectParam.initDegree = shockWave_oilEffectDegree.finalValue(level);
				BattleEffect oilEffect = Singleton<BattleEffectPool>.Instance.Get(
					BattleEffectName.oil, shockWave_oilEffectParam, owner);
				if(oilEffect != null)
				{
					effectable.Add(oilEffect, false);
				}
			}
		}
	}
}
