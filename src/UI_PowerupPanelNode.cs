using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ZombieRollerz;

/// <summary>
/// One node in the power-up tier list, drawing the stones needed, the progress fill and the upgrade
/// button for a single tier of one power-up genre.
/// </summary>
public class UI_PowerupPanelNode : MonoBehaviour
{
    [Header("Stone Details")]
    public GameObject UI_StonePanel;
    public Image stoneImage;
    public TextMeshProUGUI stoneCost;

    [Header("NodeObjects")]
    public GameObject NodeActiveLarge;
    public GameObject NodeInactiveLarge;
    public Image NodeInactiveLargeFill;
    public GameObject NodeActiveSmall;
    public GameObject NodeInactiveSmall;
    public Image NodeInactiveSmallFill;

    [Header("Animation")]
    public GameObject fillBarBG;
    public Image fillBar;
    public float timeToFill;

    [Header("Other")]
    public Image powerupImage;
    public TextMeshProUGUI nodeTier;
    public TextMeshProUGUI currentStoneCount;
    public Text powerupDescription;
    public Button upgradeButton;
    public TextMeshProUGUI upgradeButtonText;
    public UISpritePop spritePop;

    private Image nodeProgressBar;
    private PowerupMetaData myPMD;
    private PowerUp.Attributes myPAD;
    /// <summary>
    /// A static event, so every enabled node hears it when any node upgrades, and each one decides
    /// from its own tier whether to redraw.
    /// </summary>
    public static event OnNodeUpgraded onNodeUpgraded;

    public delegate void OnNodeUpgraded();

    public void OnEnable()
    {
        onNodeUpgraded += OnNodeWasUpgraded;
    }

    public void OnDisable()
    {
        onNodeUpgraded -= OnNodeWasUpgraded;
    }

    /// <summary>
    /// Tier is 1-based, while PowerupMetaData.tier counts completed upgrades, so node N is the next
    /// one to buy when myPMD.tier equals N - 1.
    /// </summary>
    public int tier = 1;

