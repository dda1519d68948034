using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The start run through on the shipped data tables. Beyond what SystemTest builds, the global
/// canvas holds its mentor, the sprite list prefabs hold their lists, and the map scenes hold the
/// map manager and the map. The log is kept to find the exceptions logged on the way.
/// </summary>
public abstract class DataStartTest : SystemTest
{
    readonly TextWriter console = Console.Out;
    protected readonly StringWriter log = new StringWriter();
    protected readonly List<string> finishedScenes = new List<string>();

    protected DataStartTest()
    {
        Console.SetOut(log);
        SceneManager.sceneLoaded += BuildSceneContent;
        GlobalGameController.OnLoadSceneFinished += finishedScenes.Add;
    }

    public override void Dispose()
    {
        Console.SetOut(console);
        SceneManager.sceneLoaded -= BuildSceneContent;
        GlobalGameController.OnLoadSceneFinished -= finishedScenes.Add;
        base.Dispose();
    }

    static void BuildSceneContent(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == GlobalGameController.mapScene)
            new GameObject("MapManager").AddComponent<MapManager>();
        else if (scene.name == GlobalGameController.mapLevelScene)
            new GameObject("Map").AddComponent<Map>();
    }

    /// <summary>One launch: the prefab content, the start object, and frames until the start waits for the login.</summary>
    protected static void StartGame()
    {
        UIGlobalCanvas canvas = BuildPrefabContent();
        var mentor = new GameObject("UIMentor");
        mentor.transform.SetParent(canvas.transform);
        canvas.uiMentor = mentor.AddComponent<UIMentor>();
        canvas.uiMentor.leftAvatar = new GameObject("LeftAvatar").AddComponent<Image>();
        canvas.uiMentor.rightAvatar = new GameObject("RightAvatar").AddComponent<Image>();
        foreach (string list in new[] { "SHARED", "MAP", "BATTLE" })
            Resources.Load<GameObject>("Sprites/" + list).AddComponent<SpriteReferenceList>().sprites = new List<Sprite>();
        PlaceStartObject(new GlobalGameInitData());
        EngineLoop.Run(30);
    }

    /// <summary>The logged exceptions, but for the daily reset's: it reads what the server script
    /// "updateDailies" answers, and the server scripts are not rebuilt.</summary>
    protected string[] LoggedExceptions()
    {
        return Regex.Matches(log.ToString(), @"^Exception: .*(\r?\n\s+.*)*", RegexOptions.Multiline).Select(m => m.Value)
            .Where(e => !e.Contains("updateServerDailies")).ToArray();
    }
}

public class DataStartTests : DataStartTest
{
    /// <summary>
    /// A new player logs in; the menu scene sends the start on to the map, which sends a player who
    /// has not finished level 1 into its battle. A returning player goes on to the map.
    /// </summary>
    [Theory]
    [InlineData(false, GlobalGameController.battleScene, GlobalGameStatus.battle)]
    [InlineData(true, GlobalGameController.mapScene, GlobalGameStatus.map)]
    public void TheStartGoesThroughTheMenuToTheFirstBattleOrTheMap(bool returning, string scene, GlobalGameStatus status)
    {
        PlayFabBackend.SetTitleData("version", Application.version);
        StartGame();
        Singleton<PlayFabManager>.Instance.LoginWithDeviceId();
        EngineLoop.Run(60);
        if (returning)
        {
            Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
            player.currentSave.mapData.GetOrAddLevelProgressData(1, LevelStatus.hasFinished).st = LevelStatus.hasFinished;
            player.currentSave.mapData.currentLevelPointID = 2;
            Singleton<PlayFabManager>.Instance.uploadCurrentUserTitleData();
            PlayerSaveIO.Save(player.metaInfo);
            EngineLoop.Reset(GlobalGameController.menuScene);
            log.GetStringBuilder().Clear();
            finishedScenes.Clear();
            StartGame();
        }
        EngineLoop.Run(300);

        Assert.Empty(LoggedExceptions());
        Assert.True(GlobalGameController.initialized);
        Assert.Equal(new[] { GlobalGameController.menuScene, scene }, finishedScenes);
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
        Assert.Equal(status, GlobalGameController.GetGameStatus);
        if (returning)
            Assert.True(SingleInstance<MapManager>.Instance.currentMap.Initialized);
        else
            Assert.Equal(1, Singleton<GlobalGameController>.Instance.currentLevelPointData.id);
    }
}

