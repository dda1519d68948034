using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The menu's world (UiTest) with the player logged in on the backend, the price colours start-up
/// leaves, and the title's catalog and stores as a test sets them.
/// </summary>
public abstract class StoreTest : UiTest
{
    protected readonly PlayFabManager playFab;
    readonly List<CatalogItem> catalog = new List<CatalogItem>();

    protected StoreTest()
    {
        playFab = Singleton<PlayFabManager>.Instance;
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "store-player", CreateAccount = true }, r => { }, e => throw new Exception(e.ErrorMessage));
        player.metaInfo.savedID = PlayFabBackend.LoggedInPlayFabId;
        new GameObject("PriceColors").AddComponent<UI_Global_PriceColorImage>();
    }

    protected static CatalogItem Item(string id, string code, uint price, string customData = null, params string[] tags)
    {
        return new CatalogItem { ItemId = id, CustomData = customData, Tags = tags.ToList(), VirtualCurrencyPrices = new Dictionary<string, uint> { { code, price } } };
    }

    /// <summary>Adds the items to the catalog and has the store sell them at their catalog prices.</summary>
    protected void Sell(string storeId, params CatalogItem[] items)
    {
        catalog.AddRange(items);
        PlayFabBackend.SetCatalog(playFab.CatalogName, catalog);
        PlayFabBackend.SetStore(playFab.CatalogName, storeId, items.Select(i => new StoreItem { ItemId = i.ItemId, VirtualCurrencyPrices = i.VirtualCurrencyPrices }).ToList());
    }

    /// <summary>
    /// The item pool the start builds from the catalog, then (as the player's load does) the
    /// given coroutine, then the catalog and the miscellaneous store the login asks for.
    /// </summary>
    protected void LoadCatalog(IEnumerator startedByThePlayer = null)
    {
        game.StartCoroutine(Singleton<ItemPool>.Instance.Init());
        if (startedByThePlayer != null)
            playFab.StartCoroutine(startedByThePlayer);
        playFab.getCatalogItems(playFab.CatalogName);
        EngineLoop.Run(3);
    }

    protected static int ServerBalance(string code)
    {
        int balance = -1;
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), r => r.VirtualCurrency.TryGetValue(code, out balance), e => { });
        EngineLoop.RunFrame();
        return balance;
    }
}

public class StorePreBattleItemTests : StoreTest
{
    UI_PrebattlePanelScript panel;

    public override void Dispose()
    {
        PrebattleItem.vitalityMultiplier = 1;
        if (panel != null)
            panel.gameObject.SetActive(false);
        base.Dispose();
    }

    static Button Arrow(GameObject parent, string name)
    {
        var button = Part<Button>(parent, name);
        button.gameObject.AddComponent<UI_TooltipHandler>();
        Part<Image>(button.gameObject, "Icon").gameObject.AddComponent<UIToggleImageGreyScale>();
        return button;
    }

    /// <summary>The pre-battle panel's item row and vitality multiplier as its prefab holds them, on a level of that vitality cost.</summary>
    UI_PrebattlePanelScript PrebattlePanel(int vitalityCost)
    {
        var go = new GameObject("PrebattlePanel");
        go.SetActive(false);
        panel = go.AddComponent<UI_PrebattlePanelScript>();
        panel.background = Child(go, "Background");
        panel.background.SetActive(false);
        panel.foreground = Child(go, "Foreground");
        panel.fightButton = Part<Button>(go, "FightButton");
        panel.LevelDescription = Part<Text>(go, "LevelDescription");
        panel.entryNumber = Part<TextMeshProUGUI>(go, "EntryNumber");
        panel.lootPanel = Child(go, "LootPanel").transform;
        panel.ItemPanel = Child(go, "ItemPanel");
        Part<UIPrebattleAdsButton>(panel.ItemPanel, "AdButton");
        panel.ItemPrefab = new GameObject("PrebattleItemButton");
        var itemButton = panel.ItemPrefab.AddComponent<UIPreBattlePurchaseButtons>();
        itemButton.itemImage = Part<Image>(panel.ItemPrefab, "Icon");
        itemButton.priceText = Part<Text>(panel.ItemPrefab, "Price");
        itemButton.selectedMark = Child(panel.ItemPrefab, "Selected");
        panel.vitalityMultiplierPanel = Child(go, "VitalityMultiplier");
        panel.vitalityMultiplier_button_left = Arrow(panel.vitalityMultiplierPanel, "Left");
        panel.vitalityMultiplier_button_right = Arrow(panel.vitalityMultiplierPanel, "Right");
        panel.vitalityMultiplier_tag = Part<UI_TooltipHandler>(panel.vitalityMultiplierPanel, "Tag").gameObject;
        panel.vitalityMultiplier_text = Part<TextMeshProUGUI>(panel.vitalityMultiplierPanel, "Text");
        go.SetActive(true);
        // What init(levelPoint) takes from the level point.
        var level = ScriptableObject.CreateInstance<DynamicLevelGenerationData>();
        level.vitalityCost = vitalityCost;
        foreach (string field in new[] { "curLevelGenerationData", "levelData" })
            typeof(UI_PrebattlePanelScript).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(panel, level);
        return panel;
    }

