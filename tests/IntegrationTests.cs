using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Area730.Notifications;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class ReviveTests : CombatTest
{
    /// <summary>
    /// The zombie pool started on a table of one pooled zombie (health 60, twice that at tier 2),
    /// and the zombie's prefab as the pool keeps it (its inactive copy, with the parts a zombie
    /// prefab carries), since the stand-in's Resources gives blank prefabs.
    /// </summary>
    static ZombiePool PoolOfWalkers()
    {
        // The tier multipliers are read by tier number: tier 1 keeps 60 health, tier 2 doubles it
        // to 120, which the spawn test relies on.
        var row = new ZombieData { name = "Walker", star = 1, useObjectPool = true, Health = 60f, MovementSpeed = 1f };
        row.upgradeDataList.Add(new ZombieData.UpgradeData { AttributeName = CharacterAttributeName.Health, tierMultipliers = new[] { 1f, 2f } });
        // The pool reads its table from the controller's configuration under the "zombie" key, so
        // the configuration must be in place before Init starts.
        Singleton<GlobalGameController>.Instance.m_Configuration = new ConfigurationDataRaw { files = { { "zombie", JsonUtility.ToJson(new ZombieDatabase { pool = { row } }) } } };
        var pool = Singleton<ZombiePool>.Instance;
        // Init is a coroutine; two frames let it read the table and fill the pool before the
        // prefab below replaces the one it registered.
        pool.StartCoroutine(pool.Init());
        EngineLoop.Run(2);

        var prefab = new GameObject("Walker");
        // The prefab stays inactive so that only the copies the pool hands out run their
        // components.
        prefab.SetActive(false);
        prefab.transform.SetParent(pool.transform);
        prefab.layer = LayerMask.NameToLayer("Enemy");
        prefab.AddComponent<CapsuleCollider>();
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<EffectableObject>();
        prefab.AddComponent<ZombieLogic>();
        var logic = prefab.AddComponent<DamagableZombieLogic>();
        // Damage numbers and the HP bar are switched off, so the zombie does not need the UI
        // objects they would draw into.
        logic.doShowDamage = false;
        logic.showHPBar = false;
        prefab.AddComponent<GOAdditionalParameters>();
        // prefabDictionary is private, and the blank prefab Init registered under "Walker" is
        // overwritten with this one.
        var prefabs = (Dictionary<string, GameObject>)typeof(ZombiePool).GetField("prefabDictionary", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pool);
        prefabs["Walker"] = prefab;
        return pool;
    }

    /// <summary>The hero's object as its prefab holds it, its attributes taken from the test's hero.</summary>
    DamagableHeroLogic HeroObject()
    {
        // Both logic components are added while the object is inactive, so their enable and start
        // code runs only once both exist.
        var go = new GameObject("Hero");
        go.SetActive(false);
        var logic = go.AddComponent<DamagableHeroLogic>();
        go.AddComponent<HeroLogic>();
        go.SetActive(true);
        // The hero's attributes reach every component that takes a Character through the event
        // system, as the game does when it spawns a hero.
        ExecuteEvents.Execute<IAttributeContainerReference<Character>>(go, null, (x, y) => x.SetClassInstance(hero));
        return logic;
    }

    [Fact]
    public void ASpawnedZombieHasItsTablesHealthAtItsTierTimesTheMultiplierAndIsRevivedWhenReused()
    {
        // The pool needs the test's stage for the spawned walker's parent.
        ZombiePool pool = PoolOfWalkers();

        // Spawn at tier 2 with a factor of 1.5 gives a maximum of 60 × 2 = 120, and a current HP
        // of 120 × 1.5 = 180, which is above the maximum.
        GameObject walker = pool.Spawn("Walker", Vector3.zero, Quaternion.identity, stage.transform, 1.5f, 2);
        var logic = walker.GetComponent<DamagableZombieLogic>();
        Assert.Equal(120, logic.MaxHP);
        Assert.Equal(180, logic.CurrentHP);

        // The death is sent as the game sends it; returning the walker to the pool then leaves it
        // dead until the next spawn revives it.
        ExecuteEvents.Execute<IDeath>(walker, null, (x, y) => x.OnDeath());
        pool.Add(walker);
        // A reuse at tier 1 with a factor of 1 must give back the same object with 60 × 1 × 1 = 60
        // HP and the dead flag cleared.
        GameObject reused = pool.Spawn("Walker", Vector3.zero, Quaternion.identity, stage.transform, 1f, 1);

        Assert.Same(walker, reused);
        Assert.False(logic.IsDead);
        Assert.Equal(60, logic.CurrentHP);
    }

    /// <summary>
    /// The heroes are revived between stages with a tenth of their health (Player.ReviveAll): a
    /// fallen hero comes back with it, a standing one keeps what it has.
    /// </summary>
    [Theory]
    [InlineData(true, 16)]
    [InlineData(false, 100)]
    public void ReviveAllBringsAFallenHeroBackAndLeavesAStandingOnesHitPoints(bool fallen, int hitPoints)
    {
        // The test's hero gives a maximum of 160.
        DamagableHeroLogic logic = HeroObject();
        Assert.Equal(160, logic.MaxHP);
        logic.CurrentHP = 100;
        if (fallen)
        {
            // As the hero's OnDeath leaves it.
            logic.IsDead = true;
            // Both flags are set, because a dead flag alone at 100 HP would not show whether
            // ReviveAll restores health or keeps it.
            logic.CurrentHP = 0;
        }

        // With a fraction of 0.1, a fallen hero comes back with 160 × 0.1 = 16 HP; a standing one
        // keeps its 100.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.ReviveAll(0.1f);

        Assert.False(logic.IsDead);
        Assert.Equal(hitPoints, logic.CurrentHP);
    }

    /// <summary>
    /// The level-up event is shared by every hero: only the hero that levelled has its hit points
    /// reset and healed; a teammate keeps its own.
    /// </summary>
    [Fact]
    public void AHeroLevellingUpLeavesATeammatesHitPointsAlone()
    {
        DamagableHeroLogic logic = HeroObject();
        logic.CurrentHP = 100;

        // The teammate's level change fires the shared level-up event while this hero's HP sits at
        // 100, below its 160 maximum.
        Hero other = MakeHero(ElementType.Water);
        other.Level = 2;

        // Neither the maximum nor the current HP may move, since the levelling hero is a different
        // one.
        Assert.Equal(160, logic.MaxHP);
        Assert.Equal(100, logic.CurrentHP);
    }
}

