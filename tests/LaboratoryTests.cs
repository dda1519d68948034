/*
 * Builds the laboratory, the ark panel and the overlay panels in code, part by part as their
 * prefabs hold them, then presses them and checks the save data and UI state that result. The
 * LaboratoryTest constructor first fills the configuration and singleton pools, then wires the map
 * canvas, laboratory, ark panel and overlay. Each subclass adds the panels its scenario needs
 * before calling loadPanel or a press handler, so all data is in place before any panel reads it.
 * The drone test stands apart on CombatTest: it builds a satellite prefab and a power-up manager
 * and checks one drone's damage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The map's laboratory and the overlay's panels it and the hero screens open, built as their
/// prefabs hold them: the map canvas with the laboratory (its card panels and row prefabs) and the
/// ark panel's notice dots, the overlay canvas with its ark buttons and panels. The row prefabs are
/// prefab assets (in no scene). What start-up loads is given here: the global settings, the price
/// colours with the power-up images, the map's sprite list, a research table of an available prop,
/// an available ship part and one not yet available, a zombie with cards for two tiers, the
/// satellite power-up with three tiers and its stones.
/// </summary>
public abstract class LaboratoryTest : UiTest
{
    protected readonly UI_LaboratoryPanel lab;
    protected readonly UI_ArkPanel arkPanel;
    protected readonly UI_CanvasOverlay overlay;
    /// <summary>
    /// Kept so tests can pass the tier's kill thresholds to the card metadata, as in
    /// getKillsPerUpgrade(1).
    /// </summary>
    protected readonly ZombieData male;

    protected LaboratoryTest()
    {
        game.offlineMode = true;
        // The field is non-public, so it is set by reflection; if the name stops matching,
        // GetField returns null and SetValue throws a NullReferenceException.
        typeof(GlobalGameController).GetField("globalSetting", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, new GlobalSettings());
        new GameObject("PanelController").AddComponent<UI_PanelController>();
        // Gives the satellite one entry with two images: the power-up row test expects the larger
        // "satellite" sprite, and the hero slot test expects "satellite_mini".
        new GameObject("PriceColors").AddComponent<UI_Global_PriceColorImage>().puGenreImageList.Add(
            new puGenreImage { genre = PowerUp.Genre.satellite, miniImage = Sprite("satellite_mini"), nonButtonImage = Sprite("satellite") });
        game.spriteList_Map = new GameObject("SpriteList_Map").AddComponent<SpriteReferenceList>();
        game.spriteList_Map.sprites = new List<Sprite> { Sprite("well"), Sprite("flipper"), Sprite("male_1"), Sprite("male_2") };
        // OnLoad runs only after the list is assigned; the card test then looks up "male_2" in the
        // dictionary. The four names match the icon paths used in the research table and the
        // zombie tiers.
        game.spriteList_Map.OnLoad();

        // Three entries, one per Research call: prop_axe has isAvailable false, so the card test
        // expects only prop_well among prop cards and only ship_flipper_steam (group "ship") on
        // the ship panel.
        game.m_Configuration.files["research"] = "<ResearchDatabase><Pool>" + Research("prop_well", "prop", true, "well")
            + Research("ship_flipper_steam", "ship", true, "flipper") + Research("prop_axe", "prop", false, "well") + "</Pool></ResearchDatabase>";
        // Init runs after the "research" file is placed in the configuration.
        Singleton<ResearchPool>.Instance.Init();
        // Tier 1's thresholds {0, 5, 12} put level 2 at 5 kills and level 3 at 12; tier 2 stops at
        // level 2.
        male = new ZombieData { name = "Male", tiers = {
            new ZombieData.ZombieCardStructure { associatedTier = 1, iconPath = "male_1", killsPerUpgrade = new[] { 0, 5, 12 } },
            new ZombieData.ZombieCardStructure { associatedTier = 2, iconPath = "male_2", killsPerUpgrade = new[] { 0, 5 } } } };
        var zombie = new Zombie(male.name);
        zombie.LoadData(male);
        // Replaces the whole pool, so this zombie is the only one the laboratory can list.
        Singleton<ZombiePool>.Instance.zombies = new List<Zombie> { zombie };
        // Three tier attributes; the power-up test expects nodes for tiers 1, 2 and 3.
        Singleton<PowerupPool>.Instance.powerups = new List<PowerUp.Attributes> { new PowerUp.Attributes { genre = PowerUp.Genre.satellite,
            tierAttributes = { new PowerUp.TierAttribute(), new PowerUp.TierAttribute(), new PowerUp.TierAttribute() } } };
        // Adds stone_satellite_0 to stone_satellite_2; the power-up test gives the player 30 of
        // stone_satellite_1 and expects the next tier's node to show "30/20".
        for (int t = 0; t < 3; t++)
            Singleton<ItemPool>.Instance.items.Add(new PowerupStone { ItemId = "stone_satellite_" + t, genre = PowerUp.Genre.satellite, tier = t });

        var map = new GameObject("MapCanvas").AddComponent<MapCanvas>();
        // The chained assignment makes lab and map.LaboratoryPanel the same component.
        lab = map.LaboratoryPanel = new GameObject("LaboratoryPanel").AddComponent<UI_LaboratoryPanel>();
        lab.propCardPanel = Child(lab.gameObject, "PropCards");
        lab.shipCardPanel = Child(lab.gameObject, "ShipCards");
        lab.zombieCardPanel = Child(lab.gameObject, "ZombieCards");
        lab.powerupPanel = Child(lab.gameObject, "Powerups");
        lab.propCardButtonPrefab = PropCardPrefab();
        lab.zombieCardButtonPrefab = ZombieCardPrefab();
        lab.powerupItemPrefab = Prefab("UI_Laboratory_PowerupItem");
        // The image is wired on the prefab itself, so each copy the laboratory makes carries it.
        lab.powerupItemPrefab.AddComponent<UI_Laboratory_PowerupItem>().powerupImage = Part<Image>(lab.powerupItemPrefab, "Image");
        // arkPanel is assigned here, before the Dot calls below, because Dot looks its parts up
        // under arkPanel.gameObject.
        arkPanel = map.UIArkPanel = Inactive("ArkPanel").AddComponent<UI_ArkPanel>();
        arkPanel.laboratoryNoticeDot = Dot("LaboratoryDot");
        arkPanel.zombieCardNoticeDot = Dot("ZombieCardDot");
        arkPanel.propCardNoticeDot = Dot("PropCardDot");
        arkPanel.powerupNoticeDot = Dot("PowerupDot");
        arkPanel.superDustNoticeDot = Dot("SuperDustDot");
        map.HeroPanelContentFiller = Inactive("HeroPanel").AddComponent<UI_HeroPanelContentFiller>();

        // The overlay stays inactive while its fields are wired. Its components get Awake and
        // OnEnable only when it is activated at the end of the constructor, and by then every
        // field is filled.
        var go = Inactive("CanvasOverlay");
        overlay = go.AddComponent<UI_CanvasOverlay>();
        overlay.arkButtonsBar = Part<RectTransform>(go, "ArkButtonsBar").gameObject;
        // Each button is a separate child named "ArkButton" placed under the overlay object
        // itself, not under arkButtonsBar.
        overlay.ShopButton = ArkButton(go); overlay.QuestButton = ArkButton(go); overlay.HeroButton = ArkButton(go);
        overlay.UpgradesButton = ArkButton(go); overlay.AccountButton = ArkButton(go);
        overlay.ZombieCardPanel = Panel<UI_ZombieCardPanel>("ZombieCardPanel");
        overlay.ZombieCardPanel.cardImage = Part<Image>(overlay.ZombieCardPanel.foreground, "Card");
        go.SetActive(true);
    }

    /// <summary>
    /// Resources.Load returns null for a missing asset, so a missing sprite would make an equality
    /// check compare null against the panel's image.
    /// </summary>
    protected static Sprite Sprite(string name) { return Resources.Load<Sprite>("Sprites/" + name); }

    /// <summary>A prefab asset: in no scene, its copies active.</summary>
    protected static GameObject Prefab(string name) { return Resources.Load<GameObject>("Prefabs/UI/" + name); }

    /// <summary>
    /// Components added to the returned object get no Awake until someone activates it.
    /// </summary>
    protected static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// {0} fills both id and rType. For example, Research("prop_axe", "prop", false, "well") gives
    /// a Research element with isAvailable false and iconPath well.
    /// </summary>
    static string Research(string type, string group, bool available, string icon)
    {
        return string.Format("<Research><id>{0}</id><rType>{0}</rType><rgType>{1}</rgType><isAvailable>{2}</isAvailable><iconPath>{3}</iconPath></Research>",
            type, group, available ? "true" : "false", icon);
    }

    /// <summary>
    /// Wires the dot's Number text so that panel code that sets a count has a Text to write to.
    /// </summary>
    UI_NoticeDot Dot(string name)
    {
        var dot = Part<UI_NoticeDot>(arkPanel.gameObject, name);
        dot.numberText = Part<Text>(dot.gameObject, "Number");
        return dot;
    }

    /// <summary>
    /// The button starts inactive. Both the button object and its Inside image carry a
    /// UIToggleImageGreyScale.
    /// </summary>
    static UI_ArkPanelButton ArkButton(GameObject bar)
    {
        var go = Child(bar, "ArkButton");
        go.SetActive(false);
        go.AddComponent<Button>();
        go.AddComponent<UIToggleImageGreyScale>();
        var button = go.AddComponent<UI_ArkPanelButton>();
        button.insideImage = Part<Image>(go, "Inside");
        button.insideImage.gameObject.AddComponent<UIToggleImageGreyScale>();
        return button;
    }

    /// <summary>
    /// Builds the prop card row prefab: card and prop images, level text, a Notice object with its
    /// own Text child, and an Upgrade object.
    /// </summary>
    static GameObject PropCardPrefab()
    {
        var prefab = Prefab("UI_PropCardButton");
        var card = prefab.AddComponent<UI_PropCardButton>();
        card.myCardImage = Part<Image>(prefab, "Card");
        card.myPropImage = Part<Image>(prefab, "Prop");
        card.levelText = Part<TextMeshProUGUI>(prefab, "Level");
        card.noticeObject = Child(prefab, "Notice");
        card.noticeText = Part<TextMeshProUGUI>(card.noticeObject, "Text");
        card.upgradeObject = Child(prefab, "Upgrade");
        return prefab;
    }

    /// <summary>
    /// Like the prop card, but with a zombie image and a Stars container that takes copies of the
    /// Star prefab.
    /// </summary>
    static GameObject ZombieCardPrefab()
    {
        var prefab = Prefab("UI_ZombieCardButton");
        var card = prefab.AddComponent<UI_ZombieCardButton>();
        card.myCardImage = Part<Image>(prefab, "Card");
        card.myZombieImage = Part<Image>(prefab, "Zombie");
        card.starPanel = Child(prefab, "Stars").transform;
        card.starPrefab = Prefab("Star");
        card.levelText = Part<TextMeshProUGUI>(prefab, "Level");
        card.noticeObject = Child(prefab, "Notice");
        card.noticeText = Part<TextMeshProUGUI>(card.noticeObject, "Text");
        card.upgradeObject = Child(prefab, "Upgrade");
        return prefab;
    }

    /// <summary>
    /// Without includeInactive, GetComponentsInChildren returns only components on active objects,
    /// in hierarchy order, including one on the panel itself; inactive rows are not counted.
    /// </summary>
    protected static List<T> Rows<T>(GameObject panel) where T : Component
    {
        return panel.GetComponentsInChildren<T>().ToList();
    }
}

public class LaboratoryCardTests : LaboratoryTest
{
    [Fact]
    public void TheLaboratoryListsTheAvailableResearchAndACardForEachZombieTier()
    {
        // Only tier 1 is known. The test expects tier 1's card to be valid with level "3", and
        // tier 2 to still get a card, marked invalid, that shows its own male_2 sprite.
        player.currentSave.zombieData.knownZombies.Add(new ZombieCardMetaData("Male", 1, false) { cardLevel = 3 });

        lab.loadPanel();

        Assert.Equal(new[] { researchType.prop_well }, Rows<UI_PropCardButton>(lab.propCardPanel).Select(c => c.GetResearchType()));
        Assert.Equal(new[] { researchType.ship_flipper_steam }, Rows<UI_PropCardButton>(lab.shipCardPanel).Select(c => c.GetResearchType()));
        var cards = Rows<UI_ZombieCardButton>(lab.zombieCardPanel);
        Assert.Equal(new[] { 1, 2 }, cards.Select(c => c.myTier));
        Assert.Equal(new[] { true, false }, cards.Select(c => c.isValidCard));
        Assert.Equal("3", cards[0].levelText.text);
        Assert.Equal(game.spriteList_Map.dictionary["male_2"], cards[1].myZombieImage.sprite);
    }

    /// <summary>
    /// Kills in battle make the card upgradable; in the laboratory the player opens the card and
    /// upgrades it. Level 2 needs 5 kills and level 3 needs 12.
    /// </summary>
    [Theory]
    [InlineData(7, false)]
    [InlineData(12, true)]
    public void UpgradingAZombieCardRaisesItsLevelAndChecksTheNextLevelsKills(int kills, bool canUpgradeAgain)
    {
        // isNew is set false, so the card test starts from a card that is not flagged as new.
        var meta = new ZombieCardMetaData("Male", 1, false) { isNew = false };
        player.currentSave.zombieData.knownZombies.Add(meta);
        // With 7 kills the card passes 5 but not 12, so after one upgrade to level 2 it cannot
        // upgrade again. With 12 kills the level 3 threshold is already met.
        meta.increaseKillCount(kills, male.getKillsPerUpgrade(1));
        lab.loadPanel();
        var card = Rows<UI_ZombieCardButton>(lab.zombieCardPanel)[0];
        Assert.True(card.upgradeObject.activeSelf);

        // The press must open the overlay's zombie card panel before upgrade() is called on it.
        card.onPressed();
        Assert.True(IsOpen(overlay.ZombieCardPanel));
        overlay.ZombieCardPanel.upgrade();

        Assert.Equal(2, meta.cardLevel);
        Assert.Equal(canUpgradeAgain, meta.canUpgrade);
        Assert.Equal("2", card.levelText.text);
        Assert.Equal(canUpgradeAgain, card.upgradeObject.activeSelf);
        // The ark panel's zombie card dot is expected to follow the same can-upgrade state as the
        // card's Upgrade object.
        Assert.Equal(canUpgradeAgain, arkPanel.zombieCardNoticeDot.gameObject.activeSelf);

        // A second press raises it only when the next level's kills are there.
        overlay.ZombieCardPanel.upgrade();
        // With 7 kills the level stays at 2; with 12 it becomes 3.
        Assert.Equal(canUpgradeAgain ? 3 : 2, meta.cardLevel);
    }
}

public class LaboratoryPowerupTests : LaboratoryTest
{
    /// <summary>
    /// Tier 1 save entry. The same reference is expected as the laboratory row's myPMD and, after
    /// selection, as the hero's powerupData.
    /// </summary>
    readonly PowerupMetaData satellite = new PowerupMetaData(PowerUp.Genre.satellite, 1, 1);

    public LaboratoryPowerupTests()
    {
        player.currentSave.upData.powerupsSaveData.Add(satellite);
    }

    /// <summary>
    /// Returns the child already inactive, so the node code has to switch on the parts each state
    /// needs.
    /// </summary>
    static GameObject Off(GameObject parent, string name)
    {
        var child = Child(parent, name);
        child.SetActive(false);
        return child;
    }

    /// <summary>A tier node as its prefab holds it: the node parts off until the node is set.</summary>
    static GameObject NodePrefab()
    {
        var prefab = Prefab("UI_PowerupPanelNode");
        prefab.AddComponent<LayoutElement>();
        var node = prefab.AddComponent<UI_PowerupPanelNode>();
        node.UI_StonePanel = Off(prefab, "UI_StoneDetails");
        node.stoneImage = Part<Image>(node.UI_StonePanel, "Stone");
        node.stoneCost = Part<TextMeshProUGUI>(node.UI_StonePanel, "Cost");
        node.NodeActiveLarge = Off(prefab, "NodeActiveLarge");
        node.NodeInactiveLarge = Off(prefab, "NodeInactiveLarge");
        node.NodeInactiveLargeFill = Part<Image>(node.NodeInactiveLarge, "Fill");
        node.NodeActiveSmall = Off(prefab, "NodeActiveSmall");
        node.NodeInactiveSmall = Off(prefab, "NodeInactiveSmall");
        node.NodeInactiveSmallFill = Part<Image>(node.NodeInactiveSmall, "Fill");
        node.fillBarBG = Off(prefab, "FillBarBG");
        node.fillBar = Off(prefab, "FillBar").AddComponent<Image>();
        node.powerupImage = Off(prefab, "PowerupImage").AddComponent<Image>();
        node.nodeTier = Off(prefab, "Tier").AddComponent<TextMeshProUGUI>();
        node.currentStoneCount = Off(prefab, "StoneCount").AddComponent<TextMeshProUGUI>();
        node.powerupDescription = Off(prefab, "Description").AddComponent<Text>();
        node.upgradeButton = Off(prefab, "UpgradeButton").AddComponent<Button>();
        // The pop component's object is the only part not turned off.
        node.spritePop = Part<UISpritePop>(prefab, "Pop");
        return prefab;
    }

    /// <summary>The overlay's power-up card panel: its scroll view's content and the tier node prefab.</summary>
    internal static UI_PowerupCardPanel CardPanel()
    {
        var panel = Panel<UI_PowerupCardPanel>("PowerupCardPanel");
        // The nodes are placed under the Content child of a ScrollRect object in the panel's
        // foreground.
        panel.contentPanel = Child(Part<ScrollRect>(panel.foreground, "ScrollView").gameObject, "Content").transform;
        panel.nodePrefab = NodePrefab();
        return panel;
    }

    /// <summary>
    /// The laboratory lists the satellite; its card panel shows the starting tier, the next tier
    /// with the stones it needs (all there) and the tier after it; the next tier's node buys it.
    /// </summary>
    [Fact]
    public void APowerupRowOpensItsTiersAndTheNextTiersNodeBuysIt()
    {
        var text = Singleton<TextDatabase>.Instance.Init(Language.enUS);
        // Init returns an enumerator; draining it fills the text database before the tier 1
        // description is compared against it.
        while (text.MoveNext()) { }
        // 30 stones of stone_satellite_1, the stone the tier 2 node is expected to ask for.
        player.items.Add(new ItemMetaData("stone_satellite_1", "stone-1", 30));
        var panel = overlay.PowerupCardPanel = CardPanel();
        lab.loadPanel();

        // Assert.Single needs exactly one row, matching the one save entry added in the
        // constructor.
        var row = Assert.Single(Rows<UI_Laboratory_PowerupItem>(lab.powerupPanel));
        Assert.Same(satellite, row.myPMD);
        Assert.Equal(Sprite("satellite"), row.powerupImage.sprite);
        row.onPressed();

        Assert.True(IsOpen(panel));
        var nodes = Rows<UI_PowerupPanelNode>(panel.gameObject);
        Assert.Equal(new[] { 1, 2, 3 }, nodes.Select(n => n.tier));
        Assert.True(nodes[0].NodeActiveLarge.activeSelf);
        Assert.Equal(Singleton<TextDatabase>.Instance.uielementData.p_satellite_d, nodes[0].powerupDescription.text);
        // Tier 2's node shows the owned count against its cost, and its upgrade button is on
        // because 30 covers 20.
        Assert.Equal("30/20", nodes[1].currentStoneCount.text);
        Assert.True(nodes[1].upgradeButton.gameObject.activeSelf);
        Assert.True(nodes[2].UI_StonePanel.activeSelf);

        // Pressing the next tier's node buys it: the save's tier moves from 1 to 2, node 1
        // switches to its small active state and its button goes off, and node 2 becomes the small
        // inactive next step.
        nodes[1].OnNodePressed();

        Assert.Equal(2, satellite.tier);
        Assert.True(nodes[1].NodeActiveSmall.activeSelf);
        Assert.False(nodes[1].upgradeButton.gameObject.activeSelf);
        Assert.True(nodes[2].NodeInactiveSmall.activeSelf);
    }

    /// <summary>
    /// The hero slot's power-up button opens the selection, which holds a card for the satellite
    /// and a locked one for the tail, which the player doesn't have: a press on the locked one does
    /// nothing; a press on the satellite gives it to the slot's hero and closes the selection.
    /// </summary>
    [Fact]
    public void APowerupCardPressedInTheSelectionGivesThePowerupToTheHero()
    {
        var selection = overlay.PowerupSelectionPanel = Panel<UI_PowerupSelectionPanel>("PowerupSelectionPanel");
        selection.panelReference = Child(selection.foreground, "Cards");
        selection.powerupCardPrefab = Prefab("UI_PowerupCard");
        var cardPrefab = selection.powerupCardPrefab.AddComponent<UI_PowerupCard>();
        cardPrefab.powerupImage = Part<Image>(selection.powerupCardPrefab, "Image");
        cardPrefab.amountText = Part<Text>(selection.powerupCardPrefab, "Amount");
        cardPrefab.lockObject = Child(selection.powerupCardPrefab, "Lock");
        // A prebattle panel with a background object is wired before the slot's press.
        overlay.PrebattlePanelScript = Inactive("PrebattlePanel").AddComponent<UI_PrebattlePanelScript>();
        overlay.PrebattlePanelScript.background = Inactive("Background");
        var slot = Inactive("HeroSlot").AddComponent<UI_Ark_HeroButton>();
        // A fresh hero, so its power-up genre starts as none until a selection is made.
        slot.myHero = new Hero("Starter");
        slot.PowerupLevelTMP = Part<TextMeshProUGUI>(slot.gameObject, "PowerupLevel");
        slot.EmptyPowerupTMP = Part<TextMeshProUGUI>(slot.gameObject, "EmptyPowerup");
        slot.powerUpButtonImage = Part<Image>(slot.gameObject, "PowerupButton");

        // The tail is in the pool but not in the save, so its card is expected to show the lock.
        Singleton<PowerupPool>.Instance.powerups.Add(new PowerUp.Attributes { genre = PowerUp.Genre.tail });

        slot.OnPowerupButtonPressed();
        var cards = Rows<UI_PowerupCard>(selection.panelReference);
        Assert.Equal(new[] { false, true }, cards.Select(c => c.lockObject.activeSelf));
        // A press on the locked card must leave the selection open and the hero's genre unchanged.
        cards[1].onPressed();
        Assert.True(IsOpen(selection));
        Assert.Equal(PowerUp.Genre.none, slot.myHero.powerupData.genre);
        // A press on the satellite card hands the save entry itself to the hero, shows its tier
        // "1" and the mini sprite, and closes the selection.
        cards[0].onPressed();

        Assert.Same(satellite, slot.myHero.powerupData);
        Assert.Equal("1", slot.PowerupLevelTMP.text);
        Assert.Equal(Sprite("satellite_mini"), slot.powerUpButtonImage.sprite);
        Assert.False(IsOpen(selection));
    }
}

/// <summary>
/// The hero screen's skin button opens the skin panel for the starter hero (from the shipped hero
/// table), whose costumes are its default one and a pirate costume worth 50 battle power.
/// </summary>
public class LaboratorySkinTests : LaboratoryTest
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheSkinPanelListsTheHerosCostumesAndAPressWearsAnOwnedOne(bool owned)
    {
        game.LoadAsset("hero", HeroDatabase.path);
        // Only the enumerator's first step is run, and the test expects it to have loaded the
        // starter hero.
        Singleton<HeroPool>.Instance.Init().MoveNext();
        Hero hero = player.AddHero(new HeroMetaData { id = 10001 });
        var items = Singleton<ItemPool>.Instance.items;
        items.Add(new Costume { ItemId = "costume_starter_default", HeroId = 10001 });
        // The costume for hero 10002 must not appear in the starter's skin list.
        items.Add(new Costume { ItemId = "costume_bear_default", HeroId = 10002 });
        items.Add(new Costume { ItemId = "costume_starter_pirate", HeroId = 10001, battlePower = 50 });
        // Only when owned does the player hold the pirate costume; otherwise its button stays
        // locked.
        if (owned)
            player.items.Add(new ItemMetaData("costume_starter_pirate", "pirate-1", 1));
        var skins = overlay.SkinPanel = Panel<UI_SkinPanel>("SkinPanel");
        skins.contentPanel = Child(skins.foreground, "Content").transform;
        skins.skinButtonPrefab = Prefab("UI_SkinButton");
        var buttonPrefab = skins.skinButtonPrefab.AddComponent<UI_SkinButton>();
        buttonPrefab.costumeImage = Part<Image>(skins.skinButtonPrefab, "Image");
        buttonPrefab.lockObject = Child(skins.skinButtonPrefab, "Lock");
        buttonPrefab.wornObject = Child(skins.skinButtonPrefab, "Worn");
        var info = overlay.HeroInformationPanel = Inactive("HeroInformationPanel").AddComponent<UI_HeroInformationPanel>();
        info.CurrentHero = hero;

        info.onPressSkinButton();
        Assert.True(IsOpen(skins));
        var buttons = Rows<UI_SkinButton>(skins.foreground);
        Assert.Equal(new[] { "costume_starter_default", "costume_starter_pirate" }, buttons.Select(b => b.myCostume.ItemId));
        Assert.Equal(new[] { true, false }, buttons.Select(b => b.wornObject.activeSelf));
        Assert.Equal(!owned, buttons[1].lockObject.activeSelf);
        // The rating is read before the press so the pirate costume's 50 battle power can be
        // checked as a difference.
        int rating = hero.Rating;

        buttons[1].onPressed();
        // One frame is run after the press; the worn costume, save entry and rating are checked
        // only afterwards.
        EngineLoop.RunFrame();

        // An unowned press leaves the default costume worn, so the rating is unchanged. An owned
        // one switches to the pirate and adds 50.
        string worn = owned ? "costume_starter_pirate" : "costume_starter_default";
        Assert.Equal(worn, hero.CostumeId);
        Assert.Equal(worn, player.currentSave.heroData.heros.Single(m => m.id == 10001).costumeId);
        Assert.Equal(rating + (owned ? 50 : 0), hero.Rating);
        Assert.Equal(new[] { !owned, owned }, Rows<UI_SkinButton>(skins.foreground).Select(b => b.wornObject.activeSelf));
    }
}

/// <summary>
/// A hero with the satellite enters battle: its power-up comes from the power-up manager (the
/// satellite prefab: the power-up with a drone), takes the power-up table's parameters and joins
/// the hero's ball while the ball is still inactive. Tier 2 of the satellite adds 30% of the
/// hero's attack to the drone's 10 per tier.
/// </summary>
public class LaboratoryDroneTests : CombatTest
{
    [Fact]
    public void TheHerosPowerupTierReachesItsDronesOnTheInactiveBall()
    {
        var prefab = Resources.Load<GameObject>("Prefabs/Items/Satellite");
        // The PowerUp component is added to the loaded prefab asset, so copies the manager makes
        // carry it.
        prefab.AddComponent<PowerUp>().MyAttributes = new PowerUp.Attributes { genre = PowerUp.Genre.satellite };
        // param1 is "0" for tier 1 and "30" for tier 2, the tier 2 share of attack named in the
        // class summary.
        Singleton<PowerupPool>.Instance.powerups = new List<PowerUp.Attributes> { new PowerUp.Attributes { genre = PowerUp.Genre.satellite, tierAttributes = {
            new PowerUp.TierAttribute { param1 = "0", param2 = "Small", param4 = "False" },
            new PowerUp.TierAttribute { param1 = "30", param2 = "Small", param4 = "False" } } } };
        var drone = new GameObject("Drone");
        drone.transform.SetParent(prefab.transform);
        // The DroneAttack lives on a child of the prefab, so it is found only by searching the
        // ball's children.
        drone.AddComponent<DroneAttack>();
        battle.powerupManager = battle.gameObject.AddComponent<HeroPowerUpManager>();
        battle.powerupManager.powerUpPrefabs = new List<HeroPowerUpManager.PowerupPrefabReference> {
            new HeroPowerUpManager.PowerupPrefabReference { genre = PowerUp.Genre.satellite, prefabPath = "Satellite" } };
        var ball = MakeBall();
        // The ball is inactive before the power-up joins it, which is the case this test covers.
        ball.gameObject.SetActive(false);
        var heroObject = new GameObject("Hero");
        heroObject.SetActive(false);
        var heroLogic = heroObject.AddComponent<HeroLogic>();
        // pinball is non-public, so the ball is set by reflection; the name has to match the field
        // exactly.
        typeof(HeroLogic).GetField("pinball", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(heroLogic, ball);
        heroLogic.powerupData = new PowerupMetaData(PowerUp.Genre.satellite, 2, 1);

        heroLogic.FindPowerupFromManager();

        // The true argument includes inactive objects; without it nothing under the inactive ball
        // would be found.
        var drones = ball.GetComponentsInChildren<DroneAttack>(true);
        Assert.Equal(2, heroLogic.MyPowerup.Tier);
        // The expected damage is 10 per tier times 2, plus 30% of attack. For example, an attack
        // of 100 gives 20 + 30 = 50, compared to three decimal places.
        Assert.Equal(20f + 0.3f * hero.GetAttribute(CharacterAttributeName.Attack).CurrentValue, Assert.Single(drones).CalculatedDamage, 3);
    }
}