    static string[] Prices(UI_PrebattlePanelScript panel)
    {
        return panel.itemDeckList.Select(i => i.GetComponentInChildren<UIPreBattlePurchaseButtons>().priceText.text).ToArray();
    }

    /// <summary>
    /// The catalog names each pre-battle item's class in its custom data, as the item table does;
    /// the miscellaneous store's items tagged PreBattleItem fill the player's pre-battle row (the
    /// row the battle's start waits for) as those classes, and the panel's vitality multiplier
    /// scales their prices.
    /// </summary>
    [Fact]
    public void TheCatalogsPreBattleItemsFillThePanelsRowAndTheChosenVitalityMultiplierScalesTheirPrices()
    {
        Sell(playFab.MiscellaneousStoreName,
            Item("battle_energy_pk_01", PlayFabManager.goldCode, 100, "{\"itemClass\":\"PrebattleItemEnergy\",\"Amount\":\"30\"}", "PreBattleItem"),
            Item("battle_strengthpotion", PlayFabManager.goldCode, 80, "{\"itemClass\":\"PrebattleItemAttackBuff\"}", "PreBattleItem"));
        // Player.LoadData starts the row's filling through updateCurrentUserTitleData.
        LoadCatalog((IEnumerator)typeof(PlayFabManager).GetMethod("setMiscItems", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(playFab, null));

        Assert.Equal(30, Assert.IsType<PrebattleItemEnergy>(player.purchaseBeforeBattle[0]).amount);
        Assert.IsType<PrebattleItemAttackBuff>(player.purchaseBeforeBattle[1]);

        player.currentSave.tutorialData.purchasedPrebattleEnergy = true;
        player.bank[ItemType.vitality] = 10;
        PrebattlePanel(5).initItemPanel();
        Assert.Equal(new[] { "100", "80" }, Prices(panel));

        panel.vitalityMultiplier_button_right.onClick.Invoke();
        Assert.Equal(new[] { "200", "160" }, Prices(panel));
    }
}

public class StoreBorrowedHeroTests : UiTest
{
    public StoreBorrowedHeroTests()
    {
        game.offlineMode = true;
        game.LoadAsset("hero", HeroDatabase.path);
        Singleton<HeroPool>.Instance.Init().MoveNext();
    }

