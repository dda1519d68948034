/*
 * Holds the overlay canvas's references to its UI panels and bottom-bar buttons, so other code can
 * reach a panel through UI_CanvasOverlay.Instance; UI_EnergyPanel does this to open QuickbuyPanel.
 * On Awake it hooks every child PlayFabShop to the store-data event and then asks PlayFabManager
 * for all stores. OnDestroy removes the same hooks before the base cleanup runs. Each time the
 * canvas is enabled, it reads the current save to decide three things: whether the tutorial is
 * past, which bottom-bar buttons can be pressed, and whether the large-phone bottom mark is shown.
 */
using UnityEngine;

public class UI_CanvasOverlay : SingleInstance<UI_CanvasOverlay>
{
    protected UI_CanvasOverlay()
    {
    }

    [Header("UI Panel Reference")]
    public UI_EnergyPanel EnergyPanel;
    public UI_EventPanel EventPanel;
    public UI_HeroInformationPanel HeroInformationPanel;
    public UI_LoginRewardPanel LoginRewardPanel;
    public UI_PowerupCardPanel PowerupCardPanel;
    public UI_PowerupSelectionPanel PowerupSelectionPanel;
    public UI_PrebattlePanelScript PrebattlePanelScript;
    public UI_Prebattle_HeroInventoryFiller Prebattle_HeroInventoryFiller;
    public UI_PropCardPanel PropCardPanel;
    public UI_PurchaseDescriptionPanel PurchaseDescriptionPanel;
    public UI_QuestResetPanel QuestResetPanel;
    public UI_QuickbuyPanel QuickbuyPanel;
    public UI_RankingPanel RankingPanel;
    public UI_SettingsPopupPanel SettingsPopupPanel;
    public UI_SkillPanel SkillPanel;
    public UI_SkinPanel SkinPanel;
    public UI_StarsAndWingDisplay StarsAndWingDisplay;
    public UI_Survey Survey;
    public UI_TicketDeliveryPanel TicketDeliveryPanel;
    public UI_ZombieCardPanel ZombieCardPanel;
    public UIFriendPersonalPage UIFriendPersonalPage;
    public UI_BundlePanel BundlePanel;
    public UI_PropInfoPanel PropInfoPanel;
    public UI_SectionUnlockLogic SectionUnlockLogic;
    public UI_UnknownHeroPanel UnknownHeroPanel;
    public UI_ZombieInfoPanel ZombieInfoPanel;

    public UI_HelpWindowPanel helpWindowPanel;
    public UI_HelpBadgeWindowPanel helpBadgeWindowPanel;
    public UI_BundlePromotionPanel bundlePromotionPanel;
    public UI_BundleInfoPanel bundleInfoPanel;
    public UI_UnknowndustPanel unknowndustPanel;

    [Header("Local Reference")]
    public GameObject arkButtonsBar;
    public UnityEngine.UI.Button replaceButton;
    public UI_ArkPanelButton ShopButton, QuestButton, HeroButton, UpgradesButton, AccountButton;
    public GameObject iphoneXBottomMark;
    public GameObject avoidTouchMask;

    private void Awake()
    {
        if (PlayFabManager.Instance != null)
        {
            // Passing true includes inactive children, so shops on hidden panels also receive
            // store data.
            PlayFabShop[] shops = GetComponentsInChildren<PlayFabShop>(true);
            foreach (PlayFabShop shop in shops)
            {
                // The handlers are attached before retrieveAllStores below, so every shop is
                // listening when the store data arrives.
                PlayFabManager.onReceivedStoreData += shop.onStoreReceiveCurrencyItems;
            }

            PlayFabManager.Instance.retrieveAllStores();

        }
    }

    protected override void OnDestroy()
    {
        if (PlayFabManager.Instance != null)
        {
            // This repeats the lookup from Awake to find the same shops. onReceivedStoreData is
            // static, so without removing them the event would keep delegates to components on a
            // destroyed object.
            PlayFabShop[] shops = GetComponentsInChildren<PlayFabShop>(true);
            foreach (PlayFabShop shop in shops)
            {
                PlayFabManager.onReceivedStoreData -= shop.onStoreReceiveCurrencyItems;
            }
        }

        base.OnDestroy();
    }

    private void OnEnable()
    {
        int farthestLevelPointId = GlobalGameController.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId;
        // The tutorial counts as finished once the farthest reached level point id is 2 or higher.
        // For example, an id of 1 leaves it unfinished.
        bool tutorialFinished = (farthestLevelPointId >= 2);

        if(!tutorialFinished)
            arkButtonsBar.GetComponent<RectTransform>().anchoredPosition += (Vector2.down * 2000);
        
        PlayerSave.TutorialData tutorialData = GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData;
        // Each button follows its own unlock flag. The upgrades button uses unlockLab and the
        // account button uses unlockSetting.
        if (tutorialData.unlockShop)
            ShopButton.setButtonInteractable();
        else
            ShopButton.setButtonUninteractable();

        if (tutorialData.unlockQuest)
            QuestButton.setButtonInteractable();
        else
            QuestButton.setButtonUninteractable();

        if (tutorialData.unlockHero)
            HeroButton.setButtonInteractable();
        else
            HeroButton.setButtonUninteractable();

        if (tutorialData.unlockLab)
            UpgradesButton.setButtonInteractable();
        else
            UpgradesButton.setButtonUninteractable();

        if (tutorialData.unlockSetting)
            AccountButton.setButtonInteractable();
        else
            AccountButton.setButtonUninteractable();

        

        // This only switches the mark on. Nothing in this method switches it off.
        if (GlobalGameController.isLargePhone && tutorialFinished)
            iphoneXBottomMark.SetActive(true);
    }
}
