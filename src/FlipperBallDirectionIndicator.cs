/*
 * Shows a particle arrow on a player ball that rests inside this flipper's trigger, aimed along
 * the direction the flipper would kick it. The trigger callbacks record or drop the ball in
 * ballInTouch and isTouchingBall. FixedUpdate moves and turns the effect once a short delay after
 * lastUpdateTime has passed. On the effect's first activation it plays a slide sound and raises
 * OnBallDirectionIndicatorEffective. Battle begin and end events switch the initialized flag,
 * Update pauses the indicator during cinematics, and any flipper hit hides the effect and restarts
 * the delay.
 */
using System;
using UnityEngine;

public class FlipperBallDirectionIndicator : MonoBehaviour {
	public int maxLineSegmentNum = 20;
	public float maxDistance = 40;
	public float segmentDistance = 2;
	public float updateBallDirectioInterval = 0.1f;
	public float maxRotateAngleDelta = 2;
	public float indicatorSmoothTime = 0.1f;
	public float indicatorMaxSmoothSpeed = 16 * 60;

	public Transform kickAnchor;

	public LayerMask ballIndicatorBlockLayer;

	private bool initialized;

	public ParticleSystem indicatorFX;
	private bool isTouchingBall = false;
	private float lastUpdateTime = 0;

	private FlipperPhysicalLogic flipperPhysicLogic;


	private PinballGameLogic ballInTouch;
	private Vector3 direction;
	private Vector3 indicatorPosition;
	/// <summary>
	/// Carries the indicator's ground position and kick direction, and is raised only when the
	/// effect turns on, not on every later reposition.
	/// </summary>
	public static event Action<Vector3, Vector3> OnBallDirectionIndicatorEffective;

	private void Awake() {
		flipperPhysicLogic = GetComponentInParent<FlipperPhysicalLogic>();

	}

	void OnEnable() {
		BattleController.OnBattleBegan += BattleController_OnBattleBegan;
		BattleController.OnBattleOver += BattleController_OnBattleOver;
		FlipperPhysicalLogic.OnFlipperHitBall += FlipperPhysicalLogic_OnFlipperHitBall;
		Unpause();
	}

	void OnDisable() {
		BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
		BattleController.OnBattleOver -= BattleController_OnBattleOver;
		FlipperPhysicalLogic.OnFlipperHitBall -= FlipperPhysicalLogic_OnFlipperHitBall;
		ballInTouch = null;
		isTouchingBall = false;
		ClearIndicator();
	}


