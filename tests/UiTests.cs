using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The menu screens' world: the global canvas as its prefab would hold it (screen fader, loading
/// page, pop-up log, as the system tests build it) and the player the global controller makes
/// (its private LoadPlayer, the step start-up takes). Screens and their parts are built with the
/// game's components, holding what their prefabs would.
/// </summary>
public abstract class UiTest : SystemTest
{
    protected readonly UIGlobalCanvas canvas;
    protected readonly GlobalGameController game;
    protected readonly Player player;

    protected UiTest()
    {
        canvas = BuildPrefabContent();
        game = Singleton<GlobalGameController>.Instance;
        game.m_initData = new GlobalGameInitData();
        game.m_Configuration = new ConfigurationDataRaw();
        typeof(GlobalGameController).GetMethod("LoadPlayer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null);
        player = game.CurrentPlayer;
    }

    public override void Dispose()
    {
        // The player's and the chat manager's OnEnable hooked them to the game's static events:
        // unhook them as the engine would.
        player.gameObject.SetActive(false);
        foreach (DialogEventManager chats in UnityEngine.Object.FindObjectsOfType<DialogEventManager>())
            chats.gameObject.SetActive(false);
        base.Dispose();
    }


    /// <summary>A panel of the menu with the background and foreground its prefab holds, closed.</summary>
    protected static T Panel<T>(string name) where T : UI_Panel
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var panel = go.AddComponent<T>();
        panel.background = Child(go, "Background");
        panel.foreground = Child(go, "Foreground");
        panel.background.SetActive(false);
        panel.foreground.SetActive(false);
        go.SetActive(true);
        return panel;
    }

    /// <summary>The settings pop-up as its prefab holds it; the language dropdown lists the languages in their order.</summary>
    protected static UI_SettingsPopupPanel SettingsPopup()
    {
        var panel = Panel<UI_SettingsPopupPanel>("SettingsPopupPanel");
        GameObject content = panel.foreground;
        panel.muteSFXButton = Child(content, "MuteSFX");
        panel.unmuteSFXButton = Child(content, "UnmuteSFX");
        panel.muteBGMButton = Child(content, "MuteBGM");
        panel.unmuteBGMButton = Child(content, "UnmuteBGM");
        panel.languageDropdown = Part<Dropdown>(content, "Language");
        panel.qualityDropdown = Part<Dropdown>(content, "Quality");
        panel.shadowDropdown = Part<Dropdown>(content, "Shadow");
        foreach (Dropdown dropdown in new[] { panel.languageDropdown, panel.qualityDropdown, panel.shadowDropdown })
            dropdown.captionText = Part<Text>(dropdown.gameObject, "Caption");
        for (Language language = Language.enUS; language <= Language.es; language++)
            panel.languageDropdown.options.Add(new Dropdown.OptionData { text = language.ToString() });
        for (int i = 0; i < 3; i++)
        {
            panel.qualityDropdown.options.Add(new Dropdown.OptionData { text = "Quality " + i });
            panel.shadowDropdown.options.Add(new Dropdown.OptionData { text = "Shadow " + i });
        }
        panel.linkFullAccountButton = Part<Button>(content, "LinkFullAccount");
        panel.battleInfoButton = Part<Button>(content, "BattleInfo");
        panel.battleInfoText = Part<TextMeshProUGUI>(panel.battleInfoButton.gameObject, "Text");
        panel.buildnumber = Part<Text>(content, "BuildNumber");
        return panel;
    }

    /// <summary>The skill card as its prefab holds it.</summary>
    internal static UI_SkillCardPanel SkillCard()
    {
        var card = new GameObject("SkillCardPanel").AddComponent<UI_SkillCardPanel>();
        card.background = Child(card.gameObject, "Background");
        GameObject content = card.foreground = Child(card.gameObject, "Foreground");
        card.titleText = Part<TextMeshProUGUI>(content, "Title");
        card.rarityText = Part<TextMeshProUGUI>(content, "Rarity");
        card.cardFrame = Part<Image>(content, "Frame");
        card.skillGenre = Part<Image>(content, "Genre");
        card.skillIcon = Part<Image>(content, "Icon");
        card.bgUpper = Part<Image>(content, "BgUpper");
        card.bgLower = Part<Image>(content, "BgLower");
        card.skillDescription = Part<Text>(content, "Description");
        card.levelDiamondGroup = Child(content, "LevelDiamonds").transform;
        card.godBackground = Child(content, "GodBackground");
        card.godForeground = Child(content, "GodForeground");
        card.godLevelIcon = Part<UISkillGodLevelIcon>(content, "GodLevelIcon");
        card.elementGroup = Child(content, "Elements").transform;
        card.fireElement = Child(card.elementGroup.gameObject, "Fire");
        card.waterElement = Child(card.elementGroup.gameObject, "Water");
        card.electricElement = Child(card.elementGroup.gameObject, "Electric");
        card.natureElement = Child(card.elementGroup.gameObject, "Nature");
        card.equippableGroup = Child(content, "Equippables").transform;
        // A hero's icon in the list of heroes that can equip the skill: child 0 is its notice.
        card.equippablePrefab = Resources.Load<GameObject>("Prefabs/UI/SkillCardEquippable");
        card.equippablePrefab.AddComponent<Image>();
        card.equippablePrefab.AddComponent<UIToggleImageGreyScale>();
        Part<TextMeshProUGUI>(card.equippablePrefab, "Notice");
        card.equipButton = Child(content, "Equip");
        card.passiveIButton = Child(content, "PassiveI");
        card.passiveIIButton = Child(content, "PassiveII");
        card.infoButton = Child(content, "Info");
        card.skillDustButtonImage = Part<Image>(content, "SkillDust");
        return card;
    }

