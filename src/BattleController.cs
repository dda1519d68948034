using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using Rewired;
using ZombieRollerz;

/// <summary>
/// 战斗控制器。Initializes the battle and use it to drive each stage. 
/// It is defined as a singleton. It also contains many public properties for
/// external classes to query the state of the battle. It also propagates
/// delegation related to battles.
/// </summary>
public class BattleController : SingleInstance<BattleController> {
	public enum State {
		initializing,
		inStage,
		clearStage,
		betweenStage,
		battleOver,
	}

	public enum Result {
		none,
		lose,
		win,
	}

	private State currentState;
	private Result currentBattleResult = Result.none;
	private LevelMode currentLevelMode;
	public int currentStageId;

	// Elements controling battle flow
	private bool gamePaused = false;
	private bool lossSettled = false;

	// Statistics stuff updated in other places
	private int startBattleTime = -1;
	private int curBattleTime;
	private int lastBattleTime;

	private ScenesGroup sceneGroup;
	private List<LevelLogic> stages;

	#region Member instances
	private ShipLogic ship;
	private CannonLogic cannon;
	private CameraLogic cameraLogic;
	private DynamicLevelGenerationData dynamicLevelGenerationData;
	#endregion

	#region Parameters
	private bool isApplicationQuit;

	private float retrieveBallCooldownTimer;
	private float retrieveBallCooldown = 4f;
	private float switchHeroCooldownTimer;
	private float switchHeroCooldown = 5f;
	public bool canSwitchHero = true;

	public bool canCastSkill = true;

	public int numberOfDeathsAndRevives;

	/// <summary>
	/// The number of times the hero dies in this run. 23:59 11/5/2015
	/// </summary>
	public int currentHeroDeaths;

	/// <summary>
	/// The number of times all kinds of ultimate skill used. 23:59 11/5/2015
	/// </summary>
	public int skillUsesTotal;

	/// <summary>
	/// The number of times all kinds of ultimate skill used during the current stage.
	/// </summary>
	public int skillUsesStage;

	/// <summary>
	/// The total amount of damage dealt. 23:59 11/5/2015
	/// </summary>
	public int damageDealt;

	/// <summary>
	/// The total amount of hurt received. 23:59 11/5/2015
	/// </summary>
	public int totalDamageCountReceived;

	/// <summary>
	/// The total amount of damage received.
	/// </summary>
	public int totalDamageReceived;

	/// <summary>
	/// The number of props ball either hit or collided. 23:59 11/5/2015
	/// </summary>
	public int propsDestroyed;

	/// <summary>
	/// The number of times player retrieve his ball. 23:59 11/5/2015
	/// </summary>
	public int ballLossRetrieve;

	/// <summary>
	/// The number of times the ball is aimed as a direct shot.
	/// </summary>
	public int directShoot;

	/// <summary>
	/// The number of times the flips are pressed. (total)
	/// </summary>
	public int flipperPresses;

	private float averageFPS;
	private int frames;

	#region Variables for battle result panel
	public int freeReviveTime;
	public bool gotNewSoloBadge;
	public bool inTutorial;
	public bool isDisableSkillHint;
	public bool isImmortal = false;
	public bool forbidStrategy = false;
	public LevelStarRatingLogic starRatingLogic;
	public int shadowDistance = 40;
	public float energyDropMultiplier = 1;
	public float gemMultiplier = 1;
	public float coinMultiplier = 1;
	public int videoReviveTime = 1;
	public int gemReviveTime = 1;
	public AudioClip[] ballLoss1;
	public AudioClip[] ballLoss2;
	public AudioClip[] ballRetrieve;
	public AudioClip[] playerHasEnoughEnergy;
	public float dropRateMultiplier;
	public float dropAmountMultiplier;
	#endregion

	#region Scoring:
	private int levelScore;

	#region Accuracy
	public int accuracyHits;
	public int accuracyMisses;
	#endregion

	/// <summary>
	/// The challenges set to varify whether the player has made the best performance among peers.
	/// </summary>
	public List<LevelChallenge> challenges = null;

	public List<LevelChallenge> levelMods = null;

	/// <summary>
	/// Whether the last pinball is on ground. Used for determining the bonus of cannon.
	/// </summary>
	public bool LastPinballOnGround;

	/// <summary>
	/// The last pinball position. After the ball dissapears, pinball position will be destroyed, we 
	/// need to cache pinball position information.
	/// </summary>
	public Vector3 LastPinballPosition;

	/// <summary>
	/// The last pinball velocity before the pinball disapper.
	/// </summary>
	public Vector3 LastPinballVelocity;
	#endregion
	#endregion

	#region Zombie related
	[HideInInspector] public bool hasConstantBallForce = false;
	[HideInInspector] public bool hasConstantZombieForce = false;
	[HideInInspector] public bool unlockZombieHorizontalPositionConstraints = false;
	[HideInInspector] public bool keepPinballVelocityInSlowMotion = false;
	[HideInInspector] public bool unlockPinballVerticalPositionConstraints = false;
	[HideInInspector] public bool addBounceForceToPinball = false;

	/// <summary>
	/// The zombie damage multiplier whcih can be modify by other gameobject, e.g. Boss. 
	/// Its value will increase as game goes for a longer time.
	/// </summary>
	public CustomAttribute zombieDamageMultiplier;
	/// <summary>
	/// The additional energy drop rate threshold. It is set by other gameobject.
	/// </summary>
	[HideInInspector] public int additionalEnergyDropThreshold;
	private AttributeModifier globalZombieHpMod = null;
	private AttributeModifier globalZombieAttackMod = null;
	private AttributeModifier globalZombieElemAttackMod = null;
	private AttributeModifier globalZombieMovespeedMod = null;
	private AttributeModifier globalZombieAttackIntervalMod = null;
	#endregion

	#region Ball related
	/// <summary>
	/// The additional energy drop message modifier.
	/// </summary>
	[HideInInspector] public int additionalEnergyDropAmountModifier;
	[HideInInspector] public float additionalFalldownTime;
	#endregion

	#region Cannon related
	[HideInInspector] public bool canUseFlipperOnCannonActivated = false;
	public const float counterAttack_damageMultiplier = 2.0f;
	public const float bullseyeAttack_damageMultiplier = 3.0f;
	public CustomAttribute reloadingCooldownAttribute;
	public CustomAttribute CounterDamageMultiplier;
	public CustomAttribute BullsEyeDamageMultiplier;
	public CustomAttribute pinballOutOfBoundDamageMultiplier;
	private float lastPressEscapeTime;
	private const float responseToEscapeButtonInterval = 0.5f;

	// maximum amount of money the player can achieve in a level
	private int maxDroppableAmount_gold = 10000;
	private int maxDroppabelAmount_gem = 4;
	private int spentVitalityMultiplier = 1;
	public bool isCannonAutomatic = true;

	[HideInInspector] public float additionalExplosionRadiusMultiplier = 1.0f;
	[HideInInspector] public bool supportCounterAttack = true;
	[HideInInspector] public float zombieScaleMultiplier = 1;
	[HideInInspector] public float zombieMaxScale = 99f;
	[HideInInspector] public float zombieMaxHpMultiplier = 1;
	[HideInInspector] public float retrieveBallIntervalMultiplier = 1f;
	public float strategyModeSlowMotionDegree = 0.1f;
	[HideInInspector] public Vector3 constantBallForce = Vector3.zero;
	[HideInInspector] public Vector3 constantZombieForce = Vector3.zero;
	[HideInInspector] public float pinballMaxVelocityMultipiler = 1f;
	[HideInInspector] public float pinballZAxisForceMultiplier = 1f;
	[HideInInspector] public float normalBounceStengthMultiplier = 1f;
	[HideInInspector] public bool enablePinballDirectionIndicator = true;
	[HideInInspector] public bool slowmotionInStrategyMode = true;
	[HideInInspector] public bool enableCannonBonus = true;
	[System.NonSerialized] // Cannot support serialzation for now. 
	[HideInInspector] public bool enableBullseye = true;
	#endregion

	#region Skill Effect related

	// extra levels of healing applied [0,2]
	public HealingLevel preventHeroHealingLevel { get; set; }
	public HealingLevel preventEnemyHealingLevel { get; set; }

	public bool disableEnergyItem { get; set; }

	public bool disableFlipperSlowEffect { get; set; }

	public bool bloodMagic { get; set; }

	public int bloodMagicEnergyToHpMul = 5;
	public int bloodMagicEnergyRegenToHpMul = 5;
	private float droppableLootAmountMultiplier = 1.0f;
	#endregion

	private float timeScaleBeforePauseBattle = 1f;
	private MiniStage currentMiniStage;

	protected BattleController() {
	}

	/// <summary>
	/// Both progress values divide by the cooldown; a cooldown set to 0 gives NaN.
	/// </summary>
	public float SwitchHeroCooldownProcess { get { return switchHeroCooldownTimer / switchHeroCooldown; } }
	public float RetrieveBallCooldownProcess { get { return retrieveBallCooldownTimer / retrieveBallCooldown; } }

	public float DroppableLootAmountMultiplier { get { return droppableLootAmountMultiplier; } }

	public bool useDebugToWin { get; set; }

	#region Force parameter
	public bool forceNoRevive { get; set; }
	public bool forceHideGenericUI { get; set; }
	#endregion

	#region Battle events:
	public static event System.Action<bool> OnBattlePaused;
	public static event System.Action OnBattleBegan;
	public static event System.Action<int> OnEnterNextStage;
	public static event System.Action<int> OnStageStart;
	public static event System.Action<int> OnStageFinished;
	public static event System.Action<int> OnGoToNextStage;
	public static event System.Action<int, bool> OnBattleOver;
	public static event System.Action OnBattleQuit;
	public static event System.Action<int> OnAllBallDisappear;
	public static event System.Action<int> OnEnterStrategyMode;
	public static event System.Action<int> OnExitStrategyMode;
	public static event System.Action<int> OnEnterCinematic;
	public static event System.Action<int> OnExitCinematic;
	public static List<System.Action<int>> OnStageStartCallbackList = new List<System.Action<int>>();
	public static List<System.Action<int>> OnStageFinishedCallbackList = new List<System.Action<int>>();
	public static List<System.Action<int, bool>> OnBattleOverCallbackList = new List<System.Action<int, bool>>();
	public static List<System.Action<int>> OnEnterStrategyModeCallbackList = new List<System.Action<int>>();
	public static List<System.Action<int>> OnExitStrategyModeCallbackList = new List<System.Action<int>>();
	#endregion

	private PinballGameLogic _mainBall;

	#region Refence to managers
	[Header("Reference to managers")]
	public HeroFeverManager feverManager;
	public HeroPowerUpManager powerupManager;
	public MainLightLogic mainLight;
	public SkyboxManager skyboxManager;
	public ComboManager comboManager;
	public GameObjectPool gameObjectPool;
	#endregion

	private int shader_var_showelement;

	#region Properties (MonoBehaviors and Prefabs):

