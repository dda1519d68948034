/*
 * Runs the post-battle result page. When the object is enabled it counts how many loot slots it
 * will need, greys the badge and slides the page down from 3000 units above its resting position.
 * SetGameResult then picks either the victory flow or the defeat flow. The victory flow chains
 * coroutines that pour coins, gems, superdust and mode-specific reward balls into the loot panel
 * and light the star badge. The defeat flow offers free, gem or video revives. Many coroutines
 * wait on two shared flags: panelsMovesToPosition, set when the slide-in ends, and
 * isBallOpenFinished, set when the reward balls are done.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.Events;


/// <summary>
/// Expects a UIBattleResultLootPanel among its children and an optional AudioSource on the same
/// object. SetEliteRandomReward and SetWeeklyReward should be called before the object is enabled,
/// because OnEnable sizes the loot panel from those lists.
/// </summary>
public class UIBattleResultPage : MonoBehaviour {
	
	public GameObject resultPage;

	public float swipeOutTime = 1f;

	public GameObject ui_topPanel_currency;

	public TMPro.TextMeshProUGUI result_Label;

	public AudioClip sfx_revive;

	[Header("Badge")]
	public GameObject badgeParent;

	/// <summary>
	/// Each badge part is greyed or lit through its UIToggleImageGreyScale component. star1 to
	/// star3 follow the normal stars, leftWing the elite star and rightWing the challenge star, as
	/// setUpperStarPanel and the reward coroutines map them.
	/// </summary>
	public GameObject badge;
	public GameObject star1;
	public GameObject star2;
	public GameObject star3;
	public GameObject leftWing;
	public GameObject rightWing;



	[Header("Challenges")]	
	public UIPostbattlelevelObjectiveItem ui_levelObjectiveItem_prefab;


	[Header("StarRating")]
	public Vector2 defeatedPageSize;
	public GameObject starRatingPanel;
	public GameObject normalPanel;
	public GameObject allStarNoti;
	public string ui_text_defeatedByBoss_content = "Unlock more heros and upgrade powerups to challenge the boss.";
	public string ui_text_defeatedAtSurvivalMode_content = "You are defeated. But you can still obtain your loot.";

	/// <summary>
	/// Parent for the score rows that ShowStarRatingCoroutine creates 0.3 s apart.
	/// </summary>
	public Transform scoreList;
	public GameObject ratingItem;
	public TMPro.TextMeshProUGUI totalScore;

	/// <summary>
	/// Filled by both the normal-star coroutine and the survival coroutine; fillAmount is written
	/// from a ratio that grows each frame.
	/// </summary>
	public Image progressBar;

	/// <summary>
	/// Set as a side effect of precalculateEliteRewardsAmount. It is true only when every battle
	/// challenge has state success, and it is also true when there are no challenges.
	/// ShowEliteStarsCoroutine reads it to decide whether the master ball opens.
	/// </summary>
	public bool isChallengeDone = false;

	public float fillRate = 0.012f;

	public Sprite starOrange;
	public Sprite starRed;

	public GameObject starGoldPrefab;
	public GameObject starGreyPrefab;
	/// <summary>
	/// Stars are placed inside starPanel at an x offset proportional to their threshold, so the
	/// width of starPanel stands for the whole bar.
	/// </summary>
	public Transform starPanel;
	/// <summary>
	/// Receives the elite item and one result item per challenge; OnDisable empties it.
	/// </summary>
	public Transform challengePanel;


	[Header("Survival")]
	public TMPro.TextMeshProUGUI survivalModeInfoText;

	public TMPro.TextMeshProUGUI survivalBestScore;

	public GameObject RewardBallPrefab;
	public GameObject challengeItemPrefab;
	/// <summary>
	/// In precalculateLoot each entry takes its own loot slot. Every victory branch collects the
	/// entries one by one.
	/// </summary>
	public List<Reward> collectedSuperdust = new List<Reward>();
    protected UIBattleResultLootPanel lootPanel;

	[HideInInspector]
	public int survivalPreviousScore;

	[HideInInspector]
	public int survivalCalculatedScore;

	/// <summary>
	/// Set through SetEliteRandomReward. When all elite stars were already saved, this list is used
	/// instead of the elite reward tiers, both for slot counting and for display.
	/// </summary>
	List<Reward> randomReward = new List<Reward>();
	/// <summary>
	/// Set through SetWeeklyReward. Its count is the weekly slot count, and
	/// ShowWeeklyResultCoroutine collects all of it.
	/// </summary>
	List<Reward> weeklyReward = new List<Reward>();
	protected AudioSource m_Audio;
	public Transform rewardPanel;

	/// <summary>
	/// Counted as a loot slot only when the amount is above zero, but passed to CollectLoot in
	/// every victory and defeat flow.
	/// </summary>
	public Reward collectedCoins;
	public Reward collectedGems;

	/// <summary>
	/// Fetched or added in Awake and set to ignore time scale. The revive flow slows time almost to
	/// a stop before calling Hide.
	/// </summary>
	MoveToAnimation moveAnim;

    /// <summary>
    /// True from Show until Hide starts the slide out.
    /// </summary>
    private bool isShowing;
	public bool IsShowing {
		get {
			return isShowing;
		}
	}

	[Space(10)]
	public GameObject winButton;

	public GameObject reviveButton;
	public GameObject giveUpButton;
	public GameObject freeReviveButton;

	public GameObject warningPanel;

	public GameObject videoButton;
	public GameObject doubleLootButton;

	public TMPro.TextMeshProUGUI reviveCostText;
	public Image reviveCostImage;

	/// <summary>
	/// Becomes true when the slide-in ends and is reset in OnDisable. The victory and defeat
	/// coroutines block on it before collecting loot, so loot never lands while the page is still
	/// moving.
	/// </summary>
	private bool panelsMovesToPosition = false;

	/// <summary>
	/// Star thresholds, tiered reward lists and limits. Both this field and starRatingLogic are
	/// cached in OnEnable and read by every precalculate and reward coroutine.
	/// </summary>
	private StarRatingDynamicParameters param;
	private LevelStarRatingLogic starRatingLogic;


	/// <summary>
	/// Stored by SetGameResult. The double-loot paths read it to decide whether to bring the win
	/// button back.
	/// </summary>
	private BattleController.Result gameResult;

	/// <summary>
	/// Reset in OnEnable and set true at the end of the reward-ball coroutines and in
	/// ShowDefeatedCoroutine. ShowDoubleLootCoroutine waits on it, so doubling starts only after
	/// the loot is in the panel.
	/// </summary>
	bool isBallOpenFinished = false;
	/// <summary>
	/// Resting position captured once in Awake. Show and Hide move the page relative to it.
	/// </summary>
	private Vector3 initPosition;

	private void Awake() {
		lootPanel = GetComponentInChildren<UIBattleResultLootPanel>();

		m_Audio = GetComponent<AudioSource>();
		initPosition = transform.position;
		moveAnim = this.GetOrAddComponent<MoveToAnimation>();
		moveAnim.ignoreTimeScale = true;
	}



	/// <summary>
	/// Counts the loot slots before any loot appears. It adds one for the tutorial gacha, one each
	/// for non-zero coins and gems, one per superdust entry, and the reward count of the current
	/// mode. Example: normal adventure with tutorials done, 50 coins, 0 gems, two superdust entries
	/// and one newly reached threshold whose list holds 3 rewards gives 1 + 2 + 3 = 6.
	/// </summary>
	public int precalculateLoot() {
		int returnValue = 0;

		// Reserves one slot while any of the three gacha tutorial flags is still false.
		if(!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.firstGatcha || !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.secondGatcha || !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.thirdGatcha ){
			returnValue++; //tutorial gatcha
		}

		if(collectedCoins.amount > 0) {
			returnValue++;
		}

		if(collectedGems.amount > 0) {
			returnValue++;
		}

		if(collectedSuperdust.Count > 0) {
			returnValue += collectedSuperdust.Count;
		}

		// Solo shares the elite count. Weekly and survival use their own counters. Adventure
		// difficulties other than normal, elite and solo add nothing.
		if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure) {
			if(SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.normal) {
				returnValue += precalculateNormalRewardsAmount();
			}

			if(SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite ||
			   SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo) {
				returnValue += precalculateEliteRewardsAmount();
			}
		}else if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly) {
			returnValue += precalulcateWeeklyRewardsAmount();
		}else if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival) {
			returnValue += precalculateSurvivalRewardsAmount();
		}




		return returnValue;
	}


	/// <summary>
	/// Order matters here. starRatingLogic and param must be cached before precalculateLoot reads
	/// them, and the slot count is set before Show starts the slide-in.
	/// </summary>
	void OnEnable(){

		starRatingPanel.SetActive(false);
		starRatingLogic = SingleInstance<BattleController>.Instance.starRatingLogic;
		param = starRatingLogic.parameters;

		lootPanel.setSlots(precalculateLoot());
		

		Show();
		isBallOpenFinished = false;
		initBadge();
		// Each badge section gets the higher of the saved star count and the level point's stored
		// n, e or c value.
		setUpperStarPanel(Mathf.Max(starRatingLogic.savedNormalStar, Singleton<GlobalGameController>.Instance.currentLevelPointData.n), Mathf.Max(starRatingLogic.savedEliteStar, Singleton<GlobalGameController>.Instance.currentLevelPointData.e), Mathf.Max(starRatingLogic.savedChallengeStar, Singleton<GlobalGameController>.Instance.currentLevelPointData.c));
	}

	/// <summary>
	/// Removes the reward balls, stars and challenge items made during the last showing, so the
	/// next enable starts empty. Clearing panelsMovesToPosition makes waiting coroutines block
	/// until the next slide-in ends.
	/// </summary>
	private void OnDisable() {
		panelsMovesToPosition = false;

		CustomMethods.ClearTransformChildren(rewardPanel);
		CustomMethods.ClearTransformChildren(starPanel);
		CustomMethods.ClearTransformChildren(challengePanel);

		warningPanel.GetComponentInChildren<Text>().text = string.Empty;
	}

	/// <summary>
	/// Teleports the page 3000 units up and eases it back to initPosition over 0.3 s.
	/// OnShowComplete then releases the coroutines waiting on panelsMovesToPosition.
	/// </summary>
	private void Show() {
        isShowing = true;

		transform.position = initPosition + Vector3.up * 3000;
		moveAnim.MoveTo(initPosition, 0.3f, EaseType.easeInQuad, null, (GameObject go) => {
			OnShowComplete();
		});

		if(Singleton<GlobalGameController>.Instance.enableAds == true) {
			// With ads enabled but no ad ready, both video buttons are made non-interactable,
			// fully greyed and given the not-ready tooltip. A UI_TooltipHandler is added where
			// none exists.
			if(Singleton<UnityAdManager>.Instance.IsReady == false) {
				doubleLootButton.GetComponent<Button>().interactable = false;
				videoButton.GetComponent<Button>().interactable = false;

                foreach(var img in doubleLootButton.GetComponentsInChildren<UIToggleImageGreyScale>()){
					img.SetGreyScale(1f);
                }
				foreach(var img in videoButton.GetComponentsInChildren<UIToggleImageGreyScale>()) {
					img.SetGreyScale(1f);
				}

				UI_TooltipHandler tooltipHandler = doubleLootButton.GetComponent<UI_TooltipHandler>();
				if(tooltipHandler == null) {
					tooltipHandler = doubleLootButton.AddComponent<UI_TooltipHandler>();
				}
				tooltipHandler.tooltipText = Singleton<TextDatabase>.Instance.uielementData.error_video_notReady;

                tooltipHandler = videoButton.GetComponent<UI_TooltipHandler>();
                if (tooltipHandler == null)
                {
                    tooltipHandler = videoButton.AddComponent<UI_TooltipHandler>();
                }
                tooltipHandler.tooltipText = Singleton<TextDatabase>.Instance.uielementData.error_video_notReady;
            } else {
				// With an ad ready, both buttons are restored. The tooltip is cleared only if it
				// still holds the not-ready text, so any other tooltip text is kept.
				foreach(var button in new[] { doubleLootButton, videoButton }) {
					button.GetComponent<Button>().interactable = true;
					foreach(var img in button.GetComponentsInChildren<UIToggleImageGreyScale>()) {
						img.SetGreyScale(0f);
					}
					var tip = button.GetComponent<UI_TooltipHandler>();
					if(tip != null && tip.tooltipText == Singleton<TextDatabase>.Instance.uielementData.error_video_notReady) tip.tooltipText = string.Empty;
				}
			}
		} else {
			// With ads disabled, neither video button is shown at all.
			videoButton.SetActive(false);
			doubleLootButton.SetActive(false);
		}
	}

	/// <summary>
	/// Clears the loot panel, then locks and hides every button so no click lands during the 0.3 s
	/// slide up. The object is deactivated when the slide ends, which runs OnDisable.
	/// </summary>
	private void Hide() {
        isShowing = false;

		lootPanel.Clear();
		
		DisableButtons();
		HideAllButtons();

		moveAnim.MoveTo(initPosition + Vector3.up * 3000, 0.3f, EaseType.easeInQuad, null, (GameObject go) => {
			OnHideComplete();
		});
	}

	void OnShowComplete() {
		panelsMovesToPosition = true;
	}
	
	void OnHideComplete() {
		gameObject.SetActive(false);
	}

	#region Setup Page Information

    
    /// <summary>
    /// Entry point after a battle. It sets the title text and starts either the victory coroutines
    /// (with the tutorial check) or the defeat coroutine, then passes the result to
    /// CommunicationController.
    /// </summary>
    public void SetGameResult(BattleController.Result _result){

		result_Label.text = _result == BattleController.Result.win ? Singleton<TextDatabase>.Instance.uielementData.victory : Singleton<TextDatabase>.Instance.uielementData.defeated;
        gameResult = _result;
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;

		if(_result == BattleController.Result.win) {
			StartCoroutine(ShowVicotryCoroutine());
			StartCoroutine(TutorialCoroutine(_result));
			setBadgeObject(badge, true);

			// Survival and solo wins light the whole badge at once. Other wins light only the
			// badge body here; setUpperStarPanel and the reward coroutines light the stars and
			// wings.
			if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival ||
				SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo){
				setBadgeWin();
			}

		} else {
			setBadgeLoss();
			StartCoroutine(ShowDefeatedCoroutine());

		}

		Singleton<CommunicationController>.Instance.InitPos(_result);

		// VIP players skip the ad. On a win or in survival, the double-loot button is hidden and
		// doubling runs as if a video had finished, waiting for isBallOpenFinished first.
		if(Singleton<GlobalGameController>.Instance.CurrentPlayer.isVIP == true) {

			if(_result == BattleController.Result.win || SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival) {
				doubleLootButton.SetActive(false);
				Singleton<CommunicationController>.Instance.VideoFinished();
				StartCoroutine(ShowDoubleLootCoroutine());
			}
		}
	}

	/// <summary>
	/// Pops, shines and un-greys a badge part. The object needs UISpritePop, UISpriteShine and
	/// UIToggleImageGreyScale components.
	/// </summary>
	public void animateBadgeObject(GameObject obj) {
		obj.GetComponent<UISpritePop>().Pop();
		obj.GetComponent<UISpriteShine>().Shine();
		obj.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
	}

	/// <summary>
	/// Greys every direct child of badgeParent. Each child must carry a UIToggleImageGreyScale.
	/// </summary>
	public void initBadge() {
		foreach(Transform obj in badgeParent.transform) {
			obj.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
		}
	}

	/// <summary>
	/// true lights the part (greyscale 0) and false greys it (greyscale 1).
	/// </summary>
	public void setBadgeObject(GameObject obj, bool toggle) {
		if(toggle) {
			obj.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
		} else {
			obj.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
		}
	}

	public void setBadgeLoss() {
		setBadgeObject(badge, false);
		setBadgeObject(star1, false);
		setBadgeObject(star2, false);
		setBadgeObject(star3, false);
		setBadgeObject(leftWing, false);
		setBadgeObject(rightWing, false);
	}

	public void setBadgeWin() {
		setBadgeObject(badge, true);
		setBadgeObject(star1, true);
		setBadgeObject(star2, true);
		setBadgeObject(star3, true);
		setBadgeObject(leftWing, true);
		setBadgeObject(rightWing, true);
	}
	/// <summary>
	/// Revive by video: shows an ad through UnityAdManager and hides the button. unityAdCallback
	/// shows the button again when the ad fails or is skipped.
	/// </summary>
	public void videoButtonPressed() {
		ShowOptions options = new ShowOptions();
		options.resultCallback = unityAdCallback;
		StartCoroutine(Singleton<UnityAdManager>.Instance.showSimpleAd(options));
		revive_pressedVideoButton = true;
		videoButton.SetActive(false);
    }

	/// <summary>
	/// Runs the finished-video branch directly, without showing an ad.
	/// </summary>
	private void OnFakeVideoPressed() {
		unityAdCallback(ShowResult.Finished);
		revive_pressedVideoButton = true;
	}

	/// <summary>
	/// Reapplies the stored graphic quality before handling the ad result.
	/// </summary>
	private void unityAdCallback(ShowResult result) {
		GlobalGameController.Instance.SetGraphicQuality(GlobalGameController.graphicQuality);
		switch(result) {
			case ShowResult.Failed: {
					Singleton<UIGlobalCanvas>.Instance.ShowLog<UIBattleResultPage>(Singleton<TextDatabase>.Instance.uielementData.error_video, this, false, false, false, false, true, null, "confirm");
					if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
						Debug.Log("Video failed to show");
					videoButton.SetActive(true);
					break;
				}
			case ShowResult.Skipped: {
					Singleton<UIGlobalCanvas>.Instance.ShowLog<UIBattleResultPage>(Singleton<TextDatabase>.Instance.uielementData.skip_video, this, false, false, false, false, true, null, "confirm");
					if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
						Debug.Log("Video was Skipped.");
					videoButton.SetActive(true);
					break;
				}
			case ShowResult.Finished: {
					// A finished video uses up one video revive and one gem revive together.
					// Heroes come back at hpRatio 0.5, while the gem and free revives use the
					// default of 1.
					SingleInstance<BattleController>.Instance.videoReviveTime--;
					SingleInstance<BattleController>.Instance.gemReviveTime--;
					revive_successfullyWatchedVideo = true;
					StartCoroutine(ReviveHero(0.5f));
					if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
						Debug.Log("Video Completed. User Rewarded");
                    break;
				}
		}
	}

	/// <summary>
	/// Counts rewards for thresholds that are reached now but were not saved before. Indices below
	/// savedNormalStar are skipped. Example: thresholds 100, 200, 300, savedNormalStar 1 and
	/// totalScore 250: index 0 is skipped, index 1 adds the size of rewards[1], and index 2 fails.
	/// </summary>
	int precalculateNormalRewardsAmount() {
		int reward = 0;
		for(int i = 0; i < param.thresholds.Count; i++) {
			if(starRatingLogic.savedNormalStar > i)
				continue;

			if(starRatingLogic.totalScore >= param.thresholds[i]) {
				reward += param.rewards[i].rewardList.Count;
				
			}
		}
		return reward;
	}

	/// <summary>
	/// Animates the normal-star bar. For each unearned star it lays out a grey star and a closed
	/// reward ball, then fills the bar 0.015 per frame. Each time the fill passes the next star
	/// while the score meets its threshold, it places a gold star, opens the front ball, collects
	/// that tier's rewards and lights the matching badge star.
	/// </summary>
	IEnumerator ShowStarRatingProgressBarCoroutine() {
		List<GameObject> rewardBallList = new List<GameObject>();
		int tValue = starRatingLogic.totalScore;
		totalScore.GetComponent<UIDynamicNumber>().TargetValue = tValue;
		// The early exit still sets isBallOpenFinished, because ShowDoubleLootCoroutine waits on
		// that flag.
		if(starRatingLogic.savedNormalStar >= param.maxNormalStar) {
			
			allStarNoti.SetActive(true);
			allStarNoti.GetComponent<Text>().text = Singleton<TextDatabase>.Instance.uielementData.allstarsnotification;
			isBallOpenFinished = true;
			yield break;
		}


		
		
		starRatingPanel.SetActive(true);
		for(int i = starRatingLogic.savedNormalStar; i < param.maxNormalStar; i++) {
			float starScore = param.thresholds[i];
			GameObject greyStar = Instantiate(starGreyPrefab);

			greyStar.transform.SetParent(starPanel);
			greyStar.transform.localScale = Vector3.one;
			RectTransform starRT = greyStar.GetComponent<RectTransform>();
			Rect progressRect = starPanel.GetComponent<RectTransform>().rect;
			// x equals bar width × threshold / last threshold. For example, width 600 with
			// thresholds 100, 200 and 400 puts the stars at 150, 300 and 600.
			starRT.anchoredPosition = new Vector3(progressRect.width * starScore / param.thresholds[param.maxNormalStar - 1], 0f);

			GameObject rewardObj = Instantiate(RewardBallPrefab);
			if(starRatingLogic.savedNormalStar < param.maxNormalStar) {
				rewardObj.GetComponent<UI_RewardBall>().setImageAsStarNum(i + 1);
			} else {
				rewardObj.GetComponent<UI_RewardBall>().setImageAsBallType(UI_RewardBall.ballType.random);
			}
			rewardObj.GetComponent<UI_RewardBall>().setImageAsClosed();
			rewardObj.transform.SetParent(rewardPanel, false);
			rewardBallList.Add(rewardObj);
		}

		yield return null;

		double ratio = 0;

		int starIndex = starRatingLogic.savedNormalStar;

		// Fill fraction at which the next unearned star sits on the bar.
		double limit = param.thresholds[starIndex] / param.thresholds[param.maxNormalStar - 1];

		// Loops while the filled fraction, scaled by the last threshold, is still below the score.
		// A score above the last threshold lets the ratio pass 1.
		while(ratio * param.thresholds[param.maxNormalStar - 1] < tValue) {
			ratio += 0.015;
			progressBar.fillAmount = (float)ratio;
			// A gold star needs both: the fill has passed the star and the score meets its
			// threshold. rewardBallList[0] is the next unopened ball, because each opened ball is
			// removed from the front.
			if(ratio > limit && starIndex <= param.maxNormalStar - 1 && tValue >= param.thresholds[starIndex]) {
				GameObject goldStar = Instantiate(starGoldPrefab);

				goldStar.transform.SetParent(starPanel);
				RectTransform starRT = goldStar.GetComponent<RectTransform>();
				starRT.anchoredPosition = new Vector3(starPanel.GetComponent<RectTransform>().rect.width * param.thresholds[starIndex] / param.thresholds[param.maxNormalStar - 1], 0f);

				AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_rewardBallOpen));

				rewardBallList[0].GetComponent<UI_RewardBall>().animateOpen();
				yield return new WaitForSeconds(rewardBallList[0].GetComponent<UI_RewardBall>().totalDelay);
				AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_itemPop));
				foreach(Reward reward in param.rewards[starIndex].rewardList) {
					lootPanel.CollectLoot(reward, rewardBallList[0].transform.position, true);
				}

				goldStar.GetComponent<Animator>().Play("StarFlash");
				if(starIndex == 0) {
					animateBadgeObject(star1);
				} else if(starIndex == 1) {
					animateBadgeObject(star2);
				} else if(starIndex == 2) {
					animateBadgeObject(star3);
				}

				rewardBallList.RemoveAt(0);
				starIndex++;
				if(starIndex < param.maxNormalStar)
					limit = param.thresholds[starIndex] / param.thresholds[param.maxNormalStar - 1];
			}

			// Once the ratio reaches 1.01 the loop stops yielding, so any remaining overshoot
			// finishes within the same frame.
			if(ratio < 1.01f) {
				yield return null;
			}
		}
		isBallOpenFinished = true;
	}

	
	int precalulcateWeeklyRewardsAmount() {
		int amount = weeklyReward.Count;
		return amount;
	}
	
	/// <summary>
	/// Weekly results use a single random-type ball opened at once. After its delay, every entry of
	/// weeklyReward is collected at the ball's position.
	/// </summary>
	IEnumerator ShowWeeklyResultCoroutine() {
		
		
		starRatingPanel.SetActive(true);
		GameObject rewardBall = null;
		rewardBall = Instantiate(RewardBallPrefab);
		rewardBall.transform.SetParent(rewardPanel, false);
		rewardBall.GetComponent<UI_RewardBall>().setImageAsBallType(UI_RewardBall.ballType.random);
		rewardBall.GetComponent<UI_RewardBall>().setImageAsClosed();

		AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_rewardBallOpen));
		rewardBall.GetComponent<UI_RewardBall>().animateOpen();

		yield return new WaitForSeconds(rewardBall.GetComponent<UI_RewardBall>().totalDelay);

		AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_itemPop));

		foreach(Reward reward in weeklyReward) {
			lootPanel.CollectLoot(reward, rewardBall.transform.position, true);
		}

		isBallOpenFinished = true;
		
	}


	/// <summary>
	/// One slot per entry of param.superRewards.
	/// </summary>
	int precalculateSurvivalRewardsAmount() {
		int amount = 0;
		for(int i = 0; i < param.superRewards.Count; i++) {
			amount += 1;
		}

		return amount;
	}

	/// <summary>
	/// Opens one random ball and starts the survival score bar alongside it. After the ball's
	/// delay, every super reward is collected.
	/// </summary>
	IEnumerator ShowSurvivalResultCoroutine() {
		
		
		GameObject rewardBall = null;
		rewardBall = Instantiate(RewardBallPrefab);
		rewardBall.transform.SetParent(rewardPanel, false);
		rewardBall.GetComponent<UI_RewardBall>().setImageAsBallType(UI_RewardBall.ballType.random);
		rewardBall.GetComponent<UI_RewardBall>().setImageAsClosed();

		AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_rewardBallOpen));
		rewardBall.GetComponent<UI_RewardBall>().animateOpen();

		StartCoroutine(SurvivalProgressBarCoroutine());

		yield return new WaitForSeconds(rewardBall.GetComponent<UI_RewardBall>().totalDelay);

		AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_itemPop));
		foreach(Reward reward in param.superRewards) {
			lootPanel.CollectLoot(reward, rewardBall.transform.position, true);
		}

		isBallOpenFinished = true;
		
	}

	/// <summary>
	/// Places a grey star at the end of the bar and speeds up the score counter for large numbers.
	/// When the run beats the previous best it shows the new-record text and replaces the best;
	/// otherwise it shows the previous best.
	/// </summary>
	IEnumerator SurvivalProgressBarCoroutine() {
		GameObject greyStar = Instantiate(starGreyPrefab);

		greyStar.transform.SetParent(starPanel);
		greyStar.transform.localScale = Vector3.one;
		RectTransform starRT = greyStar.GetComponent<RectTransform>();
		Rect progressRect = starPanel.GetComponent<RectTransform>().rect;
		starRT.anchoredPosition = new Vector3(progressRect.width, 0f);
		starRatingPanel.SetActive(true);
		bool newRecord = false;

		UIDynamicNumber dynamicNumber = totalScore.GetComponent<UIDynamicNumber>();
		dynamicNumber.speed = 10000;
		dynamicNumber.maxSpeedMultiplier = 50;
		dynamicNumber.minDiffToSpeed = 10000;
		dynamicNumber.maxDiffToSpeed = 1000000;
		dynamicNumber.TargetValue = survivalCalculatedScore;

		if(survivalPreviousScore < survivalCalculatedScore) {
			survivalPreviousScore = survivalCalculatedScore;
			survivalBestScore.gameObject.SetActive(true);
			survivalBestScore.text = Singleton<TextDatabase>.Instance.uielementData.newRecord;
            newRecord = true;
		}
		else {
			survivalBestScore.gameObject.SetActive(true);
			survivalBestScore.text = survivalPreviousScore.ToString();
		}

		float ratio = 0;
		// Target is run score / best score. For example, best 800 and run 600 gives 0.75. A new
		// record or a best of 0 or less gives 1.
		float targetRatio = survivalPreviousScore <= 0 ?
			1 : survivalCalculatedScore * 1f / survivalPreviousScore;
		while(ratio < targetRatio) {
			progressBar.fillAmount = ratio;
            // Each frame adds 1.2 / target frame rate, so filling to 1 takes about 0.83 s when the
            // game runs at that rate.
            ratio += 1.1999999f / Application.targetFrameRate;
			yield return null;
		}

		// A gold star flashes at the end of the bar only on a new record.
		if(newRecord) {
			GameObject star = Instantiate(starGoldPrefab);
			star.transform.SetParent(starPanel);
			RectTransform starRT2 = star.GetComponent<RectTransform>();
			starRT2.anchoredPosition = new Vector3(progressRect.width, 0f);
			star.GetComponent<Animator>().Play("StarFlash");
		}
	}

	#region Normal In Levels

	/// <summary>
	/// The rewards list holds normal tiers first, then elite tiers, then challenge tiers. Example:
	/// maxNormalStar 3, maxEliteStar 1 and savedEliteStar 0 counts only index 3. When the elite
	/// stars are already full, the random reward list is counted instead.
	/// </summary>
	int precalculateEliteRewardsAmount() {
		int rewardAmmount = 0;

		if(starRatingLogic.savedEliteStar == param.maxEliteStar) {
			rewardAmmount += randomReward.Count;
		}else {
			for(int i = param.maxNormalStar + starRatingLogic.savedEliteStar; i < param.maxNormalStar + param.maxEliteStar; i++) {
				rewardAmmount += param.rewards[i].rewardList.Count;
			}
		}

		// Starts true and turns false on any challenge whose state is not success.
		isChallengeDone = true;
		foreach(LevelChallenge chal in SingleInstance<BattleController>.Instance.challenges) {
			if(chal.state != LevelChallenge.State.success) {
				isChallengeDone = false;
			}
		}
		
		if(isChallengeDone) {
			if(starRatingLogic.savedChallengeStar < param.maxChallengeStar) {
				// Challenge tiers start after all normal and elite tiers and skip those already
				// saved. They are counted only when every challenge succeeded.
				for(int i = param.maxNormalStar + param.maxEliteStar + starRatingLogic.savedChallengeStar; i < param.maxNormalStar + param.maxEliteStar + param.maxChallengeStar; i++) {
					rewardAmmount += param.rewards[i].rewardList.Count;
				}
			}
		}

		return rewardAmmount;
	}

	/// <summary>
	/// Only when the battle granted a new solo badge: opens a random ball, gives a badge item for
	/// the current hero and then every super reward. Otherwise it shows the already-earned text.
	/// Both paths mark the balls as finished.
	/// </summary>
	IEnumerator ShowSoloCoroutine() {
		GameObject soloBall = null;
		List<Reward> rewardList = new List<Reward>();
		if(SingleInstance<BattleController>.Instance.gotNewSoloBadge)
		{
			
			soloBall = Instantiate(RewardBallPrefab);
			soloBall.transform.SetParent(rewardPanel, false);
			soloBall.GetComponent<UI_RewardBall>().setImageAsBallType(UI_RewardBall.ballType.random);
			soloBall.GetComponent<UI_RewardBall>().setImageAsClosed();

			rewardList = param.superRewards;
			
			
			AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_rewardBallOpen));
			soloBall.GetComponent<UI_RewardBall>().animateOpen();

			yield return new WaitForSeconds(soloBall.GetComponent<UI_RewardBall>().totalDelay);

			AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_itemPop));

			lootPanel.CollectLoot(new BadgeItem(Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHero.ID), soloBall.transform.position);

			foreach(Reward reward in rewardList) {
				lootPanel.CollectLoot(reward, soloBall.transform.position, true);
			}
		}else
		{
			allStarNoti.SetActive(true);
			allStarNoti.GetComponent<Text>().text = Singleton<TextDatabase>.Instance.uielementData.gotbadge;
		}

		isBallOpenFinished = true;
	}

	/// <summary>
	/// Needs a reward entry for every normal, elite and challenge tier; with fewer entries it stops
	/// right after showing the panel.
	/// </summary>
	IEnumerator ShowEliteStarsCoroutine() {
		starRatingPanel.SetActive(true);
		if(param.rewards.Count < param.maxNormalStar + param.maxEliteStar + param.maxChallengeStar)
			yield break;

		GameObject eliteBall = null;
		GameObject masterball = null;
		// A first elite clear shows elite-ball art; repeat clears show a random ball.
		if(starRatingLogic.savedEliteStar == 0) {
			eliteBall = Instantiate(RewardBallPrefab);
			eliteBall.transform.SetParent(rewardPanel, false);
			eliteBall.GetComponent<UI_RewardBall>().setImageAsBallType(UI_RewardBall.ballType.elite);
			eliteBall.GetComponent<UI_RewardBall>().setImageAsClosed();
		} else {
			eliteBall = Instantiate(RewardBallPrefab);
			eliteBall.transform.SetParent(rewardPanel, false);
			eliteBall.GetComponent<UI_RewardBall>().setImageAsBallType(UI_RewardBall.ballType.random);
			eliteBall.GetComponent<UI_RewardBall>().setImageAsClosed();
		}
		
		// Adds one item to the challenge panel with its level state set to true.
		GameObject uiEliteItem = Instantiate(challengeItemPrefab);
		uiEliteItem.transform.SetParent(challengePanel.transform, false);
		uiEliteItem.transform.localScale = Vector3.one;
		uiEliteItem.GetComponent<UI_PreAndPostBattleChallengeItem>().setlevelState(true);

		// The master ball is created only while no challenge star is saved.
		if(starRatingLogic.savedChallengeStar == 0) {
			masterball = Instantiate(RewardBallPrefab);
			masterball.transform.SetParent(rewardPanel, false);
			masterball.GetComponent<UI_RewardBall>().setImageAsBallType(UI_RewardBall.ballType.master);
			masterball.GetComponent<UI_RewardBall>().setImageAsClosed();
		}

		// With all elite stars saved, only random rewards whose IsRewardMustDrop is true are
		// collected. Otherwise every unearned elite tier is collected, followed by a one-second
		// pause.
		if(starRatingLogic.savedEliteStar == param.maxEliteStar && randomReward != null) {
			AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_rewardBallOpen));
			eliteBall.GetComponent<UI_RewardBall>().animateOpen();

			yield return new WaitForSeconds(eliteBall.GetComponent<UI_RewardBall>().totalDelay);

			AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_itemPop));
			animateBadgeObject(leftWing);
			foreach(Reward reward in randomReward) {
				if(!reward.IsRewardMustDrop())
					continue;

				lootPanel.CollectLoot(reward, eliteBall.transform.position, true);
			}
		} else {
			AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_rewardBallOpen));
			eliteBall.GetComponent<UI_RewardBall>().animateOpen();

			yield return new WaitForSeconds(eliteBall.GetComponent<UI_RewardBall>().totalDelay);

			AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_itemPop));
			animateBadgeObject(leftWing);
			if(starRatingLogic.savedEliteStar < starRatingLogic.parameters.maxEliteStar) {
				for(int i = param.maxNormalStar + starRatingLogic.savedEliteStar; i < param.maxNormalStar + param.maxEliteStar; i++) {
					RewardListData rewardList = param.rewards[i];
					foreach(Reward reward in rewardList.rewardList) {
						lootPanel.CollectLoot(reward, eliteBall.transform.position, true);

					}
				}
			}

			yield return new WaitForSeconds(1f);

		}
		
		

		// Shows each challenge result 0.6 s apart while challenge stars remain. The master ball
		// opens and its tiers are collected only when isChallengeDone is true.
		if(starRatingLogic.savedChallengeStar < param.maxChallengeStar) {
			foreach(LevelChallenge ch in SingleInstance<BattleController>.Instance.challenges) {

				GameObject item = Instantiate(challengeItemPrefab);
				ch.ShowResult(item, challengePanel);
				yield return new WaitForSeconds(0.6f);


			}
			if(isChallengeDone) {
				AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_rewardBallOpen));
				masterball.GetComponent<UI_RewardBall>().animateOpen();

				yield return new WaitForSeconds(masterball.GetComponent<UI_RewardBall>().totalDelay);

				AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_itemPop));
				animateBadgeObject(rightWing);
				for(int i = param.maxNormalStar + param.maxEliteStar + starRatingLogic.savedChallengeStar; i < param.maxNormalStar + param.maxEliteStar + param.maxChallengeStar; i++) {
					foreach(Reward reward in param.rewards[i].rewardList) {
						lootPanel.CollectLoot(reward, masterball.transform.position, true);
					}
				}
			}
		}

		

		isBallOpenFinished = true;
	}

	#endregion
	/// <summary>
	/// Adds score rows 0.3 s apart for deaths, damage taken, duration and ball drops, plus combo
	/// and direct hits in survival. Normal adventure and survival start their reward animations
	/// alongside the rows.
	/// </summary>
	IEnumerator ShowStarRatingCoroutine() {

		StarRatingCollectiveData scores = SingleInstance<BattleController>.Instance.starRatingLogic.scores;

		if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure) {
			// Adventure battles without enough thresholds or reward tiers show no rows at all.
			if(param.thresholds.Count < param.maxNormalStar || param.rewards.Count < param.maxNormalStar + param.maxEliteStar + param.maxChallengeStar)
				yield break;


			if(SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.normal) {
				


				StartCoroutine(ShowStarRatingProgressBarCoroutine());

			}
		}else if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly) {
			// Weekly mode shows only its reward ball and adds no rows.
			StartCoroutine(ShowWeeklyResultCoroutine());
			yield break;
		}else if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival) {
			StartCoroutine(ShowSurvivalResultCoroutine());
		}


		GameObject nextItem = Instantiate(ratingItem);
		nextItem.transform.SetParent(scoreList);
		nextItem.transform.localScale = Vector3.one;
		nextItem.GetComponent<UIStarRatingItemLogic>().SetDescription(string.Format(Singleton<TextDatabase>.Instance.gameplayData.star_rating_deadtimes, SingleInstance<BattleController>.Instance.currentHeroDeaths));
		nextItem.GetComponent<UIStarRatingItemLogic>().SetScore(scores.rating_deadTimes);
		yield return new WaitForSeconds(.3f);

		nextItem = Instantiate(ratingItem);
		nextItem.transform.SetParent(scoreList);
		nextItem.transform.localScale = Vector3.one;
		nextItem.GetComponent<UIStarRatingItemLogic>().SetDescription(string.Format(Singleton<TextDatabase>.Instance.gameplayData.star_rating_damagetaken, SingleInstance<BattleController>.Instance.totalDamageCountReceived));
		nextItem.GetComponent<UIStarRatingItemLogic>().SetScore(scores.rating_damageTaken);

		yield return new WaitForSeconds(.3f);

		nextItem = Instantiate(ratingItem);
		nextItem.transform.SetParent(scoreList);
		nextItem.transform.localScale = Vector3.one;
		nextItem.GetComponent<UIStarRatingItemLogic>().SetDescription(string.Format(Singleton<TextDatabase>.Instance.gameplayData.star_rating_duration, SingleInstance<BattleController>.Instance.CurrentBattleTime));

		nextItem.GetComponent<UIStarRatingItemLogic>().SetScore(scores.rating_duration);
		yield return new WaitForSeconds(.3f);

		nextItem = Instantiate(ratingItem);
		nextItem.transform.SetParent(scoreList);
		nextItem.transform.localScale = Vector3.one;
		nextItem.GetComponent<UIStarRatingItemLogic>().SetDescription(string.Format(Singleton<TextDatabase>.Instance.gameplayData.star_rating_balldrop, SingleInstance<BattleController>.Instance.ballLossRetrieve));

		nextItem.GetComponent<UIStarRatingItemLogic>().SetScore(scores.rating_ballDrop);
		yield return new WaitForSeconds(.3f);

		

		if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival) {
			nextItem = Instantiate(ratingItem);
			nextItem.transform.SetParent(scoreList);
			nextItem.transform.localScale = Vector3.one;
			nextItem.GetComponent<UIStarRatingItemLogic>().SetDescription(Singleton<TextDatabase>.Instance.gameplayData.star_rating_combo);

			nextItem.GetComponent<UIStarRatingItemLogic>().SetScore(scores.rating_combo);
			yield return new WaitForSeconds(.3f);

			nextItem = Instantiate(ratingItem);
			nextItem.transform.SetParent(scoreList);
			nextItem.transform.localScale = Vector3.one;
			nextItem.GetComponent<UIStarRatingItemLogic>().SetDescription(string.Format(Singleton<TextDatabase>.Instance.gameplayData.star_rating_directHit));

			nextItem.GetComponent<UIStarRatingItemLogic>().SetScore(scores.rating_directHit);
			yield return new WaitForSeconds(.3f);

			
		}
	}
	#endregion

	/// <summary>
	/// Used as a WaitUntil predicate. It counts down in unscaled time, so it still advances while
	/// time is slowed, and returns true once the timer drops below zero. For example, a timer of 1
	/// ends after a little over one real second.
	/// </summary>
	bool WaitForTimer(ref float timer) {
		if(timer < 0) {
			return true;
		} else {
			timer -= Time.unscaledDeltaTime;
			return false;
		}
	}

	/// <summary>
	/// After one frame, checks the level point id against 2, 4, 10 and 19. When the matching
	/// tutorial flag is unset, or testAllTutorials is on, it hides the buttons, waits until the
	/// last loot slot has a child plus one real second, and raises the tutorial mask. It then
	/// focuses the first loot of the wanted type, plays the dialog and restores the mask's sibling
	/// index.
	/// </summary>
	IEnumerator TutorialCoroutine(BattleController.Result result) {

		yield return null;

		//first chest
		if(GlobalGameController.Instance.currentLevelPointData.id == 2) {
			if(GlobalGameController.Instance.testAllTutorials || !GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.firstGatcha) {
				doubleLootButton.SetActive(false);
				winButton.SetActive(false);
				// The last precalculated slot holding a child marks that all loot has landed.
				yield return new WaitUntil(() => lootPanel.transform.GetChild(lootPanel.slotsCount - 1).childCount > 0);
				float timer = 1f;
				yield return new WaitUntil(() => WaitForTimer(ref timer));

				// The sibling index is saved so the mask can return to its place in the hierarchy
				// after being moved on top.
				int index = SingleInstance<UITutorialScreenMask>.Instance.transform.GetSiblingIndex();
				SingleInstance<UITutorialScreenMask>.Instance.transform.SetAsLastSibling();
				SingleInstance<UITutorialScreenMask>.Instance.Show();


				GameObject targetloot = null;
				foreach(UI_LootTemplate template in lootPanel.GetComponentsInChildren<UI_LootTemplate>()) {
					var loot = template.MyReward;
					if(loot.myRewardType == ItemType.gacha) {
						targetloot = template.gameObject;
						break;
					}
				}

				if(targetloot != null) {
					SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, targetloot.transform.parent.position, 300f);
				}

				yield return DialogEventManager.Instance.ChatCoroutine("c1_d15c", false, false, 4);

				SingleInstance<UITutorialScreenMask>.Instance.Hide();
				SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, Vector2.zero, 512f);

				SingleInstance<UITutorialScreenMask>.Instance.transform.SetSiblingIndex(index);

				// The chest tutorials end the page themselves: they send the level-finish message,
				// lock the buttons and load MapCore without waiting for Continue.
				Singleton<CommunicationController>.Instance.LevelFinishComm();
				DisableButtons();
				HideAllButtons();
				AnalyticsManager.pressContinueTutorial(SingleInstance<BattleController>.Instance);
				SingleInstance<ScreenFaderLogic>.Instance.FadeOutAndLoadScene("MapCore", 0.5f);


				yield break;
			}
		}

		//second chest
		if(GlobalGameController.Instance.currentLevelPointData.id == 4) {
			if(GlobalGameController.Instance.testAllTutorials || !GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.secondGatcha) {
				doubleLootButton.SetActive(false);
				winButton.SetActive(false);
				yield return new WaitUntil(() => lootPanel.transform.GetChild(lootPanel.slotsCount - 1).childCount > 0);
				float timer = 1f;
				yield return new WaitUntil(() => WaitForTimer(ref timer));

				int index = SingleInstance<UITutorialScreenMask>.Instance.transform.GetSiblingIndex();
				SingleInstance<UITutorialScreenMask>.Instance.transform.SetAsLastSibling();
				SingleInstance<UITutorialScreenMask>.Instance.Show();


				GameObject targetloot = null;
				foreach(UI_LootTemplate template in lootPanel.GetComponentsInChildren<UI_LootTemplate>()) {
					var loot = template.MyReward;
					if(loot.myRewardType == ItemType.gacha) {
						targetloot = template.gameObject;
						break;
					}
				}

				if(targetloot != null) {
					SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, targetloot.transform.parent.position, 300f);
				}

				yield return DialogEventManager.Instance.ChatCoroutine("c1_d29f", false, false, 4);

				SingleInstance<UITutorialScreenMask>.Instance.Hide();
				SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, Vector2.zero, 512f);

				SingleInstance<UITutorialScreenMask>.Instance.transform.SetSiblingIndex(index);

				Singleton<CommunicationController>.Instance.LevelFinishComm();
				DisableButtons();
				HideAllButtons();
				AnalyticsManager.pressContinueTutorial(SingleInstance<BattleController>.Instance);
				SingleInstance<ScreenFaderLogic>.Instance.FadeOutAndLoadScene("MapCore", 0.5f);


				yield break;
			}
		}

		//first stone hunt in level 10
		if(GlobalGameController.Instance.currentLevelPointData.id == 10) {
			if(GlobalGameController.Instance.testAllTutorials || !GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.getHeroStone) {
				// The stone tutorial flag is set before the dialog plays.
				GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.getHeroStone = true;

				doubleLootButton.SetActive(false);
				winButton.SetActive(false);
				yield return new WaitUntil(() => lootPanel.transform.GetChild(lootPanel.slotsCount - 1).childCount > 0);
				float timer = 1f;
				yield return new WaitUntil(() => WaitForTimer(ref timer));

				int index = SingleInstance<UITutorialScreenMask>.Instance.transform.GetSiblingIndex();
				SingleInstance<UITutorialScreenMask>.Instance.transform.SetAsLastSibling();
				SingleInstance<UITutorialScreenMask>.Instance.Show();


				GameObject targetloot = null;
				foreach(UI_LootTemplate template in lootPanel.GetComponentsInChildren<UI_LootTemplate>()) {
					var loot = template.MyReward;
					if(loot.myRewardType == ItemType.soulStone) {
						targetloot = template.gameObject;
						break;
					}
				}

				if(targetloot != null) {
					SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, targetloot.transform.parent.position, 300f);
				}

				yield return DialogEventManager.Instance.ChatCoroutine("c1_d41b", false, false, 4);

				SingleInstance<UITutorialScreenMask>.Instance.Hide();
				SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, Vector2.zero, 512f);

				SingleInstance<UITutorialScreenMask>.Instance.transform.SetSiblingIndex(index);
				// The stone tutorials hand the buttons back. Double loot returns only for non-VIP
				// players with ads enabled.
				if(GlobalGameController.Instance.enableAds && GlobalGameController.Instance.CurrentPlayer.isVIP == false)
					doubleLootButton.SetActive(true);
				winButton.SetActive(true);

				yield break;
			}
		}

		//first stone hunt in level 19
		if(GlobalGameController.Instance.currentLevelPointData.id == 19) {
			if(GlobalGameController.Instance.testAllTutorials || !GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.getpustone) {
				GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.getpustone = true;

				doubleLootButton.SetActive(false);
				winButton.SetActive(false);
				yield return new WaitUntil(() => lootPanel.transform.GetChild(lootPanel.slotsCount - 1).childCount > 0);
				float timer = 1f;
				yield return new WaitUntil(() => WaitForTimer(ref timer));

				int index = SingleInstance<UITutorialScreenMask>.Instance.transform.GetSiblingIndex();
				SingleInstance<UITutorialScreenMask>.Instance.transform.SetAsLastSibling();
				SingleInstance<UITutorialScreenMask>.Instance.Show();


				GameObject targetloot = null;
				foreach(UI_LootTemplate template in lootPanel.GetComponentsInChildren<UI_LootTemplate>()) {
					var loot = template.MyReward;
					if(loot.myRewardType == ItemType.powerupStone) {
						targetloot = template.gameObject;
						break;
					}
				}

				if(targetloot != null) {
					SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, targetloot.transform.parent.position, 300f);
				}

				yield return DialogEventManager.Instance.ChatCoroutine("c2_d15", false, false, 4);

				SingleInstance<UITutorialScreenMask>.Instance.Hide();
				SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, Vector2.zero, 512f);

				SingleInstance<UITutorialScreenMask>.Instance.transform.SetSiblingIndex(index);
				if(GlobalGameController.Instance.enableAds && GlobalGameController.Instance.CurrentPlayer.isVIP == false)
					doubleLootButton.SetActive(true);
				winButton.SetActive(true);
			}
		}


	}

	
	/// <summary>
	/// Hides the defeat-only controls and chooses which continue buttons to show. Then, per mode,
	/// it waits for the slide-in, collects loot and starts the reward coroutines.
	/// </summary>
	public IEnumerator ShowVicotryCoroutine() {
		reviveButton.SetActive(false);
		videoButton.SetActive(false);
		giveUpButton.SetActive(false);
		freeReviveButton.SetActive(false);
		warningPanel.SetActive(false);


		// At level points 10 and 19 with a stone tutorial pending, both buttons stay hidden until
		// TutorialCoroutine restores them.
		if((GlobalGameController.Instance.currentLevelPointData.id == 10 && (GlobalGameController.Instance.testAllTutorials || !GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.getHeroStone))
			|| (GlobalGameController.Instance.currentLevelPointData.id == 19 && (GlobalGameController.Instance.testAllTutorials || !GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.getpustone))) {
			winButton.SetActive(false);
			doubleLootButton.SetActive(false);
		} else {
			winButton.SetActive(true);

			// Double loot is offered to non-VIP players with ads enabled whose farthest level
			// point is 5 or more.
			if(GlobalGameController.Instance.enableAds && GlobalGameController.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 5 && GlobalGameController.Instance.CurrentPlayer.isVIP == false) {
				doubleLootButton.SetActive(true);
			} else {
				doubleLootButton.SetActive(false);
			}
		}

		Player player = GlobalGameController.Instance.CurrentPlayer;
		DynamicLevelGenerationData levelGenerateData = SingleInstance<BattleController>.Instance.CurrentDynamicLevelGenerationData;

		if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.adventure) {
			if(SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.normal) {
				normalPanel.SetActive(true);
			}else {
				normalPanel.SetActive(false);
			}

			yield return new WaitUntil(() => panelsMovesToPosition);


			// The tutorial gacha is added at level points 2 and 4 for the first and second flags,
			// and at 5 for the third.
			if(!GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.firstGatcha && GlobalGameController.Instance.currentLevelPointData.id == 2 ||
				!GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.secondGatcha && GlobalGameController.Instance.currentLevelPointData.id == 4) {
				Reward tutorialReward = new Reward(ItemType.gacha, 1, "precious");
				lootPanel.CollectLoot(tutorialReward);
			}
			if(!GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.thirdGatcha && GlobalGameController.Instance.currentLevelPointData.id == 5) {
				Reward tutorialReward = new Reward(ItemType.gacha, 1, "precious");
				lootPanel.CollectLoot(tutorialReward);
			}

			lootPanel.CollectLoot(collectedCoins);
			lootPanel.CollectLoot(collectedGems);
			foreach(Reward sd in collectedSuperdust) {
				lootPanel.CollectLoot(sd);
			}

			// Elite runs its coroutine in parallel. Solo animates the badge stars, then the wings,
			// at 0.5 s steps before ShowSoloCoroutine. Every adventure case starts the star rating
			// 0.5 s later.
			if(SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.elite) {
				StartCoroutine(ShowEliteStarsCoroutine());
			} else if(SingleInstance<BattleController>.Instance.CurrentDifficulty == LevelDifficulty.solo) {
				yield return new WaitForSeconds(0.5f);
				animateBadgeObject(star1);
				animateBadgeObject(star2);
				animateBadgeObject(star3);
				yield return new WaitForSeconds(0.5f);
				animateBadgeObject(leftWing);
				animateBadgeObject(rightWing);
				yield return new WaitForSeconds(0.5f);
				StartCoroutine(ShowSoloCoroutine());
			}
			
			yield return new WaitForSeconds(0.5f);
			StartCoroutine(ShowStarRatingCoroutine());
		} else if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.weekly) {
			normalPanel.SetActive(false);
			yield return new WaitUntil(() => panelsMovesToPosition);

			lootPanel.CollectLoot(collectedCoins);
			lootPanel.CollectLoot(collectedGems);
			foreach(Reward sd in collectedSuperdust) {
				lootPanel.CollectLoot(sd);
			}
			
			yield return new WaitForSeconds(0.5f);
			animateBadgeObject(star1);
			animateBadgeObject(star2);
			animateBadgeObject(star3);
			yield return new WaitForSeconds(0.5f);
			animateBadgeObject(leftWing);
			animateBadgeObject(rightWing);
			yield return new WaitForSeconds(0.5f);
			StartCoroutine(ShowStarRatingCoroutine());
		}else if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival) {
			int tier = GlobalGameController.Instance.currentSurvivalModeTier;
			survivalModeInfoText.enabled = true;
			// From tier 2 upward the text shows the tier and a bonus equal to the multiplier ×
			// 100; for example, a multiplier of 0.25 shows 25.
			if(GlobalGameController.Instance.currentSurvivalModeTier > 1) {
				survivalModeInfoText.text = string.Format("{0} {1}+{2}%",
					string.Format(Singleton<TextDatabase>.Instance.uielementData.survivalTier_format, tier),
					Singleton<TextDatabase>.Instance.uielementData.rewards,
					GlobalSettings.SurvivalModeRewardMultiplier(GlobalGameController.Instance.currentSurvivalModeTier) * 100f
				);
			}else {
				survivalModeInfoText.text = string.Empty;
			}

			yield return new WaitUntil(() => panelsMovesToPosition);
			
			lootPanel.CollectLoot(collectedCoins);
			lootPanel.CollectLoot(collectedGems);
			foreach(Reward sd in collectedSuperdust) {
				lootPanel.CollectLoot(sd);
			}

			yield return new WaitForSeconds(0.5f);
			StartCoroutine(ShowStarRatingCoroutine());

		}
		

	}

	/// <summary>
	/// Hides the win controls, shows the warning and the give-up button, and decides which revive
	/// options to offer. After the slide-in it collects coins and gems, but not superdust.
	/// </summary>
	public IEnumerator ShowDefeatedCoroutine() {
		doubleLootButton.SetActive(false);

		Player player = GlobalGameController.Instance.CurrentPlayer;
		


		winButton.SetActive(false);
		videoButton.SetActive(false);
		reviveButton.SetActive(false);
		freeReviveButton.SetActive(false);
		warningPanel.SetActive(true);
		
		starRatingPanel.SetActive(false);
		giveUpButton.SetActive(true);

		// Before the revive tutorial is done, a free revive is forced, freeReviveTime is zeroed
		// and the tutorial starts.
		if(SingleInstance<BattleController>.Instance.forceNoRevive == false && player.currentSave.tutorialData.revive == false) {
			SingleInstance<BattleController>.Instance.freeReviveTime = 0;
			reviveButton.SetActive(false);
			videoButton.SetActive(false);
			freeReviveButton.SetActive(true);

			StartCoroutine(FreeReviveTutorial());
		} else {

			// Otherwise a free revive is shown when allowed and either free time remains or the
			// global free revive is on. Failing that, a gem revive is shown when one remains and
			// its price was set, and a video revive when one remains and ads are on. The gem and
			// video revives can appear together.
			if(SingleInstance<BattleController>.Instance.forceNoRevive == false &&
				(SingleInstance<BattleController>.Instance.freeReviveTime > 0 || GlobalGameController.Instance.freeRevive)) {
				SingleInstance<BattleController>.Instance.freeReviveTime = 0;
				reviveButton.SetActive(false);
				videoButton.SetActive(false);
				freeReviveButton.SetActive(true);
			} else {
				if(SingleInstance<BattleController>.Instance.gemReviveTime > 0 && Singleton<PlayFabManager>.Instance.setTextPrice(reviveCostText, reviveCostImage, Singleton<PlayFabManager>.Instance.miscItemData.postBattleReviveItem)) {
					reviveButton.SetActive(true);
				}
				if(SingleInstance<BattleController>.Instance.videoReviveTime > 0 && GlobalGameController.Instance.enableAds == true) {
					videoButton.SetActive(true);
				}
			}
		}
		// Warning text precedence is survival over boss over normal.
		warningPanel.GetComponentInChildren<Text>().text = Singleton<TextDatabase>.Instance.uielementData.postBattle_defeated_normal;
		if(SingleInstance<BattleController>.Instance.CurrentStage.HasBoss) {
			warningPanel.GetComponentInChildren<Text>().text = Singleton<TextDatabase>.Instance.uielementData.postBattle_defeated_boss;
		}
		if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival) {
			// In survival a defeat still allows double loot, from farthest level point 6 onward,
			// for non-VIP players with ads enabled.
			if(GlobalGameController.Instance.enableAds && GlobalGameController.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 6 && GlobalGameController.Instance.CurrentPlayer.isVIP == false) {
				doubleLootButton.SetActive(true);
			}
			warningPanel.GetComponentInChildren<Text>().text = Singleton<TextDatabase>.Instance.uielementData.postBattle_defeated_survival;
			// If the give-up label cannot be set, the exception is swallowed and the default text
			// stays.
			try {
				giveUpButton.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = Singleton<TextDatabase>.Instance.uielementData.claimcontinuebtn;
			} catch {
			}
		}

		yield return new WaitUntil(() => panelsMovesToPosition);

		// The defeat flow has no reward balls, so it releases ShowDoubleLootCoroutine right away.
		isBallOpenFinished = true;
		lootPanel.CollectLoot(collectedCoins);
		lootPanel.CollectLoot(collectedGems);

	}

	/// <summary>
	/// When the tutorial is pending, shows the mask and the mentor and waits one real second.
	/// Either way, the free revive button is then moved on top of the battle UI root. Its
	/// persistent listeners are switched off and its runtime ones removed, so only
	/// OnTutorialFreeReviveClicked reacts.
	/// </summary>
	public IEnumerator FreeReviveTutorial() {
		if(!GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.revive) {
			reviveButton.SetActive(false);
			videoButton.SetActive(false);
			freeReviveButton.SetActive(true);
			SingleInstance<UITutorialScreenMask>.Instance.Show();
			SingleInstance<UITutorialScreenMask>.Instance.transform.SetAsLastSibling();
			Singleton<UIGlobalCanvas>.Instance.uiMentor.SetPositions(6);
			Singleton<UIGlobalCanvas>.Instance.uiMentor.Say(Singleton<TextDatabase>.Instance.dialogData.tutorial_freeRevive, true, CharacterAvatar.Mentor, true, true, false, false, 0.2f, 999f);
			float timer = 1f;
			yield return new WaitUntil(() => {
				if(timer < 0) {
					return true;
				} else {
					timer -= Time.unscaledDeltaTime;
					return false;
				}
			});
		}
		freeReviveButton.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform);
		freeReviveButton.transform.SetAsLastSibling();
		freeReviveButton.GetComponent<Button>().onClick.RemoveAllListeners();
		for(int i = 0; i < freeReviveButton.GetComponent<Button>().onClick.GetPersistentEventCount(); i++) {
			freeReviveButton.GetComponent<Button>().onClick.SetPersistentListenerState(i, UnityEventCallState.Off);
		}
		freeReviveButton.GetComponent<Button>().onClick.AddListener(OnTutorialFreeReviveClicked);
    }

	/// <summary>
	/// Marks the revive tutorial done and sets the persistent listeners back to RuntimeOnly. It
	/// hides the mentor and mask and revives at full HP without lowering the revive counters.
	/// </summary>
	private void OnTutorialFreeReviveClicked() {
		Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.revive = true;
		freeReviveButton.GetComponent<Button>().onClick.RemoveListener(OnTutorialFreeReviveClicked);
		for(int i = 0; i < freeReviveButton.GetComponent<Button>().onClick.GetPersistentEventCount(); i++) {
			freeReviveButton.GetComponent<Button>().onClick.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
		}

		Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
		SingleInstance<UITutorialScreenMask>.Instance.ResetToOriginalSiblingIndex();
		SingleInstance<UITutorialScreenMask>.Instance.Hide();

		StartCoroutine(ReviveHero());
    }

	/// <summary>
	/// A free revive also uses up one video revive and one gem revive.
	/// </summary>
	public void OnFreeReviveClicked() {

		SingleInstance<BattleController>.Instance.videoReviveTime--;
		SingleInstance<BattleController>.Instance.gemReviveTime--;

		StartCoroutine(ReviveHero());
	}

	/// <summary>
	/// Only non-VIP players send the level-finish message here. Video analytics are sent when the
	/// matching button is visible or was pressed. Buttons are locked and hidden before the fade to
	/// MapCore.
	/// </summary>
	public void Continue() {

		if(!GlobalGameController.Instance.CurrentPlayer.isVIP) {
			Singleton<CommunicationController>.Instance.LevelFinishComm();
		}

		AnalyticsManager.pressContinueTutorial(SingleInstance<BattleController>.Instance);
		if(videoButton.activeSelf || revive_pressedVideoButton) {
			AnalyticsManager.reviveVideoEvent(SingleInstance<BattleController>.Instance, revive_pressedVideoButton, revive_successfullyWatchedVideo, lootPanel.TotalGold, lootPanel.TotalGems);
		}
		if(doubleLootButton.activeSelf || loot_pressedVideoButton) {
			AnalyticsManager.postBattleVideoEvent(SingleInstance<BattleController>.Instance, loot_pressedVideoButton, loot_successfullyWatchedVideo, lootPanel.TotalGold, lootPanel.TotalGems, lootPanel.TotalPots);
		}
		DisableButtons();
		HideAllButtons();
		
		SingleInstance<ScreenFaderLogic>.Instance.FadeOutAndLoadScene("MapCore", 0.5f);
	}

	/// <summary>
	/// Hides every button, including double loot.
	/// </summary>
	private void HideAllButtons() {
		videoButton.SetActive(false);
		reviveButton.SetActive(false);
		giveUpButton.SetActive(false);
		doubleLootButton.SetActive(false);
		winButton.SetActive(false);
		freeReviveButton.SetActive(false);
	}

	/// <summary>
	/// Makes only the active buttons non-interactable. The double-loot button is not touched here.
	/// </summary>
	private void DisableButtons() {
		if(videoButton.activeSelf) {
			videoButton.GetComponent<Button>().interactable = false;
		}

		if(reviveButton.activeSelf) {
			reviveButton.GetComponent<Button>().interactable = false;
		}

		if(giveUpButton.activeSelf) {
			giveUpButton.GetComponent<Button>().interactable = false;
		}

		if(winButton.activeSelf) {
			winButton.GetComponent<Button>().interactable = false;
		}

		if(freeReviveButton.activeSelf) {
			freeReviveButton.GetComponent<Button>().interactable = false;
		}
	}

	/// <summary>
	/// Re-enables revive, give-up and win only. Used after a failed purchase.
	/// </summary>
	private void EnableButtons() {
		if(reviveButton.activeSelf) {
			reviveButton.GetComponent<Button>().interactable = true;
		}

		if(giveUpButton.activeSelf) {
			giveUpButton.GetComponent<Button>().interactable = true;
		}

		if(winButton.activeSelf) {
			winButton.GetComponent<Button>().interactable = true;
		}
	}

	/// <summary>
	/// Sends video analytics, hides the buttons, ends slow motion and records the loss, then starts
	/// the fade to MapCore, hides the page and destroys it.
	/// </summary>
	public void giveUp() {


		if(doubleLootButton.activeSelf || loot_pressedVideoButton) {
			AnalyticsManager.postBattleVideoEvent(SingleInstance<BattleController>.Instance, loot_pressedVideoButton, loot_successfullyWatchedVideo, lootPanel.TotalGold, lootPanel.TotalGems, lootPanel.TotalPots);
		}
		if(videoButton.activeSelf || revive_pressedVideoButton) {
			AnalyticsManager.reviveVideoEvent(SingleInstance<BattleController>.Instance, revive_pressedVideoButton, revive_successfullyWatchedVideo, lootPanel.TotalGold, lootPanel.TotalGems);
		}

		
		HideAllButtons();
		Singleton<CommunicationController>.Instance.LevelFinishComm();
		SingleInstance<PinballUtility>.Instance.StopSlowMotion();
		SingleInstance<BattleController>.Instance.LoseBattle();	

		
			
			SingleInstance<ScreenFaderLogic>.Instance.FadeOutAndLoadScene("MapCore", 0.5f);
			Hide();
			Destroy(gameObject);
			
		
	}

	/// <summary>
	/// The revive counters drop before the purchase. Offline play revives directly; online play
	/// subscribes purchaseRevive to onMiscPurchase and buys the revive item.
	/// </summary>
	public void reviveContinue() {

		if(Singleton<GlobalGameController>.Instance.offlineMode) {
			SingleInstance<BattleController>.Instance.videoReviveTime--;
			SingleInstance<BattleController>.Instance.gemReviveTime--;
			purchaseRevive(true);
		} else {
			SingleInstance<BattleController>.Instance.videoReviveTime--;
			SingleInstance<BattleController>.Instance.gemReviveTime--;
			HideAllButtons();
			PlayFabManager.onMiscPurchase += purchaseRevive;
			Singleton<PlayFabManager>.Instance.purchaseMiscItem(Singleton<PlayFabManager>.Instance.miscItemData.postBattleReviveItem, true);
		}
	}



	private void purchaseRevive(bool successful) {
		// Unsubscribes first, so later purchase results elsewhere do not reach this page. A failed
		// purchase brings back the revive and give-up buttons.
		PlayFabManager.onMiscPurchase -= purchaseRevive;
		if(successful) {
			StartCoroutine(ReviveHero());
		} else {
			reviveButton.SetActive(true);
			giveUpButton.SetActive(true);
			EnableButtons();
		}
	}


	/// <summary>
	/// Hides the buttons, revives all heroes at hpRatio and plays the revive sound. It then slows
	/// time and waits 0.5 s of real time before hiding the page, pausing the battle and showing the
	/// pause panel's revive button.
	/// </summary>
	IEnumerator ReviveHero(float hpRatio = 1f) {
		HideAllButtons();
		Singleton<GlobalGameController>.Instance.CurrentPlayer.ReviveAll(hpRatio);
		if(m_Audio != null) {
			AudioManager.PlayAudio(m_Audio, sfx_revive);
		}
		SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.01f, 1e+13f);
		float timer = 0.5f;
		yield return new WaitUntil(() => {
			if(timer <= 0) {
				return true;
			} else {
				timer -= Time.unscaledDeltaTime;
				return false;
			}
		});
		Hide();
		SingleInstance<BattleController>.Instance.PauseBattle();
		SingleInstance<GamePausePanel>.Instance.ShowReviveButton();
	}

	/// <summary>
	/// Outside adventure it only moves the result label to x 0. In adventure, each badge part
	/// lights only when both the passed count and the saved count exceed its index; for example,
	/// normalStars 3 with savedNormalStar 1 lights only star1.
	/// </summary>
	public void setUpperStarPanel(int normalStars, int eliteStar, int challengeStar) {
		

		if(SingleInstance<BattleController>.Instance.CurrentLevelMode != LevelMode.adventure) {
			Vector2 texTransform = result_Label.rectTransform.anchoredPosition;
			texTransform.x = 0f;
			result_Label.rectTransform.anchoredPosition = texTransform;

			return;
		}
		if(normalStars > 0 && SingleInstance<BattleController>.Instance.starRatingLogic.savedNormalStar > 0) {
			setBadgeObject(star1, true);
		}
		if(normalStars > 1 && SingleInstance<BattleController>.Instance.starRatingLogic.savedNormalStar > 1) {
			setBadgeObject(star2, true);
		}
		if(normalStars > 2 && SingleInstance<BattleController>.Instance.starRatingLogic.savedNormalStar > 2) {
			setBadgeObject(star3, true);
		}
		if(eliteStar > 0 && SingleInstance<BattleController>.Instance.starRatingLogic.savedEliteStar > 0) {
			setBadgeObject(leftWing, true);
		}
		if(challengeStar > 0 && SingleInstance<BattleController>.Instance.starRatingLogic.savedChallengeStar > 0) {
			setBadgeObject(rightWing, true);
		}
	}

	#region RewardMethods

	/// <summary>
	/// Each reward is decorated, then a new Reward built from its type, amount and parameters is
	/// passed to the player.
	/// </summary>
	public static void giveRewards(List<Reward> rewardList) {
		for(int i=0; i < rewardList.Count; i++)
		{
			Reward r = DecorateReward(rewardList[i]);
			Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardInBattle(new Reward(r.myRewardType, r.amount, r.param_1, r.param_2));
		}
	}

	public static void giveReward(Reward reward) {

		Reward r = DecorateReward(reward);
		Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardInBattle(new Reward(r.myRewardType, r.amount, r.param_1, r.param_2));
	}

	/// <summary>
	/// Replaces the whole list; it should be set before OnEnable counts slots.
	/// </summary>
	public void SetEliteRandomReward(List<Reward> rr) {
		randomReward = rr;
	}

	public void SetWeeklyReward(List<Reward> wr) {
		weeklyReward = wr;
	}

	#endregion

	/// <summary>
	/// Only gold and gems are scaled: amount × (1 + zombie card multiplier + survival multiplier),
	/// floored. For example, 100 gold with a card multiplier of 0.2 and a survival multiplier of
	/// 0.5 becomes floor(170) = 170. Other types pass through unchanged.
	/// </summary>
	public static Reward DecorateReward(Reward reward) {
		if(reward.myRewardType == ItemType.gold || reward.myRewardType == ItemType.gems) {
			float totalMultiplier = 1 + Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.GlobalRewardMultiplier);
			float surivalMultipier = 0f;
			if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival) {
				surivalMultipier = GlobalSettings.SurvivalModeRewardMultiplier(GlobalGameController.Instance.currentSurvivalModeTier);
			}
			reward.amount = Mathf.FloorToInt(reward.amount * (totalMultiplier + surivalMultipier));
		}
		return reward;
	}

    #region Video/Button pressed methods
	
	/// <summary>
	/// These four flags feed the analytics calls in Continue and giveUp: whether each video button
	/// was pressed, and whether its ad finished.
	/// </summary>
	private bool revive_pressedVideoButton = false;
	private bool revive_successfullyWatchedVideo = false;
	
	private bool loot_pressedVideoButton = false;
	private bool loot_successfullyWatchedVideo = false;

	/// <summary>
	/// Hides the win button while the ad runs. On a win, ShowWinButtonLater shows a loading panel
	/// and brings the win button back after 10 real seconds; the callback also brings it back.
	/// </summary>
	public void OnDoubleLootClicked() {
		winButton.SetActive(false);
		ShowOptions options = new ShowOptions();
		options.resultCallback = DoubleLootCallback;
		StartCoroutine(Singleton<UnityAdManager>.Instance.showSimpleAd(options));
		doubleLootButton.SetActive(false);
		loot_pressedVideoButton = true;

		if(!GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.doubleloot) {
			GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.doubleloot = true;
		}

		if(gameResult == BattleController.Result.win) {
			StartCoroutine(ShowWinButtonLater(10f));
		}
		
	}

	/// <summary>
	/// Waits in real time, so it is unaffected by time scale.
	/// </summary>
	IEnumerator ShowWinButtonLater(float seconds){
		Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);
		yield return new WaitForSecondsRealtime(seconds);
		Singleton<PlayFabManager>.Instance.hideLoadingPanel();
		winButton.SetActive(true);
	}

	/// <summary>
	/// A failed or skipped ad shows a message and offers the button again. A finished ad sends the
	/// video message and starts doubling. After any outcome the win button returns on wins.
	/// </summary>
	private void DoubleLootCallback(ShowResult result) {
		switch(result) {
			case ShowResult.Failed: {
					Singleton<UIGlobalCanvas>.Instance.ShowLog<UIBattleResultPage>(Singleton<TextDatabase>.Instance.uielementData.error_video, this, false, false, false, false, true, null, "confirm");
					doubleLootButton.SetActive(true);
					break;
				}
			case ShowResult.Skipped: {
					Singleton<UIGlobalCanvas>.Instance.ShowLog<UIBattleResultPage>(Singleton<TextDatabase>.Instance.uielementData.skip_video, this, false, false, false, false, true, null, "confirm");
					doubleLootButton.SetActive(true);
					break;
				}
			case ShowResult.Finished: {
					Singleton<CommunicationController>.Instance.VideoFinished();
					StartCoroutine(ShowDoubleLootCoroutine());
					loot_successfullyWatchedVideo = true;
					break;
				}
		}

		if(gameResult == BattleController.Result.win) {
			winButton.SetActive(true);
		}


	}


	/// <summary>
	/// Waits until the reward balls are done, then plays the doubling animation on gold, gems and
	/// xp potions one item at a time. After each item it waits 0.2 s worth of frames at the target
	/// frame rate; for example, 12 frames at 60.
	/// </summary>
	IEnumerator ShowDoubleLootCoroutine() {
		yield return new WaitUntil(() => isBallOpenFinished);

		UI_LootTemplate[] loots = lootPanel.GetComponentsInChildren<UI_LootTemplate>();

		foreach(UI_LootTemplate loot in loots) {
			if(loot.MyItem != null) {
				switch(loot.MyItem.Type) {
					case ItemType.gold:
					case ItemType.gems:
					case ItemType.xpPotion:
						loot.DoubleLootAnim();
						break;
				}


				for(int i = 0; i < 0.2f * Application.targetFrameRate; i++) {
					
					yield return null;
				}
			} else {
				// Loot templates without an item are skipped, with an error logged when UI logging
				// allows it.
				if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
					Debug.LogError("No item in " + loot);
			}
			

		}
	}
	#endregion
}
