using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Area730.Notifications;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The backend stand-in as the game uses it: the meta game's world with the player logged in
/// through the game's own login (PlayFabManager.LoginWithCustomId), which takes the title's data
/// for this version. What start-up makes before the login is set here; its end
/// (GlobalGameController.initialized) where a test needs it (GameTest undoes it).
/// </summary>
public abstract class BackendTest : MetaTest
{
    /// <summary>
    /// Base constructors run first, so game already exists when these private fields are written.
    /// </summary>
    protected BackendTest()
    {
        // What start-up makes before the login: the honor badges and the global settings.
        SetField("honorBadgeManager", new HonorBadgeManager());
        SetField("globalSetting", new GlobalSettings());
    }

    /// <summary>
    /// A misspelt name makes GetField return null, and the test then fails in its constructor with
    /// a NullReferenceException.
    /// </summary>
    void SetField(string field, object value)
    {
        typeof(GlobalGameController).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, value);
    }

    protected void LogInThroughTheGame()
    {
        // Stored before the login call, because the login takes the title data for this version;
        // the registration tests set the same key themselves.
        PlayFabBackend.SetTitleData("version", Application.version);
        playFab.LoginWithCustomId("meta-player");
        EngineLoop.Run(2); // the login's answer, then that of the session check it makes
    }
}