    /// <summary>
    /// A friend's hero is handed to Player.AddHero with the friend's id and the borrowed flag
    /// (UIPersonalPageHeroIcon.BorrowHero): it stands apart from the player's own copy, caps the
    /// vitality multiplier at its uses left, and leaves when the map loads with none left.
    /// </summary>
    [Fact]
    public void ABorrowedHeroIsCappedByItsUsesAndLeavesWhenTheyRunOut()
    {
        Hero own = player.AddHero(new HeroMetaData(10001, 0));
        Hero borrowed = player.AddHero(new HeroMetaData(10001, 0) { isBorrowed = true });
        player.currentSave.heroData.borrowedHeroRemainingUse = 2;
        player.heroSequence.AddHero(borrowed);
        player.bank[ItemType.vitality] = 50;

        Assert.True(borrowed.IsBorrowed);
        Assert.False(own.IsBorrowed);
        Assert.Equal(2, player.MaxVitalityMultiplier(5));

        player.currentSave.heroData.borrowedHeroRemainingUse = 0;
        ((Action<string>)typeof(GlobalGameController).GetField("OnLoadSceneFinished", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))(GlobalGameController.mapScene);

        Assert.Equal(new[] { own }, player.heroInventory.Heros);
        Assert.Equal(new[] { 10001 }, player.currentSave.heroData.heros.Select(h => h.id));
        Assert.Equal(-10001, player.metaInfo.expiredBorrowedHero);
    }
}

public class StoreQuickBuyTests : StoreTest
{
    UI_CanvasOverlay overlay;

    public override void Dispose()
    {
        // Its OnDestroy unhooks the shops from the store results.
        if (overlay != null)
        {
            UnityEngine.Object.Destroy(overlay.gameObject);
            EngineLoop.RunFrame();
        }
        base.Dispose();
    }

    static CatalogItem GemBundle(uint gems)
    {
        CatalogItem bundle = Item("gems_" + gems, PlayFabManager.realMoneyCode, gems, null, "OnlyOneVC");
        bundle.Bundle = new CatalogItemBundleInfo { BundledVirtualCurrencies = new Dictionary<string, uint> { { PlayFabManager.gemCode, gems } } };
        return bundle;
    }

    /// <summary>The menu's overlay with its bottom bar, and the quick-buy panel with its shop, as the prefab holds them.</summary>
    UI_QuickbuyPanel QuickbuyPanel()
    {
        var go = new GameObject("CanvasOverlay");
        go.SetActive(false);
        overlay = go.AddComponent<UI_CanvasOverlay>();
        overlay.arkButtonsBar = Child(go, "ArkButtons");
        overlay.arkButtonsBar.AddComponent<RectTransform>();
        var tabs = new UI_ArkPanelButton[5];
        for (int i = 0; i < tabs.Length; i++)
        {
            var tab = Part<Button>(overlay.arkButtonsBar, "Tab" + i).gameObject;
            tab.AddComponent<UIToggleImageGreyScale>();
            tabs[i] = tab.AddComponent<UI_ArkPanelButton>();
            tabs[i].insideImage = Part<Image>(tab, "Inside");
            tabs[i].insideImage.gameObject.AddComponent<UIToggleImageGreyScale>();
        }
        overlay.ShopButton = tabs[0]; overlay.QuestButton = tabs[1]; overlay.HeroButton = tabs[2]; overlay.UpgradesButton = tabs[3]; overlay.AccountButton = tabs[4];

        var quickbuy = overlay.QuickbuyPanel = Panel<UI_QuickbuyPanel>("QuickbuyPanel");
        quickbuy.transform.SetParent(go.transform);
        var shopObject = Child(quickbuy.foreground, "Shop");
        var shop = shopObject.AddComponent<PlayFabShop>();
        shop.quickBuyStore = true;
        shop.StoreID = playFab.QuickBuyStoreName;
        shop.myGLG = shopObject.AddComponent<GridLayoutGroup>();
        shop.pendingPrefab = new GameObject("Pending");
        shop.itemsToHideWhilePending = new GameObject[0];
        shop.shopItemPrefab = new GameObject("ShopItem");
        var row = shop.shopItemPrefab.AddComponent<PlayFab_UI_ButtonItem>();
        row.itemAmount = Part<TextMeshProUGUI>(row.gameObject, "Amount");
        row.itemImage = Part<Image>(row.gameObject, "Icon");
        row.itemPrice = Part<TextMeshProUGUI>(row.gameObject, "Price");
        row.itemPriceImage = Part<Image>(row.gameObject, "PriceIcon");
        row.itemSpecialBanner = Child(row.gameObject, "Banner");
        go.SetActive(true);
        return quickbuy;
    }