public class UiButtonTests : UiTest
{
    /// <summary>The card of a passive skill, opened for a hero holding one passive (its other slots empty).</summary>
    [Theory]
    [InlineData("passive_shield", false)]
    [InlineData("passive_thorns", true)]
    public void TheSkillCardOffersToEquipOnlyASkillTheHeroHasNotEquipped(string skill, bool offered)
    {
        // The card reads the hero it edits from the overlay's skill panel, so both are built
        // before the card.
        var overlay = new GameObject("CanvasOverlay").AddComponent<UI_CanvasOverlay>();
        overlay.SkillPanel = Panel<UI_SkillPanel>("SkillPanel");
        var hero = new Hero("Starter");
        hero.LoadData(new HeroData { id = 10001, name = "Starter", star = 1 });
        // Only one passive is equipped, so the card shows both passive slot buttons only when the
        // loaded skill differs from it.
        hero.EquipSkill("passive_shield", SkillMetaData.Genre.passive, 2, 1);
        overlay.SkillPanel.CurrentHero = hero;
        UI_SkillCardPanel card = SkillCard();
        // An empty hero pool keeps heroes from earlier tests out of the card's lookups.
        Singleton<HeroPool>.Instance.heros = new List<Hero>();
        // The skills' texts, as the text database loads them.
        Singleton<TextDatabase>.Instance.uielementData.skillStrings = new List<SkillMetaData.SkillString> {
            new SkillMetaData.SkillString { className = skill, name = skill, description_1 = "Blocks [1] hit" } };

        // The card looks up its text by the skill's class name in skillStrings, which is why that
        // list holds an entry named after the skill.
        card.loadSkill(new SkillMetaData(new SkillMetaData.SerializedData { id = skill, genre = SkillMetaData.Genre.passive }), 1, false);

        // Both slot buttons must agree: shown together for a new passive, hidden together for the
        // one already equipped.
        Assert.Equal(offered, card.passiveIButton.activeSelf && card.passiveIIButton.activeSelf);
    }