public class BackendSessionTests : BackendTest
{
    [Fact]
    public void AfterTheLoginTheSessionIsVerifiedAndTheUploaderSendsTheChangedSectionsOnTheMapLoad()
    {
        // The uploader tracks only the sections the login's data holds: the save is on the backend.
        playFab.uploadCurrentUserTitleData();
        LogInThroughTheGame();
        Assert.True(playFab.isSessionVerified);

        // The uploader as its prefab holds it; the map scene's manager loads the map, its trigger.
        new GameObject("AutoDataUploader").AddComponent<AutoDataUploader>();
        // Start-up is marked as finished before the map load is started; GameTest resets this
        // static flag afterwards.
        GlobalGameController.initialized = true;
        var mapManager = new GameObject("MapManager").AddComponent<MapManager>();
        mapManager.currentMap = new GameObject("Map").AddComponent<Map>();
        mapManager.StartCoroutine(mapManager.LoadMap());
        // The change the upload must carry; the expected string is zipped from the save after
        // this, so it includes the count.
        player.currentSave.basicData.deathCount = 7;
        // 61 * 60 = 3660 frames, which at 60 frames a second is 61 s, one interval past the first
        // 60.
        EngineLoop.Run(61 * 60); // past the settings' 60 s interval

        string uploaded = null;
        // The callback runs only when the next frame is stepped, so uploaded stays null until
        // then.
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => uploaded = r.Data[PlayerSave.basicDataKey].Value, e => { });
        EngineLoop.RunFrame();
        // Equal strings mean the backend holds the section exactly as the game would zip the
        // current save now.
        Assert.Equal(new PlayerSaveZipper().ZipBasicData(), uploaded);
    }

    [Fact]
    public void ALoginOfTheSameAccountElsewhereLeavesTheSessionUnverified()
    {
        LogInThroughTheGame();
        // A second login to the same account, with no display name, takes the session away from
        // the game's own login.
        LogIn("meta-player", null);

        // VerifySession answers on the next frame, so the flag is read only after RunFrame.
        playFab.VerifySession();
        EngineLoop.RunFrame();

        Assert.False(playFab.isSessionVerified);
    }

    [Fact]
    public void AnEmptyHonorBadgeListLetsTheLoginGoOnToTheSessionCheck()
    {
        // An empty value, not a missing key: the badge list is then empty, and the login must
        // still reach its session check.
        PlayFabBackend.SetTitleData(HonorBadgeManager.KEY, "");

        LogInThroughTheGame();

        Assert.True(playFab.isSessionVerified);
        // With no badges listed, the logged-in player holds none.
        Assert.Equal(0, game.CurrentHonorBadgeManager.GetBadgeAmountOfPlayer(playFabId));
    }

    [Fact]
    public void TheLoadedPlayerTakesTheServerTimeFromTheBackend()
    {
        LogInThroughTheGame();
        // Two clock readings around the request let the check pass without knowing the exact
        // second the backend stamped.
        long before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        playFab.updateCurrentUserTitleData();
        EngineLoop.RunFrame();
        long after = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        Assert.True(playFab.pulledServerTime);
        Assert.InRange(player.currentSave.basicData.lastServerTimeSeconds, before, after);
    }

    [Fact]
    public void LosingFocusSchedulesTheFullEnergyNotificationWithTheRechargeTime()
    {
        // The rate and cap make the numbers below work out: 30 - 10 = 20 units missing.
        PlayFabBackend.SetVirtualCurrencyRecharge(PlayFabManager.vitalityCode, 48, 30);
        PlayFabBackend.SetVirtualCurrency(playFabId, PlayFabManager.vitalityCode, 10);
        LogInThroughTheGame();
        playFab.updateCurrentUserTitleData();
        EngineLoop.RunFrame();
        // Clears what the login scheduled, so the notification found below comes from losing
        // focus.
        AndroidNotifications.cancelAll();
        GlobalGameController.initialized = true;

        // The engine's pause on losing focus, which the game answers by scheduling its
        // notifications.
        EngineLoop.SetPaused(true);

        // 48 units a day: one every 1800 s. Of the 20 missing, the first comes with the recharge time.
        Assert.InRange(playFab.vitalityRefreshTimer, 1f, 1800f);
        // Example: with a timer of 600 s, the 19 units after the first take 34200 s, giving 34800
        // s, or 34800000 ms.
        long expected = (long)((19 * 1800 + playFab.vitalityRefreshTimer) * 1000);
        Assert.Contains(AndroidNotifications.Scheduled.Values, n => n.delayMilliseconds == expected);
    }

    [Fact]
    public void QuittingOnTheMapRecordsTheSessionsPlayTimeInTheSave()
    {
        LogInThroughTheGame();
        game.LoadAsset("quest", QuestDatabase.path);
        Singleton<QuestPool>.Instance.Init();
        GlobalGameController.initialized = true;
        GlobalGameController.currentScene = GlobalGameController.mapScene;
        // Play time counts from zero, so the frames run next make up all of it.
        game.startGameTime = 0;
        // 90 * 60 = 5400 frames, 90 s at 60 frames a second; the range below allows up to 92 for
        // the frames run before.
        EngineLoop.Run(90 * 60);

        // The engine's quit message, without ending the world the other tests share.
        typeof(GlobalGameController).GetMethod("OnApplicationQuit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null);
        // currentScene is static and shared by the other tests, so it is put back.
        GlobalGameController.currentScene = GlobalGameController.menuScene;

        PlayTimeRecord record = Assert.Single(player.currentSave.basicData.playTimeRecord);
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), record.date);
        // This session is the only play, so its record equals the save's total.
        Assert.Equal(player.currentSave.basicData.totalTime, record.playTime);
        Assert.InRange(record.playTime, 90, 92);
    }

    [Fact]
    public void ANewDaysPlayTimeDropsOnlyTheOldestOfTenRecordedDays()
    {
        var records = player.currentSave.basicData.playTimeRecord;
        // Ten records in date order with play times 1 to 10.
        for (int day = 1; day <= 10; day++)
            records.Add(new PlayTimeRecord { date = "2020-01-" + day.ToString("00"), playTime = day });

        // Today's date matches none of the ten, so a new record is added and the list, kept at
        // ten, drops its first and oldest entry: day 2 moves to the front and 60 lands last.
        player.currentSave.AddPlayTimeRecord(60);

        Assert.Equal(10, records.Count);
        Assert.Equal("2020-01-02", records[0].date);
        Assert.Equal(60, records[9].playTime);
    }

    /// <summary>The ark panel's news dot (with its number, as its prefab holds it) after the login's news fetch.</summary>
    [Fact]
    public void TheNewsDotCountsThePublishedNewsNotYetRead()
    {
        PlayFabBackend.AddNews("maintenance");
        PlayFabBackend.AddNews("new_hero");
        PlayFabBackend.AddNews("event");
        LogInThroughTheGame();
        // Marked read after the login's news fetch, so the recount below must check read status
        // when it runs.
        player.metaInfo.newsHistoryList.Add("maintenance");
        var go = new GameObject("ArkPanel");
        // Inactive, so the panel's Awake and OnEnable do not run while its parts are still unset.
        go.SetActive(false);
        var arkPanel = go.AddComponent<UI_ArkPanel>();
        arkPanel.newsNoticeDot = Part<UI_NoticeDot>(go, "NewsDot");
        arkPanel.newsNoticeDot.numberText = Part<Text>(arkPanel.newsNoticeDot.gameObject, "Number");

        arkPanel.recountNewsNoticeDots();

        // 3 published minus 1 read gives 2.
        Assert.Equal("2", arkPanel.newsNoticeDot.numberText.text);
    }
}