    /// <summary>
    /// A survival ticket bought with too few gems opens the quick-buy panel, which asks for the
    /// quick-buy store and offers the smallest gem bundle above the gems missing (20 - 5).
    /// </summary>
    [Fact]
    public void TooFewGemsForATicketOfferTheSmallestGemBundleAboveTheShortfall()
    {
        Sell(playFab.MiscellaneousStoreName, Item("survivalTicket_pk0", PlayFabManager.gemCode, 20, null, "survivalTicket"));
        Sell(playFab.QuickBuyStoreName, GemBundle(10), GemBundle(50), GemBundle(100));
        Singleton<Purchaser>.Instance.GetInstanceID();
        LoadCatalog();
        new GameObject("PanelController").AddComponent<UI_PanelController>();
        var quickbuy = QuickbuyPanel();
        var ticket = new GameObject("SurvivalTicketButton").AddComponent<UI_PurchaseSurvivalTicket>();
        ticket.textbox = Part<Text>(ticket.gameObject, "Price");
        ticket.priceImage = Part<Image>(ticket.gameObject, "Icon");
        player.bank[ItemType.gems] = 5;
        EngineLoop.RunFrame();

        ticket.purchaseTicket();
        EngineLoop.RunFrame();

        Assert.True(IsOpen(quickbuy));
        Assert.Equal(new[] { "x50" }, quickbuy.GetComponentsInChildren<PlayFab_UI_ButtonItem>().Select(r => r.itemAmount.text));
    }
}

public class StoreLimitedStoreTests : StoreTest
{
    /// <summary>
    /// The manager counts the limited store's timer and the daily reset down; a map load after the
    /// limited store's timer ran out refills the player's limited slots from the store and starts
    /// the timer again.
    /// </summary>
    [Fact]
    public void TheLimitedStoresTimerRunsDownAndAMapLoadAfterItRanOutRefillsItsSlots()
    {
        Sell(playFab.LimitedStoreName, Item("xp_pk_s", PlayFabManager.goldCode, 100), Item("pu_stone_tail_01", PlayFabManager.gemCode, 5));
        LoadCatalog();
        // What the login's combined info leaves of the title data.
        playFab.playfabTitleData = new Dictionary<string, string>();
        playFab.getLimitedStore();
        playFab.limitedStoreTimer = 1f;
        playFab.refreshTimer = 100f;
        EngineLoop.Run(90);

        Assert.Equal(-0.5f, playFab.limitedStoreTimer, 2);
        Assert.Equal(98.5f, playFab.refreshTimer, 2);

        var mapManager = new GameObject("MapManager").AddComponent<MapManager>();
        mapManager.currentMap = new GameObject("Map").AddComponent<Map>();
        mapManager.StartCoroutine(mapManager.LoadMap());
        EngineLoop.RunFrame();

        Assert.Equal(new[] { "pu_stone_tail_01", "xp_pk_s" }, player.currentSave.itemsData.limitedSlotItems.Select(s => s.itemId).OrderBy(id => id, StringComparer.Ordinal));
        Assert.InRange(playFab.limitedStoreTimer, 28799f, 28800f);
    }
}

public class StoreDailyScoreChestTests : StoreTest
{
    /// <summary>The daily score header with one tier of rewards, as its prefab holds it (the chest prefab with it).</summary>
    UI_QuestScorePanel QuestScorePanel(params dailyScoreReward[] rewards)
    {
        var go = new GameObject("QuestScorePanel");
        go.SetActive(false);
        var scores = go.AddComponent<UI_QuestScorePanel>();
        scores.toolTipHandler = Part<UI_TooltipHandler>(go, "Tooltip");
        scores.questScoreToolTipHandler = Part<UI_TooltipHandler>(go, "ScoreTooltip");
        scores.resetText = Part<Text>(go, "ResetText");
        scores.dailyScoreProgressImage = Part<Image>(go, "Progress");
        scores.TierImage = Part<Image>(go, "Tier");
        scores.uicurrencyAmount = Part<UICurrencyAmount>(go, "Score");
        scores.uicurrencyAmount.amountText = Part<Text>(scores.uicurrencyAmount.gameObject, "Text");
        scores.rewardPanel = Child(go, "Rewards").AddComponent<RectTransform>();
        scores.scalingRewardList = new[] { new scalingDailyScore { rewardList = rewards } };

        var chest = new GameObject("DailyScoreChest").AddComponent<RectTransform>().gameObject.AddComponent<UI_QuestScoreRewardItem>();
        chest.gameObject.AddComponent<Button>();
        chest.myImage = Part<Image>(chest.gameObject, "Image");
        chest.myImage.gameObject.AddComponent<UIToggleImageGreyScale>();
        chest.myImage.gameObject.AddComponent<UI_Pulse>().startAsPulsing = false;
        chest.whiteSquare = Part<RectTransform>(chest.gameObject, "WhiteSquare").gameObject;
        chest.amountReady = Part<Text>(chest.gameObject, "AmountReady");
        chest.amountGray = Part<Text>(chest.gameObject, "AmountGray");
        scores.dailyScoreItemPrefab = chest.gameObject;
        go.SetActive(true);
        return scores;
    }