	private void FlipperPhysicalLogic_OnFlipperHitBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot) {
		// Pushes the timestamp into the future, so the effect cannot come back for 0.5 s plus the
		// update interval. For example, a hit at t=10 gives 10.5, and with an interval of 0.1 the
		// arrow may show again after t=10.6. The subscription is static and the sender is not
		// checked, so a hit by any flipper does this.
		lastUpdateTime = Time.time + 0.5f;
		if (indicatorFX != null) {
			indicatorFX.Clear();
			indicatorFX.gameObject.SetActive(false);
		}
	}

	private void BattleController_OnBattleBegan() {
		initialized = true;
		// Turning the component off runs OnDisable, which unsubscribes from these battle events
		// and clears the effect.
		if (SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite) {
			enabled = false;
		}
	}

	private void BattleController_OnBattleOver(int arg1, bool arg2) {
		initialized = false;
		Pause();
		ClearIndicator();
	}

	void Start() {
		if (indicatorFX != null) {
			indicatorFX.gameObject.SetActive(false);
		}
	}

	// Update is called once per frame
	void Update() {
		if (!initialized) {
			return;
		}

		// Pause and Unpause run only on a change of cinematic state, so Pause's clearing of the
		// effect is not repeated every frame.
		if (SingleInstance<BattleController>.Instance.InCinematic) {
			if (!isPaused) {
				Pause();
			}
			return;
		} else {
			if (isPaused) {
				Unpause();
			}
		}


	}


	private void FixedUpdate() {
		if (flipperPhysicLogic == null) {
			return;
		}
		if (isPaused) {
			return;
		}
		if (isTouchingBall && ballInTouch != null) {
			// A ball that is switched off while inside the trigger is dropped here, so the effect
			// does not stay on an inactive object.
			if (!ballInTouch.gameObject.activeSelf) {
				isTouchingBall = false;
				ballInTouch = null;
				if (indicatorFX != null) {
					indicatorFX.Clear();
					indicatorFX.gameObject.SetActive(false);
				}
				return;
			}
			// lastUpdateTime is not advanced in this branch, so once the delay has passed the
			// effect is updated on every physics step. For example, a ball entering at t=5 is
			// first shown after t=5.1.
			if (Time.time - lastUpdateTime > updateBallDirectioInterval) {
				Rigidbody ballRB = ballInTouch.GetComponent<Rigidbody>();
				direction = FlipperPhysicalLogic.GetKickDirection(kickAnchor.position, ballInTouch.transform.position);

				indicatorPosition = ballRB.position;
				// The height is fixed, so the effect lies at the same level whatever the ball's
				// height.
				indicatorPosition.y = 0.2f;

				indicatorFX.transform.position = indicatorPosition;

				Quaternion heading = Quaternion.LookRotation(direction);
				indicatorFX.transform.rotation = heading;
				// The sound and the event fire only on the step that switches the effect on, while
				// later steps only move and turn it.
				if (indicatorFX != null && !indicatorFX.gameObject.activeSelf) {
					indicatorFX.gameObject.SetActive(true);
					indicatorFX.Clear();
					indicatorFX.Play();
					AudioManager.PlayAudio(flipperPhysicLogic.s_Audio, flipperPhysicLogic.sfx_flipperSlide);
					//register flipper Slide
					OnBallDirectionIndicatorEffective?.Invoke(indicatorPosition, direction);
				}
			}

		}
	}

	public bool IsPaused { get { return isPaused; } }

	private bool isPaused = false;
	/// <summary>
	/// While paused, FixedUpdate and OnTriggerEnter do nothing, so a ball cannot be picked up again
	/// until Unpause runs.
	/// </summary>
	public void Pause() {
		isPaused = true;
		ClearIndicator();
	}

	public void Unpause() {
		isPaused = false;
	}

	public void ClearIndicator() {
		if (indicatorFX != null) {
			indicatorFX.Clear();
			indicatorFX.Stop();
			indicatorFX.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Casts one ray and fills segments only when it hits, so the array is left unchanged on a
	/// miss. The array needs at least maxLineSegmentNum entries. Points step segmentDistance apart,
	/// and the path turns to the bounce direction at the first point within segmentDistance of the
	/// hit. For example, with a step of 2 and a hit 5 away, the points lie at 2 and 4, then turn at
	/// 4.
	/// </summary>
	private void CalculateBallDirectoinIndicator(ref Vector3[] segments, Vector3 startPoint, Vector3 direction, LayerMask layer) {
		RaycastHit hit;

		bool hitTest = false;
		bool reflectPath = false;
		Vector3 point = startPoint;
		Vector3 newDir = direction;
		hitTest = Physics.Raycast(startPoint, direction, out hit, maxDistance, layer);
		if (hitTest) {
			newDir = NormalBounceLogic.CalculateReflectionDirection(startPoint, hit.point, hit.collider.transform, NormalBounceLogic.BounceSurfaceType.Bumper);
		}
		for (int i = 0; i < maxLineSegmentNum; i++) {
			if (hitTest) {
				if (!reflectPath && Vector3.Distance(point, hit.point) <= segmentDistance) {
					reflectPath = true;
					direction = newDir;
				}
				point += direction * segmentDistance;
				segments[i] = point;

			}
		}
	}

	void OnTriggerEnter(Collider other) {
		if (!SingleInstance<BattleController>.Instance.enablePinballDirectionIndicator) {
			return;
		}
		if (isPaused) {
			return;
		}
		// Only an original ball, not a clone, that is on the ground is taken. Its entry time
		// starts the delay before the first display.
		if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.ballLayer) && other.gameObject.CompareTag(GlobalSettings.tag_player)) {
			PinballGameLogic curBallGameLogic = other.GetComponent<PinballGameLogic>();
			if (curBallGameLogic == null || curBallGameLogic.IsClone) {
				return;
			}
			if (!other.GetComponent<PinballPhysicalLogic>().IsOnGround) {
				return;
			}
			ballInTouch = curBallGameLogic;
			isTouchingBall = true;
			lastUpdateTime = Time.time;
		}
	}

	void OnTriggerExit(Collider other) {
		if (!SingleInstance<BattleController>.Instance.enablePinballDirectionIndicator) {
			return;
		}
		// Leaving the trigger ignores the pause and ground checks, so a ball always stops being
		// tracked when it exits.
		if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.ballLayer) && other.gameObject.CompareTag(GlobalSettings.tag_player)) {
			PinballGameLogic curBallGameLogic = other.GetComponent<PinballGameLogic>();
			if (curBallGameLogic == null || curBallGameLogic.IsClone) {
				return;
			}
			ballInTouch = null;
			isTouchingBall = false;
			if (indicatorFX != null) {
				indicatorFX.Clear();
				indicatorFX.Stop();
				indicatorFX.gameObject.SetActive(false);
			}
		}
	}
}
