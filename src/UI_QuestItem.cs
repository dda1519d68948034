/*
 * Drives one row of the quest list. setItem fills the texts, progress bar and claim/skip buttons,
 * and spawns reward entries one per frame. updateQuest repaints the same widgets when QuestPool
 * raises onQuestUpdated for this row's quest ID. Claiming hands the ID to QuestPool, refreshes the
 * notice dots, creates the reward items, then shrinks the row before telling the quest panel and
 * hiding it. Resetting an unfinished quest is paid either with gems through PlayFabManager or with
 * a finished rewarded ad, and both paths use up one refresh, swap in a new quest and reload the
 * panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Advertisements;

public class UI_QuestItem : MonoBehaviour
{
    public Text questNameText;
    public Text questDescriptionText;
    public Text questProgressText;
    public GameObject claimButton;

    public GameObject refreshButton;
    public GameObject videoButton;
    public GameObject skipButton;
    public TextMeshProUGUI refreshHint;

    public Image progressBarImage;
    /// <summary>
    /// Set by setItem; compared against event IDs and passed to QuestPool on claim and reset.
    /// </summary>
    private string questID;
    private Quest myQuest;

    /// <summary>
    /// Kept so that event-driven repaints still show the skip button for resettable quests.
    /// </summary>
    private bool isResettable;
    /// <summary>
    /// Blocks a second gem purchase while a subtraction result is still outstanding;
    /// subtractCallback clears it whether the purchase succeeded or not.
    /// </summary>
    private bool gemResetPending;

    public GameObject rewardPrefab;
    public Transform rewardPanel;

    public Color inProgressColor;
    public Color completeColor;


    /// <summary>
    /// Every subscribed row receives every event, so only the row whose stored ID matches repaints,
    /// using the quest and resettable flag stored by setItem.
    /// </summary>
    public void questUpdated(string id) {
        if (questID == id) {
            updateQuest(myQuest, isResettable);
        }
    }

    /// <summary>
    /// Repaints from the stored quest without waiting for an event; setItem must have run first,
    /// because myQuest is read here.
    /// </summary>
    public void forceUpdate() {
        updateQuest(myQuest, isResettable);
    }

    /// <summary>
    /// Subscribes while active. On enable, only two kinds of daily quest repaint at once: xppotion
    /// research quests and UseGacha counter quests. Other kinds wait for the next event.
    /// </summary>
    private void OnEnable()
    {

        QuestPool.onQuestUpdated += questUpdated;

        if(myQuest != null) {
            if(myQuest.questType == Quest.QuestType.dailyQuest) {
                if (myQuest is researchQuest && (myQuest as researchQuest).myResearchType == researchQuest.researchType.xppotion) {
                    this.questUpdated(myQuest.questID);
                }
                if (myQuest is SimpleCounterQuest && (myQuest as SimpleCounterQuest).myCountType == SimpleCounterQuest.countType.UseGacha) {
                    this.questUpdated(myQuest.questID);
                }
            }
        }
        
    }
    /// <summary>
    /// Pairs with the subscription in OnEnable, so hidden rows stop receiving quest events.
    /// </summary>
    void OnDisable()
    {

        QuestPool.onQuestUpdated -= questUpdated;
    }

    void Awake()
    {
        // With ads turned off, the refresh button moves into the video button's slot and the video
        // button is hidden.
        if (!Singleton<GlobalGameController>.Instance.enableAds)
        {
            refreshButton.GetComponent<RectTransform>().anchoredPosition = videoButton.GetComponent<RectTransform>().anchoredPosition;
            videoButton.SetActive(false);
        }
    }


    /// <summary>
    /// Unlike setItem, this leaves the name, description, reward panel and refresh/video button
    /// visibility alone and only repaints progress, the colour and the claim/skip state.
    /// </summary>
    public void updateQuest(Quest quest, bool resettable) {
        questProgressText.text = quest.getProgress();
        progressBarImage.fillAmount = quest.getProgressValue();

        // The colour switches only at a full bar: a value of 0.99 keeps inProgressColor, while 1
        // or more gets completeColor.
        if (quest.getProgressValue() >= 1)
        {
            progressBarImage.color = completeColor;
        }
        else
        {
            progressBarImage.color = inProgressColor;
        }
       
            

        // Skip and hint are hidden first and shown again only for unfinished resettable quests, so
        // a quest that has just completed loses them.
        skipButton.SetActive(false);
        refreshHint.enabled = false;

        if(quest.getQuestState() == Quest.QuestState.complete) {
            claimButton.SetActive(true);
            
        } else {
            claimButton.SetActive(false);
            
            if (resettable) {
                skipButton.SetActive(true);

                refreshHint.enabled = true;
                UpdateResetTimeUI();
            }
        }

        //Disable if ad is still loading in the background.
        if (Singleton<GlobalGameController>.Instance.enableAds) {
            
            // While ads are on but not ready, the video button is made non-interactable and
            // greyed, and gets a not-ready tooltip; the tooltip component is added if missing.
            if (!Singleton<UnityAdManager>.Instance.IsReady) {
                videoButton.GetComponent<Button>().interactable = false;
                foreach (var view in videoButton.GetComponentsInChildren<UIToggleImageGreyScale>()) {
                    view.SetGreyScale(1);
                }

                UI_TooltipHandler hande = videoButton.GetComponent<UI_TooltipHandler>();
                if (hande == null) { hande = videoButton.AddComponent<UI_TooltipHandler>(); }
                hande.tooltipText = Singleton<TextDatabase>.Instance.uielementData.error_video_notReady;
            }
        }
    }

    /// <summary>
    /// Binds this row to a quest and must run before forceUpdate, questUpdated or claim. It also
    /// hides the refresh and video buttons, which updateQuest never shows again.
    /// </summary>
    public void setItem(Quest quest, bool resettable) {
        myQuest = quest;
        isResettable = resettable;

        questNameText.text = quest.questName;
        questDescriptionText.text = quest.questDescription;
        questProgressText.text = quest.getProgress();

        progressBarImage.fillAmount = quest.getProgressValue();

        if (quest.getProgressValue() >= 1) {
            progressBarImage.color = completeColor;
        }
        else {
            progressBarImage.color = inProgressColor;
        }

        // Stored before any event can arrive, so questUpdated can match this row.
        questID = quest.questID;
        skipButton.SetActive(false);
        refreshButton.SetActive(false);
        videoButton.SetActive(false);
        refreshHint.enabled = false;

        if (quest.getQuestState() == Quest.QuestState.complete) {
            claimButton.SetActive(true);
        } else {
            claimButton.SetActive(false);
            
            if (resettable)  {
                skipButton.SetActive(true);

                refreshHint.enabled = true;
                UpdateResetTimeUI();
            }
        }

        // Reward entries appear over the next frames, not immediately.
        StartCoroutine(fillRewardPanel(quest));

        //Disable if ad is still loading in the background.
        if (Singleton<GlobalGameController>.Instance.enableAds) {
            
            if (!Singleton<UnityAdManager>.Instance.IsReady)
            {
                videoButton.GetComponent<Button>().interactable = false;
                foreach (var view in videoButton.GetComponentsInChildren<UIToggleImageGreyScale>())
                {
                    view.SetGreyScale(1);
                }

                UI_TooltipHandler hande = videoButton.GetComponent<UI_TooltipHandler>();
                if (hande == null) { hande = videoButton.AddComponent<UI_TooltipHandler>(); }
                hande.tooltipText = Singleton<TextDatabase>.Instance.uielementData.error_video_notReady;
            }
        }
    }

    /// <summary>
    /// Claims through QuestPool first, so the notice-dot counts read below already include this
    /// claim.
    /// </summary>
    public void claim() {

        //Claim the quest score to the user.
        Singleton<QuestPool>.Instance.claimQuest(questID);

        //Only if the score panel exists.
        if (SingleInstance<MapCanvas>.Instance.QuestPanel.QuestScorePanel != null) {
            // The handler subscribed here has an empty body.
            PlayFabManager.onAddLocalCurrencyCallback += PlayFabManager_onAddLocalCurrencyCallback;
        }

        //Hide the claim button.
        claimButton.SetActive(false);

        //Update the Dot.
        SingleInstance<MapCanvas>.Instance.UIArkPanel.questNoticeDot.setDot(Singleton<QuestPool>.Instance.hasCompletedQuest, Singleton<QuestPool>.Instance.completedQuestNum);
        // Each dot gets both a flag and a count from QuestPool, one pair per quest category.
        SingleInstance<MapCanvas>.Instance.UIArkPanel.missionNoticeDot.setDot(Singleton<QuestPool>.Instance.hasCompletedMissions, Singleton<QuestPool>.Instance.completedMissionNum);
        SingleInstance<MapCanvas>.Instance.UIArkPanel.achievementNoticeDot.setDot(Singleton<QuestPool>.Instance.hasCompletedAchievements, Singleton<QuestPool>.Instance.completedAchievementNum);
        SingleInstance<MapCanvas>.Instance.UIArkPanel.dailyNoticeDot.setDot(Singleton<QuestPool>.Instance.hasCompletedDailies, Singleton<QuestPool>.Instance.completedDailyNum);

        //Create the Items. Only Works based on the current quest item being claimed in the UI.
        foreach (Transform child in rewardPanel) {
            // Every child of the reward panel must carry UI_LootTemplate, and only this row's
            // rewards are created.
            child.GetComponent<UI_LootTemplate>().createItems();
        }



        //Close the window
        StartCoroutine(closeQuestItem());
    }

    void PlayFabManager_onAddLocalCurrencyCallback()
    {
        
    }

    /// <summary>
    /// Hides the row's contents, then shrinks its height from 400 and its y scale toward 0 at two
    /// units per second. At 60 fps each frame removes about 0.033, so the shrink takes about 30
    /// frames, or half a second.
    /// </summary>
    private IEnumerator closeQuestItem() {
        questNameText.gameObject.SetActive(false);
        questDescriptionText.gameObject.SetActive(false);
        questProgressText.gameObject.SetActive(false);
        claimButton.gameObject.SetActive(false);

        progressBarImage.gameObject.SetActive(false);
        rewardPanel.gameObject.SetActive(false);

        float yScale = 1;

        // The loop ends on the first frame where yScale reaches 0 or below, so the last applied
        // scale can be slightly negative.
        while (yScale > 0) {
            yScale -= Time.deltaTime * 2;

            GetComponent<LayoutElement>().preferredHeight = 400 * yScale;
            this.transform.localScale = new Vector3(1, yScale, 1);

            yield return null;
        }
        
        // The sibling index is read before deactivation, while the row is still in the layout.
        SingleInstance<MapCanvas>.Instance.QuestPanel.questWasClaimed(questID, this.transform.GetSiblingIndex());
        this.gameObject.SetActive(false);
    }


    /// <summary>
    /// Clears old entries, then builds one entry for each reward except questScore rewards,
    /// yielding a frame after every reward, including skipped ones.
    /// </summary>
    public IEnumerator fillRewardPanel(Quest quest) {

        foreach (Transform child in rewardPanel.transform) {
            // Destroy takes effect at the end of the frame, so old children still exist during
            // this loop.
            Destroy(child.gameObject);
        }

        foreach (Reward reward in quest.questReward.rewardList) {

            if(reward.myRewardType != ItemType.questScore) {
                GameObject go = Instantiate(rewardPrefab, this.transform.position, this.transform.rotation);
                go.transform.SetParent(rewardPanel.transform);
                // SetParent keeps world scale by default, so the scale is reset to one under the
                // panel.
                go.transform.localScale = Vector3.one;

                go.GetComponent<UI_LootTemplate>().setItem(reward);
            }
            yield return null;
        }
    }

    public void onSkipButtonPressed() { // Called by Button Press.

        // Opens the reset panel and passes it this row.
        SingleInstance<UI_CanvasOverlay>.Instance.QuestResetPanel.Show();

        SingleInstance<UI_CanvasOverlay>.Instance.QuestResetPanel.init(this);
    }

    /// <summary>
    /// Returns quietly when no refreshes are left, when gems are below QUEST_REFRESH_COST, or when
    /// a purchase is already pending. Otherwise it subscribes subtractCallback, then requests the
    /// subtraction, and the result arrives there.
    /// </summary>
    public void onGemReset() { // Called by button at the window

        if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.refreshMissionTimesLeft <= 0) { //Not Enough Resets.
           return;
        }

        if (!gemResetPending && Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems] >= GlobalSettings.QUEST_REFRESH_COST) { //Proceed to reset.
            gemResetPending = true;
            PlayFabManager.onSubtractCurrencyCallback += subtractCallback;
            Singleton<PlayFabManager>.Instance.subtractCurrency("GM", GlobalSettings.QUEST_REFRESH_COST, true);
        }
    }

    /// <summary>
    /// The ad is shown through a coroutine, and its outcome arrives in unityAdCallback.
    /// </summary>
    public void onVideoResetButtonPressed() { // Called By Button. 
        var options = new ShowOptions { resultCallback = unityAdCallback };
        StartCoroutine( Singleton<UnityAdManager>.Instance.showSimpleAd(options));
    }
    /// <summary>
    /// Acts as if an ad finished, without showing one.
    /// </summary>
    private void OnFakeVideoPressed()
    {//For Testing Purpose.
        unityAdCallback(ShowResult.Finished);
    }
    /// <summary>
    /// Finished has the same effect as a successful gem reset, plus an analytics event. Skipped and
    /// Failed only record analytics and show a message, so the refresh count is left as it is.
    /// </summary>
    private void unityAdCallback(ShowResult result) {
        switch (result) {
            case ShowResult.Finished:
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.refreshMissionTimesLeft -= 1;

                Singleton<QuestPool>.Instance.discardAndGetNewMission(myQuest.questType, questID);
                SingleInstance<MapCanvas>.Instance.QuestPanel.loadMissions();
                SingleInstance<UI_CanvasOverlay>.Instance.QuestResetPanel.Close();
                AnalyticsManager.otherVideoEvent("MissionReset", true);

                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM)) {
                    Debug.Log("Video Completed. User Rewarded");
                }
                break;
            case ShowResult.Skipped:
                AnalyticsManager.otherVideoEvent("MissionReset", false);
                Singleton<UIGlobalCanvas>.Instance.ShowLog<UI_QuestItem>(Singleton<TextDatabase>.Instance.uielementData.skip_video, this);
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM)) {
                    Debug.Log("Video was Skipped.");
                }
                break;
            case ShowResult.Failed:
                AnalyticsManager.otherVideoEvent("MissionReset", false);

                Singleton<UIGlobalCanvas>.Instance.ShowLog<UI_QuestItem>(Singleton<TextDatabase>.Instance.uielementData.error_video, this);

                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM)) {
                    Debug.Log("Video failed to show");
                }
                break;
        }
    }

    /// <summary>
    /// On success, uses up one refresh, swaps this quest for a new one of the same type, reloads
    /// the missions and closes the reset panel. Unsubscribing and clearing the pending flag run in
    /// every case, so a failed purchase can be retried.
    /// </summary>
    private void subtractCallback(string code, int amount, bool successful) {
        
        if (successful) {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.refreshMissionTimesLeft -= 1;

            Singleton<QuestPool>.Instance.discardAndGetNewMission(myQuest.questType, questID);
            SingleInstance<MapCanvas>.Instance.QuestPanel.loadMissions();
            SingleInstance<UI_CanvasOverlay>.Instance.QuestResetPanel.Close();
        }

        PlayFabManager.onSubtractCurrencyCallback -= subtractCallback;
        gemResetPending = false;
    }

    /// <summary>
    /// Clears the hint text, and turns the reset controls off once no refreshes remain, whether the
    /// count is 0 or below.
    /// </summary>
    private void UpdateResetTimeUI() {
        var left = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.refreshMissionTimesLeft;
        if(refreshHint != null) {
            refreshHint.text = string.Empty;
        }

        if(left <= 0) {
            DeactivateReset();
        }
    }

    /// <summary>
    /// Checks the count again, so it has no effect while refreshes remain.
    /// </summary>
    private void DeactivateReset()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.refreshMissionTimesLeft <= 0) {


            refreshButton.GetComponent<Button>().interactable = false;
            skipButton.GetComponent<Button>().interactable = false;

            if (Singleton<GlobalGameController>.Instance.enableAds) {
                videoButton.GetComponent<Button>().interactable = false;
            }

            // Greys every toggle image under the skip button's parent, which includes its sibling
            // buttons as well as the skip button.
            foreach (var view in skipButton.transform.parent.GetComponentsInChildren<UIToggleImageGreyScale>()) {
                view.SetGreyScale(1);
            }
        }
    }
}
