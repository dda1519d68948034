/*
 * Sets up a shared meta-game world and runs the shop, real-money purchaser, friends, quest, battle
 * reward, hero, energy, event and login reward logic against it. MetaTest builds the global canvas
 * parts, fills the global controller with empty init data and configuration, builds its player
 * through the private LoadPlayer and logs a player in on PlayFabBackend, whose id becomes the
 * player's saved id. Derived classes feed data straight into the controller's configuration or the
 * backend, call the game's own methods, then run EngineLoop frames before reading what the
 * callbacks set. Handlers they add to the game's static events are removed in Dispose before the
 * base Dispose, so no test's handler outlives it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// The meta game's world: the global controller with its player (made as the controller makes it),
/// the global canvas parts the backend calls show and hide, and a player logged in on the backend.
/// </summary>
public abstract class MetaTest : GameTest
{
    protected readonly GlobalGameController game;
    protected readonly Player player;
    protected readonly PlayFabManager playFab;
    /// <summary>
    /// The id answered for the "meta-player" custom id; tests that log other players in log this
    /// custom id in again afterwards.
    /// </summary>
    protected readonly string playFabId;

    protected MetaTest()
    {
        // Each part is a bare GameObject holding only its one component, and none of them is
        // parented to the canvas object.
        var canvas = new GameObject("GlobalCanvas").AddComponent<UIGlobalCanvas>();
        canvas.loadingPage = new GameObject("LoadingPage").AddComponent<LoadingPage>();
        canvas.waitingPanel = new GameObject("WaitingPanel").AddComponent<UI_LoadingPanel>();
        canvas.iapLoadingPanel = new GameObject("IapLoadingPanel").AddComponent<UI_LoadingPanel>();

        // The init data and configuration are replaced with new empty objects before LoadPlayer
        // runs; LoadPlayer is private, so it is found and invoked through reflection with no
        // arguments.
        game = Singleton<GlobalGameController>.Instance;
        game.m_initData = new GlobalGameInitData();
        game.m_Configuration = new ConfigurationDataRaw();
        typeof(GlobalGameController).GetMethod("LoadPlayer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null);
        player = game.CurrentPlayer;
        playFab = Singleton<PlayFabManager>.Instance;
        // The backend account's id is copied into the player's meta info so the player is tied to
        // the account logged in here.
        playFabId = LogIn("meta-player", null);
        player.metaInfo.savedID = playFabId;
    }

    public override void Dispose()
    {
        // The player's OnEnable hooked it to the game's static events: unhook it as the engine would.
        if (player != null)
            player.gameObject.SetActive(false);
        // The player is deactivated before base.Dispose resets the engine loop.
        base.Dispose();
    }

    /// <summary>The player's balance of a currency on the server.</summary>
    protected static int ServerBalance(string code)
    {
        // The -1 stays only when the success callback never runs within the frame, as on an error;
        // a currency missing from a successful answer gives 0, because TryGetValue sets its out
        // value to the default.
        int balance = -1;
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), r => r.VirtualCurrency.TryGetValue(code, out balance), e => { });
        // One frame lets the inventory answer reach the callback before the balance is read.
        EngineLoop.RunFrame();
        return balance;
    }

    /// <summary>Logs a player in on the backend (making the account), with a display name; answers its id.</summary>
    protected static string LogIn(string customId, string displayName)
    {
        // CreateAccount makes the account on first use; a failed login throws from the error
        // callback instead of going unnoticed.
        PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = customId, CreateAccount = true }, r => { }, e => throw new Exception(e.ErrorMessage));
        if (displayName != null)
            PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = displayName }, r => { }, e => throw new Exception(e.ErrorMessage));
        // The id is read from the backend's current login rather than from the callback's result,
        // so it is whoever logged in last.
        return PlayFabBackend.LoggedInPlayFabId;
    }
}

public class MetaShopTests : MetaTest
{
    /// <summary>
    /// The same id is put in the catalog and in the store, so the store item refers to the catalog
    /// item.
    /// </summary>
    const string ReviveItem = "revive_after_battle";

    /// <summary>The miscellaneous store sells the after-battle revive for gems, as the catalog tags it.</summary>
    void OpenStore(int gemPrice)
    {
        // One price dictionary is shared by the catalog item and the store item; for example
        // OpenStore(10) gives both a price of 10 in the gem currency.
        var prices = new Dictionary<string, uint> { { PlayFabManager.gemCode, (uint)gemPrice } };
        PlayFabBackend.SetCatalog(playFab.CatalogName, new List<CatalogItem> {
            new CatalogItem { ItemId = ReviveItem, Tags = new List<string> { "ReviveAfter" }, VirtualCurrencyPrices = prices } });
        PlayFabBackend.SetStore(playFab.CatalogName, playFab.MiscellaneousStoreName, new List<StoreItem> {
            new StoreItem { ItemId = ReviveItem, VirtualCurrencyPrices = prices } });
        playFab.getCatalogItems(playFab.CatalogName);
        EngineLoop.Run(2); // the catalog, then the store it asks for
    }

    /// <summary>
    /// Answers null when no onMiscPurchase answer arrives within one frame, otherwise the answer's
    /// true or false.
    /// </summary>
    bool? Buy(StoreItem item)
    {
        bool? answer = null;
        PlayFabManager.OnMiscPurchase listener = ok => answer = ok;
        PlayFabManager.onMiscPurchase += listener;
        // The listener is removed in finally so that a throwing purchase does not leave it on the
        // static event for later tests.
        try { playFab.purchaseMiscItem(item); EngineLoop.RunFrame(); }
        finally { PlayFabManager.onMiscPurchase -= listener; }
        return answer;
    }

    /// <summary>
    /// If the inventory callback does not run, the empty list made here is what is returned.
    /// </summary>
    List<string> ServerItems()
    {
        var items = new List<string>();
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), r => items = r.Inventory.Select(i => i.ItemId).ToList(), e => { });
        EngineLoop.RunFrame();
        return items;
    }

    [Fact]
    public void BuyingTheReviveWithEnoughGemsTakesThePriceOffHereAndOnTheServer()
    {
        // Worked case: 25 gems on the server and a price of 10 leave 15 both in the player's bank
        // and on the server, with one revive item in the inventory.
        PlayFabBackend.SetVirtualCurrency(playFabId, PlayFabManager.gemCode, 25);
        OpenStore(10);
        playFab.getVirtualCurrency();
        EngineLoop.RunFrame();
        // getVirtualCurrency plus one frame copies the server balance into the player's bank
        // before any purchase.
        Assert.Equal(25, player.getFromBank(ItemType.gems));

        Assert.True(Buy(playFab.miscItemData.postBattleReviveItem));

        Assert.Equal(15, player.getFromBank(ItemType.gems));
        Assert.Equal(15, ServerBalance(PlayFabManager.gemCode));
        Assert.Equal(new[] { ReviveItem }, ServerItems());
    }

    [Fact]
    public void TooFewGemsRefusesThePurchaseAndChangesNothing()
    {
        // A balance of 9 is one short of the price of 10, so the purchase is answered false and
        // both balances and the inventory stay as they were.
        PlayFabBackend.SetVirtualCurrency(playFabId, PlayFabManager.gemCode, 9);
        OpenStore(10);
        playFab.getVirtualCurrency();
        EngineLoop.RunFrame();

        Assert.False(Buy(playFab.miscItemData.postBattleReviveItem));

        Assert.Equal(9, player.getFromBank(ItemType.gems));
        Assert.Equal(9, ServerBalance(PlayFabManager.gemCode));
        Assert.Empty(ServerItems());
    }
}

public class MetaPurchaserTests : MetaTest
{
    const string Product = "gems_pack_small";

    readonly List<string> bought = new List<string>();
    readonly List<string> failed = new List<string>();

    /// <summary>
    /// Gets the purchaser singleton, lets one frame run, adds the product, then initializes; the
    /// ready flag is asserted right after InitPurchaser with no frame in between, so the init
    /// answer must arrive within the call.
    /// </summary>
    Purchaser ReadyPurchaser()
    {
        var purchaser = Singleton<Purchaser>.Instance;
        EngineLoop.RunFrame();
        purchaser.addProduct(Product, ProductType.Consumable);
        bool? ready = null;
        purchaser.InitPurchaser(ok => ready = ok);
        Assert.True(ready);
        // bought.Add makes a new delegate here and another in Dispose, but delegates to the same
        // method on the same list are equal, so the removal matches this one.
        Purchaser.onPurchaserCallback += bought.Add;
        Purchaser.onPurchaserFailCallback += OnFail;
        return purchaser;
    }

    /// <summary>
    /// Only the product id is recorded; the failure reason is ignored.
    /// </summary>
    void OnFail(string id, string reason) { failed.Add(id); }

    public override void Dispose()
    {
        Purchaser.onPurchaserCallback -= bought.Add;
        Purchaser.onPurchaserFailCallback -= OnFail;
        base.Dispose();
    }

    [Fact]
    public void BuyingARealMoneyItemFailsWhileBillingAnswersUnpaid()
    {
        // Five frames are run after the buy; the failure list must then hold the product exactly
        // once and nothing may have been granted.
        ReadyPurchaser().BuyRealMoneyItem(Product);
        EngineLoop.Run(5);

        Assert.Equal(new[] { Product }, failed);
        Assert.Empty(bought);
    }

    [Fact]
    public void AReceiptThatNeverValidatesGrantsNothingAfterAllRetries()
    {
        ReadyPurchaser();
        // JsonUtility writes the public fields of the Receipt class below into the receipt text
        // handed to the purchase.
        string receipt = JsonUtility.ToJson(new Receipt { Store = "GooglePlay", TransactionID = "t1", Payload = "{\"json\":\"{}\",\"signature\":\"s\"}" });

        UnityPurchasing.CompletePurchaseForTestOnly(Product, receipt);
        // After 7800 frames the IAP loading panel must still be shown; after 1200 more (9000 in
        // all) it must be hidden and nothing granted, per the test's name after all retries.
        EngineLoop.Run(60 * 130);
        Assert.True(Singleton<UIGlobalCanvas>.Instance.iapLoadingPanel.gameObject.activeSelf);
        EngineLoop.Run(60 * 20);

        Assert.False(Singleton<UIGlobalCanvas>.Instance.iapLoadingPanel.gameObject.activeSelf);
        Assert.Empty(bought);
    }

    [Fact]
    public void APurchaseWithoutAReceiptFails()
    {
        ReadyPurchaser();

        // No frames are run: a purchase completed with a null receipt must already be reported as
        // failed when the call returns.
        UnityPurchasing.CompletePurchaseForTestOnly(Product, null);

        Assert.Equal(new[] { Product }, failed);
        Assert.Empty(bought);
    }

    /// <summary>
    /// Serializable so that JsonUtility writes its public fields.
    /// </summary>
    [Serializable]
    public class Receipt { public string Store; public string TransactionID; public string Payload; }
}

public class MetaFriendTests : MetaTest
{
    /// <summary>Another player, who has killed that many zombies.</summary>
    static string Ranked(string customId, string displayName, int kills)
    {
        // Logs this other player in, then sets its Zombies_Killed statistic while it is the
        // logged-in player.
        string id = LogIn(customId, displayName);
        PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = new List<StatisticUpdate> {
            new StatisticUpdate { StatisticName = "Zombies_Killed", Value = kills } } }, r => { }, e => throw new Exception(e.ErrorMessage));
        return id;
    }

    [Fact]
    public void FriendsAreAddedFromTheLeaderboardListedAndRemoved()
    {
        // The nameless player has the most kills, yet the friends expected below are only Ann and
        // Bob; neither it nor the meta player itself is among them.
        Ranked("nameless", null, 40);
        string ann = Ranked("ann", "Ann", 30);
        string bob = Ranked("bob", "Bob", 20);
        // The meta player is logged back in so the friend calls below act for it and not for Bob.
        LogIn("meta-player", null);

        playFab.AddFriendTest();
        EngineLoop.RunFrame(); // the leaderboard's answer: the friends are added
        playFab.GetFriendsList();
        EngineLoop.RunFrame();
        // Both id lists are sorted before comparing, so the order the friends come back in does
        // not matter.
        Assert.Equal(new[] { ann, bob }.OrderBy(x => x), playFab.friendList.Select(f => f.FriendPlayFabId).OrderBy(x => x));

        // No frame runs between the removal and the new list request; the single frame after
        // GetFriendsList must already show an empty list.
        playFab.RemoveAllFriend();
        playFab.GetFriendsList();
        EngineLoop.RunFrame();
        Assert.Empty(playFab.friendList);
    }
}

public class MetaQuestTests : MetaTest
{
    const string LevelQuest = "quest_achievement_level_1A";
    const string NextQuest = "quest_achievement_level_1B";

    readonly List<string> claimed = new List<string>();

    public MetaQuestTests()
    {
        // Hooked in the constructor and unhooked in Dispose, because the static event outlives the
        // test object.
        Quest.OnQuestClaimed += OnClaimed;
    }

    void OnClaimed(Quest q) { claimed.Add(q.questID); }

    public override void Dispose()
    {
        Quest.OnQuestClaimed -= OnClaimed;
        base.Dispose();
    }

    /// <summary>The quest table as the data file gives it; each quest an element of the Pool.</summary>
    QuestPool LoadQuests(params string[] quests)
    {
        // The xsi namespace is declared so that each Quest element's xsi:type picks its quest
        // class; Init runs after the text is stored, so each call rebuilds the pool's quests from
        // it.
        game.m_Configuration.files["quest"] =
            "<?xml version=\"1.0\"?><QuestDatabase xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Pool>"
            + string.Concat(quests) + "</Pool></QuestDatabase>";
        Singleton<QuestPool>.Instance.Init();
        return Singleton<QuestPool>.Instance;
    }

    /// <summary>
    /// Builds one Quest element with a fixed 100-gold reward; for example ("q", "level", 2) ends
    /// with neededAmount 2 and myCompleteType level, and extra is appended right after
    /// myCompleteType.
    /// </summary>
    static string LevelCompleteQuest(string id, string completeType, int needed, string extra = "", string preReq = null)
    {
        return "<Quest xsi:type=\"levelCompleteQuest\"><questID>" + id + "</questID><questType>achievementQuest</questType>"
            + (preReq == null ? "" : "<questPreReqs><string>" + preReq + "</string></questPreReqs>")
            + "<questReward><rewardList><Reward><myRewardType>gold</myRewardType><amount>100</amount></Reward></rewardList></questReward>"
            + "<neededAmount>" + needed + "</neededAmount><myCompleteType>" + completeType + "</myCompleteType>" + extra + "</Quest>";
    }

    /// <summary>The three calls the battle's end makes (BattleController.updateQuestsAndStats) for one finished level.</summary>
    void FinishLevel(QuestPool pool, int levelId, BattleController.Result result = BattleController.Result.win,
        LevelDifficulty difficulty = LevelDifficulty.normal, LevelMode mode = LevelMode.adventure, int deaths = 0)
    {
        // Each call passes one of the three complete types; the level call always passes 1, so a
        // level quest with neededAmount 2 completes on the second FinishLevel, as the test below
        // checks.
        pool.advanceLevelCompleteQuests(1500, player.heroSequence, levelCompleteQuest.completeType.score, difficulty, mode, result, deaths, 0, 0, 0, 0, 3, 1);
        pool.advanceLevelCompleteQuests(1, player.heroSequence, levelCompleteQuest.completeType.level, difficulty, mode, result, deaths, 0, 0, 0, 0, 3, 1);
        pool.advanceLevelCompleteQuests(levelId, player.heroSequence, levelCompleteQuest.completeType.specificLevels, difficulty, mode, result, deaths, 0, 0, 0, 0, 3, 1);
    }

    [Fact]
    public void TheShippedQuestTableLoads()
    {
        // Loads the shipped quest table into the configuration instead of a table built by
        // LoadQuests.
        game.LoadAsset("quest", QuestDatabase.path);
        Singleton<QuestPool>.Instance.Init();
        List<Quest> quests = Singleton<QuestPool>.Instance.quests;

        // A quest of each kind the loader builds and of each quest type.
        IEnumerable<Type> kinds = typeof(Quest).GetCustomAttributes<System.Xml.Serialization.XmlIncludeAttribute>().Select(a => a.Type);
        // The types named by Quest's XmlInclude attributes and the distinct types of the loaded
        // quests are both sorted by name, so the table must hold exactly those kinds.
        Assert.Equal(kinds.OrderBy(t => t.Name), quests.Select(q => q.GetType()).Distinct().OrderBy(t => t.Name));
        // Enum.GetValues lists the values in ascending order, matching the sorted distinct quest
        // types, so every QuestType must occur in the table.
        Assert.Equal(Enum.GetValues(typeof(Quest.QuestType)).Cast<Quest.QuestType>(), quests.Select(q => q.questType).Distinct().OrderBy(t => t));
        // Each id is in a prefix the saved progress shortens, and its progress id finds it again.
        foreach (Quest quest in quests)
        {
            string progressId = Quest.QuestIdToQuestProgressId(quest.questID);
            Assert.DoesNotContain("quest_", progressId);
            // Assert.Same needs the very same quest object back, not merely one with an equal id.
            Assert.Same(quest, Singleton<QuestPool>.Instance.getQuestWithID(Quest.QuestProgressIdToQuestId(progressId)));
        }
    }

    [Fact]
    public void ALevelQuestCompletesAtItsTargetAndIsClaimedOnce()
    {
        QuestPool pool = LoadQuests(LevelCompleteQuest(LevelQuest, "level", 2));
        Quest quest = pool.getQuestWithID(LevelQuest);
        Assert.Equal(Quest.QuestState.inprogress, quest.getQuestState());

        FinishLevel(pool, 1);
        Assert.Equal(Quest.QuestState.inprogress, quest.getQuestState());
        FinishLevel(pool, 2);
        Assert.Equal(Quest.QuestState.complete, quest.getQuestState());

        // Claiming twice with a frame after each must still leave the quest's id in the claimed
        // list only once.
        pool.claimAllClaimableQuests();
        EngineLoop.RunFrame();
        pool.claimAllClaimableQuests();
        EngineLoop.RunFrame();

        Assert.Equal(Quest.QuestState.claimed, quest.getQuestState());
        Assert.Equal(new[] { LevelQuest }, claimed);
    }

    [Theory]
    [InlineData(BattleController.Result.lose, LevelDifficulty.normal, LevelMode.adventure, 0)]
    [InlineData(BattleController.Result.win, LevelDifficulty.elite, LevelMode.adventure, 0)]
    [InlineData(BattleController.Result.win, LevelDifficulty.normal, LevelMode.survival, 0)]
    [InlineData(BattleController.Result.win, LevelDifficulty.normal, LevelMode.adventure, 2)]
    public void ALevelThatMissesOneOfTheQuestsConditionsDoesNotCount(BattleController.Result result, LevelDifficulty difficulty, LevelMode mode, int deaths)
    {
        // Each row's run misses at least one of these conditions and leaves the quest in progress;
        // the run that follows, a win on normal adventure with one death, completes it because
        // neededAmount is 1.
        string conditions = "<myDifficultyType>normal</myDifficultyType><myModeType>adventure</myModeType><myResultType>win</myResultType><minDeaths>1</minDeaths>";
        QuestPool pool = LoadQuests(LevelCompleteQuest(LevelQuest, "level", 1, conditions));

        FinishLevel(pool, 1, result, difficulty, mode, deaths);
        Assert.Equal(Quest.QuestState.inprogress, pool.getQuestWithID(LevelQuest).getQuestState());

        FinishLevel(pool, 1, BattleController.Result.win, LevelDifficulty.normal, LevelMode.adventure, 1);
        Assert.Equal(Quest.QuestState.complete, pool.getQuestWithID(LevelQuest).getQuestState());
    }

    [Fact]
    public void ASpecificLevelsQuestCompletesOnceEachNeededLevelIsFinished()
    {
        // With levels 3 and 7 needed, finishing 3 twice and 5 once leaves the quest in progress;
        // finishing 7 completes it.
        QuestPool pool = LoadQuests(LevelCompleteQuest(LevelQuest, "specificLevels", 0, "<neededLevels><int>3</int><int>7</int></neededLevels>"));
        Quest quest = pool.getQuestWithID(LevelQuest);

        FinishLevel(pool, 3);
        FinishLevel(pool, 3);
        FinishLevel(pool, 5);
        Assert.Equal(Quest.QuestState.inprogress, quest.getQuestState());

        FinishLevel(pool, 7);
        Assert.Equal(Quest.QuestState.complete, quest.getQuestState());
    }

    [Fact]
    public void CompletingAQuestOpensTheQuestThatNeedsIt()
    {
        // The collect quest names the level quest as its prerequisite, so it is not in progress
        // until one finished level completes the level quest.
        QuestPool pool = LoadQuests(LevelCompleteQuest(LevelQuest, "level", 1), "<Quest xsi:type=\"collectQuest\"><questID>" + NextQuest
            + "</questID><questPreReqs><string>" + LevelQuest + "</string></questPreReqs><neededAmount>100</neededAmount><myCollectType>gold</myCollectType></Quest>");
        Quest next = pool.getQuestWithID(NextQuest);
        Assert.NotEqual(Quest.QuestState.inprogress, next.getQuestState());

        FinishLevel(pool, 1);

        Assert.Equal(Quest.QuestState.complete, pool.getQuestWithID(LevelQuest).getQuestState());
        Assert.Equal(Quest.QuestState.inprogress, next.getQuestState());
    }

    [Fact]
    public void CollectedGoldAddsUpTowardsACumulativeQuestButNotASingleSittingOne()
    {
        string cumulative = "<Quest xsi:type=\"collectQuest\"><questID>quest_achievement_gold_1A</questID><neededAmount>100</neededAmount><myCollectType>gold</myCollectType><myCountType>cumulative</myCountType></Quest>";
        string sitting = "<Quest xsi:type=\"collectQuest\"><questID>quest_achievement_gold_2A</questID><neededAmount>100</neededAmount><myCollectType>gold</myCollectType><myCountType>singleSitting</myCountType></Quest>";
        QuestPool pool = LoadQuests(cumulative, sitting);

        // Cumulative gold adds 60 and 50 to 110, reaching 100; the 60 gems count for neither
        // quest, and neither gold amount alone reaches the single-sitting target.
        pool.advanceCollectQuests(collectQuest.collectType.gold, 60);
        pool.advanceCollectQuests(collectQuest.collectType.gems, 60);
        pool.advanceCollectQuests(collectQuest.collectType.gold, 50);

        Assert.Equal(Quest.QuestState.complete, pool.getQuestWithID("quest_achievement_gold_1A").getQuestState());
        Assert.Equal(Quest.QuestState.inprogress, pool.getQuestWithID("quest_achievement_gold_2A").getQuestState());
    }

    /// <summary>A copy of a quest (as an event's quest is made from the table's) counts to the same target.</summary>
    [Fact]
    public void AClonedLevelQuestKeepsItsTarget()
    {
        QuestPool pool = LoadQuests(LevelCompleteQuest(LevelQuest, "level", 2));
        // The clone is cast to levelCompleteQuest to reach its Advance; after one level it reads
        // "1/2", after two it is complete.
        var clone = (levelCompleteQuest)pool.getQuestWithID(LevelQuest).clone();

        clone.Advance(1, player.heroSequence, levelCompleteQuest.completeType.level, LevelDifficulty.normal, LevelMode.adventure, BattleController.Result.win, 0, 0, 0, 0, 0, 3, 1);
        Assert.NotEqual(Quest.QuestState.complete, clone.getQuestState());
        Assert.Equal("1/2", clone.getProgress());
        clone.Advance(1, player.heroSequence, levelCompleteQuest.completeType.level, LevelDifficulty.normal, LevelMode.adventure, BattleController.Result.win, 0, 0, 0, 0, 0, 3, 1);
        Assert.Equal(Quest.QuestState.complete, clone.getQuestState());
    }

    /// <summary>Kills in another mode than a kill quest's neither add to nor wipe out its progress.</summary>
    [Fact]
    public void KillsInAnotherModeLeaveAKillQuestsProgress()
    {
        QuestPool pool = LoadQuests("<Quest xsi:type=\"KillQuest\"><questID>quest_achievement_kill_1A</questID><questType>achievementQuest</questType>"
            + "<neededAmount>20</neededAmount><myKillType>anyZombie</myKillType><myModeType>survival</myModeType></Quest>");
        // The object is deactivated before the component is added, so the engine does not run the
        // component's Awake and OnEnable.
        var zombie = new GameObject("Zombie");
        zombie.SetActive(false);
        DamagableLogic killed = zombie.AddComponent<DamagableZombieLogic>();

        pool.advanceKillQuests(killed, LevelMode.survival, 1);
        pool.advanceKillQuests(killed, LevelMode.survival, 1);
        pool.advanceKillQuests(killed, LevelMode.adventure, 1);

        // Two survival kills count; the adventure kill neither adds a third nor resets the count.
        Assert.Equal(2, pool.getQuestWithID("quest_achievement_kill_1A").getProgressInteger());
    }

    [Fact]
    public void QuestProgressIsSavedAndLoadedBack()
    {
        QuestPool pool = LoadQuests(LevelCompleteQuest(LevelQuest, "level", 3), LevelCompleteQuest("quest_daily_ball_1A", "level", 1));
        FinishLevel(pool, 1);
        Quest before = pool.getQuestWithID(LevelQuest);
        // Saves both quests' progress; the daily quest has already completed, since it needs one
        // level.
        pool.savePlayerQuestData();

        // The same text is loaded again, and NotSame shows the pool built new quest objects that
        // take their progress from the saved data.
        QuestPool reloaded = LoadQuests(LevelCompleteQuest(LevelQuest, "level", 3), LevelCompleteQuest("quest_daily_ball_1A", "level", 1));
        Assert.NotSame(before, reloaded.getQuestWithID(LevelQuest));
        Assert.Equal(1, reloaded.getQuestWithID(LevelQuest).getProgressInteger());
        Assert.Equal(Quest.QuestState.complete, reloaded.getQuestWithID("quest_daily_ball_1A").getQuestState());
    }

    [Fact]
    public void AQuestCompleteQuestsRemainingQuestsAreKeptInItsMetaData()
    {
        var quests = new List<string> { LevelQuest, NextQuest };
        // Two quests remain until one is advanced; the metadata is written to XML text and read
        // back into a fresh quest with the same list, which must report one remaining.
        var quest = new questCompleteQuest(quests) { questID = "quest_achievement_quest_1A" };
        quest.Advance(LevelQuest);

        var xml = new System.Xml.Serialization.XmlSerializer(typeof(QuestMetaData));
        var text = new System.IO.StringWriter();
        xml.Serialize(text, quest.createMetaData());
        var loaded = new questCompleteQuest(quests) { questID = quest.questID };
        QuestMetaData.loadQuest((QuestMetaData)xml.Deserialize(new System.IO.StringReader(text.ToString())), loaded);

        Assert.Equal("1 Remaining", loaded.getProgress());
    }
}

/// <summary>A meta test that goes into the battle scene.</summary>
public abstract class MetaBattleTest : MetaTest
{
    /// <summary>The battle scene's controller, as the scene holds it.</summary>
    protected BattleController battle;

    /// <summary>The battle scene's controller wakes, and the battle begins.</summary>
    protected void EnterBattle()
    {
        // The zombie table is loaded and the pool's Init coroutine is started; three frames are
        // run for it before the battle controller is made.
        game.LoadAsset("zombie", ZombieDatabase.path);
        var zombies = Singleton<ZombiePool>.Instance;
        zombies.StartCoroutine(zombies.Init());
        EngineLoop.Run(3);
        var scene = new GameObject("BattleController");
        // The controller is added to an inactive object and the object is activated afterwards, so
        // the battle field is set before the scene's controller wakes.
        scene.SetActive(false);
        battle = scene.AddComponent<BattleController>();
        scene.SetActive(true);
        // The battle begins: the player's handler of OnBattleBegan clears its battle counters.
        player.collectedDiamonds = player.collectedCoins = 0;
    }

    public override void Dispose()
    {
        // The field is only set when EnterBattle ran, which not every derived test does.
        if (battle != null)
            battle.gameObject.SetActive(false);
        base.Dispose();
    }
}

public class MetaRewardTests : MetaBattleTest
{
    public MetaRewardTests()
    {
        EnterBattle();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheBattlesRewardsReachTheBankWhenTheLevelIsFinished(bool offline)
    {
        game.offlineMode = offline;

        // The rewards sum to 120 gold and 5 gems, but the bank stays at 0 until the level is
        // finished and a frame has run.
        UIBattleResultPage.giveRewards(new List<Reward> { new Reward(ItemType.gold, 100), new Reward(ItemType.gems, 5), new Reward(ItemType.gold, 20) });
        Assert.Equal(0, player.getFromBank(ItemType.gold));
        player.playerFinishLevel();
        EngineLoop.RunFrame();

        Assert.Equal(120, player.getFromBank(ItemType.gold));
        Assert.Equal(5, player.getFromBank(ItemType.gems));
    }

    /// <summary>A random hero stone or power-up stone with none to draw pays the gems instead, as the other random stones do.</summary>
    [Theory]
    [InlineData(ItemType.randomHeroStone)]
    [InlineData(ItemType.randomPUStone_1_3)]
    public void ARandomStoneRewardWithNoStoneToDrawPaysGemsInstead(ItemType stone)
    {
        // The controller's private global settings are replaced through reflection with new
        // default settings, and a gems currency is added to the item pool.
        typeof(GlobalGameController).GetField("globalSetting", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, new GlobalSettings());
        Singleton<ItemPool>.Instance.items.Add(new Currency { ItemId = "gems", Type = ItemType.gems });

        player.PickRewardPermantently(new Reward(stone, 2));
        EngineLoop.RunFrame();

        // A reward of two stones pays two times the gem amount that the settings give per stone.
        Assert.Equal(2 * game.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE, player.getFromBank(ItemType.gems));
    }
}

public class MetaHeroTests : MetaTest
{
    readonly List<int> levelUps = new List<int>();

    public MetaHeroTests()
    {
        game.offlineMode = true;
        game.LoadAsset("hero", HeroDatabase.path);
        // Init is an enumerator; a single MoveNext runs it up to its first yield without any
        // engine frame.
        Singleton<HeroPool>.Instance.Init().MoveNext();
        Hero.OnHeroLevelup += OnLevelUp;
    }

    void OnLevelUp(Hero hero, int level) { levelUps.Add(level); }

    public override void Dispose()
    {
        Hero.OnHeroLevelup -= OnLevelUp;
        base.Dispose();
    }

    Hero Starter(int tier = 0)
    {
        // The hero id refers to an entry of the shipped hero table loaded in the constructor.
        Hero hero = player.AddHero(new HeroMetaData { id = 10001 });
        hero.SetTier(tier);
        return hero;
    }

    [Fact]
    public void DrinkingXpPotionsLevelsTheHeroUp()
    {
        Hero hero = Starter();
        var potion = new XpPotion();

        for (int i = 0; i < 3; i++)
            potion.Use(hero);
        // Three potions leave the hero at level 1, and after the fourth the total is 400, the
        // first level-2 value in the thresholds below, with one level-up event for level 2.
        Assert.Equal(1, hero.Level);
        potion.Use(hero);

        Assert.Equal(400, hero.CurXP);
        Assert.Equal(2, hero.Level);
        Assert.Equal(new[] { 2 }, levelUps);
    }

    [Theory]
    [InlineData(0, 1)]
    [InlineData(399, 1)]
    [InlineData(400, 2)]
    [InlineData(1299, 2)]
    [InlineData(1300, 3)]
    public void TheLevelFollowsTheTotalXpThresholds(int xp, int level)
    {
        // Thresholds checked: 0 to 399 XP is level 1, 400 to 1299 is level 2, and 1300 is level 3.
        Hero hero = Starter(5);
        hero.CurXP = xp;
        Assert.Equal(level, hero.Level);
    }

    [Fact]
    public void TheLevelStopsAtTheTiersCapAndXpThenFiresNoMoreEvents()
    {
        Hero hero = Starter(0);
        int added = 0;
        Action<Hero, int> onXp = (h, xp) => added++;
        Hero.OnHeroAddXp += onXp;
        try
        {
            // XP is set past a level-12 total on a tier-0 hero, whose cap is 10, then raised by
            // 100; across both assignments only one OnHeroAddXp event fires.
            hero.CurXP = Hero.NextLevelXP(12);
            hero.CurXP += 100;
        }
        finally { Hero.OnHeroAddXp -= onXp; }

        Assert.Equal(10, hero.MaxLevel);
        Assert.Equal(10, hero.Level);
        Assert.Equal(1, added);
    }
}

public class MetaEnergyTests : MetaTest
{
    [Fact]
    public void EnergyIsGainedUpToTheCapAndSpentOnlyWhenEnoughIsHeld()
    {
        // 120 is capped at maxEnergy; spending 100 is refused, spending 90 leaves 9, so the cap
        // here works out to 99.
        player.AddEnergy(120);
        Assert.Equal(EnergyInventory.maxEnergy, player.energyInventory.currentEnergy);

        Assert.False(player.LoseEnergy(100));
        Assert.True(player.LoseEnergy(90));
        Assert.Equal(9, player.energyInventory.currentEnergy);
    }

    /// <summary>
    /// Entering a level takes its vitality on the server and here; too little fails the pre-battle
    /// requests and takes nothing.
    /// </summary>
    [Theory]
    [InlineData(5, true, 2)]
    [InlineData(2, false, 2)]
    public void EnteringALevelTakesItsVitalityOnTheServerAndHereOrNothing(int balance, bool success, int left)
    {
        // The server balance is set and pulled into the bank before the pre-battle requests;
        // worked cases: 5 minus the cost of 3 leaves 2, while 2 is below 3, so the request fails
        // and 2 stays both here and on the server.
        PlayFabBackend.SetVirtualCurrency(playFabId, PlayFabManager.vitalityCode, balance);
        playFab.getVirtualCurrency();
        EngineLoop.RunFrame();
        var comm = Singleton<CommunicationController>.Instance;

        comm.InitPre();
        comm.SubtractVCPrebattle(PlayFabManager.vitalityCode, 3);
        EngineLoop.RunFrame();

        Assert.Equal(success, comm.preRequestsAllSuccess);
        Assert.Equal(left, player.getFromBank(ItemType.vitality));
        Assert.Equal(left, ServerBalance(PlayFabManager.vitalityCode));
    }
}

public class MetaActivityTests : MetaBattleTest
{
    /// <summary>
    /// The $type entries pick the activity classes; the level rule has one tier that needs 2
    /// winning levels and gives 10 gems, and the coin bonus raises the coin drop rate by 0.5.
    /// </summary>
    const string LevelRule = "{\"$type\":\"Activity_CompleteLevel\",\"ruleID\":\"win_levels\",\"myResultType\":\"win\",\"myRewards\":[{\"neededAmount\":2,\"myRewards\":[{\"myRewardType\":\"gems\",\"amount\":10}]}]}";
    const string CoinBonus = "{\"$type\":\"Activity_PassiveBonus\",\"ruleID\":\"coins\",\"globalBonuses\":[{\"multiplier\":\"CoinDropRate\",\"bonus\":0.5}]}";
    /// <summary>
    /// Running spans a range holding the present; Over spans one that has ended.
    /// </summary>
    const string Running = "\"startDate\":{\"year\":2000},\"endDate\":{\"year\":2099}";
    const string Over = "\"startDate\":{\"year\":2000},\"endDate\":{\"year\":2001}";

    public MetaActivityTests()
    {
        game.offlineMode = true;
    }

    /// <summary>The shipped activity table (offline, the events come from it), read as the pool starts.</summary>
    ActivityPool LoadEvents(string dates, params string[] rules)
    {
        // Wraps the rules into one event with the given dates; the pool's Init coroutine gets one
        // frame and must then be initialized.
        game.m_Configuration.files["activity"] = "{\"pool\":[{\"eventID\":\"event_1\"," + dates + ",\"activities\":[" + string.Join(",", rules) + "]}]}";
        var pool = Singleton<ActivityPool>.Instance;
        pool.StartCoroutine(pool.Init());
        EngineLoop.RunFrame();
        Assert.True(pool.initialized);
        return pool;
    }

    static void FinishLevel(BattleController.Result result)
    {
        // As BattleController.updateQuestsAndStats reports a finished level to the events.
        Activity.completeLevel_Add(1, result, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence, 5, LevelMode.adventure, LevelDifficulty.normal, 0, 0, 0, 90);
    }

    [Fact]
    public void WinningLevelsAdvancesTheEventToAClaimableTier()
    {
        ActivityPool pool = LoadEvents(Running, LevelRule);
        var rule = (Activity_CompleteLevel)pool.activities[0].activities[0];

        // Win, lose, win gives a count of 2: the loss is not counted, and the tier is claimable
        // only once the second win arrives.
        FinishLevel(BattleController.Result.win);
        FinishLevel(BattleController.Result.lose);
        Assert.Equal(0, pool.numberClaimableEvents());
        FinishLevel(BattleController.Result.win);

        Assert.Equal(2, rule.currentAmount);
        Assert.Equal(1, pool.numberClaimableEvents());
    }

    [Fact]
    public void AnEventThatIsOverCountsNothing()
    {
        ActivityPool pool = LoadEvents(Over, LevelRule);

        FinishLevel(BattleController.Result.win);

        Assert.Equal(0, ((Activity_CompleteLevel)pool.activities[0].activities[0]).currentAmount);
    }

    [Fact]
    public void EventProgressIsSavedAndLoadedBack()
    {
        ActivityPool pool = LoadEvents(Running, LevelRule);
        FinishLevel(BattleController.Result.win);
        // Saved after one counted win, then reloaded from the same table text, which must give
        // back a count of 1.
        pool.savePlayerActivityData();

        ActivityPool reloaded = LoadEvents(Running, LevelRule);

        Assert.Equal(1, ((Activity_CompleteLevel)reloaded.activities[0].activities[0]).currentAmount);
    }

    [Theory]
    [InlineData(true, 10)]
    [InlineData(false, 7)]
    public void ARunningEventsCoinBonusRaisesTheGoldPickedUpInBattle(bool running, int gold)
    {
        // The events are loaded before EnterBattle, which also zeroes the collected coins; 7 gold
        // with a 0.5 bonus becomes 10 while running (the half of 10.5 is dropped) and stays 7 when
        // over.
        LoadEvents(running ? Running : Over, CoinBonus);
        EnterBattle();

        UIBattleResultPage.giveReward(new Reward(ItemType.gold, 7));

        Assert.Equal(gold, player.collectedCoins);
    }

    [Fact]
    public void ASpecialWeeksRewardInfoIsNullWhileTheTitleDataIsNotLoaded()
    {
        // The controller is marked as started while the title data is null, so the lookup must
        // answer null.
        GlobalGameController.initialized = true;
        playFab.playfabTitleData = null;

        Assert.Null(SpecialWeeks.GetRewardInfoOfSpecialWeek("Halloween"));
    }
}

public class MetaLoginRewardTests : MetaTest
{
    LoginRewardBundle bundle;
    bool? received;

    void OnRewards(LoginRewardBundle b, bool ok) { bundle = b; received = ok; }

    /// <summary>The player logs in with the game's own PlayFab login, which takes the title's data for this version.</summary>
    void LogInWithTitleData(string loginRewards)
    {
        // The version entry matches Application.version, and the user is registered before the
        // game's own login, which then gets one frame to answer with the title data.
        PlayFabBackend.SetTitleData("version", Application.version);
        PlayFabBackend.SetTitleData("TieredLoginRewards", loginRewards);
        PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest { Username = "daily", Password = "secret1" }, r => { }, e => throw new Exception(e.ErrorMessage));
        playFab.LoginWithPlayfab("daily", "secret1");
        EngineLoop.RunFrame(); // the login's answer, with the title data
        // Subscribed only after the login, so only the answer to getLoginRewards is recorded.
        PlayFabManager.onRetrievedLoginRewards += OnRewards;
    }

    public override void Dispose()
    {
        PlayFabManager.onRetrievedLoginRewards -= OnRewards;
        base.Dispose();
    }

    [Fact]
    public void TheDailyLoginRewardsAreReadFromTheTitleData()
    {
        LogInWithTitleData("{\"list\":[{\"threshold\":1,\"loginRewardList\":{\"rewardList\":[{\"myRewardType\":\"gold\",\"amount\":100},{\"myRewardType\":\"gems\",\"amount\":5}]}},"
            + "{\"threshold\":7,\"loginRewardList\":{\"rewardList\":[{\"myRewardType\":\"gems\",\"amount\":50}]}}]}");

        // No frame is run: the rewards answer must arrive within this call.
        playFab.getLoginRewards();

        Assert.True(received);
        Assert.Equal(new[] { 1, 7 }, bundle.list.Select(l => l.threshold));
        Assert.Equal(new[] { ItemType.gold, ItemType.gems }, bundle.list[0].loginRewardList.rewardList.Select(r => r.myRewardType));
        Assert.Equal(50, bundle.list[1].loginRewardList.rewardList[0].amount);
    }

    /// <summary>A bundle made with empty days holds a reward of its own for each day.</summary>
    [Fact]
    public void EachDayOfANewBundleHoldsItsOwnReward()
    {
        // Two days with one reward each; changing the second day's threshold and reward must leave
        // the first at 0 and Reward.None, so the days share no objects.
        var days = new LoginRewardBundle(2, 1);
        days.list[1].threshold = 7;
        days.list[1].loginRewardList.rewardList[0] = new Reward(ItemType.gems, 50);

        Assert.Equal(0, days.list[0].threshold);
        Assert.Equal(Reward.None, days.list[0].loginRewardList.rewardList[0]);
    }

    [Fact]
    public void WithoutLoginRewardsInTheTitleDataNoneAreReceived()
    {
        // Null title data for the login rewards must answer false with a null bundle.
        LogInWithTitleData(null);

        playFab.getLoginRewards();

        Assert.False(received);
        Assert.Null(bundle);
    }
}
