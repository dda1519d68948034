/*
 * A list entry that shows one talent's icon and name for a hero and relays presses. Init must run
 * first, because PressButton and the panel callbacks use the hero and talent it stores. Each
 * enabled item subscribes to the static OnHeroTalentItemPressed event, so a press notifies every
 * enabled item before the pressed one tries to select itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_HeroTalentItem : MonoBehaviour
{
    public delegate void UI_HeroTalentItemEvent(UI_HeroTalentItem talentItem);

    #region Cache
    [Header("Cache")]
    public Button button;

    public Image icon;
    public Text name;
    public Image mask;
    #endregion Cache

    public UI_HeroTalentItemEvent delegateOnHeroTalentItemSelected;
    public static event UI_HeroTalentItemEvent OnHeroTalentItemPressed;

    private Hero hero;
    private Talent talent;
    private bool isSelected = false;
    public Talent MyTalent { get { return talent; } }
    public bool IsSelected { get { return isSelected; } }

    void OnEnable()
    {
        // The event is static and shared by all instances, so removing the handler in OnDisable
        // keeps hidden or destroyed items from receiving presses.
        OnHeroTalentItemPressed += DeselectTalentItem;
    }

    void OnDisable()
    {
        OnHeroTalentItemPressed -= DeselectTalentItem;
    }

    public void Init(Hero _hero, Talent _talent)
    {
        hero = _hero;
        talent = _talent;

        icon.sprite = talent.GetIcon();
        name.text = talent.data.name;
    }

    public void PressButton()
    {
        if (OnHeroTalentItemPressed != null)
        {
            OnHeroTalentItemPressed(this);
        }

        // The tier gate lets selection go ahead only when the hero has reached the talent's tier:
        // prerequisiteTier 2 with hero.Tier 1 skips SelectItem, while hero.Tier 2 or 3 calls it.
        if (talent.data.prerequisiteTier <= hero.Tier)
        {
            SelectItem();
        }
    }

    public void SelectItem()
    {
    }

    public void OnTalentPanelChooseItem()
    {
        // This only acts on an item already flagged as selected. Outline must sit on this same
        // GameObject, or GetComponent returns null and the call throws.
        if (isSelected)
        {
            mask.enabled = false;
            GetComponent<Outline>().enabled = true;
            talent.Select(hero);
        }
    }

    public void OnTalentPanelResetItem()
    {
        // Resetting clears the flag before masking, so a later OnTalentPanelChooseItem does
        // nothing until the item is flagged again.
        isSelected = false;
        mask.enabled = true;
        GetComponent<Outline>().enabled = false;
        talent.Deselect(hero);
    }
    
    public void DeselectTalentItem(UI_HeroTalentItem item)
    {
    }
    public void DeselectItem()
    {
    }
}
