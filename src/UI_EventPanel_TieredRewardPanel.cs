/*
 * Displays one reward tier of a player-action activity: its reward items, title, conditions and
 * progress, and whether it is claimed, unmet or claimable. The event panel calls init with the
 * tier's index, which is the key looked up in the activity's ClaimedRewards. Claiming takes
 * concrete rewards from Reward.generateRandomRewards, records the index locally, saves, and passes
 * currency and item lists with zipped quest data to ActivityPool.serverClaimQuest. Calling the
 * static eventCallback makes every enabled panel rerun init with its stored tier, index and
 * activity.
 */
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

public class UI_EventPanel_TieredRewardPanel : MonoBehaviour
{
    public Transform rewardPanelTransform;
    public GameObject claimedAndUnavailableButton;
    public GameObject claimButton;
    public Image progressBarImage;
    public GameObject rewardPrefab;

    [Header("Texts")]
    public Text eventPanelTitleText;
    public Text progressText;
    public TMPro.TextMeshProUGUI claimedAndUnavailableText;
    public TMPro.TextMeshProUGUI claimButtonText;
    public Text conditionsText;

    public tieredActivityReward myTAR;
    public Activity_PlayerAction myAPA;
    /// <summary>
    /// Stays -1 until init runs; refreshPanel and serverClaim reuse the values that init stored.
    /// </summary>
    private int myIndex = -1;
    private int totalGold;
    private int totalGems;
    private List<combinedReward> combinedRewards;

    public static event OnEventTieredRewardPanelCallback onEventTieredRewardPanelCallback;

    public void OnEnable()
    {
        onEventTieredRewardPanelCallback += refreshPanel;
    }

    public void OnDisable()
    {
        onEventTieredRewardPanelCallback -= refreshPanel;
    }

    public void init(int index, tieredActivityReward tar, Activity_PlayerAction apa)
    {
        // Old reward icons are destroyed first because refreshPanel reruns init on the same panel.
        foreach (Transform child in rewardPanelTransform)
        {
            Destroy(child.gameObject);
        }

        foreach (var reward in tar.myRewards)
        {
            var TARRewardItem = Instantiate(rewardPrefab, transform.position, Quaternion.identity);
            TARRewardItem.transform.SetParent(rewardPanelTransform);
            TARRewardItem.transform.localScale = Vector3.one;

            TARRewardItem.GetComponent<UI_LootTemplate>().setItem(reward);
        }

        myIndex = index;
        myTAR = tar;
        myAPA = apa;

        // Claimed takes precedence. An unclaimed tier is unmet while neededAmount exceeds
        // currentAmount: needing 20 with 15 done shows the unavailable state, and 20 of 20 is
        // claimable.
        if (apa.ClaimedRewards.Contains(myIndex))
        {
            setClaimed();
        }
        else if (tar.neededAmount > apa.currentAmount || (apa.ClaimedRewards.Contains(myIndex)))
        {
            setUnclaimable();
        }
        else
        {
            setClaimable();
        }

        // Only the text is clamped: 25 done of 20 needed shows 20/20, while the fill amount below
        // uses the unclamped 25/20.
        var tempCurrAmount = apa.currentAmount;
        if (tempCurrAmount > tar.neededAmount)
            tempCurrAmount = tar.neededAmount;

        //Do a little formatting of loaded strings
        if (apa is Activity_Progress &&
            (apa as Activity_Progress).myType == Activity_Progress.progressType.specificHeroLevel)
        {
            var heroIndex = 0;
            // param0 holds the hero index as text, and an unparsable value falls back to hero 0.
            // The hero name, reduced by KeepAlphabeticalAndTransToLower, is the key into
            // uielementDict, and the title format receives it as {0} with the needed amount as
            // {1}.
            if (!int.TryParse((apa as Activity_Progress).param0, out heroIndex))
            {
                heroIndex = 0;
            }
            var heroTemplate = Singleton<HeroPool>.Instance.GetHeroTemplate(heroIndex);
            if (heroTemplate != null)
            {
                eventPanelTitleText.text = string.Format(apa.formatTitle(),
                    Singleton<TextDatabase>.Instance.uielementDict[CustomMethods.KeepAlphabeticalAndTransToLower(heroTemplate.Name)],
                    tar.neededAmount);
            }
            else
            {
                eventPanelTitleText.text = string.Empty;
            }
        }
        else
        {
            eventPanelTitleText.text = string.Format(apa.formatTitle(), tar.neededAmount);
        }

        conditionsText.text = string.Format(apa.formatTiers(), tar.neededAmount);
        progressText.text = string.Format("{0}/{1}", tempCurrAmount, tar.neededAmount);
        progressBarImage.fillAmount = ((float)apa.currentAmount / (float)tar.neededAmount);
    }

