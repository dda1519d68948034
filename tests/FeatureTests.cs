using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SkillEquipTests : MetaTest
{
    const string WaterOfLife = "PassiveSkill_WaterOfLife";

    /// <summary>A slot of the skill panel (UI_SkillPanel.SkillPanel_SkillButton) as the panel's prefab holds it.</summary>
    static UI_SkillPanel.SkillPanel_SkillButton Slot(GameObject panel, UI_SkillPanel.skillType type)
    {
        GameObject slot = Child(panel, type.ToString());
        return new UI_SkillPanel.SkillPanel_SkillButton {
            mySkillType = type, myBGImage = slot.AddComponent<Image>(), mySkillImage = Part<Image>(slot, "Icon"),
            myName = Part<TextMeshProUGUI>(slot, "Name"), myLevelDiamonds = Child(slot, "Diamonds").transform,
            godLevelIcon = Part<UISkillGodLevelIcon>(slot, "GodLevel") };
    }

    /// <summary>
    /// The skill panel open on the player's starter hero, its card showing a passive skill the
    /// player owns at level 2; the card's second passive button equips it, and the player's save
    /// (Player.SaveData, as the game saves on pause and quit) reaches the server.
    /// </summary>
    [Fact]
    public void APassiveEquippedFromTheSkillCardIsInTheSavedHeroData()
    {
        // What the login leaves: no hero progress in the user data.
        playFab.combinedPlayerInfo = new GetPlayerCombinedInfoResultPayload();
        game.LoadAsset("hero", HeroDatabase.path);
        Singleton<HeroPool>.Instance.Init().MoveNext();
        game.LoadAsset("quest", QuestDatabase.path);
        Singleton<QuestPool>.Instance.Init();
        Hero hero = player.AddHero(new HeroMetaData { id = 10001 });
        // No other hero of the pool is listed on the card.
        Singleton<HeroPool>.Instance.heros = new List<Hero>();
        game.m_Configuration.files["skill"] = JsonUtility.ToJson(new SkillDatabase { skillData = {
            new SkillMetaData.SerializedData { id = WaterOfLife, genre = SkillMetaData.Genre.passive } } });
        Singleton<SkillPool>.Instance.Init();
        player.AddSkill(WaterOfLife, 2);
        Singleton<TextDatabase>.Instance.uielementData.skillStrings = new List<SkillMetaData.SkillString> {
            new SkillMetaData.SkillString { className = WaterOfLife, name = "Water of Life", description_1 = "Heals [1] each wave" } };
        new GameObject("PanelController").AddComponent<UI_PanelController>();
        new GameObject("PriceColors").AddComponent<UI_Global_PriceColorImage>();

        var overlay = new GameObject("CanvasOverlay").AddComponent<UI_CanvasOverlay>();
        var panel = overlay.SkillPanel = new GameObject("SkillPanel").AddComponent<UI_SkillPanel>();
        panel.background = Child(panel.gameObject, "Background");
        panel.foreground = Child(panel.gameObject, "Foreground");
        panel.skill_BallMod = Slot(panel.foreground, UI_SkillPanel.skillType.ballmod);
        panel.skill_Skill = Slot(panel.foreground, UI_SkillPanel.skillType.skill);
        panel.skill_PassiveI = Slot(panel.foreground, UI_SkillPanel.skillType.passiveI);
        panel.skill_PassiveII = Slot(panel.foreground, UI_SkillPanel.skillType.passiveII);
        panel.showPanel(hero);
        UI_SkillCardPanel card = UiTest.SkillCard();
        card.loadSkill(Singleton<SkillPool>.Instance.GetSkill(WaterOfLife), 2, false);

        card.OnPressPassiveII();
        player.SaveData();
        EngineLoop.Run(2);

        string saved = null;
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => saved = r.Data[PlayerSave.heroDataKey].Value, e => { });
        EngineLoop.Run(2);
        HeroMetaData meta = JsonUtility.FromJson<PlayerSave.HerosData>(saved).heros.Single();
        Assert.Equal(new[] { "", "", "", WaterOfLife + "@2" }, meta.skills);
    }
}

public class ResearchTests : MetaTest
{
    /// <summary>The research table with the well alone: one upgrade at 20 researched, 5 gold each, its chill bonus as given.</summary>
    void ShipWellTable(string chill)
    {
        var well = new ResearchData { id = "Well", rType = researchType.prop_well, isAvailable = true, goldCostPerUpgrade = 5,
            upgradeList = new[] { new ConditionUpgrade { needed = 20, paramEnum = upgradeType.well_chill, paramValue = chill, name = "well_chill" } } };
        var table = new StringWriter();
        new XmlSerializer(typeof(ResearchDatabase)).Serialize(table, new ResearchDatabase { pool = { well } });
        game.m_Configuration.files["research"] = table.ToString();
        Singleton<ResearchPool>.Instance.Init();
    }