    protected static bool IsOpen(UI_Panel panel)
    {
        return panel.foreground.activeSelf && panel.background.activeSelf;
    }

    /// <summary>The mentor's dialog panel of the global canvas, as its prefab holds it.</summary>
    protected UIMentor BuildMentor()
    {
        var go = Child(canvas.gameObject, "UIMentor");
        go.SetActive(false);
        var mentor = go.AddComponent<UIMentor>();
        mentor.dialogPanel = Child(go, "DialogPanel");
        mentor.dialogPanel.AddComponent<RectTransform>();
        mentor.dialogText = Part<Text>(mentor.dialogPanel, "Text");
        mentor.leftAvatar = Part<Image>(mentor.dialogPanel, "LeftAvatar");
        mentor.rightAvatar = Part<Image>(mentor.dialogPanel, "RightAvatar");
        mentor.fader = Part<Image>(go, "Fader");
        mentor.positions = new RectTransform[7];
        for (int i = 0; i < mentor.positions.Length; i++)
            mentor.positions[i] = Part<RectTransform>(go, "Position " + i);
        go.SetActive(true);
        canvas.uiMentor = mentor;
        return mentor;
    }
}

public class UiPanelTests : UiTest
{
    static UI_QuestResetPanel QuestResetPanel()
    {
        var panel = Panel<UI_QuestResetPanel>("QuestResetPanel");
        panel.titleText = Part<TextMeshProUGUI>(panel.foreground, "Title");
        return panel;
    }

    /// <summary>What the back key does while a panel is open (GlobalGameController.Update on Escape).</summary>
    static void PressBack()
    {
        SingleInstance<UI_PanelController>.Instance.popPanel();
    }

    [Fact]
    public void PanelsOpenedOverEachOtherCloseTopFirstWithTheBackKey()
    {
        var controller = new GameObject("PanelController").AddComponent<UI_PanelController>();
        var questReset = QuestResetPanel();
        var challengeInfo = Panel<UI_ChallengeInfoPanel>("ChallengeInfoPanel");

        questReset.Show();
        challengeInfo.showPanel();
        Assert.True(IsOpen(questReset) && IsOpen(challengeInfo));
        Assert.Equal(Singleton<TextDatabase>.Instance.uielementData.missionResetTitle, questReset.titleText.text);

        PressBack();
        Assert.False(IsOpen(challengeInfo));
        Assert.True(IsOpen(questReset));
        Assert.True(controller.hasItems);

        PressBack();
        Assert.False(IsOpen(questReset));
        Assert.False(controller.hasItems);
    }

    /// <summary>
    /// The energy panel's tutorial: the mentor explains the vitality choice (the chat topic its
    /// tutorial plays, in the dialog table the text database loads), and until the player has
    /// chosen, the back key leaves the panel open; it stays the panel the back key closes next.
    /// The panel shows a full vitality bank, past the free refills.
    /// </summary>
    [Fact]
    public void APanelThatRefusesToCloseStaysOnTheStack()
    {
        var controller = new GameObject("PanelController").AddComponent<UI_PanelController>();
        var mentor = BuildMentor();
        var line = new SingleDialogData { speaker = CharacterAvatar.Mentor, content = "Pick one!" };
        Singleton<TextDatabase>.Instance.dialogData.DialogsByID = new List<SingleTimeDialogData> {
            new SingleTimeDialogData { Topic = "c1_d61a", Dialogs = new List<SingleDialogData> { line } } };
        Singleton<TextDatabase>.Instance.initialized = true;
        // What start-up leaves: the chat manager, the global settings, the price colours.
        Singleton<DialogEventManager>.Instance.GetInstanceID();
        typeof(GlobalGameController).GetField("globalSetting", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, new GlobalSettings());
        new GameObject("PriceColors").AddComponent<UI_Global_PriceColorImage>();
        player.bank[ItemType.vitality] = game.CurrentGlobalSetting.MAX_VITALITY;
        player.currentSave.basicData.energyPurchasesAttempted = game.CurrentGlobalSetting.MAX_FREEENERGY;
        player.currentSave.tutorialData.hasChooseVT = false;
        EngineLoop.RunFrame();

        var energy = Panel<UI_EnergyPanel>("EnergyPanel");
        energy.chooseVTPanelPrefab = new GameObject("ChooseVTPanel");
        energy.textbox = Part<Text>(energy.foreground, "Text");
        energy.resetTextbox = Part<Text>(energy.foreground, "ResetText");
        energy.inactivePriceText = Part<TextMeshProUGUI>(energy.foreground, "InactivePrice");
        energy.activeVideoButton = Child(energy.foreground, "VideoButton");
        energy.activeRefillButton = Child(energy.foreground, "RefillButton");
        energy.deactiveRefillButton = Child(energy.foreground, "RefillButtonOff");
        energy.showPanel();
        EngineLoop.Run(3);
        Assert.True(mentor.isShowing);
        Assert.Equal(Singleton<TextDatabase>.Instance.uielementData.energyisfull, energy.textbox.text);

        PressBack();
        Assert.True(IsOpen(energy));
        Assert.True(controller.hasItems);

        // Once the choice is made the back key closes it.
        player.currentSave.tutorialData.hasChooseVT = true;
        PressBack();
        Assert.False(IsOpen(energy));
        Assert.False(controller.hasItems);
    }
}