public class BackendAccountTests : BackendTest
{
    [Theory]
    [InlineData("", PlayFabErrorCode.InvalidEmailAddress)]
    [InlineData("player.example.com", PlayFabErrorCode.InvalidEmailAddress)]
    [InlineData("player@example.com", null)]
    public void LinkingAUsernameNeedsAWellFormedEmail(string email, PlayFabErrorCode? refusal)
    {
        LogInThroughTheGame();
        PlayFabError error = null;

        // The callback receives the error, or null on success.
        playFab.AddUserNamePassword("linked1", "secret1", email, (r, e) => error = e);
        EngineLoop.RunFrame();

        // error?.Error is null when no error came, which matches the null refusal of the
        // well-formed address.
        Assert.Equal(refusal, error?.Error);
        // The username is saved only when the link succeeded.
        Assert.Equal(refusal == null ? "linked1" : null, player.metaInfo.savedUsername);
    }

    [Fact]
    public void TheDisplayNameGivenAtRegistrationIsKeptAfterTheLogin()
    {
        PlayFabBackend.SetTitleData("version", Application.version);

        // No LogInThroughTheGame here: the registration logs in by itself, and that login needs
        // the version stored above.
        playFab.registerWithPlayfab("hero1", "secret1", "Hero");
        EngineLoop.Run(2); // the registration's answer, then that of the login it makes

        Assert.True(playFab.isLoggedIn);
        // The name given to registerWithPlayfab is still saved after the login that follows it.
        Assert.Equal("Hero", player.metaInfo.savedDisplayName);
    }

    [Fact]
    public void EachGuestIsRegisteredWithItsOwnPasswordAndLogsInWithTheSavedOne()
    {
        PlayFabBackend.SetTitleData("version", Application.version);
        var ids = new List<string>();
        var passwords = new List<string>();
        // Each registration logs that guest in, so the saved id after each round belongs to the
        // guest just made.
        foreach (string guest in new[] { "guest1", "guest2" })
        {
            playFab.registerWithGuestPlayfab(guest);
            EngineLoop.Run(2); // the registration's answer, then that of the login it makes
            Assert.Equal(player.metaInfo.savedID, PlayFabBackend.LoggedInPlayFabId);
            ids.Add(player.metaInfo.savedID);
            passwords.Add(player.metaInfo.savedPassword);
        }

        // Distinct passwords show that each guest gets its own rather than a fixed one.
        Assert.NotEqual(passwords[0], passwords[1]);
        // Logging in again with the first guest's saved password reaches that account, not the one
        // registered last.
        playFab.LoginWithPlayfab("guest1", passwords[0]);
        EngineLoop.RunFrame();
        Assert.Equal(ids[0], PlayFabBackend.LoggedInPlayFabId);
    }

