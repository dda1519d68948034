/*
 * Drives one pinball flipper on a hinge joint. Update reads input and calls PressFlipper and
 * ReleaseFlipper, which set the joint motor, while the collision callbacks record the ball in
 * touch and LoseBall clears it. When a pressed flipper touches the ball within a short window,
 * Kickball applies a velocity change along the direction from the anchor to the ball, optionally
 * auto-aimed, and then forgets the ball. The partner flipper's press and kick times are read
 * directly. With the ball centred between both flippers, a press kicks straight back if the
 * partner is held, or waits briefly in DelayFlipper for it.
 */
using UnityEngine;
using System.Collections;

public class FlipperPhysicalLogic : MonoBehaviour, IActive
{
	public static float _lastKickBallTime = 0;
	public delegate void FlipperPhysicEvent(FlipperPhysicalLogic sender, ShipItemSlot slot);
	public delegate void FlipperPhysicEventWithBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot);

	/// <summary>
	/// Side this flipper answers to. PressFlipper and ReleaseFlipper compare it with the requested
	/// side, swapped when inverted is true, and Start picks -1 as the motor direction for left.
	/// </summary>
	public ShipItemSlot slot;
	/// <summary>
	/// Other flipper, whose private press and kick times are read directly. Without it, Awake turns
	/// midline kicks off and IsBallAtCenter is always false.
	/// </summary>
	public FlipperPhysicalLogic partnerFlipper;
	private FlipperHitterLogic flipperHitterLogic;
	private FlipperBallDirectionIndicator dirIndicator;
	public float restPosition = 0; //The resting position position of the flipper 


	private bool isActive = false;
	private bool isPressing = false;
	/// <summary>
	/// True while DelayFlipper waits for the partner; CanKickBall refuses to kick during that wait.
	/// </summary>
	private bool isWaitPartnerTimeOut = false;
	private Coroutine cooperateCoroutine;
	
	/// <summary>
	/// The partner reads this too, so a kick by either flipper blocks both flippers for
	/// minKickBallInterval.
	/// </summary>
	private float lastKickBallTime = 0;
	private int lastKickBallFrame;
	private float lastTouchBallTime = 0;
	/// <summary>
	/// Set on each press; it bounds the kick window, the pool timer and the velocity limit.
	/// </summary>
	private float lastPressFlipperTime = 0;
	/// <summary>
	/// Set when a press was for the other side; FixedUpdate waits after it before slowing the ball.
	/// </summary>
	private float lastPressAnotherFlipperTime = 0;


	public Transform anchor;
	public Transform kickAnchor;

	[Header ("Audio")]
	public AudioSource m_Audio;
	public AudioSource s_Audio;
	public AudioClip[] sfx_flipperWhoosh;
	public AudioClip[] sfx_flipperHit;
	public AudioClip[] sfx_flipperMiss;
	public AudioClip sfx_flipperSlide;
	public AudioClip sfx_flipperSlideHit;


	[Header ("Aim Assist")]
	public bool doesHaveAutoAim = false;
	/// <summary>
	/// In degrees; a target only bends the kick if it lies within this angle of the kick direction.
	/// </summary>
	public float maximumAngle;
	public LayerMask targetedLayer;
	/// <summary>
	/// Shared by all flippers; a flipper without auto aim leaves it as it is.
	/// </summary>
	static private Collider[] colliderInRange = new Collider[50];

	//ball
	public const float chargeBall_interval = 0.1f;
	/// <summary>
	/// Charge is added to the touching ball's modifier at most once per chargeBall_interval,
	/// measured from this time.
	/// </summary>
	private float chargeBall_lastTime;
	



	/// <summary>
	/// When true, the flipper responds to the opposite side's input.
	/// </summary>
	public bool inverted{ get; set; }

	private Rigidbody m_rigidBody;
	private HingeJoint m_hingeJoint;
	private JointSpring spring;
	/// <summary>
	/// Local struct copy of the joint motor; a change only takes effect once it is assigned back to
	/// m_hingeJoint.motor, as Start, PressFlipper and ReleaseFlipper do.
	/// </summary>
	private JointMotor motor;

	#region Midline kick
	[Header ("Midline kick")]
	public bool enableMidlineKick = true;
	/*
	using one angle for both states is weird when the rotator is not at the middle
	like it is a 'mirror' not a 'transform' between the two states
	*/
	public float pressedPosition = 40.0f; //The pressed position position of the flipper
	public float flipperStrength = 1000000.0f; //Flipper force
	public float flipperDamper = 25.0f;
	public float flipperRotateVelocity = 800.0f; //the rotating speed 
	public float flipperRotateBackVelocityMultiplier = 0.6f;
	public float lineLength = 8f;
	/// <summary>
	/// Compared with the ball's absolute world x position, so centre means near world x = 0.
	/// </summary>
	public float ballAtCenterXAxisThreshold = 0.01f;

	private Quaternion resetRotation;
	private Quaternion pressedRotation;

	public int disableColliderFrame = 2;
	/// <summary>
	/// Converted to seconds at 30 frames per second in DelayFlipper; the default 2 gives about
	/// 0.067 seconds.
	/// </summary>
	public int maxWaitForPartnerFrame = 2;

	/// <summary>
	/// -1 for the left slot and 1 otherwise; it multiplies the motor velocity so the two sides
	/// rotate in mirrored directions.
	/// </summary>
	private int directionSign = 1;
	private bool enableMotor = true;

	/// <summary>
	/// Most recent ball to collide; a newer ball collision replaces it and LoseBall clears it.
	/// </summary>
	PinballPhysicalLogic ballInTouch = null;
	PinballGameLogic ballGameLogicInTouch = null;
	#endregion

	/// <summary>
	/// Enabling only engages the joint motor while pressed; otherwise the motor stays off until the
	/// next press or release. Disabling also stops Kickball from applying force.
	/// </summary>
	public void EnableMotor(bool enable)
	{
		enableMotor = enable;
		if (isPressing && enable)
		{
			m_hingeJoint.useMotor = true;
		}
		else if (!enable)
		{
			m_hingeJoint.useMotor = false;
		}
	}

	public bool IsTouchingBall
	{
		get
		{
			return ballInTouch != null && ballInTouch.gameObject.activeSelf;
		}
	}
	/// <summary>
	/// currently might return null
	/// </summary>
	public PinballPhysicalLogic BallInTouch
	{
		get
		{
			return ballInTouch;
		}
	}
	public FlipperBallDirectionIndicator DirectionIndicator
	{
		get
		{
			return dirIndicator;
		}
	}
	public bool IsPressed
	{
		get
		{
			return isPressing;
		}
	}

	/// <summary>
	/// Requires both flippers to be touching a ball but does not check that it is the same ball;
	/// FixedUpdate checks that separately.
	/// </summary>
	public bool IsBallAtCenter
	{
		get
		{
			if (partnerFlipper == null) return false;
			return IsTouchingBall && partnerFlipper.IsTouchingBall && Mathf.Abs(ballInTouch.transform.position.x) < ballAtCenterXAxisThreshold;
		}
	}
	/// <summary>
	/// Example with defaults: a press at t=1.00 while touching, checked at 1.05, gives a holding
	/// time of 0.05 &lt; 0.1, so the ball is kicked if neither flipper kicked after 0.95. A ball
	/// arriving at 1.12 is not kicked by that press.
	/// </summary>
	private bool CanKickBall
	{
		get
		{
			float holdingTime = Time.time - lastPressFlipperTime;
			return
				IsTouchingBall
				&& isPressing
				&& holdingTime < maxCanKickBallTimeAfterPressFlipper
				&& Time.time - lastKickBallTime > minKickBallInterval
				&& (partnerFlipper == null || Time.time - partnerFlipper.lastKickBallTime > minKickBallInterval)
				&& !isWaitPartnerTimeOut;
		}
	}

	#region KickBall/LoseBall related
	#region Kick ball (KickBall()) related
	[Header ("Kick ball")]
	public float kickBallForce = 13000.0f; //kicking the ball force
	/// <summary>
	/// pressing flippers at rapidly causes pinball loses its spin spped and that falls down quicker, make the gameplay tense.
	/// This delay is for that time
	/// </summary>
	public float minKickBallInterval = 0.1f;
	/// <summary>
	/// Kicks only happen within this many seconds of a press, so holding a flipper up does not keep
	/// kicking balls that land on it.
	/// </summary>
	public float maxCanKickBallTimeAfterPressFlipper = 0.1f;
	/// <summary>
	/// Speed cap that FixedUpdate applies to a ball resting on an unpressed flipper.
	/// </summary>
	public float maxVelocityWhenTouchingBall = 5f;
	public float limitBallVelocityDelaySinceTouchBall = 0.01f;
	public float limiteBallVelocityDelaySincePressFlipper = 0.01f;
	public float maximumRange = 10f;

	//the direction to hit back a ball.
	private Vector3 emitDirection = Vector3.zero;
	#endregion
	/// <summary>
	/// The battle-began event also sets this to true. While it is false, Update releases the
	/// flipper and ignores input.
	/// </summary>
	public void SetActive(bool active)
	{
		this.isActive = active;
	}
	public bool IsActivated
	{
		get
		{
			return isActive;
		}
	}
	#endregion

	#region event handling
	public static event FlipperPhysicEvent OnFlipperPressed;
	public static event FlipperPhysicEvent OnFlipperReleased;
	public static event FlipperPhysicEventWithBall OnFlipperHitBall;
	public static event FlipperPhysicEventWithBall OnFlipperTouchBall;
	public static event System.Action OnBothFlippersPressed;
	public static event System.Action OnSingleFlippersPressed;
	public static event FlipperPhysicEventWithBall OnFlipperLoseBall;
	#endregion

	#region research related
	researchMetaData flipperResearchMetaData;
	ConditionUpgrade[] conditionUpgradeList;
	#endregion
	#region MonoBehaviour methods
	// Use this for initialization
	void Awake()
	{
		// Includes inactive children, so the indicator is found even when it is hidden.
		dirIndicator = GetComponentInChildren<FlipperBallDirectionIndicator>(true);
		flipperHitterLogic = GetComponentInChildren<FlipperHitterLogic>();
		// Turning midline kicks off here keeps PressFlipper from reaching a partner that does not
		// exist.
		if (partnerFlipper == null)
			enableMidlineKick = false;
		// Research progress is only tracked when the global controller exists; otherwise both
		// fields stay null and PressFlipper skips the count.
		if (GlobalGameController.initialized)
		{
			flipperResearchMetaData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find (rdata => rdata.rType == researchType.ship_flipper_default);
			conditionUpgradeList = Singleton<ResearchPool>.Instance.getConditionUpgradeArray (researchType.ship_flipper_default);
		}
	}
	void OnEnable()
	{
		// These subscriptions are paired with the removals in OnDisable, so a disabled flipper
		// stops reacting to battle and ball events.
		BattleController.OnBattleBegan += BattleController_OnBattleBegan;
		FlipperOverheatLogic.OnFlipperOverheatEnter += HandleOnFlipperOverheatEnter;
		BattleController.OnAllBallDisappear += Handle_GameController_OnAllBallDisappear;
		PinballGameLogic.OnBallRetrieved += PinballGameLogic_OnBallRetrieved;
	}

	void OnDisable()
	{
		BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
		FlipperOverheatLogic.OnFlipperOverheatEnter -= HandleOnFlipperOverheatEnter;
		BattleController.OnAllBallDisappear -= Handle_GameController_OnAllBallDisappear;
		PinballGameLogic.OnBallRetrieved -= PinballGameLogic_OnBallRetrieved;
	}
	void OnDestroy()
	{
		// Clears shared static events, which drops every subscriber, including those of other
		// flippers.
		OnFlipperPressed = null;
		OnFlipperReleased = null;
		OnFlipperHitBall = null;
		OnFlipperTouchBall = null;
		OnBothFlippersPressed = null;
		OnSingleFlippersPressed = null;
	}
	void BattleController_OnBattleBegan()
	{
		SetActive(true);
	}
	void HandleOnFlipperOverheatEnter(FlipperOverheatLogic flipper)
	{
		// Only the flipper whose own object overheated releases.
		if (flipper.gameObject == gameObject)
		{
			ReleaseFlipper(slot);
		}
	}

	/// <summary>
	/// When any ball vanishes or is retrieved, the tracked ball is dropped, so no kick or velocity
	/// limit applies to it.
	/// </summary>
	void Handle_GameController_OnAllBallDisappear(int curLevel)
	{
		LoseBall();
	}
	void PinballGameLogic_OnBallRetrieved(PinballGameLogic ball)
	{
		LoseBall();
	}
	// Use this for initialization
	void Start()
	{
		m_rigidBody = GetComponent<Rigidbody>();
		m_hingeJoint = GetComponent<HingeJoint>();
		directionSign = (System.Object.Equals(slot, ShipItemSlot.left)) ? -1 : 1;
		resetRotation = Quaternion.Euler(new Vector3(0.0f, transform.localRotation.eulerAngles.y, 0.0f));
		pressedRotation = Quaternion.Euler(new Vector3(0.0f, transform.localRotation.eulerAngles.y + pressedPosition, 0.0f));

		// The motor starts with zero velocity and force and stays disabled until the first press
		// or release.
		motor = m_hingeJoint.motor;
		motor.targetVelocity = 0;
		motor.force = 0;
		m_hingeJoint.motor = motor;
		m_hingeJoint.useMotor = false;
	}

	// Update is called once per frame
	void Update()
	{
		// When the battle blocks flipper use, a held flipper is released at once rather than left
		// up.
		if (!isActive || SingleInstance<BattleController>.Instance.InCinematic || SingleInstance<BattleController>.Instance.IsHeroCastingSpell
			|| (!SingleInstance<BattleController>.Instance.canUseFlipperOnCannonActivated && (SingleInstance<BattleController>.Instance.Cannon.IsActivated || SingleInstance<BattleController>.Instance.Cannon.IsGoingForward))
			|| !SingleInstance<InputController>.Instance.canInput)
		{
			if (isPressing)
			{
				ReleaseFlipper(slot);
			}
			return;
		}
		// Each flipper reads both sides' input; PressFlipper and ReleaseFlipper ignore the side
		// that is not this flipper's, apart from recording the other side's press time.
		if (SingleInstance<InputController>.Instance.IsPressingLeftDown && !SingleInstance<InputController>.Instance.IsPressingLeftUp)
		{
			PressFlipper(ShipItemSlot.left);
		}
		else if (SingleInstance<InputController>.Instance.IsPressingLeftUp && !SingleInstance<InputController>.Instance.IsPressingLeftDown)
		{
			ReleaseFlipper(ShipItemSlot.left);
		}
		//########################## Press Right Flipper #############################
		if (SingleInstance<InputController>.Instance.IsPressingRightDown && !SingleInstance<InputController>.Instance.IsPressingRightUp)
		{
			PressFlipper(ShipItemSlot.right);
		}
		else if (SingleInstance<InputController>.Instance.IsPressingRightUp && !SingleInstance<InputController>.Instance.IsPressingRightDown)
		{
			ReleaseFlipper(ShipItemSlot.right);
		}
		//########################## Use Pool #############################
		if ((isPressing && Time.time - lastPressFlipperTime > 8f)
			|| (partnerFlipper != null && partnerFlipper.isPressing && Time.time - partnerFlipper.lastPressFlipperTime > 8f))
		{
			if (!Singleton<PinballPool>.Instance.IsUsable)
				Singleton<PinballPool>.Instance.TogglePool(true);
		}
		else
		{
			if (Singleton<PinballPool>.Instance.IsUsable)
				Singleton<PinballPool>.Instance.TogglePool(false);
		}
		//########################## Kick Ball #############################
		if (CanKickBall)
		{
			Rigidbody ball = ballInTouch.MyRigidBody;
			Kickball(ball);
		}		

		// Runs whether or not the flipper is pressed. At the 0.1 second interval, a ball resting
		// on the flipper for 0.5 seconds gains about 5 charge.
		if(ballGameLogicInTouch!=null && ballGameLogicInTouch.m_Modifier!=null && Time.time - chargeBall_lastTime > chargeBall_interval )
        {
			chargeBall_lastTime = Time.time;
			ballGameLogicInTouch.m_Modifier.AddCharge(1);
		}
	}

	/// <summary>
	/// A Vector3.back in emitDirection marks a midline kick set by PressFlipper and is kept as the
	/// direction; any other value is replaced by the anchor-to-ball direction. The force is a
	/// VelocityChange, so the ball's mass does not scale it. With the motor disabled, no force is
	/// applied and the ball stays tracked.
	/// </summary>
	private void Kickball(Rigidbody ball)
	{
		lastKickBallTime = Time.time;
		ballInTouch.GetComponent<PinballGameLogic>().IsDirectShoot = true;
		
		
		if (emitDirection == Vector3.back)
		{
			if (OnBothFlippersPressed != null)
				OnBothFlippersPressed();
		}
		else
		{
			emitDirection = GetKickDirection(kickAnchor.position, ballInTouch.transform.position);
			//if auto aim is enabled, aim at the target closest to the kick direction
			if (doesHaveAutoAim)
			{
				// Fills the shared 50-slot buffer, so colliders beyond 50 are not considered.
				int length = Physics.OverlapSphereNonAlloc(ballInTouch.transform.position, maximumRange, colliderInRange, targetedLayer);
				float angleTillTarget = 360;
				float angle = 0;
				// Keeps the smallest angle under maximumAngle. After a match, emitDirection points
				// at that target, so later candidates are measured from the new direction.
				for (int i = 0; i < length; i++)
				{
					Collider temp_col = colliderInRange[i];
					angle = Vector3.Angle(emitDirection, temp_col.transform.position - ballInTouch.transform.position);
					if (angle < maximumAngle && angle < angleTillTarget)
					{
						angleTillTarget = angle;
						emitDirection = temp_col.transform.position - ballInTouch.transform.position;
						emitDirection.Normalize();
					}
				}
			}

			if (OnSingleFlippersPressed != null)
				OnSingleFlippersPressed();
		}

		if(enableMotor)
		{
			float force = kickBallForce;
			ball.AddForce(emitDirection * force, ForceMode.VelocityChange);
			// Reset so the next kick recomputes its direction instead of reusing a midline back
			// kick.
			emitDirection = Vector3.zero;
			lastKickBallTime = Time.time;
			lastKickBallFrame = Time.frameCount;
			ballInTouch.quest_ballHasTouchedFlipper = false;
			ballInTouch.quest_ballHitObject = false;
			if (OnFlipperHitBall != null)
				OnFlipperHitBall(this, ballInTouch, slot);
			// Dropping the ball after a kick also ends any partner wait.
			LoseBall();
		}
	}

	/// <summary>
	/// While neither flipper is pressed and enough time has passed since the touch and since any
	/// press, the speed of the ball in touch is capped. While that ball rests on both unpressed
	/// flippers near world x = 0, its sideways velocity is zeroed and it is flagged as centred.
	/// </summary>
	void FixedUpdate()
	{
		//########################## Limit Ball Velocity #############################
		if (!isPressing && ballInTouch != null && Time.time - lastTouchBallTime > limitBallVelocityDelaySinceTouchBall)
		{
			if (partnerFlipper == null || !partnerFlipper.isPressing)
			{
				if (!SingleInstance<BattleController>.Instance.disableFlipperSlowEffect && Time.time - lastPressFlipperTime > limiteBallVelocityDelaySincePressFlipper && Time.time - lastPressAnotherFlipperTime > limiteBallVelocityDelaySincePressFlipper)
					LimitBallVelocity(ballInTouch.MyRigidBody);
			}
		}

		if (!isPressing && partnerFlipper != null && !partnerFlipper.isPressing && IsBallAtCenter && ballInTouch == partnerFlipper.BallInTouch)
		{
			Vector3 vel = ballInTouch.MyRigidBody.velocity;
			vel.x = 0;
			ballInTouch.MyRigidBody.velocity = vel;
			ballInTouch.IsAtCenterOfBothFlippers = true;
		}
		else if (IsTouchingBall)
		{
			ballInTouch.IsAtCenterOfBothFlippers = false;
		}
	}

	/// <summary>
	/// Compares squared speeds to avoid a square root. Example: a cap of 5 and a velocity of
	/// (6,0,8), speed 10, give 100 &gt; 25, so the velocity becomes (3,0,4) with its direction
	/// kept.
	/// </summary>
	private void LimitBallVelocity(Rigidbody ball)
	{
		Vector3 vel = ball.velocity;
		if (vel.sqrMagnitude > maxVelocityWhenTouchingBall * maxVelocityWhenTouchingBall)
		{
			ball.velocity = ball.velocity.normalized * maxVelocityWhenTouchingBall;
		}
	}
	#endregion

	#region flipper related
	/// <summary>
	/// For this flipper's side, the press counts research progress and battle presses, drives the
	/// motor forward, plays sound and may start a midline kick. A press for the other side only
	/// records its time.
	/// </summary>
	public void PressFlipper(ShipItemSlot _slot)
	{
		if ((slot == _slot && !inverted) || (slot != _slot && inverted))
		{
			if(flipperResearchMetaData != null && conditionUpgradeList != null)
			{
				flipperResearchMetaData.increaseAmount (1, conditionUpgradeList);
			}
			SingleInstance<BattleController>.Instance.flipperPresses++;
			spring.targetPosition = pressedPosition;
			isPressing = true;

			if (flipperHitterLogic != null)
			{
				flipperHitterLogic.OnPressed();
			}

			lastPressFlipperTime = Time.time;

			// The press force is scaled by the body's mass; with the default velocity of 800, the
			// left side gets -800 and the right side 800.
			motor.targetVelocity = directionSign * flipperRotateVelocity;
			motor.force = flipperStrength * m_rigidBody.mass;
			m_hingeJoint.motor = motor;
			if (enableMotor)
			{
				m_hingeJoint.useMotor = true;
			}

			if (m_Audio != null)
			{
				// Stops the slide sound on s_Audio, then plays the whoosh plus a hit or miss sound
				// on m_Audio.
				AudioManager.Stop (s_Audio);
				AudioManager.PlayAudio (m_Audio, sfx_flipperWhoosh, false);
            
				if (ballInTouch != null)
					AudioManager.PlayAudio (m_Audio, sfx_flipperHit, false);
				else
					AudioManager.PlayAudio (m_Audio, sfx_flipperMiss, false);
            }
            

			// With the ball centred on both flippers, a press kicks straight back when the partner
			// is already held; otherwise DelayFlipper holds this flipper while it waits for the
			// partner.
			if (enableMidlineKick && ballInTouch != null && IsBallAtCenter)
			{
				if (partnerFlipper.isPressing)
				{
					emitDirection = Vector3.back;
					Kickball(ballInTouch.MyRigidBody);
				}
				else if (cooperateCoroutine == null)
				{
					StartCoroutine(DelayFlipper());
				}
			}


			if (OnFlipperPressed != null)
				OnFlipperPressed(this, slot);
		}
		else
		{
			//used for limit ball velocity
			lastPressAnotherFlipperTime = Time.time;
		}
	}
	/// <summary>
	/// Drives the motor backwards at reduced speed; with defaults, 800 × 0.6 gives 480 opposite to
	/// the press. Clearing isWaitPartnerTimeOut lets CanKickBall work again on the next press.
	/// </summary>
	public void ReleaseFlipper(ShipItemSlot _slot)
	{
		if ((slot == _slot && !inverted) || (slot != _slot && inverted))
		{
			spring.targetPosition = restPosition;
			isPressing = false;
			isWaitPartnerTimeOut = false;


			if (flipperHitterLogic != null)
			{
				flipperHitterLogic.OnRelease();
			}

			motor.targetVelocity = -directionSign * flipperRotateVelocity * flipperRotateBackVelocityMultiplier;
			motor.force = flipperStrength;
			m_hingeJoint.motor = motor;
			if (enableMotor)
			{
				m_hingeJoint.useMotor = true;
			}

			if (cooperateCoroutine != null)
			{
				StopCoroutine(cooperateCoroutine);
			}
			if (OnFlipperReleased != null)
				OnFlipperReleased(this, slot);
		}

	}
	#endregion

	#region PinballPhysicalLogic related
	void OnCollisionEnter(Collision other)
	{
		// Shifts the layer index into a one-bit mask so it can be tested against the ball layer
		// mask.
		if (CustomMethods.HasLayer(1 << other.gameObject.layer, GlobalSettings.ballLayer))
		{
			// Objects on the ball layer must carry PinballPhysicalLogic, because the result is
			// used on the next line.
			ballInTouch = other.gameObject.GetComponent<PinballPhysicalLogic>();
			ballGameLogicInTouch = ballInTouch.GetComponent<PinballGameLogic>();
			lastTouchBallTime = Time.time;
			if (OnFlipperTouchBall != null) OnFlipperTouchBall(this, ballInTouch, slot);
		}
	}
	void OnCollisionExit(Collision other)
	{
		if (CustomMethods.HasLayer(1 << other.gameObject.layer, GlobalSettings.ballLayer))
		{
			LoseBall();
		}
	}
	/// <summary>
	/// Ends any partner wait and raises the lose event with the ball before clearing it. It then
	/// unflags centring and resets the kick direction. When no ball is tracked, the event receives
	/// null.
	/// </summary>
	public void LoseBall()
	{
		//when the flippers moving without pressing, and the ball is in touch
		//lose the ball
		//e.g. flipper has pressed, and release. One physic frame later, the ball flys over the flippers and flippers becomes not pressed
		if (cooperateCoroutine != null)
		{
			StopCoroutine(cooperateCoroutine);
			cooperateCoroutine = null;
		}
		isWaitPartnerTimeOut = false;
		if (OnFlipperLoseBall != null)
			OnFlipperLoseBall(this, ballInTouch, slot);
		if (ballInTouch != null)
			ballInTouch.IsAtCenterOfBothFlippers = false;
		ballInTouch = null;
		ballGameLogicInTouch = null;
		emitDirection = Vector3.zero;
	}
	#endregion

	#region Utilities
	/// <summary>
	/// Waits for the partner with this flipper's motor off, running the predicate each frame. If
	/// both flippers are pressed, the wait ends and the motor resumes one frame later. If not,
	/// after maxWaitForPartnerFrame/30 seconds of unscaled time, a still-held flipper kicks the
	/// ball alone and resumes its motor.
	/// </summary>
	IEnumerator DelayFlipper()
	{
		float startTime = Time.time;
		m_hingeJoint.useMotor = false;
		isWaitPartnerTimeOut = true;
		float timer = maxWaitForPartnerFrame * 1f / 30;
		bool isBothFlipperPresssed = false;
	     
		yield return new WaitWhile(() =>
		{
			if (isPressing && partnerFlipper.isPressing)
			{
				isBothFlipperPresssed = true;
				return false;
			}
			else
			{
	            
				if (timer < 0)
				{
					isWaitPartnerTimeOut = false;
					if (isPressing)
					{
						if (ballInTouch != null)
						{
							Kickball(ballInTouch.MyRigidBody);
						}
						if (enableMotor)
						{
							m_hingeJoint.useMotor = true;
						}
					}
					cooperateCoroutine = null;
					return false;
				}
			}
			// Uses unscaled time, so the length of the wait does not change with Time.timeScale.
			timer -= Time.unscaledDeltaTime;
			return true;
		});
		// In this case the partner's own PressFlipper can do the kick, since it sees this flipper
		// pressed and kicks straight back; this flipper only resumes its motor.
		if (isBothFlipperPresssed)
		{
			yield return null;
			isWaitPartnerTimeOut = false;
			cooperateCoroutine = null;
			if (enableMotor)
			{
				m_hingeJoint.useMotor = true;
			}
		}
	}
	/// <summary>
	/// Flattens the offset onto the XZ plane before normalizing. Example: anchor (0,0,0) and ball
	/// (3,2,4) give (3,0,4), normalized to (0.6,0,0.8). Equal XZ positions give a zero vector.
	/// </summary>
	public static Vector3 GetKickDirection(Vector3 axis, Vector3 ballPos)
	{
		Vector3 direction = ballPos - axis;
		direction.y = 0;
		direction = direction.normalized;
		return direction;
	}
	#endregion
}
