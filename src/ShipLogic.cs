using UnityEngine;
using System.Collections;

/// <summary>
/// Logic of this ship
/// </summary>
public class ShipLogic : MonoBehaviour
{
    /// <summary>
    /// An object that transforms itself based on how many times this ship has been hit
    /// </summary>
    public GameObject shipStimPoint;

    /// <summary>
    /// The component that manages
    /// </summary>
    public SaveBallZone saveBallZone;

    /// <summary>
    /// Whether the ship is currently moving forward to next level
    /// </summary>
    private bool isMovingForward = false;

    public float waitBeforeMoveTime = 1f;

    /// <summary>
    /// The time the ship would use to move forward
    /// </summary>
    public float moveForwardTime = 3f;

    /// <summary>
    /// The position where ship will move towards
    /// </summary>
    private Transform shipArrivePoint;

    public bool createSpeedLine = true;
    float particleArkRushDestroyTime = 10f;
    float speedLineCreateTime = 1f;

    /// <summary>
    /// The red tint will stay for this time length
    /// </summary>
    public float redTintRecoverTime = 0.1f;

    /// <summary>
    /// The position the hero should stand
    /// </summary>
    public Transform heroStandPoint;

    /// <summary>
    /// The position the vice hero should stand
    /// </summary>
    public Transform viceHeroStandPoint;

    /// <summary>
    /// The position the hero should assume when launching
    /// </summary>
    public Transform heroPreparePoint;

    /// <summary>
    /// The spot light for the hero
    /// </summary>
    public Light heroSpotLight;

    /// <summary>
    /// Ref to the flippers
    /// </summary>
    public FlipperPhysicalLogic leftFlipper, rightFlipper;

    /// <summary>
    /// The transform that contains the cannon
    /// </summary>
    private Transform cannonTransform;

    /// <summary>
    /// The transform that contains the cameras
    /// </summary>
    private Transform cameraTransform;

    /// <summary>
    /// Transform of the ark rush particle
    /// </summary>
    private Transform particleArkRushTransform;


    /// <summary>
    /// The cannon group
    /// </summary>
    private GameObject cannonGroup;

    /// <summary>
    /// The Main Camera group
    /// </summary>
    private GameObject mainCameraGroup;

    /// <summary>
    /// The component that helps battle characters to move to certain place
    /// </summary>
    private MoveToAnimation moveAnim;

    /// <summary>
    /// The prefab of particle rush
    /// </summary>
    public GameObject particleArkRushPrefab;

    /// <summary>
    /// The instance of particle rush
    /// </summary>
    private GameObject particleArkRushInstance;


    /// <summary>
    /// Stores the destroy timer of the particle rush
    /// </summary>
    float particleArkRushDestroyTimer;

    /// <summary>
    /// Red Tint Recover Timer
    /// </summary>
	float redTintRecoverTimer;

	//Shader
	int shader_var_topAlpha;

    /// <summary>
    /// The collider of the ship
    /// </summary>
    private BoxCollider m_Collider;

    /// <summary>
    /// Stores the initial collider center of the ship
    /// </summary>
    private Vector3 initColliderCenter;

    /// <summary>
    /// The center of collider when moving forward
    /// </summary>
    private Vector3 movingForwardColliderCenter;

    /// <summary>
    /// Stores initial spotlight position
    /// </summary>
    private Vector3 initSpotlightPos;

    #region adding audio section 20151021

    /// <summary>
    /// Plays the one-shot move-forward sound, while s_Audio plays the looping movement sound.
    /// </summary>
    public AudioSource m_Audio; //main audio source
    public AudioSource s_Audio; //second audio source

    public AudioClip sfx_moveforward;
    public AudioClip sfx_movementLoop;

    #endregion

    public GameObject fx_revive_prefab;

    /// <summary>
    /// Used at story mode when the heroes look into the need to open the new slot
    /// </summary>
    [HideInInspector]
    public GameObject RightSlotOccupier;