    [Fact]
    public void ThePublicTeamCarriesThePowerLevelOfEachHerosPowerup()
    {
        var upData = player.currentSave.upData;
        upData.powerupsSaveData.Add(new PowerupMetaData(PowerUp.Genre.satellite, 1, 2));
        upData.powerupsSaveData.Add(new PowerupMetaData(PowerUp.Genre.tail, 1, 3));
        // Each slot holds an index into powerupsSaveData, or -1 for none: slot 0 takes the tail
        // (3), slot 1 nothing (0) and slot 2 the satellite (2), which gives [3,0,2].
        upData.powerupSequence = new[] { 1, -1, 0 };

        playFab.updatePlayerTeam();
        EngineLoop.RunFrame();

        string levels = null;
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => levels = r.Data["pTeam_PowerLevels"].Value, e => { });
        EngineLoop.RunFrame();
        Assert.Equal("[3,0,2]", levels);
    }

    [Fact]
    public void TheAccountsCreationTimeIsCountedInSecondsSince1900()
    {
        LogInThroughTheGame();

        // The same count taken now; the account was created by this test's login moments earlier,
        // so 60 s of slack covers it.
        long expected = (long)(DateTime.UtcNow - new DateTime(1900, 1, 1)).TotalSeconds;
        Assert.InRange(playFab.CreatedTimeInSeconds, expected - 60, expected);
    }
}

public class BackendCouponTests : BackendTest
{
    readonly List<string> granted = new List<string>();
    readonly List<PlayFabErrorCode> refusals = new List<PlayFabErrorCode>();

    /// <summary>
    /// Records what each redemption grants, or the error code it is refused with, in call order;
    /// the answer arrives on the next frame.
    /// </summary>
    void Redeem(string code)
    {
        playFab.UseCoupon(code, r => granted.AddRange(r.GrantedItems.Select(i => i.ItemId)), e => refusals.Add(e.Error));
        EngineLoop.RunFrame();
    }

    [Fact]
    public void ACouponIsRedeemedOnceIntoTheInventoryAndRefusedTheSecondTime()
    {
        const string item = "revive_after_battle";
        // The coupon's item goes into the catalog the game names (CatalogName) before the coupon
        // is defined.
        PlayFabBackend.SetCatalog(playFab.CatalogName, new List<CatalogItem> { new CatalogItem { ItemId = item } });
        PlayFabBackend.SetCoupon("WELCOME", new List<string> { item });

        Redeem("WELCOME");
        // A second redemption of the same code grants nothing more and is refused as already
        // redeemed.
        Redeem("WELCOME");

        Assert.Equal(new[] { item }, granted);
        Assert.Equal(new[] { PlayFabErrorCode.CouponAlreadyRedeemed }, refusals);
        List<ItemInstance> inventory = null;
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), r => inventory = r.Inventory, e => { });
        EngineLoop.RunFrame();
        // A single instance shows that the refused redemption added nothing to the inventory.
        Assert.Equal(item, Assert.Single(inventory).ItemId);
    }

    [Theory]
    [InlineData("", PlayFabErrorCode.InvalidParams)]
    [InlineData("UNKNOWN", PlayFabErrorCode.CouponCodeNotFound)]
    public void AnEmptyOrUnknownCodeIsRefused(string code, PlayFabErrorCode refusal)
    {
        // An empty code and an unknown one are told apart only by their error codes.
        Redeem(code);

        Assert.Empty(granted);
        Assert.Equal(new[] { refusal }, refusals);
    }
}

/// <summary>
/// The account screen's friend and message tabs as its prefab holds them: the tab buttons and
/// sub-panels, the friend list (with the catfish-ball row) and the inbox, with their row prefabs.
/// </summary>
public class BackendFriendTabTests : BackendTest
{

    /// <summary>
    /// A child with a RectTransform under parent, left inactive the way a tab's sub-panel sits
    /// until its tab is pressed.
    /// </summary>
    static GameObject SubPanel(GameObject parent, string name)
    {
        GameObject panel = Part<RectTransform>(parent, name).gameObject;
        panel.SetActive(false);
        return panel;
    }

