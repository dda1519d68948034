/*
 * Drives one skill slot in an inventory grid, showing a skill's icon, genre badge, element, level
 * diamonds or god-level icon, rarity frame, "new" dot and the hero that has it equipped. setSkill
 * is the main entry point: it stores the metadata and then calls the setter helpers in an order
 * that matters, because setRarity reads the level that setLevel caches. While the slot is enabled,
 * it listens to static events from the skill card and description panels. These events refresh the
 * equipped-hero badge, replay an equip animation when a card closes, and apply upgrades. Pressing
 * the slot clears the skill's novelty and opens the card panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_SkillButton_Inventory : MonoBehaviour
{
    [Header("Other")]
    public Image skillGenre;
    public Sprite passiveG;
    public Sprite ultimateG;
    public Sprite ballModG;
    public Image bgImage;
    public Image heroEquippedIcon;
    public Button skillButton;
    public Image elementIcon;
    public Sprite tier1Frame;
    public Sprite tier2Frame;
    public Sprite tier3Frame;
    public Sprite tier1GodFrame;
    public Sprite tier2GodFrame;
    public Sprite tier3GodFrame;
    public Sprite normalBG;
    public Sprite godBG;
    public Transform levelDiamondGroup;
    public UISkillGodLevelIcon godLevelIcon;
    public TextMeshProUGUI debugTextName;
    public UI_NoticeDot noticeDot;

    [Header("Skill Icon")]
    public Image frameIcon;
    public Image skillIcon;
    public Outline skillOutline;

    [Header("Elements")]
    public Sprite elementFire;
    public Sprite elementWater;
    public Sprite elementElectric;
    public Sprite elementNature;

    [Header("Objects")]
    public GameObject levelShieldObject;
    public GameObject heroEquippedObject;

    public bool isFromGachaRewardPanel = false;
    public bool hideEquippedHero = false;

    SkillMetaData myData;
    public SkillMetaData MyData { get { return myData; } }

    /// <summary>
    /// Cached by setLevel; setRarity reads it, so a level above 5 switches both the background and
    /// the frame set to the god variants.
    /// </summary>
    int myLevel = 0;

    public Animator myHeroEquippedAnimator;

    void OnEnable()
    {
        // Looked up from the badge object only when the animator was not assigned in the
        // Inspector.
        if (myHeroEquippedAnimator == null && heroEquippedObject != null)
        {
            myHeroEquippedAnimator = heroEquippedObject.GetComponent<Animator>();
        }

        // Subscribing here and removing in OnDisable keeps hidden or destroyed slots from being
        // called by these static events.
        UI_SkillCardPanel.OnSkillChanged += OnSkillChanged;
        UI_SkillCardPanel.OnSkillCardClosed += OnSkillCardClosed;
        UI_SkillDescriptionPanel.OnSkillUpgraded += updateLevel;

    }
    void OnDisable()
    {
        UI_SkillCardPanel.OnSkillChanged -= OnSkillChanged;
        UI_SkillCardPanel.OnSkillCardClosed -= OnSkillCardClosed;
        UI_SkillDescriptionPanel.OnSkillUpgraded -= updateLevel;
    }

    /// <summary>
    /// Hides the badge, waits 0.25 s, then re-evaluates it. Only the slot whose skill ID matches
    /// the closed card restarts UI_Smash from normalized time 0.
    /// </summary>
    public IEnumerator animateEquipped(string ID)
    {
        heroEquipped(myData, true);
        yield return new WaitForSeconds(0.25f);
        heroEquipped(myData);
        if (myData != null && ID == myData.ID && myHeroEquippedAnimator != null)
        {
            myHeroEquippedAnimator.Play("UI_Smash", -1, 0.0f);
        }
    }


    /// <summary>
    /// setRarity(0) picks tier1Frame or tier1GodFrame depending on the level cached by the previous
    /// setLevel call.
    /// </summary>
    public void setEmpty()
    {
        debugTextName.text = "Empty";
        skillIcon.enabled = false;
        levelDiamondGroup.gameObject.SetActive(false);
        setElement(ElementType.None);
        setRarity(0);
        skillButton.interactable = false;
    }

    public void setSkill(SkillMetaData smd)
    {
        if (smd != null)
        {
            skillButton.interactable = true;
            debugTextName.text = smd.DisplayName;
            skillIcon.sprite = smd.Icon;
            skillIcon.enabled = true;
            myData = smd;
            setGenre(smd.SkillGenre);
            // Gacha reward slots show the level carried on the metadata. Other slots ask the
            // current player for the owned level.
            if (isFromGachaRewardPanel)
            {
                setLevel(smd.Level);
            }
            else
            {
                setLevel(Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillLevel(smd));
            }
            // Called after setLevel so the frame reflects the new level, not the previous skill's.
            setRarity((int)smd.SkillRarity);
            setElement(smd.Element);
            // skillFound runs before heroEquipped because setSilhouette(false) turns the badge on
            // unconditionally, and heroEquipped then hides it when no hero has the skill.
            skillFound(smd);
            heroEquipped(smd);
            setNew(smd);
        }
        else
        {
            // With no skill, only the shield and badge are hidden; icon, frame and text keep
            // whatever they showed before.
            levelShieldObject.SetActive(false);
            heroEquippedObject.SetActive(false);
        }
    }

    /// <summary>
    /// Lighter variant that hides the genre badge and hero badge and clears the name. It leaves
    /// element, silhouette and novelty untouched.
    /// </summary>
    public void setSkillIconFrameOnly(SkillMetaData smd)
    {
        if (smd != null)
        {
            skillGenre.gameObject.SetActive(false);
            heroEquipped(smd, true);
            debugTextName.text = string.Empty;
            skillIcon.sprite = smd.Icon;
            skillIcon.enabled = true;
            myData = smd;
            if (isFromGachaRewardPanel)
            {
                setLevel(smd.Level);
            }
            else
            {
                setLevel(Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillLevel(smd));
            }
            setRarity((int)smd.SkillRarity);
        }
        else
        {
            levelShieldObject.SetActive(false);
            heroEquippedObject.SetActive(false);
        }
    }
    public void setNew(SkillMetaData smd)
    {
        if (noticeDot != null)
        {
            // The dot appears only for novel skills outside the gacha panel, and its label comes
            // from the text database.
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillNovelty(smd) && !isFromGachaRewardPanel)
            {
                noticeDot.gameObject.SetActive(true);
                noticeDot.numberText.text = Singleton<TextDatabase>.Instance.uielementData.newNotice;
            }
            else
            {
                noticeDot.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// A genre matching none of the three leaves the previous sprite in place. The badge is only
    /// activated here, never deactivated.
    /// </summary>
    public void setGenre(SkillMetaData.Genre genre)
    {
        if (genre == SkillMetaData.Genre.ballModifier)
        {
            skillGenre.sprite = ballModG;
        }
        if (genre == SkillMetaData.Genre.ultimate)
        {
            skillGenre.sprite = ultimateG;
        }
        if (genre == SkillMetaData.Genre.passive)
        {
            skillGenre.sprite = passiveG;
        }

        if (skillGenre.sprite != null)
        {
            skillGenre.gameObject.SetActive(true);
        }
    }
    public void setElement(ElementType element)
    {
        // Fire, Water, Electricity and Nature get icons; None or any other element hides the icon
        // and clears its sprite.
        elementIcon.enabled = true;
        if (element == ElementType.Fire)
        {
            elementIcon.sprite = elementFire;
        }
        else if (element == ElementType.Water)
        {
            elementIcon.sprite = elementWater;
        }
        else if (element == ElementType.Electricity)
        {
            elementIcon.sprite = elementElectric;
        }
        else if (element == ElementType.Nature)
        {
            elementIcon.sprite = elementNature;
        }
        else
        {
            elementIcon.enabled = false;
            elementIcon.sprite = null;
        }
    }
    public void setLevel(int level)
    {
        myLevel = level;
        // Levels up to 5 use the diamond row; for example, level 3 colours siblings 0, 1 and 2 and
        // greys 3 and 4. A level of -1 greys all five, and siblings at index 5 or higher are left
        // untouched.
        if (level <= 5)
        {
            godLevelIcon.gameObject.SetActive(false);
            levelDiamondGroup.gameObject.SetActive(true);
            bgImage.sprite = normalBG;
            foreach (Transform t in levelDiamondGroup)
            {
                if (t.GetSiblingIndex() < 5)
                {
                    t.gameObject.SetActive(true);
                    if (t.GetSiblingIndex() < level)
                    {
                        t.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
                    }
                    else
                    {
                        t.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
                    }
                }
            }
        }
        else
        {
            godLevelIcon.gameObject.SetActive(true);
            levelDiamondGroup.gameObject.SetActive(false);
            bgImage.sprite = godBG;
            // Reads MyData, so a level above 5 needs a skill assigned first.
            godLevelIcon.Init(MyData.Element, myLevel, false);

        }
    }
    /// <summary>
    /// Handler for the upgrade event; it ignores other IDs, writes the level onto the metadata
    /// object, then refreshes the level view and frame.
    /// </summary>
    public void updateLevel(string id, int level)
    {
        if (myData != null && myData.ID == id)
        {
            myData.Level = level;
            setLevel(myData.Level);
            setRarity((int)myData.SkillRarity);

        }
    }
    
    /// <summary>
    /// Rarity 0 or below maps to tier 1, 1 to tier 2, and 2 or above to tier 3. For example, rarity
    /// 2 with a cached level of 7 gives tier3GodFrame.
    /// </summary>
    public void setRarity(int rarityLevel)
    {
        if (myLevel <= 5)
        {
            if (rarityLevel <= 0)
            {
                frameIcon.sprite = tier1Frame;
            }
            else if (rarityLevel == 1)
            {
                frameIcon.sprite = tier2Frame;
            }
            else
            {
                frameIcon.sprite = tier3Frame;
            }
        }
        else
        {
            if (rarityLevel <= 0)
            {
                frameIcon.sprite = tier1GodFrame;
            }
            else if (rarityLevel == 1)
            {
                frameIcon.sprite = tier2GodFrame;
            }
            else
            {
                frameIcon.sprite = tier3GodFrame;
            }
        }
    }
    public void OnPressed()
    {
        // Uses myData without a null check, so the slot must have been given a skill before it can
        // be pressed.
        SingleInstance<UI_SkillCardPanel>.Instance.showPanel();
        if(isFromGachaRewardPanel)
        {
            SingleInstance<UI_SkillCardPanel>.Instance.loadSkill(myData, myData.Level, isFromGachaRewardPanel);
        }
        else
        {
            // Flags the progress data as changed and records the ID once, with Contains preventing
            // duplicates. It then clears the novelty so the following setNew hides the dot.
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillNovelty(myData))
            {
                SkillMetaData.ProgressData.IsNewChanged = true;

                if (!SkillMetaData.ProgressData.changedIDs.Contains(myData.ID))
                {
                    SkillMetaData.ProgressData.changedIDs.Add(myData.ID);
                }
                Singleton<GlobalGameController>.Instance.CurrentPlayer.SetSkillNovelty(myData, false);
            }
            setNew(myData);
            SingleInstance<UI_SkillCardPanel>.Instance.loadSkill(myData, Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillLevel(myData), isFromGachaRewardPanel);
        }
    }


    /// <summary>
    /// Re-evaluates the badge after equipment changes in the card panel.
    /// </summary>
    public void OnSkillChanged()
    {
        heroEquipped(myData);
    }
    public void OnSkillCardClosed(string skillCardSkillID)
    {
        StartCoroutine(animateEquipped(skillCardSkillID));
    }
    public void skillFound(SkillMetaData smd)
    {
        // The player reports -1 for a skill it does not own, which shows the silhouette.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillLevel(smd) == -1)
        {
            setSilhouette(true);
        }else
        {
            setSilhouette(false);
        }
    }
    public void heroEquipped(SkillMetaData smd,bool overrideHide = false)
    {
        // A hidden slot, a forced hide or a missing skill all just hide the badge.
        if (hideEquippedHero || overrideHide || smd == null)
        {
            heroEquippedObject.SetActive(false);
            return;
        }

        // Borrowed heroes are skipped. The first other hero listing this skill ID supplies the
        // badge icon, using an ordinal string comparison.
        foreach (var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
        {
            if (hero.IsBorrowed)
            {
                continue;
            }
            foreach (HeroSkilData skill in hero.Skills)
            {
                if (string.Equals(skill.id, smd.ID))
                {
                    heroEquippedIcon.sprite = hero.DialogIcon;
                    heroEquippedObject.SetActive(true);
                    return;
                }
            }
        }
        heroEquippedObject.SetActive(false);
    }
    public void setSilhouette(bool value)
    {
        if (value)
        {
            // An unowned skill shows only its outline, with the icon fully transparent, and its
            // button is disabled.
            skillIcon.color = new Color(1, 1, 1, 0);
            skillOutline.enabled = true;
            heroEquippedObject.SetActive(false);
            skillButton.interactable = false;
        }
        else
        {
            skillIcon.color = new Color(1, 1, 1, 1);
            skillOutline.enabled = false;
            heroEquippedObject.SetActive(true);
            skillButton.interactable = true;
        }
    }
    public SkillMetaData getSkillMD()
    {
        return myData;
    }
}
