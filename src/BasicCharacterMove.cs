/*
 * Moves a character each frame by picking one of three coroutines: follow the current path, head
 * straight to a destination, or wander. Update starts one only while isMoving is false, and each
 * coroutine sets isMoving, loops until its own condition fails, then clears it, so Update starts
 * the right one on a later frame. The ObstacleDetector component added in Awake fills
 * obstacleAhead. Melee movers turn damageable obstacles into attack targets, and the others turn
 * away through LocalAvoidance. Every half second Update also looks up the character's stage
 * coordinate and sends death events when that point has killEnemy mode.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class BasicCharacterMove : AbstractCharacterMove {
	
	public virtual bool IsMoving { get { return isMoving; } }

	public bool doAttackObstacle = true;

	protected float avoidanceRotTimer = 0f;
	protected RaycastHit avoidanceHit;
	protected Rigidbody m_Rigidbody;
	protected float faceToTargetTimer = 0f;
	protected bool facedToTarget = false;
	protected bool isMoving = false;

	protected ObstacleDetector obstacleDetector;

	public float faceToTargetInterval = 1f;
	public float faceToTargetInterval_path = 0.2f;

	[Header("Path")]
	public float reachDestinationDistance = 1f;
	[Header("Local Avoidance")]
	public bool doLocalAvoidance = true;
	public float avoidanceRotSpeedMultipier = 2f;
	public float avoidanceRotTime = 0.3f;
	public float avoidanceRayLength = 0.5f;
	protected int avoidanceRotDirection = 1;
	[Header("Wander")]
	public float wanderMoveSpeedMultiplier = 0.3f;


	protected CustomAttribute attribute_MovementSpeed;
	/// <summary>
	/// Cached on first success; while the class instance is null this returns null and tries again
	/// on the next read.
	/// </summary>
	public CustomAttribute Attribute_MovementSpeed {
		get {
			if (attribute_MovementSpeed == null) {
				if (characterRef.GetClassInstance () != null) {
					attribute_MovementSpeed = characterRef.GetClassInstance().GetAttribute(CharacterAttributeName.MovementSpeed);
				} else {
					attribute_MovementSpeed = null;
				}
			}
			return attribute_MovementSpeed;
		}
	}
	/// <summary>
	/// Written by every Move call and read by CurrentMovementSpeed; SetActive puts it back to 1.
	/// </summary>
	protected float movementSpeedMultiplier = 1f;


	protected IFaintable faintable;
	protected IStimulatable stimulatable;
	protected ICrawl crawl;
	protected ISpellCaster spellCaster;
	protected IAttackable attackComponent;




	public override void SetActive (bool active)
	{
		base.SetActive (active);
		movementSpeedMultiplier = 1f;
	}

	protected override void Awake ()
	{
		base.Awake ();
		m_Rigidbody = GetComponent<Rigidbody> ();
		attackComponent = GetComponent<IAttackable> ();
		faintable = GetComponent<IFaintable> ();
		stimulatable = GetComponent<IStimulatable> ();
		crawl = GetComponent<ICrawl> ();
		spellCaster = GetComponent<ISpellCaster> ();
		characterAnim = GetComponent<CharacterAnim> ();

		// Added disabled; Update enables it only while the character may move and doLocalAvoidance
		// is set.
		if (obstacleDetector == null)
		{
			obstacleDetector = gameObject.AddComponent<ObstacleDetector>();
			obstacleDetector.enabled = false;
		}


		// Stores the starting IsAttackable value so SetPath can restore it when a path that
		// disabled attacks is cleared.
		AbstracterCharacterAttackable abstractCharAttackable = GetComponent<AbstracterCharacterAttackable>();
		if (abstractCharAttackable != null) {
			initAttackable = GetComponent<AbstracterCharacterAttackable>().isAttackable;
		}


		if (attackComponent != null) {
			// Only a BasicCharacterMeleeAttack counts as melee, and only melee movers retarget
			// obstacles they bump into.
			if (attackComponent is BasicCharacterMeleeAttack) {
				isMelee = true;
			} 
		}
	}

	protected bool initAttackable = true;

	protected CharacterAnim characterAnim;


	protected override void OnEnable ()
	{
		base.OnEnable ();
		obstacleDetector.enabled = false;
	}

	protected override void OnDisable ()
	{
		base.OnDisable ();
		// Any running coroutine loop that checks isMoving ends, and Update can start a fresh one
		// later.
		isMoving = false;
		facedToTarget = false;
	}

	protected float lastUpdateCoordinateTime = 0f;
	protected const float checkCoordinateInterval = 0.5f;

	protected bool isMelee = false;

	void Update()
	{
		if (!isActivated) {
			isMoving = false;
			obstacleDetector.enabled = false;
			return;
		}

		// Coordinate lookup is throttled to once per checkCoordinateInterval (0.5 s) rather than
		// every frame.
		if (Time.time - lastUpdateCoordinateTime > checkCoordinateInterval) {
			if (SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea != null) {
				SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea.GetCoordinatePointOfWorldPosition (transform.position, out coordinate);
			}
			lastUpdateCoordinateTime = Time.time;
			StageArea stageArea = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea;
			if (stageArea != null) {
				StageCoordinatePoint sp = stageArea.GetCoordinatePoint (coordinate);
				if (sp != null && sp.HasMode (StageModeMask.killEnemy)) {
					// Invulnerability is cleared before the death event is sent, and the return
					// skips movement for this frame.
					ExecuteEvents.Execute<IInvulnerable>(gameObject, null , (x, y) => x.ExitInvulnerable() );
					ExecuteEvents.Execute<IDeath>(gameObject, null , (x, y) => x.OnDeath(0, true) );
					return;
				}
			}
		}

		// faintable, stimulatable, crawl and attackComponent are read without null checks, so the
		// object must carry them; spellCaster is optional. With no path, a target already in
		// attack range also stops movement; while a path is set, the character keeps walking it.
		if (!IsMovable || faintable.InFaint || stimulatable.IsStimulated || SingleInstance<BattleController>.Instance.PauseZombieBehavior || crawl.isCrawling || (spellCaster != null && spellCaster.isCastingSpell) || attackComponent.IsAttacking || (currentPath == null && attackComponent.AttackTarget != null && attackComponent.IsTargetWithinAttackRange)) {
			isMoving = false;
			obstacleDetector.enabled = false;
			return;
		}

		if (doLocalAvoidance) {
			if (!obstacleDetector.enabled) {
				obstacleDetector.enabled = true;
			}
		}

		// A path takes priority over a bare destination, and wandering is the fallback. The
		// isMoving check keeps coroutines from stacking.
		if (currentPath != null) {
			if (!isMoving) {
				StartCoroutine (MoveAlongPathCoroutine ());
			}
		} else if (hasDestination) {
			if (!isMoving) {
				StartCoroutine (MoveCoroutine ());
			}
		} else {
			if (!isMoving) {
				StartCoroutine (WanderCoroutine ());
			}
		}

	}

	/// <summary>
	/// The sign of the dot product between the vector from HorizontalNormalVecotr and the direction
	/// to the obstacle tells which side of the destination line the obstacle is on. A non-negative
	/// value picks -1 and a negative value picks 1. With no obstacle the direction is random.
	/// </summary>
	protected virtual void CalculateLocalAvoidanceDirection()
	{
		if (obstacleDetector.obstacleAhead != null) {
			Vector3 toDestination = destination - transform.position;
			toDestination.y = 0f;
			Vector3 toObstacle = obstacleDetector.obstacleAhead.transform.position - transform.position;
			toObstacle.y = 0f;
			Vector3 normal = toDestination.HorizontalNormalVecotr (1);
			float angle = Vector3.Dot (normal, toObstacle);
			if (angle >= 0f) {
				avoidanceRotDirection = -1;
			} else {
				avoidanceRotDirection = 1;
			}
		} else {
			avoidanceRotDirection = Random.Range (0, 2) == 0 ? 1 : -1;
		}
	}

	/// <summary>
	/// Alternates two phases. While the timer runs, the character turns in place. When it expires,
	/// the timer is reset and a forward ray is cast. A clear ray resets facing, picks a new turn
	/// direction and clears obstacleAhead so walking resumes; a blocked ray starts another turn
	/// phase. For example, with avoidanceRotTime 0.3, multiplier 2 and currentRotationSpeed 90,
	/// each phase turns 54 degrees.
	/// </summary>
	protected void LocalAvoidance()
	{
		if (avoidanceRotTimer > 0f) {
			avoidanceRotTimer -= Time.deltaTime;
			transform.Rotate (Vector3.up * Time.deltaTime * currentRotationSpeed * avoidanceRotSpeedMultipier * avoidanceRotDirection);
		} else {
			avoidanceRotTimer = avoidanceRotTime;
			// colliderRadius is added so the ray reaches past the body's edge: 0.5 plus a radius
			// of 0.4 gives 0.9.
			if (!Physics.Raycast (transform.position + Vector3.up * 0.2f, transform.forward, out avoidanceHit, avoidanceRayLength + colliderRadius, UnwalkableLayer)) {
				faceToTargetTimer = faceToTargetInterval;
				facedToTarget = true;
				CalculateLocalAvoidanceDirection ();
				obstacleDetector.obstacleAhead = null;
			}
		}

	}

	public override void SetPath (CustomPath path)
	{
		// The old path is read before currentPath is overwritten below. Attack is restored only if
		// that path disabled it and this is a ranged attacker.
		if (path == null) {
			hasDestination = false;
			if (currentPath != null && currentPath.disableAttack && attackComponent is BasicCharacterRangeAttack) {
				ExecuteEvents.Execute<IAttackable>(gameObject, null , (x, y) => x.IsAttackable = initAttackable );
			}
		} else {
			if (path.disableAttack && attackComponent != null && attackComponent is BasicCharacterRangeAttack) {
				ExecuteEvents.Execute<IAttackable>(gameObject, null , (x, y) => x.IsAttackable = false );
			}
		}

		currentPath = path;
	}

	protected virtual IEnumerator MoveAlongPathCoroutine()
	{
		if (isMoving) yield break;
		isMoving = true;

		// An out-of-range index wraps to point 0, which must exist because point.position is read
		// next.
		Transform point = currentPath.GetCurrentPoint (CurrentPathPointIndex);
		if (point == null) {
			CurrentPathPointIndex = 0;
			point = currentPath.GetCurrentPoint (CurrentPathPointIndex);
		}
		SetDestination (point.position);

		characterAnim.OnAnimWalk (WalkAnimWay.normal);

		while (isMoving && currentPath != null && hasDestination) {
			// For example, with override enabled, overrideReachPathPointDistance 0.5 and
			// overrideReachFinalPathPointDistance 0.2, intermediate points count as reached within
			// 0.5 and the last within 0.2. The final override is skipped when the override
			// distance is 0.05 or less.
			float curReachDestinationDistance = reachDestinationDistance;
			bool overrideReachPathPoint = CurrentPath.doOverrideReachPathPointDistance;
			if (overrideReachPathPoint) {
				curReachDestinationDistance = CurrentPath.overrideReachPathPointDistance;
			}
			if (CurrentPath.IsLastPoint (CurrentPathPointIndex) && curReachDestinationDistance > 0.05f) {
				if (overrideReachPathPoint) {
					curReachDestinationDistance = CurrentPath.overrideReachFinalPathPointDistance;
				}
			}

			// Compares squared values to avoid a square root: 0.5 becomes 0.25.
			if (SquaredDistanceToDestination < curReachDestinationDistance * curReachDestinationDistance) {
				// The path ends here: chase the attack target if there is one, otherwise stop.
				// currentPath is now null, so the loop exits.
				if (CurrentPath.IsLastPoint (CurrentPathPointIndex) && !PatrolAlongPath) {
					SetPath (null);


					if (attackComponent != null && attackComponent.AttackTarget != null) {
						SetDestination (attackComponent.AttackTarget.transform.position);
					} else {
						ClearDestination ();
					}

		
					CurrentPathPointIndex = 0;
				} else {
					int index = CurrentPathPointIndex;
					// GetNextPoint advances the index through ref; a null point ends the path.
					Transform p = CurrentPath.GetNextPoint (ref index, PatrolAlongPath);
					CurrentPathPointIndex = index;
					if (p != null) {
						SetDestination (p.position);
					} else {
						SetPath (null);
					}
				}
			}

			// Don't steer toward the path while the obstacle ahead is the current attack target.
			// The character still moves forward every frame, and this loop never calls
			// LocalAvoidance.
			if (obstacleDetector.obstacleAhead == null || attackComponent == null || obstacleDetector.obstacleAhead != attackComponent.AttackTarget) {
				RotateTo (destination, 1f);
			}
			Move (transform.forward);

			if (obstacleDetector.obstacleAhead != null) {
				if (attackComponent != null) {
					if (isMelee) {
						DamagableLogic dl = obstacleDetector.obstacleAhead.GetComponent<DamagableLogic> ();
						if (dl != null) {
							// Only a damageable, living obstacle that zombies can hurt becomes the
							// target. Clearing obstacleAhead keeps it from being handled again
							// next frame.
							if (dl.isDamagable && !dl.IsDead && dl.canBeDamagedByZombies) {
								attackComponent.SetAttackTarget (obstacleDetector.obstacleAhead);
								obstacleDetector.obstacleAhead = null;
							}
						}
					}

				}
			}


			yield return null;
		}
		isMoving = false;
	}

	protected virtual IEnumerator MoveCoroutine()
	{
		if (isMoving) yield break;
		isMoving = true;

		characterAnim.OnAnimWalk (WalkAnimWay.normal);

		// facedToTarget starts false and the timer starts full. The character stands for
		// faceToTargetInterval, then rotates each frame until RotateTo reports facing. After that
		// it walks and re-aims every interval.
		facedToTarget = false;
		faceToTargetTimer = faceToTargetInterval;
		float currentMovementSpeed = CurrentMovementSpeed;

		while (isMoving && hasDestination && currentPath == null) {
			if (obstacleDetector.obstacleAhead == null) {
				if (faceToTargetTimer > 0f) {
					faceToTargetTimer -= Time.deltaTime;
				} else {
					// Speed is sampled once at the start and used as the turn rate, with a floor
					// of 1.
					facedToTarget = RotateTo (destination, Mathf.Max (currentMovementSpeed, 1f));
					if (facedToTarget) {
						faceToTargetTimer = faceToTargetInterval;
					}
				}
			}

			if (facedToTarget && obstacleDetector.obstacleAhead == null) {
				Move (transform.forward);
			}

			if (obstacleDetector.obstacleAhead != null) {
				if (doAttackObstacle) {
					if (attackComponent != null) {
						if (isMelee) {
							IDamagable dl = obstacleDetector.obstacleAhead.GetComponent<IDamagable> ();
							if (dl != null) {
								if (dl.IsDamagable && dl.IsDamagableToZombie) {
									attackComponent.SetAttackTarget (obstacleDetector.obstacleAhead);
									obstacleDetector.obstacleAhead = null;
								}
							}
						}
					}
				}
			}

			if (obstacleDetector.obstacleAhead != null) {
				LocalAvoidance ();
			}

			yield return null;
		}


		isMoving = false;
	}

	protected virtual IEnumerator WanderCoroutine()
	{
		if (isMoving) yield break;
		isMoving = true;
		characterAnim.OnAnimWalk (WalkAnimWay.normal);

		avoidanceRotDirection = Random.Range (0, 2) == 0 ? 1 : -1;

		float movementSpeed = CurrentMovementSpeed;
		Vector3 lookAtPos = Vector3.zero;
		do 
		{
			lookAtPos = Random.insideUnitCircle;
			lookAtPos += transform.position;
		} while (Vector3.Angle(lookAtPos - transform.position, Vector3.forward) < 40f);



		// Waits until the turn finishes or isMoving is cleared elsewhere, then exits early in the
		// second case.
		yield return new WaitUntil(()=>!isMoving || RotateTo (lookAtPos, movementSpeed));
		if (!isMoving) yield break;

		while (isMoving && !hasDestination) {
			// Probes 4 units ahead. If that point leaves MainZone or an obstacle is ahead, the
			// character turns instead, so wanderers stay inside the zone. The loop ends once a
			// destination is set.
			Vector3 estimatedNextPosition = transform.forward * 4f + transform.position;
			if (obstacleDetector.obstacleAhead == null && Rect2D.ContainsPosition (SingleInstance<BattleController> .Instance.CurrentStage.MainZone, estimatedNextPosition)) {
				Move (transform.forward);
			} else {
				LocalAvoidance ();
			}
			yield return null;
		}
		isMoving = false;
	}


	#region implemented abstract members of AbstractCharacterMove


	public override float CurrentMovementSpeed { 
		get {
			if (Attribute_MovementSpeed != null) {
				// The attribute is capped at 6, then scaled by the multiplier and capped at 12.
				// For example, attribute 8 with multiplier 3 gives min(8, 6) = 6, then 6 × 3 = 18,
				// capped to 12.
				currentMoveSpeed = Mathf.Min (Attribute_MovementSpeed.CurrentValue, 6f);
			}
			currentMoveSpeed = Mathf.Min(currentMoveSpeed * movementSpeedMultiplier, 12f);
			return currentMoveSpeed; 
		}

	}

	public override void SetDestination (Vector3 _destination)
	{
		hasDestination = true;
		destination = _destination;
	}

	public override void SetDestination (Transform _transform)
	{
		// A null transform clears the destination. Otherwise the nearest point on its collider is
		// the goal, so the character stops at the surface rather than the centre.
		hasDestination = _transform != null;
		if (hasDestination) {
			destination = GetClosetPositionNearTarget (_transform);
		}
	}

	public override void ClearDestination ()
	{
		hasDestination = false;
	}

	protected override Vector3 GetClosetPositionNearTarget (Transform _transform)
	{
		if (_transform != null) {
			Collider col = _transform.GetComponent<Collider> ();
			if (col != null) {
				return CustomPhysics.GetClosetPointOnCollider (col, transform.position);
			} else {
				return _transform.position;
			} 
		} else {
			return _transform.position;
		}
	}

	public override void Move (Vector3 direction, float movespeedMultiplier = 1f)
	{
		// The multiplier is stored first so CurrentMovementSpeed uses it. Each frame covers speed
		// × deltaTime, for example 4 × 0.02 = 0.08 units.
		movementSpeedMultiplier = movespeedMultiplier;

		// A non-kinematic body moves through MovePosition so physics sees the motion; otherwise
		// the transform is translated in world space.
		if (m_Rigidbody != null && !m_Rigidbody.isKinematic) {
			m_Rigidbody.MovePosition (transform.position + direction * CurrentMovementSpeed * Time.deltaTime);
		} else {
			transform.Translate (direction * CurrentMovementSpeed * Time.deltaTime, Space.World);
		}
	}

	public override void SetRandomPositionAsDestination ()
	{
		// Deterministic offset: (3, y, 2) becomes (13, 0, 7), then mirrors to (-13, 0, 7) because
		// x ≥ 0, and is finally clamped into MainZone.
		Vector3 position = new Vector3 (10f + transform.position.x, 0f, transform.position.z + 5f);
		if (transform.position.x >= 0f) {
			position.x = position.x * -1f;
		}
		Rect2D.ClampVector3 (ref position, SingleInstance<BattleController> .Instance.CurrentStage.MainZone, 1f);
		SetDestination (position);
	}

	#endregion
}