    [Fact]
    public void ARealMoneyItemGoesToBillingNotToTheQuickBuyPanel()
    {
        // The product id must match between the catalog, the Purchaser and the panel's item, or
        // the purchase would not be recognised as the catalog item.
        const string product = "gems_pack_small";
        // Logged in, with the catalog the game reads at login.
        PlayFab.PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = "buyer", CreateAccount = true }, r => { }, e => { });
        PlayFab.PlayFabBackend.SetCatalog(Singleton<PlayFabManager>.Instance.CatalogName, new List<CatalogItem> { new CatalogItem { ItemId = product } });
        // The manager reads the catalog as it does at login, so the item is known with its ids
        // before the panel prices it.
        Singleton<PlayFabManager>.Instance.getCatalogItems(Singleton<PlayFabManager>.Instance.CatalogName);
        canvas.iapLoadingPanel = Part<UI_LoadingPanel>(canvas.gameObject, "IapLoadingPanel");
        new GameObject("PriceColors").AddComponent<UI_Global_PriceColorImage>();
        var overlay = new GameObject("CanvasOverlay").AddComponent<UI_CanvasOverlay>();
        new GameObject("PanelController").AddComponent<UI_PanelController>();
        overlay.QuickbuyPanel = Panel<UI_QuickbuyPanel>("QuickbuyPanel");
        var purchaser = Singleton<Purchaser>.Instance;
        // One frame lets the new singletons and panels run their start code before the Purchaser
        // is given its product.
        EngineLoop.RunFrame();
        purchaser.addProduct(product, ProductType.Consumable);
        purchaser.InitPurchaser(ok => { });
        var failed = new List<string>();
        Purchaser.OnPurchaserFailed onFail = (id, reason) => failed.Add(id);
        // onPurchaserFailCallback is static, so the handler is removed after the purchase; a
        // handler left attached would outlive this test.
        Purchaser.onPurchaserFailCallback += onFail;

        // The panel's parts are built as its prefab holds them, because setItem and
        // onClickPurchase write into each of them.
        var panel = Panel<UI_PurchaseDescriptionPanel>("PurchaseDescriptionPanel");
        GameObject content = panel.foreground;
        panel.itemImage = Part<Image>(content, "ItemImage");
        panel.itemName = Part<TextMeshProUGUI>(content, "ItemName");
        panel.itemAmount = Part<TextMeshProUGUI>(content, "ItemAmount");
        panel.itemDescription = Part<Text>(content, "ItemDescription");
        panel.purchaseButton = Part<Image>(content, "PurchaseButton").gameObject.AddComponent<Button>();
        panel.purchaseButtonText = Part<TextMeshProUGUI>(panel.purchaseButton.gameObject, "Text");
        panel.itemCostImage = Part<Image>(panel.purchaseButton.gameObject, "CostImage");
        panel.itemPrice = Part<TextMeshProUGUI>(panel.purchaseButton.gameObject, "Price");
        panel.purchase10Panel = Child(content, "Purchase10Panel");
        panel.tierupButton = Child(content, "TierupButton");
        panel.rarelegButton = Child(content, "RarelegButton");
        // A price in the real-money code sends the press to the Purchaser instead of asking for
        // in-game currency.
        panel.setItem(product, PlayFabManager.realMoneyCode, 199, "main", "gems", null, "Gems", "A few gems", 100, null, 199, true);
        panel.onClickPurchase();
        // Five frames let the Purchaser answer; its failure must report the product id once.
        EngineLoop.Run(5);
        Purchaser.onPurchaserFailCallback -= onFail;

        // After the failed billing the purchase button is usable again, and the quick-buy panel
        // stays closed because no in-game currency was asked for.
        Assert.True(panel.purchaseButton.interactable);
        Assert.Equal(new[] { product }, failed);
        Assert.False(IsOpen(overlay.QuickbuyPanel));
    }

    [Fact]
    public void MutingTheMusicStopsItKeepsItSilentAndUnmutingPlaysItAgain()
    {
        var audio = Singleton<AudioManager>.Instance;
        // The music source and its logic are created here, because the manager's prefab would
        // normally provide them.
        audio.audioSource_BGM = audio.gameObject.AddComponent<AudioSource>();
        audio.bgmManager = audio.gameObject.AddComponent<BGMAudioLogic>();
        audio.bgmManager.battleBGM = new AudioClip();
        audio.bgmManager.bossBattleBGM = new AudioClip();
        UI_SettingsPopupPanel panel = SettingsPopup();
        // Starting the battle music coroutine is what makes the source play before the first mute.
        audio.bgmManager.StartCoroutine(audio.bgmManager.BattleBGMCoroutine());
        Assert.True(audio.audioSource_BGM.isPlaying);

        panel.pressBGMButton();
        Assert.False(audio.audioSource_BGM.isPlaying);
        // A boss track requested while muted must stay silent, yet it is remembered: unmuting
        // plays the boss clip, not the battle one.
        audio.bgmManager.PlayBossBattleBGM();
        Assert.False(audio.audioSource_BGM.isPlaying);

        panel.pressBGMButton();
        Assert.True(audio.audioSource_BGM.isPlaying);
        Assert.Same(audio.bgmManager.bossBattleBGM, audio.audioSource_BGM.clip);
    }
}

