/*
 * Drives the game's start-up path one frame batch at a time and checks its results: the creater
 * making a single controller, the load waiting for and then taking a login, the version gate on
 * logins, the save's round trip through the backend and through files, and the choice of title id.
 * Launch builds the audio manager and global canvas first and only then places the start object,
 * so Initialize finds them when it runs. Relaunch clears the scene but keeps the data files and
 * the backend's accounts, so a second launch sees what the first one left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Base of the system tests: the first scene's start object as start/Program.cs makes it, and what
/// the audio manager and global canvas prefabs would hold, so the start can run past the screen fader.
/// </summary>
public abstract class SystemTest : GameTest
{
    /// <summary>
    /// The file the meta info goes to, one per platform: on WindowsPlayer it is dataPath +
    /// "/player_meta_WindowsPlayer.json". Tests write to it directly to give the load a broken
    /// file.
    /// </summary>
    protected string MetaFile => string.Format("{0}/player_meta_{1}.json", dataPath, Application.platform);
    /// <summary>
    /// Built the same way as MetaFile; the save tests check that a missing one gets made and write
    /// a broken one here.
    /// </summary>
    protected string SaveFile => string.Format("{0}/playersave_{1}.json", dataPath, Application.platform);

    /// <summary>The first scene's start object, as start/Program.cs makes it.</summary>
    protected static GlobalGameControllerCreater PlaceStartObject(GlobalGameInitData initData)
    {
        var start = new GameObject("GlobalGameControllerCreater");
        // The object stays inactive while its components are added. Unity runs their Awake only on
        // activation, so the creater sees initData and the generator's data already set.
        start.SetActive(false);
        // This data object is the one the start test expects to find again as the controller's
        // m_DynamicLevelGenerationData.
        start.AddComponent<DynamicLevelGenerater>().data = ScriptableObject.CreateInstance<DynamicLevelGenerationData>();
        var creater = start.AddComponent<GlobalGameControllerCreater>();
        creater.initData = initData;
        // Activating here runs the creater's Awake, which starts the controller; any frames the
        // caller runs after this carry the start further.
        start.SetActive(true);
        return creater;
    }

    /// <summary>The audio manager and global canvas as their prefabs would hold them; Initialize finds them in the scene.</summary>
    protected static UIGlobalCanvas BuildPrefabContent()
    {
        var audioObject = new GameObject("AudioManager");
        // Inactive for the same reason as the start object: the AudioManager wakes only once
        // mainMixer is set.
        audioObject.SetActive(false);
        audioObject.AddComponent<AudioManager>().mainMixer = new UnityEngine.Audio.AudioMixer();
        audioObject.SetActive(true);

        var canvasObject = new GameObject("GlobalCanvas");
        // The canvas's children are built while it is inactive, so every component wakes with its
        // references already filled.
        canvasObject.SetActive(false);
        var canvas = canvasObject.AddComponent<UIGlobalCanvas>();

        var fader = Child(canvasObject, "ScreenFader");
        // ScreenFaderLogic is given an Animator next to it; without a fader the start halts at
        // this step, as the start test shows.
        fader.AddComponent<Animator>();
        canvas.screenFader = fader.AddComponent<ScreenFaderLogic>();

        var pageObject = Child(canvasObject, "LoadingPage");
        pageObject.AddComponent<RectTransform>();
        pageObject.AddComponent<UIBar>();
        // The loading page's parts, one child each. The login test reads isLoading on this page to
        // see that the start is still waiting.
        var page = pageObject.AddComponent<LoadingPage>();
        page.panel = Child(pageObject, "Panel");
        page.healthGameWarning = Child(pageObject, "HealthGameWarning");
        page.background_cover_16x9 = Child(pageObject, "Cover16x9");
        page.background_cover_3x4 = Child(pageObject, "Cover3x4");
        page.elapsedTimeText = Child(pageObject, "ElapsedTime").AddComponent<Text>();
        page.background = Child(pageObject, "Background").AddComponent<Image>();
        page.loadingStateBackground = Child(pageObject, "StateBackground").AddComponent<Image>();
        page.loadingState = Child(pageObject, "State").AddComponent<Text>();
        page.loadingStateLangSwitch = Child(pageObject, "StateLang").AddComponent<UIMultiLangSwitch>();
        page.loadingBarGroup = Child(pageObject, "BarGroup").AddComponent<RectTransform>();
        canvas.loadingPage = page;

        // Internal so that other test bases can give their own canvas the same logs; the version
        // test looks up the update notice among the logs the canvas holds.
        AddLogs(canvas);

        // The account panel: its content closed, the full account part inside it.
        var auth = canvas.uiAuthPanel = Child(canvasObject, "AuthPanel").AddComponent<UIAuthPanel>();
        auth.panel = Child(auth.gameObject, "Panel");
        // The account panel and its full-account part start closed.
        auth.panel.SetActive(false);
        auth.fullAccountPanel = Child(auth.panel, "FullAccount");
        auth.fullAccountPanel.SetActive(false);
        auth.warningText = Child(auth.panel, "Warning").AddComponent<Text>();
        auth.userNameInput = Child(auth.panel, "UserName").AddComponent<InputField>();
        auth.passwordInput = Child(auth.panel, "Password").AddComponent<InputField>();
        auth.displayNameInput = Child(auth.panel, "DisplayName").AddComponent<InputField>();
        auth.emailInput = Child(auth.panel, "Email").AddComponent<InputField>();

        // Only now do the canvas and all its parts wake, with every field set.
        canvasObject.SetActive(true);
        return canvas;
    }

    /// <summary>The global canvas's pop-up log prefab and the panel the logs stack in.</summary>
    internal static void AddLogs(UIGlobalCanvas canvas)
    {
        var logPrefab = new GameObject("UILog");
        // The prefab stays inactive so that the UILog on it never wakes as a live log itself.
        logPrefab.SetActive(false);
        var log = logPrefab.AddComponent<UILog>();
        log.logText = Part<Text>(logPrefab, "Text");
        log.confirmButton = Child(logPrefab, "Confirm");
        log.confirmButtonText = Part<Text>(log.confirmButton, "Text");
        log.closeButton = Child(logPrefab, "Close");
        log.closeButtonText = Part<Text>(log.closeButton, "Text");
        canvas.uiLogPrefab = logPrefab;
        canvas.commonLogsPanel = Child(canvas.gameObject, "Logs").transform;
        canvas.uiLogBackground = Child(canvas.gameObject, "LogBackground");
    }

    /// <summary>One launch of the game: prefab content, the start object, and frames until the start waits for the login.</summary>
    protected static GlobalGameController Launch(GlobalGameInitData initData = null)
    {
        // Must come before the start object, because Initialize looks these objects up in the
        // scene.
        BuildPrefabContent();
        PlaceStartObject(initData ?? new GlobalGameInitData());
        // Thirty frames carry the start past the fader and the player load up to the login wait;
        // FindObjectOfType gives null if no controller exists.
        EngineLoop.Run(30);
        return UnityEngine.Object.FindObjectOfType<GlobalGameController>();
    }

    /// <summary>The next launch: a fresh world (the scene's objects gone), the files and the backend kept.</summary>
    protected static GlobalGameController Relaunch(GlobalGameInitData initData = null)
    {
        // The scene's objects are destroyed, so singletons are made afresh on their next use,
        // while the files and the backend stay as they were.
        EngineLoop.Reset(GlobalGameController.menuScene);
        return Launch(initData);
    }
}

public class SystemStartTests : SystemTest
{
    [Fact]
    public void CreaterMakesTheControllerAndHandsInitializeTheSceneData()
    {
        // compressSave is set to a non-default value so that the assertion on it shows the init
        // data was applied.
        var initData = new GlobalGameInitData { compressSave = true };
        var creater = PlaceStartObject(initData);
        // This object was set up inside PlaceStartObject, so the controller should hold the same
        // reference.
        var levelData = creater.GetComponent<DynamicLevelGenerater>().data;

        // With no canvas parts built here, three frames are enough for the creater to make the
        // controller.
        EngineLoop.Run(3);

        var controllers = UnityEngine.Object.FindObjectsOfType<GlobalGameController>();
        var controller = Assert.Single(controllers);
        Assert.Same(controller, Singleton<GlobalGameController>.Instance);
        Assert.Same(initData, controller.m_initData);
        Assert.Same(levelData, controller.m_DynamicLevelGenerationData);
        Assert.True(controller.compressSave);
        Assert.False(controller.offlineMode);
        Assert.Equal(GlobalGameController.menuScene, GlobalGameControllerCreater.startScene);
        // The global canvas is a blank placeholder here: Initialize stops at its screen fader,
        // before the player is loaded.
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<UIGlobalCanvas>());
        Assert.Null(controller.CurrentPlayer);
    }

    [Fact]
    public void ALaterCreaterFindsTheControllerAndStartsNoSecondOne()
    {
        PlaceStartObject(new GlobalGameInitData());
        EngineLoop.Run(3);
        var first = Singleton<GlobalGameController>.Instance;

        // Different init data: if a second controller were made, or the first one took this data,
        // the assertions below would fail.
        var otherData = new GlobalGameInitData { offlineMode = true };
        PlaceStartObject(otherData);
        EngineLoop.Run(3);

        Assert.Same(first, Assert.Single(UnityEngine.Object.FindObjectsOfType<GlobalGameController>()));
        Assert.NotSame(otherData, first.m_initData);
    }

    [Fact]
    public void ASingletonDestroyedDuringPlayIsMadeAgainOnItsNextUse()
    {
        var first = Singleton<GameObjectManager>.Instance;
        // Unity's Destroy takes effect at the end of the frame, so a frame runs before the
        // singleton is asked for again.
        UnityEngine.Object.Destroy(first.gameObject);
        EngineLoop.RunFrame();

        var again = Singleton<GameObjectManager>.Instance;
        // Unity's overloaded == is used rather than Assert.NotNull, because a destroyed Unity
        // object compares equal to null while still being a C# reference.
        Assert.True(again != null);
        Assert.NotSame(first, again);
    }

    [Fact]
    public void WithTheGlobalCanvasTheStartLoadsThePlayerAndWaitsForALogin()
    {
        var failures = new List<PlayFabErrorCode>();
        // LogFailure is static, so the handler is removed in finally; otherwise it would keep
        // collecting errors from later tests.
        Action<PlayFabErrorCode> onFailure = failures.Add;
        PlayFabManager.LogFailure += onFailure;
        try
        {
            var controller = Launch();

            Player player = controller.CurrentPlayer;
            Assert.NotNull(player);
            Assert.Same(controller.transform, player.transform.parent);
            // A new device: the meta info file is made with the defaults, language from the system.
            Assert.True(File.Exists(MetaFile));
            Assert.Equal(Language.enUS, player.metaInfo.language);
            Assert.True(Singleton<UIGlobalCanvas>.Instance.loadingPage.isLoading);
            // No saved login: the auto login reports the account missing and the start waits.
            Assert.Equal(new[] { PlayFabErrorCode.AccountNotFound }, failures);
            Assert.False(Singleton<PlayFabManager>.Instance.isLoggedIn);
            Assert.Null(PlayFabBackend.LoggedInPlayFabId);
        }
        finally
        {
            PlayFabManager.LogFailure -= onFailure;
        }
    }
}

public class SystemLoginTests : SystemTest
{
    static void Login(string call)
    {
        // Any value other than "device" takes the custom-id login; the five frames let the
        // backend's replies arrive.
        if (call == "device")
            Singleton<PlayFabManager>.Instance.LoginWithDeviceId();
        else
            Singleton<PlayFabManager>.Instance.LoginWithCustomId("custom-player");
        EngineLoop.Run(5);
    }

    [Theory]
    [InlineData("device")]
    [InlineData("custom")]
    public void ANewPlayerIsMadeLoggedInAndTheStartGoesOn(string call)
    {
        // The title lists this app's version, which the version test shows is needed before a
        // login is taken.
        PlayFabBackend.SetTitleData("version", Application.version);
        var controller = Launch();
        var successes = new List<bool>();
        // ebh is a static event, so it too is unhooked in finally. A new account raises it once,
        // with false.
        PlayFabManager.OnLoginSuccessEvent onSuccess = successes.Add;
        PlayFabManager.ebh += onSuccess;
        try
        {
            Login(call);
        }
        finally
        {
            PlayFabManager.ebh -= onSuccess;
        }

        Assert.True(Singleton<PlayFabManager>.Instance.isLoggedIn);
        Assert.Equal(new[] { false }, successes);
        Assert.NotNull(PlayFabBackend.LoggedInPlayFabId);
        Assert.Equal(PlayFabBackend.LoggedInPlayFabId, controller.CurrentPlayer.metaInfo.savedID);
        Assert.False(string.IsNullOrEmpty(Singleton<PlayFabManager>.Instance.sessionTicket));
        // Past the login the start loads the data files.
        Assert.True(controller.m_Configuration.files.ContainsKey("hero"));
    }

    [Theory]
    [InlineData(null, false, false)]
    [InlineData("0.9,2.0", false, true)]
    [InlineData("0.9,*", true, false)]
    public void TheLoginIsTakenOnlyWhenTheTitleListsThisVersion(string versions, bool taken, bool updateNotice)
    {
        // A null list means no version data at all. "0.9,2.0" lists only other versions, so the
        // login is refused and an update notice is logged. In "0.9,*" the star becomes this
        // version, for example "0.9,1.3" under 1.3, so the login is taken.
        PlayFabBackend.SetTitleData("version", versions?.Replace("*", Application.version));
        var controller = Launch();
        var successes = new List<bool>();
        PlayFabManager.OnLoginSuccessEvent onSuccess = successes.Add;
        PlayFabManager.ebh += onSuccess;
        try
        {
            Login("device");
        }
        finally
        {
            PlayFabManager.ebh -= onSuccess;
        }

        var manager = Singleton<PlayFabManager>.Instance;
        Assert.Equal(taken, manager.isLoggedIn);
        Assert.Equal(taken, successes.Count == 1);
        // The update notice is a log that the canvas holds for the manager.
        Assert.Equal(updateNotice, Singleton<UIGlobalCanvas>.Instance.ExistMyLog(manager));
        // Not taken: the start stays at the login step.
        Assert.Equal(taken, controller.m_Configuration.files.ContainsKey("hero"));
    }

    [Fact]
    public void ADevicePlayerLogsBackIntoTheSameAccountOnTheNextLaunch()
    {
        PlayFabBackend.SetTitleData("version", Application.version);
        var controller = Launch();
        Login("device");
        string playFabId = controller.CurrentPlayer.metaInfo.savedID;
        // The meta info is written to its file, so the next launch knows the saved id and the
        // device login to use.
        PlayerSaveIO.Save(controller.CurrentPlayer.metaInfo);

        // The relaunch logs in by itself from the saved meta info; no Login call follows.
        Relaunch();

        Assert.True(Singleton<PlayFabManager>.Instance.isLoggedIn);
        Assert.Equal(playFabId, PlayFabBackend.LoggedInPlayFabId);
    }
}

public class SystemSaveTests : SystemTest
{
    /// <summary>
    /// The player's save lives on the backend: Player.SaveData uploads it with
    /// uploadCurrentUserTitleData and Player.LoadData reads it back from the login's data with
    /// updateCurrentUserTitleData; with compressSave the sections go up zipped.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ASaveUploadedAndLoadedOnTheNextLaunchGivesTheSamePlayer(bool compressSave)
    {
        PlayFabBackend.SetTitleData("version", Application.version);
        var controller = Launch(new GlobalGameInitData { compressSave = compressSave });
        Singleton<PlayFabManager>.Instance.LoginWithDeviceId();
        // Thirty frames let the device login and the load of the new player finish.
        EngineLoop.Run(30);
        PlayerSave save = controller.CurrentPlayer.currentSave;
        save.basicData.deathCount = 3;
        save.heroData.heros.Add(new HeroMetaData { id = 10002 });
        save.mapData.GetOrAddLevelProgressData(5, LevelStatus.hasFinished);
        save.tutorialData.firstGatcha = true;
        save.zombieData.knownZombies.Add(new ZombieCardMetaData("Zombie_Male", 2, false));
        // The sections are uploaded to the backend, and the meta info is written next so the
        // relaunch logs into the same account.
        Singleton<PlayFabManager>.Instance.uploadCurrentUserTitleData();
        PlayerSaveIO.Save(controller.CurrentPlayer.metaInfo);
        // A snapshot of each section's JSON, compared later with what the relaunch reads back.
        var written = save.ConvertToJson();

        controller = Relaunch(new GlobalGameInitData { compressSave = compressSave });
        EngineLoop.Run(30);
        var manager = Singleton<PlayFabManager>.Instance;
        // The relaunch's login brings back the user data, and this reads the map section as it was
        // stored.
        string uploadedMap = manager.combinedPlayerInfo.UserData[PlayerSave.mapDataKey].Value;
        // TryUnzip succeeds only on zipped data, so it tells which way the section went up.
        Assert.Equal(compressSave, PlayerSaveZipper.TryUnzip(uploadedMap, out _));
        // This call rebuilds the player's save from the login's data; the test requires it to
        // return true.
        Assert.True(manager.updateCurrentUserTitleData());

        PlayerSave read = controller.CurrentPlayer.currentSave;
        Assert.NotSame(save, read);
        var readJson = read.ConvertToJson();
        foreach (var section in written)
            if (section.Key != PlayerSave.basicDataKey)
                Assert.Equal(section.Value, readJson[section.Key]);
        // The load adds this device to the basic data's login records.
        Assert.Equal(3, read.basicData.deathCount);
        Assert.Single(read.basicData.deviceLoginInfoList);
    }

    [Fact]
    public void TheSaveAndTheMetaInfoWrittenToFilesReadBackTheSame()
    {
        var meta = new PlayerMetaInfo
        {
            savedID = "ABC", savedDeviceId = "device-1", useDeviceId = true, savedTitle = "title",
            savedAppVersion = "0.9", language = Language.fr, autoAssignedLanguage = true, timeInvestment = 42,
        };
        meta.newsHistoryList.Add("news-1");
        var save = new PlayerSave();
        save.basicData.deathCount = 4;
        save.mapData.GetOrAddLevelProgressData(3, LevelStatus.hasFinished);
        save.zombieData.knownZombies.Add(new ZombieCardMetaData("Zombie_Male", 1, true));

        PlayerSaveIO.Save(meta);
        PlayerSaveIO.Save(save);
        PlayerMetaInfo metaRead = PlayerSaveIO.LoadMeta();
        PlayerSave saveRead = PlayerSaveIO.Load();

        // The device id flag gives the login method on load; the language chosen before stays.
        meta.loginMethod = PlayerMetaInfo.LoginMethod.deviceId;
        // Comparing the JsonUtility output checks every serialized field at once, loginMethod
        // included.
        Assert.Equal(JsonUtility.ToJson(meta), JsonUtility.ToJson(metaRead));
        Assert.Equal(save.ConvertToJson(), saveRead.ConvertToJson());
    }

    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("{ not json")]
    public void AMissingOrUnreadableMetaFileGivesANewMetaInfo(string content)
    {
        if (content != null)
            File.WriteAllText(MetaFile, content);

        PlayerMetaInfo meta = PlayerSaveIO.LoadMeta();

        // The load writes a meta file even when it had none to read.
        Assert.True(File.Exists(MetaFile));
        Assert.Null(meta.savedID);
        Assert.Equal(PlayerMetaInfo.LoginMethod.playfab, meta.loginMethod);
        Assert.True(meta.autoAssignedLanguage);
        Assert.Equal(Language.enUS, meta.language);
    }

    [Fact]
    public void AMissingSaveFileIsMadeAndACorruptOneIsReported()
    {
        // With no save file, the load writes one and returns a save equal to a new PlayerSave.
        PlayerSave made = PlayerSaveIO.Load();
        Assert.True(File.Exists(SaveFile));
        Assert.Equal(new PlayerSave().ConvertToJson(), made.ConvertToJson());

        File.WriteAllText(SaveFile, "{ not json");
        // A broken save file, unlike a broken meta file, throws instead of giving a fresh save.
        Assert.Throws<ArgumentException>(() => PlayerSaveIO.Load());
    }
}

public class SystemTitleIdTests : SystemTest
{
    [Theory]
    // The meta info holds the title of this app version: it is taken without asking the server.
    [InlineData("YOUR_GLOBAL_TITLE_ID", true, "YOUR_GLOBAL_TITLE_ID")]
    // This version but no title: the default id.
    [InlineData("", true, "YOUR_PLAYFAB_TITLE_ID")]
    // Another version: the server is asked; it is unreachable, so the default id, and nothing is cached.
    [InlineData("YOUR_GLOBAL_TITLE_ID", false, "YOUR_PLAYFAB_TITLE_ID")]
    public void TheTitleIdComesFromTheMetaInfoOfThisVersionOrFallsBackToTheDefault(string savedTitle, bool sameVersion, string titleId)
    {
        string savedVersion = sameVersion ? Application.version : "0.9";
        PlayerSaveIO.Save(new PlayerMetaInfo { savedTitle = savedTitle, savedAppVersion = savedVersion });
        // A marker value, so the assertion shows that the launch assigned the title id.
        PlayFabManager.TitleID = "unset";

        var controller = Launch();

        Assert.Equal(titleId, PlayFabManager.TitleID);
        // In every case the meta info keeps its saved title and version; a failed server request
        // changes neither, in memory or in the file.
        Assert.Equal(savedTitle, controller.CurrentPlayer.metaInfo.savedTitle);
        Assert.Equal(savedVersion, controller.CurrentPlayer.metaInfo.savedAppVersion);
        Assert.Equal(savedVersion, PlayerSaveIO.LoadMeta().savedAppVersion);
    }
}