public class DataZombieTests : MetaTest
{
    [Fact]
    public void EveryZombieTheCodeNamesIsInTheShippedTableAndSpawnsFromIt()
    {
        game.LoadAsset("zombie", ZombieDatabase.path);
        var pool = Singleton<ZombiePool>.Instance;
        pool.StartCoroutine(pool.Init());
        EngineLoop.Run(1);
        // ZombiePool's names and the villagers the summon skill spawns.
        IEnumerable<string> names = typeof(ZombiePool).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => f.IsLiteral).Select(f => (string)f.GetValue(null)).Concat(new[] { "HumanBomber", "HumanMage" });

        foreach (string name in names)
            Assert.Equal(50f, pool.GetZombie(name).GetAttribute(CharacterAttributeName.Health).CurrentValue);

        // The zombie prefab as it would hold it: a damagable zombie.
        Zombie male = pool.GetZombie(ZombiePool.zombie_male);
        GameObject prefab = Resources.Load<GameObject>(GlobalGameAssetManager.GetResourcePath(male.BaseData.prefab, PrefabsGenre.Zombies));
        prefab.AddComponent<CapsuleCollider>();
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<EffectableObject>();
        var prefabLogic = prefab.AddComponent<DamagableZombieLogic>();
        prefabLogic.doShowDamage = false;
        prefabLogic.showHPBar = false;

        var spawnedLogic = pool.Spawn(ZombiePool.zombie_male).GetComponent<DamagableZombieLogic>();
        Character spawned = spawnedLogic.GetClassInstance();

        Assert.NotSame(male, spawned);
        Assert.Equal(ZombiePool.zombie_male, spawned.Name);
        Assert.Equal(50f, spawned.GetAttribute(CharacterAttributeName.Health).CurrentValue);
        // The spawn revives it at its table's health.
        Assert.Equal(50, spawnedLogic.maxHitPoint);
        Assert.Equal(50, spawnedLogic.hitPoint);
    }
}

/// <summary>
/// The laboratory on the shipped research, zombie and power-up tables, loaded as the start loads
/// them in place of LaboratoryTest's rows: the well's and the wooden flipper's cards with their
/// English texts, a card for the male's and the farmer's tier, and a row for each power-up (the
/// player holding each), the satellite's opening its four tiers.
/// </summary>
public class DataLaboratoryTests : LaboratoryTest
{
    static string Texts(GameObject panel)
    {
        return string.Join("|", Rows<UI_PropCardButton>(panel).Select(c => c.myResearchData)
            .Select(r => r.getName() + ": " + r.getDescription() + ". " + r.getCondition()));
    }

    [Fact]
    public void TheLaboratoryListsTheShippedResearchZombieCardsAndPowerups()
    {
        game.LoadAsset("research", ResearchDatabase.path);
        game.LoadAsset("zombie", ZombieDatabase.path);
        game.LoadAsset("powerup", PowerupDatabase.path);
        Singleton<ResearchPool>.Instance.Init();
        Singleton<ZombiePool>.Instance.Init().MoveNext();
        Singleton<PowerupPool>.Instance.Init();
        var text = Singleton<TextDatabase>.Instance.Init(Language.enUS);
        while (text.MoveNext()) { }
        foreach (PowerUp.Attributes powerup in Singleton<PowerupPool>.Instance.powerups)
            player.currentSave.upData.powerupsSaveData.Add(new PowerupMetaData(powerup.genre, 1, 1));
        Singleton<ItemPool>.Instance.items.Add(new PowerupStone { ItemId = "stone_satellite_3", genre = PowerUp.Genre.satellite, tier = 3 });
        overlay.PowerupCardPanel = LaboratoryPowerupTests.CardPanel();

        lab.loadPanel();

        Assert.Equal("Well: Shoots balls of water. Activate Well", Texts(lab.propCardPanel));
        Assert.Equal("Wooden Flipper: A wooden flipper. ", Texts(lab.shipCardPanel));
        Assert.Equal(new[] { "Male1", "Farmer1" }, Rows<UI_ZombieCardButton>(lab.zombieCardPanel).Select(c => c.myZombieData.name + c.myTier));
        var rows = Rows<UI_Laboratory_PowerupItem>(lab.powerupPanel);
        Assert.Equal(new[] { PowerUp.Genre.satellite, PowerUp.Genre.tail, PowerUp.Genre.harass, PowerUp.Genre.vampire }, rows.Select(r => r.myPMD.genre));
        rows[0].onPressed();
        Assert.Equal(new[] { 1, 2, 3, 4 }, Rows<UI_PowerupPanelNode>(overlay.PowerupCardPanel.gameObject).Select(n => n.tier));
    }
}