    /// <summary>
    /// With 20 daily points the first chest (10) can be claimed and the second (40) not; pressing
    /// it grants its gems on the server and here, records its index, uploads the quest data with
    /// the claim and leaves the chest non-interactable.
    /// </summary>
    [Fact]
    public void PressingAReachedChestGrantsItRecordsTheClaimAndUploadsIt()
    {
        game.LoadAsset("quest", QuestDatabase.path);
        Singleton<QuestPool>.Instance.Init();
        // The login's session check passed: user data uploads go out.
        playFab.isSessionVerified = true;
        var scores = QuestScorePanel(
            new dailyScoreReward { scoreNeeded = 10, currencyType = ItemType.gems, amount = 5 },
            new dailyScoreReward { scoreNeeded = 40, currencyType = ItemType.gold, amount = 100 });
        scores.init(20);
        var chests = scores.rewardPanel.GetComponentsInChildren<UI_QuestScoreRewardItem>();
        Assert.Equal(new[] { true, false }, chests.Select(c => c.GetComponent<Button>().interactable));

        chests[0].onPressed();
        EngineLoop.Run(30);

        Assert.False(chests[0].GetComponent<Button>().interactable);
        Assert.Equal(5, ServerBalance(PlayFabManager.gemCode));
        Assert.Equal(5, player.getFromBank(ItemType.gems));
        Assert.Equal(new[] { 0 }, player.currentSave.questBasic.hasClaimedDailies);
        string uploaded = null;
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => uploaded = r.Data[PlayerSave.questBasicDataKey].Value, e => { });
        EngineLoop.RunFrame();
        Assert.True(PlayerSaveZipper.TryUnzip(uploaded, out string json));
        Assert.Equal(new[] { 0 }, JsonUtility.FromJson<PlayerSave.QuestBasicData>(json).hasClaimedDailies);
    }
}

public class StoreLightingTests : UiTest
{
    /// <summary>
    /// GlobalConfiguration fills its presets from the "lighting" file the start loads, here one
    /// with the point lights off at night; a moment the file lacks, or every moment without the
    /// file, gets the preset made on demand (lit at dusk and at night).
    /// </summary>
    [Theory]
    [InlineData(true, DayMoment.night, false)]
    [InlineData(true, DayMoment.dusk, true)]
    [InlineData(false, DayMoment.night, true)]
    public void PointLightsFollowTheLightingFileWhereItHasThePreset(bool fileLoaded, DayMoment moment, bool lit)
    {
        if (fileLoaded)
            game.m_Configuration.files["lighting"] = "{\"presets\":[{\"dayMoment\":3,\"pointLightData\":{\"enabled\":false}}]}";
        Singleton<GlobalConfiguration>.Instance.Init();
        var torch = new GameObject("Torch").AddComponent<PointLightSourceLogic>();
        torch.coreLight = Part<Light>(torch.gameObject, "CoreLight");
        torch.coreLight.enabled = !lit;

        Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(moment, true);

        Assert.Equal(lit, torch.coreLight.enabled);
        torch.gameObject.SetActive(false);
    }
}