    UI_SettingsPanel SettingsPanel()
    {
        var go = new GameObject("SettingsPanel");
        // Built inactive and activated only at the end, so no component on it starts before every
        // reference below is set.
        go.SetActive(false);
        var settings = go.AddComponent<UI_SettingsPanel>();
        settings.playerInfoPanel = Part<UI_PlayerInformationPanel>(go, "PlayerInfo");
        settings.playerInfoPanel.CurrentNameText = Part<Text>(go, "Name");
        settings.playerInfoPanel.playerDescText = Part<Text>(go, "Signature");
        settings.shareButton = SubPanel(go, "Share");
        settings.redeemCodeButton = SubPanel(go, "RedeemCode");
        settings.backButton = Part<Button>(go, "Back");
        settings.myselfButtonImage = Part<Image>(go, "MyselfButton");
        settings.friendButtonImage = Part<Image>(go, "FriendButton");
        settings.findButtonImage = Part<Image>(go, "FindButton");
        settings.messageButtonImage = Part<Image>(go, "MessageButton");
        settings.myselfPanel = SubPanel(go, "Myself");
        settings.findPanel = SubPanel(go, "Find");
        settings.lockPanel = SubPanel(go, "Lock");

        settings.friendPanel = SubPanel(go, "Friends");
        var friends = settings.friendPanel.AddComponent<UIFriendPanel>();
        friends.friendListTransform = Part<RectTransform>(settings.friendPanel, "List");
        var catfish = Part<UIFriendListItemCatfishBalls>(friends.friendListTransform.gameObject, "CatfishBalls");
        catfish.username = Part<Text>(catfish.gameObject, "Name");
        friends.catfishBall = catfish.gameObject;
        // A row template kept outside the panel, so only the rows made from it for each friend are
        // found under the panel.
        var friendRow = new GameObject("FriendListItem").AddComponent<UIFriendListItem>();
        friendRow.username = Part<Text>(friendRow.gameObject, "Name");
        friendRow.lastLogin = Part<Text>(friendRow.gameObject, "LastLogin");
        friends.friendListItemPrefab = friendRow.gameObject;
        friends.friendCount = Part<Text>(settings.friendPanel, "Count");
        friends.oncePerDayInfo = Part<Text>(settings.friendPanel, "OncePerDay");

        settings.messagePanel = SubPanel(go, "Messages");
        var messages = settings.messagePanel.AddComponent<UIFriendMessagesPanel>();
        messages.listPanel = Part<RectTransform>(settings.messagePanel, "List");
        messages.msgExpire = Part<Text>(settings.messagePanel, "Expire");
        var messageRow = new GameObject("MessageItem").AddComponent<UIFriendMessageItem>();
        messageRow.content = Part<Text>(messageRow.gameObject, "Content");
        messages.messageListItemPrefab = messageRow.gameObject;
        go.SetActive(true);
        return settings;
    }

