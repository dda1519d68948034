/*
 * Shows one skill at a selected level and lets the player equip it on the current hero of the
 * skill panel. loadSkill sets the texts, icon, element badge, page dots and buttons from the skill
 * and level, and lists the heroes that can use it. The left and right buttons move through levels
 * with wrap-around and reload. The equip handlers pick a slot from the skill's genre, pass a level
 * clamped to 1 to 5, then raise OnSkillChanged and close the panel. The dot images are cached in
 * OnEnable, which setDotImages relies on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ZombieRollerz;

public class UI_SkillInfoPanel : MonoBehaviour
{
    /// <summary>
    /// Raised by skillChange after any equip or unequip-all action.
    /// </summary>
    public delegate void UI_SkillChanged();
    public static event UI_SkillChanged OnSkillChanged;

    public TextMeshProUGUI titleText;

    public Text skillName;
    public Text skillDescription;
    public TextMeshProUGUI levelText;
    public Image bgImage;
    /// <summary>
    /// Zero-based index of the shown level; loadSkill sets it to level minus one.
    /// </summary>
    private int currentIndex;
    public Image skillIcon;
    private SkillMetaData mySkillMetaData;

    [Header("Buttons")]
    public GameObject equipButton;
    public GameObject passiveIButton;
    public GameObject passiveIIButton;

    [Header("Equippable")]
    public Transform equippableGroup;
    public GameObject equippablePrefab;

    [Header("ElementObjects")]
    public Transform elementGroup;
    public GameObject fireElement;
    public GameObject waterElement;
    public GameObject electricElement;
    public GameObject natureElement;

    [Header("Dot Group")]
    public Transform dotParent;
    public Sprite unselectedSprite;
    public Sprite selectedSprite;
    private Image[] dotImageList;
    [Header("Other")]
    public GameObject background;
    public GameObject foreground;
    public Animator myAnimator;
    /// <summary>
    /// Clamps the equip level to 1 through 5: an index of 6 (level 7) still equips at level 5.
    /// </summary>
    int currentSkillLevel { get { return Mathf.Clamp(currentIndex + 1, 1, 5); } }


    private void OnEnable()
    {
        // Passing true also collects dots that are currently inactive, so setDotImages can show
        // dots that were hidden earlier.
        dotImageList = dotParent.GetComponentsInChildren<Image>(true);
    }

    /// <summary>
    /// Active skills go to the active slot and ultimate skills to the ultimate slot; for any other
    /// genre the press does nothing and the panel stays open.
    /// </summary>
    public void OnPressEquip()
    {

        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.active)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, HeroTemplateData.Slot.active, currentSkillLevel);
            skillChange();
        }
        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.ultimate)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, HeroTemplateData.Slot.ultimate, currentSkillLevel);
            skillChange();
        }
    }

    /// <summary>
    /// Passive skills only, into the first passive slot; OnPressPassiveII does the same for the
    /// second.
    /// </summary>
    public void OnPressPassiveI()
    {

        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.passive)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, HeroTemplateData.Slot.passive_1, currentSkillLevel);
            skillChange();
        }
    }

    public void OnPressPassiveII()
    {

        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.passive)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, HeroTemplateData.Slot.passive_2, currentSkillLevel);
            skillChange();
        }
    }

    /// <summary>
    /// Calls UnequipSkill for each of the current hero's skills, then fires a single change
    /// notification.
    /// </summary>
    public void UnequipAll()
    {
        foreach (HeroSkilData h in SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.Skills)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.UnequipSkill(h);
        }
        skillChange();
    }

    /// <summary>
    /// Listeners are told before the panel hides, so they refresh with the change already applied.
    /// </summary>
    public void skillChange()
    {
        if (OnSkillChanged != null)
        {
            OnSkillChanged();
        }

        hidePanel();
    }

    public void clearEquippables()
    {
        foreach (Transform t in equippableGroup)
        {
            Destroy(t.gameObject);
        }
    }

    public void addEquippable(Hero h)
    {
        GameObject clone = Instantiate(equippablePrefab);
        clone.transform.SetParent(equippableGroup);
        clone.transform.localScale = Vector3.one;
        clone.GetComponent<Image>().sprite = h.DialogIcon;
    }

    /// <summary>
    /// Passive skills get two slot buttons; every other genre gets the single equip button.
    /// </summary>
    public void setButtons(SkillMetaData smd)
    {
        if (smd.SkillGenre == SkillMetaData.Genre.passive)
        {
            equipButton.SetActive(false);
            passiveIButton.SetActive(true);
            passiveIIButton.SetActive(true);
        }
        else
        {
            equipButton.SetActive(true);
            passiveIButton.SetActive(false);
            passiveIIButton.SetActive(false);  
        }
    }
  

    /// <summary>
    /// Rebuilds every part of the panel for the given level. It is used both for first display and
    /// by the level arrows, so it must fully reset the dots, element badge, buttons and hero list
    /// each time.
    /// </summary>
    public void loadSkill(SkillMetaData smd, int level)
    {
        titleText.text = smd.DisplayName;
        skillName.text = string.Format("Lvl {0} {1}", level, smd.DisplayName);
        levelText.text = level.ToString();
        skillDescription.text = smd.Description(level);
        currentIndex = level - 1;
        bgImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(smd.Element);
        skillIcon.sprite = smd.Icon;
        mySkillMetaData = smd;
        setDotImages();
        setElement(smd.Element);
        setButtons(smd);
        clearEquippables();

        // Lists each owned hero that the skill allows, leaving out borrowed heroes.
        foreach (Hero h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
        {
            if (smd.IsValidForHero(h))
            {
                if (h.IsBorrowed == false)
                {
                    addEquippable(h);
                }
            }
        }
    }

    public void showPanel()
    {
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI,
            SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_windowOpen), false);
        myAnimator.Play("Panel_Focus", -1, 0);
        background.SetActive(true);
        foreground.SetActive(true);
    }

    public void hidePanel()
    {
        background.SetActive(false);
        foreground.SetActive(false);
    }

    /// <summary>
    /// Wraps from the first level to the last: with MaxLevel 5, pressing left at index 0 moves to
    /// index 4.
    /// </summary>
    public void onPressLeftButton()
    {
        if (currentIndex == 0)
        {
            currentIndex = mySkillMetaData.MaxLevel - 1;
        }
        else
        {
            currentIndex--;
        }

        loadSkill(mySkillMetaData, currentIndex + 1);

    }

    /// <summary>
    /// Wraps from the last level back to the first: with MaxLevel 5, pressing right at index 4
    /// returns to index 0.
    /// </summary>
    public void onPressRightButton()
    {
        if (currentIndex == mySkillMetaData.MaxLevel - 1)
        {
            currentIndex = 0;
        }
        else
        {
            currentIndex++;
        }
        loadSkill(mySkillMetaData, currentIndex + 1);

    }

    /// <summary>
    /// Shows only as many dots as the skill has levels, in cached order, and marks the dot at
    /// currentIndex as selected.
    /// </summary>
    public void setDotImages()
    {
        int i = 0;
        foreach (Image t in dotImageList)
        {

            if (i < mySkillMetaData.MaxLevel)
            {
                t.gameObject.SetActive(true);
                if (i == currentIndex)
                {
                    t.sprite = selectedSprite;
                }
                else
                {
                    t.sprite = unselectedSprite;
                }
            }
            else
            {
                t.gameObject.SetActive(false);
            }

            i++;

        }
    }

    /// <summary>
    /// Hides every child of the element group first, so only the matching badge shows. An element
    /// other than these four leaves all badges hidden.
    /// </summary>
    public void setElement(ElementType eType)
    {

        foreach (Transform t in elementGroup)
        {
            t.gameObject.SetActive(false);
        }

        if (eType == ElementType.Fire)
        {
            fireElement.SetActive(true);
        }
        if (eType == ElementType.Water)
        {
            waterElement.SetActive(true);
        }
        if (eType == ElementType.Electricity)
        {
            electricElement.SetActive(true);
        }
        if (eType == ElementType.Nature)
        {
            natureElement.SetActive(true);
        }
    }
}