    /// <summary>
    /// The well's research card, opened from the laboratory: one upgrade at 20 researched, 5 gold
    /// each, so the first upgrade costs 100 gold.
    /// </summary>
    UI_PropCardPanel OpenWellCard(int gold)
    {
        ShipWellTable("10");
        PlayFabBackend.SetVirtualCurrency(playFabId, PlayFabManager.goldCode, gold);
        playFab.getVirtualCurrency();
        EngineLoop.Run(2);
        Singleton<GlobalGameController>.Instance.StartCoroutine(Singleton<TextDatabase>.Instance.Init(Language.enUS));
        new GameObject("PriceColors").AddComponent<UI_Global_PriceColorImage>();

        var lab = new GameObject("MapCanvas").AddComponent<MapCanvas>().LaboratoryPanel = new GameObject("Laboratory").AddComponent<UI_LaboratoryPanel>();
        lab.propCardPanel = Child(lab.gameObject, "Props");
        lab.shipCardPanel = Child(lab.gameObject, "Ships");
        var card = new GameObject("PropCardPanel").AddComponent<UI_PropCardPanel>();
        GameObject content = card.foreground = Child(card.gameObject, "Foreground");
        card.background = Child(card.gameObject, "Background");
        card.propName = Part<TextMeshProUGUI>(content, "Name");
        card.cardLevelText = Part<TextMeshProUGUI>(content, "Level");
        card.descriptionText = Part<Text>(content, "Description");
        card.conditionText = Part<Text>(content, "Condition");
        card.progressBarObject = Child(content, "Progress");
        card.progressBar = Part<Image>(card.progressBarObject, "Bar");
        card.progressText = Part<TextMeshProUGUI>(card.progressBarObject, "Text");
        card.simplePanel = Child(content, "Bonus");
        card.advPanel = Child(content, "BonusAdvanced");
        card.currentBonusText = Part<Text>(card.simplePanel, "Current");
        card.nextBonusText = Part<Text>(card.simplePanel, "Next");
        card.researchButtonEnabled = Child(content, "Research");
        card.researchButtonDisabled = Child(content, "ResearchOff");
        card.researchButtonTextEnabled = Part<TextMeshProUGUI>(card.researchButtonEnabled, "Text");
        card.researchButtonTextDisabled = Part<TextMeshProUGUI>(card.researchButtonDisabled, "Text");
        card.researchCostObject = Child(content, "Cost");
        card.researchCostText = Part<TextMeshProUGUI>(card.researchCostObject, "Text");
        card.initPanel(Singleton<ResearchPool>.Instance.researchDictionary[researchType.prop_well], lab.propCardPanel.transform);
        return card;
    }

    [Theory]
    [InlineData(150, 1, 50)]
    [InlineData(99, 0, 99)]
    public void AnUpgradePaidInGoldRaisesTheCardsLevelAndTooLittleGoldIsRefused(int gold, int level, int goldLeft)
    {
        UI_PropCardPanel card = OpenWellCard(gold);

        card.research();
        EngineLoop.Run(2);

        Assert.Equal(level, player.currentSave.getResearchLevel(researchType.prop_well));
        Assert.Equal(goldLeft, player.getFromBank(ItemType.gold));
        Assert.Equal(goldLeft, ServerBalance(PlayFabManager.goldCode));
    }

    /// <summary>The well's research card opened with 150 gold, its first upgrade costing 100, offers the upgrade with its price.</summary>
    [Fact]
    public void AResearchCardOffersAnUpgradeThePlayersGoldCovers()
    {
        UI_PropCardPanel card = OpenWellCard(150);

        Assert.True(card.researchButtonEnabled.activeSelf && !card.researchButtonDisabled.activeSelf);
        Assert.True(card.researchCostObject.activeSelf);
        Assert.Equal("100", card.researchCostText.text);
    }