public class UiLogTests : UiTest
{
    /// <summary>The quit confirmation as the back key shows it when no panel is open (GlobalGameController.Update).</summary>
    UILog ShowQuitConfirmation(Action onConfirm)
    {
        return canvas.ShowLog<GlobalGameController>(Singleton<TextDatabase>.Instance.uielementData.quitGameConfirmation, game,
            false, true, false, false, true, onConfirm, Singleton<TextDatabase>.Instance.uielementData.confirm, null);
    }

    [Fact]
    public void ALogShowsItsTextPausesTheGameAndItsButtonsCallTheirHandlersOnce()
    {
        int confirmed = 0;
        UILog log = ShowQuitConfirmation(() => confirmed++);

        Assert.True(log.gameObject.activeSelf);
        Assert.Same(canvas.commonLogsPanel, log.transform.parent);
        Assert.Equal(Singleton<TextDatabase>.Instance.uielementData.quitGameConfirmation, log.logText.text);
        Assert.Equal(Singleton<TextDatabase>.Instance.uielementData.confirm, log.confirmButtonText.text);
        Assert.True(log.confirmButton.activeSelf && log.closeButton.activeSelf);
        Assert.True(canvas.uiLogBackground.activeSelf);
        Assert.True(canvas.ExistMyLog(game));
        Assert.Equal(0f, Time.timeScale);

        // Cancelled: nothing is called, the log goes and the game goes on.
        log.OnCloseButtonClicked();
        EngineLoop.RunFrame();
        Assert.Equal(0, confirmed);
        Assert.True(log == null);
        Assert.False(canvas.ExistMyLog(game));
        Assert.False(canvas.uiLogBackground.activeSelf);
        Assert.Equal(1f, Time.timeScale);

        // Confirmed: the handler once.
        log = ShowQuitConfirmation(() => confirmed++);
        log.OnConfirmButtonClicked();
        EngineLoop.RunFrame();
        Assert.Equal(1, confirmed);
        Assert.True(log == null);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void StackedLogsKeepTheBackgroundAndThePauseUntilTheLastIsClosedInAnyOrder()
    {
        var firstOwner = new object();
        var secondOwner = new object();
        UILog first = canvas.ShowLog("first", firstOwner, editorOnly: false);
        UILog second = canvas.ShowLog("second", secondOwner, editorOnly: false);
        Assert.Equal(2, canvas.commonLogsPanel.childCount);

        Assert.True(canvas.HideMyLog(firstOwner));
        Assert.False(first.isShowing);
        Assert.True(second.isShowing);
        Assert.True(canvas.uiLogBackground.activeSelf);
        Assert.Equal(0f, Time.timeScale);

        Assert.False(canvas.HideMyLog(firstOwner));
        Assert.True(canvas.HideMyLog(secondOwner));
        Assert.False(canvas.uiLogBackground.activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }
}

public class UiLoadingPageTests : UiTest
{
    UIBar Bar => canvas.loadingPage.GetComponent<UIBar>();

    [Fact]
    public void TheLoadingPageShowsTheProgressAddedAndClosesWhenFull()
    {
        LoadingPage page = canvas.loadingPage;
        page.StartLoading(new LoadingPage.LoadingParam { state = "Loading", targetScene = GlobalGameController.mapScene });
        Assert.True(page.isLoading);
        Assert.True(page.panel.activeSelf);
        Assert.Equal("Loading", page.loadingState.text);

        // Start-up's steps.
        page.AddProgress(0.1f);
        page.AddProgress(0.1f);
        page.AddProgress(0.1f);
        EngineLoop.Run(60);
        Assert.Equal(0.3f, page.currentProgress, 4);
        Assert.Equal(0.3f, Bar.CurrentValue, 4);

        page.UpdateProgress(1f);
        Assert.False(page.isLoading);
        Assert.False(page.panel.activeSelf);
        Assert.Equal(page.maxValue, Bar.CurrentValue);
    }

    /// <summary>A scene change shows hints; the shipped gameplay text has none.</summary>
    [Fact]
    public void ALoadingWithHintsOpensWhenTheGameplayTextHasNoHints()
    {
        LoadingPage page = canvas.loadingPage;
        page.StartLoading(new LoadingPage.LoadingParam { state = "Loading", showHint = true, targetScene = GlobalGameController.battleScene, levelId = 3 });
        Assert.True(page.isLoading);
        Assert.True(page.panel.activeSelf);
        Assert.Equal(string.Empty, page.loadingState.text);
    }

    [Fact]
    public void ProgressNeverGoesBackAndOnlyAFullUpdateEndsTheLoading()
    {
        LoadingPage page = canvas.loadingPage;
        page.StartLoading(new LoadingPage.LoadingParam { state = "first" });
        page.UpdateProgress(0.5f);
        // A second start while loading is ignored.
        page.StartLoading(new LoadingPage.LoadingParam { state = "second" });
        page.UpdateProgress(0.2f);
        Assert.Equal(0.5f, page.currentProgress);
        Assert.Equal("first", page.loadingState.text);

        for (int i = 0; i < 10; i++)
            page.AddProgress(0.1f);
        EngineLoop.Run(60);
        Assert.Equal(0.99f, page.currentProgress);
        Assert.Equal(0.99f, Bar.CurrentValue, 4);
        Assert.True(page.isLoading);
        Assert.True(page.panel.activeSelf);
    }
}

public class UiBattleCounterTests : BattleTest
{
    GameObject heroExp;

    public override void Dispose()
    {
        // The XP widget's OnEnable hooked it to the heroes' static events.
        heroExp?.SetActive(false);
        base.Dispose();
    }

    [Fact]
    public void TheCoinCounterCountsUpToTheGoldPickedUpInBattle()
    {
        BeginBattle();
        UIDynamicNumber coins = SingleInstance<BattleUILogic>.Instance.coinsInBattle;

        UIBattleResultPage.giveReward(new Reward(ItemType.gold, 30));
        UIBattleResultPage.giveReward(new Reward(ItemType.gold, 20));
        EngineLoop.RunFrame();
        Assert.InRange(coins.CurrentValue, 1, 49);
        RunSeconds(1f);

        Assert.Equal(50, battle.LevelBank[ItemType.gold]);
        Assert.Equal(50, coins.CurrentValue);
    }

    [Fact]
    public void TheBankCoinCounterSettlesOnTheBanksGold()
    {
        var go = new GameObject("CoinCounter");
        go.SetActive(false);
        go.AddComponent<RectTransform>();
        var counter = go.AddComponent<CoinCounter>();
        counter.coins_icon = new GameObject("Icon").AddComponent<Image>();
        counter.coins_label = new GameObject("Label").AddComponent<Text>();
        counter.panel = new GameObject("Panel");
        go.SetActive(true);
        player.bank[ItemType.gold] = 100;
        // The battle begins: the counter's handler of OnBattleBegan takes the bank's gold.
        var began = (Action)typeof(BattleController).GetField("OnBattleBegan", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Array.Find(began.GetInvocationList(), d => ReferenceEquals(d.Target, counter)).DynamicInvoke();

        player.bank[ItemType.gold] = 137;
        RunSeconds(5f);

        Assert.Equal("137", counter.coins_label.text);
        go.SetActive(false);
    }

    /// <summary>
    /// A hero's XP bar on the won battle's result: it shows the hero's XP at once, then climbs with
    /// the XP the win gives.
    /// </summary>
    [Fact]
    public void TheHerosXpBarShowsItsXpAtOnceThenClimbsWithTheWinsReward()
    {
        var data = new HeroData { id = 10001, name = "Starter", star = 1, BaseHighLvlHealth = 20, BaseHighLvlAttack = 20, BaseHighLvlMagic = 20 };
        var hero = new Hero(data.name);
        hero.LoadData(data);
        hero.CurXP = 150;
        BeginBattle();
        Kill(SpawnZombie());
        RunSeconds(2f);
        Assert.Equal(BattleController.Result.win, battle.CurrentBattleResult);

        var go = heroExp = new GameObject("HeroExp");
        go.SetActive(false);
        var exp = go.AddComponent<UIHeroExp>();
        exp.expBar = new GameObject("ExpBar").AddComponent<UIBar>();
        exp.text = new GameObject("Text").AddComponent<Text>();
        go.SetActive(true);
        // Left at its last value, as a bar reused from another result.
        exp.expBar.SetValue(300);
        exp.SetOwner(hero);

        Assert.Equal(150f, exp.expBar.CurrentValue);
        RunSeconds(1f);
        Assert.Equal(152, hero.CurXP);
        Assert.Equal(152f, exp.expBar.CurrentValue);
        Assert.Equal("+2XP", exp.text.text);
    }

    /// <summary>A flipper's heat bar (the fill image its child, as its prefab holds it) following the flipper's heat.</summary>
    [Fact]
    public void TheFlipperHeatBarGlidesToTheFlippersHeatAndBackToEmpty()
    {
        var flipper = new GameObject("Flipper").AddComponent<FlipperOverheatLogic>();
        flipper.enabled = false; // its heat is set here
        flipper.flipperOverheatThreshold = 12f;
        var go = new GameObject("HeatBar");
        go.SetActive(false);
        go.AddComponent<Image>();
        Image fill = Part<Image>(go, "Fill");
        var bar = go.AddComponent<FlipperHeatLogicUI>();
        bar.flipperOverheatLogic = flipper;
        bar.heatColor = new Gradient();
        go.SetActive(true);
        EngineLoop.RunFrame();

        flipper.currentFlipperHeat = 6f;
        EngineLoop.RunFrame();
        // 10 units a second: one frame shows 1/6 of a unit.
        Assert.Equal(1f / 6f / 12f, fill.fillAmount, 4);
        RunSeconds(1f);
        Assert.Equal(0.5f, fill.fillAmount);

        flipper.currentFlipperHeat = 0f;
        RunSeconds(1f);
        Assert.Equal(0f, fill.fillAmount);
    }
}

public class UiNoticeDotTests : UiTest
{
    [Fact]
    public void TheSkillBookDotShowsHowManySkillsAreNewAndHidesWhenNoneAre()
    {
        var skills = player.currentSave.skillData.ownedSkills;
        skills.Add(new SkillMetaData.ProgressData { id = "fireball" });
        skills.Add(new SkillMetaData.ProgressData { id = "icewall" });
        skills.Add(new SkillMetaData.ProgressData { id = "thunder", isNew = false });
        var go = new GameObject("SkillBookButton");
        go.SetActive(false);
        var button = go.AddComponent<UI_Ark_SkillBookButton>();
        button.noticeDot = Part<UI_NoticeDot>(go, "NoticeDot");
        button.noticeDot.numberText = Part<Text>(button.noticeDot.gameObject, "Number");

        // The book counts as it appears.
        go.SetActive(true);
        Assert.True(button.noticeDot.gameObject.activeSelf);
        Assert.Equal("2", button.noticeDot.numberText.text);

        // Seen in the skill inventory, whose closing recounts.
        skills.ForEach(s => s.isNew = false);
        button.updateNoticeDot();
        Assert.False(button.noticeDot.gameObject.activeSelf);
    }
}

public class UiMentorTests : UiTest
{
    readonly UIMentor mentor;

    public UiMentorTests()
    {
        mentor = BuildMentor();
    }

    /// <summary>The player's tap on the mentor's panel.</summary>
    void Tap()
    {
        mentor.OnPointerClick(null);
    }

    /// <summary>
    /// A chat of the dialog table, as a menu tutorial plays it: each line is typed over frames, a
    /// tap shows the rest of it, the next tap closes it; the side changes with the speaker, and
    /// the chat ends recorded as finished.
    /// </summary>
    [Fact]
    public void AChatsLinesAreTypedAndTappedThroughAndTheTopicIsRecordedFinished()
    {
        var lines = new List<SingleDialogData> {
            new SingleDialogData { speaker = CharacterAvatar.Mentor, content = "Welcome, hero!" },
            new SingleDialogData { speaker = CharacterAvatar.Princess, content = "Hello." } };
        Singleton<TextDatabase>.Instance.dialogData.DialogsByID = new List<SingleTimeDialogData> {
            new SingleTimeDialogData { Topic = "c1_d01", Dialogs = lines } };
        Singleton<TextDatabase>.Instance.initialized = true;
        var chats = Singleton<DialogEventManager>.Instance;
        EngineLoop.RunFrame();

        chats.StartChat("c1_d01");
        EngineLoop.Run(4);
        Assert.True(chats.inChat);
        Assert.True(mentor.isShowing);
        Assert.True(mentor.rightAvatar.enabled);
        Assert.StartsWith(mentor.dialogText.text, "Welcome, hero!");
        Assert.NotEqual("Welcome, hero!", mentor.dialogText.text);

        Tap();
        EngineLoop.RunFrame();
        Assert.Equal("Welcome, hero!", mentor.dialogText.text);
        Assert.True(mentor.isShowing);
        RunSeconds(0.2f);
        Tap();
        EngineLoop.Run(2);

        Assert.True(mentor.isShowing);
        Assert.True(mentor.leftAvatar.enabled && !mentor.rightAvatar.enabled);
        RunSeconds(1f);
        Assert.Equal("Hello.", mentor.dialogText.text);
        Tap();
        EngineLoop.Run(2);

        Assert.False(mentor.isShowing);
        Assert.False(mentor.dialogPanel.activeSelf);
        Assert.False(chats.inChat);
        Assert.Contains("c1_d01", player.currentSave.tutorialData.finishedDialogTopics);
    }

    /// <summary>
    /// A line that asks the player to press something else (a "click here" of a tutorial) is not
    /// closed by taps on the mentor; the tutorial closes it.
    /// </summary>
    [Fact]
    public void ALineTheTutorialClosesIgnoresTaps()
    {
        mentor.Say(new SingleDialogData { speaker = CharacterAvatar.Mentor, content = "Click here", manualSkip = true });
        RunSeconds(1f);
        Assert.True(mentor.shownAll);

        Tap();
        EngineLoop.RunFrame();
        Assert.True(mentor.isShowing);

        mentor.Hide();
        Assert.False(mentor.isShowing);
        Assert.False(mentor.dialogPanel.activeSelf);
    }

    static void RunSeconds(float seconds)
    {
        EngineLoop.Run(Mathf.CeilToInt(seconds * 60f));
    }
}

public class UiDialogBubbleTests : UiTest
{
    /// <summary>
    /// A caged human calls for help in a world-space bubble (HumanLogic.Speak: typed, at least 2
    /// and at most 3 seconds): the text is typed over frames; asked to finish early, the bubble
    /// stays until its least time and then goes.
    /// </summary>
    [Fact]
    public void AHumansBubbleTypesItsTextAndGoesOnceFinishedAfterItsLeastTime()
    {
        var worldUI = new GameObject("WorldUI").AddComponent<WorldUILogic>();
        worldUI.dialogPanel = Part<RectTransform>(worldUI.gameObject, "DialogPanel");
        var prefab = new GameObject("DialogBubble_LowRight_Small");
        prefab.AddComponent<RectTransform>();
        var bubblePrefab = prefab.AddComponent<UIDialogBubble>();
        bubblePrefab.dialogText = Part<Text>(prefab, "Text");
        bubblePrefab.bubbleImage = prefab.AddComponent<Image>();
        Singleton<DialogManager>.Instance.uiDialogBubble_lowRight_small = bubblePrefab;
        var humanObject = new GameObject("CagedHuman");
        humanObject.SetActive(false);
        HumanLogic human = humanObject.AddComponent<HumanLogic>();

        UIDialogBubble bubble = human.Speak("Help me!");
        Assert.Same(worldUI.dialogPanel, bubble.transform.parent);
        EngineLoop.Run(4);
        Assert.StartsWith(bubble.dialogText.text, "Help me!");
        Assert.NotEqual("Help me!", bubble.dialogText.text);

        EngineLoop.Run(60);
        Assert.Equal("Help me!", bubble.dialogText.text);
        bubble.FinishDialog();
        EngineLoop.Run(30);
        Assert.False(bubble == null);

        EngineLoop.Run(32);
        Assert.True(bubble == null);
    }
}

public class UiSettingsTests : UiTest
{
    [Fact]
    public void SettingsChangedInThePopupLandInThePlayersInfo()
    {
        new GameObject("PanelController").AddComponent<UI_PanelController>();
        UI_SettingsPopupPanel panel = SettingsPopup();
        panel.showPanel();
        Assert.Equal((int)Language.enUS, panel.languageDropdown.value);
        Assert.Equal(Application.version, panel.buildnumber.text);
        Assert.True(panel.muteSFXButton.activeSelf && !panel.unmuteSFXButton.activeSelf);

        panel.languageDropdown.value = (int)Language.fr;
        panel.PressBattleInfoButton();
        panel.pressSFXButton();
        EngineLoop.RunFrame();

        Assert.Equal(Language.fr, player.metaInfo.language);
        Assert.True(player.metaInfo.showDetailedBattleInfo);
        Assert.Equal(Singleton<TextDatabase>.Instance.uielementData.hideBattleInfo, panel.battleInfoText.text);
        Assert.True(player.currentSave.basicData.muteSFX);
        Assert.True(panel.unmuteSFXButton.activeSelf && !panel.muteSFXButton.activeSelf);
    }
}

public class UiHeroWidgetTests : BattleTest
{
    GameObject widget;

    public override void Dispose()
    {
        // The widget's OnEnable hooked it to static events.
        widget?.SetActive(false);
        base.Dispose();
    }

    static Hero MakeHero()
    {
        var data = new HeroData { id = 10001, name = "Starter", star = 1, BaseHighLvlHealth = 20, BaseHighLvlAttack = 20, BaseHighLvlMagic = 20 };
        var hero = new Hero(data.name);
        hero.LoadData(data);
        return hero;
    }

    /// <summary>Calls the handler the widget hooked to a static event of the given type.</summary>
    void Raise(Type type, string name, params object[] args)
    {
        var handlers = (Delegate)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Array.Find(handlers.GetInvocationList(), d => ((Component)d.Target).gameObject == widget).DynamicInvoke(args);
    }

    /// <summary>A shine cut off by hiding its image shines again once the image is shown again.</summary>
    [Fact]
    public void AShineCutOffByHidingTheImageShinesAgainOnceItIsShown()
    {
        widget = new GameObject("Icon");
        var image = widget.AddComponent<Image>();
        var shine = widget.AddComponent<UISpriteShine>();
        int additive = Shader.PropertyToID("_AdditiveColor");
        shine.Shine();
        EngineLoop.RunFrame();
        widget.SetActive(false);
        Assert.Equal(Color.black, image.material.GetColor(additive));

        widget.SetActive(true);
        shine.Shine();
        EngineLoop.RunFrame();
        Assert.Equal(shine.shiningColor, image.material.GetColor(additive));
    }

    /// <summary>A hero at full health switched in after a battle began with no hero shows no low-health warning.</summary>
    [Fact]
    public void AFullHealthHeroSwitchedInAfterABattleWithNoHeroShowsNoLowHealthWarning()
    {
        widget = new GameObject("LowHealthIndicator");
        widget.SetActive(false);
        var image = widget.AddComponent<Image>();
        widget.AddComponent<UIHeroHPIndicator>();
        widget.SetActive(true);
        Hero hero = MakeHero();
        new GameObject("Hero").AddComponent<DamagableHeroLogic>().SetClassInstance(hero);

        Raise(typeof(BattleController), "OnBattleBegan");
        Raise(typeof(HeroSequence), "OnSwitchedHero", hero);
        EngineLoop.RunFrame();

        Assert.False(image.enabled);
    }

    /// <summary>On a level-up the hero's XP bar takes the next level's threshold as its maximum.</summary>
    [Fact]
    public void TheHerosXpBarTakesTheNextLevelsThresholdOnALevelUp()
    {
        Hero hero = MakeHero();
        widget = new GameObject("HeroExp");
        widget.SetActive(false);
        var exp = widget.AddComponent<UIHeroExp>();
        exp.expBar = new GameObject("ExpBar").AddComponent<UIBar>();
        widget.SetActive(true);
        exp.SetOwner(hero);
        Assert.Equal(Hero.NextLevelXP(2), exp.expBar.MaxValue);

        hero.CurXP = Hero.NextLevelXP(2);

        Assert.Equal(2, hero.Level);
        Assert.Equal(Hero.NextLevelXP(3), exp.expBar.MaxValue);
    }
}

public class UiWidgetTests : UiTest
{
    /// <summary>A counter with no easing time shows the new number at once.</summary>
    [Fact]
    public void ACounterWithNoEasingTimeShowsTheNewNumber()
    {
        var counter = new GameObject("Counter").AddComponent<UI_GenericNumberCounter>();
        counter.numberText = Part<TextMeshProUGUI>(counter.gameObject, "Number");
        counter.setNumber(10);
        counter.addAmount(5);
        EngineLoop.RunFrame();
        Assert.Equal("15", counter.numberText.text);
    }

    /// <summary>A button held while the game is paused repeats its event after the hold delay.</summary>
    [Fact]
    public void AButtonHeldWhileThePauseStopsTimeRepeats()
    {
        var hold = new GameObject("PlusButton").AddComponent<UI_ButtonHold>();
        hold.minHoldTime = 0.5f;
        hold.startTickTime = 0.2f;
        hold.minTickTime = 0.1f;
        int ticks = 0;
        hold.tickEvent = new UnityEngine.Events.UnityEvent();
        hold.tickEvent.AddListener(() => ticks++);
        Time.timeScale = 0f;

        hold.OnPointerDown(null);
        EngineLoop.Run(60);
        Assert.True(ticks > 0);
    }

    /// <summary>A tooltip tapped while it pops open stays tappable and closes on the next tap.</summary>
    [Fact]
    public void ATooltipTappedWhileOpeningStillClosesOnTheNextTap()
    {
        canvas.tooltipController = Part<UI_TooltipController>(canvas.gameObject, "Tooltips");
        var go = new GameObject("Tooltip");
        var tooltip = go.AddComponent<UI_DynamicTooltip>();
        tooltip.info = Part<Text>(go, "Info");
        tooltip.bubbleObject = Part<RectTransform>(go, "Bubble").gameObject;
        tooltip.upArrow = Child(go, "UpArrow");
        tooltip.downArrow = Child(go, "DownArrow");
        tooltip.bubbleButton = go.AddComponent<Button>();
        tooltip.popAnimationTime = 0.2f;
        tooltip.returnAnimationTime = 0.1f;

        tooltip.animateOpen();
        EngineLoop.Run(3);
        tooltip.OnTooltipPressed();
        EngineLoop.Run(30);
        Assert.True(tooltip.bubbleButton.interactable);

        tooltip.OnTooltipPressed();
        EngineLoop.Run(30);
        Assert.True(tooltip == null);
    }
}

public class UiSkillButtonTests : UiTest
{
    /// <summary>A skill change on the card closes it while an enabled skill button holds no skill yet.</summary>
    [Fact]
    public void AnEmptySkillButtonLetsTheSkillCardClose()
    {
        Singleton<PlayFabManager>.Instance.combinedPlayerInfo = new PlayFab.ClientModels.GetPlayerCombinedInfoResultPayload();
        game.LoadAsset("hero", HeroDatabase.path);
        Singleton<HeroPool>.Instance.Init().MoveNext();
        player.AddHero(new HeroMetaData { id = 10001 });
        new GameObject("PanelController").AddComponent<UI_PanelController>();
        var empty = new GameObject("SkillButton").AddComponent<UI_SkillButton_Inventory>();
        empty.heroEquippedObject = Child(empty.gameObject, "HeroEquipped");
        UI_SkillCardPanel card = SkillCard();

        card.skillChange();

        Assert.False(card.foreground.activeSelf);
        Assert.False(empty.heroEquippedObject.activeSelf);
    }
}

public class UiSkillBookTests : UiTest
{
    /// <summary>The skill book's object switched off and on again (the book reopened) still lists each skill once.</summary>
    [Fact]
    public void TheSkillBookReopenedListsEachSkillOnce()
    {
        game.m_Configuration.files["skill"] = JsonUtility.ToJson(new SkillDatabase { skillData = {
            new SkillMetaData.SerializedData { id = "PassiveSkill_WaterOfLife", genre = SkillMetaData.Genre.passive },
            new SkillMetaData.SerializedData { id = "PassiveSkill_Fury", genre = SkillMetaData.Genre.passive } } });
        Singleton<SkillPool>.Instance.Init();
        Singleton<TextDatabase>.Instance.uielementData.skillStrings = new List<SkillMetaData.SkillString> {
            new SkillMetaData.SkillString { className = "PassiveSkill_WaterOfLife", name = "Water of Life" },
            new SkillMetaData.SkillString { className = "PassiveSkill_Fury", name = "Fury" } };
        UI_SkillPanel book = Panel<UI_SkillPanel>("SkillPanel");
        book.contentPanel = Child(book.foreground, "Content").transform;
        book.skillButtonPrefab = DataSkillTests.SkillButton();
        EngineLoop.Run(5);

        book.gameObject.SetActive(false);
        book.gameObject.SetActive(true);
        EngineLoop.Run(5);

        Assert.Equal(2, book.contentPanel.GetComponentsInChildren<UI_SkillButton_Inventory>(true).Length);
    }
}

public class UiPrebattleTests : UiTest
{
    readonly UI_CanvasOverlay overlay;

    public UiPrebattleTests()
    {
        overlay = new GameObject("CanvasOverlay").AddComponent<UI_CanvasOverlay>();
        overlay.replaceButton = Part<Button>(overlay.gameObject, "ReplaceButton");
        GameObject prebattle = Child(overlay.gameObject, "PrebattlePanel");
        prebattle.SetActive(false);
        overlay.PrebattlePanelScript = prebattle.AddComponent<UI_PrebattlePanelScript>();
    }

    /// <summary>A level point of the map, of the given mode.</summary>
    static LevelPoint Point(LevelMode mode)
    {
        var go = new GameObject("LevelPoint");
        go.AddComponent<DynamicLevelGenerater>().data = ScriptableObject.CreateInstance<DynamicLevelGenerationData>();
        go.GetComponent<DynamicLevelGenerater>().data.levelMode = mode;
        return go.AddComponent<LevelPoint>();
    }

    /// <summary>
    /// The special-mode tutorial opens with the level's pre-battle panel: with the survival
    /// tutorial done, a survival level shows none, and a weekly level after it starts the first
    /// weekly tutorial and records it.
    /// </summary>
    [Fact]
    public void AWeeklyLevelAfterADoneSurvivalTutorialStartsTheWeeklyTutorial()
    {
        var map = new GameObject("MapCanvas").AddComponent<MapCanvas>();
        FieldInfo current = typeof(MapCanvas).GetField("levelPoint", BindingFlags.NonPublic | BindingFlags.Instance);
        GameObject tutorial = Child(map.gameObject, "SpecialModeTutorial");
        tutorial.SetActive(false);
        tutorial.AddComponent<UIEnterSpecialModeTutorial>();
        player.currentSave.tutorialData.survival = true;

        current.SetValue(map, Point(LevelMode.survival));
        tutorial.SetActive(true);
        EngineLoop.RunFrame();
        tutorial.SetActive(false);
        current.SetValue(map, Point(LevelMode.weekly));
        tutorial.SetActive(true);
        EngineLoop.RunFrame();

        Assert.True(player.currentSave.tutorialData.weekly1);
    }

    /// <summary>With no hero in the deck yet, the inventory's heroes that the level does not allow can't be picked.</summary>
    [Fact]
    public void WithAnEmptyDeckTheHeroesTheLevelForbidsCannotBePicked()
    {
        var level = ScriptableObject.CreateInstance<DynamicLevelGenerationData>();
        level.validHeros.Add(10002);
        typeof(UI_PrebattlePanelScript).GetField("curLevelGenerationData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(overlay.PrebattlePanelScript, level);
        var inventory = new GameObject("HeroInventory").AddComponent<UI_Prebattle_HeroInventoryFiller>();
        inventory.panelReference = Child(inventory.gameObject, "Heroes");
        Button forbidden = HeroButton(inventory.panelReference, 10001), allowed = HeroButton(inventory.panelReference, 10002);

        inventory.setButtons();

        Assert.False(forbidden.interactable);
        Assert.True(allowed.interactable);
    }

    /// <summary>A hero's button of the inventory, as its prefab holds it, loaded with the hero.</summary>
    static Button HeroButton(GameObject panel, int id)
    {
        GameObject go = Child(panel, "Hero" + id);
        var hero = go.AddComponent<UI_Ark_HeroButton>();
        hero.checkMarkImage = Part<Image>(go, "CheckMark");
        hero.myID = id;
        return go.AddComponent<Button>();
    }
}
