/*
 * Runs survival mode as a series of numbered phases. EnterPhase starts EnterPhaseCoroutine, which
 * sets the weather, difficulty, props and banner, hands spawning to the zombie spawner manager and
 * starts a countdown. A phase ends when the countdown runs out, or when the removal methods or the
 * disappearance handler find no living zombies, no pending waves and, where required, no enemy
 * props; that calls FinishCurrentPhase. FinishCurrentPhase advances quests and runs
 * BeforeEnterNextPhaseCoroutine, which turns leftover time into rewards and may divert into a
 * chest or special-mode bonus before EnterNextPhase. Weighted random draws for rain, chests and
 * special modes carry their weights from one phase to the next.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class SurvivalModeStageController : LevelLogic {
	[Header ("Survival Mode")]
	public int maxDifficulty = 1600;
	public int baseCountDownTime = 30;
	public float phaseTimeToDifficultyMultiplier = 2f;
	public float maxPhaseTime = 60f;
	public float bossPhaseTime = 90f;
	/// <summary>
	/// Shuffled in Awake, then walked in order by SpawnSpecialMode, which reshuffles it once the
	/// walk nears the end.
	/// </summary>
	public List<SurvivalModeSpecialModeController> specialModeList;
	public SurvivalModeSpawnerAttribute spawnSpecialModeAttribute;
	public SurvivalModeSpawnerAttribute spawnChestAttribute;
	public GameObject speedChangeZoneGroup;
	public AnimationCurve difficultyCurve;
	public int initLevelDifficulty = 20;
	public int currentLevelDifficulty;
	/// <summary>
	/// Phases per boss cycle: with 9, phases 9, 18 and 27 are boss phases, and LastPhase is 18 or
	/// 27.
	/// </summary>
	public int period = 9;
	/// <summary>
	/// With 3, phases 3, 6, 9 and so on are mini-boss phases, which includes every boss phase. Only
	/// at these phases does BeforeEnterNextPhaseCoroutine roll for a chest or a special mode.
	/// </summary>
	public int miniPeriod = 3;
	/// <summary>
	/// Multiplied by the number of completed cycles in CalculateCurrentDifficulty. The result only
	/// raises the base once it exceeds 1: with 0.5 and period 9, from phase 28 onward (3 cycles,
	/// 1.5 times).
	/// </summary>
	public float difficultyIncreasementAfterPeriod = 0.5f;
	public int TierDifficulty {
		get { return Singleton<GlobalGameController>.Instance.currentSurvivalModeTier; }
	}
	public SurvivalModeChestSpawner ChestSpawner {
		get { return chestSpawner; }
	}
	public SurvivalModePropSpawner PropSpawner {
		get { return propSpawner; }
	}
	/// <summary>
	/// Every write through this property is clamped into the attribute's weight range, so repeated
	/// success or failure changes saturate at the bounds.
	/// </summary>
	protected float SpawnSpecialModeWeight {
		get { return spawnSpecialModeWeight; }
		set {
			spawnSpecialModeWeight = Mathf.Clamp (value, spawnSpecialModeAttribute.minWeight, spawnSpecialModeAttribute.maxWeight);
		}
	}
	protected float SpawnChestWeight {
		get { return spawnChestWeight; }
		set {
			spawnChestWeight = Mathf.Clamp (value, spawnChestAttribute.minWeight, spawnChestAttribute.maxWeight);
		}
	}
	public static event Action<SurvivalModeStageController> OnPrepareEnterNextPhase;
	public static event Action<SurvivalModeStageController> OnEnterBonusLevel;
	public bool IsMiniBossPhase {
		get {
			// Phase 0 is excluded so the modulo test cannot fire before the first phase.
			return currentPhase > 0 && currentPhase % miniPeriod == 0;
		}
	}
	public bool IsBossPhase {
		get {
			return currentPhase > 0 && currentPhase % period == 0;
		}
	}
	/// <summary>
	/// True for the phase right after a boss phase: with period 9, phases 10, 19 and 28.
	/// </summary>
	public bool IsLastBossPhase {
		get {
			int fixCurrentPhase = currentPhase - 1;
			return fixCurrentPhase > 0 && fixCurrentPhase % period == 0;
		}
	}
	/// <summary>
	/// With miniPeriod 3 this is true for phase 2 and for 4, 7, 10 and so on; phase 1 is excluded.
	/// It is checked for the entered phase and, in BeforeEnterNextPhaseCoroutine, one phase ahead
	/// so old props are cleared early.
	/// </summary>
	public bool SpawnPropsInPhase (int phase) {
		return
			phase != 1 && phase % miniPeriod == 1 ||
			phase == 2;
	}
	public SurvivalModeZombieSpawnerManager ZombieSpawnerManager {
		get { return zombieSpawnerManager; }
	}
	public float CountDownTime {
		get {
			if (IsBossPhase) return bossPhaseTime;
			// Example with the defaults at difficulty 80: the ratio is 4, its root 2, times 2
			// gives 4, times 30 gives 120 seconds. At phase 4 (4 % 3 == 1) this is cut to 84, then
			// capped to 60 by maxPhaseTime. At difficulty 20, phase 2 gives 2 × 30 × 0.8 = 48.
			float time = Mathf.Max (1, Mathf.Sqrt (LevelDifficultyToBasicDifficulty) * phaseTimeToDifficultyMultiplier) * baseCountDownTime;
			// Mini-boss phases keep the full time; the first and second phases after each one are
			// shortened to 70% and 80%.
			if (!IsMiniBossPhase) {
				if (currentPhase % miniPeriod == 1) {
					time *= 0.7f;
				} else if (currentPhase % miniPeriod == 2) {
					time *= 0.8f;
				}
			}
			return Mathf.Min (time, maxPhaseTime);
		}
	}

	public int LevelDifficulty {
		get { return currentLevelDifficulty; }
	}

	public float LevelDifficultyToBasicDifficulty {
		get { return (float)currentLevelDifficulty / (float)initLevelDifficulty; }
	}

	/// <summary>
	/// Returns the square root of the ratio, not its square: a ratio of 4 gives 2.
	/// </summary>
	public float SquaredLevelDifficultyToBasicDifficulty {
		get { return Mathf.Sqrt (LevelDifficultyToBasicDifficulty); }
	}

	public int LastPhase {
		get {
			// Tiers up to 10 end after two boss cycles (18 phases with period 9), and higher tiers
			// after three (27).
			if (Singleton<GlobalGameController>.Instance.currentSurvivalModeTier <= 10) {
				return period * 2;
			}
			return period * 3;
		}
	}

	protected override void OnEnable () {
		base.OnEnable ();
		// The special-mode finish event resumes phase flow through
		// OnSurvivalModeSpecialModeFinished, so the subscription has to live exactly as long as
		// the component is enabled.
		SurvivalModeSpecialModeController.OnSurvivalModeSpecialModeFinished += OnSurvivalModeSpecialModeFinished;
	}
	protected override void OnDisable () {
		base.OnDisable ();
		SurvivalModeSpecialModeController.OnSurvivalModeSpecialModeFinished -= OnSurvivalModeSpecialModeFinished;
	}
	protected override void Awake () {
		base.Awake ();
		// Spawners are found among the children. A missing zombie spawner manager disables this
		// component, but the rest of Awake still runs.
		zombieSpawnerManager = GetComponentInChildren<SurvivalModeZombieSpawnerManager> ();
		chestSpawner = GetComponentInChildren<SurvivalModeChestSpawner> ();
		propSpawner = GetComponentInChildren<SurvivalModePropSpawner> ();
		if (zombieSpawnerManager == null) {
			if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) {
				Debug.LogError ("Failed to find survival mode zombie spawner manager. Disable survival mode stage controller");
			}
			enabled = false;
		}
		// The backing fields are set directly, so the initial weights skip the property clamp.
		spawnSpecialModeWeight = spawnSpecialModeAttribute.initWeght;
		spawnChestWeight = spawnChestAttribute.initWeght;

		CustomMethods.ShuffleList<SurvivalModeSpecialModeController> (specialModeList);
		for (int i = 0; i < stageArea.pointList.Count; i++) {
			StageCoordinatePoint scp = stageArea.pointList [i];
			//remove tiering point
			if (scp.position.z <= -20) {
				scp.isUnlocked = false;
				scp.unlockPhase = period;
			}
		}
	}
	void Update () { }



	public override void EnterPhase (int phase) {
		// Ignores requests for a phase that is not ahead of the current one, and any request once
		// the phase counter has reached three full cycles.
		if (currentPhase >= phase || CurrentPhase == period * 3) {
			return;
		}
		StartCoroutine (EnterPhaseCoroutine (phase));
	}

	/// <summary>
	/// A phase counts as cleared only when no tracked zombie is left, no wave is pending and, if
	/// the level requires it, no enemy prop is alive. Untracked zombies are ignored.
	/// </summary>
	public override void RemoveZombie (GameObject zombie) {
		if (alivedZombies.Contains (zombie)) {
			alivedZombies.Remove (zombie);
			int alivedZombieNumber = alivedZombies.Count;
			int zombieWaveNumber = zombieWaves.Count;
			int alivedPropsNUmber = alivedEnemyProps.Count;
			if (alivedZombieNumber <= 0 && zombieWaveNumber == 0) {
				if (!requireClearingEnemyProps || alivedPropsNUmber <= 0) {
					FinishCurrentPhase ();
				}
			}
		}
	}
	public override void RemoveZombieWave (ZombieWave wave) {
		// Applies the same clearing rule as RemoveZombie, this time when a wave is removed.
		if (zombieWaves != null && zombieWaves.Contains (wave)) {
			zombieWaves.Remove (wave);
			int alivedZombieNumber = alivedZombies.Count;
			int zombieWaveNumber = zombieWaves.Count;
			int alivedPropsNUmber = alivedEnemyProps.Count;
			if (alivedZombieNumber <= 0 && zombieWaveNumber == 0) {
				if (!requireClearingEnemyProps || alivedPropsNUmber <= 0) {
					FinishCurrentPhase ();
				}
			}
		}
	}

	/// <summary>
	/// Returns true only if the prop was tracked and removed. A null prop, or a level that does not
	/// require clearing props, is logged and returns false.
	/// </summary>
	public override bool RemoveEnemyProp (GameObject prop) {
		if (prop == null) {
			if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW)) {
				Debug.LogErrorFormat ("Failed to remove enemy prop from the level. The prop is null");
			}
			return false;
		}
		if (!requireClearingEnemyProps) {
			if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.LOW)) {
				Debug.LogErrorFormat ("Failed to remove enemy prop <{0}> from the level. This level does not require clearing enemy props.", prop.name);
			}
			return false;
		}
		if (alivedEnemyProps.Contains (prop)) {
			alivedEnemyProps.Remove (prop);
			int alivedZombieNumber = alivedZombies.Count;
			int zombieWaveNumber = zombieWaves.Count;
			int alivedPropsNUmber = alivedEnemyProps.Count;
			if (alivedZombieNumber <= 0 && zombieWaveNumber == 0) {
				if (!requireClearingEnemyProps || alivedPropsNUmber <= 0) {
					FinishCurrentPhase ();
				}
			}
			return true;
		}
		return false;
	}

	public int CalculateCurrentDifficulty (AnimationCurve curve, int phase, int period) {
		// Worked example with period 9: phase 9 gives fixPhase 9 and 0 cycles; phase 10 gives
		// fixPhase 1 and (10-1)/9 = 1 cycle; phase 28 gives fixPhase 1 and 3 cycles.
		int fixPhase = phase % period;
		int initDif = initLevelDifficulty;
		int difReductionTime = (phase - 1) / period;
		difReductionTime = Mathf.Max (0, difReductionTime);
		if (fixPhase == 0) fixPhase = period;
		// The base difficulty grows only when difficultyIncreasementAfterPeriod times the cycle
		// count exceeds 1. With 0.5, phases 1 to 27 keep 20 and phases 28 to 36 use 30.
		initDif = (int)(initLevelDifficulty * Mathf.Max (1, (difficultyIncreasementAfterPeriod * difReductionTime)));
		float rawCurveValue = curve.Evaluate (fixPhase);
		// The curve is sampled at the position within the cycle (1 to period), so every cycle
		// replays the same shape scaled by initDif. The result is then clamped to between
		// initLevelDifficulty and maxDifficulty.
		int dif = Mathf.FloorToInt (rawCurveValue * initDif);
		dif = Mathf.Clamp (dif, initLevelDifficulty, maxDifficulty);
		return dif;
	}

	private IEnumerator CountDownPhaseCoroutine (float time) {
		// Unless FinishCurrentPhase or a later EnterPhaseCoroutine stops it first, this ends the
		// phase with zombies still alive. It drops them from the alive list and advances without
		// any leftover-time reward.
		SingleInstance<BattleUILogic>.Instance.timeCounter.SetTime ((int)time);
		yield return new WaitForSeconds (time);
		alivedZombies.Clear ();
		SingleInstance<BattleController>.Instance.ExitSlowMotionAndStrategyMode ();
		EnterNextPhase ();
	}

	private IEnumerator BeforeEnterNextPhaseCoroutine () {
		try {
			// Any failure while reaching the hero or its skill is only logged, so the phase
			// transition continues.
			HeroSpellCaster heroSpellCaster = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroSpellCaster> ();
			UltimateSkill currentSkill = heroSpellCaster.CurrentSkill;
			if (currentSkill != null && currentSkill is UltimateSkill_CannonMaster && currentSkill.IsActivated) {
				currentSkill.CastSkillOver ();
			}
		} catch (Exception ex) {
			if (DebugLogUtility.CanDisplayLog (DebugLogUtility.LogGenre.GAMEPLAY, DebugLogUtility.Degree.HIGH)) {
				Debug.LogError ("Failed to stop hero's current skill. Exception: " + ex);
			}
		}
		SingleInstance<BattleController>.Instance.PauseZombieBehavior = true;
		SingleInstance<BattleUILogic>.Instance.timeCounter.Pause ();
		// Real-time wait, so the one-second pause holds even while slow motion is active.
		yield return new WaitForSecondsRealtime (1);
		SingleInstance<BattleUILogic>.Instance.timeCounter.Play ();
		float usedPhaseTime = Time.time - lastPhaseStartTime;
		// Example: a 60-second phase cleared after 45 seconds leaves 15, which is paid out as
		// bonus rewards. If the time is used up, the timer is shown as 0.
		float leftPhaseTime = lastPhaseTime - usedPhaseTime;
		if (leftPhaseTime > 0) {
			yield return StartCoroutine (GenerateBonusRewardAccordingToPhaseTime (leftPhaseTime, lastPhaseTime));
		} else {
			SingleInstance<BattleUILogic>.Instance.timeCounter.UpdateInstantly (0);
		}
		if (SurvivalModeStageController.OnPrepareEnterNextPhase != null) {
			SurvivalModeStageController.OnPrepareEnterNextPhase (this);
		}
		SingleInstance<PinballUtility>.Instance.StopSlowMotion ();
		yield return new WaitForSeconds (1);
		// Props are cleared one phase ahead when the next phase will spawn new ones, then memory
		// is collected after a second.
		if (SpawnPropsInPhase (currentPhase + 1)) {
			propSpawner.Clear ();
			yield return new WaitForSeconds (1);
			GC.Collect ();
		}
		if (SingleInstance<BattleController>.Instance.CurrentDynamicLevelGenerationData.useHeroMode ==
			UseHeroMode.canUseUnlockedHeroGradually) {
			int heroLeftNum = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros.Count -
				Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count;
			// If every hero in the inventory is already in the hero sequence, no specified rewards
			// are handed out.
			if (heroLeftNum <= 0) {
				specifiedRewardAtPhaseList.Clear ();
			}
			for (int i = 0; i < specifiedRewardAtPhaseList.Count; i++) {
				SpecifiedRewardAtPhase rewardPhase = specifiedRewardAtPhaseList [i];
				// The first entry whose phase has been reached and whose random drop actually
				// spawns a chest becomes the bonus level. That entry is removed so it pays out
				// only once.
				if (rewardPhase.phase <= currentPhase) {
					DropItemInfo dii = CustomMethods.GetRandomItemFromList (specifiedRewardAtPhaseList [i].dropItemInfoList);
					if (dii.prefab != null && chestSpawner.SpawnChestOfSpecifiedItem (dii)) {
						if (OnEnterBonusLevel != null) {
							OnEnterBonusLevel (this);
						}
						SingleInstance<BattleController>.Instance.EnterBonusLevel (SurvivalModeSpecialMode.none);
						specifiedRewardAtPhaseList.RemoveAt (i);
						// Leaves without EnterNextPhase, because the bonus level now drives what
						// happens next.
						yield break;
					}
				}
			}
		}
		if (currentPhase % miniPeriod == 0) {
			float randomValue, sumWeight;
			sumWeight = SpawnChestWeight + SpawnSpecialModeWeight;
			// Example: chest weight 30 and special-mode weight 70 give a chest about 30% of the
			// time.
			randomValue = UnityEngine.Random.Range (0, sumWeight);
			//Should spawn chest
			if (randomValue <= SpawnChestWeight && chestSpawner != null && chestSpawner.SpawnChestWithRandomDrop ()) {
				if (OnEnterBonusLevel != null) {
					OnEnterBonusLevel (this);
				}
				SingleInstance<BattleController>.Instance.EnterBonusLevel (SurvivalModeSpecialMode.none);

				//Suppress the value of spawning another chest
				SpawnChestWeight += spawnChestAttribute.weightChangeOnSuccess;
				SpawnSpecialModeWeight += spawnSpecialModeAttribute.weightChangeOnFailure;

				// After a chest, the phase counter is moved on here and the coroutine stops
				// without calling EnterNextPhase.
				currentPhase++;
				yield break;
			} else {
				//Should spawn special mode
				if (SpawnSpecialMode ()) {
					if (OnEnterBonusLevel != null) {
						OnEnterBonusLevel (this);
					}
					// Once the first boss cycle has passed, props are removed before a special
					// mode starts.
					if (currentPhase > period) {
						propSpawner.Clear ();
					}
					// Speed-change zones are hidden during the special mode;
					// OnSurvivalModeSpecialModeFinished shows them again.
					if (speedChangeZoneGroup != null) {
						speedChangeZoneGroup.SetActive (false);
					}
					spawnedBonusPhase = true;

					//Suppress the value of spawning another special mode and increase the value of spawning a chest
					SpawnChestWeight += spawnChestAttribute.weightChangeOnFailure;
					SpawnSpecialModeWeight += spawnSpecialModeAttribute.weightChangeOnSuccess;

					yield break;
				}
			}
		}
		// Reached when it is not a mini-boss phase or when no bonus could start.
		yield return new WaitForSeconds (1);
		EnterNextPhase ();
	}
	protected float spawnSpecialModeWeight;
	protected float spawnChestWeight;
	/// <summary>
	/// Together with lastPhaseTime, this is used by BeforeEnterNextPhaseCoroutine to work out how
	/// much phase time was left.
	/// </summary>
	protected float lastPhaseStartTime;
	protected float lastPhaseTime;
	/// <summary>
	/// Kept so a running countdown can be stopped before another starts or when the phase is
	/// cleared early.
	/// </summary>
	protected Coroutine phaseCountDownCoroutine;
	protected Coroutine enterPhaseCoroutine;
	protected SurvivalModeZombieSpawnerManager zombieSpawnerManager;
	protected SurvivalModePropSpawner propSpawner;
	protected SurvivalModeChestSpawner chestSpawner;
	/// <summary>
	/// Position of the next candidate in specialModeList.
	/// </summary>
	protected int lastSpawnSpecialModeID = 0;
	/// <summary>
	/// Set when a special mode starts as the bonus, and reset at the end of each
	/// EnterPhaseCoroutine.
	/// </summary>
	protected bool spawnedBonusPhase;

	private IEnumerator EnterPhaseCoroutine (int phase) {
		// currentPhase still holds the previous phase here, so the first phase skips the
		// clearStage state.
		if (currentPhase > 1) {
			SingleInstance<BattleController>.Instance.CurrentBattleState = BattleController.State.clearStage;
		}
		SingleInstance<BattleController>.Instance.PauseZombieBehavior = true;
		SingleInstance<BattleController>.Instance.ExitBonusLevel ();
		//Check whether there are any points need to be unlock
		if (stageArea != null) {
			for (int i = 0; i < stageArea.pointList.Count; i++) {
				StageCoordinatePoint scp = stageArea.pointList [i];
					// Unlocks the points that Awake locked, along with any others whose unlock
					// phase matches.
					if (!scp.isUnlocked && scp.unlockPhase == phase) {
						scp.isUnlocked = true;
					}
			}
		}
	
		//Set the current phase id
		currentPhase = phase;

		//Initialize the dynamic properties that hold different initial or different trigger condition
		SingleInstance<BattleController>.Instance.totalDamageCountReceived = 0;
	
		//Change the time state
		int specifyPhaseIndex = specifiedDaymomentAtPhaseList.FindIndex (delegate (SpecifiedDaymomentAtPhase param) {
			return param.phase == currentPhase;
		});
		if (specifyPhaseIndex > -1) {
			DayMoment moment = specifiedDaymomentAtPhaseList [specifyPhaseIndex].moment;
			Singleton<GlobalDayTimeController>.Instance.SwitchToMoment (moment, false);
			Singleton<GlobalDayTimeController>.Instance.SetInitDayMoment (moment);
		}

		//Recalculate the weather and switch to a new one
		if (rainyPhaseAmountCounter > 0) {
			// Example with 3: the phase that rolls rain sets the counter to 1, the next two stay
			// rainy (2, 3), and the fourth turns sunny and resets. That makes three rainy phases
			// in a row.
			if (rainyPhaseAmountCounter >= continuousRainyPhases) {
				CurrentWeather = Weather.sunny;
				rainyPhaseAmountCounter = 0;
			} else {
				CurrentWeather = Weather.rainy;
				rainyPhaseAmountCounter++;
			}
		} else {
			float randomValue = UnityEngine.Random.Range (0, rainyAttribute.maxWeight);
			// Rain is rolled only outside boss phases and from rainyAttribute.minPhase on. Each
			// result moves the weight, which is then clamped.
			if (randomValue < rainyWeight && !IsBossPhase && currentPhase >= rainyAttribute.minPhase) {
				CurrentWeather = Weather.rainy;
				rainyWeight += rainyAttribute.weightChangeOnSuccess;
				rainyPhaseAmountCounter = 1;
			} else {
				CurrentWeather = Weather.sunny;
				rainyWeight += rainyAttribute.weightChangeOnFailure;
			}
			rainyWeight = Mathf.Clamp (rainyWeight, rainyAttribute.minWeight, rainyAttribute.maxWeight);
		}

		//Calculate the curren difficulty
		currentLevelDifficulty = CalculateCurrentDifficulty (difficultyCurve, currentPhase, period);
		if (delegateOnEnterPhase != null) {

			delegateOnEnterPhase (this, phase);
		}
		//Spawn and remove props according to the state of the panel
		if (SpawnPropsInPhase (currentPhase)) {
			propSpawner.Clear ();
			yield return propSpawner.StartCoroutine (propSpawner.Spawn (SurvivalModePropSpawner.Mode.normal));
		} else if (IsBossPhase) {
			propSpawner.Clear ();
			yield return null;
			GC.Collect ();
			yield return null;
			yield return propSpawner.StartCoroutine (propSpawner.Spawn (SurvivalModePropSpawner.Mode.boss));
		}

		//Recover fever percent if it is not recovered
		SingleInstance<BattleController>.Instance.feverManager.RecoverFever ();

		// Zombies stay paused through the 2-second banner and are released afterwards.
		SingleInstance<BattleController>.Instance.PauseZombieBehavior = true;
		if (IsBossPhase) {
			SingleInstance<BattleUILogic>.Instance.banner.RunEnterBossBanner ();
		} else if (currentPhase > 1) {
			SingleInstance<BattleUILogic>.Instance.banner.RunEnterPhaseBanner (currentPhase);
		}
		//Wait for banner running
		yield return new WaitForSeconds (2f);
		SingleInstance<BattleController>.Instance.CurrentBattleState = BattleController.State.inStage;
		SingleInstance<BattleController>.Instance.PauseZombieBehavior = false;
		//Add zombies who already spawned into alived zombie list first
		didAdvanceThisPhasesQuest = false;
		// Includes inactive children. A zombie without an IHealth component throws and is skipped
		// by the catch.
		ZombieLogic [] zombieLogicArray = GetComponentsInChildren<ZombieLogic> (true);
		foreach (ZombieLogic zl in zombieLogicArray) {
			try {
				if (!zl.GetComponent<IHealth> ().IsDead) {
					AddZombie (zl.gameObject);
				}
			} catch {
				continue;
			}
		}
		// Enemy props are tracked through AddZombie, so the phase also waits for them.
		ZombiePropLogic [] zombiePropLogicArray = GetComponentsInChildren<ZombiePropLogic> ();
		foreach (ZombiePropLogic zpl in zombiePropLogicArray) {
			AddZombie (zpl.gameObject);
		}
		//Spawn new belat zombie
		zombieSpawnerManager.StartNewPhase (phase);
		//Start Count down phase if it is not the last phase
		if (phaseCountDownCoroutine != null) {
			StopCoroutine (phaseCountDownCoroutine);
		}
		lastPhaseStartTime = Time.time;
		// The last phase gets no countdown and a phase time of 0, so it can only end when cleared.
		lastPhaseTime = currentPhase != LastPhase ? CountDownTime : 0;
		if (currentPhase != LastPhase) {
			phaseCountDownCoroutine = StartCoroutine (CountDownPhaseCoroutine (lastPhaseTime));
		}
		spawnedBonusPhase = false;
	}

	private bool SpawnSpecialMode () {
		if (specialModeList.Count > 0) {
			//Shuffle the list when all special modes have been spawned already
			if (lastSpawnSpecialModeID >= specialModeList.Count - 1) {
				lastSpawnSpecialModeID = 0;
				CustomMethods.ShuffleList<SurvivalModeSpecialModeController> (specialModeList);
			}

			while (lastSpawnSpecialModeID < specialModeList.Count) {
				SurvivalModeSpecialModeController modeController = specialModeList [lastSpawnSpecialModeID];
				lastSpawnSpecialModeID++;
				// Null entries and modes whose minPhase is still ahead are skipped. If the walk
				// runs off the end, nothing starts and false is returned.
				if (modeController != null && modeController.minPhase <= currentPhase) {
					// The small board is used before the first boss phase, and the large one from
					// then on.
					modeController.gameBoardSize = currentPhase < period ? GameBoardSize.Small : GameBoardSize.Large;

					SingleInstance<BattleController>.Instance.feverManager.PauseFever ();
					modeController.StartGenerateStage ();
					return true;
				}
			}
		}
		return false;
	}

	public void FinishCurrentPhase () {
		// Does nothing unless the battle is in the inStage state.
		if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage) {
			alivedZombies.Clear ();
			zombieWaves.Clear ();
			//Send a signal to tell the objective that it has been achieved.
			BroadcastOnObjectiveAchievedEvent ();


			// Clearing the last phase counts a tier completion at the current tier, with no
			// further phase transition.
			if (currentPhase == LastPhase) {
				Singleton<QuestPool>.Instance
					.advanceLevelCompleteQuests (1, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence,
					                            levelCompleteQuest.completeType.tier,
					                            SingleInstance<BattleController>.Instance.CurrentDifficulty,
					                            SingleInstance<BattleController>.Instance.CurrentLevelMode,
					                            BattleController.Result.win,
					                            SingleInstance<BattleController>.Instance.currentHeroDeaths,
					                            SingleInstance<BattleController>.Instance.skillUsesTotal,
					                            SingleInstance<BattleController>.Instance.totalDamageCountReceived,
					                            SingleInstance<BattleController>.Instance.propsDestroyed,
					                            SingleInstance<BattleController>.Instance.ballLossRetrieve,
					                            9999,
					                            TierDifficulty
				);
			} else {
				// The phase quest advances at most once per phase; EnterPhaseCoroutine resets the
				// flag.
				if (!didAdvanceThisPhasesQuest) {
					didAdvanceThisPhasesQuest = true;
					Singleton<QuestPool>.Instance
						.advanceLevelCompleteQuests (1, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence,
					                            levelCompleteQuest.completeType.phase,
					                            SingleInstance<BattleController>.Instance.CurrentDifficulty,
					                            SingleInstance<BattleController>.Instance.CurrentLevelMode,
					                            BattleController.Result.win,
					                            SingleInstance<BattleController>.Instance.currentHeroDeaths,
					                            SingleInstance<BattleController>.Instance.skillUsesTotal,
					                            SingleInstance<BattleController>.Instance.totalDamageCountReceived,
					                            SingleInstance<BattleController>.Instance.propsDestroyed,
					                            SingleInstance<BattleController>.Instance.ballLossRetrieve,
					                            9999,
					                            9999
					);
				}
				BattleUILogic battleUI = SingleInstance<BattleUILogic>.Instance;
				battleUI.StartCoroutine (battleUI.ShowFinishStageUI (false, BattleController.Result.win, null));

				if (IsBossPhase) {
					Singleton<GlobalGameController>.Instance.CurrentPlayer.ReviveAll (0.1f);
				}

				// The countdown is stopped so it cannot also advance the phase while
				// BeforeEnterNextPhaseCoroutine runs.
				if (phaseCountDownCoroutine != null) {
					StopCoroutine (phaseCountDownCoroutine);
				}
				StartCoroutine (BeforeEnterNextPhaseCoroutine ());
			}
		}
	}

	private IEnumerator GenerateBonusRewardAccordingToPhaseTime (float leftPhaseTime, float totalPhaseTime) {
		GlobalSettings globalSetting = Singleton<GlobalGameController>.Instance.CurrentGlobalSetting;
		float sqrtDifficulty = Mathf.Max (1, Mathf.Sqrt (LevelDifficultyToBasicDifficulty));
		float leftTimeRatio = leftPhaseTime / totalPhaseTime;
		float randomNum = 0;

		float diamondThreshold = 0.15f;
		// Gems are possible only if at least 15% of the phase time was left: 15 of 60 seconds
		// qualifies, 8 of 60 does not.
		bool canSpawnDiamond = leftTimeRatio >= diamondThreshold;
		float diamondRate = canSpawnDiamond ?
            globalSetting.survivalModePhaseTimeBonusGemRate : 0;

		//Calculate the reward step by step
		Reward reward_gold = new Reward ();
		reward_gold.myRewardType = ItemType.gold;
		// Gold per payout grows with the square root of the difficulty ratio, never below 1 times:
		// a ratio of 4 doubles the coin amount.
		reward_gold.amount = Mathf.CeilToInt (
			globalSetting.survivalModePhaseTimeBonusCoin *
			sqrtDifficulty *
			globalSetting.survivalModePhaseTimeBonusToDifficultyMultiplier);

		Reward reward_gem = new Reward ();
		reward_gem.myRewardType = ItemType.gems;
		reward_gem.amount = globalSetting.surviavlModePhaseTimeBonusGem;
		SingleInstance<BattleUILogic>.Instance.timeCounter.time = 0;
		// One payout per started 5 seconds: 12 seconds left runs as 12→7→2→-3, giving three
		// payouts. Each payout is a gem with probability diamondRate and gold otherwise.
		while (leftPhaseTime > 0) {
			leftPhaseTime -= 5;
			randomNum = UnityEngine.Random.Range (0f, 1f);
			if (randomNum < diamondRate) {
				Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardInBattle (reward_gem);
			} else {
				Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardInBattle (reward_gold);
			}
			yield return new WaitForSecondsRealtime (0.02f);
		}
	}

	protected override void HandleOnDamagableObjectDisappear (DamagableLogic sender) {
		//Check id of LevelLogic and the type of the attacker
		if (SingleInstance<BattleController>.Instance.CurrentStageId == index &&
		    CustomMethods.HasLayer (1 << sender.gameObject.layer, (GlobalSettings.enemyLayer | GlobalSettings.characterLayer))) {
			bool stageFinished = false;
			// The disappearing object counts only if it is in the alive list; otherwise only the
			// final-rush check runs.
			int index = alivedZombies.FindIndex (
				delegate (GameObject z) {
					return z.gameObject == sender.gameObject;
				}
			);
			if (index > -1) {
				alivedZombies.RemoveAt (index);
				int alivedZombieNumber = alivedZombies.Count;
				int alivedPropsNumber = alivedEnemyProps.Count;
				int zombieWaveNumber = zombieWaves.Count;
				if (alivedZombieNumber <= 0) {
					//Any enemy props not cleared yet
					if (!requireClearingEnemyProps || alivedPropsNumber <= 0) {
						if (zombieWaveNumber <= 0) {
							stageFinished = true;
							FinishCurrentPhase ();
						}
					}
				}
			}

			if (!stageFinished) {
				int finalThresholdValue = 0;
				//Need to check the validity of the index of thresholds since the related data was unchangeable
				if (currentData.finalRushEnemyAmountThreshold != null &&
					currentData.finalRushEnemyAmountThreshold.Length >= currentPhase &&
					currentData.finalRushEnemyAmountThreshold.Length > 0) {
					finalThresholdValue = currentData.finalRushEnemyAmountThreshold [currentPhase - 1];
				}
				// Final rush starts when all spawning has finished and between 1 and the threshold
				// zombies remain. Zeroing the entry makes it start only once for that phase.
				if (finalThresholdValue > 0 && zombieSpawnerManager.allSpawningCompleted &&
					alivedZombies.Count <= finalThresholdValue && alivedZombies.Count > 0) {
					currentData.finalRushEnemyAmountThreshold [currentPhase - 1] = 0;

					StartCoroutine (EnterFuryCoroutine (false));
				}
			}
		}
	}

	private void OnSurvivalModeSpecialModeFinished (SurvivalModeSpecialModeController specialModeController) {
		// If the next phase is neither a boss nor a mini-boss phase, the special mode counts as a
		// completed phase and the counter moves one step before EnterNextPhase.
		if ((currentPhase + 1) % period != 0 && (currentPhase + 1) % miniPeriod != 0) {
			Singleton<QuestPool>.Instance
				.advanceLevelCompleteQuests (1, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence,
					levelCompleteQuest.completeType.phase,
					SingleInstance<BattleController>.Instance.CurrentDifficulty,
					SingleInstance<BattleController>.Instance.CurrentLevelMode,
					BattleController.Result.win,
					SingleInstance<BattleController>.Instance.currentHeroDeaths,
					SingleInstance<BattleController>.Instance.skillUsesTotal,
					SingleInstance<BattleController>.Instance.totalDamageCountReceived,
					SingleInstance<BattleController>.Instance.propsDestroyed,
					SingleInstance<BattleController>.Instance.ballLossRetrieve,
					9999,
					9999
				);
			currentPhase++;
		}
		SingleInstance<BattleController>.Instance.CurrentBattleState = BattleController.State.betweenStage;
		// The ball is retrieved and the speed zones shown again, restoring the board that the
		// special mode changed.
		SingleInstance<BattleController>.Instance.RetrieveBall (SingleInstance<BattleController>.Instance.MainBall, true, false);
		if (speedChangeZoneGroup != null) {
			speedChangeZoneGroup.SetActive (true);
		}
		EnterNextPhase ();
	}

	public int continuousRainyPhases = 3;
	private float rainyWeight;
	private int rainyPhaseAmountCounter;
	public SurvivalModeSpawnerAttribute rainyAttribute;

	private bool didAdvanceThisPhasesQuest = false;

	public List<SpecifiedRewardAtPhase> specifiedRewardAtPhaseList;
	public List<SpecifiedDaymomentAtPhase> specifiedDaymomentAtPhaseList;
}
