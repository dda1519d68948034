/*
 * Drives a popup that lists every level of one skill, in one of two modes. initPanel fills a plain
 * list with one item per level. initDustPanel does the same but puts a sub-panel in the current
 * level's slot; it fills that sub-panel with the current level, the superdust item and the cost of
 * the next level, and centres the list on it a frame later. Pressing upgrade sends a server
 * request; its callback bumps the shared mySMD level, rebuilds the dust view, notifies other
 * panels and listeners, and closes the popup. showPanel and hidePanel also push and pop this popup
 * on the panel controller's stack.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;
using ZombieRollerz;

public class UI_SkillDescriptionPanel : SingleInstance<UI_SkillDescriptionPanel>
{

    /// <summary>
    /// Raised after a successful upgrade with the skill id and the level it now has.
    /// </summary>
    public delegate void UI_SkillDescriptionUpgraded(string id, int level);
    public static event UI_SkillDescriptionUpgraded OnSkillUpgraded;

    public TextMeshProUGUI skillName;
    public GameObject background;
    public GameObject foreground;
    public Animator myAnimator;

    public Image superdustIcon;
    public TextMeshProUGUI superdustAmount;
    public UI_TooltipHandler topPanelSuperdustTooltip;

    [Header("Groups")]
    public GameObject normalGroup;
    public GameObject dustGroup;
    public GameObject lowerUpgradeSection;

    [Header("Panels")]
    public GameObject skillDescriptionItemPrefab;
    public Transform normalContentPanel;
    public Transform dustContentPanel;

    [Header("SubPanel")]
    public GameObject subPanelObject;
    public Text levelText;
    public Text descriptionText;
    public Image upgradeCostIcon;
    public TextMeshProUGUI upgradeCostText;
    public Transform levelDiamondGroup;
    public UISkillGodLevelIcon godLevelIcon;
    public UI_TooltipHandler subPanelTooltip;

    [Header("Upgrade")]
    public Button upgradeButton;
    public TextMeshProUGUI upgradeButtonText;


    /// <summary>
    /// The skill shown by the last init call; the upgrade path reads and increments it.
    /// </summary>
    private SkillMetaData mySMD;
    private Item currentSuperdustItem;
    /// <summary>
    /// Cost of the next level, fetched in initDustPanel and read by setButtons; a negative amount
    /// hides the upgrade section.
    /// </summary>
    private Reward currentExpectedCost;


    public void initPanel(SkillMetaData smd)
    {
        normalGroup.SetActive(true);
        dustGroup.SetActive(false);

        mySMD = smd;
        skillName.text = smd.DisplayName;
        if (subPanelObject != null)
        {
            subPanelObject.SetActive(false);
        }

        // The sub-panel can sit among these children, so it is skipped to keep it from being
        // destroyed with the item rows.
        foreach (Transform t in normalContentPanel)
        {
            if (t.gameObject != subPanelObject)
            {
                Destroy(t.gameObject);
            }
        }

        // Creates one row for each level from 1 to MaxLevel, in order.
        for (int i = 0; i < smd.MaxLevel; i++)
        {
            CreateItem(smd, i + 1, normalContentPanel);
        }
    }

    public void initDustPanel(SkillMetaData smd)
    {
        normalGroup.SetActive(false);
        dustGroup.SetActive(true);

        mySMD = smd;
        skillName.text = smd.DisplayName;


        if (subPanelObject != null)
        {
            subPanelObject.SetActive(true);


        }
        foreach (Transform t in dustContentPanel)
        {
            if (t.gameObject != subPanelObject)
            {
                Destroy(t.gameObject);
            }
        }
        for (int i = 0; i < smd.MaxLevel; i++)
        {
            // The current level gets no row; the sub-panel is moved to the end at that point
            // instead, so later rows follow it. For Level 3 and MaxLevel 5, the order is rows 1
            // and 2, the sub-panel, then rows 4 and 5.
            if (i != smd.Level - 1)
            {
                CreateItem(smd, i + 1, dustContentPanel);
            }
            else
            {
                subPanelObject.transform.SetAsLastSibling();
            }
        }
        // Centring is deferred because the sub-panel has no final position until the layout has
        // run.
        StartCoroutine(delayedCenter());

        // Uses the same 5-level split between diamonds and god-level icon as the item rows.
        if (smd.Level <= 5)
        {
            levelDiamondGroup.gameObject.SetActive(true);
            godLevelIcon.gameObject.SetActive(false);
            levelText.text = string.Format("{0} {1}", Singleton<TextDatabase>.Instance.uielementData.lv, smd.Level);
            setLevelDiamonds(smd.Level);
        }
        else
        {
            levelDiamondGroup.gameObject.SetActive(false);
            godLevelIcon.gameObject.SetActive(true);
            godLevelIcon.Init(smd.Element, smd.Level, false);
            levelText.text = string.Format("{0} {1}", Singleton<TextDatabase>.Instance.uielementData.skillGodLevelPrefix, Singleton<TextDatabase>.Instance.uielementDict["skillLevel" + smd.Level]);
        }



        descriptionText.text = SingleInstance<UI_SkillCardPanel>.Instance.skillDescriptionAttributeReplacer(SingleInstance<UI_SkillCardPanel>.Instance.skillDescriptionColorReplacer(smd.Description(smd.Level)));



        currentSuperdustItem = SuperdustLogic.GetSuperdustItemBySkill(smd);
        superdustIcon.sprite = currentSuperdustItem.GetIconSprite();

        topPanelSuperdustTooltip.tooltipText = subPanelTooltip.tooltipText = string.Format(Singleton<TextDatabase>.Instance.uielementData.t_superdustreq_d, currentSuperdustItem.GetDisplayName());
        superdustAmount.text = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(currentSuperdustItem.ItemId).ToString();

        // The cost type set here decides which balance and icon setButtons uses, so this must run
        // before setButtons.
        currentExpectedCost = Singleton<PlayFabManager>.Instance.GetSkillValueOfNextLevel(smd);

        upgradeCostText.text = currentExpectedCost.amount.ToString();

        setButtons();
    }

    IEnumerator delayedCenter()
    {
        // Wait until next frame at least so layout group has been applied
        yield return null;

        RectTransform rt = dustContentPanel.GetComponent<RectTransform>();
        RectTransform srt = subPanelObject.GetComponent<RectTransform>();



        // Shifts the content so the sub-panel's centre lines up with the content's anchor. A
        // sub-panel at y -300 with height 100 gives a content y of 300 - 50 = 250.
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -srt.anchoredPosition.y - (srt.rect.height / 2));


    }

    void CreateItem(SkillMetaData smd, int level, Transform panel)
    {



        // The prefab is expected to carry a UI_SkillDescriptionItem, and that item fills itself
        // through setSkill.
        GameObject clone = Instantiate(skillDescriptionItemPrefab, transform.position, transform.rotation);

        clone.transform.SetParent(panel);
        // Resets the scale that reparenting under a scaled canvas can change.
        clone.transform.localScale = Vector3.one;
        clone.GetComponent<UI_SkillDescriptionItem>().setSkill(smd, level);
    }


    public void onPressUpgrade()
    {

        // Shows the loading panel until onUpgradeSkillDust hides it.
        Singleton<PlayFabManager>.Instance.displayLoadingPanel(false);
        Singleton<PlayFabManager>.Instance.UpgradeSkill(mySMD.ID, onUpgradeSkillDust);
    }

    /// <summary>
    /// Callback for UpgradeSkill. On failure it only hides the loading panel. On success it raises
    /// the local level by one before rebuilding, so the sub-panel and cost move on to the new level
    /// before the other panels are told and the popup closes.
    /// </summary>
    public void onUpgradeSkillDust(bool result, string skillId, int skillLevel)
    {
        Singleton<PlayFabManager>.Instance.hideLoadingPanel();
        if (result)
        {
            mySMD.Level++;
            initDustPanel(mySMD);

            SingleInstance<UI_SkillCardPanel>.Instance.animateUpgrade(mySMD.Level);
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.OnSkillChanged();
            SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.OnSkillChanged();
            if (OnSkillUpgraded != null)
            {
                OnSkillUpgraded(skillId, mySMD.Level);
            }
            hidePanel();
        }
    }


    void setButtons()
    {

        // A negative cost hides the whole upgrade section and skips the affordability check.
        if (currentExpectedCost.amount < 0)
        {
            lowerUpgradeSection.SetActive(false);
            return;
        }
        else
        {
            lowerUpgradeSection.SetActive(true);
        }


        int currentAmount = 0;
        // Skill dust is read from the player's bank. Any other cost type is paid with the skill's
        // superdust item from initDustPanel, counted by item id.
        if (currentExpectedCost.myRewardType == ItemType.skillDust)
        {
            currentAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.skillDust];
            upgradeCostIcon.sprite = Singleton<ItemPool>.Instance.CurrencyItem(ItemType.skillDust).GetIconSprite();
            subPanelTooltip.tooltipText = Singleton<TextDatabase>.Instance.uielementData.t_skilldustreq_d;
        }
        else
        {
            currentAmount = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(currentSuperdustItem.ItemId);
            upgradeCostIcon.sprite = currentSuperdustItem.GetIconSprite();
            subPanelTooltip.tooltipText = string.Format(Singleton<TextDatabase>.Instance.uielementData.t_superdustreq_d, currentSuperdustItem.GetDisplayName());
        }


        // The button is enabled when the balance is at least the cost, so an exact match still
        // allows the upgrade; otherwise the button is greyed and the cost shown in the too-poor
        // colour.
        if (currentAmount >= currentExpectedCost.amount)
        {
            upgradeButton.interactable = true;
            upgradeButton.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
            upgradeButtonText.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
            upgradeCostText.color = Color.white;
        }
        else
        {
            upgradeButton.interactable = false;
            upgradeButton.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
            upgradeButtonText.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
            upgradeCostText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
        }
    }


    public void showPanel()
    {
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI,
            SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_windowOpen), false);
        background.SetActive(true);
        foreground.SetActive(true);
        myAnimator.Play("Panel_Focus", -1, 0);
        // Registers the popup on the panel stack; hidePanel removes the same panel type.
        SingleInstance<UI_PanelController>.Instance.addPanelToStack(new UI_Panel(UI_Panel.panelType.skillDescriptionPanel));
    }

    public void hidePanel()
    {
        background.SetActive(false);
        foreground.SetActive(false);
        SingleInstance<UI_PanelController>.Instance.removePanelFromStack(UI_Panel.panelType.skillDescriptionPanel);
    }


    /// <summary>
    /// Unlike the item rows, this keeps every diamond visible and greys out those at or beyond the
    /// level. For level 2, indexes 0 and 1 are in colour.
    /// </summary>
    public void setLevelDiamonds(int level)
    {
        foreach (Transform t in levelDiamondGroup)
        {
            if (t.GetSiblingIndex() < level)
            {
                t.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
            }
            else
            {
                t.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
            }
        }
    }
}
