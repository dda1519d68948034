/*
 * Drives a hero detail panel on the map screen: it shows one hero's name, stars, element, skills,
 * XP and soul-stone progress, solo badges and battle power, and lets the player spin the hero's 3D
 * model by dragging. setHero must run first, because almost every other method reads CurrentHero
 * and the soul-stone lookups it stores. Using an XP potion changes the hero and the local
 * inventory at once, animates the bar and records the potion; these records are uploaded when the
 * panel hides or just before an evolve request. Evolving goes from OnEvolveButtonPressed through
 * the potion upload and the evolve purchase to the EvolveHero coroutine. Level-ups and evolves are
 * announced through static events.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZombieRollerz;

/// <summary>
/// Extends UI_Panel, whose showPanel and hidePanel this class wraps so that the 3D hero model and
/// the potion upload follow the panel's visibility.
/// </summary>
public class UI_HeroInformationPanel : UI_Panel
{
    public TextMeshProUGUI heroName;
    public TextMeshProUGUI heroLevel;
    public TextMeshProUGUI subPanelText;
    public UnityEngine.UI.Text heroDescription;
    [Header("Element and Rarity")]
    public UnityEngine.UI.Image elementAndStarBackground;
    public Transform starPanel;
    public GameObject starPrefab;
    public RectTransform heroImage;
    public UnityEngine.UI.Image bgTabImage;
    public UI_NoticeDot skinNoticeDot;
    /// <summary>
    /// Largest horizontal drag offset, in pixels, that counts toward rotation. For example, 200
    /// with a dragMultiplier of 0.05 caps the turn at 10 degrees per frame.
    /// </summary>
    public float maxDragMagnitude;
    private Vector3 startPosition;
    private bool isDragging;
    /// <summary>
    /// Pointer offset measured from where the drag began, not from the previous frame. A pointer
    /// held still away from its start keeps turning the model by the same amount every frame.
    /// </summary>
    private UnityEngine.Vector3 dragDiff;

    [Header("Stat Texts")]
    public TextMeshProUGUI usableSkillPointsText;
    public TextMeshProUGUI progressBarText;
    public UnityEngine.UI.Image progressBar;
    public TextMeshProUGUI numHeroStonesText;
    public UnityEngine.UI.Image stoneProgressImage;
    public UnityEngine.UI.Image stoneProgressBar;
    public UnityEngine.UI.Image badgeProgressImage;
    public UnityEngine.UI.Image badgeProgressBar;
    public TextMeshProUGUI numBadgesText;
    public UnityEngine.UI.Text battlePowerText;

    /// <summary>
    /// Every stat row under this panel, gathered once in Awake, including inactive ones.
    /// </summary>
    private UI_UpgradeStatValue[] statValues;

    /// <summary>
    /// XP value the bar currently shows. It can lag behind the hero's real XP while
    /// animateProgressBar runs, and it is where the next fresh animation starts.
    /// </summary>
    private float expDisplayValue;

    [HideInInspector]
    public bool inLvluporEvolve;

    [HideInInspector]
    public int heroID;

    [HideInInspector]
    public PowerUp.Genre genre;

    [HideInInspector]
    public bool overrideBorrowFlag;

    /// <summary>
    /// Hero level the panel last displayed. After each potion, OnXPButtonPressed compares it with
    /// the new level to detect a level-up.
    /// </summary>
    private int currentLevel;
    /// <summary>
    /// Count of level-up sequences since the panel was last hidden. A value of 1 tells the model
    /// animation that this is the first one.
    /// </summary>
    private int levelupTimes;
    /// <summary>
    /// Levels gained in the current upgrade view, passed to the stat rows so they can show deltas.
    /// setUpdateView(false) resets it to zero.
    /// </summary>
    private int upgradedLevelAmount;
    /// <summary>
    /// Tiers gained in the current upgrade view. It is raised as soon as an evolve is requested and
    /// reset together with upgradedLevelAmount.
    /// </summary>
    private int evolvedTierAmount;

    /// <summary>
    /// Handle of the running bar animation, kept so a new potion can stop it before starting
    /// another.
    /// </summary>
    private Coroutine xpProgressBarCoroutine;
    private UIAnimationLogic usableApAnim;
    private UIToggleImageGreyScale[] resetButtonGreyScales;

    [Header("BallModifier")]
    public UnityEngine.UI.Image ballModifierButtonImage;
    public UnityEngine.UI.Image ballModifierImage;
    public TextMeshProUGUI ballModifierText;
    public Transform ballModifierLevelDiamonds;
    public UISkillGodLevelIcon ballModifierGodLevelIcon;
    /// <summary>
    /// Text from the equipped skill's Description at the skill's own Level, filled by
    /// setballModifier.
    /// </summary>
    private string ballModifierDescription;

    [Header("Ability")]
    public UnityEngine.UI.Image abilityButtonImage;
    public UnityEngine.UI.Image abilityImage;
    public TextMeshProUGUI abilityText;
    public Transform abilityLevelDiamonds;
    public UISkillGodLevelIcon abilityGodLevelIcon;
    private string abilityDescription;
    public UnityEngine.UI.Text skillchangehintText;

    [Header("PassiveI")]
    public UnityEngine.UI.Image passiveIButtonImage;
    public UnityEngine.UI.Image passiveIImage;
    public TextMeshProUGUI passiveIText;
    public Transform passiveILevelDiamonds;
    public UISkillGodLevelIcon passiveIGodLevelIcon;
    private string passiveIDescription;

    [Header("PassiveII")]
    public UnityEngine.UI.Image passiveIIButtonImage;
    public UnityEngine.UI.Image passiveIIImage;
    public TextMeshProUGUI passiveIIText;
    public Transform passiveIILevelDiamonds;
    public UISkillGodLevelIcon passiveIIGodLevelIcon;
    private string passiveIIDescription;

    [Header("Buttons")]
    public UnityEngine.UI.Button upgradeButton;
    public UnityEngine.UI.Button evolveButton;
    public UnityEngine.UI.Button evolveButtonUninteractable;
    public UnityEngine.UI.Button useButton;
    public UnityEngine.UI.Button closeButton;
    public UnityEngine.UI.Button borrowButton;
    public UnityEngine.UI.Button autoSpButton;
    public UnityEngine.UI.Button resetSpButton;
    public UnityEngine.UI.Button skinButton;
    public UnityEngine.UI.Button tab_AbilityButton;
    public UnityEngine.UI.Button tab_PotionButton;
    public UnityEngine.UI.Image xpTab;
    public UnityEngine.UI.Image abilityTab;
    public Sprite tabOn;
    public Sprite tabOff;

    [Header("Button Text")]
    public TextMeshProUGUI upgradeButtonText;
    public TextMeshProUGUI useButtonText;
    public TextMeshProUGUI toggleSpHintButtonText;

    [Header("Evolution")]
    public TextMeshProUGUI coinText;
    public UnityEngine.UI.Image stoneImage;
    public TextMeshProUGUI stoneText;
    public UnityEngine.UI.Image evolveBG;
    /// <summary>
    /// Item definition whose heroID equals the absolute value of the current hero's ID, found in
    /// setHero.
    /// </summary>
    private SoulStone currentHeroSoulStone;
    /// <summary>
    /// The player's inventory entry for that stone; null when the player owns none.
    /// </summary>
    private ItemMetaData soulStoneMetaData;
    public evolutionStat eStat_battlePower;
    public evolutionStat eStat_maxLevel;
    public evolutionStat eStat_health;
    public evolutionStat eStat_attack;
    public evolutionStat eStat_magic;

    [Header("Groups")]
    public Transform statGroup;
    public Transform potionGroup;
    public Transform evolveGroup;
    public Transform abilityGroup;
    public Transform progressGroup;
    public Transform elementGroup;
    public Transform tabGroup;
    public Transform badgeGroup;

    [Header("Prefab")]
    public GameObject potionPrefab;

    [Header("ElementObjects")]
    public GameObject fireElement;
    public GameObject waterElement;
    public GameObject electricElement;
    public GameObject natureElement;
    public GameObject skillPointBadgeAnimator;

    /// <summary>
    /// Potions used since the last upload, one entry per item id, with amount holding the number
    /// used. Entries start with an empty instance id.
    /// </summary>
    private readonly List<ItemMetaData> usedPotionRecord = new List<ItemMetaData>();
    /// <summary>
    /// Copy of the records handed to the upload call, so usedPotionRecord can be cleared at once
    /// and take new potions while the request is running.
    /// </summary>
    private List<ItemMetaData> tempUsePotionRecord = new List<ItemMetaData>();

    public bool initializedPotionGroup;
    private bool initializedEvolveGroup;

    public bool isInUpgradeView { get; set; }
    public Hero CurrentHero { get; set; }

    public delegate void UI_HeroLeveledUp(int heroID, int level);
    /// <summary>
    /// Static events, so every subscriber hears about level changes from any instance of this
    /// panel. OnHeroLevelReset fires when the potion upload before an evolve fails.
    /// </summary>
    public static event UI_HeroLeveledUp OnHeroLeveledUp;
    public static event UI_HeroLeveledUp OnHeroLevelReset;

    public delegate void UI_HeroEvolved(int heroID, int level);
    public static event UI_HeroEvolved OnHeroEvolved;

    [Header("UI Controls")]
    public bool canDrag = true;
    /// <summary>
    /// Degrees of Y rotation per pixel of clamped drag offset, applied every frame.
    /// </summary>
    public float dragMultiplier = 0.05f;
    /// <summary>
    /// Reset to true whenever the panel hides.
    /// </summary>
    public bool isMine = true;
    /// <summary>
    /// prevTimerValue and totalTimerValue let animateProgressBar tell when an earlier animation was
    /// cut short. Both start at the base duration of 0.125 seconds.
    /// </summary>
    private float prevTimerValue = 0.125f;
    private float totalTimerValue = 0.125f;
    private float acceleration = 0.005f;

    /// <summary>
    /// Spins the model only while the panel's foreground is shown and dragging is allowed. The
    /// editor reads the mouse; devices read the first touch.
    /// </summary>
    void Update()
    {
        if (foreground.activeSelf)
        {
            if (canDrag)
            {
                if (Application.isEditor)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        startPosition = Input.mousePosition;
                        isDragging = true;
                    }
                    // The release frame still counts, so the last pointer position is used. On the
                    // next frame the drag ends.
                    if (isDragging && (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)))
                    {
                        dragDiff = Input.mousePosition - startPosition;
                    }
                    else
                    {
                        isDragging = false;
                    }
                }
                else
                {

                    // A touch that ended or was cancelled keeps isDragging set until no touches
                    // remain on a later frame.
                    if (Input.touchCount >= 1)
                    {
                        switch (Input.GetTouch(0).phase)
                        {
                            case TouchPhase.Began:
                                // Began sets the start point and a zero offset, so the first frame
                                // of a touch causes no rotation.
                                startPosition = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0f);
                                isDragging = true;
                                dragDiff = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0f) - startPosition;
                                break;
                            case TouchPhase.Moved:
                            case TouchPhase.Stationary:
                                if (isDragging)
                                {
                                    dragDiff = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0f) - startPosition;
                                }
                                break;
                            case TouchPhase.Ended:
                            case TouchPhase.Canceled:
                                if (isDragging)
                                {
                                    dragDiff = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0f) - startPosition;
                                }
                                break;
                        }
                    }
                    else
                    {
                        isDragging = false;
                    }
                }
                if (isDragging)
                {
                    // Subtracts from the Y angle each frame. For example, dragDiff.x = 100 with a
                    // cap of 200 and a multiplier of 0.05 turns 5 degrees per frame; at dragDiff.x
                    // = 500 the clamp limits it to 10 degrees.
                    SingleInstance<MapManager>.Instance.modelHandler.modelStandPoint.localRotation = Quaternion.Euler(
                        SingleInstance<MapManager>.Instance.modelHandler.modelStandPoint.localRotation.eulerAngles -
                            new Vector3(0f, Mathf.Clamp(dragDiff.x, -maxDragMagnitude, maxDragMagnitude) * dragMultiplier, 0f));
                }
            }
        }
    }

    private void OnEnable()
    {
        UI_HelpWindowItem.OnHelpWindowItemClicked += UI_HelpWindowItem_OnHelpWindowItemClicked;
        UI_SkillCardPanel.OnSkillChanged += OnSkillChanged;
    }

    private void OnDisable()
    {
        // Removing a handler that was never added to a C# event does nothing, so detaching the
        // purchase-panel handler here is harmless.
        UI_HelpWindowItem.OnHelpWindowItemClicked -= UI_HelpWindowItem_OnHelpWindowItemClicked;
        UI_PurchaseDescriptionPanel.onPanelClosed -= UI_PurchaseDescriptionPanel_onPanelClosed;
        UI_SkillCardPanel.OnSkillChanged -= OnSkillChanged;
    }

    void Awake()
    {
        // The true argument also collects stat rows on inactive children, so hidden rows are still
        // refreshed.
        this.statValues = GetComponentsInChildren<UI_UpgradeStatValue>(true);
        resetButtonGreyScales = resetSpButton.GetComponentsInChildren<UIToggleImageGreyScale>(true);
    }

    private void UI_HelpWindowItem_OnHelpWindowItemClicked()
    {
        // Clicking any help-window item closes this panel. That also triggers the potion upload
        // inside hidePanel.
        hidePanel();
    }

    /// <summary>
    /// Sends recorded potion use to the server when records exist. Otherwise it uploads the whole
    /// hero save. In offline mode it returns at once, and the callback is not called.
    /// </summary>
    private void UploadXpPotionData(System.Action<bool> callback)
    {
        if (Singleton<GlobalGameController>.Instance.offlineMode)
        {
            return;
        }

        this.tempUsePotionRecord.Clear();

        bool shouldUploadHeroData = (this.usedPotionRecord.Count > 0);
        if (shouldUploadHeroData)
        {
            foreach (ItemMetaData potion in this.usedPotionRecord)
            {
                // Records start with an empty instance id. Here each record takes the instance id
                // of the player's owned entry with the same item id; if the player no longer owns
                // that item, it stays empty.
                ItemMetaData ownedPotion = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemMetaDataByItemId(potion.id);
                if (ownedPotion != null)
                    potion.instanceId = ownedPotion.instanceId;
                this.tempUsePotionRecord.Add(potion);
            }

            // Cleared before the request goes out, so potions used while it runs begin a fresh
            // record list.
            this.usedPotionRecord.Clear();
            Singleton<CommunicationController>.Instance.StartHeroDataTransfer(null);
            // tempXp is the hero's XP captured in setHero, before any potion in this session. It
            // is sent with the potion list and the hero.
            Singleton<PlayFabManager>.Instance.HeroUseXpPotions(this.CurrentHero, this.tempUsePotionRecord, this.tempXp, callback);
        }
        else
        {
            // Callers that pass a callback only do so when records exist, so this branch never has
            // a callback to call.
            UploadHeroData();
        }

    }

    private int tempXp;
    /// <summary>
    /// Syncs the save's hero metadata from the live Hero objects first, so the JSON sent under the
    /// "hero" key reflects the current state.
    /// </summary>
    private void UploadHeroData()
    {
        if (Singleton<GlobalGameController>.Instance.offlineMode)
        {
            return;
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.UpdateHeroMetaDataFromHeros();
        Dictionary<string, string> playfabInfos = new Dictionary<string, string>();
        playfabInfos.Add("hero", JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData));
        Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(playfabInfos);
    }

    public void openBorrowedSkill(int index)
    {
        // Needs at least four skill slots and a filled slot. The index must be 0 to 3: ball
        // modifier, ability, passive I, passive II.
        if (CurrentHero.Skills.Length >= 4 && !CurrentHero.Skills[index].Equals(HeroSkilData.None) && !string.IsNullOrEmpty(CurrentHero.Skills[index].id))
        {
            SingleInstance<UI_SkillCardPanel>.Instance.loadBorrowedSkill(CurrentHero.Skills[index].id, CurrentHero.Skills[index].level);
            SingleInstance<UI_SkillCardPanel>.Instance.showPanel();
        }
    }

    public void pressBallModifierButton()
    {
        // Borrowed heroes, or any hero when the override is set, get the read-only card for slot
        // 0. Otherwise the full skill panel opens for editing.
        if (CurrentHero.IsBorrowed || overrideBorrowFlag)
        {
            openBorrowedSkill(0);
            return;
        }

        SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.showPanelBallMod(CurrentHero);
    }

    public void pressSkillButton()
    {
        if (CurrentHero.IsBorrowed || overrideBorrowFlag)
        {
            openBorrowedSkill(1);
            return;
        }

        SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.showPanelSkill(CurrentHero);
    }

    public void pressPassiveIButton()
    {
        if (CurrentHero.IsBorrowed || overrideBorrowFlag)
        {
            openBorrowedSkill(2);
            return;
        }

        SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.showPanelPassive(CurrentHero);
    }

    /// <summary>
    /// For an owned hero this opens the same passive panel as passive I. Only the borrowed path
    /// uses slot 3.
    /// </summary>
    public void pressPassiveIIButton()
    {
        if (CurrentHero.IsBorrowed || overrideBorrowFlag)
        {
            openBorrowedSkill(3);
            return;
        }

        SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.showPanelPassive(CurrentHero);
    }

    public void pressUseButton()
    {
        // Starts swapping this hero into the battle deck for the stored genre. Hiding afterwards
        // also uploads any pending potions.
        SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.beginReplacingBattleDeck(heroID, genre);
        hidePanel();
    }

    public void pressAbilitiesButton()
    {
        showAbilityGroup();
        setUpdateView(false);
    }

    /// <summary>
    /// At the level cap with a tier left, the evolve view opens. Otherwise the potion list is
    /// rebuilt, and for a fully maxed hero its buttons are destroyed again so the list is empty.
    /// </summary>
    public void pressPotionButton()
    {
        if (CanHeroEvolve(CurrentHero.Level))
        {
            initEvolveGroup();
        }
        else
        {
            initPotionGroup();
            if (isHeroMaxed())
            {
                foreach (Transform child in potionGroup)
                {
                    Destroy(child.gameObject);
                }
            }
        }
    }

    public void pressUpgradeButton()
    {
        // Pressing the button toggles: from the upgrade view it returns to abilities; otherwise it
        // behaves like the potion tab.
        if (isInUpgradeView)
        {
            showAbilityGroup();
            setUpdateView(false);
        }
        else
        {
            if (CanHeroEvolve(CurrentHero.Level))
            {
                initEvolveGroup();
            }
            else
            {
                initPotionGroup();
                if (isHeroMaxed())
                {
                    foreach (Transform child in potionGroup)
                    {
                        Destroy(child.gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True only when the hero is exactly at MaxLevel and no tier is left. At the cap with a tier
    /// remaining, the hero can still evolve, so it is not maxed.
    /// </summary>
    public bool isHeroMaxed()
    {
        int heroLevel = CurrentHero.Level;
        if (!CanHeroEvolve(heroLevel) && heroLevel == CurrentHero.MaxLevel)
        {
            return true;
        }

        return false;
    }

    public void pressAbilityButton()
    {
        showAbilityGroup();
        setUpdateView(false);
    }

    /// <summary>
    /// Resets to the non-upgrade ability view, then sets the use button for the given state.
    /// Unknown values are treated like battleDeck.
    /// </summary>
    public void setPanel(infoType type)
    {
        setUpdateView(false);
        showAbilityGroup();
        this.initSkinButton();

        switch (type)
        {
            case infoType.battleDeck:
                setPanelInUse();
                break;
            case infoType.hidden:
                setPanelToFind();
                break;
            case infoType.recruited:
                setPanelRecruited();
                break;
            case infoType.unlocked:
                setPanelUnlocked();
                break;
            default:
                setPanelInUse();
                break;
        }
    }


    /// <summary>
    /// Main entry point. CurrentHero is assigned first because every later step reads it. Potion
    /// records of a previous hero are cleared; hidePanel uploads them before this point.
    /// </summary>
    public void setHero(Hero hero)
    {
        overrideBorrowFlag = false;
        CurrentHero = hero;

        // The flag is cleared before the animation, so the badge skill-point animation plays only
        // once.
        if (hero.didReceiveSkillPointFromBadge)
        {
            hero.setSkillPointFromBadge(false);
            skillPointBadgeAnimator.SetActive(true);
            skillPointBadgeAnimator.GetComponent<UI_HeroSkillPointFromBadgePanel>().playAnimation(CurrentHero);
        }

        this.tempXp = CurrentHero.CurXP;
        this.usedPotionRecord.Clear();
        this.tempUsePotionRecord.Clear();

        currentLevel = hero.Level;

        // Assumes a soul-stone item exists for every hero shown. The next line reads the found
        // stone's ItemId for each inventory entry it checks.
        currentHeroSoulStone = (SoulStone)Singleton<ItemPool>.Instance.items.Find((Item ss) => ss is SoulStone && ((SoulStone)ss).heroID == Mathf.Abs(hero.ID));
        soulStoneMetaData = Singleton<GlobalGameController>.Instance.CurrentPlayer.items.Find((i) => i.id == this.currentHeroSoulStone.ItemId);

        GameObject heroModelPrefab = hero.GetPrefab();
        if (hero.ID == 10006)
        {
            heroModelPrefab = Resources.Load<GameObject>(hero.BaseData.prefab + "_map");
        }
        SingleInstance<MapManager>.Instance.modelHandler.setHero(CurrentHero);
        // Stat rows are initialised before setUpdateView pushes values into them.
        initStatGroup();
        setUpdateView(false);

        string result;
        // Looks up the localized name under the hero name turned into a normalized lowercase key,
        // and falls back to the raw name.
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(CustomMethods.KeepAlphabeticalAndTransToLower(hero.Name), out result))
        {
            heroName.text = result;
        }
        else
        {
            heroName.text = hero.Name;
        }
        heroLevel.text = hero.Level.ToString();
        heroID = hero.ID;

        string heroHelpDescription = string.Empty;
        // Description text key has the form "h_<heroID>_d".
        Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("h_" + this.heroID + "_d", out heroHelpDescription);
        this.heroDescription.text = heroHelpDescription;
        setStars(hero.Star);
        setElement(hero.Element);
        setBattlePower();
        setballModifier(this.getSkillMeta(0));
        setAbility(this.getSkillMeta(1));
        setPassiveI(this.getSkillMeta(2));
        setPassiveII(this.getSkillMeta(3));
        setProgressBar();
        initBadges();

        // Borrowed heroes skip the soul-stone text, hide the potion tab and get the friend variant
        // of the skill hint. The upgrade button is hidden in both cases.
        if (!hero.IsBorrowed)
        {
            updateHeroStoneText();
            upgradeButton.gameObject.SetActive(false);
            skillchangehintText.text = Singleton<TextDatabase>.Instance.uielementData.skillchangehint;
            tab_PotionButton.gameObject.SetActive(true);
        }
        else
        {
            upgradeButton.gameObject.SetActive(false);
            skillchangehintText.text = Singleton<TextDatabase>.Instance.uielementData.skillchangehint_friend;
            tab_PotionButton.gameObject.SetActive(false);
        }

        this.initSkinButton();
    }

    public void OnSkillChanged()
    {
        // Refreshes the four skill slots and battle power only while the skill panel is showing.
        if (SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.foreground.activeSelf)
        {
            setballModifier(this.getSkillMeta(0));
            setAbility(this.getSkillMeta(1));
            setPassiveI(this.getSkillMeta(2));
            setPassiveII(this.getSkillMeta(3));
            setBattlePower();
        }
    }

    /// <summary>
    /// A talent of the hero was chosen: its stats and battle power are shown again.
    /// </summary>
    public void OnTalentChanged(Talent talent)
    {
        initStatGroup();
        setBattlePower();
    }

    /// <summary>
    /// Returns null for a slot outside 0 to 3. Inside that range it expects Skills to have the
    /// slot. The slot setters treat null as an empty slot.
    /// </summary>
    public SkillMetaData getSkillMeta(int slot)
    {
        if (slot >= 0 && slot < 4)
        {
            return Singleton<SkillPool>.Instance.GetSkill(this.CurrentHero.Skills[slot].id);
        }

        return null;
    }

    public bool hasActiveSkillTalent()
    {
        return false;
    }

    public bool hasActiveBallModTalent()
    {
        return false;
    }

    public bool hasActivePassiveTalent()
    {
        return false;
    }

    /// <summary>
    /// Shows owned versus needed stones for the next tier. For example, owning 12 with 30 needed
    /// gives "12/30" and a fill of 0.4. Owning none gives "0/30" and an empty bar. At the top tier
    /// the text is empty and the bar is full.
    /// </summary>
    public void updateHeroStoneText()
    {
        stoneProgressImage.sprite = this.currentHeroSoulStone.GetIconSprite();

        if (CurrentHero.Tier < CurrentHero.MaxTier)
        {
            if (soulStoneMetaData != null)
            {
                if (CurrentHero.Tier < CurrentHero.MaxTier)
                {
                    numHeroStonesText.text = string.Format("{0}/{1}", soulStoneMetaData.amount.ToString(), Hero.NextTierSoulStone(CurrentHero.Tier + 1));
                    stoneProgressBar.fillAmount = (float)soulStoneMetaData.amount / (float)Hero.NextTierSoulStone(CurrentHero.Tier + 1);
                }

            }
            else
            {
                numHeroStonesText.text = string.Format("{0}/{1}", 0, Hero.NextTierSoulStone(CurrentHero.Tier + 1));

                stoneProgressBar.fillAmount = 0;
            }
        }
        else
        {
            numHeroStonesText.text = string.Empty;
            stoneProgressBar.fillAmount = 1;
        }
    }

    /// <summary>
    /// Hides by making the image fully transparent rather than disabling it. Showing resets it to
    /// untinted white, which replaces any earlier tint.
    /// </summary>
    private void setImageVisible(UnityEngine.UI.Image theImage, bool visible)
    {
        if (visible)
        {
            theImage.color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            theImage.color = new Color(0f, 0f, 0f, 0f);
        }
    }

    /// <summary>
    /// The button always takes the hero's element colour. With no skill it shows the localized slot
    /// label and hides the icon and level marks. The level marks use the hero's equipped level,
    /// while the description uses the skill data's own Level.
    /// </summary>
    public void setballModifier(SkillMetaData smd)
    {
        //button
        ballModifierButtonImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(CurrentHero.Element);

        if (smd != null)
        {
            //image
            setImageVisible(ballModifierImage, true);
            ballModifierImage.sprite = smd.Icon;
            //text
            ballModifierText.text = smd.DisplayName;
            //icon
            setLevel(CurrentHero.GetrEquippedSkillLevel(smd.ID), ballModifierLevelDiamonds, ballModifierGodLevelIcon, smd.Element);
            //description
            ballModifierDescription = smd.Description(smd.Level);
        }
        else
        {
            ballModifierText.text = Singleton<TextDatabase>.Instance.uielementData.ballmodifier;
            setLevelNull(ballModifierLevelDiamonds, ballModifierGodLevelIcon.gameObject);
            setImageVisible(ballModifierImage, false);
        }

        updateBallModifier();
    }

    public void updateBallModifier()
    {
    }

    /// <summary>
    /// Same pattern as setballModifier, for slot 1, with the "skill" label as placeholder.
    /// </summary>
    public void setAbility(SkillMetaData smd)
    {
        //button
        abilityButtonImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(CurrentHero.Element);

        if (smd != null)
        {
            //image
            setImageVisible(abilityImage, true);
            abilityImage.sprite = smd.Icon;
            //text
            abilityText.text = smd.DisplayName;
            //icon
            setLevel(CurrentHero.GetrEquippedSkillLevel(smd.ID), abilityLevelDiamonds, abilityGodLevelIcon, smd.Element);
            //description
            abilityDescription = smd.Description(smd.Level);
        }
        else
        {
            abilityText.text = Singleton<TextDatabase>.Instance.uielementData.skill;
            this.setLevelNull(abilityLevelDiamonds, abilityGodLevelIcon.gameObject);
            setImageVisible(abilityImage, false);
        }

        updateAbility();
    }

    public void updateAbility()
    {
    }

    public void setPassiveI(SkillMetaData smd)
    {
        //button
        passiveIButtonImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(CurrentHero.Element);

        if (smd != null)
        {
            //image
            setImageVisible(passiveIImage, true);
            passiveIImage.sprite = smd.Icon;
            //text
            passiveIText.text = smd.DisplayName;
            //icon
            setLevel(CurrentHero.GetrEquippedSkillLevel(smd.ID), passiveILevelDiamonds, passiveIGodLevelIcon, smd.Element);
            //description
            passiveIDescription = smd.Description(smd.Level);
        }
        else
        {
            passiveIText.text = Singleton<TextDatabase>.Instance.uielementData.passive;
            this.setLevelNull(passiveILevelDiamonds, passiveIGodLevelIcon.gameObject);
            setImageVisible(passiveIImage, false);
        }

        updatePassive();
    }

    /// <summary>
    /// Same pattern for slot 3.
    /// </summary>
    public void setPassiveII(SkillMetaData smd)
    {
        //button
        passiveIIButtonImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(CurrentHero.Element);

        if (smd != null)
        {
            //image
            setImageVisible(passiveIIImage, true);
            passiveIIImage.sprite = smd.Icon;
            //text
            passiveIIText.text = smd.DisplayName;
            //icon
            setLevel(CurrentHero.GetrEquippedSkillLevel(smd.ID), passiveIILevelDiamonds, passiveIIGodLevelIcon, smd.Element);
            //description
            passiveIIDescription = smd.Description(smd.Level);
        }
        else
        {
            passiveIIText.text = Singleton<TextDatabase>.Instance.uielementData.passive;
            this.setLevelNull(passiveIILevelDiamonds, passiveIIGodLevelIcon.gameObject);
            setImageVisible(passiveIIImage, false);
        }

        updatePassive();
    }

    public void updatePassive()
    {
    }

    /// <summary>
    /// Reactivates every direct child of statGroup, then loads each stat row from CurrentHero. The
    /// rows come from the whole panel, not only statGroup.
    /// </summary>
    public void initStatGroup()
    {
        foreach (Transform child in statGroup)
        {
            child.gameObject.SetActive(true);
        }

        foreach (UI_UpgradeStatValue value in statValues)
        {
            value.setInitValue(CurrentHero);
        }
    }

    private void UI_PurchaseDescriptionPanel_onPanelClosed()
    {
        UI_PurchaseDescriptionPanel.onPanelClosed -= UI_PurchaseDescriptionPanel_onPanelClosed;
    }

    /// <summary>
    /// Passes the inverse of the view flag to each row. Leaving the upgrade view first zeroes both
    /// counters, so the rows show plain values, with updateValue(true, 0, 0).
    /// </summary>
    public void setUpdateView(bool _inUpdateView)
    {
        this.isInUpgradeView = _inUpdateView;

        if (isInUpgradeView)
        {
            foreach (UI_UpgradeStatValue value in statValues)
            {
                value.updateValue(false, upgradedLevelAmount, evolvedTierAmount);
            }
        }
        else
        {
            this.upgradedLevelAmount = 0;
            this.evolvedTierAmount = 0;
            foreach (UI_UpgradeStatValue value in statValues)
            {
                value.updateValue(true, upgradedLevelAmount, evolvedTierAmount);
            }
        }
    }

    /// <summary>
    /// Hides all element icons, then shows the one that matches and tints the tab background. For
    /// Fire, 146/255 is about 0.57 red. An element outside these four leaves every icon hidden and
    /// the tab colour unchanged.
    /// </summary>
    public void setElement(ElementType eType)
    {
        elementAndStarBackground.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(eType);

        foreach (Transform child in this.elementGroup)
        {
            child.gameObject.SetActive(false);
        }
        if (eType == ElementType.Fire)
        {
            fireElement.SetActive(true);
            bgTabImage.color = new Color(146f / 255f, 0, 0, 1);
        }

        if (eType == ElementType.Water)
        {
            waterElement.SetActive(true);
            bgTabImage.color = new Color(0, 137f / 255f, 146f / 255f, 1);
        }

        if (eType == ElementType.Electricity)
        {
            electricElement.SetActive(true);
            bgTabImage.color = new Color(222f / 255f, 209f / 255f, 0, 1);
        }

        if (eType == ElementType.Nature)
        {
            natureElement.SetActive(true);
            bgTabImage.color = new Color(14f / 255f, 146f / 255f, 0, 1);
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the old stars are still children while the
    /// new ones are added. Scale is reset after reparenting so each star keeps its prefab size. An
    /// amount of zero or less leaves no stars.
    /// </summary>
    public void setStars(int amount)
    {
        foreach (Transform child in starPanel)
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < amount; i++)
        {
            GameObject star = Instantiate(starPrefab, this.transform.position, this.transform.rotation);
            star.transform.SetParent(starPanel);
            star.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Battle-deck heroes end up with the use button hidden.
    /// </summary>
    public void setPanelInUse()
    {
        useButton.gameObject.SetActive(true);

        useButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows an active use button labelled with the localized "use" text, or "USE" when the key is
    /// missing.
    /// </summary>
    public void setPanelRecruited()
    {
        useButton.gameObject.SetActive(true);
        useButton.interactable = true;

        string result;
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("use", out result))
        {
            useButtonText.text = result;
        }
        else
        {
            useButtonText.text = "USE";
        }

    }

    /// <summary>
    /// The button stays hidden, but its label is set to the localized "recruit" text or "RECRUIT".
    /// </summary>
    public void setPanelUnlocked()
    {
        useButton.gameObject.SetActive(false);
        useButton.interactable = true;

        string result;
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("recruit", out result))
        {
            useButtonText.text = result;
        }
        else
        {
            useButtonText.text = "RECRUIT";
        }
    }

    public void setPanelToFind()
    {
        useButton.gameObject.SetActive(false);
    }

    public void setBattlePower()
    {
        // Shown as "<localized label>:<rating>".
        battlePowerText.text = string.Format("{0}:{1}", Singleton<TextDatabase>.Instance.uielementData.battlepower, CurrentHero.Rating);
    }

    /// <summary>
    /// Reuses the XP tab highlight for the evolve view. The preview rows show battle power plus the
    /// post-evolve change, max level plus 10 (for example 40 → 50), and each high-level stat plus
    /// one tier's bonus buff. Fractional stats are truncated by the int cast, so 1234.7 shows as
    /// 1234.
    /// </summary>
    public void showEvolveGroup()
    {
        turnTabsOff();
        xpTab.sprite = tabOn;
        evolveGroup.gameObject.SetActive(true);
        potionGroup.gameObject.SetActive(false);
        abilityGroup.gameObject.SetActive(false);

        string result = string.Empty;
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("evolve", out result))
        {
            subPanelText.text = result;
        }
        else
        {
            subPanelText.text = "EVOLVE";
        }

        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("use", out result))
        {
            useButtonText.text = result;
        }
        else
        {
            useButtonText.text = "USE";
        }

        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("abilities", out result))
        {
            upgradeButtonText.text = result;
        }
        else
        {
            upgradeButtonText.text = "ABILITIES";
        }

        Hero heroTempClone = CurrentHero.Clone();
        eStat_battlePower.setValues(Singleton<TextDatabase>.Instance.uielementData.battlepower, CurrentHero.Rating, CurrentHero.Rating + CurrentHero.RatingChangeAfterEvolve());
        eStat_maxLevel.setValues(Singleton<TextDatabase>.Instance.uielementData.evolveMaxLevel, CurrentHero.MaxLevel, CurrentHero.MaxLevel + 10);
        eStat_health.setValues(Singleton<TextDatabase>.Instance.uielementData.highlevelhealth, (int)CurrentHero.Attribute_HighLevelHealth.CurrentValue, (int)CurrentHero.Attribute_HighLevelHealth.CurrentValue + Hero.BonusBuffOfOneTier(CurrentHero.Tier + 1));
        eStat_attack.setValues(Singleton<TextDatabase>.Instance.uielementData.highlevelattack, (int)CurrentHero.Attribute_HighLevelAttack.CurrentValue, (int)CurrentHero.Attribute_HighLevelAttack.CurrentValue + Hero.BonusBuffOfOneTier(CurrentHero.Tier + 1));
        eStat_magic.setValues(Singleton<TextDatabase>.Instance.uielementData.highlevelmagic, (int)CurrentHero.Attribute_HighLevelMagic.CurrentValue, (int)CurrentHero.Attribute_HighLevelMagic.CurrentValue + Hero.BonusBuffOfOneTier(CurrentHero.Tier + 1));
    }

    /// <summary>
    /// Highlights the XP tab, shows only the potion list and sets the header and button labels.
    /// </summary>
    public void showPotionGroup()
    {
        turnTabsOff();
        xpTab.sprite = tabOn;
        evolveGroup.gameObject.SetActive(false);
        potionGroup.gameObject.SetActive(true);
        abilityGroup.gameObject.SetActive(false);

        string result;
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("levelup", out result))
        {
            subPanelText.text = result;
        }
        else
        {
            subPanelText.text = "LEVEL UP";
        }

        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("abilities", out result))
        {
            upgradeButtonText.text = result;
        }
        else
        {
            upgradeButtonText.text = "ABILITIES";
        }
    }


    /// <summary>
    /// Shows only the skills view. The upgrade button reads MAXED or UPGRADE depending on
    /// isHeroMaxed.
    /// </summary>
    public void showAbilityGroup()
    {
        turnTabsOff();
        abilityTab.sprite = tabOn;
        evolveGroup.gameObject.SetActive(false);
        potionGroup.gameObject.SetActive(false);
        abilityGroup.gameObject.SetActive(true);
        updateBallModifier();
        updateAbility();
        updatePassive();

        string result;
        if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("abilities", out result))
        {
            subPanelText.text = result;
        }
        else
        {
            subPanelText.text = "ABILITIES";
        }

        if (isHeroMaxed())
        {
            if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("maxed", out result))
            {
                upgradeButtonText.text = result;
            }
            else
            {
                upgradeButtonText.text = "MAXED";
            }
        }
        else
        {

            if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("upgrade", out result))
            {
                upgradeButtonText.text = result;
            }
            else
            {
                upgradeButtonText.text = "UPGRADE";
            }
        }
    }

    /// <summary>
    /// For example, with MaxLevel 30, Tier 2 and MaxTier 5, level 30 can evolve. With Tier 5 it
    /// cannot, at any level.
    /// </summary>
    public bool CanHeroEvolve(int heroLevel)
    {
        if (heroLevel >= CurrentHero.MaxLevel && CurrentHero.Tier < CurrentHero.MaxTier)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// startValue is where a merged run of bar animations begins. curTotalAcceleration grows by
    /// acceleration on every animated frame and speeds up the timer.
    /// </summary>
    float startValue;
    float curTotalAcceleration = 0;

    /// <summary>
    /// Animates the XP bar from its displayed value to newValue. If the previous run stopped early
    /// (prevTimerValue &lt; totalTimerValue), it continues from that elapsed time and the same
    /// startValue, and lengthens the duration by 0.05 s. For example, the first tap runs 100→200
    /// over 0.125 s; if it is cut at 0.06, a second tap runs 100→300 from 0.06 out of 0.175.
    /// </summary>
    public IEnumerator animateProgressBar(float newValue, int heroLevel)
    {
        float timer = 0;

        if (prevTimerValue < totalTimerValue)
        {
            timer = prevTimerValue;
            totalTimerValue += 0.05f;
        }
        else
        {
            startValue = this.expDisplayValue;
            prevTimerValue = 0.125f;
            totalTimerValue = 0.125f;
        }

        while (timer < totalTimerValue)
        {
            this.expDisplayValue = Mathf.Lerp(startValue, newValue, timer / totalTimerValue);
            setProgressBar(expDisplayValue, heroLevel);
            // The time step is scaled by 1 + the accumulated acceleration. At 0.005 per frame,
            // steps are 10% faster after 20 frames.
            timer += Time.deltaTime * (1 + curTotalAcceleration);
            curTotalAcceleration += acceleration;
            prevTimerValue = timer;
            yield return null;
        }

        // Marks the run as complete, so the next call starts fresh from the displayed value.
        prevTimerValue = totalTimerValue;
        this.expDisplayValue = newValue;

        setProgressBar(expDisplayValue, heroLevel);
    }

    /// <summary>
    /// Snaps the bar to the hero's real XP with no animation and syncs expDisplayValue.
    /// </summary>
    public void setProgressBar()
    {
        int curXP = CurrentHero.CurXP;
        this.expDisplayValue = curXP;

        setProgressBar(curXP, CurrentHero.Level);
    }

    /// <summary>
    /// Treats XP as a running total between the thresholds NextLevelXP(level) and NextLevelXP(level
    /// + 1). For example, thresholds of 400 and 700 with xp 550 give a fill of 0.5 and "150 to next
    /// Lvl". The localized format must contain {0}.
    /// </summary>
    public void setProgressBar(float xp, int heroLevel)
    {
        float curXP = xp;
        float nextLevelXP = Hero.NextLevelXP(heroLevel + 1);
        float thisLevelXP = Hero.NextLevelXP(heroLevel);
        if (CanHeroEvolve(heroLevel))
        {
            progressBar.fillAmount = 1;
            progressBarText.text = string.Empty;
        }
        else if (heroLevel < CurrentHero.MaxLevel)
        {
            progressBar.fillAmount = (curXP - thisLevelXP) / (nextLevelXP - thisLevelXP);

            string result;
            if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("tonextlv", out result))
            {
                result = "{0} to next Lvl";
            }
            progressBarText.text = string.Format(result, (int)(nextLevelXP - curXP));
        }
        else
        {
            progressBar.fillAmount = 1;

            string result;
            if (Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("maxed", out result))
            {
                progressBarText.text = result;
            }
            else
            {
                progressBarText.text = "MAXED";
            }
        }
    }

    public void initEvolveGroup()
    {
        // Below the top tier, the evolve view opens with current costs. At the top tier, both the
        // evolve and potion views are hidden.
        if (CurrentHero.Tier < CurrentHero.MaxTier)
        {
            if (initializedEvolveGroup)
            {
                showEvolveGroup();
                setEvolveCost();
            }
            else
            {
                this.initializedEvolveGroup = true;
                showEvolveGroup();
                setEvolveCost();
            }
        }
        else
        {
            evolveGroup.gameObject.SetActive(false);
            potionGroup.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds one button per XP potion type in the item pool, sorted by tier from highest to
    /// lowest. Each potion is inserted before the first entry with a lower tier, so equal tiers
    /// keep pool order. For example, tiers 1, 3, 2 become [3, 2, 1].
    /// </summary>
    public void initPotionGroup()
    {
        foreach (Transform child in potionGroup)
        {
            Destroy(child.gameObject);
        }

        List<XpPotion> potions = new List<XpPotion>();
        foreach (Item potion in Singleton<ItemPool>.Instance.items)
        {
            if (potion is XpPotion)
            {
                bool hasInsert = false;
                if (potions.Count > 0)
                {
                    for (int i = 0; i < potions.Count; i++)
                    {
                        if (potions[i].tier < (potion as XpPotion).tier)
                        {
                            potions.Insert(i, potion as XpPotion);
                            hasInsert = true;
                            break;
                        }
                    }
                }
                if (!hasInsert)
                {
                    potions.Add(potion as XpPotion);
                }
            }
        }
        foreach (XpPotion potion in potions)
        {
            GameObject newPotion = Instantiate(potionPrefab, Vector3.zero, Quaternion.identity);//Vector3.zero the original position
            newPotion.transform.SetParent(potionGroup);
            // Scale is reset after parenting so the layout parent does not shrink or stretch the
            // button.
            newPotion.transform.localScale = Vector3.one;
            newPotion.GetComponent<UI_PotionButton>().setPotion(potion);
        }

        this.initializedPotionGroup = true;
        showPotionGroup();
    }

    private int SoulStoneAmount
    {
        get
        {
            // Zero when the hero has no stone item or the player owns none.
            if (this.currentHeroSoulStone != null && this.soulStoneMetaData != null)
            {
                return this.soulStoneMetaData.amount;
            }
            return 0;
        }
    }

    /// <summary>
    /// Costs are for the next tier. The gold and stone labels are coloured separately, but the real
    /// evolve button appears only when both can be paid. The stone label reads owned/needed, so
    /// owning 12 of 30 needed shows "12/30".
    /// </summary>
    public void setEvolveCost()
    {
        int coins = Hero.NextTierCoins(CurrentHero.Tier + 1);
        int shards = Hero.NextTierSoulStone(CurrentHero.Tier + 1);

        if (coins <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold])
        {
            coinText.color = Color.white;
        }
        else
        {
            coinText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
        }

        if (shards <= this.SoulStoneAmount)
        {
            stoneText.color = Color.white;
        }
        else
        {
            stoneText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
        }

        if (coins <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold] && shards <= this.SoulStoneAmount)
        {
            setEvolvable();
        }
        else
        {
            setUnEvolvable();
        }

        coinText.text = coins.ToString();
        stoneText.text = string.Format("{1}/{0}", shards.ToString(), this.SoulStoneAmount);
        if (stoneImage != null)
        {
            stoneImage.sprite = this.currentHeroSoulStone.GetIconSprite();
        }

    }

    public void closePanel()
    {
        // Only deactivates the object and the model. It does not upload potions or reset counters
        // the way hidePanel does.
        this.gameObject.SetActive(false);
        SingleInstance<MapManager>.Instance.modelHandler.deactivate();
        return;

    }

    /// <summary>
    /// Returns true only when a potion was used. It returns false when the player has no entry for
    /// it, owns zero, or the hero is at MaxLevel. The local inventory and the hero change right
    /// away; the server learns of it later through the potion records.
    /// </summary>
    public bool OnXPButtonPressed(UI_PotionButton pButton, XpPotion potion)
    {
        Player currentPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer;

        int potionIndex = currentPlayer.items.FindIndex((item) => item.id.Equals(potion.ItemId));

        if (potionIndex >= 0)
        {
            if (CurrentHero.Level < CurrentHero.MaxLevel)
            {
                // Levelup Hero
                if (currentPlayer.items[potionIndex].amount > 0)
                {
                    currentPlayer.items[potionIndex].amount--;
                    potion.Use(CurrentHero);
                    // Reads the level after the potion, so the bar animates within the new level.
                    int heroLevel = CurrentHero.Level;
                    if (xpProgressBarCoroutine != null)
                        StopCoroutine(xpProgressBarCoroutine);
                    xpProgressBarCoroutine = StartCoroutine(animateProgressBar(CurrentHero.CurXP, heroLevel));
                    // Potions of the same type are merged into one record by counting up its
                    // amount.
                    int ind = this.usedPotionRecord.FindIndex((imd) => imd.id.Equals(potion.ItemId));

                    if (ind > -1)
                    {
                        this.usedPotionRecord[ind].amount++;
                    }
                    else
                    {
                        this.usedPotionRecord.Add(new ItemMetaData(potion.ItemId, string.Empty, 1));
                    }

                    // LevelupHero updates currentLevel before its first yield, so the next tap
                    // compares against the new level. For example, going from 9 to 11 adds 2 to
                    // upgradedLevelAmount.
                    if (currentLevel != heroLevel)
                    {
                        this.upgradedLevelAmount += heroLevel - currentLevel;
                        levelupTimes++;
                        StartCoroutine(LevelupHero());
                    }

                    pButton.updateAmount();
                    // Reaching the cap with a tier left switches straight to the evolve view and
                    // refreshes the hero notice dots.
                    if (CanHeroEvolve(heroLevel))
                    {
                        SingleInstance<MapCanvas>.Instance.UIArkPanel.recountHeroDots();
                        initEvolveGroup();
                    }

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Checks gold and the live stone count before anything else. Pending potions are uploaded
    /// first so the server has the hero's XP before the evolve request. The tier counter and the
    /// model's evolve animation start before the server answers.
    /// </summary>
    public void OnEvolveButtonPressed()
    {
        int coins = Hero.NextTierCoins(CurrentHero.Tier + 1);
        int shards = Hero.NextTierSoulStone(CurrentHero.Tier + 1);

        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold] < coins || Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(this.currentHeroSoulStone.ItemId) < shards)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
            {
                Debug.LogError("You don't have enougch gold or stone to evolve");
            }
            return;
        }

        inLvluporEvolve = true;
        evolvedTierAmount++;

        SingleInstance<MapManager>.Instance.modelHandler.StartCoroutine(SingleInstance<MapManager>.Instance.modelHandler.PlayHeroEvolve());

        if (this.usedPotionRecord.Count > 0)
        {
            this.UploadXpPotionData(PlayFabManager_OnUploadedHeroXpInfo_BeforeEvolve);
        }
        else
        {
            PlayFabManager_OnUploadedHeroXpInfo_BeforeEvolve(true);
        }
    }

    /// <summary>
    /// On success the evolve sequence runs. On failure an error message is shown, the evolve button
    /// comes back and the busy flag clears.
    /// </summary>
    public void OnEvolutionPurchaseCallback(bool successful)
    {
        if (successful)
        {
            // Continue with consumables
            StartCoroutine(EvolveHero());
        }
        else
        {
            Singleton<UIGlobalCanvas>.Instance.ShowLog<UI_HeroInformationPanel>(
                    Singleton<TextDatabase>.Instance.uielementData.error_evolve_internet, this);
            this.setEvolvable();
            inLvluporEvolve = false;
        }
    }

    private void PlayFabManager_OnUploadedHeroXpInfo_BeforeEvolve(bool success)
    {
        // Costs are recomputed for the next tier. The stone record carries the player's instance
        // id, with the cost as its amount rather than the owned count.
        if (success)
        {
            int coins = Hero.NextTierCoins(CurrentHero.Tier + 1);
            int shards = Hero.NextTierSoulStone(CurrentHero.Tier + 1);
            ItemMetaData currentPlayerHeroStone = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemMetaDataByItemId(currentHeroSoulStone.ItemId);
            ItemMetaData heroStone = new ItemMetaData(currentPlayerHeroStone.id, currentPlayerHeroStone.instanceId, shards);
            Singleton<PlayFabManager>.Instance.HeroEvolve(CurrentHero, heroStone, coins, OnEvolutionPurchaseCallback);
        }
        else
        {
            // If the potion upload fails, the display is reset to the hero's current level and
            // OnHeroLevelReset tells listeners.
            this.inLvluporEvolve = false;
            this.currentLevel = this.CurrentHero.Level;
            this.initStatGroup();
            this.setUpdateView(false);
            heroLevel.text = this.currentLevel.ToString();
            this.setBattlePower();
            this.setProgressBar();
            this.setEvolvable();

            if (OnHeroLevelReset != null)
            {
                OnHeroLevelReset(CurrentHero.ID, this.currentLevel);
            }
        }
    }


    public void OnHeroStoneHelpButtonPressed()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.helpWindowPanel.Init(this.currentHeroSoulStone);
    }

    public void OnBadgeHelpButtonPressed()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.helpBadgeWindowPanel.Init(this.CurrentHero);
    }

    public void showPanel()
    {
        // The base panel is shown first, then the 3D model is switched on.
        base.showPanel();
        SingleInstance<MapManager>.Instance.modelHandler.activate();
    }

    public void hidePanel()
    {
        // Uploads pending potions, or the whole hero save when there are none, with no callback.
        // It then resets the per-session counters and flags before hiding.
        this.UploadXpPotionData(null);
        levelupTimes = 0;
        this.isMine = true;
        SingleInstance<MapManager>.Instance.modelHandler.deactivate();
        borrowButton.gameObject.SetActive(false);
        base.hidePanel();
        if (SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller != null)
        {
            SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.setHeroRating();
        }
        UI_PurchaseDescriptionPanel.onPanelClosed -= UI_PurchaseDescriptionPanel_onPanelClosed;
    }

    /// <summary>
    /// Code before the yield runs at once when started. It updates the level text and currentLevel,
    /// switches to the upgrade view with the accumulated deltas and locks dragging while the model
    /// plays its level-up. Refreshing battle power and switching away when maxed happen only if
    /// OnHeroLeveledUp has subscribers.
    /// </summary>
    IEnumerator LevelupHero()
    {
        inLvluporEvolve = true;
        heroLevel.text = CurrentHero.Level.ToString();
        currentLevel = CurrentHero.Level;
        setUpdateView(true);

        progressGroup.GetComponent<UISpritePop>().Pop();
        this.canDrag = false;
        yield return SingleInstance<MapManager>.Instance.modelHandler.StartCoroutine(SingleInstance<MapManager>.Instance.modelHandler.PlayHeroLevelUp(levelupTimes == 1, upgradedLevelAmount));

        this.canDrag = true;
        if (OnHeroLeveledUp != null)
        {
            OnHeroLeveledUp(CurrentHero.ID, CurrentHero.Level);
            this.setBattlePower();
            if (this.isHeroMaxed())
            {
                pressUpgradeButton();
            }
        }

        // Sends an analytics milestone every tenth level, for example 20 but not 21.
        if (CurrentHero.Level % 10 == 0 )
        {
            AnalyticsManager.milestoneEventHeroLevel(CurrentHero.ID, CurrentHero.Level);
        }

        inLvluporEvolve = false;
    }


    /// <summary>
    /// Rebuilds the potion list, snaps the bar and restores the evolve button, then waits one frame
    /// with dragging locked.
    /// </summary>
    public IEnumerator EvolveHero()
    {
        initPotionGroup();
        setProgressBar();
        setEvolvable();

        this.canDrag = false;

        yield return null;

        this.canDrag = true;

        int currentHeroLevel = CurrentHero.Level;
        if (OnHeroEvolved != null)
        {
            OnHeroEvolved(CurrentHero.ID, currentHeroLevel);
            this.setBattlePower();
        }

        // Levels above the previous cap, taking the cap to have grown by 10 as the preview shows.
        // For example, a new MaxLevel of 50 with level 43 gives 3 extra levels for the stat deltas
        // and the level event; level 40 gives none.
        int exceedHeroLevel = currentHeroLevel - Mathf.Max((CurrentHero.MaxLevel - 10), 0);
        if (exceedHeroLevel > 0)
        {
            this.upgradedLevelAmount += exceedHeroLevel;
            heroLevel.text = currentHeroLevel.ToString();
            this.setBattlePower();

            if (OnHeroLeveledUp != null)
            {
                OnHeroLeveledUp(CurrentHero.ID, currentHeroLevel);
            }
        }

        AnalyticsManager.milestoneEventHeroEvolve(CurrentHero.ID, CurrentHero.Tier);

        SingleInstance<MapCanvas>.Instance.UIArkPanel.recountHeroDots();
        updateHeroStoneText();

        if (CurrentHero.Tier <= CurrentHero.MaxTier)
        {
            // Shows the evolve deltas in the stat rows.
            setUpdateView(true);
        }


        inLvluporEvolve = false;

    }

    public void setEvolvable()
    {
        // Swaps in the active evolve button and hides its non-interactive copy.
        evolveButton.gameObject.SetActive(true);
        evolveButtonUninteractable.gameObject.SetActive(false);
    }

    public void setUnEvolvable()
    {
        evolveButton.gameObject.SetActive(false);
        evolveButtonUninteractable.gameObject.SetActive(true);
    }

    public void initBadges()
    {
        // The badge icon is set and counts are refreshed even when the group stays hidden because
        // solo mode is locked.
        this.badgeProgressImage.sprite = CurrentHero.SoloBadgeIcon;
        if (Singleton<GlobalGameController>.Instance.soloModeIsUnlocked)
        {
            badgeGroup.gameObject.SetActive(true);
        }
        else
        {
            badgeGroup.gameObject.SetActive(false);
        }

        updateBadges();
    }

    /// <summary>
    /// Counts the level points on the current map in adventure mode that support solo difficulty.
    /// Survival, weekly and other modes add nothing. For example, 12 adventure points, 8 of them
    /// solo-capable, give 8.
    /// </summary>
    int maxPossibleBadges()
    {
        int maxB = 0;

        for (int i = 0; i < SingleInstance<MapManager>.Instance.currentMap.levelPoints.Length; i++)
        {
            LevelPoint lp = SingleInstance<MapManager>.Instance.currentMap.levelPoints[i];
            if (lp.DynamicLevelData.levelMode == LevelMode.survival)
            {
                continue;
            }
            else if (lp.DynamicLevelData.levelMode == LevelMode.adventure)
            {
                if (lp.DynamicLevelData.supportSoloDifficulty)
                {
                    maxB += 1;
                }
            }
            else if (lp.DynamicLevelData.levelMode == LevelMode.weekly)
            {
                continue;
            }
        }
        return maxB;
    }

    public void updateBadges()
    {
        float badgeL = CurrentHero.FinishedSoloLevelAmount;
        float totalBadgeL = maxPossibleBadges();
        // Float division, so 5 of 8 fills 0.625, and the label shows "5/8" with no decimals.
        badgeProgressBar.fillAmount = badgeL / totalBadgeL;
        this.numBadgesText.text = string.Format("{0:F0}/{1:F0}", badgeL, totalBadgeL);
    }

    public void initSkinButton()
    {
        // The notice dot is updated even for borrowed heroes, whose skin button is then hidden.
        this.skinNoticeDot.setDot(true, this.CurrentHero.CostumeNoticeDots);
        if (CurrentHero.IsBorrowed)
        {
            skinButton.gameObject.SetActive(false);
            return;
        }
        else
        {
            skinButton.gameObject.SetActive(true);
        }
    }

    public void onPressSkinButton()
    {
        // The skin panel is shown before it is initialised with the hero.
        SingleInstance<UI_CanvasOverlay>.Instance.SkinPanel.showPanel();
        SingleInstance<UI_CanvasOverlay>.Instance.SkinPanel.init(this.CurrentHero);
    }

    public void turnTabsOff()
    {
        foreach (Transform child in tabGroup)
        {
            // Every direct child of tabGroup must carry an Image component.
            child.GetComponent<UnityEngine.UI.Image>().sprite = tabOff;
        }
    }

    public void setLevelNull(Transform levelDiamondGroup, GameObject godLevelIconObject)
    {
        // Hides both the god-level icon and every level diamond, for an empty slot.
        godLevelIconObject.SetActive(false);
        foreach (Transform child in levelDiamondGroup)
        {
            child.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Levels up to 5 are shown as diamonds: diamonds whose sibling index is below the level are in
    /// colour, the rest are grey. For example, level 3 with five diamonds colours indices 0 to 2.
    /// Level 0 leaves all grey. Above 5, the element-coloured god-level icon replaces the diamonds.
    /// </summary>
    public void setLevel(int level, Transform levelDiamondGroup, UISkillGodLevelIcon godLevelIcon, ElementType elem)
    {
        if (level <= 5)
        {
            levelDiamondGroup.gameObject.SetActive(true);
            godLevelIcon.gameObject.SetActive(false);
            foreach (Transform child in levelDiamondGroup)
            {
                child.gameObject.SetActive(true);
                if (child.GetSiblingIndex() < level)
                {
                    child.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
                }
                else
                {
                    child.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
                }
            }
        }
        else
        {
            levelDiamondGroup.gameObject.SetActive(false);
            godLevelIcon.gameObject.SetActive(true);
            godLevelIcon.Init(elem, level, true);
        }
    }

    public string getSkillName()
    {
        return string.Empty;
    }

    public string getBallName()
    {
        return string.Empty;
    }

    public string getPassiveName()
    {
        return string.Empty;
    }

    /// <summary>
    /// Serializable so each preview row's three texts can be assigned in the inspector.
    /// </summary>
    [System.Serializable]
    public class evolutionStat
    {
        public UnityEngine.UI.Text name;
        public UnityEngine.UI.Text startValue;
        public UnityEngine.UI.Text endValue;

        public void setValues(string _name, string _startValue, string _endValue)
        {
            name.text = _name;
            startValue.text = _startValue;
            endValue.text = _endValue;

        }

        public void setValues(string _name, int _startValue, int _endValue)
        {
            name.text = _name;
            startValue.text = _startValue.ToString();
            endValue.text = _endValue.ToString();
        }

        /// <summary>
        /// Floats are shown with one decimal, so 12.345 becomes "12.3".
        /// </summary>
        public void setValues(string _name, float _startValue, float _endValue)
        {
            name.text = _name;
            startValue.text = string.Format("{0:F1}", _startValue);
            endValue.text = string.Format("{0:F1}", _endValue);
        }
    }

    /// <summary>
    /// setPanel maps battleDeck and unknown values to setPanelInUse, hidden to setPanelToFind,
    /// recruited to setPanelRecruited and unlocked to setPanelUnlocked.
    /// </summary>
    public enum infoType { battleDeck, recruited, unlocked, hidden };
}
