/*
 * Builds the scrolling quest list for one of three tabs (dailies, achievements, missions) from the
 * QuestPool singleton, creating item prefabs under questsPanelTransform. Each tab's load method
 * stops this component's coroutines and starts a tab coroutine. That coroutine clears the panel,
 * sets the claim-all buttons and hands loadCoroutine an ordered list with complete quests ahead of
 * in-progress ones. loadCoroutine creates items one per frame and holds back while a panel
 * transition runs or the user has not scrolled near the end. It keeps the not-yet-shown quests in
 * pauseList so reloadPanel can resume a build that was cut off. Claims come back through
 * questWasClaimed and claimAllCallback, which rebuild or extend the list and recheck the claim-all
 * buttons.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UI_QuestPanel : MonoBehaviour 
{
    /// <summary>
    /// Selects which tab is shown; reloadPanel, checkClaimAll and claimAll each dispatch on it.
    /// </summary>
    public enum currentPanel { dailyP, achievementP, missionP };

    /// <summary>
    /// Scroll content; loadCoroutine compares its height and local y position with the viewport to
    /// decide when more items may be created.
    /// </summary>
    public RectTransform rectTrans;
    public RectTransform viewportTrans;
    public VerticalLayoutGroup VertLayGroup;

    UI_QuestScorePanel questScorePanel;
    public UI_QuestScorePanel QuestScorePanel
    {
        get { return questScorePanel; }
    }

    public Transform questsPanelTransform;
    public GameObject questItemPrefab;
    public GameObject eliteItemPrefab;
    public GameObject dailyScorePrefab;
    public GameObject missionCounterPrefab;
    public GameObject missionTimerPrefab;
    public GameObject moreQuestsPrefab;
    public GameObject claimAllButton;
    public GameObject claimAllButtonGreyed;

    /// <summary>
    /// Set by each tab coroutine as it starts, so it names the tab being built even before its
    /// items exist.
    /// </summary>
    public currentPanel myPanel;

    public Image topPanelDailyButton;
    public Image topPanelAchievementButton;
    public Image topPanelMissionButton;

    public Sprite TabOn;
    public Sprite TabOff;

    public Image BGImage;

    public GameObject moreQuestsReference;
    public Text moreQuestsTextReference;

    /// <summary>
    /// While true, loadCoroutine waits before creating its next item; reloadPanel and each
    /// loadCoroutine start reset it to false.
    /// </summary>
    public bool pause;
    /// <summary>
    /// Copy of the list handed to loadCoroutine, with each quest removed just before its item is
    /// attempted, so after an interruption it holds only the quests not yet tried.
    /// </summary>
    List<Quest> pauseList;

    /// <summary>
    /// Set true for the whole of a loadCoroutine run and cleared only at its end, so it stays true
    /// when the run is stopped early.
    /// </summary>
    public bool didNotFinishLoading;

    // Set when a loadCoroutine run starts; cleared when it finishes or the panel is disabled.
    bool loaderRunning;

    /// <summary>
    /// When empty, every quest that passes the other checks gets an item; when it has entries, only
    /// quests whose questID is listed do.
    /// </summary>
    public List<string> tutorialIDS; 

    #region Unity Delegate Methods

    /// <summary>
    /// Picks the starting tab with achievements over missions over dailies, because the later check
    /// overwrites the earlier one; with both completed missions and completed achievements the
    /// result is achievementP.
    /// </summary>
    public void loadPanel () 
    {
        myPanel = currentPanel.dailyP;
        if (Singleton<QuestPool>.Instance.hasCompletedMissions)
        {
            myPanel = currentPanel.missionP;
        }
        if (Singleton<QuestPool>.Instance.hasCompletedAchievements)
        {
            myPanel = currentPanel.achievementP;
        }
        reloadPanel();
	}

    /// <summary>
    /// Keeps reloadPanel from being subscribed to onDailiesResetted twice; loadDailies clears it
    /// after subscribing, while the other tabs and OnDisable unsubscribe and set it again.
    /// </summary>
    bool shouldAddListener = true;

    /// <summary>
    /// Clearing loaderRunning while leaving didNotFinishLoading and pauseList untouched lets the
    /// next reloadPanel resume an unfinished build instead of starting over.
    /// </summary>
    void OnDisable()
    {
        QuestPool.onDailiesResetted -= reloadPanel;
        shouldAddListener = true;
        loaderRunning = false;
    }

    #endregion

    /// <summary>
    /// Pushes the current hero count, unique power-up count and total power-up upgrades into the
    /// collect and research quests first, so items built below show up-to-date progress.
    /// </summary>
    public void reloadPanel()
    {
        Singleton<QuestPool>.Instance.advanceCollectQuests(collectQuest.collectType.heroes, GlobalGameController.Instance.CurrentPlayer.currentSave.heroData.heros.Count);
        Singleton<QuestPool>.Instance.advanceCollectQuests(collectQuest.collectType.powerups, GlobalGameController.Instance.CurrentPlayer.currentSave.upData.UniquePowerupCount);
        Singleton<QuestPool>.Instance.advanceResearchQuests(GlobalGameController.Instance.CurrentPlayer.currentSave.upData.totalPowerUpUpgrades, researchQuest.researchType.powerup);

        // On the daily tab, items already in the list refresh their own display before any rebuild
        // starts.
        if (myPanel == currentPanel.dailyP)
        {
            foreach (Transform child in questsPanelTransform)
            {
                if (child.GetComponent<UI_QuestItem>() != null)
                {
                    child.GetComponent<UI_QuestItem>().forceUpdate();
                }
            }
        }

        
        
        pause = false;
        // A run still in progress is replaced by a fresh build of the tab.
        if (loaderRunning)
            didNotFinishLoading = false;
        // Resumes only when the last build was cut off, no build is running now and quests remain;
        // this path does not clear the panel, so existing items stay and loadCoroutine counts
        // them.
        if (didNotFinishLoading && pauseList != null && pauseList.Count > 0)
        {
            if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
                Debug.Log("<color=red>[Quest Panel]</color> Quest Panel didn't finish loading last time, continue where we left off.");

            // pauseList is passed in directly, but loadCoroutine replaces pauseList with a copy
            // before enumerating, so its removals never touch the list being iterated.
            StartCoroutine(loadCoroutine(pauseList));
        }
        else if (myPanel == currentPanel.dailyP)
        {
            loadDailies();
        }
        else if (myPanel == currentPanel.achievementP)
        {
            loadAchievements();
        }
        else if (myPanel == currentPanel.missionP)
        {
            loadMissions();
        }

    }

    /// <summary>
    /// Mission claims rebuild the whole tab. Achievement claims add items, at the claimed item's
    /// sibling position, for in-progress or complete achievements that list the claimed ID as a
    /// prerequisite. createQuestItem still requires all of an achievement's prerequisites to be
    /// claimed, so one with another unclaimed prerequisite gets no item. Daily claims only recheck
    /// the claim-all buttons.
    /// </summary>
    public void questWasClaimed(string qID, int siblingIndex)
    {
        Quest qCheck = Singleton<QuestPool>.Instance.getQuestWithID(qID);

        if (qCheck.questType == Quest.QuestType.missionQuest || qCheck.questType == Quest.QuestType.eliteMissionQuest)
        {
            reloadPanel();
        }
        else if (qCheck.questType == Quest.QuestType.achievementQuest)
        { 
            //lets make more panels if necessary
            List<Quest> allAchievementsInPanel = Singleton<QuestPool>.Instance.quests.FindAll(que => que.questType == Quest.QuestType.achievementQuest && (que.getQuestState() == Quest.QuestState.inprogress || que.getQuestState() == Quest.QuestState.complete));

            foreach (Quest q in allAchievementsInPanel)
            {
                if (q.questPreReqs.Contains(qID))
                {
                    createQuestItem(q, siblingIndex);
                }
            }
        }
        checkClaimAll();
    }

    /// <summary>
    /// Only resets the three tab sprites; callers then switch on the tab they are loading.
    /// </summary>
    public void turnTabsOff()
    {
        topPanelAchievementButton.GetComponent<Image>().sprite = TabOff;
        topPanelDailyButton.GetComponent<Image>().sprite = TabOff;
        topPanelMissionButton.GetComponent<Image>().sprite = TabOff;
    }

    /*
     * DAILIES!
     * */

    public void loadDailies()
    {
        if (shouldAddListener)
        {
            QuestPool.onDailiesResetted += reloadPanel;
            shouldAddListener = false;
        }

        // Clears the PlayFabManager flag asking for a daily panel reset, since the daily tab is
        // rebuilt right here.
        Singleton<PlayFabManager>.Instance.shouldResetDailyQuestPanel = false;

        // Stops any build already running on this component, including a loadCoroutine, so two
        // builds never add items to the same list.
        StopAllCoroutines();

        if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
            Debug.LogFormat("<color=red>[Quest Panel]</color> Load Dailies");

        StartCoroutine(loadDailiesCoroutine());
    }

    /// <summary>
    /// When daily quests are not yet unlocked, no items are made and the quests sub-panel shows its
    /// lock overlay with the daily lock text. Otherwise the score panel goes first, then complete
    /// and then in-progress daily quests.
    /// </summary>
    public IEnumerator loadDailiesCoroutine()
    {
        turnTabsOff();
        topPanelDailyButton.GetComponent<Image>().sprite = TabOn;
        myPanel = currentPanel.dailyP;
        clearPanel();

        if (Singleton<QuestPool>.Instance.hasCompletedDailies)
        {
            setClaimAllActive();
        }
        else
        {
            setClaimAllInactive();
        }

        //create dailyScore
        if (GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.unlockedDailyQuest)
        {
            GameObject dailyScoreObject = Instantiate(dailyScorePrefab, this.transform.position, this.transform.rotation);
            dailyScoreObject.transform.SetParent(questsPanelTransform);
            dailyScoreObject.transform.localScale = Vector3.one;
            questScorePanel = dailyScoreObject.GetComponent<UI_QuestScorePanel>();

            questScorePanel.init(GlobalGameController.Instance.CurrentPlayer.bank[ItemType.dailyScore]);

            //set all quests to inprogress in the dailyPool
            List<Quest> tempQuestList = Singleton<QuestPool>.Instance.quests.FindAll(q => q.questType == Quest.QuestType.dailyQuest && (q.getQuestState() == Quest.QuestState.available || q.getQuestState() == Quest.QuestState.unknown));

            // Promoting available and unknown dailies before the lists are gathered puts them in
            // the in-progress query below.
            foreach (Quest q in tempQuestList)
            {
                q.setQuestState (Quest.QuestState.inprogress);
            }

            //create the panels
            List<Quest> completeList = new List<Quest>(Singleton<QuestPool>.Instance.getAllQuestsWith(Quest.QuestType.dailyQuest, Quest.QuestState.complete));
            // concatenateQuestList appends to completeList in place, so complete quests come first
            // and claimable items sit at the top.
            completeList = concatenateQuestList(completeList, Singleton<QuestPool>.Instance.getAllQuestsWith(Quest.QuestType.dailyQuest, Quest.QuestState.inprogress));

            // Waiting for the whole build means the lock overlay is hidden only after every item
            // has been created.
            yield return StartCoroutine(loadCoroutine(completeList));

            UI_ArkSubPanel tempPanel = MapCanvas.Instance.ArkPanelsHandler.getPanel(UI_ArkSubPanel.typeOfPanel.quests);
            tempPanel.lockObject.SetActive(false);
        }
        else
        {
            UI_ArkSubPanel tempPanel = MapCanvas.Instance.ArkPanelsHandler.getPanel(UI_ArkSubPanel.typeOfPanel.quests);
            tempPanel.lockObject.SetActive(true);
            tempPanel.lockedText.text = TextDatabase.Instance.uielementData.daily_lock_d;
        }
    }

    /*
     * ACHIEVEMENTS!
     * */

    public void loadAchievements()
    {
        //Remove the Daily Cycle listener
        QuestPool.onDailiesResetted -= reloadPanel;
        shouldAddListener = true;

        if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
            Debug.LogFormat("<color=red>[Quest Panel]</color> Load Achievements");

        StopAllCoroutines();
        StartCoroutine(loadAchievementsCoroutine());
    }

    /// <summary>
    /// Achievements have no unlock gate, so this tab always hides the lock overlay.
    /// </summary>
    public IEnumerator loadAchievementsCoroutine()
    {
        turnTabsOff();

        topPanelAchievementButton.GetComponent<Image>().sprite = TabOn;

        myPanel = currentPanel.achievementP;
        clearPanel();

        if (Singleton<QuestPool>.Instance.hasCompletedAchievements)
        {
            setClaimAllActive();
        }
        else
        {
            setClaimAllInactive();
        }

        UI_ArkSubPanel tempPanel = MapCanvas.Instance.ArkPanelsHandler.getPanel(UI_ArkSubPanel.typeOfPanel.quests);
        tempPanel.lockObject.SetActive(false);

        //create the panels
        List<Quest> completeList = new List<Quest>(Singleton<QuestPool>.Instance.getAllQuestsWith(Quest.QuestType.achievementQuest, Quest.QuestState.complete));
        completeList = concatenateQuestList(completeList, Singleton<QuestPool>.Instance.getAllQuestsWith(Quest.QuestType.achievementQuest, Quest.QuestState.inprogress));
        yield return StartCoroutine(loadCoroutine(completeList));
    }

    /*
     * MISSIONS!
     * */

    public void loadMissions()
    {
        //Remove the Daily Cycle listener
        QuestPool.onDailiesResetted -= reloadPanel;
		shouldAddListener = true;
        
        Debug.LogFormat("<color=red>[Quest Panel]</color> Load Missions");

        StopAllCoroutines();
        StartCoroutine(loadMissionsCoroutine());
    }

    /// <summary>
    /// When missions are locked, only the lock overlay and text are shown. Otherwise a counter is
    /// placed first, then quest items in the order complete elite, complete normal, in-progress
    /// elite, in-progress normal. A timer item for each stored mission timer follows them.
    /// </summary>
    public IEnumerator loadMissionsCoroutine()
    {
        turnTabsOff();

        topPanelMissionButton.GetComponent<Image>().sprite = TabOn;

        myPanel = currentPanel.missionP;
        clearPanel();

        if (Singleton<QuestPool>.Instance.hasCompletedMissions)
        {
            setClaimAllActive();
        }
        else
        {
            setClaimAllInactive();
        }

        //create the mission counter
        if (GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.unlockedMission)
        {
            GameObject tempUI = Instantiate(missionCounterPrefab, this.transform.position, this.transform.rotation);
            tempUI.transform.SetParent(questsPanelTransform);
            tempUI.transform.localScale = Vector3.one;
            // The counter shows missions still needed for an elite mission; for example, with 10
            // needed and 7 completed it shows 3.
            tempUI.GetComponentInChildren<Text>().text = string.Format(TextDatabase.Instance.uielementData.missionRemainsForEliteMission, (Singleton<QuestPool>.Instance.numNeededForEliteMissionQuest - GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionsCompleted)); 

            // Refreshes the stored mission timers before the loop below reads missionTimers.
            Singleton<QuestPool>.Instance.updateMissionTimers();

            //create the panels
            List<Quest> completeList = new List<Quest>(Singleton<QuestPool>.Instance.getAllQuestsWith(Quest.QuestType.eliteMissionQuest, Quest.QuestState.complete));
            completeList = concatenateQuestList(completeList, Singleton<QuestPool>.Instance.getAllQuestsWith(Quest.QuestType.missionQuest, Quest.QuestState.complete));
            completeList = concatenateQuestList(completeList, Singleton<QuestPool>.Instance.getAllQuestsWith(Quest.QuestType.eliteMissionQuest, Quest.QuestState.inprogress));
            completeList = concatenateQuestList(completeList, Singleton<QuestPool>.Instance.getAllQuestsWith(Quest.QuestType.missionQuest, Quest.QuestState.inprogress));
            yield return StartCoroutine(loadCoroutine(completeList));

            // Timer items are appended after the quest build finishes, one per frame.
            for (int i = 0; i < GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionTimers.Count; i++)
            {
                tempUI = Instantiate(missionTimerPrefab, this.transform.position, this.transform.rotation);
                tempUI.transform.SetParent(questsPanelTransform);
                tempUI.transform.localScale = Vector3.one;
                tempUI.GetComponent<UI_MissionTimerItem>().initMissionTimerItem(GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionTimers[i].storedTime, GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.missionTimers[i].timerDuration); 
                yield return null;
            }

            UI_ArkSubPanel tempPanel = MapCanvas.Instance.ArkPanelsHandler.getPanel(UI_ArkSubPanel.typeOfPanel.quests);
            tempPanel.lockObject.SetActive(false);
        }
        else
        {
            UI_ArkSubPanel tempPanel = MapCanvas.Instance.ArkPanelsHandler.getPanel(UI_ArkSubPanel.typeOfPanel.quests);
            tempPanel.lockObject.SetActive(true);
            tempPanel.lockedText.text = TextDatabase.Instance.uielementData.mission_lock_d;
        }
    }

    /// <summary>
    /// Appends to whatever the panel already holds; it neither clears the panel nor stops other
    /// coroutines.
    /// </summary>
    public void loadQuestsNoReset(List<Quest> questList)
    {   
        StartCoroutine(loadCoroutine(questList));
    }

	/// <summary>
	/// Creates items one per frame. It holds off while a panel transition runs (once 3 exist) or
	/// until the user scrolls close to the end (once the current allowance is reached). The
	/// allowance starts at 5 and grows by 5 each time the bottom comes near.
	/// </summary>
	public IEnumerator loadCoroutine(List<Quest> questList) 
    {
        pauseList = new List<Quest>(questList);
        loaderRunning = true;

        int itemsCreated = 0;

        int itemsAllowed = 5;

        // When resuming, every existing child counts as created, including the score panel or
        // counter, so the allowance applies to the list's total size.
        if (didNotFinishLoading)
        {
            itemsCreated = questsPanelTransform.childCount;
        }

        pause = false;
        didNotFinishLoading = true;

        // Adds a placeholder, or reuses the existing one, and keeps it last while items stream in;
        // it is destroyed once every quest has been processed.
        createMoreItem();

        foreach (Quest quest in questList)
        {
            // For example, with 12 quests and no transition, items 1 to 5 are made without
            // waiting, and the 6th waits until the scroll check below lifts the allowance to 10.
            while (
                (itemsCreated >= 3 && MapCanvas.Instance.UIArkPanel.inTransition) || 
                (itemsCreated >= itemsAllowed && 
                !MapCanvas.Instance.UIArkPanel.inTransition && 
                itemsCreated < questList.Count))
            {
                //slowly increase the number of items before quit.
                Rect contentRect = rectTrans.rect;
                // Content left below the view is height minus local y; with an 800 viewport,
                // padding 10 top and 10 bottom and spacing 5, it must drop under 400 + 25 × 1.25 =
                // 431.25.
                if ((contentRect.height - rectTrans.transform.localPosition.y) < viewportTrans.rect.height / 2 + (VertLayGroup.padding.top + VertLayGroup.padding.bottom + VertLayGroup.spacing) * 1.25f)
                {
                    if (itemsCreated >= itemsAllowed)
                    {
                        itemsAllowed += 5;
                    }
                }

                yield return null;
            }

            while (pause == true)
            {
                yield return null;
            }

            // Removal happens before the filter, so quests that createQuestItem rejects also leave
            // pauseList and are not retried on resume.
            pauseList.Remove(quest);

            // Rejected quests make no item and don't use up the allowance.
            if (createQuestItem(quest, -1))
            {
                itemsCreated++;
                setMoreQuestsSiblingIndex();
            }

			yield return null;
		}

        destroyMoreQuestsReference();

        didNotFinishLoading = false;
        loaderRunning = false;
	}

    /// <summary>
    /// Reuses an existing placeholder, so repeated calls never stack several of them.
    /// </summary>
    public void createMoreItem()
    {
        if (moreQuestsReference == null)
        {
            moreQuestsReference = Instantiate(moreQuestsPrefab, this.transform.position, this.transform.rotation);
            moreQuestsReference.transform.SetParent(questsPanelTransform);
            moreQuestsReference.transform.localScale = Vector3.one;
        }
        setMoreQuestsSiblingIndex();
    }

    public void destroyMoreQuestsReference()
    {
        if (moreQuestsReference != null)
        {
            Destroy(moreQuestsReference);
            moreQuestsReference = null;
        }
    }

    /// <summary>
    /// Called after each insertion so the placeholder stays the last child.
    /// </summary>
    public void setMoreQuestsSiblingIndex()
    {
        if (moreQuestsReference != null)
        {
            moreQuestsReference.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// Makes an item only for a quest that is not hidden, not claimed, has all prerequisites
    /// claimed and passes the tutorial filter. An index of -1 appends the item; 0 or more inserts
    /// it at that sibling position. Mission and elite mission quests call setItem with true, all
    /// others with false. The return value tells loadCoroutine whether to count the item.
    /// </summary>
    public bool createQuestItem(Quest quest, int index)
    {
        if (quest.isHiddenInQuestPanel == false && quest.getQuestState() != Quest.QuestState.claimed && quest.preReqsAreClaimed() == true)
        {
            if (tutorialIDS.Count == 0 || (tutorialIDS.Count > 0 && tutorialIDS.Contains(quest.questID)))
            {
                GameObject tempGObj;
                if (quest.questType == Quest.QuestType.eliteMissionQuest)
                {
                    tempGObj = Instantiate(eliteItemPrefab, this.transform.position, this.transform.rotation);
                }
                else
                {
                    tempGObj = Instantiate(questItemPrefab, this.transform.position, this.transform.rotation);
                }
                tempGObj.transform.SetParent(questsPanelTransform);
                if (index >= 0)
                    tempGObj.transform.SetSiblingIndex(index);
                tempGObj.transform.localScale = Vector3.one;
                setMoreQuestsSiblingIndex();
                if (quest.questType == Quest.QuestType.eliteMissionQuest || quest.questType == Quest.QuestType.missionQuest) 
                    tempGObj.GetComponent<UI_QuestItem>().setItem(quest, true);
                else 
                    tempGObj.GetComponent<UI_QuestItem>().setItem(quest, false);
                return true;
            }
        }
        return false;
    }

    public void loadQuests(List<Quest> questList)
    {
        // Clears the list and then appends the given quests.
        clearPanel();
        loadQuestsNoReset(questList);
    }

    /// <summary>
    /// Destroys every child, the placeholder included; a destroyed moreQuestsReference compares
    /// equal to null in Unity, so createMoreItem later makes a new one.
    /// </summary>
    public void clearPanel()
    {
        foreach (Transform child in questsPanelTransform)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Greys the button first, then re-enables it only if the current tab's quest type has
    /// completed quests.
    /// </summary>
    public void checkClaimAll()
    {
        setClaimAllInactive();

        if (myPanel == currentPanel.dailyP)
        {
            if (Singleton<QuestPool>.Instance.hasCompletedDailies)
            {
                setClaimAllActive();
            }
        }

        if (myPanel == currentPanel.achievementP)
        {
            if (Singleton<QuestPool>.Instance.hasCompletedAchievements)
            {
                setClaimAllActive();
            }
        }

        if (myPanel == currentPanel.missionP)
        {
            if (Singleton<QuestPool>.Instance.hasCompletedMissions)
            {
                setClaimAllActive();
            }
        }
    }

    public void setClaimAllActive()
    {
        claimAllButton.SetActive(true);
        claimAllButtonGreyed.SetActive(false);
    }

    public void setClaimAllInactive()
    {
        claimAllButton.SetActive(false);
        claimAllButtonGreyed.SetActive(true);
    }

    /// <summary>
    /// Subscribes before the request so the response reaches claimAllCallback; the mission tab
    /// claims both normal and elite mission quests.
    /// </summary>
    public void claimAll()
    {
        QuestPool.claimAllCallback += claimAllCallback;

        if (myPanel == currentPanel.dailyP)
        {
            Singleton<QuestPool>.Instance.claimAllClaimableQuests(Quest.QuestType.dailyQuest);
        }

        if (myPanel == currentPanel.achievementP)
        {
            Singleton<QuestPool>.Instance.claimAllClaimableQuests(Quest.QuestType.achievementQuest);
        }

        if (myPanel == currentPanel.missionP)
        {
            Singleton<QuestPool>.Instance.claimAllClaimableQuests(Quest.QuestType.missionQuest, Quest.QuestType.eliteMissionQuest);
        }
    }

    /// <summary>
    /// On success didNotFinishLoading is cleared so reloadPanel does a fresh build rather than a
    /// resume; the handler unsubscribes whether or not the claim worked, so each claimAll gets one
    /// response.
    /// </summary>
    public void claimAllCallback(bool successful)
    {
        if (successful)
        {
            didNotFinishLoading = false;
            reloadPanel();
        }

        QuestPool.claimAllCallback -= claimAllCallback;
    }

    // For now it only works with two, concenate is not recursive
    public List<Quest> concatenateQuestList(List<Quest> listA, List<Quest> listB)
    {
        // Adds listB's quests to the end of listA itself and returns listA; callers pass a new
        // list as listA so QuestPool's lists are not changed.
        foreach (Quest q in listB)
        {
            listA.Add(q);
        }

        return listA;
    }
}
