/*
 * Runs the polar bear ice wall tutorial for one level. Init, hooked to battle start, either marks
 * the tutorial as skipped or gives hero 10002 the ice wall skill. Entering phase 1 hooks the
 * cinematic events, and leaving the cinematic finds the skill and starts StartTutorial. The steps
 * then chain through events: the skill button click ends StartTutorial, the skill start runs
 * DrawIceWallTutotrialCircle, each drawn point goes through OnIcewallSpawn, and the skill finish
 * runs AfterDrawIceWallTutorial. Button handlers and waiting coroutines share isWaitingForInput
 * and the click flags, and every static event handler added here is removed again in OnDisable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroPolarBearTutorial : TutorialComponent {

	public GameObject fingerPrefab;
	public GameObject fingerPrefab2;
	public ClickablelChestLogic chest;
	public Transform centerAnchor;
	public Transform fingerAnchor;
	/// <summary>
	/// Ideal distance of a drawn point from centerAnchor. OnIcewallSpawn accepts points between 0.6
	/// and 1.4 times this value, so a radius of 5 accepts distances from 3 to 7.
	/// </summary>
	public float radius;
	public GameObject phase1;
	public GameObject zombieBorder;
	/// <summary>
	/// Seconds StartTutorial waits after the first zombie hit before it shows the skill prompt.
	/// </summary>
	public int tutorialDelay;

	public float waitForFingerAnimTime_line = 1.7f;
	public float waitForFingerAnimTime_circle = 4.5f;
	GameObject fingerInstance;
	GameObject fingerInstance2;

	HeroSequence heroSequence;
	UltimateSkill_IceWall skillIceWall;

	/// <summary>
	/// True while a coroutine waits for a button click. The click handlers ignore clicks at other
	/// times, and Update only records mouse input while it is set.
	/// </summary>
	bool isWaitingForInput = false;
	bool hasInput = false;
	bool isSkillButtonClicked;
	bool isReloadButtonClicked;
	bool isSwitchedHero = false;
	bool isDrawing = false;

	/// <summary>
	/// Index of the bear in the hero sequence. CheckAndSwithToBearHero sets it, and PolarBearSpeak
	/// uses it to place the refusal bubble.
	/// </summary>
	int bearOrder;
	/// <summary>
	/// Counts zombie hits. The handler unsubscribes after the second hit, so the value stops at 2;
	/// StartTutorial only needs 1.
	/// </summary>
	int zombieDamagedTimes = 0;

	protected override void OnEnable () {
		base.OnEnable ();

		BattleController.OnBattleBegan += Init;

		LevelLogic.OnEnterPhase += HandleEnterTutorial_OnEnterPhase;
		DamagableZombieLogic.OnZombieDamaged += DamagableZombieLogic_OnZombieDamaged;
	}

	/// <summary>
	/// Removing a handler that was never added does nothing for C# events, so this unsubscribes
	/// everything however far the tutorial got. It then restores hero switching and skill hints.
	/// </summary>
	protected override void OnDisable () {
		base.OnDisable ();

		BattleController.OnBattleBegan -= Init;

		BattleButtonSkill.OnSkillButtonClicked -= ContinueTutorial_OnSkillButtonClicked;
		BattleButtonReload.OnReloadButtonClicked -= ContinueTutorial_OnReloadButtonClicked;
		LevelLogic.OnEnterPhase -= HandleEnterTutorial_OnEnterPhase;
		UltimateSkill.OnSkillBegan -= IcewallTutorial_OnSkillBegan;
		UltimateSkill.OnSkillFinished -= IceWallTutorial_OnSkillFinished;
		UIHeroIconInBattle.OnHeroIconClicked -= PolarBearSpeak_OnHeroIconClicked;

		BattleController.OnEnterCinematic -= BattleController_OnEnterCinematic;
		BattleController.OnExitCinematic -= BattleController_OnExitCinematic;
		DamagableZombieLogic.OnZombieDamaged -= DamagableZombieLogic_OnZombieDamaged;

		SingleInstance<BattleController>.Instance.canSwitchHero = true;
		SingleInstance<BattleController>.Instance.isDisableSkillHint = false;
	}

	void DamagableZombieLogic_OnZombieDamaged (DamagableZombieLogic zombie, CalculatedDamageData damageData) {
		zombieDamagedTimes++;
		if (zombieDamagedTimes >= 2) {
			DamagableZombieLogic.OnZombieDamaged -= DamagableZombieLogic_OnZombieDamaged;
		}
	}

	/// <summary>
	/// Removes itself, so only the first cinematic after phase 1 plays this line.
	/// </summary>
	void BattleController_OnEnterCinematic (int obj) {
		// play dialogue
		BattleController.OnEnterCinematic -= BattleController_OnEnterCinematic;

		Singleton<DialogEventManager>.Instance.StartChat("c0_d50",pauseGame: false,showMask: false,position: 0);
	}

	void Update() {
		if (isWaitingForInput) {
			if (Input.GetMouseButton(0)) {
				hasInput = true;
			}
		}
	}

	/// <summary>
	/// Waits for the first zombie hit and the delay. It then freezes time, shows the mask and a
	/// finger over the skill button, switches to the bear and locks switching. It spins until
	/// ContinueTutorial_OnSkillButtonClicked sets isSkillButtonClicked.
	/// </summary>
	IEnumerator StartTutorial() {
		yield return new WaitUntil(() => {
			return zombieDamagedTimes >= 1;
		});
		yield return new WaitForSeconds(tutorialDelay);
		SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = false;
		SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;
		// A last-use time far in the past clears the skill cooldown, so the button can be pressed
		// at once.
		skillIceWall.LastUseSkillTime = -99f;
		int curEnergy = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentEnergy;
		// Adds the whole cost rather than the shortfall: with energy 30 and a cost of 100, energy
		// becomes 130.
		if (curEnergy < skillIceWall.EnergyCost) {
			Singleton<GlobalGameController>.Instance.CurrentPlayer.AddEnergy (skillIceWall.EnergyCost);
		}
		SingleInstance<PinballUtility>.Instance.SlowMotionInstant (0f, 1e13f);
		SingleInstance<UITutorialScreenMask>.Instance.Show ();

		fingerInstance2 = Instantiate (fingerPrefab2);

		RectTransform skillRect = SingleInstance<BattleUILogic>.Instance.battleButtonSkill.GetComponent<RectTransform> ();
		fingerInstance2.transform.SetParent (SingleInstance<BattleUILogic>.Instance.battleButtonSkill.transform, false);
		fingerInstance2.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;
		fingerInstance2.transform.localScale = Vector3.one * 0.7f;
		fingerInstance2.SetActive (true);
		// Shifts the finger left by 30% of its own width and up by 120% of the button height, so
		// it sits above the button.
		fingerInstance2.GetComponent<RectTransform> ().anchoredPosition += new Vector2 (-fingerInstance2.GetComponent<RectTransform> ().sizeDelta.x * 0.3f, skillRect.sizeDelta.y * 1.2f);
		fingerInstance2.GetComponentInChildren<Animator> ().Play ("Finger_FloatUpDown_2");

		Singleton<DialogEventManager>.Instance.StartChat("c1_d29a",pauseGame: false,showMask: false,position: 2);

		isWaitingForInput = true;
		CheckAndSwithToBearHero ();
		// Stays locked until AfterDrawIceWallTutorial re-enables it once the ball lands inside the
		// wall. While it is locked, PolarBearSpeak_OnHeroIconClicked reacts to hero icon clicks.
		SingleInstance<BattleController>.Instance.canSwitchHero = false;
		while (!isSkillButtonClicked) {
			yield return null;
		}
		isWaitingForInput = false;
		isSkillButtonClicked = false;
		hasInput = false;
		SingleInstance<UITutorialScreenMask>.Instance.Hide ();
		fingerInstance2.SetActive (false);
		SingleInstance<PinballUtility>.Instance.StopSlowMotion ();
	}


	/// <summary>
	/// Started once from IcewallTutorial_OnSkillBegan. It plays a cinematic with dialogue while
	/// drawing input is off, then shows the finger hint and ground ring and turns input back on
	/// with a minimum distance ratio of 0.5.
	/// </summary>
	IEnumerator DrawIceWallTutotrialCircle () {
		SingleInstance<BattleController>.Instance.EnterCinematic (MovieMaskStyle.normal, true);
		skillIceWall.CanInput = false;



		// play dialogue
		Singleton<DialogEventManager>.Instance.StartChat("c1_d29b",pauseGame: false,showMask: false,position: 5);
		// Input stays off until the cinematic ends, so nothing can be drawn during the dialogue.
		yield return new WaitUntil(() => {
			return !SingleInstance<BattleController>.Instance.InCinematic;
		});

		// Passing true keeps the anchors at their world positions while moving them under the
		// world UI.
		centerAnchor.SetParent (SingleInstance<WorldUILogic>.Instance.transform, true);
		fingerAnchor.SetParent (SingleInstance<WorldUILogic>.Instance.transform, true);

		fingerInstance = Instantiate (fingerPrefab);
		fingerInstance.transform.SetParent (SingleInstance<BattleUILogic>.Instance.transform, false);
		// The finger lives on the screen-space battle UI, so the world anchor is converted to a
		// screen point.
		fingerInstance.transform.position = Camera.main.WorldToScreenPoint (fingerAnchor.transform.position);
		fingerInstance.GetComponentInChildren<Animator> ().Play ("UI_Hint_IcewallCircle2D",-1,0);


		centerAnchor.GetComponent<Animator> ().Play ("IcewallCircleGroundFx", -1, 0);

		skillIceWall.showIcewallPath = false;
		float timer = waitForFingerAnimTime_line;
		skillIceWall.SetMinDistanceRatio (0.5f);

		skillIceWall.CanInput = true;
		hasInput = false;
		isDrawing = true;
	}

	/// <summary>
	/// Runs after the wall is drawn. It switches to hero 10001 and restores the skill's path
	/// display and 0.2 ratio, then teaches reload. It repeats until the ball lands inside the wall,
	/// and finishes the tutorial if the stage is then in phase 2.
	/// </summary>
	IEnumerator AfterDrawIceWallTutorial () {
		Destroy (fingerInstance);
		CheckAndSwithToFireHero ();
		skillIceWall.SetMinDistanceRatio (0.2f);
		skillIceWall.showIcewallPath = true;

		// make the current hero unhittable for a few frames
		Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<DamagableLogic> ().isDamagable = false;
		for (int i = 0; i < 10; i++) {
			yield return null;
		}
		Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<DamagableLogic> ().isDamagable = true;

		SingleInstance<BattleController>.Instance.ResetRetrieveBallCooldown ();
		SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;

		// The reload step starts only once the main ball lies on the ground.
		yield return new WaitUntil (() => {
			return SingleInstance<BattleController>.Instance.MainBall.GetComponent<PinballPhysicalLogic> ().IsOnGround;
		});

		SingleInstance<PinballUtility>.Instance.SlowMotionInstant (0f, 1e13f);
		SingleInstance<UITutorialScreenMask>.Instance.Show ();
		SingleInstance<BattleUILogic>.Instance.battleButtonReload.ExitCooldown ();

		RectTransform reloadRect = SingleInstance<BattleUILogic>.Instance.battleButtonReload.GetComponent<RectTransform> ();
		fingerInstance2.transform.SetParent (SingleInstance<BattleUILogic>.Instance.battleButtonReload.transform, false);
		fingerInstance2.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;
		fingerInstance2.SetActive (true);
		fingerInstance2.GetComponent<RectTransform> ().anchoredPosition += new Vector2 (-fingerInstance2.GetComponent<RectTransform> ().sizeDelta.x * 0.3f, reloadRect.sizeDelta.y * 1.2f);
		fingerInstance2.GetComponentInChildren<Animator> ().Play ("Finger_FloatUpDown_2");

		Singleton<DialogEventManager>.Instance.StartChat("c1_d29d",pauseGame: false,showMask: false,position: 1);
		isWaitingForInput = true;
		// Ends on either a reload click or the cannon already holding the ball.
		while (!isReloadButtonClicked && !SingleInstance<BattleController>.Instance.Cannon.HasBall) {
			yield return null;
		}
		isWaitingForInput = false;
		isReloadButtonClicked = false;
		hasInput = false;

		Destroy (fingerInstance2);
		SingleInstance<UITutorialScreenMask>.Instance.Hide ();

		bool ballOutside = true;
		// Each pass waits for the ball to land. If its XZ position is outside the outline from
		// GetSpawnPositions, a hint plays and the ball is retrieved, so the loop ends only on a
		// landing inside.
		while (ballOutside) {
			Transform ballTrans = SingleInstance<BattleController>.Instance.MainBall.transform;
			yield return new WaitUntil (() => {
				return SingleInstance<BattleController>.Instance.MainBall.GetComponent<PinballPhysicalLogic> ().IsOnGround;
			});
			if (CustomMethods.ContainsPointXZ (skillIceWall.GetSpawnPositions(), ballTrans.position)) {
				ballOutside = false;
			} else {
				Singleton<DialogEventManager>.Instance.StartChat("c1_d29c",pauseGame: false,showMask: false,position: 1);
				SingleInstance<BattleController>.Instance.RetrieveBall (SingleInstance<BattleController>.Instance.MainBall, true, true);
			}
		}
		SingleInstance<BattleController>.Instance.canSwitchHero = true;

		yield return new WaitForSeconds(2.0f);
		Singleton<DialogEventManager>.Instance.StartChat("c1_d29e",pauseGame: false,showMask: false,position: 1);
		// Outside phase 2, CompleteTutorial is not called from here.
		if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase == 2) {
			CompleteTutorial ();
		}
	}

	void ContinueTutorial_OnSkillButtonClicked () {
		if (isWaitingForInput) {
			isSkillButtonClicked = true;
		}
	}

	/// <summary>
	/// Also calls SkipCurrent on the mentor before setting the flag that AfterDrawIceWallTutorial
	/// polls.
	/// </summary>
	void ContinueTutorial_OnReloadButtonClicked () {
		if (isWaitingForInput) {

			Singleton<UIGlobalCanvas>.Instance.uiMentor.SkipCurrent ();

			isReloadButtonClicked = true;
		}
	}

	void ContinueTutorial_OnSwitchedHero (Hero hero) {
		if (isWaitingForInput && hero.ID == 10002) {
			isSwitchedHero = true;
		}
	}

	/// <summary>
	/// Ignores other levels. Phase 1 arms the cinematic and hero icon handlers and hides the skill
	/// button until StartTutorial shows it. It also sets the phase 1 zombie's lockHealthThreshold
	/// to 0.5, which IcewallTutorial_OnSkillBegan later sets to -1.
	/// </summary>
	void HandleEnterTutorial_OnEnterPhase(LevelLogic levelLogic, int phase) {
		if (LevelID != SingleInstance<BattleController>.Instance.CurrentStage.LevelID) return;
		if (phase == 1) {
			inTutorial = true;
			BattleController.OnEnterCinematic += BattleController_OnEnterCinematic;
			BattleController.OnExitCinematic += BattleController_OnExitCinematic;
			UIHeroIconInBattle.OnHeroIconClicked += PolarBearSpeak_OnHeroIconClicked;
			phase1.GetComponentInChildren<DamagableZombieLogic>().lockHealthThreshold = 0.5f;
			SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = true;
		}
	}

	/// <summary>
	/// Runs once and removes itself. It looks up hero 10002, casts its current skill (forced in
	/// Init) to UltimateSkill_IceWall, and hooks the draw, redraw and QTE events. If no such hero
	/// is found, the component disables itself.
	/// </summary>
	void BattleController_OnExitCinematic(int prologueId) {
		BattleController.OnExitCinematic -= BattleController_OnExitCinematic;

		heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
		SingleInstance<BattleController>.Instance.isDisableSkillHint = true;

		for (int i = 0; i < heroSequence.heros.Count; i++) {
			if (heroSequence.heros[i].ID == 10002) {
				skillIceWall = (UltimateSkill_IceWall)heroSequence.heros[i].MyGameObject.GetComponent<HeroSpellCaster> ().CurrentSkill;
				skillIceWall.CanInput = false;
				skillIceWall.OnIcewallDraw += OnIcewallSpawn;
				skillIceWall.OnIcewallRedraw += ClearMarkOnIcewallRedraw;
				skillIceWall.delegateOnSkillQteFinished += OnQTEFinished;
			}
		}
		if (skillIceWall == null) {
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TUTORIAL, DebugLogUtility.Degree.HIGH)) {
				Debug.LogError("Failed to find the polar bear hero in the sequence. Disable this tutorial.");
			}
			this.enabled = false;
		}

		BattleButtonSkill.OnSkillButtonClicked += ContinueTutorial_OnSkillButtonClicked;
		BattleButtonReload.OnReloadButtonClicked += ContinueTutorial_OnReloadButtonClicked;
		UltimateSkill.OnSkillBegan += IcewallTutorial_OnSkillBegan;
		UltimateSkill.OnSkillFinished += IceWallTutorial_OnSkillFinished;

		StartCoroutine (StartTutorial());
	}

	/// <summary>
	/// Runs after the drawing QTE. If any dot is still unlit, the wall is forced to redraw and the
	/// handler stays hooked; it unhooks only once all dots are lit.
	/// </summary>
	void OnQTEFinished(UltimateSkill skill) {
		foreach (Transform child in centerAnchor) {
			if (!child.Find ("full").gameObject.activeInHierarchy) {
				ForceRedraw ();
				return;
			}
		}
		skillIceWall.delegateOnSkillQteFinished -= OnQTEFinished;
	}

	/// <summary>
	/// bearOrder first takes the current order, so it is correct when the bear is already active.
	/// Otherwise a dead bear is revived with 1.0 and chosen.
	/// </summary>
	void CheckAndSwithToBearHero () {
		heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
		bearOrder = heroSequence.CurrentOrder;
		for (int i = 0; i < heroSequence.heros.Count; i++) {
			if (heroSequence.heros[i].ID == 10002 && heroSequence.CurrentOrder != i) {
				if (heroSequence.heros[i].MyGameObject.GetComponent<IHealth>().IsDead) {
					heroSequence.heros[i].MyGameObject.GetComponent<IRevive>().Revive(1.0f);
				}
				heroSequence.ChooseHero (i);
				bearOrder = i;
			}
		}
	}

	/// <summary>
	/// Same as the bear switch but for hero 10001, and it does not record the order.
	/// </summary>
	void CheckAndSwithToFireHero () {
		heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
		for (int i = 0; i < heroSequence.heros.Count; i++) {
			if (heroSequence.heros[i].ID == 10001 && heroSequence.CurrentOrder != i) {
				if (heroSequence.heros[i].MyGameObject.GetComponent<IHealth>().IsDead) {
					heroSequence.heros[i].MyGameObject.GetComponent<IRevive>().Revive(1.0f);
				}
				heroSequence.ChooseHero (i);
			}
		}
	}

	/// <summary>
	/// Reacts once. In phase 1 it unhooks itself, starts the drawing lesson, sets the zombie
	/// threshold to -1 and hides zombieBorder; passing true also finds an inactive zombie.
	/// </summary>
	void IcewallTutorial_OnSkillBegan (UltimateSkill skill) {
		if (inTutorial) {
			if (skill is UltimateSkill_IceWall) {
				int phase = SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase;
				if (phase == 1) {
					UltimateSkill.OnSkillBegan -= IcewallTutorial_OnSkillBegan;
					StartCoroutine (DrawIceWallTutotrialCircle());
					phase1.GetComponentInChildren<DamagableZombieLogic>(true).lockHealthThreshold = -1;
					zombieBorder.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Ends the drawing lesson: it unhooks the draw handlers and itself, hides the dot ring and
	/// reports the funnel step before starting the reload lesson.
	/// </summary>
	void IceWallTutorial_OnSkillFinished (UltimateSkill skill) {
		if (inTutorial) {
			if (skill is UltimateSkill_IceWall) {
				isDrawing = false;
				skillIceWall.OnIcewallDraw -= OnIcewallSpawn;
				skillIceWall.OnIcewallRedraw -= ClearMarkOnIcewallRedraw;
				UltimateSkill.OnSkillFinished -= IceWallTutorial_OnSkillFinished;
				centerAnchor.gameObject.SetActive (false);

				AnalyticsManager.sendTutorialFunnelEvent (AnalyticsManager.tutorialFunnelEvent.L4_DrawCircleWall);
				StartCoroutine (AfterDrawIceWallTutorial ());
			}
		}
	}

	/// <summary>
	/// Only reacts in this level, while switching is locked and a hero other than the bear is
	/// active.
	/// </summary>
	void PolarBearSpeak_OnHeroIconClicked () {
		if (SingleInstance<BattleController>.Instance.CurrentStageId == LevelID) {
			if (!SingleInstance<BattleController>.Instance.canSwitchHero && Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.ID != 10002) {
				StartCoroutine (PolarBearSpeak ());
			}
		}
	}

	/// <summary>
	/// Shows the refusal line in the bear's icon bubble for 120 frames, then closes it.
	/// </summary>
	IEnumerator PolarBearSpeak () {
		UIDialogBubble dialog = Singleton<DialogManager>.Instance.HeroIconFastDialog (bearOrder, Singleton<TextDatabase>.Instance.dialogData.tutorial_polarBear_refuseToChangeHero,0.2f,999f); 
		for (int i = 0; i < 120; i++) {
			yield return null;
		}
		dialog.FinishDialog ();
	}

	/// <summary>
	/// If the save has already finished the tutorial, this sets the first phaseLowEnemyThreshold
	/// entry to 1 (or creates {1} when the array is empty) and removes the component. With no bear,
	/// the tutorial is marked complete. Otherwise the bear is forced to UltimateSkill_IceWall and
	/// the skill button is bound to it.
	/// </summary>
	public override void Init () {
		if (CheckPlayerProgress (Singleton<GlobalGameController>.Instance.CurrentPlayer) == true) {
			int[] phases = SingleInstance<BattleController>.Instance.CurrentStage.Data.phaseLowEnemyThreshold;
			if (phases.Length > 0) {
				phases [0] = 1;
			} else {
				phases = new int[] { 1 };
			}
			SingleInstance<BattleController>.Instance.CurrentStage.Data.phaseLowEnemyThreshold = phases;
			this.enabled = false;
			Destroy (this);
			return;
		}

		Hero polarBear = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Find (x => x.ID == 10002);
		if (polarBear == null) {
			LevelLogic.OnEnterPhase -= HandleEnterTutorial_OnEnterPhase;
			CompleteTutorial ();
			this.enabled = false;
			return;
		}
		polarBear.MyGameObject.GetComponent<HeroSpellCaster> ().ForceSetSkill ("UltimateSkill_IceWall", 1);
		SingleInstance<BattleUILogic>.Instance.battleButtonSkill.SetSkill (polarBear);
	}

	/// <summary>
	/// Checks a drawn point only while some dot's full marker is inactive. A point outside 0.6 to
	/// 1.4 times radius forces a redraw; a point inside hides the finger, idles the ring and lights
	/// the nearest dot. With radius 5, a point 8 away redraws and one 4 away lights a dot.
	/// </summary>
	void OnIcewallSpawn(Vector3 pos) {
		bool isSameNumOfDots = false;
		foreach (Transform child in centerAnchor) {
			if (!child.Find ("full").gameObject.activeInHierarchy) {
				isSameNumOfDots = true;
				break;
			}
		}
		if (isSameNumOfDots) {
			float dist = (pos - centerAnchor.position).magnitude;
			if (dist > radius*1.4f || dist < radius*0.6f) {
				ForceRedraw ();
			} else {
				fingerInstance.SetActive (false);
				centerAnchor.GetComponent<Animator> ().Play ("IDLE", -1, 0);
				LightNearestDot (pos);
			}
		}
	}

	void ForceRedraw() {
		skillIceWall.ForceRedraw ();
	}
		
	/// <summary>
	/// Restarts the hint after a redraw. The dialogue and the finger and ring animations play
	/// again, and every dot's full marker is turned off, so OnIcewallSpawn checks points again.
	/// </summary>
	void ClearMarkOnIcewallRedraw () {
		// play dialogue
		Singleton<DialogEventManager>.Instance.StartChat("c0_d51",pauseGame: false,showMask: false,position: 5);

		fingerInstance.SetActive (true);
		fingerInstance.GetComponentInChildren<Animator> ().Play ("UI_Hint_IcewallCircle2D",-1,0);

		centerAnchor.GetComponent<Animator> ().Play ("IcewallCircleGroundFx", -1, 0);
		foreach (Transform child in centerAnchor) {
			child.Find ("full").gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Picks the dot whose first child is closest to the point; distances of 999 or more never win.
	/// For example, distances 2, 0.5 and 3 light dot 1.
	/// </summary>
	void LightNearestDot(Vector3 fingerPos) {
		float minDist = 999;
		int minIdx = -1;
		for (int i = 0; i < centerAnchor.childCount; i++) {
			Vector3 pos = centerAnchor.GetChild (i).GetChild (0).position;
			Vector3 delta = fingerPos - pos;
			if (delta.magnitude < minDist) {
				minDist = (fingerPos - pos).magnitude;
				minIdx = i;
			}
		}
		centerAnchor.GetChild (minIdx).Find ("full").gameObject.SetActive (true);
	}
		
	public override bool CheckPlayerProgress (Player player) {
		return player.currentSave.tutorialData.bearSkill;
	}

	/// <summary>
	/// Besides the base completion, it saves bearSkill, which CheckPlayerProgress reads to skip the
	/// tutorial next time, and it also saves unlockPbEnergy.
	/// </summary>
	public override void CompleteTutorial () {
		base.CompleteTutorial ();

		Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.bearSkill = true;
		Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockPbEnergy = true;
	}
}
