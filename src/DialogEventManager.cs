/*
 * Plays scripted tutorial and story dialogs in response to static game events: battle and stage
 * start, stage finish, battle quit, map load, gift opening, camera focus, hero damage, level point
 * hits and section unlocks. Most handlers turn the current stage name or level point id into a
 * topic key and start the chat only if HasFinishedTopic allows it. Init loads every topic's lines
 * from TextDatabase into allDialogs and keeps a reference to the save's tutorial data.
 * ChatCoroutine shows the lines, sets the inChat flags that other coroutines wait on, and adds the
 * topic to the finished list when it ends. Handlers that reach HasFinishedTopic or ChatCoroutine
 * need Init to have finished first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DialogEventManager : Singleton<DialogEventManager>
{
	/// <summary>
	/// The hero icon bubble that ChatCoroutine is showing. It is returned by DialogManager, and the
	/// coroutine waits until this field reads null before it moves on.
	/// </summary>
	[HideInInspector]
	public UIDialogBubble bubble;

	/// <summary>
	/// Set true when ChatCoroutine starts and false when it ends. The c1_d53 stage intro and the
	/// map interludes poll it to wait for a chat they started with StartChat.
	/// </summary>
	public bool inChat;

	/// <summary>
	/// Cleared as soon as the last line is fully shown, while inChat stays true until the player
	/// dismisses that line. Outside a battle, shownAllCallback clears it.
	/// </summary>
	public bool inChatButLast;

	/// <summary>
	/// Maps a topic key to its ordered lines. Init builds it and builds it again after each
	/// language switch.
	/// </summary>
	private Dictionary<string, List<SingleDialogData>> allDialogs;

	/// <summary>
	/// The DialogManager on the same GameObject, fetched in Awake. It creates the hero icon
	/// bubbles.
	/// </summary>
	private DialogManager dm;

	/// <summary>
	/// Set when a battle begins and on each stage after the first. The stage-name switches below
	/// read it, so they depend on a battle having set it.
	/// </summary>
	private LevelLogic curLevel;

	/// <summary>
	/// Rebuilt from the player's hero sequence at every stage start and cleared on quit.
	/// ChatCoroutine uses a speaker's position in this list to pick the hero icon slot.
	/// </summary>
	private List<int> heroIDs;

	/// <summary>
	/// Taken from the current save in Init. It holds the finished topic list and the one-time flags
	/// such as interlude1, c4end and firestory.
	/// </summary>
	private PlayerSave.TutorialData tutorialData;

	private int curPhase;

	/// <summary>
	/// True from battle start until the map loads or the battle is quit. ChatCoroutine uses it to
	/// choose line-by-line in-game display or the mentor's own chat coroutine.
	/// </summary>
	private bool isInGame;

	private int customCount;

	protected DialogEventManager()
	{
	}

	public Dictionary<string, List<SingleDialogData>> AllDialog
	{
		get
		{
			return this.allDialogs;
		}
	}

	/// <summary>
	/// Init waits for TextDatabase to initialize, so allDialogs is still unset for at least the
	/// first frame after Awake.
	/// </summary>
	private void Awake()
	{
		this.dm = base.GetComponent<DialogManager>();
		base.StartCoroutine(this.Init());
	}

	/// <summary>
	/// Removes each subscription that OnEnable adds, so static events stop calling into this object
	/// while it is disabled.
	/// </summary>
	private void OnDisable()
	{
		BattleController.OnBattleBegan -= new Action(this.BattleController_OnBattleBegan);
		BattleController.OnStageStart -= new Action<int>(this.BattleController_OnStageStart);
		BattleController.OnStageFinished -= new Action<int>(this.BattleController_OnStageFinished);
		BattleController.OnBattleOver -= new Action<int, bool>(this.BattleController_OnBattleOver);
		BattleController.OnBattleQuit -= new Action(this.BattleController_OnBattleQuit);
		UI_PrebattlePanelScript.OnInitialized -= new Action(this.Prebattle_OnInitialized);
		Map.OnMapInitialized -= new Action<Map>(this.Map_OnMapInitialized);
		QuestBookGift.OnGiftOpened -= new Action<object>(this.OnQuestGiftOpen);
		KeyGift.OnGiftOpened -= new Action<object>(this.OnKeyGiftOpen);
		PowerupGift.OnPowerupGiftOpen -= new Action<PowerUp.Genre>(this.OnPowerupGiftOpen);
		GatchaGift.OnGiftOpened -= new Action<object>(this.OnGatchaGiftOpen);
		TextDatabase.OnSwitchedLanguag -= new Action<Language>(this.TextDatabase_OnSwitchedLanguag);
		MapCamera.OnHitLevelPoint -= new Action<LevelPoint>(this.MapCamera_OnHitLevelPoint);
		HumanLogic.OnHumanClimbedUp -= new Action(this.HumanLogic_OnHumanClimbedUp);
		UI_SectionUnlockLogic.OnSectionUnlockButtonClicked -= new Action<int>(this.OnSectionUnlockButtonClicked);
		DamagableHeroLogic.OnHeroDamaged -= new Action<Hero, CalculatedDamageData>(this.DamagableHeroLogic_OnHeroDamaged);
		FocusPropCinematic.OnCameraFocusedStatic -= new Action<FocusPropCinematic>(this.FocusPropCinematic_OnCameraFocusedStatic);
		FocusPropCinematic.OnCameraDefocusedStatic -= new Action<FocusPropCinematic>(this.FocusPropCinematic_OnCameraDefocusedStatic);
	}

	private void OnEnable()
	{
		// Created here rather than in Init, so the list exists before the first stage start clears
		// and refills it.
		this.heroIDs = new List<int>();
		BattleController.OnBattleBegan += new Action(this.BattleController_OnBattleBegan);
		BattleController.OnStageStart += new Action<int>(this.BattleController_OnStageStart);
		BattleController.OnStageFinished += new Action<int>(this.BattleController_OnStageFinished);
		BattleController.OnBattleOver += new Action<int, bool>(this.BattleController_OnBattleOver);
		BattleController.OnBattleQuit += new Action(this.BattleController_OnBattleQuit);
		UI_PrebattlePanelScript.OnInitialized += new Action(this.Prebattle_OnInitialized);
		Map.OnMapInitialized += new Action<Map>(this.Map_OnMapInitialized);
		QuestBookGift.OnGiftOpened += new Action<object>(this.OnQuestGiftOpen);
		KeyGift.OnGiftOpened += new Action<object>(this.OnKeyGiftOpen);
		PowerupGift.OnPowerupGiftOpen += new Action<PowerUp.Genre>(this.OnPowerupGiftOpen);
		GatchaGift.OnGiftOpened += new Action<object>(this.OnGatchaGiftOpen);
		TextDatabase.OnSwitchedLanguag += new Action<Language>(this.TextDatabase_OnSwitchedLanguag);
		MapCamera.OnHitLevelPoint += new Action<LevelPoint>(this.MapCamera_OnHitLevelPoint);
		HumanLogic.OnHumanClimbedUp += new Action(this.HumanLogic_OnHumanClimbedUp);
		UI_SectionUnlockLogic.OnSectionUnlockButtonClicked += new Action<int>(this.OnSectionUnlockButtonClicked);
		DamagableHeroLogic.OnHeroDamaged += new Action<Hero, CalculatedDamageData>(this.DamagableHeroLogic_OnHeroDamaged);
		FocusPropCinematic.OnCameraFocusedStatic += new Action<FocusPropCinematic>(this.FocusPropCinematic_OnCameraFocusedStatic);
		FocusPropCinematic.OnCameraDefocusedStatic += new Action<FocusPropCinematic>(this.FocusPropCinematic_OnCameraDefocusedStatic);
	}

	private void TextDatabase_OnSwitchedLanguag(Language language)
	{
		// Reloads allDialogs from the newly loaded language and reads tutorialData again.
		base.StartCoroutine(this.Init());
	}

	private void BattleController_OnBattleBegan()
	{
		this.isInGame = true;
		this.curLevel = SingleInstance<BattleController>.Instance.CurrentStage;
	}

	/// <summary>
	/// Stage 0 keeps the level set by OnBattleBegan, and later stages replace it. The party's hero
	/// IDs are captured again for each stage.
	/// </summary>
	private void BattleController_OnStageStart(int stage)
	{
		if (stage > 0)
		{
			this.curLevel = SingleInstance<BattleController>.Instance.CurrentStage;
		}
		this.heroIDs.Clear();
		foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
		{
			this.heroIDs.Add(hero.ID);
		}
		// Removing first and then adding gives exactly one subscription whether or not the climb
		// handler has already removed itself, because removing a delegate that is not present does
		// nothing.
		HumanLogic.OnHumanClimbedUp -= new Action(this.HumanLogic_OnHumanClimbedUp);
		HumanLogic.OnHumanClimbedUp += new Action(this.HumanLogic_OnHumanClimbedUp);

		// An empty topic means this stage has no intro chat.
		string topic = string.Empty;
		switch (curLevel.stageName)
		{
			case "HeroStory_FireKnight_01":
				topic = "c1_d38";
				break;
			case "NormalLevels_basic_0_1":
				topic = "c1_d47";
				break;
			case "Portal_Basic_0_0":
			case "Portal_Basic_2_0_1":
			case "Portal_Cage_0-1_0":
			case "ElementalBarrier_Basic_0_1":
				topic = "c1_d53";
				break;
			case "Boss_Devover_3_0":
				// This stage sets no topic. The dialog waits until the devourer first eats a
				// zombie, and that handler removes itself after one call.
				ZombieDevourerSpellCaster spellcaster = SingleInstance<BattleController>.Instance.CurrentStage.GetComponentInChildren<ZombieDevourerSpellCaster>(true);
				spellcaster.delegateOnZombieDevourerEatZombie += this.HandleDevourerEatZombie;
				break;
			case "HeavyPinball_basic_03":
				topic = "c4_d7";
				break;
			case "Summoner_basic_0_3":
				topic = "c4_d8";
				break;
            case "ZombieTest_Warrior01Shield_0_0":
                topic = "c1_d57";
                break;
			}

		// In weekly mode HasFinishedTopic returns true, so no stage intro starts.
		if (HasFinishedTopic(topic)) return;
		if (topic.Length > 0)
		{
			StartCoroutine(OnStageStartCoroutine(topic));
		}
	}

	/// <summary>
	/// The skill button is hidden for the whole sequence and shown again at the end, in every
	/// branch.
	/// </summary>
	private IEnumerator OnStageStartCoroutine(string topic)
	{
		SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = true;

		switch (topic)
		{
		// The wait matches the shake duration of 1.5 s (2 s for c4_d8), so the chat begins once
		// the shake has stopped. The chat pauses the game but shows no mask, and the cinematic
		// ends after it.
		case "c4_d7":
			SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.large, true);
			SingleInstance<PinballUtility>.Instance.CameraShake(1.5f, 1f, 50, 0, false);
			yield return new WaitForSeconds(1.5f);
			yield return ChatCoroutine(topic, true, false, 2);
			SingleInstance<BattleController>.Instance.ExitCinematic();
			break;
		case "c4_d8":
			SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);
			SingleInstance<PinballUtility>.Instance.CameraShake(2f, 1.5f, 70, 0, false);
			yield return new WaitForSeconds(2f);
			yield return ChatCoroutine(topic, true, false, 2);
			SingleInstance<BattleController>.Instance.ExitCinematic();
			break;
		// Started with StartChat and awaited through inChat, which has the same effect as yielding
		// ChatCoroutine. StopSlowMotion then runs after the chat whatever slow motion
		// ChatCoroutine restored.
		case "c1_d53":
			this.StartChat(topic, true, true, 2);
			yield return new WaitWhile(() => this.inChat);
			SingleInstance<PinballUtility>.Instance.StopSlowMotion();
			break;
		default:
			yield return ChatCoroutine(topic, true, true, 2);
			break;
		}

		SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = false;
	}

	/// <summary>
	/// Chats started here neither pause nor mask. Position 2 is the default, and a few stages pass
	/// 0 to SetPositions instead.
	/// </summary>
	private void FocusPropCinematic_OnCameraFocusedStatic(FocusPropCinematic fp)
	{
		string topic = string.Empty;
		int position = 2;
		switch (curLevel.stageName)
		{
		case "PropFocus_basic_0_1":
			topic = "c1_d32";
			break;
		case "HeroStory_FireKnight_03":
			topic = "c1_d40";
			break;
		case "Pillar_Tutorial_01":
			topic = "c4_d3";
			break;
		case "HeavyPinball_basic_01":
			topic = "c4_d4";
			break;
		case "Boss_heavyZ_3_0":
			topic = "c4_d9";
			break;
		case "Tutorial_BallChange_0+1_0":
			topic = "c0_d6";
			break;
		case "Tower_basic_00_1":
			topic = "c0_d7";
			break;
		case "Portal_Basic_0_0":
			topic = "c0_d8";
			break;
		case "Tomb_basic_0_1":
			topic = "c0_d16";
			break;
		case "Ring_Basic_0_1":
			topic = "c0_d19";
			position = 0;
			break;
		case "Statue_New_Shield_0_1":
			topic = "c0_d20";
			position = 0;
			break;
		case "Statue_New_Sword_0_1":
			topic = "c0_d21";
			position = 0;
			break;
		case "HeroStory_Dancer_01":
		case "Crate_Ice_01":
			topic = "c0_d23";
			break;
		case "HeroStory_Dancer_02":
		case "Crate_tutorial_02":
			topic = "c0_d24";
			break;
		case "ElementalBarrier_Basic_0_1":
			topic = "c0_d28";
			break;
		case "ElementalPillar_Basic_0_1":
			topic = "c0_d31";
			break;
		case "ZombieBoy_Intro_0_0":
			topic = "c0_d36";
			break;
		case "IceMage_basic_0_1":
			topic = "c0_d39";
			break;
		case "Lyon_TroyLevel_0_1":
			topic = "c0_d40";
			break;
		case "Ooze_basic_0_1":
			topic = "c0_d43";
			break;
		case "Ooze_basic_0_3":
			topic = "c0_d44";
			break;
		case "Summoner_basic_0_1":
			topic = "c0_d45";
			break;
		case "Surface_Water_Tutorial_0_1":
			topic = "c3_d11";
			position = 0;
			break;
		case "Void_Basic_01":
			topic = "c6_d4";
			break;
		case "Cannon_01":
			topic = "c6_d5";
			break;
		}

		if (HasFinishedTopic(topic)) return;
		if (topic.Length > 0)
		{
			this.StartChat(topic, false, false, position);
		}
	}

	private void FocusPropCinematic_OnCameraDefocusedStatic(FocusPropCinematic fp)
	{
		string topic = string.Empty;
		switch (curLevel.stageName)
		{
		case "Lyon_moleLevel_0_1":
			topic = "c0_d41";
			break;
		}

		if (HasFinishedTopic(topic)) return;
		if (topic.Length > 0)
		{
			this.StartChat(topic, true, true, 2);
		}
	}

	/// <summary>
	/// This runs on every hit to a hero. Once the chat has finished, its topic is in the finished
	/// list and later hits stop at HasFinishedTopic.
	/// </summary>
	private void DamagableHeroLogic_OnHeroDamaged(Hero arg1, CalculatedDamageData arg2)
	{
		string topic = string.Empty;
		switch (curLevel.stageName)
		{
		case "Ranger_basic_0_1":
			topic = "c0_d37";
			break;
		}

		if (HasFinishedTopic(topic)) return;
		if (topic.Length > 0)
		{
			this.StartChat(topic, false, false, 2);
		}
	}

	/// <summary>
	/// Unlike the stage handlers, the gift handlers do not check HasFinishedTopic before starting
	/// their chat.
	/// </summary>
	private void OnQuestGiftOpen(object obj)
	{
		this.StartChat("c1_d11", true, true, 2);
	}

	private void OnKeyGiftOpen(object obj)
	{
		this.StartChat("c1_d59", true, false, 0);
	}

	private void OnPowerupGiftOpen(PowerUp.Genre genre)
	{
		// Only the tail power-up genre has a dialog.
		if (genre == PowerUp.Genre.tail)
		{
			this.StartChat("c2_d12", false, false, 0);
		}
	}

	private void OnGatchaGiftOpen(object obj)
	{
		switch (curLevel.stageName)
		{
		case "MiniBoss_BoyElite_01":
			this.StartChat("c1_d29g", true, true, 2);
			break;
		}
	}

	private void BattleController_OnStageFinished(int curStageID)
	{
		// Closes any mentor line still showing when the stage ends, before a win dialog can start.
		if (Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing)
		{
			Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
		}

		// Stage-finish dialogs play only on a win.
		if (SingleInstance<BattleController>.Instance.CurrentBattleResult == BattleController.Result.win)
		{
			string topic = string.Empty;
			switch (curLevel.stageName)
			{
			case "PropFocus_basic_0_1":
				topic = "c1_d34";
				break;
			case "HeroStory_FireKnight_01":
				topic = "c1_d39";
				break;
			case "HeroStory_FireKnight_03":
				topic = "c1_d41a";
				break;
			case "Human_Ranger_Intro_0_0":
				topic = "c3_d3";
				break;
			case "Boss_Devover_bonusLevel_0_0":
				topic = "c3_d7";
				break;
			case "Boss_Devover_3_0":
				topic = "c3_d9";
				break;

			case "HeavyPinball_basic_01":
				topic = "c4_d5";
				break;
			case "HeavyPinball_basic_02":
				topic = "c4_d6";
				break;
			case "Boss_heavyZ_4_0":
				topic = "c4_d10a";
				break;
			}
			if (HasFinishedTopic(topic))
				return;
			if (topic.Length > 0)
			{
				StartCoroutine(OnStageFinishedCoroutine(topic));
			}
		}
	}

	private IEnumerator OnStageFinishedCoroutine(string topic)
	{
		// The 2.5 s delay lets the win sequence play first. For c4_d6 a 1 s shake and a 1 s wait
		// come before the chat, 3.5 s in total.
		yield return new WaitForSeconds(2.5f);
		if (topic.Equals("c4_d6"))
		{
			SingleInstance<PinballUtility>.Instance.CameraShake(1f, 0.5f, 30, 0, false);
			yield return new WaitForSeconds(1f);
		}
		StartChat(topic, true, true, 2);
	}

	private void BattleController_OnBattleOver(int arg1, bool arg2)
	{
	}

	private void BattleController_OnBattleQuit()
	{
		// Leaving a battle resets in-game mode and empties the party list, which the next stage
		// start fills again.
		this.isInGame = false;
		this.heroIDs.Clear();
		switch (this.curLevel.stageName)
		{
		// The ending text is shown once, only after a win outside weekly mode. testAllTutorials
		// shows it again every time.
		case "Boss_heavyZ_4_0":
			if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
			{
				return;
			}
			if (SingleInstance<BattleController>.Instance.CurrentBattleResult != BattleController.Result.win)
			{
				return;
			}
			if (!this.tutorialData.c4end || Singleton<GlobalGameController>.Instance.testAllTutorials)
			{
				this.tutorialData.c4end = true;
				Singleton<UIGlobalCanvas>.Instance.uiInterlude.ShowText(Singleton<TextDatabase>.Instance.uielementData.end_c4, false);
			}
			break;
		}
	}

	private void Map_OnMapInitialized(Map map)
	{
		// Reaching the map ends in-game mode, so later chats use the mentor's own chat coroutine.
		this.isInGame = false;
		bool isInterlude = false;
		// Map dialogs play only when the current level point is already finished.
		if (Singleton<GlobalGameController>.Instance.currentLevelPointData.st != LevelStatus.hasFinished)
		{
			return;
		}
		string topic = string.Empty;
		switch (Singleton<GlobalGameController>.Instance.currentLevelPointData.id)
		{
		// Ids 15, 30 and 45 also queue an interlude after their chat. For other ids the topic
		// stays empty and the coroutine only waits.
		case 1:
			topic = "c1_d7b";
			break;
		case 15:
			topic = "c1_d55";
			isInterlude = true;
			break;
		case 30:
			topic = "c2_d18";
			isInterlude = true;
			break;
		case 45:
			topic = "c3_d10";
			isInterlude = true;
			break;
		case 57:
			topic = "c4_d10b";
			break;
		case 85:
			topic = "c6_d3";
			break;
		}
		if (HasFinishedTopic(topic))
		{
			return;
		}
		base.StartCoroutine(this.OnMapInitCoroutine(topic, isInterlude));
	}

	private IEnumerator OnMapInitCoroutine(string topic, bool isInterlude)
	{
		// The interlude branch waits only for MapManager to exist. It then holds dropLPForceWait
		// true until the interlude closes at the end of this coroutine.
		if (isInterlude)
		{
			//Wait until the mapmanager is active
		    yield return new WaitWhile(() =>
		    {
		        if (SingleInstance<MapManager>.Instance == null)
                    return true;

		        return false;
		    });

			SingleInstance<MapManager>.Instance.mapCamera.dropLPForceWait = true;
		}
		else
		{
		    // Waits until the map is initialized and no login reward, reward, interlude or ticket
		    // panel is open. A pending login reward counts only once farthestLevelPointId is 3 or
		    // more.
		    yield return new WaitWhile(() =>
		    {
		        return SingleInstance<MapManager>.Instance == null || !SingleInstance<MapManager>.Instance.currentMap.Initialized ||
		               (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 3 && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.showLoginRewardPanel) || 
		               SingleInstance<UI_CanvasOverlay>.Instance.LoginRewardPanel.foreground.activeInHierarchy || SingleInstance<UI_RewardPanel>.Instance.foreground.activeInHierarchy || Singleton<UIGlobalCanvas>.Instance.uiInterlude.isActiveAndEnabled || SingleInstance<UI_CanvasOverlay>.Instance.TicketDeliveryPanel.foreground.activeInHierarchy;
		    });
		}

		// First visit to level point 1. forceLV1 is set before any wait, so this guided sequence
		// runs only once even if the coroutine is interrupted.
		if (Singleton<GlobalGameController>.Instance.currentLevelPointData.id == 1 && !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.forceLV1)
		{
				Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.forceLV1 = true;

				yield return new WaitUntil(() =>
				{
					return SingleInstance<UITutorialScreenMask>.Instance != null;
				});

				SingleInstance<UITutorialScreenMask>.Instance.Show();
				// The focus mask first circles the top centre with radius 700 while the chat plays
				// at position 4. It then moves to 56% by 55% of the screen with radius 512.
				SingleInstance<MapCanvas>.Instance.ScreenFocusMask(true, new Vector2((float)Screen.width * 0.5f, (float)Screen.height * 0.85f), 700f);
				yield return this.ChatCoroutine(topic, false, false, 4);
				Vector2 pos = new Vector2((float)Screen.width * 0.56f, (float)Screen.height * 0.55f);
				SingleInstance<MapCanvas>.Instance.ScreenFocusMask(true, pos, 512f);
				// Turning off raycasts on both masks lets taps reach the level point under the
				// focus circle.
				SingleInstance<MapCanvas>.Instance.screenFocusMask.raycastTarget = false;

				SingleInstance<UITutorialScreenMask>.Instance.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
				GameObject fingerPrefab = Resources.Load<GameObject>("Prefabs/UI/ui_gameplay_finger_updown");
				GameObject finger = Instantiate(fingerPrefab);
				finger.transform.localScale *= 0.5f;
				finger.transform.SetParent(Singleton<UIGlobalCanvas>.Instance.transform, false);
				// On a 1920x1080 screen pos is (1075.2, 594), so the half-size finger sits at
				// (1055.2, 644), just above the focus centre.
				Vector2 offset = new Vector2(-20f, 50f);
				finger.transform.position = pos + offset;
				Animator animator = finger.GetComponentInChildren<Animator>();
				animator.Play("Finger_FloatUpDown_2");
				// Waits until the player has opened the prebattle panel, then hides the finger and
				// both masks.
				yield return new WaitUntil(() =>
				{
					return SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.foreground.activeInHierarchy;
				});
				
				finger.SetActive(false);
				SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false, default(Vector2), 512f);
				SingleInstance<UITutorialScreenMask>.Instance.Hide();
		}
		else if (topic.Length > 0)
		{
			// The chat is started without waiting. The interlude cases below wait on inChat
			// instead.
			this.StartChat(topic, false, true, 4);
		}
		if (isInterlude)
		{
			switch (Singleton<GlobalGameController>.Instance.currentLevelPointData.id)
			{
			case 15:
			{
				yield return new WaitWhile(() =>
				{
					return this.inChat;
				});
				// Each interlude shows once, guarded by its own flag, after the chat that came
				// before it has ended.
				if (!this.tutorialData.interlude1 || Singleton<GlobalGameController>.Instance.testAllTutorials)
				{
					Singleton<UIGlobalCanvas>.Instance.uiInterlude.ShowInterlude();
					this.tutorialData.interlude1 = true;
				}
				break;
			}
			case 30:
			{
				yield return new WaitWhile(() =>
				{
					return this.inChat;
				});
				if (!this.tutorialData.interlude2 || Singleton<GlobalGameController>.Instance.testAllTutorials)
				{
					Singleton<UIGlobalCanvas>.Instance.uiInterlude.ShowInterlude();
					this.tutorialData.interlude2 = true;
				}
				break;
			}
			case 45:
			{
				yield return new WaitWhile(() =>
				{
					return this.inChat;
				});
				if (!this.tutorialData.interlude3 || Singleton<GlobalGameController>.Instance.testAllTutorials)
				{
					Singleton<UIGlobalCanvas>.Instance.uiInterlude.ShowInterlude();
					this.tutorialData.interlude3 = true;
				}
				break;
			}
			default:
				break;
			}
			// The level point drop stays blocked until the interlude UI closes, whichever case
			// ran.
			yield return new WaitWhile(() =>
			{
				return Singleton<UIGlobalCanvas>.Instance.uiInterlude.isActiveAndEnabled;
			});
			SingleInstance<MapManager>.Instance.mapCamera.dropLPForceWait = false;
		}
	}

	private void MapCamera_OnHitLevelPoint(LevelPoint lp)
	{
		switch (lp.id)
		{
			case 902:
			case 905:
				base.StartCoroutine(this.OnHitLevelPointCoroutine(lp));
				break;
			// Level point 85 plays its chat directly. Ids 902 and 905 need a coroutine to hold the
			// camera while the chat runs.
			case 85:
				if (!HasFinishedTopic("c6_d2")) 
					StartChat("c6_d2", false, true, 2);
				break;
		}
	}

	private IEnumerator OnHitLevelPointCoroutine(LevelPoint lp)
	{
		switch (lp.id)
		{
		case 905:
			if (Singleton<GlobalGameController>.Instance.testAllTutorials || !this.tutorialData.weekly1)
			{
				// hitLPForceWait holds the camera's level point handling until the chat ends.
				// weekly1 and survival are only read here and never set.
				SingleInstance<MapManager>.Instance.mapCamera.hitLPForceWait = true;
				yield return this.ChatCoroutine("c2_d19", false, true, 4);
				SingleInstance<MapManager>.Instance.mapCamera.hitLPForceWait = false;
			}
			break;
		case 902:
			if (Singleton<GlobalGameController>.Instance.testAllTutorials || !this.tutorialData.survival)
			{
				SingleInstance<MapManager>.Instance.mapCamera.hitLPForceWait = true;
				yield return this.ChatCoroutine("c3_d13", false, true, 4);
				SingleInstance<MapManager>.Instance.mapCamera.hitLPForceWait = false;
			}
			break;
		}
	}

	private void OnSectionUnlockButtonClicked(int sectionId)
	{
		switch (sectionId)
		{
		case 3:
			// Section 3 sends its text straight to the mentor, so it is not recorded in the
			// finished topics and plays on every click.
			Singleton<UIGlobalCanvas>.Instance.uiMentor.Chat(Singleton<TextDatabase>.Instance.dialogData.ch4intro, 4, true, true);
			break;
		case 5:
			if (HasFinishedTopic("c6_d1")) return;
			this.StartChat("c6_d1", false, true, 2);
			break;
		}
	}

	private void Prebattle_OnInitialized()
	{
		string topic = string.Empty;
		switch (Singleton<GlobalGameController>.Instance.currentLevelPointData.id)
		{
		// These ids match but set no topic, so only the prebattle coroutine below runs for them.
		case 1:
		case 3:
		case 4:
		case 10:
			break;
		case 7:
			topic = "c1_d31";
			break;
		}
		if (HasFinishedTopic(topic)) return;
		if (topic.Length > 0)
		{
			// The c1_d31 chat plays only for an already finished level point. Returning here also
			// skips the prebattle coroutine.
			if (Singleton<GlobalGameController>.Instance.currentLevelPointData.st != LevelStatus.hasFinished)
			{
				return;
			}
			StartChat(topic, false, true, 2);
		}
		base.StartCoroutine(OnPrebattleInitCoroutine());
	}

	private IEnumerator OnPrebattleInitCoroutine()
	{
		// Reads the level point from the prebattle panel, not from GlobalGameController.
		int curLPID = SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.curLevelPoint.id;
		switch (curLPID)
		{
		case 10:
			// Touches stay blocked for the 1 s wait and for the whole chat, and are unblocked even
			// when the chat is skipped.
			SingleInstance<UI_CanvasOverlay>.Instance.avoidTouchMask.SetActive(true);
			yield return new WaitForSeconds(1f);
			if (Singleton<GlobalGameController>.Instance.testAllTutorials || !tutorialData.firestory)
			{
				yield return this.ChatCoroutine("c1_d66", false, true, 2);
				tutorialData.firestory = true;
			}
			SingleInstance<UI_CanvasOverlay>.Instance.avoidTouchMask.SetActive(false);
			break;
		}
	}

	private void HandleDevourerEatZombie(ZombieDevourerSpellCaster spellcaster, GameObject food)
	{
		// Unsubscribing first means only the first zombie eaten on this spellcaster can start the
		// dialog.
		spellcaster.delegateOnZombieDevourerEatZombie -= this.HandleDevourerEatZombie;

		if (HasFinishedTopic("c3_d8a")) return;
		StartChat("c3_d8a", true, false, 6);
	}

	private void HumanLogic_OnHumanClimbedUp()
	{
		string topic = string.Empty;
		switch (curLevel.stageName)
		{
		case "Human_Ranger_Advance_0_0":
			topic = "c3_d4";
			break;
		case "Lyon_moleLevel_0_3":
			topic = "c3_d5";
			break;
		case "Boss_Devover_1_0":
			topic = "c3_d6";
			break;
		}
		// The static event is dropped on the first climb on any level, whether or not a topic
		// matched. It is subscribed again on each stage start and when OnEnable runs.
		HumanLogic.OnHumanClimbedUp -= this.HumanLogic_OnHumanClimbedUp;
		if (HasFinishedTopic(topic)) return;
		if (topic.Length > 0)
		{
			StartChat(topic, true, true, 2);
		}
	}

	/// <summary>
	/// testAllTutorials is checked first, so every dialog can replay. Weekly mode then counts every
	/// topic as finished, and otherwise the saved list decides.
	/// </summary>
	private bool HasFinishedTopic(string topic)
	{
		if (Singleton<GlobalGameController>.Instance.testAllTutorials)
			return false;

		if (SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
			return true;

		return tutorialData.finishedDialogTopics.Contains(topic);
	}

	public void ReInit()
	{
		base.StartCoroutine(this.Init());
	}

	/// <summary>
	/// Marks every loaded topic as finished, replacing the saved list. It needs Init to have filled
	/// allDialogs.
	/// </summary>
	public void FinishAll()
	{
		this.tutorialData.finishedDialogTopics.Clear();
		foreach (var item in this.allDialogs)
		{
			this.tutorialData.finishedDialogTopics.Add(item.Key);
		}
	}

	private IEnumerator Init()
	{
		yield return new WaitUntil(() =>
		{
			return Singleton<TextDatabase>.Instance != null && Singleton<TextDatabase>.Instance.initialized;
		});
		this.tutorialData = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData;
		try
		{
			// ToDictionary throws ArgumentException when two entries share a topic. The error data
			// is logged and the exception rethrown, which ends this coroutine and leaves
			// allDialogs unchanged.
			this.allDialogs = Singleton<TextDatabase>.Instance.dialogData.DialogsByID.ToDictionary((SingleTimeDialogData x) => x.Topic
				, (SingleTimeDialogData x) => x.Dialogs);
		}
		catch (ArgumentException ex)
		{
			UnityEngine.Debug.LogError(ex.Data);
			throw;
		}
		// In offline mode with testAllTutorials set, the finished list is wiped, so every dialog
		// plays again.
		if (Singleton<GlobalGameController>.Instance.offlineMode && Singleton<GlobalGameController>.Instance.testAllTutorials)
		{
			this.tutorialData.finishedDialogTopics.Clear();
		}
	}

	private void shownAllCallback()
	{
		inChatButLast = false;
	}

	/// <summary>
	/// Runs the chat without waiting for it. Callers that need to wait use ChatCoroutine or poll
	/// inChat.
	/// </summary>
	public void StartChat(string _topic, bool pauseGame = false, bool showMask = false, int position = 2)
	{
		base.StartCoroutine(this.ChatCoroutine(_topic, pauseGame, showMask, position));
	}

	public IEnumerator ChatCoroutine(string _topic, bool pauseGame = false, bool showMask = false, int position = 2)
	{
		this.inChat = true;
		this.inChatButLast = true;

		// Skip dialogs for weekly challenge
		if (SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly)
		{
			yield return null;
			this.inChat = false;
			this.inChatButLast = false;
			yield break;
		}

		List<SingleDialogData> dialog;
		if (!this.allDialogs.TryGetValue(_topic, out dialog))
		{
			yield return null;
			this.inChat = false;
			this.inChatButLast = false;
			yield break;
		}

		bool isRight = true;
		int lastIndex = -1;
		// The defaults of 1 and 99999 mean no slow motion was active, which leads to
		// StopSlowMotion when the chat ends. Real values are read only outside strategy mode.
		float previousSlowmotionVal = 1f;
		float previousSlowmotionLength = 99999f;

		// Record current slowmotion status into variables.
		if (SingleInstance<BattleController>.Instance == null || !SingleInstance<BattleController>.Instance.InStrategyMode)
		{
			if (SingleInstance<PinballUtility>.Instance != null && SingleInstance<PinballUtility>.Instance.slowMotion != null)
			{
				previousSlowmotionVal = SingleInstance<PinballUtility>.Instance.slowMotion.slowTimeValueMin;
				previousSlowmotionLength = SingleInstance<PinballUtility>.Instance.slowMotion.slowTimeLength;
			}
		}

		if (dialog != null)
		{
			yield return null; // wait one frame so all elements are updated to latest info

			if (pauseGame)
				SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 1e+13f);

			if (isInGame)
			{
				Singleton<UIGlobalCanvas>.Instance.uiMentor.SetPositions(position);
				int i = 0;
				while (i < dialog.Count)
				{
					// Mentor and Peds lines always use the right side and reset isRight, so the
					// next speaker change flips relative to them.
					if (dialog[i].speaker == CharacterAvatar.Mentor || dialog[i].speaker == CharacterAvatar.Peds)
					{
						if (showMask)
						{
							Singleton<UIGlobalCanvas>.Instance.uiMentor.fader.CrossFadeAlpha(0.5f, 0.3f, true);
							Singleton<UIGlobalCanvas>.Instance.uiMentor.fader.raycastTarget = true;
						}

						Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(dialog[i], true, true, i == dialog.Count - 1, 0.2f, 999f, -1f, Extent.none);

						// On the last line, inChatButLast is cleared once the text is fully shown,
						// before waiting for the player to dismiss it.
						if (i == dialog.Count - 1)
						{
							yield return new WaitUntil(() =>
							{
								return Singleton<UIGlobalCanvas>.Instance.uiMentor.shownAll;
							});
							this.inChatButLast = false;
						}

						isRight = true;
						yield return new WaitWhile(() => (Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing));
					}
					else
					{
						if (SingleInstance<BattleUILogic>.Instance.isHidingBattleUI)
						{
							// While the battle UI is hidden, each speaker change swaps the side.
							// For example, hero A, hero A, hero B gives right, right, left.
							if (i > 0 && dialog[i].speaker != dialog[i - 1].speaker) // switch between mentor and hero
							{
								isRight = !isRight;
							}
							if (showMask)
							{
								Singleton<UIGlobalCanvas>.Instance.uiMentor.fader.CrossFadeAlpha(0.5f, 0.3f, true);
								Singleton<UIGlobalCanvas>.Instance.uiMentor.fader.raycastTarget = true;
							}
							Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(dialog[i], isRight, true, i == dialog.Count - 1, 0.2f, 999f, -1f, Extent.none);

							if (i == dialog.Count - 1)
							{
								yield return new WaitUntil(() =>
								{
									return Singleton<UIGlobalCanvas>.Instance.uiMentor.shownAll;
								});
								this.inChatButLast = false;
							}
							yield return new WaitWhile(() => (Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing));
						}
						else
						{
							int index = -1;
							// The speaker enum value is compared as an int with the party's hero
							// IDs to find the hero icon slot.
							index = this.heroIDs.FindIndex(delegate (int x)
							{
								return x == (int)dialog[i].speaker;
							});
							if (index < 0)
							{
								// A speaker not in the party uses the mentor panel. It also flips
								// on the first line, so a chat that opens with such a speaker
								// starts on the left.
								if (i == 0 || dialog[i].speaker != dialog[i - 1].speaker)
								{
									isRight = !isRight;
								}
								if (showMask)
								{
									Singleton<UIGlobalCanvas>.Instance.uiMentor.fader.CrossFadeAlpha(0.5f, 0.3f, true);
									Singleton<UIGlobalCanvas>.Instance.uiMentor.fader.raycastTarget = true;
								}
								Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(dialog[i], isRight, true, i == dialog.Count - 1, 0.2f, 999f, -1f, Extent.none);

								if (i == dialog.Count - 1)
								{
									yield return new WaitUntil(() =>
									{
										return Singleton<UIGlobalCanvas>.Instance.uiMentor.shownAll;
									});
									this.inChatButLast = false;
								}
								yield return new WaitWhile(() => (Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing));
							}
							else
							{
								float dr = dialog[i].content.Length * 0.05f;
								if (showMask)
								{
									SingleInstance<UITutorialScreenMask>.Instance.Show();
								}

								// Slot indices 3 and above fall back to 1. For example, the fourth
								// hero in a four-hero party (index 3) speaks through slot 1's
								// icon.
								if (index >= 3)
								{
									index = 1;
								}
								bubble = dm.HeroIconFastDialog(index, dialog[i].content, 0.2f, 999f);
								yield return new WaitUntil(() => (bubble == null));

								if (showMask)
								{
									SingleInstance<UITutorialScreenMask>.Instance.Hide();
								}
							}
						}
					}
					// The mask is faded out after every line and faded in again before the next
					// one.
					if (showMask)
					{
						Singleton<UIGlobalCanvas>.Instance.uiMentor.fader.CrossFadeAlpha(0f, 0.3f, true);
						Singleton<UIGlobalCanvas>.Instance.uiMentor.fader.raycastTarget = false;
					}

					// Re-apply the slowmotion after each line to keep the game paused
					if (pauseGame)
						SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 1e+13f);

					i++;
				}
			}
			else
			{
				Action callback = new Action(this.shownAllCallback);
				// Outside a battle the whole list goes to the mentor's chat coroutine, and
				// shownAllCallback clears inChatButLast when everything has been shown.
				yield return Singleton<UIGlobalCanvas>.Instance.uiMentor.ChatCoroutine(dialog.ToArray(), position, showMask, true, callback);
			}
			if (pauseGame)
			{
				// The earlier slow motion is restored only if there was one (value below 1) and
				// time is still slowed. Otherwise slow motion is stopped.
				if (previousSlowmotionVal < 1f && Time.timeScale < 1f)
				{
					SingleInstance<PinballUtility>.Instance.SlowMotionInstant(previousSlowmotionVal, previousSlowmotionLength);
				}
				else
				{
					SingleInstance<PinballUtility>.Instance.StopSlowMotion();
				}
			}
		}
		this.inChat = false;
		// The topic is recorded once, even when its line list is null and nothing was shown, so
		// HasFinishedTopic blocks it from then on.
		if (!this.tutorialData.finishedDialogTopics.Contains(_topic))
		{
			this.tutorialData.finishedDialogTopics.Add(_topic);
		}
	}
}
