/*
 * Moves a zombie along a path, toward a destination or by wandering, and lets higher-tier zombies
 * leap over low obstacles. Each frame, Update decides whether movement may run. If it may not,
 * Update stops movement and ends any jump; if it may, Update starts a movement coroutine when none
 * is running. Those coroutines call CanJump and start JumpCoroutine. A jump follows a Bezier arc
 * for its first half, then hands off to gravity and a forward push, and ends on timeout, when
 * Update stops it, or when the fall-on-ground callback fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

public class JumpableCharacterMove : BasicCharacterMove
{
	public bool IsJumpingLastSecond {
		get {
			// && binds tighter than ||, so this is true while a jump is unfinished, or when one
			// started within 200 frames and ended within 5 seconds.
			return lastFinishJumpFrame < lastStartJumpFrame || Time.frameCount - lastStartJumpFrame < 200 && Time.time - lastFinishJumpFrame < 5f;
		}
	}

	protected override void OnDisable ()
	{
		base.OnDisable ();
		// Restores gravity and clears the frame markers so a re-enabled character is not seen as
		// jumping.
		this.m_Rigidbody.useGravity = true;
		lastStartJumpFrame = 0;
		lastFinishJumpFrame = 0;
	}

	[Header ("Jump")]
	public float estimatedDistance = 1f;

	public LayerMask jumpableLayer;
	public float jumpSpeed = 60f;
	public float jumpTime = 1.4f;
	public float jumpHeight = 3f;
	public float jumpDistance = 4f;
	public GameObject landingFx;
	public GameObject takeoffFx;
	private bool isJumping = false;
	private int lastStartJumpFrame = 0;
	private int lastFinishJumpFrame = 0;
	private GameObject landingFxGO;
	private bool addedForwardForce = false;
	private float jumpTimer = 0f;
	private Vector3 startJumpPoint;
	private Vector3 endJumpPoint;
	private Vector3 midJumpPoint;
	private Vector3 nextJumpPoint;
	private ZombieLogic zombieLogic;
	private IEvolvable evolvable;
	#region implemented abstract members of BasicCharacterMove

	protected override void Awake ()
	{
		base.Awake ();
		evolvable = GetComponent<IEvolvable> ();
		this.zombieLogic = GetComponent<ZombieLogic> ();
	}

	void Update ()
	{
		if (!isActivated) {
			this.isMoving = false;
			this.obstacleDetector.enabled = false;
			if (this.isJumping) {
				this.isJumping = false;
				this.lastFinishJumpFrame = Time.frameCount;
			}
			return;
		}
		// Every half second the cached coordinate is refreshed; standing on a killEnemy cell kills
		// the zombie, with invulnerability lifted before the death event is sent.
		if (Time.time - lastUpdateCoordinateTime > 0.5f) {
			if (SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea != null) {
				SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea.GetCoordinatePointOfWorldPosition (this.transform.position, out this.coordinate);
			}
			this.lastUpdateCoordinateTime = Time.time;
			var area = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea;
			if (area != null) {
				var point = area.GetCoordinatePoint (this.coordinate);
				if (point != null && point.HasMode (StageModeMask.killEnemy)) {
					ExecuteEvents.Execute<IInvulnerable> (this.gameObject, null, (x, y) => x.ExitInvulnerable ());
					ExecuteEvents.Execute<IDeath> (this.gameObject, null, (x, y) => x.OnDeath ());
					return;
				}

			}
		}
		// Any of these blocking states stops movement and ends a jump; setting isJumping to false
		// makes JumpCoroutine's loop exit on its next frame.
		if (!IsMovable || this.faintable.InFaint || this.stimulatable.IsStimulated || SingleInstance<BattleController>.Instance.PauseZombieBehavior
		    || this.crawl.isCrawling || (this.spellCaster != null && this.spellCaster.isCastingSpell) || this.attackComponent.IsAttacking || this.attackComponent.IsTargetWithinAttackRange) {
			this.isMoving = false;
			this.obstacleDetector.enabled = false;
			if (this.isJumping) {
				this.isJumping = false;
				this.lastFinishJumpFrame = Time.frameCount;
			}
			return;
		}

		if (isJumping) {
			obstacleDetector.enabled = false;
		} else {
			obstacleDetector.enabled = true;
		}
		// The isMoving guard keeps one movement coroutine running at a time; a path takes priority
		// over a plain destination, and wandering is the fallback.
		if (currentPath != null) {
			if (!isMoving) {
				StartCoroutine (MoveAlongPathCoroutine ());
			}
		} else if (hasDestination) {
			if (!isMoving) {
				StartCoroutine (MoveCoroutine ());
			}
		} else if (!isMoving) {
			StartCoroutine (WanderCoroutine ());
		}
	}

	protected override IEnumerator MoveAlongPathCoroutine ()
	{
		if (this.isMoving) {
			yield break;
		}
		this.isMoving = true;
		Transform point = currentPath.GetCurrentPoint (CurrentPathPointIndex);
		// A missing point for the stored index sends the walk back to the path's first point.
		if (point == null) {
			CurrentPathPointIndex = 0;
			point = currentPath.GetCurrentPoint (CurrentPathPointIndex);
		}
		this.SetDestination (point.position);
		this.characterAnim.OnAnimWalk (WalkAnimWay.normal);
		var lastCheckDistanceToShipTime = Time.time;

		while (isMoving && currentPath != null && hasDestination) {
			float curReachDestinationDistance = reachDestinationDistance;
			bool overrideReachPathPoint = CurrentPath.doOverrideReachPathPointDistance;
			if (overrideReachPathPoint) {
				curReachDestinationDistance = CurrentPath.overrideReachPathPointDistance;
			}
			// On the last point, a path with overrides uses its separate final reach distance.
			if (CurrentPath.IsLastPoint (CurrentPathPointIndex) && curReachDestinationDistance > 0.05f) {
				if (overrideReachPathPoint) {
					curReachDestinationDistance = CurrentPath.overrideReachFinalPathPointDistance;
				}
			}
			if (this.isJumping) {
				yield return null;
			} else if (this.CanJump ()) {
				StartCoroutine (this.JumpCoroutine ());
				yield return null;
			}
			if (SquaredDistanceToDestination < curReachDestinationDistance * curReachDestinationDistance) {
				// Reaching the end of a path that is not patrolled drops the path and heads for
				// the attack target if there is one; otherwise GetNextPoint advances the index,
				// and a null next point drops the path.
				if (CurrentPath.IsLastPoint (CurrentPathPointIndex) && !PatrolAlongPath) {
					this.SetPath (null);
					if (this.attackComponent != null && attackComponent.AttackTarget != null) {
						this.SetDestination (this.attackComponent.AttackTarget.transform.position);
					} else {
						ClearDestination ();
					}
					CurrentPathPointIndex = 0;
				} else {
					int idx = this.CurrentPathPointIndex;
					Transform nextPoint = CurrentPath.GetNextPoint (ref idx, PatrolAlongPath);
					this.CurrentPathPointIndex = idx;
					if (nextPoint != null) {
						SetDestination (nextPoint.position);
					} else {
						this.SetPath (null);
					}
				}
			}
			// Turning is skipped when the obstacle ahead is the attack target, so the character
			// keeps its heading into it.
			if (this.obstacleDetector.obstacleAhead == null || this.attackComponent == null || this.obstacleDetector.obstacleAhead != attackComponent.AttackTarget) {
				this.RotateTo (destination);
			}
			this.Move (this.transform.forward);
			if (this.obstacleDetector.obstacleAhead != null && this.attackComponent != null) {
				DamagableLogic target = this.obstacleDetector.obstacleAhead.GetComponent<DamagableLogic> ();
				// A damagable obstacle becomes the attack target and is cleared from the detector
				// so it is handled only once.
				if (target != null && target.isDamagable && !target.IsDead && target.canBeDamagedByZombies) {
					this.attackComponent.SetAttackTarget (this.obstacleDetector.obstacleAhead);
					this.obstacleDetector.obstacleAhead = null;
				}
			}
			yield return null;
		}
		this.isMoving = false;
	}

	protected override IEnumerator MoveCoroutine ()
	{
		if (this.isMoving) {
			yield break;
		}
		this.isMoving = true;
		this.characterAnim.OnAnimWalk (WalkAnimWay.normal);
		this.facedToTarget = false;
		// Starting the timer at the full interval delays the first turn; no step is taken until
		// RotateTo reports that the character faces the destination.
		this.faceToTargetTimer = faceToTargetInterval;
		while (isMoving && hasDestination && currentPath == null) {
			if (isJumping) {
				yield return null;
			} else if (this.CanJump ()) {
				StartCoroutine (this.JumpCoroutine ());
				yield return null;
			}
			if (this.obstacleDetector.obstacleAhead == null) {
				if (this.faceToTargetTimer > 0f) {
					this.faceToTargetTimer -= Time.deltaTime;
				} else {
					this.facedToTarget = this.RotateTo (destination);
					if (this.facedToTarget) {
						this.faceToTargetTimer = faceToTargetInterval;
					}
				}
			}
			if (facedToTarget && this.obstacleDetector.obstacleAhead == null) {
				this.Move (this.transform.forward);
			}
			if (this.obstacleDetector.obstacleAhead != null) {
				IDamagable target = this.obstacleDetector.obstacleAhead.GetComponent<IDamagable> ();
				if (target != null && target.IsDamagable && target.IsDamagableToZombie) {
					this.attackComponent.SetAttackTarget (this.obstacleDetector.obstacleAhead);
					this.obstacleDetector.obstacleAhead = null;
				} else {
					this.LocalAvoidance ();
				}
			}
			yield return null;
		}
		isMoving = false;
	}
		

	protected bool CanJump ()
	{
		if (isJumping) {
			return false;
		}
		if (evolvable.Tier < 2) {
			return false;
		} else if (this.obstacleDetector.obstacleAhead == null || !CustomMethods.HasLayer (this.obstacleDetector.obstacleAhead, jumpableLayer.value)) {
			return false;
		} else if (this.obstacleDetector.obstacleAhead.CompareTag (GlobalSettings.tag_player)) {
			return false;
		} else if (this.obstacleDetector.GetComponent<IceWall> () != null) {
			return false; // incompatible condition for iceWall
		} else if (!Rect2D.ContainsPosition (SingleInstance<BattleController>.Instance.CurrentStage.MainZone, transform.position + transform.forward * this.estimatedDistance)) {
			return false;
		}else {
			var loc = this.transform.position;
			// Jumps are refused within 4 units short of the ship: with the ship at z 20, a zombie
			// at z 17 stays on the ground.
			if (loc.z > SingleInstance<BattleController>.Instance.ShipStim.transform.position.z - 4f) {
				// too close to ship;
				return false;
			} else {
				// Obstacles 3 units tall or more are too high, and a flattened forward ray from 3
				// units up that hits anything within 3 units means the way above is blocked.
				if (ObjectPhysicScale.GetGameObjectPhysicScale (this.obstacleDetector.obstacleAhead).y >= 3f) {
					return false;
				}
				var forward = this.transform.forward;
				forward.y = 0;
				if (Physics.Raycast (this.transform.position + Vector3.up * 3f, forward, 3f)) {
					return false;
				}
			}
		}

		return true;
	}

	protected IEnumerator JumpCoroutine ()
	{
		if (isJumping) {
			yield break;
		}
		// The landing callback unhooks itself when it fires.
		this.zombieLogic.delegateOnFallOnGround += dropOnGround;
		// Rotation is frozen on X and Z and gravity is off, so only the scripted arc places the
		// body.
		this.m_Rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
		this.m_Rigidbody.useGravity = false;
		this.isJumping = true;
		this.lastStartJumpFrame = Time.frameCount;
		if (takeoffFx != null) {
			SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (takeoffFx, transform.position, takeoffFx.transform.rotation);
		}
		ExecuteEvents.Execute<ZombieAnimLogic> (gameObject, null, (x, y) => x.OnAnimJump ());
		startJumpPoint = transform.position;
		Vector3 dir = transform.forward;
		endJumpPoint = transform.position + dir * jumpDistance;
		midJumpPoint = (startJumpPoint + endJumpPoint) / 2.0f + Vector3.up * jumpHeight;
		this.addedForwardForce = false;
		while (this.isJumping) {
			if (jumpTimer < jumpTime) {
				jumpTimer += Time.deltaTime;
				// time runs from 0 to 1 over jumpTime; with 1.4 seconds, the arc is scripted for
				// the first 0.7 seconds.
				float time = jumpTimer / jumpTime;
				if (time < 0.5f) {
					// The control point is jumpHeight above the midpoint, so at half time the body
					// is jumpHeight/2 up: 1.5 units with the default of 3.
					nextJumpPoint = BezierCurve.GetPoint (startJumpPoint, midJumpPoint, endJumpPoint, jumpTimer / jumpTime);
					m_Rigidbody.MovePosition (nextJumpPoint);
				} else {
					// From half time on, gravity and a single forward acceleration push carry the
					// descent; the flag adds the push only once per jump.
					if (!addedForwardForce) {
						m_Rigidbody.useGravity = true;
						addedForwardForce = true;
						m_Rigidbody.AddRelativeForce (Vector3.forward * jumpSpeed, ForceMode.Acceleration);
					}
				}
			} else {
				isJumping = false;
			}
			yield return null;
		}
		isJumping = false;
		jumpTimer = 0f;
		m_Rigidbody.useGravity = true;
		// Clearing the obstacle keeps the next movement step from reacting to the object just
		// jumped over.
		obstacleDetector.obstacleAhead = null;
		this.lastFinishJumpFrame = Time.frameCount;
	}

	void dropOnGround (GameObject zombie, CharacterPhysics physics)
	{
		this.zombieLogic.delegateOnFallOnGround -= dropOnGround;
		// Subtracting the current height puts the body at y 0, and only the yaw of the rotation is
		// kept.
		this.transform.position -= new Vector3 (0, this.transform.position.y, 0);
		this.transform.rotation = Quaternion.Euler (0f, this.transform.eulerAngles.y, 0f);
		this.zombieLogic.ConstraintRigidbody ();
		// The landing effect is spawned only while no earlier one is stored in landingFxGO.
		if (this.landingFx != null && this.landingFxGO == null) {
			this.landingFxGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (this.landingFx, transform.position, this.landingFx.transform.rotation);
		}
		isJumping = false;
	}
	#endregion
}
