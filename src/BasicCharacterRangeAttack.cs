/*
 * Runs a charged ranged attack for a character. Each Update checks whether it may attack, keeps or
 * replaces the target, refreshes the distance and, when the target is in range and off cooldown,
 * starts RangeAttackCoroutine. That coroutine turns toward the target, sends the prepare
 * animation, counts chargingTimer down and then sends the attack animation. The public hooks
 * OnRangedAttackPrepareAnimStart, OnRangedAttackChargeAnimStart and OnAttackAnimHit are not called
 * from within this class; they spawn the held ammo, start the charge timer and effect, and throw
 * the ammo. StopAttack pools any held ammo and resets the shared timer and flags.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;

public class BasicCharacterRangeAttack : AbstracterCharacterAttackable
{
	public GameObject ammo;
	/// <summary>
	/// Weighted ammo table read by DecideBulletPrefab; when it is empty the single ammo prefab is
	/// thrown.
	/// </summary>
	public AmmoData[] ammos;

	public GameObject chargingPrefab;
	public Transform spawnAmmoTransform;
	/// <summary>
	/// Created in Awake; currentChargingDuration rewrites its base value on each read, and the
	/// charm modifier is added to it and removed from it.
	/// </summary>
	private CustomAttribute chargingDuration;

	[Header("Sound Effects")]
	public AudioClip sfx_charging_normal;
	public AudioClip sfx_charging_fire;
	public AudioClip sfx_charging_ice;
	public AudioClip sfx_charging_shock;
	public AudioClip sfx_charging_nature;

	public AudioClip sfx_throw_normal;
	public AudioClip sfx_throw_fire;
	public AudioClip sfx_throw_ice;
	public AudioClip sfx_throw_shock;
	public AudioClip sfx_throw_nature;

	[System.Serializable]
	public struct AmmoData
	{
		public string key;
		public GameObject prefab;

		public int baseWeight;
		public int extraWeight;

		public int finalWeight
		{
			get { return baseWeight + extraWeight; }
		}
	}

	private int currentAmmoNumForEachShoot;

	public int CurrentAmmoNumForEachShoot
	{
		get { return currentAmmoNumForEachShoot; }
		set { currentAmmoNumForEachShoot = value; }
	}

	/// <summary>
	/// Only used when the target is the ship stim, where the aim point gets a random sideways
	/// offset of up to 2 units.
	/// </summary>
	public bool randomTargetPos = true;
	/// <summary>
	/// Added to lastAttackTime when StopAttack interrupts an attack in progress, so the next attack
	/// comes that much later.
	/// </summary>
	public float attackDelayWhenInterrupt = 1f;

	public float throwSpeed = 10f;
	/// <summary>
	/// SetActive puts lastAttackTime this far in the future, so the cooldown lasts this delay plus
	/// AttackInterval; with 3 and an interval of 2 the first attack can start 5 seconds after
	/// activation.
	/// </summary>
	public float startAttackDelayAfterActive = 3f;

	protected CustomAttribute attribute_Damage;
	protected CustomAttribute attribute_AttackInterval;
	protected CustomAttribute attribute_AttackRange;

	public float normalChargingDuration = 2f;
	public float eliteChargingDuration = 4f;

	protected Collider[] damagableTargetsInAttackArea;

	protected IMovable movable;
	protected IPathMovable pathMovable;
	protected IFaintable faintable;
	protected IStimulatable stimulatable;
	protected ICrawl crawl;
	protected ISpellCaster spellCaster;
	protected IGetCoordinate iGetCoordinate;

	/// <summary>
	/// Bounds of the random range multiplier, rolled in SetActive only in survival mode.
	/// </summary>
	public Vector2 attackRangeDiff = new Vector2(0.9f, 1.1f);

	protected float attackRangeDiffValue = 1f;
	/// <summary>
	/// Rolled in 0.9..1.1 at each activation and multiplied into AttackInterval.
	/// </summary>
	protected float attackIntervalMultiplier = 1f;

	protected GameObject ammo_instance;
	protected GameObject chargingFx;
	protected Transform leftHand;
	protected bool isPlayingAttackAnim;
	/// <summary>
	/// Above 0 while charging, below 0 once the charge has run out and the throw must be released,
	/// 0 when no charge is running.
	/// </summary>
	protected float chargingTimer;
	protected float curAttackWay;

	protected IEvolvable evolvable;
	protected IElemental elemental;
	protected ZombieAnimLogic animLogic;

	protected int attackAmount;

	/// <summary>
	/// Captured at the start of each attack; the charge effect is offset from the hand along it.
	/// </summary>
	protected Vector3 leftHandToCameraDirection = Vector3.forward;

	private AttributeModifier charm_chargingDurationModifier;

	/// <summary>
	/// Returns 0 and logs when there is no class instance, and 1 when the attribute lookup gives
	/// null. Otherwise it returns the cached attribute value truncated to int, so 7.9 gives 7.
	/// </summary>
	public override int Damage
	{
		get
		{
			if (attribute_Damage == null)
			{
				if (characterRef.GetClassInstance() != null)
				{
					attribute_Damage = characterRef.GetClassInstance().GetAttribute(CharacterAttributeName.Attack);
				}
				else
				{
					if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
						Debug.LogError("Failed to get character_Damage attribute: no character found");
					return 0;
				}
			}

			if (attribute_Damage == null)
				return 1;

			return (int)attribute_Damage.CurrentValue;
		}
	}

	/// <summary>
	/// Falls back to 10 without the attribute; otherwise an attribute of 8 with a multiplier of
	/// 1.05 gives 8.4.
	/// </summary>
	public override float AttackRange
	{
		get
		{
			if ((attribute_AttackRange == null) && (characterRef.GetClassInstance() != null))
			{
				attribute_AttackRange = characterRef.GetClassInstance().GetAttribute(CharacterAttributeName.AttackRange);
			}

			if (attribute_AttackRange == null)
				return 10f;

			return attribute_AttackRange.CurrentValue * attackRangeDiffValue;
		}
	}

	/// <summary>
	/// Falls back to 10 without the attribute. The value is clamped to at least 0.2 before the
	/// multiplier is applied, so 0.1 with a multiplier of 1.1 gives 0.22.
	/// </summary>
	protected override float AttackInterval
	{
		get
		{
			if (attribute_AttackInterval == null)
			{
				if (characterRef.GetClassInstance() != null)
				{
					attribute_AttackInterval = characterRef.GetClassInstance().GetAttribute(CharacterAttributeName.AttackInterval);
				}
				else
				{
					if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.MEDIUM))
						Debug.LogError("Failed to get character_MovementSpeed attribute: no character found");
				}
			}

			if (attribute_AttackInterval == null)
				return 10f;

			return attackIntervalMultiplier * Mathf.Max(0.2f, attribute_AttackInterval.CurrentValue);
		}
	}

	/// <summary>
	/// Each read sets the base to the normal duration for tier 1 and to the elite one for any other
	/// tier. It then returns the value with modifiers such as the charm one applied, and needs
	/// evolvable to be present.
	/// </summary>
	protected float currentChargingDuration
	{
		get
		{
			if (evolvable.Tier == 1)
				chargingDuration.BaseValue = normalChargingDuration;
			else
				chargingDuration.BaseValue = eliteChargingDuration;
			return chargingDuration.CurrentValue;
		}
	}

	protected virtual Vector3 chargeFxPosition
	{
		get { return leftHand.position + 1.5f * leftHandToCameraDirection; }
	}

	/// <summary>
	/// When the stage has an area, the attacker's own coordinate point must exist and allow enemy
	/// attacks, whatever the distance; after that only the distance set by CalculateDistance
	/// counts.
	/// </summary>
	public override bool IsTargetWithinAttackRange
	{
		get
		{
			StageArea stageArea = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea;
			if (stageArea != null)
			{
				var coordinatePoint = stageArea.GetCoordinatePoint(iGetCoordinate.GetCoordinate());
				if (coordinatePoint == null || !coordinatePoint.HasMode(StageModeMask.enemyCanAttack))
				{
					return false;
				}
			}

			return this.distanceToTarget <= AttackRange;
		}
	}

	public int AttackAmount
	{
		get { return attackAmount; }
	}

	public override void SetActive(bool active)
	{
		base.SetActive(active);

		if (active)
		{
			attackIntervalMultiplier = UnityEngine.Random.Range(0.9f, 1.1f);
			lastAttackTime = Time.time + startAttackDelayAfterActive;

			if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
			{
				attackRangeDiffValue = UnityEngine.Random.Range(attackRangeDiff.x, attackRangeDiff.y);
			}
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		isPlayingAttackAnim = false;
		attackAmount = 0;
	}

	protected override void Awake()
	{
		base.Awake();

		damagableTargetsInAttackArea = new Collider[10];

		leftHand = GetComponent<GenericCharacterBody>().leftHand;
		evolvable = GetComponent<IEvolvable>();
		elemental = GetComponent<IElemental>();
		animLogic = GetComponent<ZombieAnimLogic>();

		movable = GetComponent<IMovable>();
		pathMovable = GetComponent<IPathMovable>();
		faintable = GetComponent<IFaintable>();
		stimulatable = GetComponent<IStimulatable>();
		crawl = GetComponent<ICrawl>();
		spellCaster = GetComponent<ISpellCaster>();
		iGetCoordinate = GetComponent<IGetCoordinate>();

		chargingDuration = new CustomAttribute(normalChargingDuration);
	}

	protected override void Update()
	{
		// While attacking isn't allowed, any running attack is stopped and nothing else runs this
		// frame.
		if (!IsAttackable)
		{
			if (isAttacking)
				StopAttack();
			return;
		}

		if (!IsTargetAttackable(attackTarget))
		{
			// A target that can't be attacked is replaced: attackers on the enemy layer switch to
			// the ship stim once the stage phase is 2 or more, and others drop the target.
			if (CustomMethods.HasLayer(this.gameObject, GlobalSettings.enemyLayer) && SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase >= 2)
			{
				SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim);
			}
			else
			{
				SetAttackTarget(null);
			}
		}
		else
		{
			// The distance must be fresh before CanRangeAttacK runs, because its range check reads
			// distanceToTarget.
			CalculateDistance(AttackTarget);

			if (CanRangeAttacK())
			{
				// The coroutine sets isAttacking before its first yield, so CanRangeAttacK is
				// false on the next frame and no second coroutine starts.
				StartCoroutine(RangeAttackCoroutine());
			}
		}
	}

	protected bool CanRangeAttacK()
	{
		if (!isAttacking && !InCoolDown && IsTargetWithinAttackRange)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// The wait predicate runs each frame until it returns true and the coroutine then ends.
	/// isAttacking stays set until OnAttackAnimHit or StopAttack clears it.
	/// </summary>
	protected virtual IEnumerator RangeAttackCoroutine()
	{
		if (!isAttacking)
		{
			isAttacking = true;
			currentDamageMultiplier = 1;
			leftHandToCameraDirection = (Camera.main.transform.position - leftHand.position).normalized;
			curAttackWay = 0;
			// The cooldown counts from the start of the attack, not from the throw.
			lastAttackTime = Time.time;

			yield return new WaitUntil(() =>
			{
				// The wait ends when the attack was stopped, attacking is no longer allowed or the
				// target is gone.
				if (!isAttacking || !IsAttackable || attackTarget == null)
					return true;
				// Nothing else happens until RotateTo reports true for the target's position.
				if (!movable.RotateTo(attackTarget.transform.position, 2f))
					return false;

				// isPlayingAttackAnim lets the prepare event go out only once per attack, although
				// this check repeats every frame until charging starts.
				if (chargingTimer == 0 && movable.RotateTo(attackTarget.transform.position, 2f) && !isPlayingAttackAnim)
				{
					isPlayingAttackAnim = true;
					ExecuteEvents.Execute<CharacterAnim>(
					gameObject,
					null,
					(x, y) =>
					{
						x.OnAnimPrepareAttack(1, 0);
					});
				}

				if (chargingTimer > 0)
				{
					// The countdown started by OnRangedAttackChargeAnimStart drops by the frame
					// time, and the effect follows the moving hand.
					chargingTimer -= Time.deltaTime;
					if (chargingFx != null && chargingFx.activeInHierarchy)
					{
						chargingFx.transform.position = chargeFxPosition;
					}
				}
				else if (chargingTimer < 0)
				{
					// This is reached on the first frame the countdown goes below zero. The attack
					// is sent only while facing the target, and resetting the timer to 0 leaves it
					// idle for the next attack.
					if (!movable.RotateTo(attackTarget.transform.position, 2f))
						return false;

					ExecuteEvents.Execute<CharacterAnim>(
							gameObject,
							null,
							(x, y) =>
							{
								x.OnAnimAttack(curAttackWay, AttackInterval);
							});

					chargingTimer = 0;
					return true;
				}

				return false;
			});
		}
	}

	/// <summary>
	/// Weighted random pick. Weights {2, 3} give a total of 5 and rand in 1..5; 1..2 picks the
	/// first entry and 3..5 the second. Because rand starts at 1, an entry with weight 0 is
	/// never picked.
	/// </summary>
	protected virtual GameObject DecideBulletPrefab()
	{
		GameObject bulletPrefab = ammo;

		// An empty table keeps the single ammo prefab.
		if (ammos.Length > 0)
		{
			int totalWeight = 0;
			for (int i = 0; i < ammos.Length; i++)
			{
				totalWeight += ammos[i].finalWeight;
			}

			// Unity's integer Random.Range excludes the upper bound, so rand is 1..totalWeight; a
			// total of 0 gives 1, no entry matches and ammo is kept.
			int rand = UnityEngine.Random.Range(1, totalWeight + 1);

			int baseWeight = 0;
			for (int i = 0; i < ammos.Length; i++)
			{
				// Adds the previous entry's weight, so baseWeight is the sum of the weights before
				// entry i.
				baseWeight += i <= 0 ? 0 : ammos[i - 1].finalWeight;

				if (rand <= ammos[i].finalWeight + baseWeight)
				{
					bulletPrefab = ammos[i].prefab;
					break;
				}
			}
		}

		return bulletPrefab;
	}

	/// <summary>
	/// Returns any ammo still held to the pool, then spawns the chosen prefab from the pool at the
	/// left hand and parents it there with unit scale and no local rotation. The attacker's element
	/// and tier are passed to the ammo, and its auto rotation stays off until ShootAmmo turns it
	/// on.
	/// </summary>
	protected virtual void SpawnBullet()
	{
		if (ammo_instance != null)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(ammo_instance);
			ammo_instance = null;
		}

		Vector3 stonePosition = leftHand.position;

		var ammo_prefab = DecideBulletPrefab();

		ammo_instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(ammo_prefab, stonePosition, ammo_prefab.transform.rotation, null);
		ammo_instance.transform.SetParent(leftHand);
		ammo_instance.transform.localScale = Vector3.one;
		ammo_instance.transform.localRotation = Quaternion.identity;

		if (elemental != null)
		{
			ExecuteEvents.Execute<IElemental>(
				ammo_instance,
				null,
				(x, y) =>
				{
					x.SetElement(elemental.GetElement());
				});
		}

		if (evolvable != null)
		{
			ExecuteEvents.Execute<IEvolvable>(
				ammo_instance,
				null,
				(x, y) =>
				{
					x.SetTier(evolvable.Tier);
				});
		}

		Rigidbody rb = ammo_instance.GetComponent<Rigidbody>();
		// Bomb ammo with a rigidbody is made kinematic and its collider is disabled while it sits
		// in the hand.
		if (rb != null && ExecuteEvents.CanHandleEvent<IBomb>(ammo_instance))
		{
			rb.isKinematic = true;
			ammo_instance.GetComponent<Collider>().enabled = false;
		}
		var r = ammo_instance.GetComponent<AutoRotate>();
		if (r != null)
		{
			r.enabled = false;
		}
	}

	/// <summary>
	/// The throw sound follows the element; for None the field named sfx_throw_normal is used.
	/// </summary>
	public virtual void ShootAmmo()
	{
		if (ammo_instance == null)
			return;

		// Only the clip for the attacker's element plays; if that clip is unset, no sound plays.
		if (m_Audio != null)
		{
			if (sfx_throw_normal != null && elemental.GetElement() == ElementType.None)
			{
				AudioManager.PlayAudio(m_Audio, sfx_throw_normal);
			}
			else if (sfx_throw_fire != null && elemental.GetElement() == ElementType.Fire)
			{
				AudioManager.PlayAudio(m_Audio, sfx_throw_fire);
			}
			else if (sfx_throw_ice != null && elemental.GetElement() == ElementType.Water)
			{
				AudioManager.PlayAudio(m_Audio, sfx_throw_ice);
			}
			else if (sfx_throw_shock != null && elemental.GetElement() == ElementType.Electricity)
			{
				AudioManager.PlayAudio(m_Audio, sfx_throw_shock);
			}
			else if (sfx_throw_nature != null && elemental.GetElement() == ElementType.Nature)
			{
				AudioManager.PlayAudio(m_Audio, sfx_throw_nature);
			}
		}

		if ((attackTarget != null) && (ammo_instance != null))
		{
			// Counts the ammo thrown since the last disable, which resets it to 0.
			attackAmount += 1;

			var r = ammo_instance.GetComponent<AutoRotate>();
			if (r != null)
			{
				r.enabled = true;
			}

			ammo_instance.transform.SetParent(null);

			IAmmo ammo = ammo_instance.GetComponent<IAmmo>();

			ammo.SetOwner(characterRef.GetClassInstance());
			ammo.SetAttackTarget(attackTarget);

			var r_circle = UnityEngine.Random.insideUnitCircle;

			var targetPos = Vector3.zero;
			// The aim point is 1.1 times the target's world y scale above its position, so a scale
			// of 2 puts it 2.2 up. For the ship stim a random -2..2 along world right is added,
			// and for other targets a fixed 0.2 along world forward.
			if (randomTargetPos && attackTarget == SingleInstance<BattleController>.Instance.ShipStim)
			{
				targetPos = attackTarget.transform.position + Vector3.up * 1.1f * attackTarget.transform.lossyScale.y + r_circle.x * Vector3.right * 2;
			}
			else
			{
				targetPos = attackTarget.transform.position + Vector3.up * 1.1f * attackTarget.transform.lossyScale.y + Vector3.forward * 0.2f;
			}
			ammo.MoveTo(targetPos, throwSpeed);
		}
		else if (ammo_instance != null)
		{
			// Without a target the ammo goes back to the pool instead of being thrown.
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(ammo_instance);
		}

		// Cleared in every case, so StopAttack and SpawnBullet never pool ammo that is already in
		// flight.
		ammo_instance = null;
	}

	/// <summary>
	/// isAttacking is cleared before StopAttack, so a finished throw doesn't count as an
	/// interruption and adds neither the quest count nor the extra delay.
	/// </summary>
	public override void OnAttackAnimHit()
	{
		ShootAmmo();
		isAttacking = false;
		isPlayingAttackAnim = false;
		StopAttack();
	}

	public virtual void OnRangedAttackPrepareAnimStart()
	{
		SpawnBullet();
	}

	/// <summary>
	/// Starts the countdown and spawns ammo if none is held. The effect is instantiated once and
	/// reused, with its particle lifetime set to the charge duration. Without ammo, isAttacking is
	/// cleared and the coroutine's wait ends at its next check.
	/// </summary>
	public virtual void OnRangedAttackChargeAnimStart()
	{
		chargingTimer = currentChargingDuration;
		if (ammo_instance == null)
			SpawnBullet();

		if (ammo_instance != null)
		{
			if (chargingFx == null && chargingPrefab != null)
			{
				chargingFx = Instantiate(chargingPrefab, chargeFxPosition, Quaternion.identity);
			}

			if (chargingFx != null && ammo_instance != null)
			{
				chargingFx.transform.position = chargeFxPosition;
				chargingFx.SetActive(true);
				chargingFx.GetComponent<ParticleSystem>().startLifetime = currentChargingDuration;
				chargingFx.GetComponent<ParticleSystem>().Play();

				if (m_Audio != null)
				{
					if (sfx_charging_normal != null && elemental.GetElement() == ElementType.None)
					{
						AudioManager.PlayAudio(m_Audio, sfx_charging_normal);
					}
					else if (sfx_charging_fire != null && elemental.GetElement() == ElementType.Fire)
					{
						AudioManager.PlayAudio(m_Audio, sfx_charging_fire);
					}
					else if (sfx_charging_ice != null && elemental.GetElement() == ElementType.Water)
					{
						AudioManager.PlayAudio(m_Audio, sfx_charging_ice);
					}
					else if (sfx_charging_shock != null && elemental.GetElement() == ElementType.Electricity)
					{
						AudioManager.PlayAudio(m_Audio, sfx_charging_shock);
					}
					else if (sfx_charging_nature != null && elemental.GetElement() == ElementType.Nature)
					{
						AudioManager.PlayAudio(m_Audio, sfx_charging_nature);
					}
				}
			}
		}
		else
		{
			isAttacking = false;
		}
	}

	/// <summary>
	/// faintable is read without a null check, so it must be present; the stimulation, crawl and
	/// spell components are optional.
	/// </summary>
	public override bool IsAttackable
	{
		get
		{
			return isActivated &&
					!isConfused &&
					isAttackable &&
					!SingleInstance<BattleController>.Instance.PauseZombieBehavior &&
					(!faintable.InFaint) &&
					(stimulatable == null || (stimulatable != null && !stimulatable.IsStimulated)) &&
					(crawl == null || (crawl != null && !crawl.isCrawling)) &&
					(spellCaster == null || !spellCaster.isCastingSpell);
		}
		set { base.IsAttackable = value; }
	}

	protected override bool InCoolDown
	{
		// With lastAttackTime 10 and an interval of 2 the cooldown lasts until time 12; after
		// SetActive lastAttackTime lies ahead, so the cooldown also holds then.
		get { return (Time.time - lastAttackTime < AttackInterval); }
	}

	/// <summary>
	/// Clearing the target stops a running attack and returns true. A valid target gets its closest
	/// approach point and becomes the move destination only when no path is being followed; an
	/// invalid one is dropped and false is returned.
	/// </summary>
	public override bool SetAttackTarget(GameObject target)
	{
		base.SetAttackTarget(target);

		if (target == null && isAttacking)
		{
			StopAttack();
		}

		if (target != null && IsTargetAttackable(target))
		{
			closetPointAroundTarget = GetClosetPositionNearTarget(target);

			if (pathMovable == null || pathMovable.CurrentPath == null)
				movable.SetDestination(target.transform);
			return true;
		}
		else if (target == null)
			return true;

		attackTarget = null;
		return false;
	}

	/// <summary>
	/// The quest count and the interrupt delay apply only if an attack was still running, so this
	/// check must come before isAttacking is cleared.
	/// </summary>
	public override void StopAttack()
	{
		if (chargingFx != null)
		{
			chargingFx.GetComponent<ParticleSystem>().Stop();
			chargingFx.GetComponent<ParticleSystem>().Clear();
			chargingFx.SetActive(false);
		}

		if (ammo_instance != null)
		{
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(ammo_instance);
			ammo_instance = null;
		}

		chargingTimer = 0;
		if (isAttacking)
		{
			Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.KillAnimationThrowing);
			lastAttackTime += attackDelayWhenInterrupt;
		}

		if (animLogic != null)
		{
			animLogic.CheckAndStopAttackAnim();
		}

		isAttacking = false;
		isPlayingAttackAnim = false;
	}

	/// <summary>
	/// Sets the modifier to a 0.2 linear multiplication and adds it after the base handling;
	/// OnCharmFinished removes the same field's modifier.
	/// </summary>
	public override void OnCharmStart()
	{
		charm_chargingDurationModifier.value = 0.2f;
		charm_chargingDurationModifier.algorithmType = AttributeModifierAlgorithmType.LinearMultiplication;

		base.OnCharmStart();
		chargingDuration.AddModifier(charm_chargingDurationModifier);
	}

	public override void OnCharmFinished()
	{
		base.OnCharmFinished();
		chargingDuration.RemoveModifier(charm_chargingDurationModifier);
	}
}