	public PinballGameLogic MainBall {
		get {
			// The main ball is looked up lazily from the current hero; if any link in the chain is
			// null it stays null and is tried again later.
			if (_mainBall == null) {
				try {
					_mainBall = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyBall;
				} catch (System.NullReferenceException) {
				}
			}
			return _mainBall;
		}
		set {
			_mainBall = value;
		}
	}
	#endregion

	#region Properties (Simple):
	/// <summary>
	/// Gets a value indicating whether this <see cref="BattleController"/> game paused.
	/// Only API to UI and other systems.
	/// </summary>
	/// <value><c>true</c> if game paused; otherwise, <c>false</c>.</value>
	public bool GamePaused {
		get { return gamePaused; }
	}

	/// <summary>
	/// The ID of the starting stage that decides which stage to initialize when a battle begins.
	/// This must be set before the battle air-init function is called.
	/// It will be clamped to total stage number if FirstStageID exceeds the range
	/// of StageList.
	/// </summary>
	/// <value>The first stage I.</value>
	public int FirstStageId { get; set; }

	/// <summary>
	/// The ID indicating the current stage.
	/// </summary>
	/// <value>The current stage ID.</value>
	public int CurrentStageId { get { return currentStageId; } }

	/// <summary>
	/// The total number of stages this battle has.
	/// </summary>
	/// <value>The total stage number.</value>
	public int TotalStageNum { get { return stages.Count; } }

	/// <summary>
	/// The ID of the final stage.
	/// </summary>
	/// <value>The final stage I.</value>
	public int FinalStageId { get { return TotalStageNum - 1; } }

	/// <summary>
	/// Gets the stages. Only API to UI and other systems.
	/// </summary>
	/// <value>The stages.</value>
	public List<LevelLogic> Stages { get { return stages; } }

	/// <summary>
	/// Gets the last stage.
	/// </summary>
	/// <value>The last stage.</value>
	public LevelLogic LastStage {
		get {
			if (stages.Count == 0) {
				return null;
			}
			// The first stage has no previous stage, so null is returned.
			if (currentStageId == 0) {
				return null;
			}
			return stages[currentStageId - 1];
		}
	}

	/// <summary>
	/// Gets the current stage. Only API to UI and other systems.
	/// </summary>
	/// <value>The current stage.</value>
	public LevelLogic CurrentStage {
		get {
			if (stages == null || stages.Count == 0) {
				return null;
			}
			// Throws if the stage id is past the list end; callers rely on the id being kept in
			// range.
			return stages[currentStageId];
		}
	}

	/// <summary>
	/// Gets the next stage.
	/// </summary>
	/// <value>The next stage.</value>
	public LevelLogic NextStage {
		get {
			if (stages.Count == 0) {
				return null;
			}
			// On the last stage, NextStage returns the current stage rather than going past the
			// end.
			if (currentStageId == stages.Count - 1) {
				return stages[currentStageId];
			}
			return stages[currentStageId + 1];
		}
	}

	/// <summary>
	/// Gets the battle start time. Only API to UI and other systems.
	/// </summary>
	/// <value>The battle start time.</value>
	public int StartBattleTime {
		get { return startBattleTime; }
	}

	/// <summary>
	/// Gets the current battle time. Only API to UI and other systems.
	/// </summary>
	/// <value>The current battle time in seconds.</value>
	public int CurrentBattleTime {
		get {
			// Before the battle starts the time is 0; after battle over it stays frozen at the
			// last computed value.
			if (startBattleTime < 0) {
				curBattleTime = 0;
				return 0;
			}
			if (currentState != State.battleOver) {
				curBattleTime = (int)(Time.time - startBattleTime);
			}
			return curBattleTime;
		}
	}

	/// <summary>
	/// Gets the last battle time. Only API to UI and other systems.
	/// </summary>
	/// <value>The last battle time.</value>
	public int LastBattleTime {
		get { return lastBattleTime; }
	}

	/// <summary>
	/// Gets the scene group instance.
	/// </summary>
	/// <value>The battle scene group.</value>
	public ScenesGroup GetSceneGroup {
		get { return sceneGroup; }
	}

	/// <summary>
	/// Gets the current battle result. This is most interested by level and UI.
	/// This value always returns "None" before the player either wins the battle
	/// or loses it.
	/// </summary>
	/// <value>The current battle result.</value>
	public Result CurrentBattleResult {
		get { return currentBattleResult; }
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="BattleController"/>
	/// is formally started.
	/// </summary>
	/// <value><c>true</c> if this instance battle has been initialized; otherwise, <c>false</c>.</value>
	public bool IsBattleBegan { get; set; }

	/// <summary>
	/// The current battle difficulty.
	/// </summary>
	/// <value>The current battle difficulty.</value>
	public LevelDifficulty CurrentDifficulty { get; set; }

	/// <summary>
	/// Gets a value indicating whether this <see cref="BattleController"/> is in cinematic.
	/// </summary>
	/// <value><c>true</c> if in cinematic; otherwise, <c>false</c>.</value>
	public bool InCinematic { get; set; }

	/// <summary>
	/// Gets a value indicating whether this <see cref="BattleController"/> is
	/// in slow motion, strategy mode, which would probably let the player aim
	/// their ball better. Only API to Cannon logic.
	/// </summary>
	/// <value><c>true</c> if in strategy mode; otherwise, <c>false</c>.</value>
	public bool InStrategyMode { get; set; }

	/// <summary>
	/// Gets the cannon.
	/// </summary>
	/// <value>The cannon.</value>
	public CannonLogic Cannon {
		get { return cannon; }
	}

	/// <summary>
	/// Gets the ship.
	/// </summary>
	/// <value>The ship.</value>
	public ShipLogic Ship {
		get { return ship; }
	}

	/// <summary>
	/// Gets the ship stim.
	/// </summary>
	/// <value>The ship stim.</value>
	public GameObject ShipStim {
		get { return ship.shipStimPoint; }
	}

	/// <summary>
	/// Gets the camera logic.
	/// </summary>
	/// <value>The camera logic.</value>
	public CameraLogic CameraLogic {
		get { return cameraLogic; }
	}

	/// <summary>
	/// Gets and sets the current battle state. Only API to UI and other systems.
	/// </summary>
	/// <value>The state of the current battle.</value>
	public State CurrentBattleState {
		get { return currentState; }
		set { currentState = value; }
	}

	/// <summary>
	/// The current level mode.
	/// </summary>
	/// <value>The current level mode.</value>
	public LevelMode CurrentLevelMode {
		get { return currentLevelMode; }
	}

	/// <value><c>true</c> if this instance is hero casting spell; otherwise, <c>false</c>.</value>
	public bool IsHeroCastingSpell { get; set; }

	/// <summary>
	/// The kill number counter when battle operates.
	/// </summary>
	/// <value>The number of the zombies already killed.</value>
	public int ZombiesKilledAmount { get; set; }

	public int EliteKilledAmount { get; set; }

	public int MasterKilledAmount { get; set; }
	#endregion				// Simple Properties

	public DynamicLevelGenerationData CurrentDynamicLevelGenerationData {
		get { 
			return dynamicLevelGenerationData;
		}
	}

	/// <summary>
	/// The sum of level materials gained from non-item drop mechanism, e.g. killing zombies & masteries.
	/// </summary>
	/// <value>The level bank contains the amount of gained diff items in current battle.</value>
	public Dictionary<ItemType, int> LevelBank { get; set; }

	/// <summary>
	/// if the player has picked up the level complete reward
	/// </summary>
	public bool PickedLevelCompleteReward { get; set; }

	/// <summary>
	/// Gets or sets the maximum droppable amount gold.
	/// </summary>
	/// <value>The max droppable amount_gold.</value>
	public int MaxDroppableAmount_gold { 
		get {
			return maxDroppableAmount_gold;              // not multiplyed by event here; multiplied in LevelStarRatingLogic as a flat reward
		}
		set {
			maxDroppableAmount_gold = Mathf.Clamp(value, 0, int.MaxValue);
		}
	}
	public int MaxDroppableAmount_gem { 
		get { 
			return maxDroppabelAmount_gem;          // not multiplied by event here; multiplied in LevelStarRatingLogic as a flat reward percentage 
		}
		set {
			maxDroppabelAmount_gem = Mathf.Clamp(value, 0, int.MaxValue);
		}
	}

	public bool PauseZombieBehavior { get; set; }
	/// <summary>
	/// The amount of vitality multiplier that player spent. By default, the value should be 1.
	/// </summary>
	public int SpentVitalityMultiplier {
		get { return spentVitalityMultiplier; }
	}

	#region Global Zombie Attirbute Modifier
	public AttributeModifier GlobalZombieHpMod {
		get { return globalZombieHpMod; }
	}

	public AttributeModifier GlobalZombieAttackMod {
		get { return globalZombieAttackMod; }
	}

	public AttributeModifier GlobalZombieElemAttackMod {
		get { return globalZombieElemAttackMod; }
	}

	public AttributeModifier GlobalZombieMovespeedMod {
		get { return globalZombieMovespeedMod; }
	}

	public AttributeModifier GlobalZombieAttackIntervalMod {
		get { return globalZombieAttackIntervalMod; }
	}
	#endregion

	#region Others
	public bool ignoreRainyEffectOnBall { get; set; }
	/// <summary>
	/// addition elemental relation damage add to weakness, subract from strength if present. Value should be in (-1.5, 1.5).
	/// </summary>
	/// <value>The extra elemental relation effect.</value>
	public float extraElementalRelationEffect { get; set; }
	/// <summary>
	/// A critical hit on a zombie whose health is below this share of its maximum deals
	/// fatalDamageMultiplier times the damage.
	/// </summary>
	public float fatalHealthThreshold { get; set; }
	public float fatalDamageMultiplier { get; set; } = 1f;
	/// <summary>
	/// Taken from the defense of every zombie that is hit.
	/// </summary>
	public int zombieDefenseReduction { get; set; }
	public bool zombieRangedProjectileReduction { get; set; }
	public float additionalRewardRateMultiplier { get; set; } = 1f;
	#endregion

	#region Init and Update:
	void OnEnable() {
		// Set up global events
		LevelLogic.OnStageObjectiveAchieved += CheckLevelObjective;
		Player.OnPlayerKilled += HandleOnPlayerKilled;
		PinballGameLogic.OnBallActivated += SetMainballTo_OnBallSpawned;
		PinballGameLogic.OnBallDisappear += PinballGameLogic_OnBallDisappear;
		PinballGameLogic.OnBallOutOfBounds += PinballGameLogic_OnBallOutOfBounds;

		HeroSpellCaster.OnHeroCastSkillBegin += HeroSpellCaster_OnHeroCastSkillBegin;
		HeroSpellCaster.OnHeroCastSkillFinished += HeroSpellCaster_OnHeroCastSkillFinished;

		DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;
		HeroSequence.OnSwitchedHero += HeroSequence_OnSwitchedHero;

		DamagableHeroLogic.OnHeroDead += HandleOnHeroKilled;
	}

	void OnDisable() {
		LevelLogic.OnStageObjectiveAchieved -= CheckLevelObjective;
		Player.OnPlayerKilled -= HandleOnPlayerKilled;

		PinballGameLogic.OnBallActivated -= SetMainballTo_OnBallSpawned;
		PinballGameLogic.OnBallDisappear -= PinballGameLogic_OnBallDisappear;
		PinballGameLogic.OnBallOutOfBounds -= PinballGameLogic_OnBallOutOfBounds;

		HeroSpellCaster.OnHeroCastSkillBegin -= HeroSpellCaster_OnHeroCastSkillBegin;
		HeroSpellCaster.OnHeroCastSkillFinished -= HeroSpellCaster_OnHeroCastSkillFinished;

		DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
		HeroSequence.OnSwitchedHero -= HeroSequence_OnSwitchedHero;

		DamagableHeroLogic.OnHeroDead -= HandleOnHeroKilled;

		// ensure the mode is reset to protect some global effects from last game
		ExitSlowMotionAndStrategyMode();

		// Challenges and level mods stop tracking before the lists are dropped, so they no longer
		// react to events.
		if (challenges != null) {
			for (int i = 0; i < challenges.Count; i++) {
				challenges[i].StopTracking();
				challenges[i] = null;
			}

			challenges = null;
		}

		if (levelMods != null) {
			for (int i = 0; i < levelMods.Count; i++) {
				levelMods[i].StopTracking();
				levelMods[i] = null;
			}

			levelMods = null;
		}

		// Clear all static events so we don't re-run hooked things if a level is loaded again in the same scene
		try {
			DamagableZombieLogic.beforeZombieDamagedCallbackList.Clear();
			DamagablePropLogic.beforePropDamagedCallbackList.Clear();
			DamagableHeroLogic.BeforeHeroSufferFatalDamageCallbackList.Clear();
			BallifyLogic.markedZombies.Clear();
			OnStageStartCallbackList.Clear();
			OnStageFinishedCallbackList.Clear();
			OnBattleOverCallbackList.Clear();
			OnEnterStrategyModeCallbackList.Clear();
			OnExitStrategyModeCallbackList.Clear();
			HeroSequence.OnSwitchedHeroCallbackList.Clear();
		} catch {
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) {
				Debug.LogError("Failed to clear static events callbacks.");
			}
		}
	}

