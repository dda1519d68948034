/*
 * Shows the skill book: one button per skill, placed in four content panels by element, with an
 * owned/total level count per element for the active tab. On the first enable, a coroutine builds
 * every button a few per frame and records them in skillButtonInventoryList. After that, while
 * UI_SkillPanel.preloadInLoadingScreen is true, each tab switch recomputes the four counts and
 * only toggles those recorded buttons on or off. The tab methods call loadSkillType, which picks
 * the skill list for the tab and hands it to the loadList coroutine. Hiding the panel refreshes
 * notice dots, stops running coroutines and sends changed "new" flags once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;

public class UI_SkillInventory : UI_Panel
{
    /// <summary>
    /// inlineLevelDiamond is the prefix put before each element's count text: with counts 3 and 10
    /// the label reads this string followed by "3/10".
    /// </summary>
    [Header("Num Texts")]
    public string inlineLevelDiamond;
    public TextMeshProUGUI fireAmount, waterAmount, electricAmount, natureAmount;

    [Header("Tabs")]
    public Sprite TabOn;
    public Sprite TabOff;
    public Image Tab_BallMod, Tab_Skill, Tab_Passive, Tab_All;

    [Header("LowerPanel")]
    public Transform fireContentPanel;
    public Transform waterContentPanel;
    public Transform electricContentPanel;
    public Transform natureContentPanel;
    public GameObject skillButtonPrefab;

    /// <summary>
    /// Set false while a list coroutine is changing buttons and true once it finishes; exposed
    /// read-only through IsLoaded.
    /// </summary>
    private bool isLoaded = false;
    public  bool IsLoaded { get { return isLoaded; } }

    /// <summary>
    /// isPreloaded stays false until preload has built every button, and OnEnable starts a new
    /// preload while it is false, so a preload cut short by hidePanel runs again on the next
    /// enable.
    /// </summary>
    [Header("Other")]
    public bool isPreloaded = false;
    /// <summary>
    /// Holds every button created by preload, in name order; loadList toggles these, and preload
    /// destroys and clears them before rebuilding.
    /// </summary>
    private List<UI_SkillButton_Inventory> skillButtonInventoryList = new List<UI_SkillButton_Inventory>();

    /// <summary>
    /// Per-element tally for one tab: the player's current levels in owned skills over the sum of
    /// maximum levels of all matching skills.
    /// </summary>
    public class skillCount
    {
        public ElementType myElementType;
        public int myOwnedCount;
        public int myTotalCount;

        public skillCount (ElementType ele)
        {
            myElementType = ele;
            myOwnedCount = 0;
            myTotalCount = 0;
        }

        public void reset()
        {
            myOwnedCount = 0;
            myTotalCount = 0;
        }

        /// <summary>
        /// Starts from zero on each call, so repeated tab switches do not accumulate. Example: two
        /// Fire ball modifiers with MaxLevel 5 each, one owned at level 3, on the ballmod tab give
        /// owned 3 and total 10.
        /// </summary>
        public void calculate(List<SkillMetaData> smdList, UI_SkillPanel.skillType st)
        {
            reset();

            foreach (SkillMetaData smd in smdList)
            {
                if(myElementType == smd.Element && compareSkillTypeGenre(st , smd.SkillGenre))
                {
                    myTotalCount += smd.MaxLevel;
                    if(doesOwnSkill(smd.ID))
                    {
                        // Only owned skills add their level; unowned ones still count toward the
                        // total through MaxLevel above.
                        myOwnedCount += Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillLevel(smd);
                    }
                }
            }
        }

        public bool doesOwnSkill(string id)
        {
            // A skill counts as owned when the save's ownedSkills list has an entry with the same
            // id.
            return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.skillData.ownedSkills.FindIndex(smdpd => smdpd.id == id) >= 0;
        }

        /// <summary>
        /// Maps a tab to the genre it shows: all matches every genre, ballmod matches ballModifier,
        /// skill matches ultimate, and both passive tabs match passive.
        /// </summary>
        public bool compareSkillTypeGenre(UI_SkillPanel.skillType st, SkillMetaData.Genre genre)
        {
            if(st == UI_SkillPanel.skillType.all)
            {
                return true;
            }
            if(st == UI_SkillPanel.skillType.ballmod && genre == SkillMetaData.Genre.ballModifier)
            {
                return true;
            }
            if(st == UI_SkillPanel.skillType.skill && genre == SkillMetaData.Genre.ultimate)
            {
                return true;
            }
            if ((st == UI_SkillPanel.skillType.passiveI || st == UI_SkillPanel.skillType.passiveII) && genre == SkillMetaData.Genre.passive)
            {
                return true;
            }

            return false;
        }

        public string getString()
        {
            // Produces "owned/total", e.g. "3/10".
            return string.Format("{0}/{1}", myOwnedCount, myTotalCount);

        }
    }

    private void OnEnable()
    {
        // Buttons are built only until a preload completes; later enables reuse them.
        if (!isPreloaded)
        {
            beginPreload();
        }
    }

    /// <summary>
    /// The counts come from the full skill pool filtered by tab, independent of which buttons end
    /// up visible.
    /// </summary>
    public void setAmounts(UI_SkillPanel.skillType st)
    {
        List<SkillMetaData> smdList = Singleton<SkillPool>.Instance.GetAllSkills();

        fireCount.calculate(smdList, st);
        waterCount.calculate(smdList, st);
        electricCount.calculate(smdList, st);
        natureCount.calculate(smdList, st);

        fireAmount.text = string.Format("{0}{1}", inlineLevelDiamond, fireCount.getString());
        waterAmount.text = string.Format("{0}{1}", inlineLevelDiamond, waterCount.getString());
        electricAmount.text = string.Format("{0}{1}", inlineLevelDiamond, electricCount.getString());
        natureAmount.text = string.Format("{0}{1}", inlineLevelDiamond, natureCount.getString());
    }

    /// <summary>
    /// One reusable tally per element; setAmounts recalculates each in place.
    /// </summary>
    skillCount fireCount = new skillCount(ElementType.Fire), waterCount = new skillCount(ElementType.Water), electricCount = new skillCount(ElementType.Electricity), natureCount = new skillCount(ElementType.Nature);

    public void loadSkillType(UI_SkillPanel.skillType st)
    {
        setAmounts(st);
        // Rebuilding from scratch happens only when preloading is off: every child except the one
        // at sibling index 0 is destroyed in each panel. Destroy takes effect at end of frame, so
        // removing while iterating the transform is fine.
        if (!UI_SkillPanel.preloadInLoadingScreen) {
            // Clean up all children, then load.
            foreach (Transform child in fireContentPanel)
            {
                if (child.GetSiblingIndex() != 0)
                {
                    Destroy(child.gameObject);
                }
            }
            foreach (Transform child in waterContentPanel)
            {
                if (child.GetSiblingIndex() != 0)
                {
                    Destroy(child.gameObject);
                }
            }
            foreach (Transform child in electricContentPanel)
            {
                if (child.GetSiblingIndex() != 0)
                {
                    Destroy(child.gameObject);
                }
            }

            foreach (Transform child in natureContentPanel)
            {
                if (child.GetSiblingIndex() != 0)
                {
                    Destroy(child.gameObject);
                }
            }
        }
        // Get All Skills
        List<SkillMetaData> skillList = new List<SkillMetaData>();
        // The passive genre is chosen for both passiveI and passiveII; any other value, including
        // all, takes the whole pool.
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

        // hidePanel's StopAllCoroutines can end this part way, leaving IsLoaded false.
        StartCoroutine(loadList(skillList));
    }

    IEnumerator loadList(List<SkillMetaData> skillList)
    {
        // A recorded button stays visible only if its skill is in the tab's list; ball modifiers
        // and ultimates are also hidden when IsAvailable is false, while passives are shown
        // regardless.
        if (UI_SkillPanel.preloadInLoadingScreen) {
            // if preloaded, just change active state
            isLoaded = false;
            foreach (UI_SkillButton_Inventory usi in skillButtonInventoryList) {
                if (skillList.FindIndex(smd => smd.ID == usi.MyData.ID) < 0) {
                    usi.gameObject.SetActive(false);
                }
                else {
                    usi.gameObject.SetActive(true);
                    // Each shown button is set again with its own skill on every tab switch, not
                    // only at preload.
                    usi.setSkill(usi.getSkillMD());
                    if (usi.MyData.SkillGenre == SkillMetaData.Genre.ballModifier || usi.MyData.SkillGenre == SkillMetaData.Genre.ultimate) {
                        if (!usi.MyData.IsAvailable()) {
                            usi.gameObject.SetActive(false);
                        }
                    }
                }
            }
            isLoaded = true;
            // Waits one frame after the active states change, then forces a layout rebuild of
            // fireContentPanel's parent so positions account for the hidden and shown buttons at
            // once.
            yield return null;

            // rebuild layout
            LayoutRebuilder.ForceRebuildLayoutImmediate(fireContentPanel.parent.GetComponent<RectTransform>());

        } else {
            // if not preloaded, create skillPanel
            IOrderedEnumerable<SkillMetaData> newSkillList = sortAlphabetically(skillList);

            // Fallback path: creates one button per frame in name order, skipping unavailable ball
            // modifiers and ultimates.
            isLoaded = false;
            foreach (SkillMetaData smd in newSkillList)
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
                // Placed in the panel for the skill's element; see getContentPanelForElement.
                skillButton.transform.SetParent(getContentPanelForElement(smd.Element));
                skillButton.transform.localScale = Vector3.one;
                skillButton.GetComponent<UI_SkillButton_Inventory>().setSkill(smd);
                yield return null;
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
        // Waits two frames before building anything.
        yield return null;
        yield return null;
        // Yields one frame after every blockSize buttons: with 10 skills it pauses after the 3rd,
        // 6th and 9th, then adds the 10th without another pause.
        int blockSize = 3;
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
        GameObject template = Instantiate(skillButtonPrefab, fireContentPanel);
        // Clones come from the scene template rather than the prefab. Every skill in the pool gets
        // a button here, unfiltered; loadList decides visibility later.
        foreach (SkillMetaData smd in newSkillList)
        {
            currentBlockCount++;
            GameObject skillButton = Instantiate(template, getContentPanelForElement(smd.Element));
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

        // The template, parented under fireContentPanel, only serves as the clone source and is
        // removed once all buttons exist.
        Destroy(template);
        isPreloaded = true;
    }

    Transform getContentPanelForElement(ElementType element)
    {
        // Fire, Water and Electricity have their own panels; any other element lands in
        // natureContentPanel.
        if(element == ElementType.Fire)
        {
            return fireContentPanel;
        }

        if (element == ElementType.Water)
        {
            return waterContentPanel;
        }

        if (element == ElementType.Electricity)
        {
            return electricContentPanel;
        }

        return natureContentPanel;
    }

    public IOrderedEnumerable<SkillMetaData> sortAlphabetically(List<SkillMetaData> smdList)
    {
        // Ascending by DisplayName; OrderBy is deferred, so the list is read when the result is
        // enumerated.
        return smdList.OrderBy(smd => smd.DisplayName);
    }

    public IOrderedEnumerable<SkillMetaData> sortRarity(List<SkillMetaData> smdList)
    {
        return smdList.OrderBy(smd => smd.SkillRarity);
    }
    public IOrderedEnumerable<SkillMetaData> sortElement(List<SkillMetaData> smdList)
    {
        // Orders by element first, then by DisplayName within each element.
        return smdList.OrderBy(smd => smd.Element).ThenBy(smd => smd.DisplayName);
    }

    // Skill Panel
    public void setPanelBallMod()
    {
        // Each tab method clears all four tab sprites before lighting its own and loading its
        // list.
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
        // The passive tab passes passiveI; passiveII would select the same skills.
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

    public void showPanel()
    {
        // reset the heroSkillCard startingTag
        SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero = null;
        // default back to ballMod tab
        setPanelBallMod();
        // The ball modifier tab, with its counts and button visibility, is loaded before
        // base.showPanel runs.
        base.showPanel();
    }

    public void hidePanel()
    {
        // Refreshes the skill book's notice dot and the hero dots before hiding.
        SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.skillBookButton.updateNoticeDot();
        SingleInstance<MapCanvas>.Instance.UIArkPanel.recountHeroDots();
        base.hidePanel();
        // Stops any preload or list coroutine still running.
        StopAllCoroutines();
        // Sends the "new" flag changes through PlayFabManager once and clears the flag, so a later
        // hide sends only if something changed again.
        if (SkillMetaData.ProgressData.IsNewChanged)
        {
            Singleton<PlayFabManager>.Instance.UpdateSkillIsNew();
            SkillMetaData.ProgressData.IsNewChanged = false;
        }
    }

}