    /// <summary>
    /// Clears all toggles associated with powerups.
    /// </summary>
    public void disableAll()
    {
        foreach(Transform child in transform)
        {
            // Children holding a UISpritePop stay active, because the pop effect is played
            // straight after the node is cleared and redrawn.
            if(child.GetComponent<UISpritePop>() == null)
            {
                child.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Used to set the stone requirements for all inactive nodes.
    /// </summary>
    /// <param name="t">tier</param>
    /// <param name="pmd">PowerupMetaData</param>
    /// <param name="pad">PowerUp.Attributes</param>
    public void setNode(int t, PowerupMetaData pmd, PowerUp.Attributes pad)
    {
        // The fields are stored before branching, because the setters below read myPMD, myPAD and
        // tier, not the arguments.
        tier = t;
        myPMD = pmd;
        myPAD = pad;

        //set the non-activeNode
        if(t == 1)
        {
            setStartingTierNode();
        }
        else if(myPMD.tier + 1 > tier)
        {
            // Reached when myPMD.tier is at least t, so every tier up to the saved tier is drawn
            // as completed.
            setCompletedTierNode(tier);
        }
        else
        {
            setIncompleteTiernode(tier);
        }
    }

    /// <summary>
    /// Used to set the stone requirements for all inactive nodes.
    /// </summary>
    /// <param name="t">tier</param>
    /// <param name="pmd">PowerupMetaData</param>
    /// <param name="pad">PowerUp.Attributes</param>
    public void setIncompleteNode(int t, PowerupMetaData pmd, PowerUp.Attributes pad)
    {
        setNode(t, pmd, pad);

        // Both fills are zeroed after setNode, because setIncompleteTiernode may have set them
        // from the stone ratio.
        NodeInactiveLargeFill.fillAmount = 0f;
        NodeInactiveSmallFill.fillAmount = 0f;
    }

    /// <summary>
    /// Initializes the starting tier powerup node.
    /// </summary>
    public void setStartingTierNode()
    {
        //activate the active node
        NodeActiveLarge.SetActive(true);

        //activate the powerup image
        powerupImage.gameObject.SetActive(true);

        //activate the powerup description
        powerupDescription.gameObject.SetActive(true);

        //set the powerup image
        powerupImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.puGenreImageList.Find((pi) => pi.genre == myPAD.genre).nonButtonImage;

        //set the powerup description
        powerupDescription.text = Singleton<TextDatabase>.Instance.uielementDict["p_" + myPAD.genre.ToString() + "_d"];

        //fix the size of the powerup
        GetComponent<LayoutElement>().preferredHeight = 450f;
    }

    /// <summary>
    /// Initializes any node that fits and is highlighted
    /// </summary>
    /// <param name="ttier">Tier to check</param>
    public void setCompletedTierNode(int ttier)
    {
        NodeActiveSmall.SetActive(true);
        NodeInactiveSmall.SetActive(false);

        fillBarBG.gameObject.SetActive(true);
        fillBar.gameObject.SetActive(true);

        fillBar.fillAmount = 1f;

        nodeTier.gameObject.SetActive(true);
        nodeTier.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.specificlevel, ttier);
        nodeTier.alignment = TextAlignmentOptions.Center;
    }

    /// <summary>
    /// Initializes any node that does not fit the node tier that is currently being viewed
    /// </summary>
    /// <param name="ttier">Tier to check</param>
    public void setIncompleteTiernode(int ttier)
    {
        NodeInactiveSmall.SetActive(true);
        NodeActiveSmall.SetActive(false);

        nodeTier.gameObject.SetActive(true);
        nodeTier.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.specificlevel, ttier);

        fillBarBG.gameObject.SetActive(true);
        fillBar.gameObject.SetActive(true);
        currentStoneCount.gameObject.SetActive(true);

        // The stone index is zero-based, so this node's tier minus one is used, for example tier 3
        // uses stone index 2.
        PowerupStone stone = PowerupStone.getStone(myPMD.genre, tier - 1);
        int currentStonesDesired = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(stone.ItemId);
        int totalStonesNeeded = PowerupStone.totalStonesNeededToNextLevel(ttier - 1);
        // Shows stones owned against stones needed, for example 4 owned and 10 needed gives
        // "4/10".
        currentStoneCount.text = string.Format("{0}/{1}", currentStonesDesired, totalStonesNeeded);

        // Only the next tier to buy shows a partial fill and the upgrade option. Later tiers show
        // an empty fill and the stone panel.
        if(myPMD.tier == (ttier - 1))
        {
            //fill the active node fill amount
            NodeInactiveLargeFill.fillAmount = ((float)currentStonesDesired / (float)totalStonesNeeded);
            NodeInactiveSmallFill.fillAmount = NodeInactiveLargeFill.fillAmount;

            //fill the regular bar
            fillBar.fillAmount = 1f;

            //fill the smallNode
            NodeInactiveSmallFill.fillAmount = ((float)currentStonesDesired / (float)totalStonesNeeded);

            if(currentStonesDesired < totalStonesNeeded)
            {
                UI_StonePanel.gameObject.SetActive(true);
                if(stone != null)
                {
                    //get item that matches stoneid no.
                    stoneImage.sprite = Singleton<ItemPool>.Instance.items.Find((ZombieRollerz.Item item) => item.ItemId == stone.ItemId).GetIconSprite();
                }
                // The label shows the stones owned, not the stones still missing.
                stoneCost.text = currentStonesDesired.ToString();
            }
            else
            {
                //enable upgrade button
                upgradeButton.gameObject.SetActive(true);
            }
        }
        else
        {
            //fill the active node fill amount
            NodeInactiveLargeFill.fillAmount = 0f;
            NodeInactiveSmallFill.fillAmount = NodeInactiveLargeFill.fillAmount;
            
            //fill the regular bar
            fillBar.fillAmount = 0f;

            //activate stone requirements
            UI_StonePanel.gameObject.SetActive(true);

            if (stone != null)
            {
                //get item that matches stoneid no.
                stoneImage.sprite = Singleton<ItemPool>.Instance.items.Find((ZombieRollerz.Item item) => item.ItemId == stone.ItemId).GetIconSprite();
            }
            stoneCost.text = currentStonesDesired.ToString();
        }
    }

    public IEnumerator fillBarCoroutine()
    {
        float time = 0;

        // The fill steps by frame time, so the bar fills over about timeToFill seconds whatever
        // the frame rate. The final value is then forced to exactly 1.
        while (time < timeToFill)
        {
            time += Time.deltaTime;
            fillBar.fillAmount = time / timeToFill;
            yield return null;
        }

        fillBar.fillAmount = 1f;
        spritePop.Pop();
        // The node is redrawn from the current save once the animation ends.
        setNode(tier, myPMD, myPAD);
    }

    public void updateProgressBar()
    {
        if (tier - myPMD.tier < 1)
        {
            setProgressBarCompleted();
        }

        PowerupStone stone = PowerupStone.getStone(myPMD.genre, tier - 1);
        int currentStonesDesired = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(stone.ItemId);
        // These values are not read below. The fill uses investment against investmentNeeded.
        int totalStonesNeeded = myPAD.investmentNeeded - myPMD.investment;

        if (tier - 1 == myPMD.tier)
        {
            // Investment is divided by investmentNeeded, for example 30 of 120 gives a 0.25 fill.
            setProgressBarInProgress((float)myPMD.investment / (float)myPAD.investmentNeeded);
        }
        else if (tier - 1 < myPMD.tier)
        {
            setProgressBarCompleted();
        }
        else
        {
            setProgressBarInProgress(0f);
        }
    }

    /// <summary>
    /// nodeProgressBar is only ever checked for null here, so while it has no value both
    /// progress-bar setters do nothing.
    /// </summary>
    public void setProgressBarInProgress(float fillAmount)
    {
        if (nodeProgressBar != null)
        {
            nodeProgressBar.fillAmount = fillAmount;
        }
    }

    public void setProgressBarCompleted()
    {
        if (nodeProgressBar != null)
        {
            nodeProgressBar.fillAmount = 1f;
        }
    }

    /// <summary>
    /// Handles the use of a stone as a PowerUp resource. Then it saves.
    /// </summary>
    public void OnNodePressed()
    {
        //make sure the node is for the powerupgenre
        //make sure the node fits the current tier
        //make sure the player has the correct amount of stones
        if (tier - 1 == myPMD.tier && tier - 1 <= Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.POWERUP_MAX_TIER)
        {
            //tier - 1 because the nodes are indexed x1
            PowerupStone stone = PowerupStone.getStone(myPMD.genre, tier - 1);

            if(stone == null && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
            {
                Debug.LogErrorFormat("Failed to find power up stone: genre:{0} tier:{1}", myPMD.genre.ToString(), tier - 1);
            }

            int currentStonesDesired = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(stone.ItemId);

            // The cost is looked up by the saved tier, which matches tier - 1 because of the check
            // above.
            int totalStonesNeeded = PowerupStone.totalStonesNeededToNextLevel(myPMD.tier);

            if (currentStonesDesired >= totalStonesNeeded)
            {
                //remove the items from inventory
                Singleton<GlobalGameController>.Instance.CurrentPlayer.RemoveItem(stone.ItemId, totalStonesNeeded);

                // The stones are removed before the tier rises, and nothing changes at all if the
                // player is short.
                myPMD.tier++;
            }

            //call the upgrade panel to update
            onNodeUpgraded?.Invoke();

            //save the upgrades
            Singleton<QuestPool>.Instance.advanceResearchQuests(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.totalPowerUpUpgrades, researchQuest.researchType.powerup);
            string playerUpgrades = JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData);
            // The whole upgrade save is serialized to JSON and uploaded under the single key
            // "upgrades".
            Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(new Dictionary<string, string>(1) { { "upgrades", playerUpgrades } });
        }
    }

    public void OnNodeWasUpgraded()
    {
        // This is true for the node that was just bought, because myPMD.tier has already been
        // incremented, and it is redrawn as completed.
        if((tier - 1) == myPMD.tier - 1)
        {
            //clear the nodes and reset them with the new upgrade
            disableAll();
            setNode(tier, myPMD, myPAD);
            spritePop.Pop();
        }
        else if((tier - 1) == myPMD.tier)
        {
            //animate the fill bar and reset the node
            StartCoroutine(fillBarCoroutine());

            disableAll();
            setIncompleteNode(tier, myPMD, myPAD);
        }
    }

    public void OnPowerupStoneHelpButtonPressed()
    {
        // Finds the stone item for this genre at zero-based index tier - 1, the same stone this
        // node asks for.
        Item itemToDisplay = Singleton<ItemPool>.Instance.items.Find((itm) => itm is PowerupStone && ((PowerupStone)itm).genre == myPMD.genre && ((PowerupStone)itm).tier == (tier - 1));
        SingleInstance<UI_CanvasOverlay>.Instance.helpWindowPanel.Init(itemToDisplay);
    }
}