    /// <summary>
    /// Reads a private static event of PlayFabManager; a null value means no handler is subscribed.
    /// </summary>
    static Delegate Handlers(string staticEvent)
    {
        return (Delegate)typeof(PlayFabManager).GetField(staticEvent, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    /// <summary>
    /// Each tab subscribes to the list's event after asking for it (UIFriendPanel.RefreshFriendList,
    /// UIFriendMessagesPanel.RefreshMessageList): the answer on the next frame fills it at the first
    /// opening, and each handler removes itself.
    /// </summary>
    [Fact]
    public void OpeningTheFriendAndMessageTabsShowsTheirRowsOnTheNextFrameAndLeavesNoHandler()
    {
        string ann = LogIn("ann", "Ann");
        string bob = LogIn("bob", "Bob");
        LogIn("meta-player", null);
        foreach (string friend in new[] { ann, bob })
            PlayFabClientAPI.AddFriend(new AddFriendRequest { FriendPlayFabId = friend }, r => { }, e => throw new Exception(e.ErrorMessage));
        // Two plain text messages of type 0, mid 1 from Ann and mid 2 from Bob.
        PlayFabBackend.SetUserReadOnlyData(playFabId, "messageList",
            "[{\"mid\":1,\"value\":{\"type\":0,\"content\":\"Hello\",\"senderID\":\"" + ann + "\"}},"
            + "{\"mid\":2,\"value\":{\"type\":0,\"content\":\"Thanks\",\"senderID\":\"" + bob + "\"}}]");
        // The tabs are tested unlocked; the panel also has a lock sub-panel.
        player.currentSave.tutorialData.unlocksocial = true;
        UI_SettingsPanel settings = SettingsPanel();

        settings.pressFriendButton();
        EngineLoop.RunFrame();
        // Sorted by name, so the test does not depend on the order in which friends come back.
        Assert.Equal(new[] { "Ann", "Bob" }, settings.friendPanel.GetComponentsInChildren<UIFriendListItem>().Select(r => r.username.text).OrderBy(n => n));
        settings.pressMessageButton();
        EngineLoop.RunFrame();

        // Rows appear in reverse order of the stored list: mid 2 first, then mid 1.
        Assert.Equal(new[] { "Thanks", "Hello" }, settings.messagePanel.GetComponentsInChildren<UIFriendMessageItem>().Select(r => r.content.text));
        Assert.Null(Handlers("OnRetrievedFriendList"));
        Assert.Null(Handlers("OnRetrievedMessageList"));
    }

    /// <summary>A plain text message has nothing to accept on the server.</summary>
    [Fact]
    public void AcceptingAPlainTextMessageKeepsItAndGivesTheButtonsBack()
    {
        string ann = LogIn("ann", "Ann");
        LogIn("meta-player", null);
        PlayFabBackend.SetUserReadOnlyData(playFabId, "messageList", "[{\"mid\":1,\"value\":{\"type\":0,\"content\":\"Hello\",\"senderID\":\"" + ann + "\"}}]");
        player.currentSave.tutorialData.unlocksocial = true;
        UI_SettingsPanel settings = SettingsPanel();
        settings.pressMessageButton();
        EngineLoop.RunFrame();
        var row = settings.messagePanel.GetComponentInChildren<UIFriendMessageItem>();
        // The row template has no buttons, so they are attached to this row before accepting.
        row.acceptButton = Part<Button>(row.gameObject, "Accept");
        row.ignoreButton = Part<Button>(row.gameObject, "Ignore");

        // No frame is run: a plain text message needs no server call, so the buttons must already
        // be usable again.
        row.OnAcceptClicked();

        Assert.True(row.acceptButton.interactable);
        Assert.True(row.ignoreButton.interactable);
        Assert.False(Singleton<UIGlobalCanvas>.Instance.waitingPanel.gameObject.activeSelf);
        Assert.Single(playFab.messageList);
    }
}

/// <summary>
/// The battle result page of a lost battle, with the parts its prefab holds that showing it reads,
/// and the global canvas's pop-up log.
/// </summary>
public class BackendAdTests : BattleTest
{
    [Fact]
    public void AfterAFailedAdTheReviveVideoButtonIsShownAgain()
    {
        var canvas = Singleton<UIGlobalCanvas>.Instance;
        // Gives the global canvas the pop-up log that ExistMyLog checks below.
        SystemTest.AddLogs(canvas);

        // The true argument also finds inactive objects, and the page stays hidden until the
        // battle is lost.
        var page = UnityEngine.Object.FindObjectOfType<UIBattleResultPage>(true);
        page.starRatingPanel = Child(page.gameObject, "StarRating");
        Child(page.gameObject, "Loot").AddComponent<UIBattleResultLootPanel>().slotPrefab = new GameObject("Slot");
        page.badgeParent = Child(page.gameObject, "Badges");
        page.videoButton = Child(page.gameObject, "Video");
        page.videoButton.AddComponent<Button>();
        page.doubleLootButton = Child(page.gameObject, "DoubleLoot");
        page.doubleLootButton.AddComponent<Button>();
        page.warningPanel = Child(page.gameObject, "Warning");
        Child(page.warningPanel, "Text").AddComponent<Text>();
        BeginBattle();
        battle.LoseBattle();
        page.gameObject.SetActive(true);
        // Kept to show that the failed ad used up no video revive.
        int videoRevives = battle.videoReviveTime;

        page.videoButtonPressed();
        Assert.False(page.videoButton.activeSelf);
        // The button hides while the ad runs; two frames bring back the ad's failure.
        EngineLoop.Run(2);

        Assert.True(page.videoButton.activeSelf);
        // The failure is reported to the player through a pop-up log owned by the page.
        Assert.True(canvas.ExistMyLog(page));
        Assert.Equal(videoRevives, battle.videoReviveTime);
    }
}