public class EventAndNotificationTests : MetaTest
{
    [Fact]
    public void AClaimedEventTierShowsAsClaimedOnceTheServerGrantsIt()
    {
        // currentAmount 2 against a tier needing 2 makes the tier claimable, so init shows the
        // claim button.
        var rule = new Activity_CompleteLevel { ruleID = "win_levels", currentAmount = 2 };
        var tier = new tieredActivityReward { neededAmount = 2 };
        var row = new GameObject("TieredRewardPanel").AddComponent<UI_EventPanel_TieredRewardPanel>();
        row.rewardPanelTransform = new GameObject("Rewards").transform;
        row.claimButton = new GameObject("Claim");
        row.claimButtonText = row.claimButton.AddComponent<TextMeshProUGUI>();
        row.claimedAndUnavailableButton = new GameObject("Claimed");
        row.claimedAndUnavailableText = row.claimedAndUnavailableButton.AddComponent<TextMeshProUGUI>();
        row.eventPanelTitleText = new GameObject("Title").AddComponent<Text>();
        row.conditionsText = new GameObject("Conditions").AddComponent<Text>();
        row.progressText = new GameObject("Progress").AddComponent<Text>();
        row.progressBarImage = new GameObject("ProgressBar").AddComponent<Image>();
        // Index 0 is the tier's position; the claim records that same index in the rule's
        // ClaimedRewards.
        row.init(0, tier, rule);
        Assert.True(row.claimButton.activeSelf);

        row.onPressed();
        EngineLoop.RunFrame();

        Assert.Equal(new[] { 0 }, rule.ClaimedRewards);
        Assert.False(row.claimButton.activeSelf);
        Assert.Equal(Singleton<TextDatabase>.Instance.uielementData.claimed, row.claimedAndUnavailableText.text);
    }