    /// <summary>
    /// Flag for story mode paired with RightSlotOccupier; nothing in this class reads or writes it.
    /// </summary>
    public bool IsRightSlotOccupied {
        get;
        set;
    }

    /// <summary>
    /// Stores the listenings
    /// </summary>
    void OnEnable() {
        DamagableHeroLogic.OnHeroDamaged += HandleOnPlayerDamaged;
        BattleController.OnGoToNextStage += GameController_OnGoToNextLevel;
        BattleController.OnStageStart += GameController_OnLevelStart;
    }


    /// <summary>
    /// Removes the listenings
    /// </summary>
    void OnDisable() {
		// Clears the global tint so a disabled ship does not leave the whole scene tinted red.
		Shader.SetGlobalFloat (shader_var_topAlpha, 0);
        DamagableHeroLogic.OnHeroDamaged -= HandleOnPlayerDamaged;
        BattleController.OnGoToNextStage -= GameController_OnGoToNextLevel;
        BattleController.OnStageStart -= GameController_OnLevelStart;
    }

    void Awake(){
		// Cached once in Awake so the tint calls below use the ID rather than the string each
		// time.
		shader_var_topAlpha = Shader.PropertyToID ("top_alpha");
    }

    /// <summary>
    /// Handles the event the boss/player is damaged
    /// </summary>
    void HandleOnPlayerDamaged(Hero sender, CalculatedDamageData damageData) {
        // Update the RedTint
        redTintRecoverTimer = redTintRecoverTime;
		// Any hero damage snaps the global red tint fully on and restarts the fade timer.
		Shader.SetGlobalFloat (shader_var_topAlpha, 1);
    }

    /// <summary>
    /// Destroy speed line when a new level start
    /// </summary>
    void GameController_OnLevelStart(int curLevel){
        SingleInstance<PinballUtility>.Instance.DestroySpeedLine();
    }

    /// <summary>
    /// When game controller is moving to next stage
    /// </summary>
    /// <param name="curLevel"></param>
    void GameController_OnGoToNextLevel(int curLevel) {
        // The delay and the speed lines run as a coroutine, so they stop if this object is
        // disabled.
        StartCoroutine(GoToNextLevel());
    }


    /// <summary>
    /// Gather references
    /// </summary>
    void Start() {
        if(heroStandPoint == null)
            heroStandPoint = transform.Find("Ship_only/hero_standpoint");
        heroSpotLight.enabled = false;
        initSpotlightPos = heroSpotLight.transform.localPosition;

        cannonTransform = transform.Find("CannonPosition");
        cameraTransform = transform.Find("CameraPosition");
        particleArkRushTransform = transform.Find("ArkRushParticlePosition");

        cannonGroup = GameObject.Find("Cannon Group");
        mainCameraGroup = GameObject.Find("Main Camera Group");

        // initColliderCenter is never assigned in this class, so both values stay at their
        // defaults, and the z assignment below leaves z unchanged.
        movingForwardColliderCenter = initColliderCenter;
        movingForwardColliderCenter.z = movingForwardColliderCenter.z;

        // Adds a MoveToAnimation if none exists, so moveAnim is never null after Start.
        moveAnim = gameObject.GetOrAddComponent<MoveToAnimation>();
    }


    /// <summary>
    /// Performs actions on the particle when moving to next stage
    /// </summary>
    void Update() {
        // Counts down after a finished move; the first frame it drops below zero, the rush
        // particle is destroyed and the timer parks at zero.
        if(particleArkRushDestroyTimer > 0) {
            particleArkRushDestroyTimer -= Time.deltaTime;
        }
        else if(particleArkRushDestroyTimer < 0) {
            particleArkRushDestroyTimer = 0;

            Destroy(particleArkRushInstance);
        }

        // Update red tint
        if(redTintRecoverTimer > 0) {
            // Uses unscaled time so the tint still fades while the game is paused or slowed.
            redTintRecoverTimer -= Time.unscaledDeltaTime;

            // Change the color
            if(redTintRecoverTimer < redTintRecoverTime * 0.5f) {
				Shader.SetGlobalFloat (shader_var_topAlpha, Mathf.Lerp (0, 1, redTintRecoverTimer / (redTintRecoverTime * 0.5f)));
            }
        }
        else if(redTintRecoverTimer < 0) {
            redTintRecoverTimer = 0;
			Shader.SetGlobalFloat (shader_var_topAlpha, 0);
        }
    }