    /// <summary>The table writes decimals with a point; a device whose locale writes them with a comma reads the same bonus.</summary>
    [Fact]
    public void AResearchedDecimalBonusReadsTheSameOnADeviceWhoseLocaleWritesACommaDecimal()
    {
        ShipWellTable("1.5");
        player.currentSave.upData.researchSaveData.Find(r => r.rType == researchType.prop_well).cardLevel = 1;
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            Assert.Equal(1.5f, Singleton<ResearchPool>.Instance.getFloat(researchType.prop_well, upgradeType.well_chill));
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>
    /// A statue that one ball hit triggers, its pulse 1 s at one tick a second, with its duration
    /// upgrade (+2 s) researched. Its shield is back after 1 s but the pulse ticks 3 times, so a
    /// ball hit at 1.5 s is ignored; one at 2.5 s, the pulse over, triggers it again. Each trigger
    /// counts towards the statue's research.
    /// </summary>
    [Fact]
    public void AStatuesResearchedDurationLengthensTheBallTriggeredPulse()
    {
        var statueResearch = new ResearchData { id = "StatueShield", rType = researchType.prop_statue_shield, isAvailable = true,
            upgradeList = new[] { new ConditionUpgrade { needed = 20, paramEnum = upgradeType.statue_shield_duration, paramValue = "2", name = "statue_shield_duration" } } };
        var table = new StringWriter();
        new XmlSerializer(typeof(ResearchDatabase)).Serialize(table, new ResearchDatabase { pool = { statueResearch } });
        game.m_Configuration.files["research"] = table.ToString();
        Singleton<ResearchPool>.Instance.Init();
        researchMetaData save = player.currentSave.upData.researchSaveData.Find(r => r.rType == researchType.prop_statue_shield);
        save.cardLevel = 1;
        player.currentSave.tutorialData.hasGalleryKey = true;
        var statueObject = new GameObject("StatueShield");
        statueObject.SetActive(false);
        statueObject.AddComponent<PropChangeColorLogic>();
        var statue = statueObject.AddComponent<StatueShieldLogic>();
        statue.hitsNeededToTrigger = 1;
        statue.duration = 1;
        statue.shieldTransform = Child(statueObject, "Shield").transform;
        statue.shieldAnimationLowPoint = Child(statueObject, "Low").transform;
        statue.shieldAnimationHighPoint = Child(statueObject, "High").transform;
        statue.fx_ready = Part<ParticleSystem>(statueObject, "Ready");
        statueObject.SetActive(true);
        var ball = new GameObject("Ball").AddComponent<SphereCollider>();
        EngineLoop.RunFrame();

        statue.OnBallHit(ball, statue.transform.position);
        EngineLoop.Run(90);
        statue.OnBallHit(ball, statue.transform.position);
        Assert.Equal(1, save.rAmount);
        EngineLoop.Run(60);
        statue.OnBallHit(ball, statue.transform.position);
        Assert.Equal(2, save.rAmount);
    }
}

public class SettingsTests : UiTest
{
    readonly List<string> shippedFiles = new List<string>();

    /// <summary>A language's text file as the program would ship it, unless it ships one; answers the file.</summary>
    string Ship(Language language, string part, string json)
    {
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "Language", language + "_" + part + ".json");
        if (!File.Exists(file))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, json);
            shippedFiles.Add(file);
        }
        return file;
    }

    public override void Dispose()
    {
        foreach (string file in shippedFiles)
            File.Delete(file);
        base.Dispose();
    }

    /// <summary>
    /// A label of the menu (a UIMultiLangSwitch over the text "Confirm") shows the English text;
    /// after the language dropdown switches to German, the label shown again has the German text.
    /// </summary>
    [Fact]
    public void SwitchingTheLanguageChangesWhatALabelShows()
    {
        Ship(Language.de, "Dialog", "{}");
        Ship(Language.de, "Gameplay", "{}");
        string german = Ship(Language.de, "UIElement", "{\"confirm\":\"Bestätigen\"}");
        Singleton<GlobalGameController>.Instance.StartCoroutine(Singleton<TextDatabase>.Instance.Init(Language.enUS));
        string english = Singleton<TextDatabase>.Instance.uielementData.confirm;
        var label = new GameObject("ConfirmLabel");
        label.SetActive(false);
        Text text = label.AddComponent<Text>();
        text.text = "Confirm";
        var lang = label.AddComponent<UIMultiLangSwitch>();
        lang.adjuster_enUS = new MultiLangTextAdjuster();
        lang.adjuster_zhCN = new MultiLangTextAdjuster();
        label.SetActive(true);
        new GameObject("PanelController").AddComponent<UI_PanelController>();
        UI_SettingsPopupPanel settings = SettingsPopup();
        settings.showPanel();
        Assert.Equal(english, text.text);

        settings.languageDropdown.value = (int)Language.de;
        EngineLoop.Run(2);
        label.SetActive(false);
        label.SetActive(true);

        Assert.Equal(Language.de, player.metaInfo.language);
        Assert.Equal(JsonUtility.FromJson<TextDatabase.UIElementData>(File.ReadAllText(german)).confirm, text.text);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheSoundEffectsMuteStopsPlayAudio(bool muted)
    {
        GlobalGameController.initialized = true;
        UI_SettingsPopupPanel settings = SettingsPopup();
        var source = new GameObject("Sfx").AddComponent<AudioSource>();
        if (muted)
            settings.pressSFXButton();

        AudioManager.PlayAudio(source, new AudioClip(), true);

        Assert.Equal(!muted, source.isPlaying);
    }
}

