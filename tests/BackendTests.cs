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
/// (GlobalGameController.initialized) where a test needs it.
/// </summary>
public abstract class BackendTest : MetaTest
{
    protected BackendTest()
    {
        // What start-up makes before the login: the honor badges and the global settings.
        SetField("honorBadgeManager", new HonorBadgeManager());
        SetField("globalSetting", new GlobalSettings());
    }

    void SetField(string field, object value)
    {
        typeof(GlobalGameController).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, value);
    }

    protected void LogInThroughTheGame()
    {
        PlayFabBackend.SetTitleData("version", Application.version);
        playFab.LoginWithCustomId("meta-player");
    }

    public override void Dispose()
    {
        GlobalGameController.initialized = false;
        base.Dispose();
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
        GlobalGameController.initialized = true;
        var mapManager = new GameObject("MapManager").AddComponent<MapManager>();
        mapManager.currentMap = new GameObject("Map").AddComponent<Map>();
        mapManager.StartCoroutine(mapManager.LoadMap());
        player.currentSave.basicData.deathCount = 7;
        EngineLoop.Run(61 * 60); // past the settings' 60 s interval

        string uploaded = null;
        PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => uploaded = r.Data[PlayerSave.basicDataKey].Value, e => { });
        Assert.Equal(new PlayerSaveZipper().ZipBasicData(), uploaded);
    }

    [Fact]
    public void ALoginOfTheSameAccountElsewhereLeavesTheSessionUnverified()
    {
        LogInThroughTheGame();
        LogIn("meta-player", null);

        playFab.VerifySession();

        Assert.False(playFab.isSessionVerified);
    }

    [Fact]
    public void TheLoadedPlayerTakesTheServerTimeFromTheBackend()
    {
        LogInThroughTheGame();
        long before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        playFab.updateCurrentUserTitleData();
        long after = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        Assert.True(playFab.pulledServerTime);
        Assert.InRange(player.currentSave.basicData.lastServerTimeSeconds, before, after);
    }

    [Fact]
    public void LosingFocusSchedulesTheFullEnergyNotificationWithTheRechargeTime()
    {
        PlayFabBackend.SetVirtualCurrencyRecharge(PlayFabManager.vitalityCode, 48, 30);
        PlayFabBackend.SetVirtualCurrency(playFabId, PlayFabManager.vitalityCode, 10);
        LogInThroughTheGame();
        playFab.updateCurrentUserTitleData();
        AndroidNotifications.cancelAll();
        GlobalGameController.initialized = true;

        EngineLoop.SetPaused(true);

        // 48 units a day: one every 1800 s. Of the 20 missing, the first comes with the recharge time.
        Assert.InRange(playFab.vitalityRefreshTimer, 1f, 1800f);
        long expected = (19 * 1800 + (long)playFab.vitalityRefreshTimer) * 1000;
        Assert.Contains(AndroidNotifications.Scheduled.Values, n => n.delayMilliseconds == expected);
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

        playFab.AddUserNamePassword("linked1", "secret1", email, (r, e) => error = e);

        Assert.Equal(refusal, error?.Error);
        Assert.Equal(refusal == null ? "linked1" : null, player.metaInfo.savedUsername);
    }

    [Fact]
    public void TheDisplayNameGivenAtRegistrationIsKeptAfterTheLogin()
    {
        PlayFabBackend.SetTitleData("version", Application.version);

        playFab.registerWithPlayfab("hero1", "secret1", "Hero");

        Assert.True(playFab.isLoggedIn);
        Assert.Equal("Hero", player.metaInfo.savedDisplayName);
    }
}

public class BackendCouponTests : BackendTest
{
    readonly List<string> granted = new List<string>();
    readonly List<PlayFabErrorCode> refusals = new List<PlayFabErrorCode>();

    void Redeem(string code)
    {
        playFab.UseCoupon(code, r => granted.AddRange(r.GrantedItems.Select(i => i.ItemId)), e => refusals.Add(e.Error));
    }

    [Fact]
    public void ACouponIsRedeemedOnceIntoTheInventoryAndRefusedTheSecondTime()
    {
        const string item = "revive_after_battle";
        PlayFabBackend.SetCatalog(playFab.CatalogName, new List<CatalogItem> { new CatalogItem { ItemId = item } });
        PlayFabBackend.SetCoupon("WELCOME", new List<string> { item });

        Redeem("WELCOME");
        Redeem("WELCOME");

        Assert.Equal(new[] { item }, granted);
        Assert.Equal(new[] { PlayFabErrorCode.CouponAlreadyRedeemed }, refusals);
        List<ItemInstance> inventory = null;
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), r => inventory = r.Inventory, e => { });
        Assert.Equal(item, Assert.Single(inventory).ItemId);
    }

    [Theory]
    [InlineData("", PlayFabErrorCode.InvalidParams)]
    [InlineData("UNKNOWN", PlayFabErrorCode.CouponCodeNotFound)]
    public void AnEmptyOrUnknownCodeIsRefused(string code, PlayFabErrorCode refusal)
    {
        Redeem(code);

        Assert.Empty(granted);
        Assert.Equal(new[] { refusal }, refusals);
    }
}

/// <summary>
/// The battle result page of a lost battle, with the parts its prefab holds that showing it reads,
/// and the global canvas's pop-up log.
/// </summary>
public class BackendAdTests : BattleTest
{
    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    [Fact]
    public void AfterAFailedAdTheReviveVideoButtonIsShownAgain()
    {
        var canvas = Singleton<UIGlobalCanvas>.Instance;
        var logPrefab = new GameObject("UILog");
        logPrefab.SetActive(false);
        var log = logPrefab.AddComponent<UILog>();
        log.logText = Child(logPrefab, "Text").AddComponent<Text>();
        log.confirmButton = Child(logPrefab, "Confirm");
        log.confirmButtonText = Child(log.confirmButton, "Text").AddComponent<Text>();
        log.closeButton = Child(logPrefab, "Close");
        log.closeButtonText = Child(log.closeButton, "Text").AddComponent<Text>();
        canvas.uiLogPrefab = logPrefab;
        canvas.commonLogsPanel = Child(canvas.gameObject, "Logs").transform;
        canvas.uiLogBackground = Child(canvas.gameObject, "LogBackground");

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
        int videoRevives = battle.videoReviveTime;

        page.videoButtonPressed();
        Assert.False(page.videoButton.activeSelf);
        EngineLoop.Run(2);

        Assert.True(page.videoButton.activeSelf);
        Assert.True(canvas.ExistMyLog(page));
        Assert.Equal(videoRevives, battle.videoReviveTime);
    }
}