	void Awake() {
		shader_var_showelement = Shader.PropertyToID("show_element");
		starRatingLogic = GetComponent<LevelStarRatingLogic>();
		m_Audio = GetComponent<AudioSource>();
		averageFPS = 0;
		frames = 0;

		// Add global battle parameters here
		reloadingCooldownAttribute = new CustomAttribute(15.0f);
		zombieDamageMultiplier = new CustomAttribute(1.0f);
		CounterDamageMultiplier = new CustomAttribute(counterAttack_damageMultiplier);
		BullsEyeDamageMultiplier = new CustomAttribute(bullseyeAttack_damageMultiplier);
		pinballOutOfBoundDamageMultiplier = new CustomAttribute(0.1f);
		// event settlement
		coinMultiplier = 1 + EventActivity.totalGlobalMultiplierBonus(globalMultiplier.CoinDropRate);
		gemMultiplier = 1 + EventActivity.totalGlobalMultiplierBonus(globalMultiplier.GemDropRate);
	}

	void Update() {
		averageFPS += 1f / Time.unscaledDeltaTime;
		frames++;

		if (retrieveBallCooldownTimer > 0) {
			// The retrieve cooldown uses scaled time and so stays frozen while paused; the hero
			// switch cooldown uses unscaled time and keeps running.
			retrieveBallCooldownTimer -= Time.deltaTime;
		} else {
			retrieveBallCooldownTimer = 0;
		}

		if (switchHeroCooldownTimer > 0) {
			switchHeroCooldownTimer -= Time.unscaledDeltaTime;
		} else {
			switchHeroCooldownTimer = 0;
		}

		// Escape is ignored within 0.5 real seconds of the last press, so one press cannot pause
		// and unpause at once.
		if (Input.GetKeyDown(KeyCode.Escape) && Time.realtimeSinceStartup - lastPressEscapeTime > responseToEscapeButtonInterval) {
			lastPressEscapeTime = Time.realtimeSinceStartup;
			if (!gamePaused) {
				PauseOnApplicationDefocus();
			} else {
				UnpauseBattle();
			}
		}
	}
	#endregion

	/// <summary>
	/// Initialize the battle and call it to begin the battle. Only API to Main Game Controller.
	/// </summary>
	public IEnumerator Initalize(DynamicLevelGenerationData dynamicLevelData, int _startStageId = 0) {
		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) {
			Debug.Log("<color=blue>[BATTLE] </color>Start initializing the battle controller...");
		}

		dynamicLevelGenerationData = dynamicLevelData;
		// Vitality multiplier is kept in 1..10.
		spentVitalityMultiplier = Mathf.Clamp(dynamicLevelData.VitalityMultiplier, 1, 10);
		StarRatingDynamicParameters parameters = CurrentDynamicLevelGenerationData.starRatingParameters;

		try {
			LevelPointProgressData levelPoint = Singleton<GlobalGameController>.Instance.currentLevelPointData;
			bool overrideThresholds   = Singleton<GlobalGameController>.Instance.LevelMetaInfo.NeedOverrideLevelStarRatingThresholds(levelPoint.id);
			// Adventure levels marked for it get fixed star thresholds; any failure reading level
			// data keeps the given thresholds.
			if(overrideThresholds && dynamicLevelGenerationData.levelMode == LevelMode.adventure)
				parameters.thresholds = new List<float>() {4000f, 13000f, 18000f};
		} catch {
		}

		starRatingLogic.parameters = parameters;
		FirstStageId = _startStageId;
		currentLevelMode = dynamicLevelData.levelMode;
		ship = FindObjectOfType<ShipLogic>();
		cannon = FindObjectOfType<CannonLogic>();
		cameraLogic = FindObjectOfType<CameraLogic>();

		if (!Singleton<GlobalGameController>.Instance.offlineMode && !Singleton<PlayFabManager>.Instance.isGuestMode) {
			Singleton<CommunicationController>.Instance.SaveDataPrebattle();
		}

		QualitySettings.shadowDistance = shadowDistance;

		LoadingPage loadingCanvas = Singleton<UIGlobalCanvas>.Instance.loadingPage;
		loadingCanvas.AddProgress(0.2f);
		CurrentDifficulty = dynamicLevelGenerationData.fixedDifficulty;

		// stat level zombie hp
		if (CurrentDifficulty == LevelDifficulty.solo) {
			zombieMaxHpMultiplier = 0.3f;
		}

		// powerup[10] special level 'hack'
		if (dynamicLevelGenerationData.freeRevive && CurrentDifficulty == LevelDifficulty.normal) {
			freeReviveTime++;
		}

		#region Calculate boss global buff
		float base_value = dynamicLevelGenerationData.extraZombieAttributeMultiplier;
		// Only elite adventure runs apply the extra multiplier, and it is raised to at least 1 so
		// it can never weaken zombies.
		if (currentLevelMode == LevelMode.adventure && CurrentDifficulty == LevelDifficulty.elite) {
			float mul = dynamicLevelGenerationData.extraZombieAttributeMultiplier_eliteModeMul;
			mul = Mathf.Max(1, mul);
			base_value *= mul;
		}

