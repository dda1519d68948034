/*
 * Daily-score bar that shows a reset countdown and reward markers placed along a track in
 * proportion to the score each one needs. The rewardList getter chooses a reward tier from the
 * player's finished zones, elite missions and hero badges, and sets the tier image as a side
 * effect. init builds the markers once and sets the bar fill. updatePanel later re-enables markers
 * whose score is reached, and Update rewrites the countdown at most once a second.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Text;

public class UI_QuestScorePanel : MonoBehaviour
{
    public Text resetText;
    /// <summary>
    /// Placeholders are the reset prefix text, then hours, minutes and seconds as two digits.
    /// </summary>
    public string resetTimeFormat = "{0} {1:D2}:{2:D2}:{3:D2}";
    string resetText_prefix;

    public Image dailyScoreProgressImage;
    public Image dScoreTicketImage;
    StringBuilder resetTimeStringBuilder;
    float lastUpdateResetTextTime;

    /// <summary>
    /// Recomputed on every read, so each access rescans level progress and heroes. The last entry
    /// of scalingRewardList whose three thresholds are all met wins, with index 0 when none are.
    /// For example, with 12 zones, 2 elite missions and 5 badges, an entry needing 10, 1 and 3
    /// qualifies but one needing 20 zones does not.
    /// </summary>
    public dailyScoreReward[] rewardList
    {
        get
        {
            int index = 0;

            int zonesFinished = GlobalGameController.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList.FindAll(lppd => lppd.st == LevelStatus.hasFinished && GlobalGameController.Instance.LevelMetaInfo.CountAsQuestProgress(lppd.id)).Count;
            // A level counts as an elite mission when its e value is above 0.
            int eliteMissionsFinished = GlobalGameController.Instance.CurrentPlayer.currentSave.mapData.mapLevelProgressList.FindAll(lppd => lppd.e > 0).Count;
            int heroBadges = 0;
            foreach (Hero h in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
            {
                heroBadges += h.FinishedSoloLevelAmount;
            }

            int tempIndex = 0;
            foreach (scalingDailyScore scalingDailyScore in scalingRewardList)
            {
                if (scalingDailyScore.normalCompleted <= zonesFinished && scalingDailyScore.eliteCompleted <= eliteMissionsFinished && scalingDailyScore.badgesObtained <= heroBadges)
                {
                    index = tempIndex;
                }
                tempIndex++;
            }

            TierImage.sprite = scalingRewardList[index].tierImage;

            return scalingRewardList[index].rewardList;
        }
    }

    public scalingDailyScore[] scalingRewardList;

    public GameObject dailyScoreItemPrefab;
    public Transform rewardPanel;

    public UICurrencyAmount uicurrencyAmount;

    float refreshTimer;

    int largestScoreNeeded;
    public Image TierImage;
    public UI_TooltipHandler questScoreToolTipHandler;
    public UI_TooltipHandler toolTipHandler;

    private void Awake()
    {
        resetTimeStringBuilder = new StringBuilder(30);

        toolTipHandler.tooltipText = TextDatabase.Instance.uielementData.questScoreDescription;
        questScoreToolTipHandler.tooltipText = TextDatabase.Instance.uielementData.completedailyquestsExtra;
    }

    /// <summary>
    /// refreshTimer is in seconds; for example, 3725 gives 1 hour, 2 minutes and 5 seconds, shown
    /// as 01:02:05 after the prefix.
    /// </summary>
    public void Update()
    {
        // refresh the remaining time for reset every 1 second
        if (Time.time - lastUpdateResetTextTime > 1f && PlayFabManager.Instance != null)
        {
            lastUpdateResetTextTime = Time.time;
            refreshTimer = PlayFabManager.Instance.refreshTimer;
            // The builder is emptied and refilled so the same buffer is reused every second.
            resetTimeStringBuilder.Remove(0, resetTimeStringBuilder.Length);
            resetTimeStringBuilder.AppendFormat(resetTimeFormat, TextDatabase.Instance.uielementData.resetin, (int)Mathf.Floor(refreshTimer / (3600)),
                    (int)Mathf.Floor((refreshTimer % 3600) / 60), (int)Mathf.Floor(refreshTimer % 3600 % 60));
            resetText.text = resetTimeStringBuilder.ToString();
        }
    }

    /// <summary>
    /// Computes the largest scoreNeeded first because every marker's position is scaled by it.
    /// Markers already claimed are destroyed, those whose score is reached are enabled and pulse,
    /// and the rest are disabled and greyed. Their references stay in rItemlist for updatePanel.
    /// </summary>
    public void init (int dailyScore)
    {
        uicurrencyAmount.initValue(dailyScore);

        foreach (dailyScoreReward dReward in rewardList)
        {
            if (dReward.scoreNeeded > largestScoreNeeded)
            {
                largestScoreNeeded = dReward.scoreNeeded;
            }
        }

        rItemlist = new UI_QuestScoreRewardItem[rewardList.Length];
        int index = 0;

        foreach (dailyScoreReward dReward in rewardList)
        {
            GameObject rewardObject = Instantiate(dailyScoreItemPrefab);
            rewardObject.transform.SetParent(rewardPanel, false);
            // The x position is the reward's share of the largest score times 1160, clamped to 100
            // to 1100; with a largest of 100, a reward needing 50 sits at 580 and one needing 5
            // sits at 100.
            rewardObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(Mathf.Clamp((float)dReward.scoreNeeded / (float)largestScoreNeeded * 1160f, 100, 1100), 0);
            UI_QuestScoreRewardItem rewardItem = rewardObject.GetComponent<UI_QuestScoreRewardItem>();
            Vector2 squarePosition = rewardItem.whiteSquare.GetComponent<RectTransform>().anchoredPosition;
            // When clamping moved the marker, its white square is shifted to stay on the true
            // spot: a share of 58 puts the square at 58, and a full share (1160) puts it at 1 ×
            // 1170 − 1110 = 60.
            if ((float)dReward.scoreNeeded / (float)largestScoreNeeded * 1160f < 100)
            {
                rewardItem.whiteSquare.GetComponent<RectTransform>().anchoredPosition = new Vector2((float)dReward.scoreNeeded / (float)largestScoreNeeded * 1160f, squarePosition.y);
            }
            if ((float)dReward.scoreNeeded / (float)largestScoreNeeded * 1160f > 1110)
            {
                rewardItem.whiteSquare.GetComponent<RectTransform>().anchoredPosition = new Vector2((float)dReward.scoreNeeded / (float)largestScoreNeeded * 1170f - 1110, squarePosition.y);
            }
            rewardItem.myImage.sprite = dReward.image;
            rewardItem.setReward(index, dReward.currencyType, dReward.amount, dReward.extraInfo);
            rItemlist[index] = rewardItem;

            if (GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.hasClaimedDailies.Contains(index))
            {
                rewardObject.GetComponent<Button>().interactable = false;
                // The destroyed marker stays in rItemlist, where Unity's null comparison treats it
                // as null; updatePanel checks for that.
                Destroy(rewardObject);
            }
            else
            {
                if (dailyScore >= dReward.scoreNeeded)
                {
                    rewardObject.GetComponent<Button>().interactable = true;
                    rewardItem.beginPulse();

                    rewardItem.amountReady.gameObject.SetActive(true);
                    rewardItem.amountGray.gameObject.SetActive(false);
                }
                else
                {
                    rewardObject.GetComponent<Button>().interactable = false;
                    rewardItem.myImage.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
                    rewardItem.amountReady.gameObject.SetActive(false);
                    rewardItem.amountGray.gameObject.SetActive(true);
                }
            }
            index++;
        }
        // The fill is the banked daily score over the largest threshold, so it reaches 1 when the
        // top reward becomes claimable.
        dailyScoreProgressImage.fillAmount = (float)GlobalGameController.Instance.CurrentPlayer.bank[ItemType.dailyScore] / (float)largestScoreNeeded;
    }

    UI_QuestScoreRewardItem[] rItemlist;

    /// <summary>
    /// Only enables markers, never disables or greys them, and reads the bank for each threshold
    /// while filling the bar from the amount argument instead.
    /// </summary>
    public void updatePanel(float amount)
    {
        int index = 0;
        foreach (dailyScoreReward dReward in rewardList)
        {
            if (GlobalGameController.Instance.CurrentPlayer.currentSave.questBasic.hasClaimedDailies.Contains(index))
            {
                if (rItemlist[index] != null)
                {
                    rItemlist[index].GetComponent<Button>().interactable = false;
                }
            } else {
                if (GlobalGameController.Instance.CurrentPlayer.bank[ItemType.dailyScore] >= dReward.scoreNeeded) {
                    rItemlist[index].GetComponent<Button>().interactable = true;
                    rItemlist[index].beginPulse();
                }
            }
            index++;
        }
        dailyScoreProgressImage.fillAmount = amount / largestScoreNeeded;
    }
}
