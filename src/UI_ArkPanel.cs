/*
 * Slides a full-screen panel up over the map and back down, and keeps the badge counts on its
 * section buttons up to date. Opening moves the panel to the origin; once it has nearly arrived, a
 * once-a-second poll hides the map scene objects and zeroes the camera's extra culling values.
 * Closing restores those objects and the stored culling values, then slides the panel down by the
 * parent's height. The same poll recounts the shop, hero, laboratory and quest dots, each gated by
 * a tutorial unlock flag. Map objects are captured on each map-load event received while the
 * component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using ZombieRollerz;

public class UI_ArkPanel : MonoBehaviour {
	public delegate void OnRecountEvent();
	/// <summary>
	/// Static, so listeners can subscribe without holding this instance; it is raised at the end of
	/// recountEventNoticeDots, after the event dot has been set.
	/// </summary>
	public static event OnRecountEvent onRecountEvent;

	public enum panelState {
		open,
		closed,
	};
	/// <summary>
	/// Written by openArk, closeArk and the early-progress branch of the map-load handler;
	/// setUpdate and the login-reward wait both read it.
	/// </summary>
	public panelState currentState = panelState.closed;

	public float lerpSpeed;
	/// <summary>
	/// Target local position: zero when open, and minus the parent's height (raised 232 on large
	/// phones) when closed. arkTransition moves toward it, and setUpdate treats being within 25
	/// units of it as having arrived.
	/// </summary>
	private Vector3 destinationPosition;
	public RectTransform panelGroup;
	public RectTransform[] panelRects;
	public LayoutElement[] panels;
	public ScrollRect[] scrollRects;
	public UI_ArkPanelButton[] buttons;
	public MapCamera cam;

	/// <summary>
	/// True only while arkTransition is running.
	/// </summary>
	public bool inTransition {
		get ; set ;}

	public Sprite noticeDot_Red;
	public Sprite noticeDot_Limited;
	public UI_NoticeDot shopNoticeDot;
	public UI_NoticeDot shopSpecialNoticeDot;
	public UI_NoticeDot shopBundleNoticeDot;
	public UI_NoticeDot questNoticeDot;
	public UI_NoticeDot dailyNoticeDot;
	public UI_NoticeDot achievementNoticeDot;
	public UI_NoticeDot missionNoticeDot;
	public UI_NoticeDot heroNoticeDot;
	public UI_NoticeDot laboratoryNoticeDot;
	public UI_NoticeDot powerupNoticeDot;
	public UI_NoticeDot propCardNoticeDot;
	public UI_NoticeDot zombieCardNoticeDot;
	public UI_NoticeDot superDustNoticeDot;


	public UI_NoticeDot accountNoticeDot;
	public UI_NoticeDot msgNoticeDot;
	public UI_NoticeDot eventNoticeDot;
    public UI_NoticeDot bundleNoticeDot;
    public UI_NoticeDot newsNoticeDot;
    
	[HideInInspector]
	public float arkTransitionTime = 1.0f;

	/// <summary>
	/// These map references stay null until the first map-load event, which is why every SetActive
	/// on them is null-guarded.
	/// </summary>
	private GameObject environmentReference;
	private GameObject pathGroupReference;
	private GameObject worldCanvasReference;
	private GameObject levelPointsReference;
	private GameObject mapZonesReference;
	public GameObject bgUIReference;
	public GameObject canvasBackgroundReference;
	public GameObject cameraParticleReference;
	public GameObject cameraBGReference;
	/// <summary>
	/// Kept so that each open or close stops the running slide before starting a new one; otherwise
	/// two coroutines would write localPosition in the same frame.
	/// </summary>
	private Coroutine arkTransitionCoroutine;
	/// <summary>
	/// Camera culling values saved by Start and by setUpdate just before it zeroes them; closeArk
	/// writes them back.
	/// </summary>
	private float storedCullheight;
	private float storedNewarr;

	/// <summary>
	/// Subscription is paired with OnDisable, so a disabled panel ignores map loads.
	/// </summary>
	void OnEnable()
	{
		MapManager.OnMapLoaded += MapManager_OnMapLoaded;
	}

	void OnDisable()
	{
		MapManager.OnMapLoaded -= MapManager_OnMapLoaded;
	}

	public void deselectAllButtons()
	{
		foreach(UI_ArkPanelButton b in buttons)
		{
			b.deselectButton();
		}
	}

	/// <summary>
	/// The loaded map must have children named LevelPoints, Environment, PathGroup and MapZones,
	/// and the scene must hold a WorldCanvas; a missing one makes Find return null and the
	/// .gameObject access throw.
	/// </summary>
	void MapManager_OnMapLoaded (Map map)
	{
		levelPointsReference = map.transform.Find ("LevelPoints").gameObject;

		environmentReference = map.transform.Find ("Environment").gameObject;
		pathGroupReference = map.transform.Find ("PathGroup").gameObject;
		mapZonesReference = map.transform.Find ("MapZones").gameObject;
		worldCanvasReference = GameObject.Find ("WorldCanvas").gameObject;

		// With a farthest level point id of 0 or 1, the panel is pushed 2000 units down and only
		// marked closed, so the panel stack, statistics and dots are left alone. Otherwise
		// closeArk runs and the position is then snapped to the closed target, so its slide starts
		// already at its end.
		if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId < 2)
		{
			GetComponent<RectTransform>().anchoredPosition += Vector2.down * 2000f;
			currentState = panelState.closed;
		}
		else
		{
			closeArk();
			destinationPosition = Vector3.down*((RectTransform)transform.parent).GetComponent<RectTransform>().rect.height;
			if(GlobalGameController.isLargePhone)
				destinationPosition.y += 232f;
			transform.localPosition = destinationPosition;
		}

		// init random reward ads button on main ark
		var arkAdsButtons = SingleInstance<UI_CanvasMainArk>.Instance.GetComponentsInChildren<UIRandomRewardAdsButton>(true);
		// The true argument includes inactive children, so buttons on hidden tabs are initialised
		// too.
		foreach(var ab in arkAdsButtons) ab.Init();

		StartCoroutine(this.DelayedShowLoginRewardPanel());
	}

	/// <summary>
	/// Does nothing in offline mode. After one frame it waits for the map tutorial to end, then for
	/// no interested levels, no tutorial and a closed panel, all at once. The tutorial is checked
	/// again because it can start between the two waits. The reward panel is then shown once.
	/// </summary>
	private IEnumerator DelayedShowLoginRewardPanel() {
		if (Singleton<GlobalGameController>.Instance.offlineMode)
			yield break;
		yield return null;
		yield return new WaitUntil(() => !SingleInstance<MapManager>.Instance.inMapTutorial);
		yield return new WaitUntil(() => SingleInstance<MapManager>.Instance.currentMap.interestedLevels.Count == 0 && !SingleInstance<MapManager>.Instance.inMapTutorial && currentState == panelState.closed);
		SingleInstance<UI_CanvasOverlay>.Instance.LoginRewardPanel.showPanel();
	}

	/// <summary>
	/// Start runs once, so the sizes copied from the parent rect are not reapplied if the parent is
	/// later resized.
	/// </summary>
	void Start () {
		//fully cache for first time entering the game.
		SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.GetInstanceID(); // pre-cache all hero panels
		//resize and position panels
		//get the scale ratio of the panel based on the MapCanvas, and then assign it.

		GetComponent<RectTransform>().sizeDelta = new Vector2(((RectTransform)transform.parent).GetComponent<RectTransform>().rect.width,((RectTransform)transform.parent).GetComponent<RectTransform>().rect.height);

		// Each panel fills the parent's height. The group holds five panels side by side, so each
		// one is a fifth of the group width (for example, 2500 wide gives 500 each).
		panelGroup.sizeDelta = new Vector2(panelGroup.sizeDelta.x, ((RectTransform)transform.parent).GetComponent<RectTransform>().rect.height);

		foreach(LayoutElement le in panels)
		{
			le.preferredHeight = ((RectTransform)transform.parent).GetComponent<RectTransform>().rect.height;
		}
		SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.panelWidth = panelGroup.sizeDelta.x/5f;
		resetAllContentRects();
		// Seeding the stored values here means a closeArk before any open writes back the camera's
		// current values rather than zeros.
		storedCullheight = SingleInstance<MapCanvas>.Instance.mapCamera.GetComponent<FustrumHandler>().extraCullheight;
		storedNewarr = SingleInstance<MapCanvas>.Instance.mapCamera.GetComponent<FustrumHandler>().newarr;
		StartCoroutine(UpdateCoroutine());
	}

    WaitForSeconds waitForUpdate;
	/// <summary>
	/// One WaitForSeconds is reused for every iteration. Because it runs on scaled time, the poll
	/// slows or stops when the time scale does. The loop ends only when Unity stops the coroutine.
	/// </summary>
	IEnumerator UpdateCoroutine() {
		waitForUpdate = new WaitForSeconds(1);
        while (true) {
			yield return waitForUpdate;
			setUpdate();
		}
	}

    /// <summary>
    /// Starting at -99 makes the first interval check pass at once. After that, messages refresh at
    /// most once per interval: with 20 and a refresh at t=30, the next one comes on the first tick
    /// after t=50.
    /// </summary>
    float lastUpdateMessageListTime = -99;
    public int updateMessageListInterval = 20;
	void setUpdate()
	{
		if(currentState == panelState.open)
		{
			// Map objects are hidden only once the panel is within 25 units of its target, so the
			// map stays visible under the moving panel. The hiding repeats on every tick while
			// open.
			if((transform.localPosition - destinationPosition).magnitude < 25)
			{
				if(levelPointsReference != null)
				{
					levelPointsReference.SetActive(false);
				}
				
				if(environmentReference != null)
				{
					environmentReference.SetActive(false);
				}
				
				if(pathGroupReference != null)
				{
					pathGroupReference.SetActive(false);
				}
				
				if(worldCanvasReference != null)
				{
					worldCanvasReference.SetActive(false);
				}
				
				if(mapZonesReference != null)
				{
					mapZonesReference.SetActive(false);
				}
				
				if(cameraBGReference != null)
				{
					cameraBGReference.SetActive(false);
				}
				
				if(cameraParticleReference != null)
				{
					cameraParticleReference.SetActive(false);
				}
				
				if(canvasBackgroundReference != null)
				{
					canvasBackgroundReference.SetActive(false);
				}
				
				if(bgUIReference != null)
				{
					// The inverse of the other objects: it is shown while open, and closeArk hides
					// it again.
					bgUIReference.SetActive(true);
				}
				
				// Cull values are captured and zeroed only while extraCullheight is non-zero;
				// once zeroed, later ticks see a change only if something else rewrites
				// extraCullheight, so the values restored by closeArk are the last non-zero pair
				// seen.
				if(SingleInstance<MapCanvas>.Instance.mapCamera.GetComponent<FustrumHandler>().extraCullheight != 0)
				{
					storedCullheight = SingleInstance<MapCanvas>.Instance.mapCamera.GetComponent<FustrumHandler>().extraCullheight;
					SingleInstance<MapCanvas>.Instance.mapCamera.GetComponent<FustrumHandler>().extraCullheight = 0;
					storedNewarr = SingleInstance<MapCanvas>.Instance.mapCamera.GetComponent<FustrumHandler>().newarr;
					SingleInstance<MapCanvas>.Instance.mapCamera.GetComponent<FustrumHandler>().newarr = 0;
				}
			}
		}
		// Once the panel is closed and in place, the panel handler is asked to cache its panels on
		// every tick.
		if(currentState == panelState.closed)
		{
			if((transform.localPosition - destinationPosition).magnitude < 25)
			{
				SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.cachePanels();
			}
		}

		// Every recount below reads the current save, so all of them are skipped until a player
		// and save exist.
		if(Singleton<GlobalGameController>.Instance != null &&
		   Singleton<GlobalGameController>.Instance.CurrentPlayer != null &&
		   Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave != null)
		{
			if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockShop)
				recountShopDots();

			if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockHero)
				recountHeroDots();

			if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockLab)
				recountLaboratoryDots();

			if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockQuest)
			{
				// Quest and Achievemnt recount
				Singleton<QuestPool>.Instance.checkAllQuestsForCompletion();
				achievementNoticeDot.setDot(Singleton<QuestPool>.Instance.hasCompletedAchievements, Singleton<QuestPool>.Instance.completedAchievementNum);

				// Starts from the total completed quest count and subtracts completed missions and
				// dailies whose sections are still locked. For example, 7 completed with 2 locked
				// missions and unlocked dailies shows 5 on the quest dot.
				int leftQuestNum = Singleton<QuestPool>.Instance.completedQuestNum;

				if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockedMission)
					missionNoticeDot.setDot(Singleton<QuestPool>.Instance.hasCompletedMissions, Singleton<QuestPool>.Instance.completedMissionNum );
				else
				{
					missionNoticeDot.setDot(false, Singleton<QuestPool>.Instance.completedMissionNum );
					leftQuestNum -= Singleton<QuestPool>.Instance.completedMissionNum;
				}
				
				if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockedDailyQuest)
					dailyNoticeDot.setDot(Singleton<QuestPool>.Instance.hasCompletedDailies, Singleton<QuestPool>.Instance.completedDailyNum );
				else
				{
					leftQuestNum -= Singleton<QuestPool>.Instance.completedDailyNum;
					dailyNoticeDot.setDot(false, Singleton<QuestPool>.Instance.completedDailyNum );
				}
				
				questNoticeDot.setDot(Singleton<QuestPool>.Instance.hasCompletedQuest, leftQuestNum);
			}
			else
			{
				// The achievement, daily and mission dots are cleared while quests are locked; the
				// quest dot itself is not touched here.
				achievementNoticeDot.setDot(false, 0);
				dailyNoticeDot.setDot(false, 0);
				missionNoticeDot.setDot(false, 0);
			}

			if( Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.social2 &&
				(Time.time - lastUpdateMessageListTime  > updateMessageListInterval) ) {
                lastUpdateMessageListTime = Time.time;
				RefreshAccountAndMsgDots();
			}
		}
	}

	float elapsedTime = 0;
	/// <summary>
	/// Each frame interpolates from the current position rather than the start, with a factor
	/// rising from 0 toward 1, so the motion eases out. The last assignment snaps exactly to the
	/// target, because the factor never reaches 1 inside the loop. Unscaled delta time keeps the
	/// slide moving when the time scale is zero.
	/// </summary>
	IEnumerator arkTransition()
	{
		elapsedTime = 0f;
		inTransition = true;
		while(elapsedTime < arkTransitionTime)
		{
			transform.localPosition = Vector3.Lerp(transform.localPosition, destinationPosition, (elapsedTime/arkTransitionTime));
			elapsedTime += Time.unscaledDeltaTime;
			yield return null;
		}
		transform.localPosition = destinationPosition;
		inTransition = false;
	}

	/// <summary>
	/// Pushes the ark entry onto the panel stack, targets the origin and restarts the slide. The
	/// map objects are hidden later by setUpdate, not here.
	/// </summary>
	public void openArk()	
	{	
		SingleInstance<UI_PanelController>.Instance.addPanelToStack(new UI_Panel(UI_Panel.panelType.ark));
		panelGroup.gameObject.SetActive(true);
		currentState = panelState.open;
		destinationPosition = Vector3.zero;
		if(cam != null)
		{
			cam.setHasMenu(true);
		}
		SingleInstance<MapCanvas>.Instance.ArkPanel_BottomPanel_Arrows.showArrows();
		SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.initPanels();
		if(arkTransitionCoroutine != null) 
			StopCoroutine(arkTransitionCoroutine);
		arkTransitionCoroutine = StartCoroutine(arkTransition());

	}

	/// <summary>
	/// Map objects are re-enabled before the slide starts, so the map is already visible behind the
	/// departing panel. Battle power is recorded as a highest-value statistic and the statistic
	/// list is sent. The destination is then recomputed exactly as in the map-load handler.
	/// </summary>
	public void closeArk()
	{
		SingleInstance<UI_PanelController>.Instance.removePanelFromStack(UI_Panel.panelType.ark);
		SingleInstance<MapCanvas>.Instance.QuestPanel.pause = true;

		if(environmentReference != null)
		{
			environmentReference.SetActive(true);
		}
		
		if(levelPointsReference != null)
		{
			levelPointsReference.SetActive(true);
		}
		
		if(pathGroupReference != null)
		{
			pathGroupReference.SetActive(true);
		}
		
		if(worldCanvasReference != null)
		{
			worldCanvasReference.SetActive(true);
		}
		
		if(mapZonesReference != null)
		{
			mapZonesReference.SetActive(true);
		}
		
		if(cameraBGReference != null)
		{
			cameraBGReference.SetActive(true);
		}
		
		if(bgUIReference != null)
		{
			bgUIReference.SetActive(false);
		}
		
		if(canvasBackgroundReference != null)
		{
			canvasBackgroundReference.SetActive(true);
		}
		
		
		// Writes back the last values saved before setUpdate zeroed them.
		SingleInstance<MapCanvas>.Instance.mapCamera.GetComponent<FustrumHandler>().extraCullheight = storedCullheight;
		SingleInstance<MapCanvas>.Instance.mapCamera.GetComponent<FustrumHandler>().newarr = storedNewarr;
		
		Singleton<Statistics>.Instance.setHighestValue(Statistics.trackedStatistic.Battle_Power, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Rating(true));
		Singleton<PlayFabManager>.Instance.updateStatistics(new System.Collections.Generic.List<PlayFab.ClientModels.StatisticUpdate>(Singleton<Statistics>.Instance.createStatisticUpdateList()), false);


		currentState = panelState.closed;
		destinationPosition = Vector3.down*((RectTransform)transform.parent).GetComponent<RectTransform>().rect.height;
		if(GlobalGameController.isLargePhone)
			destinationPosition.y += 232f;


        if (SingleInstance<MapCanvas>.Instance.TopPanelToggler!=null)
            SingleInstance<MapCanvas>.Instance.TopPanelToggler.setMapPattern();

		if(cam != null)
		{
			cam.setHasMenu(false);
		}
		SingleInstance<MapCanvas>.Instance.ArkPanel_BottomPanel_Arrows.hideArrows();
		SingleInstance<MapCanvas>.Instance.ArkPanelsHandler.initPanels();
		if(arkTransitionCoroutine != null) 
			StopCoroutine(arkTransitionCoroutine);
		arkTransitionCoroutine = StartCoroutine(arkTransition());

		// In this class the event, bundle and news dots are recounted only here, so they change
		// only when the panel closes.
		recountEventNoticeDots();
        recountBundleNoticeDots();
        recountNewsNoticeDots();
        SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.checkConditions();
	}

	/// <summary>
	/// Any state other than open leads to openArk.
	/// </summary>
	public void toggleArk()
	{
		if(currentState == panelState.open)
		{
			closeArk();
		}
		else
		{
			openArk();
		}
	}
	public void setVerticalScrolling(bool value)
	{
	}

	/// <summary>
	/// Moves every content rect back to the origin; Start calls it once after sizing.
	/// </summary>
	public void resetAllContentRects()
	{
		foreach(RectTransform rt in panelRects)
		{
			rt.anchoredPosition = new Vector2(0,0);
		}

	}

	/// <summary>
	/// Free chests are the summed amounts of the three listed chest item ids, plus one for each set
	/// tutorial chest flag. For example, 2 precious and 1 ultimate10 with fakeGatcha1 set gives 4.
	/// The shop dot shows chests plus bundle rewards.
	/// </summary>
	public void recountShopDots() {
		
		int availableFreeChestCount = 0;

		foreach(ItemMetaData item in Singleton<GlobalGameController>.Instance.CurrentPlayer.items) {
			if(item.id == "gacha_precious" || 
				item.id == "gacha_ultimate" ||
				item.id == "gacha_ultimate10") {
				availableFreeChestCount += item.amount;
			}
		}

		// Special Shop tutorial free chests
		PlayerSave save = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave;
		if(save.tutorialData.fakeGatcha1)
			availableFreeChestCount++;

		if(save.tutorialData.fakeGatcha2)
			availableFreeChestCount++;
		
		if(save.tutorialData.fakeGatcha3)
			availableFreeChestCount++;

        if(save.tutorialData.fakeGatcha5)
			availableFreeChestCount++;

		shopSpecialNoticeDot.setDot(true, availableFreeChestCount);

		int availableBundleReward = 0;
		var UIPanel = SingleInstance<UI_CanvasMainArk>.Instance;
		var ads = UIPanel.GetComponentsInChildren<UIRandomRewardAdsButton>(true);
		foreach(var a in ads) {
			// A bundle reward is counted for each ad button that can currently be watched, before
			// the claimable free bundles are added.
			if(a.CanWatch) availableBundleReward++;
		}
		availableBundleReward += Singleton<PlayFabManager>.Instance.calculateClaimableFreeBundles();
		shopBundleNoticeDot.setDot(true, availableBundleReward);

		shopNoticeDot.setDot(true, availableFreeChestCount+ availableBundleReward);

		// limited bundle check
		if (Singleton<GlobalGameController>.Instance.CurrentBundleManager.limitedBundles.Count > 0) {
			shopBundleNoticeDot.changeImage (noticeDot_Limited);
			shopNoticeDot.changeImage (noticeDot_Limited);

			shopBundleNoticeDot.showDotOnly ();
			shopNoticeDot.showDotOnly ();
		} else {
			shopBundleNoticeDot.changeImage (noticeDot_Red);
			shopNoticeDot.changeImage (noticeDot_Red);
		}
	}
	/// <summary>
	/// While a delayed recount is pending, calls return at once, so repeated polls do not start
	/// extra wait coroutines.
	/// </summary>
	public void recountHeroDots()

{
        if(!canRecountHeroDot)
            return;

        if(ItemPool.Instance == null || ItemPool.Instance.items == null || ItemPool.Instance.items.Count == 0)
        {
            StartCoroutine(recountHeroDotDelayRoutine());
            return;
        }

		int heroBadgeCount = 0;


		foreach(HeroMetaData hmd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.heros)
		{
            if(hmd.id == 10000)
                continue;

			Hero tempHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero(hmd.id);
			// A hero at max level but below max tier, and not borrowed, adds one badge when the
			// owned soul stones cover the next tier. For example, needing 50 and owning 60 adds
			// one. No owned stone item counts as zero.
			if(tempHero != null && tempHero.Level == tempHero.MaxLevel && 
			   tempHero.Tier < tempHero.MaxTier && !tempHero.IsBorrowed)
			{
				//Soul Stone Check
				int neededNumber = Hero.NextTierSoulStone(tempHero.Tier+1);
				SoulStone currentHeroSoulStone = (SoulStone)ItemPool.Instance.items.Find(ss => ((ss is SoulStone) && ((SoulStone)ss).heroID == tempHero.ID));
				ItemMetaData ownedSoulStones = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.Find(i => i.id == currentHeroSoulStone.ItemId);
				int ownNumber = 0;
				if(ownedSoulStones != null)
				{
					ownNumber = ownedSoulStones.amount;
				}
				if(neededNumber <= ownNumber)
				{
					heroBadgeCount++;
				}
			}
			
			// The skill point flag, costume dots and the player's new skill count add to the same
			// total.
			if(tempHero != null && tempHero.didReceiveSkillPointFromBadge)
			{
				heroBadgeCount++;
			}

            if(tempHero != null)
                heroBadgeCount += tempHero.CostumeNoticeDots;
		}

        heroBadgeCount += Singleton<GlobalGameController>.Instance.CurrentPlayer.GetNewSkillCount();

		heroNoticeDot.setDot(true, heroBadgeCount);

	}

    /// <summary>
    /// Polls every frame until the item pool has items, then re-enables recounting and recounts
    /// once.
    /// </summary>
    private IEnumerator recountHeroDotDelayRoutine()
    {
        canRecountHeroDot = false;

        while(ItemPool.Instance == null || ItemPool.Instance.items == null || ItemPool.Instance.items.Count == 0)
            yield return null;
        
        canRecountHeroDot = true;

        recountHeroDots();
    }

    private bool canRecountHeroDot = true;

	/// <summary>
	/// Each sub-count also sets its own dot, so this one call refreshes five dots.
	/// </summary>
	public void recountLaboratoryDots()
	{
		int laboratoryNumberCount = 0;

		//zombie cards
		laboratoryNumberCount += recountZombieCardDots ();

		//prop cards
		laboratoryNumberCount += recountPropCardDots ();

		//powerups
		laboratoryNumberCount += recountPowerupDots ();

		//supedust
		laboratoryNumberCount += recountSuperDustDots ();

		laboratoryNoticeDot.setDot (true, laboratoryNumberCount);
	}

	/// <summary>
	/// For every zombie tier, the save entry with the same name and tier is looked up; tiers with
	/// no entry are skipped. An entry counts if it is new or upgradable.
	/// </summary>
	public int recountZombieCardDots()
	{
		int zombieCardTierCount = 0;

		foreach(Zombie z in Singleton<ZombiePool>.Instance.zombies)
		{
			foreach(ZombieData.ZombieCardStructure zcs in z.BaseData.tiers)
			{
				
				ZombieCardMetaData zMeta = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies.Find(zcmd => (zcmd.zombieName == z.BaseData.name && zcmd.zombieTier == zcs.associatedTier));
				
				if(zMeta != null) 
				{
					if(zMeta.isNew || zMeta.canUpgrade)
					{
						zombieCardTierCount++;
					}
				}
			}
		}
        zombieCardNoticeDot.setDot (true, zombieCardTierCount);
		return zombieCardTierCount;
	}

	/// <summary>
	/// A research entry counts only if it is new or upgradable and its type is marked available. A
	/// research type missing from the dictionary makes the indexer throw.
	/// </summary>
	public int recountPropCardDots()
	{
		int upgradeCardTierCount = 0;
		foreach(researchMetaData rmd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData)
		{
			if(rmd.isNew || rmd.canUpgrade)
			{
				if(Singleton<ResearchPool>.Instance.researchDictionary[rmd.rType].isAvailable)
				{
					upgradeCardTierCount++;
				}
			}
		}

		propCardNoticeDot.setDot (true, upgradeCardTierCount);

		return upgradeCardTierCount;
	}
	
	/// <summary>
	/// A powerup counts if it is new or can be upgraded.
	/// </summary>
	public int recountPowerupDots()
	{
		int powerupCount = 0;

		foreach(PowerupMetaData pmd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData)
		{
			//Check if upgrade is possible
			if(pmd.isNew || pmd.canBeUpgraded())
			{
				powerupCount++;
			}
		}
		
		powerupNoticeDot.setDot (true, powerupCount);

		return powerupCount;
	}
	
	/// <summary>
	/// Reports zero, so it adds nothing to the laboratory total while still setting the super dust
	/// dot.
	/// </summary>
	public int recountSuperDustDots()
	{
		int superDustNum = 0;
		superDustNoticeDot.setDot (true, superDustNum);

		return superDustNum;
	}

	/// <summary>
	/// Activities are updated and saved before the scan. A saved activity marks the dot as new only
	/// if an activity with the same eventID exists, is active and is not complete; otherwise the
	/// dot shows the claimable event count.
	/// </summary>
	public void recountEventNoticeDots()
	{
		Singleton<ActivityPool>.Instance.updateActivities();
		Singleton<ActivityPool>.Instance.savePlayerActivityData();
		bool hasNewEvent = false;

		foreach(EventActivityMetaData eamd in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.questBasic.savedActivities)
		{
			EventActivity eventCheck = Singleton<ActivityPool>.Instance.activities.Find(act => act.eventID == eamd.eventID);

			if (eamd.IsNew && eventCheck != null && eventCheck.isEventActive && !eventCheck.isComplete ()) {
				hasNewEvent = true;
			}
		}

		if (hasNewEvent)
			eventNoticeDot.setDotNew ();
		else 
			eventNoticeDot.setDot (true, Singleton<ActivityPool>.Instance.numberClaimableEvents());

		if (onRecountEvent != null)
			onRecountEvent ();
	}

    /// <summary>
    /// Counts the news ids absent from the player's history; with no news result the count is 0.
    /// </summary>
    public void recountNewsNoticeDots() {
		int count = 0;

		if(Singleton<PlayFabManager>.Instance.TitleNewsResult != null) {
			for(int i = 0; i < Singleton<PlayFabManager>.Instance.TitleNewsResult.News.Count; ++i) {
				if(!Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.newsHistoryList.Contains(Singleton<PlayFabManager>.Instance.TitleNewsResult.News[i].NewsId)) {
					++count;
				}
			}
		}

		newsNoticeDot.setDot(true, count);
	}

	/// <summary>
	/// The dot shows 1 when the hero stone flag is set and is hidden otherwise.
	/// </summary>
	public void recountBundleNoticeDots()
	{
		if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.showHeroStoneDot == true) {
			bundleNoticeDot.setDot (true, 1);
		} else {
			bundleNoticeDot.setDot (false, 0);
		}
	}

	public void RefreshAccountAndMsgDots() {
		Singleton<PlayFabManager>.Instance.GetMessageList ();
		// The handler is added after the request is sent; it removes itself on the first callback,
		// so each refresh updates the message and account dots once.
		PlayFabManager.OnRetrievedMessageList += PlayFabManager_OnRetrievedMessageList;
	}

	/// <summary>
	/// The message count is shown on both the message dot and the account dot.
	/// </summary>
	void PlayFabManager_OnRetrievedMessageList() {
		PlayFabManager.OnRetrievedMessageList -= PlayFabManager_OnRetrievedMessageList;
		msgNoticeDot.setDot (true, Singleton<PlayFabManager>.Instance.messageList.Count);
		accountNoticeDot.setDot (true, Singleton<PlayFabManager>.Instance.messageList.Count);
	}
}