    public void setClaimed()
    {
        claimedAndUnavailableButton.SetActive(true);
        claimButton.SetActive(false);
        claimedAndUnavailableText.text = Singleton<TextDatabase>.Instance.uielementData.claimed;
    }

    public void setUnclaimable()
    {
        claimedAndUnavailableButton.SetActive(true);
        claimButton.SetActive(false);
        claimedAndUnavailableText.text = Singleton<TextDatabase>.Instance.uielementData.claim;
    }

    public void setClaimable()
    {
        claimedAndUnavailableButton.SetActive(false);
        claimButton.SetActive(true);
        claimButtonText.text = Singleton<TextDatabase>.Instance.uielementData.claim;
    }

    public void serverClaim()
    {
        // Create lists tha reflect item type -- The class structure requres it for the rewards at the server level.
        List<string> currencyCodeList = new List<string>();
        List<int> currencyAmountList = new List<int>();
        List<string> itemCodeList = new List<string>();
        List<int> itemAmountList = new List<int>();
        List<string> currencyNameList = new List<string>();

        combinedRewards = new List<combinedReward>();
        // The concrete rewards for this claim are fixed here by Reward.generateRandomRewards over
        // the tier's reward definitions, and the same list goes to serverClaimQuest.
        combinedRewards = Reward.generateRandomRewards(myTAR.myRewards);

        //Sort the rewards into the new lists
        foreach (var item in combinedRewards)
        {
            // Currencies and items go into parallel code and amount lists, so each amount sits at
            // its code's index; items are sent by the ItemId that ItemPool maps the reward to.
            if (item.myReward.isCurrency)
            {
                currencyCodeList.Add(Singleton<PlayFabManager>.Instance.CurrencyToCCode(item.myReward.myRewardType));
                currencyAmountList.Add(item.myReward.amount);
            }
            else
            {
                itemCodeList.Add(Singleton<ItemPool>.Instance.RewardToItem(item.myReward).ItemId);
                itemAmountList.Add(item.myReward.amount);
            }
        }

        //Update local data and save data -- We can do this, because we algo have server level validation
        myAPA.ClaimedRewards.Add(myIndex);
        Singleton<ActivityPool>.Instance.updateActivities();
        Singleton<ActivityPool>.Instance.savePlayerActivityData();

        //Update server save data
        var psz = new PlayerSaveZipper();
        // The quest data is zipped after the tier index was added and saved, so the copy sent to
        // serverClaimQuest already marks this tier as claimed.
        var questBasicZipped = psz.ZipQuestBasicData();

        Singleton<ActivityPool>.Instance.serverClaimQuest(currencyCodeList.ToArray(), currencyAmountList.ToArray(), itemCodeList.ToArray(), itemAmountList.ToArray(), questBasicZipped, myAPA, myIndex, combinedRewards);
    }

    /// <summary>
    /// Each enabled panel registered refreshPanel in OnEnable, so one call re-initialises every
    /// enabled tier panel, while disabled ones are not refreshed.
    /// </summary>
    public static void eventCallback()
    {
        if (onEventTieredRewardPanelCallback != null)
            onEventTieredRewardPanelCallback();
    }

    public delegate void OnEventTieredRewardPanelCallback();

    public void onPressed()
    {
        serverClaim();
    }

    public void refreshPanel()
    {
        init(myIndex, myTAR, myAPA);
    }
}