    /// <summary>The app goes to the background with vitality 2 of 10 (GlobalGameController.OnApplicationFocus).</summary>
    [Fact]
    public void GoingToTheBackgroundSchedulesTheInactivityAndTheFullEnergyNotificationsUnderTheirOwnIds()
    {
        // The controller skips its focus handling until it is initialized, and it reads the
        // recharge settings from its private globalSetting.
        GlobalGameController.initialized = true;
        typeof(GlobalGameController).GetField("globalSetting", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, new GlobalSettings());
        playFab.vitalityRechargeTime = new VirtualCurrencyRechargeTime { RechargeMax = 10, SecondsToRecharge = 600 };
        playFab.vitalityRefreshTimer = 600f;
        player.bank[ItemType.vitality] = 2;
        // Clearing all notifications first makes the scheduled set hold exactly what this pause
        // adds.
        AndroidNotifications.cancelAll();

        // Pausing raises the engine's focus event, which schedules the notifications.
        EngineLoop.SetPaused(true);

        var scheduled = AndroidNotifications.Scheduled;
        // The full-energy notification is scheduled under id 2 and the inactivity one under its
        // own id; neither replaces the other.
        Assert.Equal(new[] { PlayFabManager.notification_id_inactivity, 2 }, scheduled.Keys.OrderBy(id => id));
        Assert.Equal(Singleton<TextDatabase>.Instance.uielementData.notification_inactivity, scheduled[PlayFabManager.notification_id_inactivity].body);
        Assert.Equal(Singleton<TextDatabase>.Instance.uielementData.notification_vitalifyFull, scheduled[2].body);
        // Vitality 2 of 10 leaves 8 units: the next arrives after the 600 s the timer has left,
        // and the other 7 are taken at 1800 s each, so (1800 × 7 + 600) × 1000 = 13,200,000 ms.
        Assert.Equal((1800L * 7 + 600) * 1000, scheduled[2].delayMilliseconds);
    }
}

public class BattleResultScoreTests : BattleTest
{
    /// <summary>
    /// The result page's score rows of an elite win, as ShowVicotryCoroutine starts them once the
    /// page is in place (its OnEnable takes the rating logic and its parameters).
    /// </summary>
    [Fact]
    public void TheScoreRowsNameTheBattlesCounts()
    {
        // The difficulty is elite, so the page builds the score rows of an elite win.
        battle.CurrentDifficulty = LevelDifficulty.elite;
        // Three thresholds give the rating its star steps; the rows only need the parameters to be
        // present.
        levelData.starRatingParameters.thresholds.AddRange(new float[] { 1, 2, 3 });
        rating.parameters = levelData.starRatingParameters;
        battle.currentHeroDeaths = 2;
        battle.totalDamageCountReceived = 7;
        battle.ballLossRetrieve = 3;
        var page = new GameObject("ResultPage").AddComponent<UIBattleResultPage>();
        page.scoreList = new GameObject("ScoreList").transform;
        page.ratingItem = new GameObject("RatingItem");
        var item = page.ratingItem.AddComponent<UIStarRatingItemLogic>();
        item.descr = Part<Text>(page.ratingItem, "Description");
        item.score = Part<Text>(page.ratingItem, "Score");
        // OnEnable would set these two private fields; they are set directly here because the page
        // is never enabled through its normal path.
        typeof(UIBattleResultPage).GetField("starRatingLogic", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, rating);
        typeof(UIBattleResultPage).GetField("param", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, rating.parameters);

        // ShowStarRatingCoroutine is private; two seconds of frames let it add every row under
        // scoreList from the ratingItem template.
        page.StartCoroutine((IEnumerator)typeof(UIBattleResultPage).GetMethod("ShowStarRatingCoroutine", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null));
        RunSeconds(2f);

        var rows = page.scoreList.GetComponentsInChildren<UIStarRatingItemLogic>().Select(r => r.descr.text);
        // Each row's text carries the battle's count in a fixed order: deaths, damage taken, time
        // spent, balls lost.
        Assert.Equal(new[] { "Heros died 2 times", "Taken 7 damages", "Spend " + battle.CurrentBattleTime + "s", "Ball droped 3 times" }, rows);
    }

}