public class DataSkillTests : UiTest
{
    /// <summary>A button of the skill book's list, as its prefab holds it.</summary>
    internal static GameObject SkillButton()
    {
        GameObject prefab = Resources.Load<GameObject>("Prefabs/UI/SkillButton");
        var button = prefab.AddComponent<UI_SkillButton_Inventory>();
        button.skillButton = prefab.AddComponent<Button>();
        button.bgImage = prefab.AddComponent<Image>();
        button.debugTextName = Part<TextMeshProUGUI>(prefab, "Name");
        button.skillGenre = Part<Image>(prefab, "Genre");
        button.elementIcon = Part<Image>(prefab, "Element");
        button.frameIcon = Part<Image>(prefab, "Frame");
        button.skillIcon = Part<Image>(prefab, "Icon");
        button.skillOutline = button.skillIcon.gameObject.AddComponent<Outline>();
        button.levelDiamondGroup = Child(prefab, "LevelDiamonds").transform;
        button.godLevelIcon = Part<UISkillGodLevelIcon>(prefab, "GodLevel");
        button.heroEquippedObject = Child(prefab, "HeroEquipped");
        button.heroEquippedIcon = Part<Image>(button.heroEquippedObject, "Icon");
        return prefab;
    }

    /// <summary>
    /// The shipped skill table and English text, as the start loads them: the start after the
    /// first battle equips the ignite ball modifier in the fire knight's slot 0, the reward panel
    /// shows it as that battle's tutorial does, and the skill book open on the fire knight, all
    /// skills shown, lists it, its ultimate and its passive by name; each one's card draws its
    /// name, and levels 1 to 5 each have their own description.
    /// </summary>
    [Fact]
    public void TheSkillBookListsTheShippedSkillsByNameAndTheirCardsDraw()
    {
        // What the login leaves: no hero progress in the user data.
        Singleton<PlayFabManager>.Instance.combinedPlayerInfo = new GetPlayerCombinedInfoResultPayload();
        game.LoadAsset("hero", HeroDatabase.path);
        Singleton<HeroPool>.Instance.Init().MoveNext();
        game.LoadAsset("skill", SkillDatabase.path);
        game.LoadAsset("quest", QuestDatabase.path);
        game.LoadAsset("research", ResearchDatabase.path);
        Singleton<SkillPool>.Instance.Init();
        game.StartCoroutine(Singleton<TextDatabase>.Instance.Init(Language.enUS));
        // A start back from the first battle: level 1 finished, the level facts start-up reads.
        player.currentSave.mapData.GetOrAddLevelProgressData(1, LevelStatus.hasFinished);
        typeof(GlobalGameController).GetField("levelMetaInfoList", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(game, new LevelMetaInfoList(game.m_Configuration));
        player.Init(false);
        Hero knight = player.heroInventory.GetHero(10001);
        var overlay = new GameObject("CanvasOverlay").AddComponent<UI_CanvasOverlay>();
        UI_SkillPanel book = overlay.SkillPanel = Panel<UI_SkillPanel>("SkillPanel");
        book.contentPanel = Child(book.foreground, "Content").transform;
        book.skillButtonPrefab = SkillButton();
        EngineLoop.Run(5);
        Assert.Equal("Ignite", Singleton<SkillPool>.Instance.GetSkill(knight.Skills[0].id).DisplayName);
        // As the first battle's tutorial shows the skill it gives.
        var reward = new GameObject("SingleSkillRewardPanel").AddComponent<UI_SingleSkillRewardPanel>();
        reward.skillImage = Part<Image>(reward.gameObject, "Icon");
        SkillMetaData ignite = Singleton<SkillPool>.Instance.GetSkill("BallModifier_Ignite");
        ignite.Level = 1;
        reward.setSkillHero(ignite, knight);
        Assert.Equal("skill_ignite_icon", reward.skillImage.sprite.name);
        // As showPanel and the All tab leave it.
        book.CurrentHero = knight;
        book.loadSkillType(UI_SkillPanel.skillType.all);
        UI_SkillCardPanel card = SkillCard();

        // The book itself is still closed: the list is the buttons left active.
        UI_SkillButton_Inventory[] listed = book.contentPanel.GetComponentsInChildren<UI_SkillButton_Inventory>(true)
            .Where(b => b.gameObject.activeSelf).ToArray();
        Assert.Equal(new[] { "Ignite", "Meteor", "Napalm Ballista" }, listed.Select(b => b.debugTextName.text));
        foreach (UI_SkillButton_Inventory button in listed)
        {
            card.loadSkill(button.MyData, 1, false);
            Assert.Equal(button.debugTextName.text, card.titleText.text);
            Assert.Equal(button.MyData.Description(1), card.skillDescription.text);
            string[] texts = Enumerable.Range(1, 5).Select(button.MyData.Description).ToArray();
            Assert.All(texts, Assert.NotEmpty);
            Assert.Equal(5, texts.Distinct().Count());
        }
    }
}