		// Zombie strength scaling: a non-positive base leaves every multiplier at 1. With base 10
		// on normal: hp 11 (x0.3 on solo gives 3.3), attack 1+4=5, element 1+3=4, speed 1+0.5=1.5.
		float hp = (base_value <= 0)? (0): (base_value);
		++hp;
		hp *= zombieMaxHpMultiplier;
		float attack = (base_value <= 0)? (0): (base_value * 0.4f);
		++attack;
		float elementAttack = (base_value <= 0)? (0): (base_value * 0.3f);
		++elementAttack;
		float speed = (base_value <= 0)? (0): (base_value * 0.05f);
		++speed;
		// Move speed is capped at 4.5, which is reached once the base value is 70 or more.
		speed = Mathf.Min(speed, 4.5f);
		// The attack interval multiplier shrinks as the base grows, held between 0.25 and 1. Base
		// 150 gives 0.5; any base of 75 or less gives 1, and bases of 300 or more give 0.25.
		float attackInterval = (base_value > 0)? (Mathf.Clamp(75.0f / base_value, 0.25f, 1.0f)): (1);

		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW)) {
			Debug.LogFormat("Global buff\nBase: {0}\nHp: {1}\nAtk: {2}\nElem: {3}\nSpeed: {4}\nAttack Interval: {5}", 1 + base_value, hp, attack, elementAttack, speed, attackInterval);
		}

		globalZombieHpMod = new AttributeModifier(hp, AttributeModifierAlgorithmType.LinearMultiplication) { level = 1 };
		globalZombieAttackMod = new AttributeModifier(attack, AttributeModifierAlgorithmType.LinearMultiplication) { level = 1 };
		globalZombieElemAttackMod = new AttributeModifier(elementAttack, AttributeModifierAlgorithmType.LinearMultiplication) { level = 1 };
		globalZombieMovespeedMod = new AttributeModifier(speed, AttributeModifierAlgorithmType.LinearMultiplication) { level = 1 };
		globalZombieAttackIntervalMod = new AttributeModifier(attackInterval, AttributeModifierAlgorithmType.LinearMultiplication) { level = 1 };
		#endregion

		// global multiplier
		dropRateMultiplier = 1.0f + EventActivity.totalGlobalMultiplierBonus(globalMultiplier.ItemDropChance);
		dropAmountMultiplier = 1.0f + EventActivity.totalGlobalMultiplierBonus(globalMultiplier.ItemDropAmount);
		// global level loot multiplier
		droppableLootAmountMultiplier = GlobalSettings.LevelLootMultiplier(dynamicLevelData.levelMode, Singleton<PlayFabManager>.Instance.GetLevelPlayedAmount(Singleton<GlobalGameController>.Instance.currentLevelPointData.id));
		maxDroppableAmount_gold = Mathf.RoundToInt(GlobalSettings.MaxDroppableGoldAmount(dynamicLevelData.levelMode, dynamicLevelData.chapter) * droppableLootAmountMultiplier);
		maxDroppabelAmount_gem = Mathf.RoundToInt(GlobalSettings.MaxDroppableGemAmount(dynamicLevelData.levelMode, dynamicLevelData.chapter) * droppableLootAmountMultiplier);

		if (GlobalGameController.MyShadowQuality == GlobalGameController.ShadowQuality.fast) {
			SingleInstance<BattleController>.Instance.mainLight.mainDirectionalLight.shadows = LightShadows.None;
		}

		sceneGroup = FindObjectOfType<ScenesGroup>();

		// Find child scenes that have been loaded by other mechanism, e.g. Formal level.
		for (int i = 0; i < SceneManager.sceneCount; i++) {
			Scene childScene = SceneManager.GetSceneAt(i);
			// The battle scene itself is left out; every other loaded scene joins the group as a
			// stage source.
			if (childScene.isLoaded && childScene.name != "BattleScene") {
				sceneGroup.Add(childScene);
			}
		}
		
		stages = sceneGroup.stages;

		// If there is no level specified, generate dynamic levels instead.
		if (sceneGroup.stages.Count == 0) {
			LevelGenerator levelGenerator = new LevelGenerator(sceneGroup);
			yield return StartCoroutine(levelGenerator.GeneateLevels(dynamicLevelGenerationData));
		}


		// 调用所有的stage的初始化 initialize()
		for (int i = 0; i < sceneGroup.stages.Count; i++) {
			sceneGroup.stages[i].Initialize();
		}

		yield return null;

		yield return Singleton<ZombiePool>.Instance.StartCoroutine(Singleton<ZombiePool>.Instance.CreateZombieCachesForFirstStage());

		// The start stage is clamped to the last stage when it is past the end.
		if (FirstStageId >= TotalStageNum) {
			FirstStageId = TotalStageNum - 1;
		}

		// the next stage id is the first stage id. CurrentStageID is set to
		// 1 before the stage is actually changed.
		currentStageId = FirstStageId;

		Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(Singleton<GlobalDayTimeController>.Instance.currentDayMoment, true);

		// Set up bar to full, don't make intentional change because it will interfere with the following loading progress.
		Singleton<UIGlobalCanvas>.Instance.loadingPage.UpdateProgress(0.99f);
		Singleton<UIGlobalCanvas>.Instance.loadingPage.UpdateInstantly();

		bool isFadeOut = false;
		Singleton<UIGlobalCanvas>.Instance.screenFader.FadeOut((string param) => { isFadeOut = true; });
		yield return new WaitUntil(() => isFadeOut);

		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) {
			Debug.Log("<color=blue>[BATTLE] </color>Battle Controller is Initialized");
		}

		yield return StartCoroutine(StartBattle());
	}

	IEnumerator StartBattle() {
		// Set up ship to arrive
		ship.transform.position = CurrentStage.ShipArrivalPoint.position;

		Singleton<UIGlobalCanvas>.Instance.loadingPage.UpdateProgress(1.00f);
		ZombiesKilledAmount = 0;
		EliteKilledAmount = 0;
		MasterKilledAmount = 0;
		LevelBank = new Dictionary<ItemType, int>() {{ItemType.gold, 0}, {ItemType.gems, 0}};

		Resources.UnloadUnusedAssets();
		yield return null;

		if (OnBattleBegan != null) {
			OnBattleBegan();
		}

		IsBattleBegan = true;
		yield return new WaitForEndOfFrame();

		#region Spawn all special levels for the level (other than base)
		challenges = new List<LevelChallenge>();
		if ((CurrentDifficulty == LevelDifficulty.elite && currentLevelMode == LevelMode.adventure) || currentLevelMode == LevelMode.weekly || dynamicLevelGenerationData.forceRunChallenges) {
			if (dynamicLevelGenerationData.challengeDataList.Count > 0) {
				for (int i = 0; i < dynamicLevelGenerationData.challengeDataList.Count; i++) {
					LevelChallengeData ch = dynamicLevelGenerationData.challengeDataList[i];
					LevelChallenge instance = LevelChallenge.GetChallengeInstance(ch);

					if (instance != null) {
						if (Singleton<GlobalGameController>.Instance.currentLevelPointData.c == 0 || currentLevelMode == LevelMode.weekly || Singleton<GlobalGameController>.Instance.testAllTutorials) {
							instance.StartTracking();
						} else {
							instance.state = LevelChallenge.State.completedOnce;
						}
						challenges.Add(instance);
					}
				}
			}
		}
		#endregion

		// level mods for spawning
		levelMods = new List<LevelChallenge>();
		InitLevelMod(dynamicLevelGenerationData.levelModAmount, levelMods, dynamicLevelGenerationData.levelModList);

		InitStage();
		yield return new WaitForEndOfFrame();

		Singleton<UIGlobalCanvas>.Instance.screenFader.FadeIn();
		yield return new WaitForSeconds(.5f);

		SingleInstance<BattleUILogic>.Instance.ShowEnterStageUI();

		yield return new WaitForSeconds(2.5f);

		StartStage();

		// 更新开始战斗的时间
		startBattleTime = (int)Time.time;

		yield return null;

		// Start listen to input of pausing of game
		(SingleInstance<BattleUILogic>.Instance.transform.GetComponentInChildren<GamePausePanel>()).Init();

		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) {
			Debug.Log("<color=blue>[BATTLE] </color>Battle starts.");
		}
	}

	public void TogglePauseBattle() {
		if (!gamePaused) {
			PauseBattle();
		} else {
			UnpauseBattle();
		}
	}

	/// <summary>
	/// Pauses the battle. Only API to UI and other systems.
	/// </summary>
	public void PauseBattle() {
		// Pausing twice is a no-op, so the stored time scale is never overwritten with the paused
		// scale of 0.
		if (!gamePaused) {
			System.GC.Collect();
			// Pausing stores the time scale so unpausing can restore a slow-motion scale below 1.
			timeScaleBeforePauseBattle = Time.timeScale;
			SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e13f);
			gamePaused = true;

			if (OnBattlePaused != null) {
				OnBattlePaused(gamePaused);
			}
		}
	}
	/// <summary>
	/// Unpauses the battle. Only API to UI and other systems.
	/// </summary>
	public void UnpauseBattle() {
		if (gamePaused) {
			SingleInstance<PinballUtility>.Instance.StopSlowMotion();
			// Slow motion is restored only if it was active before the pause and the scale is
			// still below 1.
			if (timeScaleBeforePauseBattle < 1 && Time.timeScale < 1) {
				SingleInstance<PinballUtility>.Instance.SlowMotionInstant(timeScaleBeforePauseBattle, 1e13f);
			}
			gamePaused = false;

			if (OnBattlePaused != null) {
				OnBattlePaused(gamePaused);
			}
		}
	}

	#region Stage related:
	public void InitStage() {
		currentBattleResult = Result.none;
		// Enter new stage
		CurrentStage.EnterStage();

		if (OnEnterNextStage != null) {
			OnEnterNextStage(currentStageId);
		}
	}

	/// <summary>
	/// Starts the stage.
	/// </summary>
	public void StartStage() {
		currentState = State.inStage;
		ExitCinematic();

		// disable revive
		if (CurrentStage.HasBoss) {
			videoReviveTime = 0;
			gemReviveTime = 0;
			freeReviveTime = 0;
		}

		// Stage start events
		if (OnStageStart != null) {
			OnStageStart(currentStageId);
		}

		for (int i = 0; i < OnStageStartCallbackList.Count; i++) {
			OnStageStartCallbackList[i](currentStageId);
		}

		CurrentStage.StartStage();

		UnlockCannon();
	}
	#endregion
		
	#region Mini stage stuff:
	/// <summary>
	/// Enters the mini stage. It will lock a few things comparing to entering cinematic
	/// mode (e.g. entering strategy mode is not allowed). Only API to Level Stuff.
	/// </summary>
	/// <param name="miniStage">Stage.</param>
	public void EnterMiniStage(MiniStage miniStage) {
		// Zombies are held while the camera moves to the mini stage; ExitMiniStage releases them.
		PauseZombieBehavior = true;
		currentMiniStage = miniStage;
		// Move the camera to this place
		Vector3 vec = cameraLogic.transform.position;
		vec.x = miniStage.transform.position.x;
		cameraLogic.MoveTo(vec, 1f);
		Singleton<UIGlobalCanvas>.Instance.screenFader.FadeOut((string obj) => {
				Singleton<UIGlobalCanvas>.Instance.screenFader.FadeIn();
			});
	}

	public void ExitMiniStage() {
		PauseZombieBehavior = false;
		currentMiniStage = null;
	}

	/// <summary>
	/// Enters the cinematic. Only API to Level Stuff.
	/// </summary>
	public void EnterCinematic(MovieMaskStyle moveMaskStyle = MovieMaskStyle.normal, bool toggleGlobalVariable = true) {
		if (toggleGlobalVariable) {
			PauseZombieBehavior = true;
		}
		SingleInstance<PinballUtility>.Instance.CreateMovieMask(moveMaskStyle);

		InCinematic = true;

		if (OnEnterCinematic != null) {
			OnEnterCinematic(currentStageId);
		}
	}

	/// <summary>
	/// Exits the cinematic. Only API to Level Stuff.
	/// </summary>
	public void ExitCinematic() {
		PauseZombieBehavior = false;
		SingleInstance<PinballUtility>.Instance.DestroyMovieMask();

		InCinematic = false;
		if (OnExitCinematic != null) {
			OnExitCinematic(currentStageId);
		}
	}
	#endregion

	#region Battle end handling logic:
	private void updateQuestsAndStats() {
		int playerFarthestLevel = Singleton<GlobalGameController>.Instance.currentLevelPointData == null ? 1 : Singleton<GlobalGameController>.Instance.currentLevelPointData.id;

		Singleton<QuestPool>.Instance.advanceCollectQuests(collectQuest.collectType.gold, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins);
		Singleton<QuestPool>.Instance.advanceCollectQuests(collectQuest.collectType.gems, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds);
		Singleton<Statistics>.Instance.addValue(Statistics.trackedStatistic.S_Gems_Collected, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds);
		Singleton<Statistics>.Instance.addValue(Statistics.trackedStatistic.S_Gold_Collected, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins);
		Singleton<QuestPool>.Instance.advanceLevelCompleteQuests(levelScore, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence,
            levelCompleteQuest.completeType.score, CurrentDifficulty, currentLevelMode, currentBattleResult, currentHeroDeaths, skillUsesTotal, totalDamageCountReceived, propsDestroyed,
			ballLossRetrieve, Singleton<GlobalGameController>.Instance.m_DynamicLevelGenerationData.GetRating(CurrentDifficulty), Singleton<GlobalGameController>.Instance.currentSurvivalModeTier);
		Singleton<QuestPool>.Instance.advanceLevelCompleteQuests(1, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence, levelCompleteQuest.completeType.level,
            CurrentDifficulty, currentLevelMode, currentBattleResult, currentHeroDeaths, skillUsesTotal, totalDamageCountReceived, propsDestroyed,
			ballLossRetrieve, Singleton<GlobalGameController>.Instance.m_DynamicLevelGenerationData.GetRating(CurrentDifficulty), Singleton<GlobalGameController>.Instance.currentSurvivalModeTier);
		Singleton<QuestPool>.Instance.advanceLevelCompleteQuests(playerFarthestLevel, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence,
            levelCompleteQuest.completeType.specificLevels, CurrentDifficulty, currentLevelMode, currentBattleResult, currentHeroDeaths, skillUsesTotal, totalDamageCountReceived, propsDestroyed,
			ballLossRetrieve, Singleton<GlobalGameController>.Instance.m_DynamicLevelGenerationData.GetRating(CurrentDifficulty), Singleton<GlobalGameController>.Instance.currentSurvivalModeTier);

		Activity.completeLevel_Add(1, currentBattleResult, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence, playerFarthestLevel, CurrentLevelMode, CurrentDifficulty, currentHeroDeaths,
			skillUsesTotal, totalDamageCountReceived, CurrentBattleTime);

		List<PlayFab.ClientModels.StatisticUpdate> statisticsToUpdate = new List<PlayFab.ClientModels.StatisticUpdate>(Singleton<Statistics>.Instance.createStatisticUpdateList());

		// update survival score
		if (currentLevelMode == LevelMode.survival) {
			SingleInstance<BattleUILogic>.Instance.postBattlePanel.survivalPreviousScore = Singleton<Statistics>.Instance.getValue(Statistics.trackedStatistic.S_Highest_Survival_Score);
			int phase = CurrentStage.CurrentPhase;
			if (CurrentBattleResult == Result.win) {
				// Both branches land on the last phase actually cleared: a win has already moved
				// CurrentPhase on, a loss has not, so the loss subtracts one.
				phase = CurrentStage.CurrentPhase;             // win is put into next phase, e.g. In stage 1, win set to 2, then minus one back to CurrentPhase is 1. Same for lose, but we give lose in advance to actually simulate this logic.
			} else {
				phase = CurrentStage.CurrentPhase - 1;
			}
			int currentTier = Singleton<GlobalGameController>.Instance.currentSurvivalModeTier;
			starRatingLogic.SettleScore(this, playerFarthestLevel, currentTier, phase, currentBattleResult);

			int prevScore = starRatingLogic.survivalScore;
			if (currentLevelMode == LevelMode.survival) {
				SingleInstance<BattleUILogic>.Instance.postBattlePanel.survivalCalculatedScore = prevScore;
				// tally phase and time
				phase += 100 * currentTier;
				phase *= 10000;
				// The time bonus is kept in 0..9999 so it never spills into the phase digits;
				// battles longer than 10000 seconds get no bonus.
				phase += Mathf.Clamp(10000 - this.curBattleTime, 0, 9999);		// give time bonus
			}

			PlayFab.ClientModels.StatisticUpdate scoreUpdate = new PlayFab.ClientModels.StatisticUpdate();
			scoreUpdate.StatisticName = "Highest_Survival_Score";
			scoreUpdate.Value = prevScore;
			statisticsToUpdate.Add(scoreUpdate);

			PlayFab.ClientModels.StatisticUpdate phaseUpdate = new PlayFab.ClientModels.StatisticUpdate();
			phaseUpdate.StatisticName = "Highest_Survival_Phase";
			phaseUpdate.Value = phase;
			statisticsToUpdate.Add(phaseUpdate);

			Singleton<Statistics>.Instance.setHighestValue(Statistics.trackedStatistic.S_Highest_Survival_Phase, phase);
			Singleton<Statistics>.Instance.setHighestValue(Statistics.trackedStatistic.S_Highest_Survival_Score, prevScore);
		}

		Singleton<PlayFabManager>.Instance.updateStatistics(statisticsToUpdate);

		Singleton<PlayFabManager>.Instance.updatePlayerTeam();

		// clutch count
		if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count >= 2) {
			int totalHeroesDead = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.FindAll(
										delegate(Hero hero) {
											return hero.MyGameObject.GetComponent<IHealth>().CurrentHP == 0;
										}).Count;
			int lastHeroAlive = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.FindAll(
										delegate(Hero hero) {
											return hero.MyGameObject.GetComponent<IHealth>().CurrentHP == 1;
										}).Count;
			// Clutch needs two or more heroes, exactly one left alive, and that hero on exactly 1
			// HP.
			if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count - totalHeroesDead == 1 && lastHeroAlive == 1) {		// there's more than one hero and the last hero alive has 1 hp
				Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.Clutch);
			}
		}
	}

	public void LoseBattleAndNoRevive() {
		StartCoroutine(LoseAndNoReviveCoroutine());
	}

	IEnumerator LoseAndNoReviveCoroutine() {
		if (currentState == State.battleOver) {
			yield break;
		}

		if (CurrentBattleResult == Result.none) {
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) {
				Debug.Log("<color=blue>[BATTLE] </color>Player loses the battle and can not revive his heroes.");
			}

			currentBattleResult = Result.lose;
			// Setting battleOver first blocks a second loss or a win from running while this
			// coroutine waits on the network retry window.
			currentState = State.battleOver;  // important! This is used to stop repeatly

			// While earlier uploads are unsent, the result screen waits until they all succeed;
			// the first level point is exempt.
			if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 1 && !Singleton<CommunicationController>.Instance.preRequestsAllSuccess && !Singleton<UIGlobalCanvas>.Instance.ExistMyLog(Singleton<CommunicationController>.Instance)) {
				Singleton<CommunicationController>.Instance.PopPreManualRetryWindow();
				yield return new WaitUntil(() => Singleton<CommunicationController>.Instance.preRequestsAllSuccess);
			}
				
			foreach (LevelChallenge challenge in challenges) {
				challenge.StopTracking();
				challenge.Fail();
			}

			foreach (LevelChallenge lvMod in levelMods) {
				lvMod.StopTracking();
			}

			PauseZombieBehavior = true;
			SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e13f);
			SingleInstance<InputController>.Instance.canInput = false;

			forceNoRevive = true;
			videoReviveTime = 0;
			gemReviveTime = 0;

			UIBattleResultPage page = SingleInstance<BattleUILogic>.Instance.postBattlePanel;
			page.collectedCoins = UIBattleResultPage.DecorateReward(new Reward(ItemType.gold, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins));
			page.collectedGems = UIBattleResultPage.DecorateReward(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds));

			Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins = page.collectedCoins.amount;
			Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds = page.collectedGems.amount;

			SingleInstance<BattleUILogic>.Instance.StartCoroutine(SingleInstance<BattleUILogic>.Instance.ShowFinishStageUI(true, CurrentBattleResult, null));

			PauseZombieBehavior = true;

			if (OnBattleOver != null) {
				OnBattleOver(currentStageId, false);
			}

			for (int i = 0; i < OnBattleOverCallbackList.Count; i++) {
				OnBattleOverCallbackList[i](currentStageId, false);
			}
		}
	}

	/// <summary>
	/// Loses the battle because all of heroes never revive again.
	/// </summary>
	public void LoseBattle() {
		if (lossSettled || (currentState == State.battleOver && currentBattleResult == Result.win)) {
			return;
		}
		lossSettled = true;

		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) {
			Debug.Log("<color=blue>[BATTLE] </color>Player is defeated in the battle.");
		}

		Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.PatientZero);

		// The stage-complete coroutine runs only if no earlier loss path already ended the
		// battle; the challenge failing, events and analytics below run once per battle.
		if (currentState != State.battleOver) {
			currentState = State.battleOver;
			currentBattleResult = Result.lose;
			curBattleTime = (int)(Time.time - startBattleTime);

			StartCoroutine(CompleteStageCoroutine(0.1f));
		}

		foreach (LevelChallenge challenge in challenges) {
			challenge.StopTracking();
			challenge.Fail();
		}

		foreach (LevelChallenge lvMod in levelMods) {
			lvMod.StopTracking();
		}

		PauseZombieBehavior = true;

		if (OnBattleOver != null) {
			OnBattleOver(currentStageId, false);
		}

		for (int i = 0; i < OnBattleOverCallbackList.Count; i++) {
			OnBattleOverCallbackList[i](currentStageId, false);
		}

		#region Ad & Analytics events
		int playerFarthestLevel = Singleton<GlobalGameController>.Instance.currentLevelPointData == null ? 1 : Singleton<GlobalGameController>.Instance.currentLevelPointData.id;

		// update analytics
		curBattleTime = (int)(Time.time - startBattleTime);
		AnalyticsManager.stageEndEvent(this);
		AnalyticsManager.levelOverEvent(this);

		// a common use counter
		Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_playerLoseAmount++;

		// quests
		updateQuestsAndStats();
		#endregion
	}

	public void TestWinBattle() {
	}

	/// <summary>
	/// Wins the battle.
	/// </summary>
	void WinBattle() {
		// Guards against winning twice, and against winning after a loss has already ended the
		// battle.
		if (currentState != State.battleOver) {
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) {
				Debug.Log("<color=blue>[BATTLE] </color>Player wins the battle.");
			}

			currentState = State.battleOver;
			currentBattleResult = Result.win;
			curBattleTime = (int)(Time.time - startBattleTime);

			foreach (LevelChallenge challenge in challenges) {
				challenge.StopTracking();
			}

			foreach (LevelChallenge lvMod in levelMods) {
				lvMod.StopTracking();
			}

			#region Rating, settlement.
			int playerFarthestLevel = Singleton<GlobalGameController>.Instance.currentLevelPointData == null ? 1 : Singleton<GlobalGameController>.Instance.currentLevelPointData.id;

			starRatingLogic.SettleScore(this, playerFarthestLevel, Singleton<GlobalGameController>.Instance.currentSurvivalModeTier, CurrentStage.CurrentPhase, currentBattleResult);
			StarRatingDynamicParameters parameters = starRatingLogic.parameters;

			// In offline mode no rewards, stars, quests or records are settled; the stage still
			// completes and battle-over events still fire.
			if (!Singleton<GlobalGameController>.Instance.offlineMode) {				// to prevent the player from cheating by using a dirty mapdata, set the last flag to true.
				// set level completion reward flag so the player doesn't get free rewards when they complete the level again
				if (!IsCurrentLevelCompletedBefore()) {
					PickedLevelCompleteReward = true;
				}

				#region vitaliy multipler reward.
				// if the player used multiple vitality, also give him cash for every additional vitality
				UIBattleResultPage page = SingleInstance<BattleUILogic>.Instance.postBattlePanel;

				if (currentLevelMode == LevelMode.adventure) {			// tricky here
					if (spentVitalityMultiplier > 1) {
						int replayTime = spentVitalityMultiplier - 1;
						// Extra vitality is paid as if each extra use were a further completion,
						// numbered from the next play count, so each one gets that play's loot
						// multiplier.
						int testNo = Singleton<PlayFabManager>.Instance.GetLevelPlayedAmount(Singleton<GlobalGameController>.Instance.currentLevelPointData.id) + 1;			// calculate starting from the next time the player finishs the level
						int addedGems = 0, addedGold = 0;
						// With a multiplier of 3 this loop runs twice, for play counts n+1 and
						// n+2.
						while (replayTime > 0) {
							float multiplier = GlobalSettings.LevelLootMultiplier(LevelMode.adventure, testNo);
							int maxGem = Mathf.RoundToInt(GlobalSettings.MaxDroppableGemAmount(LevelMode.adventure, dynamicLevelGenerationData.chapter) * multiplier);
							int maxGold = Mathf.RoundToInt(GlobalSettings.MaxDroppableGoldAmount(LevelMode.adventure, dynamicLevelGenerationData.chapter) * multiplier);
							// already associate multiplication with reward
							int extraGems = Mathf.Min(maxGem, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds);
							int extraGold = Mathf.Min(maxGold, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins);
							addedGems += extraGems;
							addedGold += extraGold;

							replayTime--;
							testNo++;
						}
						Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds += addedGems;
						Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins += addedGold;
					}
				}
				#endregion

				page.collectedCoins = UIBattleResultPage.DecorateReward(new Reward(ItemType.gold, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins));
				page.collectedGems = UIBattleResultPage.DecorateReward(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds));

				Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins = page.collectedCoins.amount;
				Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds = page.collectedGems.amount;

				// give super dust, every vitality used by the player will get a superdust rolling, e.g. player uses 3 times of vitaliy, then there'll be 3 independent dust rolling opportunities
				page.collectedSuperdust.Clear();
				float dropRateMultiplier = 1.0f;
				foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros) {
					HeroLogic heroLogic = hero.MyGameObject.GetComponent<HeroLogic>();
					if (heroLogic == null) {
						continue;
					}
					IEnumerable<SkillLogic> passives = heroLogic.GetPassiveSKills();

					foreach (SkillLogic passiveSkill in passives) {
						if (passiveSkill != null) {
							if (passiveSkill is PassiveSkill_CoinMaker) {
								PassiveSkill_CoinMaker superdustSkill = passiveSkill as PassiveSkill_CoinMaker;
								// Only the highest superdust multiplier among all heroes' active
								// coin-maker passives is used; the inner loop stops at a hero's
								// first coin-maker skill.
								if (superdustSkill.activeSuperdustRateBoost && superdustSkill.superdustDropMultiplier > dropRateMultiplier) {
									dropRateMultiplier = superdustSkill.superdustDropMultiplier;
								}
								break;
							}
						}
					}
				}
				{
					System.Random rand = new System.Random();
					// Each spent vitality point gets its own independent superdust roll; a roll of
					// 0 is not shown or stored.
					for (int i = 0; i < SpentVitalityMultiplier; i++) {
						Reward superdust = SuperdustLogic.CalculateSuperdustDrop(rand.Next(), dropRateMultiplier, LevelMode.any);
						if (superdust.amount != 0) {
							page.collectedSuperdust.Add(superdust);			// for display purpose only.

							ZombieRollerz.Item superdust_item = Singleton<ItemPool>.Instance.RewardToItem(superdust);

							Dictionary<string, int> curDic = Singleton<GlobalGameController>.Instance.CurrentPlayer.tempRewardInBattle;

							// Superdust is stored by item id in the battle's temporary reward
							// tally, adding to any amount already there.
							if (curDic.ContainsKey(superdust_item.ItemId)) {			// contains item
								curDic[superdust_item.ItemId] += superdust.amount;		// statistic
							} else {
								curDic[superdust_item.ItemId] = superdust.amount;		// statistic
							}
						}
					}
				}

				#region Handle logic related to star rating
				if (currentLevelMode == LevelMode.adventure) {
					int currentStarNum = 0;
					foreach (float score in parameters.thresholds) {
						if (starRatingLogic.totalScore >= score) {
							currentStarNum++;
						}
					}
					starRatingLogic.curNormalStar = currentStarNum;

					if (CurrentDifficulty == LevelDifficulty.normal) {				// normal difficulty
						starRatingLogic.savedNormalStar = Singleton<GlobalGameController>.Instance.currentLevelPointData.n;
						if (Singleton<GlobalGameController>.Instance.currentLevelPointData.n < currentStarNum) {			// player gained new star
							Singleton<GlobalGameController>.Instance.currentLevelPointData.n = currentStarNum;
						}

						// Only stars above the count saved before this run pay out, so replays
						// never repeat a star reward. Saved 1 with a score above two thresholds
						// pays reward index 1 only.
						for (int i = 0; i < parameters.thresholds.Count; i++) {						// give reward for new normal stars
							// savedNormalStar was read before the stored count was raised, so it
							// still holds the old value.
							if (!(starRatingLogic.savedNormalStar <= i)) {		// ignore any stars repeatly placed
								continue;
							}
							if (starRatingLogic.totalScore >= parameters.thresholds[i]) {
								RewardListData reward = parameters.rewards[i];
								UIBattleResultPage.giveRewards(reward.rewardList);
							}
						}
					} else if (CurrentDifficulty == LevelDifficulty.elite) {		// elite difficulty. They can use superdust, the reward amount should be multiplied by vitality multiplier.
						// win can always gain one challenge star at least in elite difficulty
						starRatingLogic.curEliteStar = 1;
						starRatingLogic.savedNormalStar = Singleton<GlobalGameController>.Instance.currentLevelPointData.n;
						starRatingLogic.savedEliteStar = Singleton<GlobalGameController>.Instance.currentLevelPointData.e;
						Singleton<GlobalGameController>.Instance.currentLevelPointData.e = 1;
						// give one more star from challenge completion
						starRatingLogic.savedChallengeStar = Singleton<GlobalGameController>.Instance.currentLevelPointData.c;
						bool allChallengeComplete = true;
						// An empty challenge list counts as all complete.
						foreach (var challenge in challenges) {
							if (challenge.state != LevelChallenge.State.success) {
								allChallengeComplete = false;
							}
						}
						if (allChallengeComplete && currentLevelMode == LevelMode.adventure) {			// update only if all challenges have completed and the level is not a weekly rewardioning level
							Singleton<GlobalGameController>.Instance.currentLevelPointData.c = 1;
							starRatingLogic.curChallengeStar = 1;
						}

						List<Reward> rewardList = new List<Reward>();

						{		// give varying amount of item rewards, based on vitility multiplier AND whether the reward is item cluster (like item box, not currencies). Normal values under 'Reward' don't scale.
							List<Reward> originalRewards = new List<Reward>();
							// A player who already has the maximum elite stars gets one random
							// reward list from index 3 onward; only its must-drop entries count,
							// scaled by the vitality multiplier.
							if (starRatingLogic.savedEliteStar == parameters.maxEliteStar) {
								if (parameters.rewards.Count >= 4) {			// couldn't find an elegant fix otherwise....
									// Random.Range with ints excludes the upper bound, so the pick
									// is always a valid index.
									int pickOneOfThese = Random.Range(3, parameters.rewards.Count);
									RewardListData pickedOne = parameters.rewards[pickOneOfThese];
									originalRewards = pickedOne.rewardList;
								}
								if (originalRewards != null) {
									for (int rwd = 0; rwd < originalRewards.Count; rwd++) {
										if (originalRewards[rwd].IsRewardMustDrop()) {		// must drop item cluster
											// scale this reward up with amount
											Reward scaledReward = originalRewards[rwd];
											scaledReward.amount *= spentVitalityMultiplier;
											rewardList.Add(scaledReward);
										}
									}
								}
								UIBattleResultPage.giveRewards(rewardList);
								SingleInstance<BattleUILogic>.Instance.postBattlePanel.SetEliteRandomReward(rewardList);
							} else {
								// Elite reward lists follow the normal ones: pay every elite slot
								// from the saved elite count up to the maximum.
								for (int i = parameters.maxNormalStar + starRatingLogic.savedEliteStar; i < parameters.maxNormalStar + parameters.maxEliteStar; i++) {
									RewardListData reward = parameters.rewards[i];
									UIBattleResultPage.giveRewards(reward.rewardList);
								}
							}
							if (allChallengeComplete) {		// handle missing token bug (e.g. a reward is skipped due to cancelling a battle before completing)
								if (starRatingLogic.savedChallengeStar < parameters.maxChallengeStar) {
									// Challenge reward lists follow the normal and elite ones;
									// only challenge stars not yet saved are paid, so a reward
									// skipped earlier is paid now.
									for (int i = parameters.maxNormalStar + parameters.maxEliteStar + starRatingLogic.savedChallengeStar; i < parameters.maxNormalStar + parameters.maxEliteStar + parameters.maxChallengeStar; ++i) {
										UIBattleResultPage.giveRewards(parameters.rewards[i].rewardList);
									}
								}
							}
						}
					} else if (CurrentDifficulty == LevelDifficulty.solo) {
						foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros) {
							// Each hero's result overwrites the last, so the badge flag reflects
							// only the last hero in the sequence.
							gotNewSoloBadge = hero.FinishSololevel(playerFarthestLevel);
						}
						// only give first time rewards
						if (gotNewSoloBadge) {
							UIBattleResultPage.giveRewards(parameters.superRewards);
						}
					}
				} else if (currentLevelMode == LevelMode.survival) {
					UIBattleResultPage.giveRewards(parameters.superRewards);
				} else if (currentLevelMode == LevelMode.weekly) {
					List<Reward> copiedList = new List<Reward>();
					for (int i = 0; i < parameters.superRewards.Count; i++) {
						copiedList.Add(parameters.superRewards[i]);
					}

					// The weekly reward time is stored as whole days of server time.
					Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastWeeklyRewardTime = (int)Singleton<PlayFabManager>.Instance.currentServerTime.TotalDays;
					Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.weeklyRewardDropTimes++;
					UIBattleResultPage.giveRewards(copiedList);
					SingleInstance<BattleUILogic>.Instance.postBattlePanel.SetWeeklyReward(copiedList);
				}


				updateQuestsAndStats();


				// update record for first kill ever
				if (LevelRecordsLogic.GetPlayerRecord(LevelRecordsLogic.RecordType.firstKill, playerFarthestLevel, currentLevelMode, CurrentDifficulty).info == LevelRecordsLogic.RecordInfo.NobodyYet) {
					Singleton<PlayFabManager>.Instance.RefreshLevelRecord(
						LevelRecordsLogic.RecordType.firstKill, playerFarthestLevel, CurrentLevelMode, CurrentDifficulty,
						Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedDisplayName
					);
				}

				#endregion
			}

			StartCoroutine(CompleteStageCoroutine(1.0f));

			if (OnBattleOver != null) {
				OnBattleOver(currentStageId, true);
			}

			for (int i = 0; i < OnBattleOverCallbackList.Count; i++) {
				OnBattleOverCallbackList[i](currentStageId, true);
			}
			#endregion
		}
	}

	void CleanObjectsInLevel() {
		// deactivate static objects after each stage
		if (CurrentStage != null) {
			var spawners = CurrentStage.GetComponentsInChildren<IZombieSpawner>();
			for (int i = 0; i < spawners.Length; i++) {
				spawners[i].SetActive(false);
			}

			CurrentStage.gameObject.SetActive(false);
		}

		// check on zombie logic script
		var zombies = FindObjectsOfType<ZombieLogic>();
		for (int i = 0; i < zombies.Length; i++) {
			zombies[i].gameObject.SetActive(false);
		}

		// check on force spawn zombie group for boss level
		var zombieGroups = FindObjectsOfType<ZombiePhaseGroup>();
		for (int i = 0; i < zombieGroups.Length; i++) {
			zombieGroups[i].gameObject.SetActive(false);
		}

		// check on zombie props logic script
		var props = FindObjectsOfType<ZombiePropLogic>();
		for (int i = 0; i < props.Length; i++) {
			props[i].gameObject.SetActive(false);
		}

		try {
			Scene activeScene = SceneManager.GetActiveScene();
			GameObject[] roots = activeScene.GetRootGameObjects();

			foreach (GameObject root in roots) {
				if (root != null) {
					IActive active = root.GetComponent<IActive>();
					GOAdditionalParameters param = root.GetComponent<GOAdditionalParameters>();

					if (active != null || param != null) {
						root.SetActive(false);
					}
				}
			}
		} catch {
		}
	}

	public void PassStage(int delay = 1) {
		if (currentState == State.inStage) {
			currentState = State.clearStage;
			// Unpauses first so a paused game cannot leave time frozen during the stage
			// transition.
			UnpauseBattle();

			if (currentLevelMode == LevelMode.adventure || CurrentLevelMode == LevelMode.weekly) {
				currentBattleResult = Result.win;
				// Survival mode only records the clear state here; its stage flow is driven by
				// CheckLevelObjective.
				StartCoroutine(CompleteStageCoroutine(delay));
			}
		}
	}

	public void PassStageDirectly() {
		if (currentState == State.inStage) {
			currentState = State.clearStage;
			UnpauseBattle();

			if (currentLevelMode == LevelMode.adventure || CurrentLevelMode == LevelMode.weekly) {
				if (MainBall != null) {
					MainBall.OnDisappear();
				}
				currentBattleResult = Result.win;
				GoToNextStage();
			}
		}
	}

	IEnumerator CompleteStageCoroutine(float delay) {
		// wait one frame for time to be resetted, then set slow motion to none
		yield return null;
		SingleInstance<PinballUtility>.Instance.StopSlowMotion();
		// make current-chasing ball disappear
		if (MainBall != null) {
			MainBall.OnDisappear();
		}

	
		float timer = delay;
		// Counts unscaled time so the delay still passes while time scale is zero from pause or
		// slow motion.
		yield return new WaitUntil(delegate { 
										if (timer > 0) {
											timer -= Time.unscaledDeltaTime;
											return false;
										}
										return true;
									});

		
		if (currentBattleResult == Result.win) {
			AnalyticsManager.stageEndEvent(this);

			// Stage finished events
			if (OnStageFinished != null) {
				OnStageFinished(currentStageId);
			}

			for (int i = 0; i < OnStageFinishedCallbackList.Count; i++) {
				OnStageFinishedCallbackList[i](currentStageId);
			}
		}

		BattleUILogic battleUI = SingleInstance<BattleUILogic>.Instance;

		// Only a cleared stage moves on through the finish UI to the next stage; a finished battle
		// shows the result only when the stage auto-finishes.
		if (currentState == State.clearStage) {     // turn to a game state can be referrenced here. Setting this to battleOver is going to jeopodize the game.
			EnterCinematic(MovieMaskStyle.normal);
			battleUI.StartCoroutine(battleUI.ShowFinishStageUI(false, currentBattleResult, GoToNextStage));
		} else if (currentState == State.battleOver) {
			AnalyticsManager.levelOverEvent(this);
			if (currentBattleResult == Result.win) {
				if (CurrentStage.autoFinishStage) {
					battleUI.StartCoroutine(battleUI.ShowFinishStageUI(true, Result.win, null));
				}
			}
		}
	}
	#endregion		// Battle end handling logic.

	#region Exit, Quit battle logic:

	public void PauseOnApplicationDefocus() {
		// Auto-pause happens only during normal play: not in cinematics, chats, mentor or
		// interlude UI, spell casts or slow motion to zero.
		if (CurrentBattleState == State.inStage && Time.timeScale > 0 && !gamePaused && !InCinematic && !Singleton<DialogEventManager>.Instance.inChat && !Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing && 
			!Singleton<UIGlobalCanvas>.Instance.uiInterlude.gameObject.activeSelf && !forceHideGenericUI && !IsHeroCastingSpell) {
			PauseBattle();
		}
	}

	void OnApplicationFocus(bool hasFocus) {
		if (!hasFocus) {
			PauseOnApplicationDefocus();
		}
	}

	void OnApplicationQuit() {
		PauseBattle();
		// Marks the quit so QuitBattleCoroutine skips its cleanup while the application shuts
		// down.
		isApplicationQuit = true;
	}

	/// <summary>
	/// Quits the battle. Only to be called externally when exiting a battle. Destroys all zombies.
	/// </summary>
	public IEnumerator QuitBattleCoroutine() {
		if (!isApplicationQuit) {
			try {
				foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros) {
					hero.MyGameObject.SetActive(false);
				}
			} catch (System.Exception) {
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.SYSTEM, DebugLogUtility.Degree.HIGH)) {
					Debug.LogError("Failed to deactivate heroes on battle over");
				}
			}

			// Cleanup runs one step per frame, each pool cleared in turn, before OnBattleQuit and
			// the time scale reset.
			CleanObjectsInLevel();
			yield return null;
			Singleton<ZombiePool>.Instance.Clear();
			yield return null;
			yield return null;
			Singleton<PinballPool>.Instance.CollectAll();
			yield return null;
			SingleInstance<BattleController>.Instance.gameObjectPool.ClearPool();
			yield return null;
			Singleton<BattleEffectPool>.Instance.Clear();

			yield return null;

			if (OnBattleQuit != null) {
				OnBattleQuit();
			}

			// Time scale is reset so the next scene does not start paused or slowed.
			Time.timeScale = 1.0f;

			// Wait until loading
			yield return null;
			yield return null;
		}
	}

	public void GoToNextStage() {
		StartCoroutine(GoToNextStageCoroutine());
	}

	IEnumerator GoToNextStageCoroutine() {
		currentState = State.betweenStage;
		// Advances the stage before the zombie cache is built so the caches are made for the new
		// CurrentStage.
		currentStageId++;
		// Difficulty is reset to the level's fixed value at each stage change.
		CurrentDifficulty = dynamicLevelGenerationData.fixedDifficulty;

		if (!InCinematic) {
			EnterCinematic(MovieMaskStyle.large);
		}

		Singleton<ZombiePool>.Instance.StartCoroutine(Singleton<ZombiePool>.Instance.CreateZombieCachesOfStage(CurrentStage));


		float timer = 0.3f;
		yield return new WaitUntil(() => CustomMethods.WaitForTimer(ref timer));
		// Zombie also run forward
		cameraLogic.OnGoingForwardWhenShipGoesForward();



		if (OnGoToNextStage != null) {
			OnGoToNextStage(currentStageId);
		}

		System.GC.Collect();
	}

	public void GoToCertainStage(int levelID)
	{
		this.currentStageId = levelID;
		cameraLogic.OnGoingForwardWhenShipGoesForward();
		if (OnGoToNextStage != null) {
			OnGoToNextStage(currentStageId);
		}
	}
	#endregion

	/// <summary>
	/// Locks the cannon. Only API to MiniStage
	/// </summary>
	public void LockCannon() {
		cannon.OnDeactivateAndGoBackWard();
	}

	/// <summary>
	/// Unlocks the cannon. Only API to MiniStage.
	/// </summary>
	public void UnlockCannon() {
		cannon.OnActivateAndGoForward();
	}

	private AudioSource m_Audio;
	 // Only API to pinballs
	public void RetrieveBall(PinballGameLogic pinball, bool activeCannon = true, bool enterStrategy = true) {
		if (pinball == null) {
			return;
		}

		if (activeCannon) {
			cannon.OnActivateAndGoForward();
		} else {
			cannon.BroadcastOnActivatedEvent();
			cannon.RetrieveBall(pinball);
		}

		// In battlemode
		if (enterStrategy && SingleInstance<BattleController>.Instance.CurrentBattleState == State.inStage) {
			SingleInstance<BattleController>.Instance.EnterSlowMotionAndStrategyMode();
		}
	}

	/// <summary>
	/// Enters the slow motion and strategy mode. Only API to Cannon logic.
	/// </summary>
	public void EnterSlowMotionAndStrategyMode() {
		if (forbidStrategy) {
			return;
		}
		
		if (!InStrategyMode) {
			InStrategyMode = true;

			// We may or may not slowdown the overall speed in this mode
			if (slowmotionInStrategyMode) {
				SingleInstance<PinballUtility>.Instance.SlowMotionInstant(strategyModeSlowMotionDegree, 1e13f);
			}

			// The shader flag is on only while strategy mode is active.
			Shader.SetGlobalInt(shader_var_showelement, 1);

			if (OnEnterStrategyMode != null) {
				OnEnterStrategyMode(currentStageId);
			}

			for (int i = 0; i < OnEnterStrategyModeCallbackList.Count; i++) {
				OnEnterStrategyModeCallbackList[i](currentStageId);
			}
		}
	}

	/// <summary>
	/// Exits the slow motion and strategy mode. Only API to Cannon logic.
	/// </summary>
	public void ExitSlowMotionAndStrategyMode() {
		// When strategy is forbidden, exit still stops slow motion so none can be left running.
		if (forbidStrategy) {
			SingleInstance<PinballUtility>.Instance.StopSlowMotion();
		} else if (InStrategyMode) {

			InStrategyMode = false;
			SingleInstance<PinballUtility>.Instance.StopSlowMotion();

			Shader.SetGlobalInt(shader_var_showelement, 0);

			if (OnExitStrategyMode != null) {
				OnExitStrategyMode(currentStageId);
			}

			for (int i = 0; i < OnExitStrategyModeCallbackList.Count; i++) {
				OnExitStrategyModeCallbackList[i](currentStageId);
			}
		}
	}

	/// <summary>
	/// Check whether this stage has reach its objective.
	/// </summary>
	/// <param name="currentStage">Current stage.</param>
	void CheckLevelObjective(LevelLogic currentStage) {
		if (currentLevelMode == LevelMode.adventure || currentLevelMode == LevelMode.weekly) {
			if (!CurrentStage.AllZombieWavesAppeared) {
				return;
			}

			// if all zombie waves have appeared and the stage doesn't require heros to finish its objecive, automatically pass the stage
			if (currentState != State.inStage || !CurrentStage.autoWinBattle) {
				return;
			} else {
				// The final stage wins the battle; earlier stages pass to the next.
				if (CurrentStageId == FinalStageId) {
					WinBattle();
				} else {
					PassStage();
				}
			}
		} else if (currentLevelMode == LevelMode.survival) {
			// In survival every objective call either wins at the last phase or moves to between
			// stages.
			if (currentStage.CurrentPhase == (currentStage as SurvivalModeStageController).LastPhase) {
				WinBattle();
			} else {
				currentState = State.betweenStage;
			}
		}
	}
		
	#region Manipulations on timers
	public void EnterSwitchHeroCooldown(float cooldown) {
		switchHeroCooldownTimer = switchHeroCooldown = cooldown;
	}

	public void EnterRetrieveBallCooldown(float cooldown) {
		// The retrieve interval multiplier is applied to both timer and full length, so progress
		// still starts at 1.
		retrieveBallCooldownTimer = retrieveBallCooldown = cooldown * retrieveBallIntervalMultiplier;
	}

	public void AddRetrieveBallCooldown(float change) {
		retrieveBallCooldownTimer += change;
	}

	public void ResetRetrieveBallCooldown() {
		retrieveBallCooldownTimer = 0.0f;
	}
	#endregion

	/// <summary>
	/// Returns whether the player has picked up the level rewards before.
	/// </summary>
	/// <returns><c>true</c>, if level rewards have been picked up before, <c>false</c> otherwise.</returns>
	public bool IsCurrentLevelCompletedBefore() {
		LevelPointProgressData lvPro = Singleton<GlobalGameController>.Instance.currentLevelPointData;
		if (lvPro == null) {
			return false;
		}

		// must finish all three fundamental difficulties
		if (lvPro.st == LevelStatus.hasFinished) {
			return true;
		}
		return false;
	}

	public IEnumerator ReviveHeroInSitu() {
		this.numberOfDeathsAndRevives++;
		this.currentState = State.inStage;
		this.currentBattleResult = Result.none;
		SingleInstance<PinballUtility>.Instance.StopSlowMotion();
		SingleInstance<BattleController>.Instance.Ship.SpawnReviveBlast();
		SingleInstance<InputController>.Instance.canInput = true;
		SingleInstance<BattleController>.Instance.CurrentBattleState = State.inStage;

		var h = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
		// The revived hero is invulnerable for 5 seconds and its ball returns to the cannon
		// without entering strategy mode.
		ExecuteEvents.Execute<IInvulnerable>(h.MyGameObject, null, (x, y) => x.EnterInvulnerable(5f));
		h.MyGameObject.GetComponent<HeroLogic>().onShip = true;
		RetrieveBall(h.MyGameObject.GetComponent<HeroLogic>().MyBall, true, false);

		yield return null;
	}

	/// <summary>
	/// Inits the level mod. The mod pool defined within the formal level should be initialized in order starting from top.
	/// </summary>
	/// <param name="amount">Amount.</param>
	/// <param name="activatedList">Activated list.</param>
	/// <param name="levelModList">Level mod list.</param>
	private void InitLevelMod(int amount, List<LevelChallenge> activatedList, List<LevelChallengeData> levelModList) {
		// Solo difficulty never gets level mods.
		if (CurrentDifficulty == LevelDifficulty.solo) {
			return;
		}
		if (amount > 0 && levelModList.Count > 0) {
			// At most the requested number of mods start, taken in list order from the top.
			for (int i = 0, count = Mathf.Min(amount, levelModList.Count); i < count; i++) {
				LevelChallengeData data = levelModList[i];
				LevelChallenge instance = LevelChallenge.GetChallengeInstance(data);
				if (instance != null) {
					instance.StartTracking();
					activatedList.Add(instance);

					if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW)) {
						Debug.LogFormat("Initialized level mod {0}", instance.ChallengeName);
					}
				}
			}
		}
	}

	/// <summary>
	/// Gets a value indicating whether this bonus level is active.
	/// </summary>
	/// <value><c>true</c> if in bonus level; otherwise, <c>false</c>.</value>
	public bool InBonusLevel {
		get { return inBonusLevel; }
	}

	/// <summary>
	/// Enters a bonus level.
	/// </summary>
	public void EnterBonusLevel(SurvivalModeSpecialMode _bonusLevelMode) {
		inBonusLevel = true;
		bonusLevelMode = _bonusLevelMode;
	}

	/// <summary>
	/// Exits a bonus level.
	/// </summary>
	public void ExitBonusLevel() {
		inBonusLevel = false;
	}

	public SurvivalModeSpecialMode BonusLevelMode {
		get { return bonusLevelMode; }
	}

	private bool inBonusLevel;
	private SurvivalModeSpecialMode bonusLevelMode;

	private void HandleOnHeroKilled(Hero hero) {
		currentHeroDeaths++;
	}

	private void HandleOnPlayerKilled(Player sender) {
		StartCoroutine(OnPlayerKilledCoroutine());
	}

	/// <summary>
	/// Called when player are killed, i.e. all heroes are killed.
	/// </summary>
	IEnumerator OnPlayerKilledCoroutine() {
		if (currentState == State.battleOver) {
			yield break;
		}

		if (CurrentBattleResult == Result.none) {

			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) {
				Debug.Log("<color=blue>[BATTLE] </color>All heroes of the player are killed.");
			}

			// play an extra revive channel
			if (currentLevelMode == LevelMode.survival || currentLevelMode == LevelMode.weekly || CurrentStage.HasBoss) {
				videoReviveTime = 0; 
				gemReviveTime = 0;
				freeReviveTime = 0;
			}

			currentBattleResult = Result.lose;
			// Must be set before the retry wait below so a second kill event ends at the
			// battleOver check.
			currentState = State.battleOver;  // important! This is used to stop repeatly

			#region show failed to upload previous data
			if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 1 && !Singleton<CommunicationController>.Instance.preRequestsAllSuccess && !Singleton<UIGlobalCanvas>.Instance.ExistMyLog(Singleton<CommunicationController>.Instance)) {
				Singleton<CommunicationController>.Instance.PopPreManualRetryWindow();
				yield return new WaitUntil(() => Singleton<CommunicationController>.Instance.preRequestsAllSuccess);
			}
			#endregion			
				
			// slow mo, stop input
			SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e13f);
			SingleInstance<InputController>.Instance.canInput = false;

			// collect dropped reward in battle
			UIBattleResultPage page = SingleInstance<BattleUILogic>.Instance.postBattlePanel;
			page.collectedCoins = UIBattleResultPage.DecorateReward(new Reward(ItemType.gold, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins));
			page.collectedGems = UIBattleResultPage.DecorateReward(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds));

			// Only survival writes the decorated totals back to the player here.
			if (CurrentLevelMode == LevelMode.survival) {
				Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedCoins = page.collectedCoins.amount;
				Singleton<GlobalGameController>.Instance.CurrentPlayer.collectedDiamonds = page.collectedGems.amount;
			}

			SingleInstance<BattleUILogic>.Instance.StartCoroutine(SingleInstance<BattleUILogic>.Instance.ShowFinishStageUI(true, CurrentBattleResult, null));
		}
	}
		
	#region Game Event Handler
	private void HandleOnTutorialPanelAppeared() {
		PauseBattle();
	}

	private void HandleOnTutorialOver() {
		UnpauseBattle();
	}

	public void playBallLossSound() {
		AudioManager.PlayAudio(m_Audio, ballLoss1, false);
		AudioManager.PlayAudio(m_Audio, ballLoss2, false);
	}

	public void playBallRetrievalSound() {
		AudioManager.PlayAudio(m_Audio, ballRetrieve, false);
	}

	public void playHasEnoughEnergySound() {
		AudioManager.PlayAudio(m_Audio, playerHasEnoughEnergy, false);
	}

	#region pinball event handlers

	private void SetMainballTo_OnBallSpawned(PinballGameLogic pinball) {
		// Only the current hero's own, non-clone player ball becomes the main ball.
		if (!pinball.IsClone && pinball.gameObject.CompareTag(GlobalSettings.tag_player) &&
			pinball.GetOwner() == Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero) {
			MainBall = pinball;
		}
	}

	private void PinballGameLogic_OnBallRetrieved(PinballGameLogic pinball) {
		if (MainBall == pinball) {
			ballLossRetrieve++;
		}
	}

	private void PinballGameLogic_OnBallOutOfBounds(PinballGameLogic ball) {
		if (ball != null) {
			if (CurrentBattleState == State.inStage) {
				// Only the main ball is retrieved and counted; clone balls simply vanish.
				if (MainBall == ball) {			// for heroes' normal balls, start retrieving, add counter.
					RetrieveBall(ball, true, true);
					ballLossRetrieve++;
				} else {						// for minions' clone balls, directly vanish
					ball.OnDisappear();
				}
			}
		}
	}

	private void PinballGameLogic_OnBallDisappear(PinballGameLogic ball) {
		// Clone balls disappearing do not raise the all-balls event.
		if (!ball.IsClone) {
			if (OnAllBallDisappear != null) {
				OnAllBallDisappear(currentStageId);
			}
		}
	}

	private void HandleOnCastleWallHitByShip(WallLogic wall) {
		InitStage();
	}
		
	#endregion

	private void HeroSpellCaster_OnHeroCastSkillFinished(Hero hero, UltimateSkill skill) {
		// Counts a skill only if a matching begin was seen, so a finish without a begin is not
		// counted.
		if (IsHeroCastingSpell) {
			IsHeroCastingSpell = false;
			hero.skillUses++;
			skillUsesStage++;
			skillUsesTotal++;
			Singleton<QuestPool>.Instance.advanceHeroSkillQuests(hero.ID, 1, skill.SkillMeta.SkillGenre.ToString());
		}
	}

	private void HeroSpellCaster_OnHeroCastSkillBegin(Hero hero, UltimateSkill skill) {
		IsHeroCastingSpell = true;
	}
		
	private void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender) {
		if (sender is DamagableZombieLogic) {
			ZombiesKilledAmount += 1;
			levelScore += ((sender as DamagableZombieLogic).GetClassInstance() as Zombie).BaseData.score;
			Singleton<Statistics>.Instance.addValue(Statistics.trackedStatistic.S_Zombies_Killed, 1);

			if (sender is DamagableZombieLogic && (sender as DamagableZombieLogic).GetClassInstance() is Zombie) {
				Zombie zomb = (sender as DamagableZombieLogic).GetClassInstance() as Zombie;
				int amount = Statistics.normalZombValue;
				// Tier 2 counts as elite and tier 3 or above as master; the score value follows
				// the highest tier reached.
				if (zomb.Tier == 2) {
					Singleton<Statistics>.Instance.addValue(Statistics.trackedStatistic.S_Elite_Zombies_Killed, 1);
					EliteKilledAmount += 1;
					amount = Statistics.eliteZombValue;
				}
				if (zomb.Tier >= 3) {
					MasterKilledAmount += 1;
					amount = Statistics.masterZombValue;
				}
				Singleton<Statistics>.Instance.addValue(Statistics.trackedStatistic.Zombie_Score, amount);
			}

			foreach (BattleEffect _effect in sender.GetComponent<IEffectable>().List) {
				Singleton<QuestPool>.Instance.advanceBattleEffectQuest(1, _effect.EffectName, BattleEffectQuest.countType.kill);
			}
		}

		if (sender is DamagablePropLogic) {
			// Props destroyed between stages are not counted.
			if (this.currentState != State.betweenStage) {
				propsDestroyed++;
			}
		}

		Singleton<QuestPool>.Instance.advanceKillQuests(sender, currentLevelMode, 1);
	}

	private void HeroSequence_OnSwitchedHero(Hero hero) {
		// The cannon needs activating only if it is neither active nor already moving forward.
		bool NeedActiveCannon = !this.Cannon.IsActivated && !this.Cannon.IsGoingForward;

		Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.BallChangeCounter);

		if (cannon.IsActivated) {
			RetrieveBall(hero.MyGameObject.GetComponent<HeroLogic>().MyBall, NeedActiveCannon);
		} else {
			Cannon.SwitchBall();
		}
	}
		
	#endregion						// Game Event Handler.
}
