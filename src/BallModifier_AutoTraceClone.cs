/*
 * Runs a clone ball that, once split off from the original, alternates between a tracing phase and
 * a resting phase. In the tracing phase it hunts the farthest enemy in range and is pushed toward
 * it on each physics step; in the resting phase it gets no push. The same component also sits on
 * the original ball, where Update only toggles the shield and doll visuals depending on whether
 * the clone is active. Direct hits by a high-enough-level original ball call Empower on the clone,
 * which multiplies its radius, lengthens its tracing phase and lets its own trigger hits shock
 * targets. Which role the component plays is decided by pinballGameLogic.IsClone throughout.
 */
#pragma warning disable

using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_AutoTraceClone : BallModifier_Clone
{
	[Header("AutoTrace")]
	public bool canAutoTrace;
	public float findTargetRadius = 10;
	public float findTargetInterval = 0.2f;
	public float traceForce = 0.5f;
	public float drone_baseDamageMultiplier = 0.3f;
	public float drone_damageIncrement = 0.1f;
	public SkillGrowableValue_Float drone_damageIncrement_tier2;
	public float maxAutoTraceDuration = 6;
	public int baseAutoTraceCooldown = 20;
	/// <summary>
	/// Cooldown in seconds for the resting phase. Only levels 1 to 5 apply the per-level reduction,
	/// then the tier-2 value is added, and the sum is floored at autoTraceCooldownMin. With the
	/// defaults, level 3 gives 20 + 2 * -2 = 16 and level 7 gives 20 + 4 * -2 = 12, each plus the
	/// tier-2 value, never below 8.
	/// </summary>
	public int AutoTraceCooldown
	{
		get
		{
			int toReturn = baseAutoTraceCooldown + (Mathf.Min(level, 5) - 1) * autoTraceCooldownReduction + autoTraceCooldownReduction_tier2.finalValue(level);
			toReturn = Mathf.Max(autoTraceCooldownMin, toReturn);
			return toReturn;
		}
	}
	
	public int autoTraceCooldownReduction = -2;
	public int autoTraceCooldownMin = 8;
	public float waitForTraceTime = 0.5f;
	public GameObject fx_hit;

	public SkillGrowableValue_Int autoTraceCooldownReduction_tier2;
	float waitForTraceTimer;

	float lastAutoTraceTime = 0;
	Collider[] autoTraceTargetsHeap = null;

	Transform currentTarget = null;
	TrailRenderer trail;
	float lastSwitchTime;
	/// <summary>
	/// Damage multiplier handed to each new clone in CreateClone, growing linearly with level; with
	/// the defaults, level 4 gives 0.3 + 3 * 0.1 = 0.6 plus the tier-2 value.
	/// </summary>
	public float DroneDamageMultiplier
	{
		get
		{
			return drone_baseDamageMultiplier + (level - 1) * drone_damageIncrement + drone_damageIncrement_tier2.finalValue(level);
		}
	}
	/// <summary>
	/// Scales the hold before pushing toward a new target. Without empower it is 1 below level 5
	/// and 0.7 from level 5. While empowered it starts at 0.5 and each stack adds
	/// empower_findTargetIntervalPerStack, floored at 0.2, so 3 stacks give 0.35 and 7 stacks give
	/// 0.15, which is clamped to 0.2.
	/// </summary>
	float TraceIntervalMultiplier
	{
		get
		{
			float toReturn = level < 5 ? 1 : 0.7f;
			if (empower_activated)
			{
				toReturn = 0.5f + empower_stackLevel * empower_findTargetIntervalPerStack;
				toReturn = Mathf.Max(toReturn, 0.2f);
			}
			return toReturn;
		}
	}

	[Header("Empower")]
	public int empower_level = 10;
	public BattleEffect.BasicParam empower_shockEffectParam;
	public int empower_duration = 3;
	public int empower_autotraceDurationExtension = 2;
	public float empower_scaleMul = 1.5f;
	public GameObject empower_vfx;
	public float empower_findTargetIntervalPerStack = -0.05f;

	public int empower_comboChance = 20;

	AttributeModifier scaleModifier;
	bool empower_activated = false;
	float empower_lastTime;
	float empower_stackLevel;

	protected override void Awake()
	{
		base.Awake();

		// Fixed buffer for OverlapSphereNonAlloc, so each search sees at most 10 enemy colliders
		// and allocates nothing.
		autoTraceTargetsHeap = new Collider[10];
		trail = GetComponent<TrailRenderer>();
		// A clone hides both ball visuals and shows only the shield and trail. It moves to
		// ingoreZombieBallLayer, enables its collider so OnTriggerEnter runs, and starts in the
		// tracing phase.
		if (pinballGameLogic != null && pinballGameLogic.IsClone)
		{
			if (ball_doll != null)
			{
				ball_doll.gameObject.SetActive(false);
			}
			if (ball_main != null)
			{
				ball_main.gameObject.SetActive(false);
			}
			canAutoTrace = true;
			pinballGameLogic.gameObject.layer = ingoreZombieBallLayer;
			GetComponent<Collider>().enabled = true;

			if (fx_lightingShield_instance != null)
			{
				fx_lightingShield_instance.SetActive(true);
			}
			trail.enabled = true;
		}
		lastSwitchTime = Time.time;
		// One modifier instance is kept so that CancelEmpower removes exactly the one Empower
		// added.
		scaleModifier = new AttributeModifier(empower_scaleMul, AttributeModifierAlgorithmType.LinearMultiplication);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (pinballGameLogic != null && pinballGameLogic.IsClone && canAutoTrace)
		{
			FindAutoTraceTarget();
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		if (pinballGameLogic != null && pinballGameLogic.IsClone)
		{
			CancelEmpower();
		}
	}

	protected override void Update()
	{
		base.Update();
		if (pinballGameLogic != null)
		{
			// On the original ball this only mirrors the clone: the shield shows while the clone
			// is active; otherwise the doll is re-shown and the shield hidden.
			if (!pinballGameLogic.IsClone)
			{
				if (cloneBall != null && cloneBall.activeSelf)
				{
					fx_lightingShield_instance.SetActive(true);
				}
				else
				{
					if (ball_doll != null && !ball_doll.gameObject.activeInHierarchy)
					{
						ball_doll.gameObject.SetActive(true);
					}
					fx_lightingShield_instance.SetActive(false);
				}
			}
			else
			{
				// Both phases are timed from lastSwitchTime: resting ends after AutoTraceCooldown
				// seconds and tracing after maxAutoTraceDuration seconds. Empower pushes
				// lastSwitchTime forward to lengthen a tracing phase.
				if (!canAutoTrace && (Time.time - lastSwitchTime) > AutoTraceCooldown)
				{
					lastSwitchTime = Time.time;
					canAutoTrace = true;
					trail.enabled = true;
					if (ball_doll != null)
					{
						ball_doll.gameObject.SetActive(false);
					}
				}
				else if (canAutoTrace && (Time.time - lastSwitchTime) > maxAutoTraceDuration)
				{
					lastSwitchTime = Time.time;
					canAutoTrace = false;
					trail.enabled = false;
					if (ball_doll != null)
					{
						ball_doll.gameObject.SetActive(true);
					}
					// FindAutoTraceTarget makes the body kinematic while it waits to trace;
					// without this, a phase ending during that wait would leave the body
					// kinematic.
					pinballPhysicLogic.MyRigidBody.isKinematic = false;

					CancelEmpower();
				}

				// Empower expires empower_duration seconds after empower_lastTime, which each
				// extra stack moves later; with the defaults, three Empower calls keep it for 3 +
				// 2 + 2 = 7 seconds after the first.
				if (empower_activated)
				{
					if ((Time.time - empower_lastTime) > empower_duration)
					{
						CancelEmpower();
					}
				}
			}
		}
	}


	void FixedUpdate()
	{
		if(isPaused) {
			return;
		}
		
		if (!canAutoTrace) {
			return;
		}
		
		// While a target is live, the ball first holds still as a kinematic body until
		// waitForTraceTimer runs out (Time.deltaTime here is the fixed step). After that it gets a
		// velocity change toward the target on every physics step.
		if (currentTarget != null && currentTarget.gameObject.activeSelf) {
			if (waitForTraceTimer > 0) {
				waitForTraceTimer -= Time.deltaTime;
			}
			else {
				pinballPhysicLogic.MyRigidBody.isKinematic = false;
				Vector3 forceDir = currentTarget.position - pinballGameLogic.transform.position;
				// The push grows with distance beyond one unit but is raised to unit length when
				// closer, so for any nonzero offset it never falls below traceForce. A target 4
				// units away gives 4 * 0.5 = 2 per step; one 0.5 units away gives 0.5.
				if (forceDir.sqrMagnitude < 1) {
					forceDir = forceDir.normalized;
				}
				pinballPhysicLogic.MyRigidBody.AddForce(forceDir * traceForce, ForceMode.VelocityChange);
			}
		}
		else {
			// A lost, disabled or blocked target leaves currentTarget null, and a new search runs
			// once findTargetInterval has passed since the last one.
			if (Time.time - lastAutoTraceTime > findTargetInterval) {
				FindAutoTraceTarget();
			}
		}
	}


	protected override void CreateClone()
	{
		base.CreateClone();
		if (cloneBallGameLogic != null)
		{
			cloneBallGameLogic.DamageMultiplier = DroneDamageMultiplier;
		}
	}

	void FindAutoTraceTarget()
	{
		// Clearing first means a throttled or failed search still drops the old target. Calls from
		// OnEnable or OnTriggerEnter that fall inside the interval window only clear the target
		// and leave FixedUpdate to retry.
		currentTarget = null;
		if (canAutoTrace && Time.time - lastAutoTraceTime > findTargetInterval)
		{
			lastAutoTraceTime = Time.time;
			float farestDistance = 0;
			int index = -1;
			int targetCount = Physics.OverlapSphereNonAlloc(transform.position, findTargetRadius, autoTraceTargetsHeap, GlobalSettings.enemyLayer);

			for (int i = 0; i < targetCount; i++)
			{
				if (autoTraceTargetsHeap[i].transform == currentTarget)
				{
					continue;
				}

				// Picks the enemy with the greatest horizontal distance, not the nearest. Because
				// the comparison starts from 0 and uses strict greater-than, an enemy at exactly
				// zero horizontal distance is never picked.
				float dsq = CustomMethods.GetSquaredHorizontalDistance(transform.position, autoTraceTargetsHeap[i].transform.position);
				if (dsq > farestDistance)
				{
					index = i;
					farestDistance = dsq;
				}
			}
			if (index >= 0)
			{
				RaycastHit hitInfo;
				Vector3 dir = autoTraceTargetsHeap[index].transform.position - pinballGameLogic.transform.position;
				// If destructables or unwalkable terrain lie on the straight line to that enemy,
				// the search gives up without trying a nearer one. The time stamp has already
				// moved, so the next try waits another interval.
				if (Physics.Raycast(pinballGameLogic.transform.position, dir.normalized, out hitInfo, dir.magnitude, GlobalSettings.destructable | GlobalSettings.unwalkableLayer))
				{
					return;
				}
				currentTarget = autoTraceTargetsHeap[index].transform;
				// With the defaults, the hold lasts 0.5 seconds below level 5 and 0.35 from level
				// 5. When empowered with one stack, it lasts 0.5 * 0.45 = 0.225 seconds.
				waitForTraceTimer = waitForTraceTime * TraceIntervalMultiplier;
				pinballPhysicLogic.MyRigidBody.isKinematic = true;
			}
		}
	}

	public override void HitTarget(GameObject target)
	{
		// Runs on the original ball: a direct shot that hits an enemy at empower_level or higher
		// empowers the clone's modifier. That modifier ignores the call unless it is tracing and
		// active.
		if (level >= empower_level && pinballGameLogic != null && !pinballGameLogic.IsClone && pinballGameLogic.IsDirectShoot &&
			cloneBallGameLogic != null && cloneBallGameLogic.m_Modifier != null && cloneBallGameLogic.m_Modifier is BallModifier_AutoTraceClone &&
			CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
		{
			((BallModifier_AutoTraceClone)cloneBallGameLogic.m_Modifier).Empower();
		}
		base.HitTarget(target);
	}

	void OnTriggerEnter(Collider other)
	{
		if (CustomMethods.HasLayer(other.gameObject, hitLayer.value))
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, other.transform.position + Vector3.up);
			pinballGameLogic.ApplyDamageToTarget(other.gameObject);
			pinballGameLogic.ConsumeDirectShoot(2);
			bool isShocking = false;
			if (empower_activated)
			{
				IEffectable effectable = other.gameObject.GetComponent<IEffectable>();
				if (effectable != null)
				{
					BattleEffect be = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock, empower_shockEffectParam, owner);
					effectable.Add(be, false);
					isShocking = effectable.ContainsEffect(BattleEffectName.shock);
				}
				// Random.Range with ints excludes the upper bound, so rolls run from 0 to 100 and
				// the default of 20 passes on 21 of 101 rolls.
				if (Random.Range(0, 101) <= empower_comboChance)
				{
					SingleInstance<BattleController>.Instance.comboManager.AddCombo(1);
				}
			}

			// The hit-recovery stagger is sent only when no shock is on the target after the add,
			// which includes every hit made while not empowered.
			if (!isShocking)
			{
				ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.EnterHitRecovery(1, HitDegree.mid, HitAnimWay.normal, false));
			}
			// Hitting the tracked target starts a new search, subject to the interval throttle.
			if (canAutoTrace && other.transform == currentTarget)
			{
				FindAutoTraceTarget();
			}
		}
	}

	public void Empower()
	{

		if (canAutoTrace && isActiveAndEnabled)
		{
			// Every call while tracing lengthens the tracing phase and adds a stack. Only the
			// first call multiplies the radius and shows the vfx; later calls push back the expiry
			// instead.
			lastSwitchTime += empower_autotraceDurationExtension;
			empower_stackLevel++;

			if (!empower_activated)
			{
				empower_activated = true;

				empower_lastTime = Time.time;

				pinballPhysicLogic.RadiusAttribute.AddModifier(scaleModifier);
				pinballPhysicLogic.ApplyBallPhysicalAttributes(false);
				if (empower_vfx != null)
				{
					empower_vfx.SetActive(true);
				}
			}
			else
			{
				empower_lastTime += empower_autotraceDurationExtension;
			}
		}
	}

	public void CancelEmpower()
	{
		// Guarded by the flag, so repeated calls from OnDisable, the phase end and the expiry
		// check do nothing, and the radius modifier is removed only once.
		if (empower_activated)
		{
			empower_activated = false;
			empower_stackLevel = 0;
			pinballPhysicLogic.RadiusAttribute.RemoveModifier(scaleModifier);
			pinballPhysicLogic.ApplyBallPhysicalAttributes(false);
			if (empower_vfx != null)
			{
				empower_vfx.SetActive(false);
			}
		}
	}
}
