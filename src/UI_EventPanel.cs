/*
 * Builds the event screen, with an upper strip holding a button for each active, unfinished
 * activity in the pool and a lower list showing the bonuses and reward tiers of the selected one.
 * showPanel clears the panel and runs initPanel, which creates the buttons; setSelected then
 * presses the first of them. That button's OnPressed calls eventButtonPressed through the canvas
 * overlay, which stores the activity in tempAct, restarts the countdown coroutine and rebuilds the
 * lower list. Each countdown tick rewrites the time texts, and reaching zero rebuilds the whole
 * panel. hidePanel clears the lists and hands zipped quest data to the title data upload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

public class UI_EventPanel : UI_Panel
{
    [Header("Texts")]
    public Text eventNameText;
    public TMPro.TextMeshProUGUI bannerText;
    public TMPro.TextMeshProUGUI subbannerText;
    public Text TimeText;
    public Text RuleText;
    public Text eventTimeText;
    public Text eventRuleText;
    public Text singleTextBox;
    public Text singleTextBox2;

    [Header("Transforms")]
    public Transform upperHorizontalContent;
    public Transform lowerVerticalContent;

    [Header("Prefabs")]
    public GameObject upperEventButtonPrefab;
    public GameObject lowerTieredRewardPrefab;
    public GameObject lowerBonusPanelPrefab;

    [Header("Other")]
    public GameObject leftArrow;
    public GameObject rightArrow;

    [Header("Other")]
    public List<globalMultiplierImage> gmList;
    public List<charAttrImage> caList;

    /// <summary>
    /// The activity whose details are shown. eventButtonPressed sets it and every countdown tick
    /// reads it, and a tick does nothing while it is null.
    /// </summary>
    private EventActivity tempAct;
    /// <summary>
    /// Handle of the running countdown, kept so that selecting another event stops the old one and
    /// only one coroutine writes the time text.
    /// </summary>
    private Coroutine activeTimeRemainingCoroutine;

    public override void showPanel()
    {
        base.showPanel();

        // Clearing before initPanel empties both lists and the name, time and rule texts, so
        // nothing from the previous visit stays while the new buttons are built.
        clearPanel();
        initPanel();
    }

    public override void hidePanel()
    {
        clearPanel();

        base.hidePanel();

        // Once the panel is closed, the quest basic and quest progress save data are zipped and
        // passed to the title data upload under the keys questBasic and questProgress.
        var psz = new PlayerSaveZipper();

        var titleData = new Dictionary<string, string>
        {
            {"questBasic", psz.ZipQuestBasicData()},
            {"questProgress", psz.ZipQuestProgressData()}
        };

        Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(titleData);
    }

    public void clearPanel()
    {
        //Text
        eventNameText.text = String.Empty;
        eventTimeText.text = String.Empty;
        eventRuleText.text = String.Empty;

        //Panels
        foreach (Transform child in upperHorizontalContent)
        {
            // Destroy only takes effect at the end of the frame, so these children still exist in
            // the hierarchy until then.
            Destroy(child.gameObject);
        }

        foreach (Transform child in lowerVerticalContent)
        {
            Destroy(child.gameObject);
        }
    }

    public void initPanel()
    {
        Singleton<ActivityPool>.Instance.updateActivities();

        //Text
        bannerText.text = Singleton<TextDatabase>.Instance.uielementData.ea_events;
        subbannerText.text = Singleton<TextDatabase>.Instance.uielementData.ea_rules;
        TimeText.text = Singleton<TextDatabase>.Instance.uielementData.ea_time;
        RuleText.text = Singleton<TextDatabase>.Instance.uielementData.ea_info;

        eventNameText.text = String.Empty;
        singleTextBox.text = String.Empty;
        singleTextBox2.text = String.Empty;

        //Panels
        foreach (Transform child in upperHorizontalContent)
        {
            Destroy(child.gameObject);
        }
        // DetachChildren takes the doomed buttons out of the hierarchy at once, because Destroy
        // only removes them at the end of the frame; without it setSelected could press an old
        // button.
        upperHorizontalContent.DetachChildren();

        foreach (var evAct in Singleton<ActivityPool>.Instance.activities)
        {
            // Only activities that are active and not complete get a button, in the pool's order,
            // so the first qualifying activity is the one setSelected presses.
            if (evAct.isEventActive && !evAct.isComplete())
            {
                var EventButton = Instantiate(upperEventButtonPrefab, transform.position, Quaternion.identity);
                EventButton.transform.SetParent(upperHorizontalContent);
                // SetParent keeps world space by default, which can change the local scale under a
                // scaled canvas, so the scale is reset to one.
                EventButton.transform.localScale = Vector3.one;

                EventButton.GetComponent<UI_EventPanel_Button>().eventID = evAct.eventID;
                EventButton.GetComponent<UI_EventPanel_Button>().myImage.sprite = Singleton<GlobalGameController>.Instance.GetIcon(evAct.iconPath);
                // eventID is assigned only after Instantiate, when the button's OnEnable has
                // already run and skipped its dot update, so the dot is filled here once the ID is
                // known.
                EventButton.GetComponent<UI_EventPanel_Button>().updateDot();
            }
        }

        // The check uses the pool's count, not the buttons; if every activity was filtered out,
        // setSelected finds no button and nothing is selected.
        if (Singleton<ActivityPool>.Instance.activities.Count > 0)
        {
            setSelected();
        }

        // The old buttons were detached above, so childCount counts only the buttons made here.
        if (upperHorizontalContent.childCount <= 0)
        {
            singleTextBox.text = String.Format("<color=white>{0}</color>", Singleton<TextDatabase>.Instance.uielementData.ea_allComplete);
        }
    }

    public void setSelected()
    {
        // Only the first child carrying a UI_EventPanel_Button is pressed; the flag makes later
        // buttons skip, and children without the component are passed over.
        var shouldAlreadyBeSelected = false;
        foreach (Transform child in upperHorizontalContent.transform)
        {
            if (child.GetComponent<UI_EventPanel_Button>() != null)
            {
                if (!shouldAlreadyBeSelected)
                {
                    child.GetComponent<UI_EventPanel_Button>().OnPressed();
                    shouldAlreadyBeSelected = true;
                }
            }
        }
    }

    public void updateTimeRemainingText(float secondsRemaining)
    {
        if (tempAct == null)
            return;

        if (tempAct.displayTimeRemaining)
        {
            // Picks the largest unit that fits and rounds down: under 60 the float is passed as
            // is, 150 gives 2 minutes, 5000 gives 1 hour (1.39 floored) and 90000 gives 1 day.
            if (secondsRemaining < 60)
            {
                eventTimeText.text = String.Format(Singleton<TextDatabase>.Instance.uielementData.ea_secLeft, secondsRemaining);
            }
            else if (secondsRemaining < 3600)
            {
                eventTimeText.text = String.Format(Singleton<TextDatabase>.Instance.uielementData.ea_minLeft, Mathf.FloorToInt(secondsRemaining / 60));
            }
            else if (secondsRemaining < 86400)
            {
                eventTimeText.text = String.Format(Singleton<TextDatabase>.Instance.uielementData.ea_hourLeft, Mathf.FloorToInt(secondsRemaining / 3600));
            }
            else if (secondsRemaining < 31536000000f)
            {
                eventTimeText.text = String.Format(Singleton<TextDatabase>.Instance.uielementData.ea_dayLeft, Mathf.FloorToInt(secondsRemaining / 86400));
            }
            else
            {
                // The no-limit text replaces the count once the value reaches the last threshold.
                eventTimeText.text = Singleton<TextDatabase>.Instance.uielementData.ea_noLimit;
            }
        }
        else
        {
            // Without a countdown, a 1 in any weekday flag marks a weekly event; otherwise the
            // start and end dates are shown as a range.
            if (tempAct.Mo == 1 || tempAct.Tu == 1 || tempAct.We == 1 || tempAct.Th == 1 || tempAct.Fr == 1 || tempAct.Sa == 1 || tempAct.Su == 1)
            {
                eventTimeText.text = Singleton<TextDatabase>.Instance.uielementData.ea_weeklyEvent;
            }
            else
            {
                eventTimeText.text = String.Format("{0} - {1}", tempAct.startDate.getDateAsFormatMonthDayHour(), tempAct.endDate.getDateAsFormatMonthDayHour());
            }
        }

        // Rebuilt on every tick so this copy of the time text stays in step with eventTimeText.
        singleTextBox2.text = string.Format("\n{0}\n{1}", eventTimeText.text, eventRuleText.text);
    }

    /// <summary>
    /// Counts down in one-second steps and refreshes the text after each; startTime 2.5 shows 2.5,
    /// 1.5, 0.5 and -0.5, then stops because the value is no longer above zero. WaitForSeconds uses
    /// scaled time, so a zero time scale halts the count.
    /// </summary>
    private IEnumerator timeRemainingCoroutine(float startTime)
    {
        var timer = startTime;
        updateTimeRemainingText(timer);

        while (timer > 0)
        {
            yield return new WaitForSeconds(1);
            timer--;

            updateTimeRemainingText(timer);
        }

        //Timer expired, let's re-init the panel
        initPanel();
    }

    /// <summary>
    /// Looks up the first pool activity with this eventID, restarts the countdown from its
    /// remaining time and rebuilds the lower list from its sub-activities.
    /// </summary>
    public void eventButtonPressed(string id)
    {
        tempAct = Singleton<ActivityPool>.Instance.activities.Find(act => act.eventID == id);
        if (activeTimeRemainingCoroutine != null)
            StopCoroutine(activeTimeRemainingCoroutine);
        activeTimeRemainingCoroutine = StartCoroutine(timeRemainingCoroutine(tempAct.timeRemaining()));

        eventNameText.text = tempAct.getName(Singleton<TextDatabase>.Instance.currentLanguage);
        eventRuleText.text = tempAct.getDesc(Singleton<TextDatabase>.Instance.currentLanguage);

        foreach (Transform child in lowerVerticalContent)
        {
            Destroy(child.gameObject);
        }
        // Detaching matters here because shouldCreateTAR inspects these children; panels of the
        // previous event, still alive until the frame ends, would otherwise be taken for this
        // event's panels.
        lowerVerticalContent.DetachChildren();

        foreach (var act in tempAct.activities)
        {
            // Each bonus text gets a row with the sprite at the same position in bonusSprite();
            // sListArr keeps the two lists in step, so the sprite list needs at least as many
            // entries as the text list.
            if (act is Activity_PassiveBonus)
            {
                var spriteList = (act as Activity_PassiveBonus).bonusSprite();
                var sListArr = 0;
                foreach (var bonusText in (act as Activity_PassiveBonus).bonusList())
                {
                    var BonusPanelItem = Instantiate(lowerBonusPanelPrefab, transform.position, Quaternion.identity);
                    BonusPanelItem.transform.SetParent(lowerVerticalContent);
                    BonusPanelItem.transform.localScale = Vector3.one;

                    BonusPanelItem.GetComponent<UI_EventPanel_BonusItem>().imageItem.sprite = spriteList[sListArr];
                    BonusPanelItem.GetComponent<UI_EventPanel_BonusItem>().textItem.text = bonusText;

                    sListArr++;
                }
            }

            if (act is Activity_PlayerAction)
            {
                // trarCount is the tier's index in myRewards; shouldCreateTAR and init match it
                // against ClaimedRewards.
                var trarCount = 0;

                // Progress-tracking types refresh their progress here, before the tiers below are
                // built and compared against currentAmount.
                if (act is Activity_Progress)
                {
                    (act as Activity_Progress).updateProgress();
                }

                if (act is Activity_SkillOwnership)
                {
                    (act as Activity_SkillOwnership).updateProgress();
                }

                if (act is Activity_Quest)
                {
                    (act as Activity_Quest).updateProgress();
                }

                if (act is Activity_Collection_Costume)
                {
                    (act as Activity_Collection_Costume).updateProgress();
                }

                // Only the hero-level and leaderboard progress types change this flag, and they
                // reassign it on each tier, so one hidden tier does not hide the next; every other
                // action type gets a panel for each tier.
                var shouldCreatePanel = true;
                foreach (var tar in (act as Activity_PlayerAction).myRewards)
                {
                    if (act is Activity_Progress)
                    {
                        if ((act as Activity_Progress).myType == Activity_Progress.progressType.specificHeroLevel ||
                            (act as Activity_Progress).myType == Activity_Progress.progressType.eventLeaderboard)
                        {
                            shouldCreatePanel = shouldCreateTAR(trarCount, tar, act as Activity_Progress);
                        }
                    }

                    if (shouldCreatePanel)
                    {
                        // Panels are appended in tier order, which is the order shouldCreateTAR
                        // relies on when it looks at the last child.
                        var TieredRewardPanelItem = Instantiate(lowerTieredRewardPrefab, transform.position, Quaternion.identity);
                        TieredRewardPanelItem.transform.SetParent(lowerVerticalContent);
                        TieredRewardPanelItem.transform.localScale = Vector3.one;

                        TieredRewardPanelItem.GetComponent<UI_EventPanel_TieredRewardPanel>().init(trarCount, tar, act as Activity_PlayerAction);
                    }

                    trarCount++;
                }
            }
        }

        // The name line is followed by the time and rule labels, while singleTextBox2 leaves its
        // first line empty so its second and third lines carry the matching values.
        singleTextBox.text = string.Format("<color=white>{0}</color>\n{1}\n{2}", eventNameText.text, TimeText.text, RuleText.text);
        singleTextBox2.text = string.Format("\n{0}\n{1}", eventTimeText.text, eventRuleText.text);
    }

    //Goodness me, this is a heckin' long method and requires a lot of explanation.  We are going to create new TARs
    //when we have special cases.  NOTE***: This will have to change when special cases come around.  Currently, the
    //only special cases are that we need new panels for Hero events, where we need a new panel appear for each hero
    public bool shouldCreateTAR(int index, tieredActivityReward tar, Activity_Progress apa)
    {
        // A claimed tier never gets a panel.
        if (apa.ClaimedRewards.Contains(index))
            return false;

        // Example: hero param0 3, tiers needing 10, 20 and 30, currentAmount 15, nothing claimed.
        // Tier 0 is reached and falls through to true; tier 1 is unmet, but the last panel (10) is
        // reached, so true; tier 2 is unmet, the last panel (20) is not reached, and the hero loop
        // finds a panel for 3, so false.
        if (tar.neededAmount > apa.currentAmount || apa.ClaimedRewards.Contains(index))
        {
            //Unity has panels, HoopLa
            if (lowerVerticalContent.childCount > 0)
            {
                //NOTE -- Identical to the else case if below, except this works on the previous one instead of any of them
                var last = lowerVerticalContent.GetChild(lowerVerticalContent.childCount - 1);
                // An unmet tier is shown right after a reached one: if the last panel belongs to
                // progress with the same param0 and either its tier is reached or its sibling
                // position is in ClaimedRewards, this tier gets a panel.
                var lastTParaScript = last.GetComponent<UI_EventPanel_TieredRewardPanel>();
                if (lastTParaScript != null)
                {
                    if (lastTParaScript.myAPA is Activity_Progress)
                    {
                        var lastProg = lastTParaScript.myAPA as Activity_Progress;
                        if (lastProg.param0 == apa.param0)
                        {
                            if ((lastTParaScript.myTAR.neededAmount <= apa.currentAmount ||
                                 (apa.ClaimedRewards.Contains(last.GetSiblingIndex()))
                                ))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            //This is the super special case that happens when we have heros!
            if (apa.myType == Activity_Progress.progressType.specificHeroLevel)
            {
                // For hero-level progress, any existing panel with the same param0 blocks this
                // unmet tier. eventLeaderboard progress skips this loop, so its unclaimed tiers
                // always return true.
                foreach (Transform child in lowerVerticalContent)
                {
                    var child_script = child.GetComponent<UI_EventPanel_TieredRewardPanel>();
                    if (child_script != null)
                    {
                        var childProg = child_script.myAPA as Activity_Progress;
                        if (childProg != null && apa != null && childProg.param0 != null && apa.param0 != null &&
                            childProg.param0 == apa.param0)
                        {
                            //Please don't add another panel.
                            return false;
                        }
                    }
                }
            }

            //JK, we can create this one.
            return true;
        }

        //If we didn't pass the above case, than we still need the panel for some other reason...
        return true;
    }


    //Currently not used for events
    public Sprite getSprite(globalMultiplier multiplier)
    {
        // Returns the sprite of the first gmList entry whose multiplier matches.
        return gmList.Find(mult => mult.myMultiplier == multiplier).mySprite;
    }

    public Sprite getSprite(CharacterAttributeName charAttrName)
    {
        // Same lookup over caList, keyed by attribute name.
        return caList.Find(cai => cai.myAttr == charAttrName).mySprite;
    }

    /// <summary>
    /// Serializable so that Unity shows and stores these enum-to-sprite pairs in the inspector
    /// lists gmList and caList.
    /// </summary>
    [Serializable]
    public class globalMultiplierImage
    {
        public globalMultiplier myMultiplier;
        public Sprite mySprite;
    }

    [Serializable]
    public class charAttrImage
    {
        public CharacterAttributeName myAttr;
        public Sprite mySprite;
    }
}