public class DebugToolTests : MetaTest
{
    [Fact]
    public void TheGoldCheatAddsItsGoldHereAndOnTheServerOnce()
    {
        var debugger = new GameObject("Debugger").AddComponent<PlayFab_UI_Debugger>();
        EngineLoop.Run(2);

        debugger.debugAddCoin();
        EngineLoop.Run(2);

        Assert.Equal(100000, player.getFromBank(ItemType.gold));
        Assert.Equal(100000, ServerBalance(PlayFabManager.goldCode));
    }

    /// <summary>The tutorial's first two steps are sent, then the fourth (the third skipped).</summary>
    [Fact]
    public void TheFunnelPanelMarksTheStepsSentInOrderAndFlagsOneOutOfOrder()
    {
        List<AnalyticToggle> sent = AnalyticsManager.analyticToggleList;
        AnalyticsManager.analyticToggleList = new List<AnalyticToggle>();
        var panel = new GameObject("FunnelDebugPanel").AddComponent<UI_FunnelDebugPanel>();
        panel.okWrapper = "ok {0}";
        panel.notOkWrapper = "out {0}";
        panel.background = Child(panel.gameObject, "Background");
        panel.foreground = Child(panel.gameObject, "Foreground");
        panel.textbox = Part<TextMeshProUGUI>(panel.foreground, "Text");
        panel.myAnimator = panel.gameObject.AddComponent<Animator>();
        new GameObject("AudioDictionary").AddComponent<AudioDictionary>();
        try
        {
            AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.P_LoadStage);
            AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.P_ShootBall);
            AnalyticsManager.sendTutorialFunnelEvent(AnalyticsManager.tutorialFunnelEvent.P_Wave2);

            panel.showPanel();
        }
        finally { AnalyticsManager.analyticToggleList = sent; }

        Assert.Equal(new[] { "ok P_LoadStage", "ok P_ShootBall", "out P_Wave2", "" }, panel.textbox.text.Split("\r\n").Take(4));
    }
}

public class RankingTests : MetaTest
{
    /// <summary>Three players' zombie scores on the server; the ranking tab of that score is pressed.</summary>
    [Fact]
    public void TheTopBoardComesBackInScoreOrder()
    {
        foreach (var (name, score) in new[] { ("Ann", 5), ("Bob", 30), ("Cid", 12) })
        {
            LogIn(name, name);
            PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate> {
                new StatisticUpdate { StatisticName = "Zombie_Score", Value = score } } }, r => { }, e => throw new Exception(e.ErrorMessage));
            EngineLoop.Run(2);
        }
        var overlay = new GameObject("CanvasOverlay").AddComponent<UI_CanvasOverlay>();
        overlay.RankingPanel = new GameObject("RankingPanel").AddComponent<UI_RankingPanel>();
        var tab = Part<UI_RankingTab>(overlay.RankingPanel.gameObject, "ZombieScoreTab");
        tab.myImage = tab.gameObject.AddComponent<Image>();
        tab.statName = "Zombie_Score";
        overlay.RankingPanel.tabs = new[] { tab };

        tab.onPressed();
        EngineLoop.Run(2);

        List<PlayerLeaderboardEntry> board = playFab.TopLeaderboardResult["Zombie_Score"].Leaderboard;
        Assert.Equal(new[] { "Bob", "Cid", "Ann" }, board.Select(e => e.DisplayName));
        Assert.Equal(new[] { 30, 12, 5 }, board.Select(e => e.StatValue));
    }
}

