using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class CannonLogic : MonoBehaviour, IActive
{
    #region Private Variables
    /// <summary>
    /// Whether this cannon is activated.
    /// </summary>
    private bool isActivated;

    /// <summary>
    /// Whether player is holding on the cannon by touching the screen.
    /// </summary>
    private bool isHoldingDown;

    /// <summary>
    /// Whether can launch the ball.
    /// </summary>
    private bool canLaunch;

    /// <summary>
    /// MoveToAnimation component.
    /// </summary>
    private MoveToAnimation moveAnim;

    /// <summary>
    /// RotateAnimation component.
    /// </summary>
    private RotateAnimation rotateAnim;

    /// <summary>
    /// Defines the direction of dragging.
    /// </summary>
    private float dragDirection = 180f;
    #endregion

    #region Internal Variables
    /// <summary>
    /// Current drag distance.
    /// </summary>
    [HeaderAttribute("Shoot Force")]
    private float dragDistance;

    [Tooltip("Max drag distance.")]
    public float maxDragDistance = 150f;

    [Tooltip("Min drag distance.")]
    public float minDragDistance = 10f;

    [Tooltip("Higher the value, more sensitively when shooting upwards.")]
    public float CannonDragAngleMultiplier = 2.4f;

    [Tooltip("Should be the height of the screen of your phone.")]
    public float baseScreenHeightReference = 640f;

    [Tooltip("Time elapsed before invoking shoot event.")]
    public float shootingFaintTime = 3f;

    /// <summary>
    /// Multiplier of the shooting force.
    /// </summary>
    [Tooltip("Given force = dragDistance * multiplier + adder.")]
    public float forceMultiplier = 50000f;

    /// <summary>
    /// Adder of the shooting force.
    /// </summary>
    [Tooltip("Given force = dragDistance * multiplier + adder.")]
    public float forceAdder = 10000f;

    [Tooltip("The maximum launch force.")]
    private float shootForce;

    [HeaderAttribute("Projectile")]
    [Tooltip("The projectile trajectory preview.")]
    public ProjectileLogic projectile;

    private float startSpeed;

    [HeaderAttribute("Angle")]
    [Tooltip("How much range can the cannon rotate.")]
    public float angleRange = 90f;

    [Tooltip("The minimum angle to push upwards when dragging down the cannon.")]
    public float minAngle = -30f;

    [Tooltip("Maximum angle of the cannon's elevation.")]
    public float maxAngle;

    /// <summary>
    /// Current shoot angle.
    /// </summary>
    private float shootAngle;

    public float minAngleMultiplielrToDirection = 1;

    [Tooltip("Minimum angle multiplier")]
    private float minAngleMultiplier = 1;

    [Tooltip("How fast will the cannon point towards the dragging direction.")]
    public float dragCannonSmooth = 50f;

    [Tooltip("How fast will the cannon reset its rotation.")]
    public float resetRotationTime = 0.2f;

    [HeaderAttribute("Animation")]
    [Tooltip("Time elapsed after being shooted.")]
    public float slowMotionTimeAfterShooting = 1f;

    [Tooltip("How fast will the cannon go forward when the game starts.")]
    public float cannonGoForwardTime = 0.6f;

    [Tooltip("How fast will the cannon go backward when the cannon shoots.")]
    public float cannonGoBackwardTime = 0.6f;

    [Tooltip("Reset cannon position to backward after launched.")]
    private float goBackwardAfterLaunchTime = 0.5f;
    private float goBackwardAfterLaunchTimer;

    private float goForwardAfterGameStartsTime;

    [Tooltip("Delayed deactivation time to match with the current animation.")]
    private float delayedDeactiveTime = 0.667f;
    private float delayedDeactiveTimer;

    /// <summary>
    /// Reference to the animator component on the cannon object.
    /// </summary>
    private Animator cannonAnimator;

    [HeaderAttribute("Particle Effect")]
    /// <summary>
    /// Holds the cannon launch particle.
    /// </summary>
    [Tooltip("The particle to be played when the cannon launch.")]
    public GameObject launchParticle;

    /// <summary>
    /// The cannon launch particle transform.
    /// </summary>
    [Tooltip("The transform indicating where to play the cannon launch particle.")]
    public Transform launchParticleTransform;

    public Transform frontPosition;

    public Transform leftWheelTransform;
    public Transform rightWheelTransform;

    Quaternion leftWheelOriginalRotation;
    Quaternion rightWheelOriginalRotation;

    private float leftXDiff;
    private float rightXDiff;
    [SerializeField] private float wheelDegreePerMeter = 50f;
    [SerializeField] private float wheelDegreePerDegree = 1.0f;

    #region Animation IDs
    private int chargeDegreeID;
    private int chargeAnimID;
    private int pullFullAnimID;
    #endregion
    #endregion
    //
    #region Public Variables
    [Tooltip("The transform that points to the position to place the ball.")]
    public Transform shootPoint;

    [Tooltip("The shooting guideline.")]
    public GameObject shoot_guide;

    [Tooltip("Should show shoot guide?")]
    public bool showShootGuide = true;

    /// <summary>
    /// Ratio of the current drag between the minimum and maximum drag distance.
    /// </summary>
    public float DragRatio
    {
        get
        {
            // Maps the drag onto 0..1. With the defaults 10 and 150, a drag of 80 gives (80 - 10)
            // / 140 = 0.5. The result only stays inside 0..1 after OnHold has clamped dragDistance
            // to the maximum.
            if (forceMaxShootAngleAndForce)
                return 1;
            else
                return (dragDistance - minDragDistance) / (maxDragDistance - minDragDistance);
        }
    }
    #endregion
    //
    #region Properties
    public bool BallistaOverdriveActive
    {
        get { return ballistaOverdriveActive; }
        set { ballistaOverdriveActive = value; }
    }

    /// <summary>
    /// Whether the cannon has a ball prepared for shooting.
    /// </summary>
    public bool HasBallPreparedForShoot { get; set; }

    /// <summary>
    /// Toggle this cannon activation.
    /// </summary>
    public void SetActive(bool active)
    {
        if (active)
            OnActivate();
        else
            OnDeactivate();
    }

    /// <summary>
    /// Determines whether this cannon is activated.
    /// </summary>
    public bool IsActivated
    {
        get { return isActivated; }
    }

    /// <summary>
    /// Whether it has a ball.
    /// </summary>
    public bool HasBall
    {
        get { return pinball != null; }
    }

    /// <summary>
    /// Whether the cannon is going from back to front.
    /// </summary>
    public bool IsGoingForward { get; set; }

    /// <summary>
    /// Whether this cannon is for FPS mode.
    /// </summary>
    public bool FpsMode { get; set; }

    /// <summary>
    /// Whether the cannon will force shoot at max shoot angle and force.
    /// </summary>
    public bool forceMaxShootAngleAndForce { get; set; }
    #endregion
    //
    #region Events

    /// <summary>
    /// Called when cannon activated.
    /// </summary>
    public static event System.Action<CannonLogic> OnCannonActivated;

    /// <summary>
    /// Called when cannon deactivated.
    /// </summary>
    public static event System.Action<CannonLogic> OnCannonDeactivated;

    /// <summary>
    /// Called when the cannon starts drawing.
    /// </summary>
    public static event System.Action<CannonLogic> OnCannonStartAiming;

    /// <summary>
    /// Called when ball is released from cannon.
    /// </summary>
    public static event System.Action<GameObject> OnCannonReleased;

    /// <summary>
    /// Called when player calls ball switch.
    /// </summary>
    public static event System.Action<GameObject> OnSwitchedBall;

    #endregion 
    //
    #region Private Functions
    void OnEnable()
    {
        BattleController.OnStageFinished += HandleOnStageFinished;
        BattleController.OnBattleOver += HandleOnBattleOver;
        BattleController.OnBattleQuit += BattleController_OnBattleQuit;
    }

    void OnDisable()
    {
        BattleController.OnStageFinished -= HandleOnStageFinished;
        BattleController.OnBattleOver -= HandleOnBattleOver;
        BattleController.OnBattleQuit -= BattleController_OnBattleQuit;

        PinballUtility.Instance.StopSlowMotion();
    }

    /// <summary>
    /// Called when application is destroyed.
    /// </summary>
    void OnApplicationQuit()
    {
        Shader.DisableKeyword("SHOW_ELEMENT");
        Shader.EnableKeyword("HIDE_ELEMENT");
    }

    /// <summary>
    /// Performed when script is loaded.
    /// </summary>
    void Start()
    {
        cannonAnimator = GetComponentInChildren<Animator>();
        if (!cannonAnimator && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
            Debug.LogError("Cannot find cannon animator");

        if (launchParticleTransform == null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
            Debug.LogError("Cannot find launch particle transform");

        originalTransform = transform.parent.Find("OriginalPosition");
        if (originalTransform == null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
            Debug.LogError("Cannot find original transform");

        backwardTransform = transform.parent.Find("BackwardPosition");
        if (backwardTransform == null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
            Debug.LogError("Cannot find backward transform");

        if (leftWheelTransform == null)
        {
            // Falls back on a fixed child order in the hierarchy. If those children do not exist,
            // GetChild throws instead of returning null.
            leftWheelTransform = transform.GetChild(1).GetChild(1);
            if (leftWheelTransform == null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
                Debug.LogError("Cannot find left wheel transform");
        }

        if (rightWheelTransform == null)
        {
            rightWheelTransform = transform.GetChild(1).GetChild(2);
            if (rightWheelTransform == null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW))
                Debug.LogError("Cannot find right wheel transform");
        }

        // Keeps the rotation range between 0 and 180 degrees, so the yaw bounds stay between 90
        // and 270.
        if (angleRange < 0)
            angleRange = 0;
        else if (angleRange > 180)
            angleRange = 180;

        originalRotation = transform.rotation;

        leftWheelOriginalRotation = leftWheelTransform.localRotation;
        rightWheelOriginalRotation = rightWheelTransform.localRotation;

        float screenHeightMultiplier = 1.0f;
        // Scales the drag thresholds to the real screen height, so a drag covers the same fraction
        // of the screen on any device. At 1280 px high the multiplier is 1280 / 640 = 2, so the 10
        // and 150 defaults become 20 and 300 px.
        screenHeightMultiplier *= Screen.height / baseScreenHeightReference;
        minDragDistance *= screenHeightMultiplier;
        maxDragDistance *= screenHeightMultiplier;

        chargeDegreeID = Animator.StringToHash("chargeDegree");
        chargeAnimID = Animator.StringToHash("Charge");
        pullFullAnimID = Animator.StringToHash("Base Layer.Pull_Full");

        // Width scaling works the other way: a wider screen gives a smaller multiplier. At 1280 px
        // wide, 640 / 1280 = 0.5, so the default 2.4 becomes 1.2.
        float widthMultiplier = 640f / Screen.width;
        CannonDragAngleMultiplier *= widthMultiplier;

        moveAnim = this.GetOrAddComponent<MoveToAnimation>();
        rotateAnim = this.GetOrAddComponent<RotateAnimation>();
        // Moves and rotations run in unscaled time, so they keep their speed while slow motion is
        // on.
        moveAnim.ignoreTimeScale = true;
        rotateAnim.ignoreTimeScale = true;
    }

    /// <summary>
    /// Performed every frame.
    /// </summary>
    void Update()
    {
        // Auto reset if can launch is false again.
        if (isActivated && !canLaunch)
            transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(minAngle, 180, 0), 5f * Time.unscaledDeltaTime);

        if (inputController == null)
            inputController = InputController.Instance;

        BattleController battleController = BattleController.Instance;

        // While input is blocked or a spell or cinematic is running, an active hold is cancelled.
        // canLaunch is cleared first, so OnRelease resets the cannon instead of firing.
        if (!inputController.canInput || battleController == null || battleController.IsHeroCastingSpell ||
            !battleController.isCannonAutomatic || battleController.InCinematic)
        {
            if (isHoldingDown)
            {
                canLaunch = false;
                OnRelease();
            }

            return;
        }

        // Update logic if this cannon is activated and has a ball.
        if (isActivated && pinball != null)
        {
            if (inputController.IsHoldingDown)  // Hold down
                OnHoldDown();

            else if (inputController.IsHolding && isHoldingDown)    // Hold
                OnHold();

            else if (inputController.IsHoldingUp && isHoldingDown)  // Hold up
                OnRelease();
        }

        // The timer acts as a one-shot delay. A positive value counts down, the first frame it
        // drops below zero triggers OnGoBackward once, and it is then held at zero, which means
        // idle.
        if (goBackwardAfterLaunchTimer < 0)
        {
            goBackwardAfterLaunchTimer = 0;
            OnGoBackward();
        }
        else if (goBackwardAfterLaunchTimer > 0)
            goBackwardAfterLaunchTimer -= Time.unscaledDeltaTime;
    }

    void LateUpdate()
    {
        leftXDiff = 0;
        rightXDiff = 0;

        // Wheel roll comes from the forward/back offset from the original position. For example, a
        // 2 m offset times 50 gives 100°.
        leftXDiff = rightXDiff = (leftXDiff + originalTransform.position.z - transform.position.z) * wheelDegreePerMeter;
        // The yaw change is subtracted for the left wheel and added for the right, so the wheels
        // turn in opposite directions when the cannon rotates.
        leftXDiff -= (originalRotation.eulerAngles.y - transform.rotation.eulerAngles.y) * wheelDegreePerDegree;
        rightXDiff += (originalRotation.eulerAngles.y - transform.rotation.eulerAngles.y) * wheelDegreePerDegree;

        leftWheelTransform.rotation = Quaternion.Euler(new Vector3(leftWheelOriginalRotation.eulerAngles.x + leftXDiff, leftWheelTransform.rotation.eulerAngles.y, leftWheelTransform.rotation.eulerAngles.z));
        rightWheelTransform.rotation = Quaternion.Euler(new Vector3(rightWheelOriginalRotation.eulerAngles.x + rightXDiff, rightWheelTransform.rotation.eulerAngles.y, rightWheelTransform.rotation.eulerAngles.z));
    }

    /// <summary>
    /// Called when player holding down the cannon, touch down.
    /// </summary>
    void OnHoldDown()
    {
        if (!isActivated)
            return;

        isHoldingDown = true;
    }

    /// <summary>
    /// Called when player is holding do the cannon.
    /// </summary>
    void OnHold()
    {
        if (!isHoldingDown || !isActivated)
            return;

        minAngleMultiplier = 1;

        // Rain lowers the minimum-angle multiplier to 0.8 of its value.
        if (BattleController.Instance.CurrentStage.CurrentWeather == Weather.rainy)
            minAngleMultiplier *= 0.8f;

        // Get the drag distance (world position y).
        Vector3 posDifference = InputController.Instance.HoldPosition - InputController.Instance.BeginPosition;

        // if it's dragging up, make dragDistance always the minimum dragDistance.
        if (posDifference.y > 0)
            posDifference.y = -minDragDistance - 0.01f;

        // take absolute to make it positive.
        dragDistance = Mathf.Abs(posDifference.y);

        if (forceMaxShootAngleAndForce)
            dragDistance = maxDragDistance;

        // Allow shooting if drag distance exceeded the minimum described in this class.
        if (!canLaunch && dragDistance > minDragDistance)
        {
            // Cannon now can launch.
            canLaunch = true;

            if (projectile != null)
                projectile.gameObject.SetActive(true);

            // Broadcast start aiming event.
            if (OnCannonStartAiming != null)
                OnCannonStartAiming(this);

            // SFX.
            if (s_Audio != null)
                AudioManager.PlayAudio(s_Audio, sfx_startDrag, false);
        }

        // if can't launch, return. Only can launch when the drag distance is bigger than the minDragDistance.
        if (!canLaunch)
            return;

        // Change to strategy mode and slow motion after cannon started aiming.
        if (!BattleController.Instance.InStrategyMode)
            BattleController.Instance.EnterSlowMotionAndStrategyMode();
        else if (FpsMode)
            PinballUtility.Instance.SlowMotionInstant(BattleController.Instance.strategyModeSlowMotionDegree, 1e13f);

        // Set dragDistance maximum limit.
        if (dragDistance > maxDragDistance)
            dragDistance = maxDragDistance;

        // Get ratio of current dragging.
        float curPowerRatio = DragRatio;

        // Cannon animation.
        cannonAnimator.SetFloat(chargeDegreeID, curPowerRatio);

        // With overdrive active, the charge is always shown as the full pull, whatever the drag
        // ratio.
        if (curPowerRatio < 1 && !ballistaOverdriveActive)
        {
            cannonAnimator.Play(chargeAnimID, 0, curPowerRatio);

            // playDrag makes the looping drag sound start only once per charge. Reaching full pull
            // sets it again.
            if (m_Audio != null && playDrag)
            {
                playDrag = false;
                AudioManager.PlayAudio(m_Audio, sfx_drag, true);
            }
        }
        else
        {
            AnimatorStateInfo i = cannonAnimator.GetCurrentAnimatorStateInfo(0);

            // The full-pull state and its sound are only started when the animator is not already
            // in that state; otherwise they would restart every frame.
            if (i.fullPathHash != pullFullAnimID)
            {
                cannonAnimator.Play(pullFullAnimID);

                if (m_Audio != null)
                {
                    playDrag = true;
                    AudioManager.PlayAudio(m_Audio, sfx_maxDrag, true);
                }
            }
        }

        // Calculate cannon direction.
        dragDirection = -(Mathf.Atan2(-maxDragDistance * CannonDragAngleMultiplier, posDifference.x) * Mathf.Rad2Deg) + 90;

        // Clamps the yaw to 180 ± angleRange / 2, which is 135..225 for a 90° range. Negative
        // values and values above the upper bound both go to the upper bound; anything else below
        // the lower bound goes to the lower bound.
        if (dragDirection < 0 || dragDirection > (180 + angleRange / 2))
            dragDirection = (180 + angleRange / 2);
        else if (dragDirection >= 0 && dragDirection < (180 - angleRange / 2))
            dragDirection = (180 - angleRange / 2);

        // Min angle mutiplier.          
        float minAngleMutiplieToDegree = Mathf.Abs(Mathf.Sin(dragDirection * Mathf.Deg2Rad)) * minAngleMultiplielrToDirection;

        // Force rises linearly with the drag ratio. A ratio of 0.5 gives 0.5 * 50000 + 10000 =
        // 35000, and a ratio of 0 still gives the 10000 adder.
        shootForce = curPowerRatio * forceMultiplier + forceAdder;

        // Calculate shoot angle.
        if (canLaunch)
            shootAngle = Mathf.Lerp(minAngle + minAngleMutiplieToDegree, maxAngle, curPowerRatio);
        else
            shootAngle = 0;

        // New cannon rotation
        Quaternion newRotation = Quaternion.Euler(shootAngle, dragDirection, 0);

        // Transform local rotation.
        transform.localRotation = Quaternion.Lerp(transform.localRotation, newRotation, dragCannonSmooth * Time.unscaledDeltaTime);

        // Expected ball speed.
        if (projectile != null && pinball != null)
        {
            float newMass = pinballPhysic.MyRigidBody.mass;

            // FPS mode launches with ForceMode.Acceleration, which ignores mass, so the preview
            // uses a mass of 1 to match.
            if (FpsMode)
                newMass = 1;

            // Predicts the speed that one physics step of this force gives. For example, 35000 / 1
            // * 0.02 = 700, capped at the ball's currentMaxSpeed. The preview only matches the
            // real flight while this stays consistent with the force mode used in ReleaseBall.
            startSpeed = (shootForce / newMass * Time.fixedDeltaTime > pinballPhysic.currentMaxSpeed) ?
                pinballPhysic.currentMaxSpeed : (shootForce / newMass * Time.fixedDeltaTime);

            projectile.UpdateProjectile(startSpeed, pinballPhysic.YAxisGravity + Physics.gravity);
        }
    }

    /// <summary>
    /// Called when player release the cannon, touch up.
    /// </summary>
    void OnRelease()
    {
        isHoldingDown = false;

        if (!isActivated)
            return;

        // If cannon can launch, which means the drag distance exceeded the minimum.
        if (!canLaunch)
        {
            ResetToActivatedState();
        }
        else
        {
            canLaunch = false;

            // Shoot SFX audio
            if (m_Audio != null)
            {
                AudioManager.PlayAudio(m_Audio, sfx_shoot);

                AudioManager.PlayAudio(m_Audio, sfx_ballFly);
                AudioManager.Stop(s_Audio);
            }
            
            // Play animation.
            cannonAnimator.SetTrigger("trigLaunch");

            // Reset cannon charge degree
            cannonAnimator.SetFloat(chargeDegreeID, 0);

            // Transform the rotation angle to a direction.
            Quaternion direction = Quaternion.Euler(new Vector3(shootAngle, 0, 0));
            // Only the pitch is applied here. The yaw from dragDirection is added in ReleaseBall.
            Vector3 launchDirection = direction * Vector3.forward;
            launchDirection = launchDirection.normalized;

            // Fire ball if not null.
            if (pinball != null)
            {
                // The research counter is increased only when a ball was actually fired. Find
                // returns null if the player has no entry of that research type.
                ReleaseBall(launchDirection);

                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.ship_launcher_default).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.ship_launcher_default));
            }

            // Deactivate cannon.
            if (!FpsMode)
            {
                // Outside FPS mode, each shot deactivates the cannon and rolls it back. In FPS
                // mode it stays active and only the preview and slow motion are turned off.
                OnDeactivate();
                OnGoBackward();

                if (!FpsMode)
                    BattleController.Instance.CameraLogic.OnGoingBackWard();
            }
            else
            {
                if (projectile != null)
                    projectile.gameObject.SetActive(false);

                PinballUtility.Instance.StopSlowMotion();
            }

            // Play particle.
            if (BattleController.Instance.CurrentStage.CurrentWeather == Weather.sunny)
                BattleController.Instance.gameObjectPool.Spawn(launchParticle, launchParticleTransform.position,
                    launchParticleTransform.rotation * launchParticle.transform.rotation);

            // Shake the camera very slightly for a couple of times.
            PinballUtility.Instance.CameraShake(0.5f, 0.5f, 30);
        }
    }

    /// <summary>
    /// Automatically fire ball after drag
    /// </summary>
    public void AutoShoot()
    {
        // Set can launch to true.
        canLaunch = true;

        // Emulate drag
        float dragRatio = UnityEngine.Random.Range(0f, 1f);
        shootForce = dragRatio * forceMultiplier + forceAdder;
        // The float overload of Random.Range includes both ends, so the angle can reach up to one
        // degree above maxAngle.
        shootAngle = UnityEngine.Random.Range(minAngle, maxAngle + 1);

        // Calulcate shoot direction
        dragDirection = UnityEngine.Random.Range(180 - angleRange / 2, 180 + angleRange / 2);

        Quaternion newCannonRotation = Quaternion.Euler(shootAngle, dragDirection, 0);
        transform.localRotation = newCannonRotation;

        // Emulate on ball release
        OnRelease();
    }

    /// <summary>
    /// Retrieve a ball.
    /// </summary>
    /// <param name="ball">The PinballGameLogic component of the ball.</param>
    public void RetrieveBall(PinballGameLogic ball)
    {
        // Prevent a null ball.
        if (ball == null)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH))
                Debug.LogError("Failed to retrieve ball, the ball is null");
            return;
        }

        // Activate the ball game object.
        pinball = ball.gameObject;
        pinball.SetActive(true);

        // Set ball's parent.
        pinball.transform.SetParent(shootPoint);
        // The ball sits exactly on shootPoint and moves with the cannon until it is released.
        pinball.transform.localPosition = Vector3.zero;

        // Execute on retrieved event.
        ExecuteEvents.Execute<IPinballOnRetrieved>(pinball, null, (x, y) => x.OnRetrieved());

        // Update physic's attributes.
        pinballPhysic = pinball.GetComponent<PinballPhysicalLogic>();
        // The ball's physical attributes are reapplied every time it is loaded, because the ball
        // can come back from the pool or from the hero.
        pinballPhysic.ApplyBallPhysicalAttributes(true);

        // Reset pinball scale.
        pinball.transform.localScale = Vector3.one * 0.9f;
    }

    /// <summary>
    /// Call ball switch, only works in non FPS mode.
    /// </summary>
    public void SwitchBall()
    {
        Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHero;
        HeroLogic heroLogic = hero.MyGameObject.GetComponent<HeroLogic>();

        // Get hero pinball.
        GameObject ball = heroLogic.MyBall.gameObject;

        // Set ball position.
        ball.transform.position = BattleController.Instance.LastPinballPosition;

        // Set ball's parent to null.
        ball.transform.SetParent(null);

        // Set ball active.
        ball.SetActive(true);

        pinballPhysic = ball.GetComponent<PinballPhysicalLogic>();

        if (BattleController.Instance.LastPinballOnGround)
        {
            pinballPhysic.LandOnGround();
            pinballPhysic.MyRigidBody.velocity = BattleController.Instance.LastPinballVelocity;
        }
        
        if (OnSwitchedBall != null)
            OnSwitchedBall(ball);
    }

    /// <summary>
    /// Release a ball.
    /// </summary>
    /// <param name="direction">The launch direction before the drag rotation is applied.</param>
    public void ReleaseBall(Vector3 direction)
    {
        // Detach pinball from parent.
        pinball.transform.SetParent(null);

        // Execute pinball on shoot event.
        pinball.GetComponent<PinballGameLogic>().OnShoot();
        pinball.GetComponent<PinballPhysicalLogic>().OnShoot();

        // Shoot with force.
        Rigidbody ballRigidBody = pinball.GetComponent<Rigidbody>();
        ForceMode forceMode = ForceMode.Force;

        if (FpsMode)
            forceMode = ForceMode.Acceleration;

        // The yaw is applied to the pitch-only direction here, and shootForce scales the result.
        ballRigidBody.AddForce(Quaternion.Euler(0, dragDirection, 0) * direction * shootForce, forceMode);

        // Set Quest value
        pinball.GetComponent<PinballPhysicalLogic>().quest_ballWasLaunched = true;
        Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.BallFireCounter);

        // Call to be shooted event.
        if (OnCannonReleased != null)
            OnCannonReleased(pinball);

        // Pinball has been fired, lose its reference.
        LoseBall();
    }

    #region Public Functions

    /// <summary>
    /// Broadcast the cannon activation event.
    /// </summary>
    public void BroadcastOnActivatedEvent()
    {
        // Broadcast on activation event.
        if (OnCannonActivated != null)
            OnCannonActivated(this);
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Collect current pinball to the global pinball pool instance.
    /// </summary>
    private void CollectBallToPool()
    {
        if (pinball != null)
        {
            // The reference is dropped after pooling, so HasBall reports false afterwards.
            Singleton<PinballPool>.Instance.Add(pinball);
            LoseBall();
        }
    }

    /// <summary>
    /// Lose the reference of the retrieved ball.
    /// </summary>
    private void LoseBall()
    {
        pinball = null;
        pinballPhysic = null;
    }

    /// <summary>
    /// Called when cannon is activated.
    /// </summary>
    private void OnActivate()
    {
        IsGoingForward = false;
        isActivated = true;

        cannonAnimator.SetTrigger("trigActive");

        // Show shoot guide.
        if (showShootGuide)
            shoot_guide.SetActive(true);

        // Broadcast on activation event.
        if (OnCannonActivated != null)
            OnCannonActivated(this);
    }

    /// <summary>
    /// Called when cannon is deactivated.
    /// </summary>
    private void OnDeactivate()
    {
        IsGoingForward = false;

        isActivated = false;
        canLaunch = false;

        // Reset shoot force and angle.
        shootAngle = 0;
        shootForce = 0;

        if (projectile != null)
            projectile.gameObject.SetActive(false);

        // Hide shoot guide.
        if (showShootGuide)
            shoot_guide.SetActive(false);

        // Enter normal time.
        BattleController.Instance.ExitSlowMotionAndStrategyMode();

        // Broadcast on deactivation event.
        if (OnCannonDeactivated != null)
            OnCannonDeactivated(this);
    }

    /// <summary>
    /// Called when cannon is re-activated. Back to orgianl state.
    /// </summary>
    private void ResetToActivatedState()
    {
        // Reset info.
        canLaunch = false;

        // Reset shoot force and angle.
        shootAngle = 0;
        shootForce = 0;

        if (projectile != null)
            projectile.gameObject.SetActive(false);

        // Hide shoot guide.
        if (showShootGuide)
            shoot_guide.SetActive(false);

        // Reset info.
        shootAngle = 0;
        shootForce = 0;

        if (projectile != null)
            projectile.gameObject.SetActive(false);

        // Hide shoot guide.
        if (showShootGuide)
            shoot_guide.SetActive(false);
    }

    /// <summary>
    /// Activate and show the shooting guide.
    /// </summary>
    public void OnActivateAndGoForward()
    {
        if (!BattleController.Instance.isCannonAutomatic)
            return;

        if (!IsGoingForward)
        {
            IsGoingForward = true;

            // Clears a pending roll-back so that it cannot fire after the cannon starts going
            // forward again.
            goBackwardAfterLaunchTimer = 0;
            delayedDeactiveTimer = 0;

            moveAnim.Reset();
            rotateAnim.Reset();

            // The IsGoingForward guard prevents a second coroutine from starting while one is
            // already running.
            StartCoroutine(ActivateAndGoForwardCoroutine());
        }
    }

    private IEnumerator ActivateAndGoForwardCoroutine()
    {
        // Setup ball.
        RetrieveBall(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyBall);

        // This delay runs in scaled time, unlike the move and rotate animations.
        yield return new WaitForSeconds(goForwardAfterGameStartsTime);
                
        // Trigger animation.
        OnGoForward();
    }

    /// <summary>
    /// Deactivate and hide the shooting guide.
    /// </summary>
    public void OnDeactivateAndGoBackWard()
    {
        IsGoingForward = false;

        // Deactivate cannon.
        OnDeactivate();

        iTween.Stop(gameObject);

        moveAnim.Reset();
        rotateAnim.Reset();

        // The roll-back starts only after this delay, through the countdown in Update.
        goBackwardAfterLaunchTimer = goBackwardAfterLaunchTime;
    }

    /// <summary>
    /// Move the cannon forward to its original position and activate it.
    /// </summary>
    void OnGoForward()
    {
        // Move to origianl transform.
        moveAnim.MoveTo(originalTransform.position, cannonGoForwardTime, EaseType.none, null,
            (GameObject go) => { OnActivate(); });

        rotateAnim.RotateTo(Quaternion.Euler(originalRotation.eulerAngles), cannonGoForwardTime);

        // Move camera to the ball post.
        BattleController.Instance.CameraLogic.OnGoingForward();
    }

    /// <summary>
    /// Move the cannon to its backward position.
    /// </summary>
    void OnGoBackward()
    {
        moveAnim.MoveTo(backwardTransform.position, cannonGoBackwardTime, EaseType.none);
        rotateAnim.RotateTo(Quaternion.Euler(originalRotation.eulerAngles), cannonGoForwardTime);
    }
    #endregion
    //
    #region Handle Battle Events
    void HandleOnLevelStart(int curLevel) { }

    void HandleOnStageFinished(int curLevel)
    {
        // Deactivate cannon.
        OnDeactivateAndGoBackWard();
    }

    void HandleOnAllBallDisappear(int curLevel) { }

    void HandleOnBattleOver(int curLevel, bool result)
    {
        // Deactivate cannon.
        OnDeactivateAndGoBackWard();

        // Clean this ball.
        CollectBallToPool();
    }

    void BattleController_OnBattleQuit()
    {
        // Only pools the ball when one is held.
        if (pinball != null)
            CollectBallToPool();
    }
    #endregion
    #endregion
    //
    #region References
    /// <summary>
    /// Original position of the cannon.
    /// </summary>
    private Transform originalTransform;

    /// <summary>
    /// Backward position of the cannon.
    /// </summary>
    private Transform backwardTransform;

    /// <summary>
    /// Original state of the cannon.
    /// </summary>
    Quaternion originalRotation;

    /// <summary>
    /// Transform of the main camera.
    /// </summary>
    [HeaderAttribute("Others")]
    [Tooltip("The transform of the the main camera.")]
    public Transform cameraTransform;

    [HeaderAttribute("Audio")]
    [Tooltip("The Audio Source")]
    public AudioSource m_Audio;

    [Tooltip("Secondary audio source")]
    public AudioSource s_Audio;

    [Tooltip("Start drag sfx.")]
    public AudioClip sfx_startDrag;

    [Tooltip("Drag sfx.")]
    public AudioClip sfx_drag;

    [Tooltip("Drag sfx when it's reach max length")]
    public AudioClip sfx_maxDrag;

    [Tooltip("Shoot sfx.")]
    public AudioClip[] sfx_shoot;

    [Tooltip("Ball fly sfx.")]
    public AudioClip[] sfx_ballFly;

    /// <summary>
    /// Whether the drag sfx can be played.
    /// </summary>
    private bool playDrag = true;

    /// <summary>
    /// Holds the input controller component.
    /// </summary>
    private InputController inputController;
    #endregion
    //
    #region Runtime Variables/References
    /// <summary>
    /// Reference to the ball GameObject retrieved from the pool.
    /// </summary>
    private GameObject pinball;
    private PinballPhysicalLogic pinballPhysic;

    private bool ballistaOverdriveActive;
    #endregion
}
