/*
 * Shows one hero's skills in two parts. The upper panel has four slot buttons for the equipped
 * ball modifier, skill and two passives. The lower list holds skill buttons, filtered by the
 * active tab and by whether each skill is valid for the hero. showPanel stores the hero and fills
 * the slots from its Skills entries; the showPanel* variants then pick a tab, which runs
 * loadSkillType and loadList over the buttons built once by the preload coroutine. While enabled,
 * the panel listens to UI_SkillCardPanel.OnSkillChanged to redraw the slots. Hiding clears the
 * hero, stops coroutines and sends changed "new" flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using System;
using UnityEngine.EventSystems;

public class UI_SkillPanel : UI_Panel
{
    /// <summary>
    /// Shared with UI_SkillInventory; passiveI and passiveII select the same skill list and differ
    /// only in the label setEmpty shows.
    /// </summary>
    public enum skillType {
        ballmod,
        skill,
        passiveI,
        passiveII,
        all
    }

    /// <summary>
    /// One equipped-skill slot, wired in the inspector; the panel holds four, one for each
    /// skillType except all.
    /// </summary>
    [Serializable]
    public class SkillPanel_SkillButton
    {
        public UI_SkillPanel.skillType mySkillType;
        public Image myBGImage;
        public Image mySkillImage;
        public TextMeshProUGUI myName;
        public Transform myLevelDiamonds;
        public UISpriteShine myShine;
        public UISpriteShine.Param myShineParam;

        public UISkillGodLevelIcon godLevelIcon;

        /// <summary>
        /// The skill last shown, compared against the next one to decide whether to shine, and read
        /// by OnPressed.
        /// </summary>
        SkillMetaData mySkillMetaData;

        /// <summary>
        /// The background takes the hero's element colour even for an empty slot; the level shown
        /// is the one the hero has equipped for that skill ID.
        /// </summary>
        public void setSkill(Hero CurrentHero, SkillMetaData newSkill)
        {

            myBGImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(CurrentHero.Element);
            if (newSkill != null)
            {
                mySkillImage.sprite = newSkill.Icon;
                myName.text = newSkill.DisplayName;
                setLevel(CurrentHero.GetrEquippedSkillLevel(newSkill.ID), newSkill.Element);
                // Shines only when a previous skill was shown, its ID differs and the icon is
                // active, so the first fill and setting the same skill again stay quiet.
                if (mySkillMetaData != null && mySkillMetaData.ID != newSkill.ID && mySkillImage.IsActive())
                {
                    shine();
                }
                // Remembered for the next shine comparison and for OnPressed; an empty slot clears
                // it.
                mySkillMetaData = newSkill;
                setImageVisible(mySkillImage, true);
            }
            else
            {
                mySkillMetaData = null;
                setEmpty();
            }
        }

        /// <summary>
        /// Shows the slot type's label from TextDatabase in place of a name and hides the level and
        /// icon; a slot of type all keeps its previous name text.
        /// </summary>
        public void setEmpty()
        {
            if (mySkillType == UI_SkillPanel.skillType.ballmod)
            {
                myName.text = Singleton<TextDatabase>.Instance.uielementData.pinball;
            }
            if (mySkillType == UI_SkillPanel.skillType.skill)
            {
                myName.text = Singleton<TextDatabase>.Instance.uielementData.skill;
            }
            if (mySkillType == UI_SkillPanel.skillType.passiveI)
            {
                myName.text = Singleton<TextDatabase>.Instance.uielementData.passivei;
            }
            if (mySkillType == UI_SkillPanel.skillType.passiveII)
            {
                myName.text = Singleton<TextDatabase>.Instance.uielementData.passiveii;
            }
            setLevelNull();
            setImageVisible(mySkillImage, false);
        }

        /// <summary>
        /// Hides by making the image fully transparent instead of disabling it, so the Image stays
        /// active and setSkill's IsActive check still passes afterwards.
        /// </summary>
        void setImageVisible(Image theImage, bool visible)
        {
            if(visible)
            {
                theImage.color = new Color(1f, 1f, 1f, 1f);
            }
            else
            {
                theImage.color = new Color(0f, 0f, 0f, 0f);
            }
        }

        public void shine()
        {
            myShine.Shine(myShineParam);
        }

        /// <summary>
        /// Does nothing for an empty slot; otherwise opens the card panel first, then loads the
        /// skill into it at its Level.
        /// </summary>
        public void OnPressed()
        {
            if (mySkillMetaData == null)
            {
                return;
            }
            SingleInstance<UI_SkillCardPanel>.Instance.showPanel();
            SingleInstance<UI_SkillCardPanel>.Instance.loadSkill(mySkillMetaData, mySkillMetaData.Level, false, false);
        }

        /// <summary>
        /// Hides each diamond and the god level icon but leaves the myLevelDiamonds container
        /// itself active.
        /// </summary>
        public void setLevelNull()
        {
            foreach (Transform lD in myLevelDiamonds)
            {
                lD.gameObject.SetActive(false);
            }
            godLevelIcon.gameObject.SetActive(false);
        }

        /// <summary>
        /// Levels up to 5 use diamonds: each with a sibling index below level shows in colour and
        /// the rest in greyscale, so level 3 colours indices 0 to 2 and greys 3 onward. Above 5 the
        /// diamonds are hidden and the god level icon is initialised with the element and level.
        /// </summary>
        public void setLevel(int level, ElementType elem)
        {
            if (level <= 5) {
                myLevelDiamonds.gameObject.SetActive(true);
                godLevelIcon.gameObject.SetActive(false);
                foreach (Transform lD in myLevelDiamonds)
                {
                    // Reactivates each diamond, since setLevelNull may have hidden it.
                    lD.gameObject.SetActive(true);
                    // Black out those not required.
                    if (lD.GetSiblingIndex() < level)
                    {
                        lD.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
                    }
                    else
                    {
                        lD.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
                    }
                }
            }
            else {
                myLevelDiamonds.gameObject.SetActive(false);
                godLevelIcon.gameObject.SetActive(true);
                godLevelIcon.Init(elem, level, true);
            }
        }
    }

    [Header("UpperPanel")]
    public SkillPanel_SkillButton skill_BallMod;
    public SkillPanel_SkillButton skill_Skill;
    public SkillPanel_SkillButton skill_PassiveI;
    public SkillPanel_SkillButton skill_PassiveII;

    [Header("Tabs")]
    public Sprite TabOn;
    public Sprite TabOff;
    public Image Tab_BallMod, Tab_Skill, Tab_Passive, Tab_All;

    [Header("LowerPanel")]
    public Transform contentPanel;
    public GameObject skillButtonPrefab;

    public enum skillCardColor
    {
        allColor,
        topColor,
        allGray,
        topRarity
    }

    public skillCardColor cardColor;

    public void setCardColorAll()
    {
        cardColor = skillCardColor.allColor;
    }
    public void setCardColorTop()
    {
        cardColor = skillCardColor.topColor;
    }
    public void setCardColorNone()
    {
        cardColor = skillCardColor.allGray;
    }


    /// <summary>
    /// False while loadList is working through buttons, true after.
    /// </summary>
    private bool isLoaded = false;
    public  bool IsLoaded { get { return isLoaded; } }

    [Header("Other")]
    public bool isPreloaded = false;
    /// <summary>
    /// Buttons made by preload, all under contentPanel in name order; loadList toggles them.
    /// </summary>
    private List<UI_SkillButton_Inventory> skillButtonInventoryList = new List<UI_SkillButton_Inventory>();

    /// <summary>
    /// Fixed at true, so this panel and UI_SkillInventory both take the path that toggles preloaded
    /// buttons in loadList and skip destroying children in loadSkillType.
    /// </summary>
    public static bool preloadInLoadingScreen { get { return true; } }
    /// <summary>
    /// Hero whose slots and valid skills are shown; set by showPanel, cleared by hidePanel, and
    /// read by loadList and OnSkillChanged.
    /// </summary>
    public Hero CurrentHero;

    private void OnEnable()
    {
        // Subscribes on every enable and unsubscribes on disable, so one handler is attached while
        // the panel is active. A preload is started while isPreloaded is false, which includes one
        // cut short by hidePanel.
        UI_SkillCardPanel.OnSkillChanged += OnSkillChanged;
        if (!isPreloaded)
        {
            beginPreload();
        }
    }

    private void OnDisable()
    {
        UI_SkillCardPanel.OnSkillChanged -= OnSkillChanged;
    }

    public void loadSkillType(UI_SkillPanel.skillType st)
    {
        // The rebuild path clears every child of contentPanel, including the first.
        if (!preloadInLoadingScreen) {
            // Clean up all children, then load.
            foreach (Transform child in contentPanel)
            {
                Destroy(child.gameObject);
            }
        }
        // Get All Skills
        List<SkillMetaData> skillList = new List<SkillMetaData>();
        // Same tab-to-genre selection as UI_SkillInventory.loadSkillType.
        if (st == UI_SkillPanel.skillType.ballmod)
        {
            skillList = Singleton<SkillPool>.Instance.GetAllSkills(SkillMetaData.Genre.ballModifier);
        }
        else if (st == UI_SkillPanel.skillType.skill)
        {
            skillList = Singleton<SkillPool>.Instance.GetAllSkills(SkillMetaData.Genre.ultimate);
        }
        else if (st == UI_SkillPanel.skillType.passiveI || st == UI_SkillPanel.skillType.passiveII)
        {
            skillList = Singleton<SkillPool>.Instance.GetAllSkills(SkillMetaData.Genre.passive);
        }
        else
        {
            skillList = Singleton<SkillPool>.Instance.GetAllSkills();
        }

        StartCoroutine(loadList(skillList));
    }

    IEnumerator loadList(List<SkillMetaData> skillList)
    {
        // Unlike UI_SkillInventory, a button is also hidden when its skill is not valid for
        // CurrentHero, so the hero must be set before a tab loads. No layout rebuild is forced
        // here.
        if (preloadInLoadingScreen) {
            // if preloaded, just change active state
            isLoaded = false;
            foreach (UI_SkillButton_Inventory usi in skillButtonInventoryList) {
                if (skillList.FindIndex(smd => smd.ID == usi.MyData.ID) < 0 || !usi.MyData.IsValidForHero(CurrentHero)) {
                    usi.gameObject.SetActive(false);
                }
                else {
                    usi.gameObject.SetActive(true);
                    usi.setSkill(usi.getSkillMD());
                    if (usi.MyData.SkillGenre == SkillMetaData.Genre.ballModifier || usi.MyData.SkillGenre == SkillMetaData.Genre.ultimate) {
                        if (!usi.MyData.IsAvailable()) {
                            usi.gameObject.SetActive(false);
                        }
                    }
                }
            }
            isLoaded = true;
            yield return null;

        } else {
            // if not preloaded, create skillPanel
            IOrderedEnumerable<SkillMetaData> newSkillList = sortAlphabetically(skillList);

            isLoaded = false;
            foreach (SkillMetaData smd in newSkillList)
            {
                // Fallback path: creates one button per frame for skills valid for the hero,
                // skipping unavailable ball modifiers and ultimates.
                if(smd.IsValidForHero(CurrentHero))
                {
                    if (smd.SkillGenre == SkillMetaData.Genre.ballModifier || smd.SkillGenre == SkillMetaData.Genre.ultimate)
                    {
                        if (!smd.IsAvailable())
                        {
                            // skip this
                            continue;
                        }
                    }

                    GameObject skillButton = Instantiate(skillButtonPrefab);
                    skillButton.transform.SetParent(contentPanel);
                    skillButton.transform.localScale = Vector3.one;
                    skillButton.GetComponent<UI_SkillButton_Inventory>().setSkill(smd);
                    yield return null;
                }
            }
            isLoaded = true;
        }
    }

    public void beginPreload()
    {
        StartCoroutine(preload());
    }

    IEnumerator preload()
    {
        yield return null;
        yield return null;
        // Yields after every 2 buttons: with 7 skills it pauses after the 2nd, 4th and 6th.
        int blockSize = 2;
        int currentBlockCount = 0;

        isPreloaded = false;
        foreach (UI_SkillButton_Inventory oldUsi in skillButtonInventoryList)
        {
            Destroy(oldUsi.gameObject);
        }
        skillButtonInventoryList.Clear();
        List<SkillMetaData> skillList = Singleton<SkillPool>.Instance.GetAllSkills();
        IOrderedEnumerable<SkillMetaData> newSkillList = sortAlphabetically(skillList);

        // preload
        GameObject template = Instantiate(skillButtonPrefab, contentPanel);
        foreach (SkillMetaData smd in newSkillList)
        {
            currentBlockCount++;
            GameObject skillButton = Instantiate(template, contentPanel);
            skillButton.transform.localScale = Vector3.one;
            UI_SkillButton_Inventory usi = skillButton.GetComponent<UI_SkillButton_Inventory>();
            usi.setSkill(smd);
            skillButtonInventoryList.Add(usi);

            if (currentBlockCount >= blockSize)
            {
                currentBlockCount = 0;
                yield return null;
            }
        }

        // The template under contentPanel only served as the clone source and is removed once all
        // copies exist.
        Destroy(template);
        isPreloaded = true;
    }

    public IOrderedEnumerable<SkillMetaData> sortAlphabetically(List<SkillMetaData> smdList)
    {
        return smdList.OrderBy(smd => smd.DisplayName);
    }

    public IOrderedEnumerable<SkillMetaData> sortRarity(List<SkillMetaData> smdList)
    {
        return smdList.OrderBy(smd => smd.SkillRarity);
    }


    // Skill Panel
    public void setPanelBallMod()
    {
        setAllOff();
        Tab_BallMod.sprite = TabOn;
        loadSkillType(UI_SkillPanel.skillType.ballmod);
    }

    public void setPanelSkill()
    {
        setAllOff();
        Tab_Skill.sprite = TabOn;
        loadSkillType(UI_SkillPanel.skillType.skill);
    }

    public void setPanelPassive()
    {
        setAllOff();
        Tab_Passive.sprite = TabOn;
        loadSkillType(UI_SkillPanel.skillType.passiveI);
    }

    public void setPanelAll()
    {
        setAllOff();
        Tab_All.sprite = TabOn;
        loadSkillType(UI_SkillPanel.skillType.all);
    }

    public void setAllOff()
    {
        Tab_BallMod.sprite = TabOff;
        Tab_Skill.sprite = TabOff;
        Tab_Passive.sprite = TabOff;
        Tab_All.sprite = TabOff;
    }

    /// <summary>
    /// Sets the hero and slots first, then the tab, because loadList filters by CurrentHero.
    /// </summary>
    public void showPanelBallMod(Hero h)
    {
        showPanel(h);
        setPanelBallMod();
    }

    public void showPanelSkill(Hero h)
    {
        showPanel(h);
        setPanelSkill();
    }

    public void showPanelPassive(Hero h)
    {
        showPanel(h);
        setPanelPassive();
    }

    /// <summary>
    /// Redraws the four slots when the card panel reports a change and does nothing after hidePanel
    /// has cleared the hero. Skills index 0 is the ball modifier, 1 the skill, 2 and 3 the
    /// passives, so the hero needs at least four entries.
    /// </summary>
    public void OnSkillChanged()
    {
        if (CurrentHero != null) {
            skill_BallMod.setSkill(CurrentHero, Singleton<SkillPool>.Instance.GetSkill(CurrentHero.Skills[0].id));
            skill_Skill.setSkill(CurrentHero, Singleton<SkillPool>.Instance.GetSkill(CurrentHero.Skills[1].id));
            skill_PassiveI.setSkill(CurrentHero, Singleton<SkillPool>.Instance.GetSkill(CurrentHero.Skills[2].id));
            skill_PassiveII.setSkill(CurrentHero, Singleton<SkillPool>.Instance.GetSkill(CurrentHero.Skills[3].id));
        }
    }

    /// <summary>
    /// If GetSkill yields null for an entry, setSkill's null branch shows that slot as empty.
    /// </summary>
    public void showPanel(Hero h)
    {
        CurrentHero = h;
        skill_BallMod.setSkill(h, Singleton<SkillPool>.Instance.GetSkill(h.Skills[0].id));
        skill_Skill.setSkill(h, Singleton<SkillPool>.Instance.GetSkill(h.Skills[1].id));
        skill_PassiveI.setSkill(h, Singleton<SkillPool>.Instance.GetSkill(h.Skills[2].id));
        skill_PassiveII.setSkill(h, Singleton<SkillPool>.Instance.GetSkill(h.Skills[3].id));
        base.showPanel();
    }

    public void hidePanel()
    {
        // With the hero cleared, OnSkillChanged does nothing until the next showPanel.
        CurrentHero = null;
        base.hidePanel();
        // Stops any preload or list coroutine still running, then sends changed "new" flags once,
        // as the inventory does.
        StopAllCoroutines();
        if (SkillMetaData.ProgressData.IsNewChanged)
        {
            Singleton<PlayFabManager>.Instance.UpdateSkillIsNew();
            SkillMetaData.ProgressData.IsNewChanged = false;
        }
    }

}