    /// <summary>
    /// Retrives the spot light to the initial position
    /// </summary>
    public void ResetSpotLightPosition() {
        heroSpotLight.transform.localPosition = initSpotlightPos;
    }

    /// <summary>
    /// Start to go forward to the next level. Spawns the speed lines
    /// </summary>
    IEnumerator GoToNextLevel() {
        yield return new WaitForSeconds(waitBeforeMoveTime);

        OnMoveForward();

        // Create speedline when the ship moves forward
        if(createSpeedLine) {
            // With the default speedLineCreateTime of 1 this waits zero seconds, so speed lines
            // start right after the move begins.
            yield return new WaitForSeconds(speedLineCreateTime - 1);
            SingleInstance<PinballUtility>.Instance.CreateSpeedLine();
        }
    }


    /// <summary>
    /// Tell ship to go towards next stage
    /// </summary>
    public void OnMoveForward() {
        isMovingForward = true;

        shipArrivePoint = SingleInstance<BattleController>.Instance.CurrentStage.ShipArrivalPoint;

        // Without an arrival point the ship stays put: no camera shake, particles or sound, and
        // isMovingForward stays true.
        if(shipArrivePoint == null) {
            Debug.LogError("Cannot find ship arrivePoints");
            return;
        }

        // On the last stage the ship does not move, so OnFinishedMove never runs and StartStage is
        // not called from here.
        if(SingleInstance<BattleController>.Instance.CurrentStageId < SingleInstance<BattleController>.Instance.TotalStageNum) {
            moveAnim.MoveTo(shipArrivePoint.position, moveForwardTime, EaseType.easeInOutQuad, null, OnFinishedMove);

        }

        // Shake the camera
        SingleInstance<PinballUtility>.Instance.CameraShake(moveForwardTime, 0.3f, 30f, 2, false);


        // Parented with local position zeroed so the rush effect travels with the ship.
        particleArkRushInstance = Instantiate(particleArkRushPrefab, particleArkRushTransform.position, particleArkRushTransform.rotation) as GameObject;
        particleArkRushInstance.transform.SetParent(particleArkRushTransform, false);
        particleArkRushInstance.transform.localPosition = Vector3.zero;

        // Only m_Audio is checked; s_Audio is also used here and is assumed assigned whenever
        // m_Audio is.
        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_moveforward, false);
            AudioManager.PlayAudio(s_Audio, sfx_movementLoop, true, 1.5f);//need more delay to catch up
        }

    }


    /// <summary>
    /// Called when the ship is moved forward, let the battle controller to hanlde new stage
    /// </summary>
    void OnFinishedMove(GameObject go) {
        if (particleArkRushInstance != null)
        {
            // Stopping emission first lets live particles fade out before the Update timer
            // destroys the instance.
            particleArkRushInstance.GetComponent<ParticleSystem>().Stop();
        }

        particleArkRushDestroyTimer = particleArkRushDestroyTime;

        isMovingForward = false;

        // The next stage starts only once the ship has arrived.
        SingleInstance<BattleController>.Instance.StartStage();

        if(m_Audio != null)
        {
            AudioManager.Stop(m_Audio);
            AudioManager.Stop(s_Audio);
        }
    }

    public void SpawnReviveBlast() {
        if(fx_revive_prefab != null)
            Instantiate(fx_revive_prefab, SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position, fx_revive_prefab.transform.rotation);
    }
}