public class RewardedAdTests : MetaTest
{
    /// <summary>The energy panel's free-vitality video, pressed by a logged-in player: no ad is ever ready.</summary>
    [Fact]
    public void ARewardedVideoThatIsNeverReadyGivesNoRewardAndThrowsNothing()
    {
        PlayFabBackend.SetVirtualCurrency(playFabId, PlayFabManager.vitalityCode, 3);
        playFab.getVirtualCurrency();
        var energy = new GameObject("EnergyPanel").AddComponent<UI_EnergyPanel>();
        energy.background = Child(energy.gameObject, "Background");
        energy.foreground = Child(energy.gameObject, "Foreground");
        EngineLoop.Run(2);
        var log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try
        {
            energy.OnVideoPressed();
            EngineLoop.Run(3);
        }
        finally { Console.SetOut(console); }

        Assert.Equal(3, player.getFromBank(ItemType.vitality));
        Assert.Equal(3, ServerBalance(PlayFabManager.vitalityCode));
        Assert.DoesNotContain("Exception", log.ToString());
    }
}

public class MapLevelPointTests : MetaTest
{
    readonly Map map;

    /// <summary>
    /// The map scene as the map manager has it once loaded (MapManager.LoadMap: Map.Init): level 5
    /// open, level 6 locked. The player has the starter hero; the catalog holds gold and gems; the
    /// login left the title's data (none) and the player's combined info.
    /// </summary>
    public MapLevelPointTests()
    {
        playFab.combinedPlayerInfo = new GetPlayerCombinedInfoResultPayload();
        playFab.playfabTitleData = new Dictionary<string, string>();
        game.LoadAsset("hero", HeroDatabase.path);
        Singleton<HeroPool>.Instance.Init().MoveNext();
        player.AddHero(new HeroMetaData { id = 10001 });
        PlayFabBackend.SetCatalog(playFab.CatalogName, new List<CatalogItem> {
            new CatalogItem { ItemId = "Gold", CustomData = "{\"type\":\"gold\"}" },
            new CatalogItem { ItemId = "Gem", CustomData = "{\"type\":\"gems\"}" } });
        playFab.getCatalogItems(playFab.CatalogName);
        game.StartCoroutine(Singleton<ItemPool>.Instance.Init());
        EngineLoop.Run(2);
        Singleton<GlobalGameController>.Instance.StartCoroutine(Singleton<TextDatabase>.Instance.Init(Language.enUS));
        // The level facts start-up reads (none listed: every level takes the defaults).
        typeof(GlobalGameController).GetField("levelMetaInfoList", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(game, new LevelMetaInfoList(game.m_Configuration));
        // The levels' texts, as the interface text file holds them.
        Singleton<TextDatabase>.Instance.uielementData.levelDataList = new List<TextDatabase.LevelDataWiID> {
            new TextDatabase.LevelDataWiID { ID = 5, Name = "Old Mill", Desc = "The mill is overrun." } };
        player.currentSave.mapData.GetOrAddLevelProgressData(5, LevelStatus.unFinished);

        var manager = new GameObject("MapManager").AddComponent<MapManager>();
        var scene = new GameObject("Map");
        scene.SetActive(false);
        map = manager.currentMap = scene.AddComponent<Map>();
        LevelPoint(5);
        LevelPoint(6);
        map.gameObject.SetActive(true);
        map.Init();
    }

    /// <summary>A level point as its prefab holds it: the level's generation data and the point's scene child with its collider.</summary>
    LevelPoint LevelPoint(int id)
    {
        GameObject go = Child(map.gameObject, "LevelPoint" + id);
        go.AddComponent<DynamicLevelGenerater>().data = ScriptableObject.CreateInstance<DynamicLevelGenerationData>();
        var point = go.AddComponent<LevelPoint>();
        point.id = id;
        GameObject scene = Child(go, "Scene");
        scene.AddComponent<LevelPointScene>().stars = new GameObject[0];
        scene.AddComponent<SphereCollider>();
        return point;
    }

    /// <summary>The pre-battle panel as its prefab holds it, on the menu's overlay canvas.</summary>
    UI_PrebattlePanelScript PrebattlePanel()
    {
        var overlay = new GameObject("CanvasOverlay").AddComponent<UI_CanvasOverlay>();
        GameObject help = Child(overlay.gameObject, "HelpBadgeWindow");
        help.SetActive(false);
        overlay.helpBadgeWindowPanel = help.AddComponent<UI_HelpBadgeWindowPanel>();
        overlay.helpBadgeWindowPanel.titleText = Part<TextMeshProUGUI>(help, "Title");
        help.SetActive(true);
        var go = Child(overlay.gameObject, "PrebattlePanel");
        go.SetActive(false);
        var panel = overlay.PrebattlePanelScript = go.AddComponent<UI_PrebattlePanelScript>();
        panel.background = Child(go, "Background");
        GameObject content = panel.foreground = Child(go, "Foreground");
        panel.background.SetActive(false);
        content.SetActive(false);
        panel.BG = Part<Image>(content, "BG");
        panel.topBannerAudio = Part<SimpleUIAudioLogic_Button>(content, "TopBanner");
        panel.EliteShortBanner = Child(content, "EliteShortBanner");
        panel.EliteLongBanner = Child(content, "EliteLongBanner");
        panel.EliteSkull = Child(content, "EliteSkull");
        panel.SoloShortBanner = Child(content, "SoloShortBanner");
        panel.SoloLongBanner = Child(content, "SoloLongBanner");
        panel.SoloHelmet = Child(content, "SoloHelmet");
        panel.soloScrollview = Child(content, "SoloScrollview");
        panel.fightButton = Part<Button>(content, "Fight");
        panel.entryImage = Part<Image>(content, "EntryImage");
        panel.entryNumber = Part<TextMeshProUGUI>(content, "EntryNumber");
        panel.specitalTicketHelpButton = Part<Button>(content, "TicketHelp");
        panel.firstKillImage = Part<Image>(content, "FirstKill");
        panel.LevelName = Part<TextMeshProUGUI>(content, "LevelName");
        panel.LevelDescription = Part<RectTransform>(content, "LevelDescription").gameObject.AddComponent<Text>();
        panel.WeeklyDescription = Part<Text>(content, "WeeklyDescription");
        panel.SurvivalDescription = Part<RectTransform>(content, "SurvivalDescription").gameObject.AddComponent<Text>();
        panel.soloBadgeGroup = Child(content, "SoloBadges").transform;
        panel.lootPanel = Child(content, "Loot").transform;
        panel.imageTemplate = new GameObject("LootTemplate");
        panel.imageTemplate.SetActive(false);
        var loot = panel.imageTemplate.AddComponent<UI_LootTemplate>();
        panel.imageTemplate.AddComponent<UI_TooltipHandler>();
        loot.lootImage = Part<Image>(panel.imageTemplate, "Image");
        loot.lootAmount = Part<Text>(panel.imageTemplate, "Amount");
        panel.tmrLoot = Child(content, "TomorrowLoot");
        panel.ChallengesPanel = Child(content, "Challenges");
        panel.ChallengeButtonObject = Child(content, "ChallengeButton");
        panel.survivalTierItemGroup = Child(content, "SurvivalTiers").transform;
        panel.survivalRewardMultiplier = Part<TextMeshProUGUI>(content, "SurvivalMultiplier");
        panel.BattleDeckPanel = Part<HorizontalLayoutGroup>(content, "BattleDeck").gameObject;
        panel.BattleDeckImage = Child(content, "BattleDeckImage");
        panel.chooseYourTeamText = Part<Text>(content, "ChooseYourTeam");
        panel.adventureModeBattleDeckSize = 3;
        panel.BattleDeckPrefab = new GameObject("HeroButton");
        panel.BattleDeckPrefab.SetActive(false);
        var heroButton = panel.BattleDeckPrefab.AddComponent<UI_Ark_HeroButton>();
        heroButton.ButtonImage = panel.BattleDeckPrefab.AddComponent<Image>();
        heroButton.HeroImage = Part<Image>(panel.BattleDeckPrefab, "Hero");
        heroButton.levelShieldObject = Child(panel.BattleDeckPrefab, "LevelShield");
        heroButton.friendShieldObject = Child(panel.BattleDeckPrefab, "FriendShield");
        panel.ItemPanel = Child(content, "Items");
        Part<UIPrebattleAdsButton>(panel.ItemPanel, "AdButton");
        panel.vitalityMultiplierPanel = Child(content, "VitalityMultiplier");
        panel.vitalityMultiplier_button_left = Part<Button>(panel.vitalityMultiplierPanel, "Less");
        panel.vitalityMultiplier_button_right = Part<Button>(panel.vitalityMultiplierPanel, "More");
        go.SetActive(true);
        return panel;
    }

    /// <summary>
    /// A tap on level 5 as the map camera takes it (MapCamera.Update: HitLevelPoint): the camera
    /// focuses on the point, then the map opens the point's pre-battle panel.
    /// </summary>
    [Fact]
    public void TappingAnOpenLevelPointOpensItsPreBattlePanel()
    {
        new GameObject("PanelController").AddComponent<UI_PanelController>();
        new GameObject("PriceColors").AddComponent<UI_Global_PriceColorImage>();
        new GameObject("MapCanvas").AddComponent<MapCanvas>();
        new GameObject("AudioDictionary").AddComponent<AudioDictionary>();
        UI_PrebattlePanelScript panel = PrebattlePanel();
        var camera = new GameObject("MapCamera");
        camera.AddComponent<Rigidbody>();
        var mapCamera = camera.AddComponent<MapCamera>();
        EngineLoop.RunFrame();
        LevelPoint point = map.levelPoints.Single(p => p.id == 5);

        mapCamera.StartCoroutine(mapCamera.HitLevelPoint(point));
        EngineLoop.Run(60);

        Assert.True(panel.background.activeSelf && panel.foreground.activeSelf);
        Assert.Same(point, panel.curLevelPoint);
        Assert.Equal("Old Mill", panel.LevelName.text);
    }

    /// <summary>The locked point's scene (with its collider) is hidden, so no tap reaches it, and entering its battle is refused.</summary>
    [Fact]
    public void ALockedLevelPointCannotBeEntered()
    {
        LevelPoint locked = map.levelPoints.Single(p => p.id == 6);

        locked.EnterBattle();

        Assert.False(locked.LevelPointScene.gameObject.activeSelf);
        Assert.NotSame(locked.LevelProgressData, game.currentLevelPointData);
    }

    /// <summary>
    /// Level 6 unlocks and its point drops in (LevelPoint.Unlock); the drop lands (the animation's
    /// OnDrop) with no drop effect set: the point becomes the map's current one and gets the indicator.
    /// </summary>
    [Fact]
    public void AnUnlockedPointsDropWithoutAnEffectMakesItTheCurrentPoint()
    {
        var utility = new GameObject("PinballUtility");
        utility.AddComponent<CameraShakeLanvirel>();
        utility.AddComponent<PinballUtility>();
        var camera = new GameObject("MapCamera");
        camera.AddComponent<Rigidbody>();
        var mapCamera = camera.AddComponent<MapCamera>();
        mapCamera.pointerPrefab = new GameObject("Pointer");
        new GameObject("MapCanvas").AddComponent<MapCanvas>().mapCamera = mapCamera;
        EngineLoop.RunFrame();
        LevelPoint point = map.levelPoints.Single(p => p.id == 6);

        point.Unlock();
        point.LevelPointScene.OnDrop();

        Assert.Same(point, map.currentPoint);
        Assert.Contains(point.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Pointer"));
    }
}

public class ElementHintTests : CombatTest
{
    /// <summary>
    /// The element hint is asked to show (the third enemy hit of a phase) with its steps done, or
    /// while the fire hero is already the hinted element: no hint is shown and no energy is given.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AHintThatShowsNothingGivesNoEnergy(bool stepLeft)
    {
        hero.MyGameObject = new GameObject("Hero");
        hero.MyGameObject.AddComponent<HeroSpellCaster>();
        var hint = new GameObject("ChooseElementHint").AddComponent<ChooseElementHint>();
        hint.targetElements = stepLeft ? new[] { ElementType.Fire } : new ElementType[0];
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        int energy = player.CurrentEnergy;

        hint.ShowHint();

        Assert.Equal(energy, player.CurrentEnergy);
    }
}

public class PrincessCartTests : CombatTest
{
    /// <summary>
    /// The first stage's princess scene as its prefab holds it: the focus cinematic, the princess
    /// (with her model) and her cart (100 hit points, hit by zombies). After the intro the cart is
    /// armed; zombie hits that bring it below 20 make it invulnerable, so it cannot be destroyed.
    /// </summary>
    [Fact]
    public void ZombieHitsAfterTheIntroLeaveTheCartStanding()
    {
        battle.feverManager = battle.gameObject.AddComponent<HeroFeverManager>();
        var scene = new GameObject("PrincessScene");
        scene.AddComponent<FocusPropCinematic>();
        GameObject cartObject = Child(scene, "Cart");
        cartObject.SetActive(false);
        var cart = cartObject.AddComponent<DamagablePropLogic>();
        cart.ignoreGlobalPropDamageMultiplier = true;
        cart.canBeDamagedByZombies = true;
        cart.showHPBar = false;
        cart.doShowDamagedEffect = false;
        cartObject.SetActive(true);
        GameObject princessObject = Child(scene, "Princess");
        princessObject.SetActive(false);
        Child(princessObject, "Model");
        var princess = princessObject.AddComponent<HeroDummyPrincess>();
        princess.damaggableCart = cart;
        princessObject.SetActive(true);
        var zombie = new GameObject("Male") { layer = LayerMask.NameToLayer("Enemy") };

        princess.OnCameraDefocusedAfterIntro();
        // Each hit takes 30 (a zombie's hit counts one and a half times): 70, 40, 10, then none.
        for (int i = 0; i < 4; i++)
            cart.OnApplyDamage(new CalculatedDamageData(20, Relation.none, false, zombie));

        Assert.False(cart.IsDead);
        Assert.Equal(10, cart.CurrentHP);
    }
}

public class SurvivalPropTests : CombatTest
{
    /// <summary>
    /// A survival stage (its floor a stage area of open cells) with a prop spawner holding one prop
    /// pattern (a crate at the floor's centre). Each phase the stage clears the last props and asks
    /// for new ones: the second request places the pattern again.
    /// </summary>
    [Fact]
    public void APropSpawnerWithEveryPatternUsedPlacesThemAgain()
    {
        var utility = SingleInstance<PinballUtility>.Instance;
        utility.canvas = new GameObject("Canvas").AddComponent<Canvas>();
        utility.movieMaskPrefab = new GameObject("MovieMask");
        utility.movieMaskPrefab.SetActive(false);
        utility.movieMaskPrefab.AddComponent<MovieMaskGroup>();
        Part<Image>(utility.movieMaskPrefab, "Top");
        Part<Image>(utility.movieMaskPrefab, "Bottom");
        var stageObject = new GameObject("Survival stage");
        stageObject.SetActive(false);
        var area = Part<StageArea>(stageObject, "Stage area");
        area.pointList = new List<StageCoordinatePoint>();
        area.BuildCoordinatesInRunTime();
        area.Init();
        area.pointList.ForEach(p => p.isUnlocked = true);
        stageObject.AddComponent<LevelLogic>().data = ScriptableObject.CreateInstance<LevelLogicData>();
        stageObject.SetActive(true);
        typeof(BattleController).GetField("stages", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(battle, new List<LevelLogic> { stageObject.GetComponent<LevelLogic>() });
        var spawner = Part<SurvivalModePropSpawner>(stageObject, "Prop spawner");
        var pattern = Part<SurvivalModePropPattern>(spawner.gameObject, "Crates");
        pattern.preSettings = new List<SurvivalModePropPattern.Settings> { new SurvivalModePropPattern.Settings() };
        pattern.list = new List<SurvivalModePropPattern.Unit> { new SurvivalModePropPattern.Unit { prefab = new GameObject("Crate") } };
        EngineLoop.RunFrame();

        for (int phase = 0; phase < 2; phase++)
        {
            spawner.Clear();
            spawner.StartCoroutine(spawner.Spawn());
            EngineLoop.Run(30);
        }

        Assert.Single(pattern.GetComponentsInChildren<Transform>(), t => t.name == "Crate(Clone)");
    }
}

public class SwitchHeroTutorialTests : BattleTest
{
    /// <summary>
    /// The switch-hero tutorial of a stage reached with one hero (the battle UI's hero list holding
    /// fewer than two icons): it freezes play, finds nothing to switch to and completes; play,
    /// input, the reload button and the screen mask are as they were before it.
    /// </summary>
    [Fact]
    public void ASwitchHeroTutorialWithOneHeroLeavesThePlayAsItWas()
    {
        new GameObject("InputController").AddComponent<InputController>();
        var canvas = new GameObject("BattleCanvas");
        var mask = Part<Image>(canvas, "TutorialScreenMask").gameObject.AddComponent<UITutorialScreenMask>();
        Child(canvas, "HeroAvatars");
        var reload = new GameObject("ReloadButton");
        reload.SetActive(false);
        var reloadButton = reload.AddComponent<BattleButtonReload>();
        reloadButton.button = Part<Button>(reload, "Button");
        reload.SetActive(true);
        var heroes = new GameObject("HeroSequenceUI");
        heroes.SetActive(false);
        var heroSequenceUI = heroes.AddComponent<HeroSequenceUI>();
        heroSequenceUI.waitingHeroPanel = Child(heroes, "Waiting").transform;
        heroes.SetActive(true);
        BattleUILogic ui = SingleInstance<BattleUILogic>.Instance;
        ui.battleButtonReload = reloadButton;
        ui.heroSequenceUI = heroSequenceUI;
        EngineLoop.RunFrame();
        var tutorial = new GameObject("SwitchHeroTutorial").AddComponent<SwitchHeroTutorial>();

        tutorial.EnterTutorial();
        RunSeconds(2f);

        Assert.False(battle.inTutorial);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(SingleInstance<InputController>.Instance.canInput);
        Assert.False(reloadButton.forceHidden);
        Assert.Equal(0, mask.transform.GetSiblingIndex());
    }
}