public class LaboratoryPanelTests : LaboratoryTest
{
    /// <summary>
    /// The satellite at tier 1 with the 20 tier-1 stones its next tier costs: the laboratory's dot
    /// counts it, and the tier-2 node asks those 20 and shows the upgrade button, whose press buys
    /// the tier.
    /// </summary>
    [Fact]
    public void TheNextTiersNodeAsksTheStonesItsPressTakes()
    {
        // The text database loads through an enumerator; running it to its end here fills the enUS
        // texts at once, without frames.
        var text = Singleton<TextDatabase>.Instance.Init(Language.enUS);
        while (text.MoveNext()) { }
        // isNew is false so the new flag does not mark the satellite; the dot count then comes
        // only from the affordable next tier.
        var satellite = new PowerupMetaData(PowerUp.Genre.satellite, 1, 1) { isNew = false };
        player.currentSave.upData.powerupsSaveData.Add(satellite);
        // Twenty tier-1 stones are exactly the cost of tier 2, which the dot and the node read as
        // enough.
        player.items.Add(new ItemMetaData("stone_satellite_1", "stone-1", 20));
        var panel = overlay.PowerupCardPanel = LaboratoryPowerupTests.CardPanel();

        Assert.Equal(1, arkPanel.recountPowerupDots());
        lab.loadPanel();
        // Pressing the first laboratory row opens the powerup card, whose node 1 is the tier above
        // the current one.
        Rows<UI_Laboratory_PowerupItem>(lab.powerupPanel)[0].onPressed();
        var node = Rows<UI_PowerupPanelNode>(panel.gameObject)[1];
        // The node reads the held stones against the needed ones as "held/needed"; with enough
        // held, it hides the stone panel and shows the upgrade button.
        Assert.Equal("20/20", node.currentStoneCount.text);
        Assert.False(node.UI_StonePanel.activeSelf);
        Assert.True(node.upgradeButton.gameObject.activeSelf);

        // The press pays the stones and raises the tier in the save data.
        node.OnNodePressed();
        Assert.Equal(2, satellite.tier);
    }

    /// <summary>A known zombie card and a research at level 3 are listed in the laboratory with the elite frame.</summary>
    [Fact]
    public void AListedCardHasTheFrameOfItsLevel()
    {
        lab.eliteCard = Sprite("elite");
        // A card level of 3 selects the elite frame, both for the zombie card and for the research
        // card.
        player.currentSave.zombieData.knownZombies.Add(new ZombieCardMetaData("Male", 1, false) { cardLevel = 3 });
        player.currentSave.upData.researchSaveData.Find(r => r.rType == researchType.prop_well).cardLevel = 3;

        lab.loadPanel();

        // The first row of each panel holds the only known card of that kind.
        Assert.Equal(lab.eliteCard, Rows<UI_ZombieCardButton>(lab.zombieCardPanel)[0].myCardImage.sprite);
        Assert.Equal(lab.eliteCard, Rows<UI_PropCardButton>(lab.propCardPanel)[0].myCardImage.sprite);
    }

    /// <summary>With the Male met and the Farmer not, the Farmer's card is the normal frame with its picture hidden and opens nothing; the Male's opens.</summary>
    [Fact]
    public void ACardNotYetMetIsAnEmptyFrameThatOpensNothing()
    {
        lab.normalCard = Sprite("normal");
        // The Male is known and the Farmer is only in the pool's list, so the Farmer is listed but
        // not met.
        player.currentSave.zombieData.knownZombies.Add(new ZombieCardMetaData("Male", 1, false));
        var farmer = new Zombie("Farmer");
        farmer.LoadData(new ZombieData { name = "Farmer", tiers = { new ZombieData.ZombieCardStructure { associatedTier = 1, iconPath = "male_1" } } });
        Singleton<ZombiePool>.Instance.zombies.Add(farmer);

        lab.loadPanel();
        var cards = Rows<UI_ZombieCardButton>(lab.zombieCardPanel);
        Assert.Equal(lab.normalCard, cards[2].myCardImage.sprite);
        // The picture of a card not yet met is hidden by a fully transparent colour rather than
        // removed.
        Assert.Equal(0f, cards[2].myZombieImage.color.a);

        // The press on the unmet card opens nothing, while the known card's press opens the zombie
        // card panel.
        cards[2].onPressed();
        Assert.False(IsOpen(overlay.ZombieCardPanel));
        cards[0].onPressed();
        Assert.True(IsOpen(overlay.ZombieCardPanel));
    }
}

public class EnergyCountdownTests : BackendTest
{
    /// <summary>The vitality recharge's countdown that the login's data starts (the energy panel shows it) runs with the frames.</summary>
    [Fact]
    public void TheVitalityRechargeCountdownRunsAfterTheLogin()
    {
        // The recharge is set before the login, because the login reads the virtual currency data
        // that starts the countdown.
        PlayFab.PlayFabBackend.SetVirtualCurrencyRecharge(PlayFabManager.vitalityCode, 48, 30);
        LogInThroughTheGame();
        // Reading the title data after the login gives the countdown its starting value.
        playFab.updateCurrentUserTitleData();
        float timer = playFab.vitalityRefreshTimer;

        // 3600 frames count as about 60 s of engine time, so the timer must drop by 60 s, give or
        // take one.
        EngineLoop.Run(60 * 60);

        Assert.InRange(playFab.vitalityRefreshTimer, timer - 61f, timer - 59f);
    }

    /// <summary>
    /// The energy panel opened with the countdown at 0 (as the video reward and the refill leave it)
    /// asks the server for the balances; the answer starts the countdown again.
    /// </summary>
    [Fact]
    public void TheEnergyPanelPastTheCountdownStartsItAgainFromTheServersAnswer()
    {
        PlayFab.PlayFabBackend.SetVirtualCurrencyRecharge(PlayFabManager.vitalityCode, 48, 10);
        PlayFab.PlayFabBackend.SetVirtualCurrency(playFabId, PlayFabManager.vitalityCode, 5);
        LogInThroughTheGame();
        playFab.updateCurrentUserTitleData();
        // A timer at 0 is what makes the panel ask the server instead of counting on.
        playFab.vitalityRefreshTimer = 0f;
        // The free refills are set at their limit.
        player.currentSave.basicData.energyPurchasesAttempted = game.CurrentGlobalSetting.MAX_FREEENERGY;
        player.currentSave.tutorialData.hasChooseVT = true;
        new GameObject("PanelController").AddComponent<UI_PanelController>();
        new GameObject("PriceColors").AddComponent<UI_Global_PriceColorImage>();
        var energy = new GameObject("EnergyPanel").AddComponent<UI_EnergyPanel>();
        energy.background = Child(energy.gameObject, "Background");
        energy.foreground = Child(energy.gameObject, "Foreground");
        energy.textbox = Part<Text>(energy.foreground, "Text");
        energy.resetTextbox = Part<Text>(energy.foreground, "ResetText");
        energy.priceText = Part<TextMeshProUGUI>(energy.foreground, "Price");
        energy.inactivePriceText = Part<TextMeshProUGUI>(energy.foreground, "InactivePrice");
        energy.activeRefillButton = Child(energy.foreground, "RefillButton");
        energy.deactiveRefillButton = Child(energy.foreground, "RefillButtonOff");

        energy.showPanel();
        // Ninety frames cover the panel's half-second checks, the request, the answer and the
        // redraw.
        EngineLoop.Run(90); // the panel looks each half second: it asks, the answer comes, it shows

        // The answer restarts the timer at a positive value, and the panel shows it as hours,
        // minutes and seconds in two digits each.
        Assert.InRange(playFab.vitalityRefreshTimer, 1f, 1800f);
        Assert.Matches(@"^\d\d:\d\d:\d\d$", energy.textbox.text);
    }
}
