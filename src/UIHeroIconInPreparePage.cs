/*
 * Preparation-page hero icon that holds selected, in-sequence and locked states, plus a power-up
 * genre chosen from a dropdown. Awake fills the dropdown with one option per entry in the battle
 * controller's power-up list, so an option's index matches its list index when a choice is mapped
 * back to a genre. Clicking the button raises the static OnIconClicked event with this icon.
 * Selection is applied by OnSelect and OnDeselect, which tint or restore the child UIDisableColor
 * parts.
 */
#pragma warning disable CS0649
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Handles a single hero's UI icon. Every hero has an icon in the prepare scene.
/// </summary>
public class UIHeroIconInPreparePage : MonoBehaviour, IHasOwner<Character>, ISelectable
{
    public PowerUp.Genre powerupGenre = PowerUp.Genre.satellite;
    
    public Character owner;

    private Button button;
    public Image selectedIcon;

    public bool isSelected;
    public bool inSequence;
    public bool isLocked;
    
    private Color disableColor;
    private UIDisableColor[] uiDisableColor;

    public Dropdown powerupOptionDropdown;
    public static Action<UIHeroIconInPreparePage> OnIconClicked;

    private void Awake()
    {
        button = GetComponentInChildren<Button>();
        
        if(selectedIcon != null)
            selectedIcon.enabled = false;
        
        if(button != null)
            disableColor = button.colors.disabledColor;
        else
            disableColor = new Color(0.3f, 0.3f, 0.3f);

        uiDisableColor = GetComponentsInChildren<UIDisableColor>();

        PowerUp.Genre[] itemList = (PowerUp.Genre[])Enum.GetValues(typeof(PowerUp.Genre));

        List<Dropdown.OptionData> options = powerupOptionDropdown.options;
        // The options list is cleared and rebuilt in place, and its order must match powerupList
        // for OnPowerupOptionValueChanged to pick the right genre.
        options.Clear();

        foreach (PowerupMetaData data in SingleInstance<BattleController>.Instance.powerupManager.powerupList)
        {
            Dropdown.OptionData newData = new Dropdown.OptionData();
            newData.text = data.genre.ToString(); 
            options.Add(newData);
        }
        
        if (powerupOptionDropdown != null)
        {
            powerupOptionDropdown.onValueChanged.AddListener(x =>
            {
                OnPowerupOptionValueChanged(powerupOptionDropdown.value);
            });
        }
    }

    public void ShowPowerupDropdown(bool show)
    {
        if (powerupOptionDropdown != null) 
            powerupOptionDropdown.gameObject.SetActive(show);
    }

    private void OnPowerupOptionValueChanged(int id)
    {
        // The dropdown index is looked up in powerupList; for example, option 2 maps to
        // powerupList[2].genre.
        powerupGenre = SingleInstance<BattleController>.Instance.powerupManager.powerupList[id].genre;
    }

    public void SetOwner(Character _owner)
    {
        if (_owner != null)
        {
            owner = _owner;
            if (button != null)
                button.onClick.AddListener(delegate { OnPointerClick(); });
        }
    }

    public Character GetOwner()
    {
        return owner;
    }

    public void OnSelect()
    {
        // The isSelected guard makes a repeated OnSelect call do nothing; OnDeselect is guarded
        // the same way.
        if (!isSelected)
        {
            isSelected = true;

            if (selectedIcon != null)
                selectedIcon.enabled = true;

            if (button != null)
                button.interactable = false;

            for (int i = 0; i < uiDisableColor.Length; ++i)
            {
                uiDisableColor[i].Disable(disableColor);
            }
        }
    }

    public void OnDeselect()
    {
        if (isSelected)
        {
            isSelected = false;

            if (selectedIcon != null) 
                selectedIcon.enabled = false;

            if (button != null)
                button.interactable = true;

            for (int i = 0; i < uiDisableColor.Length; ++i)
            {
                uiDisableColor[i].Enable();
            }
        }
    }

    public void ToggleLock(bool doLock)
    {
        // isLocked is read by UIHeroSlot, which ignores clicks on locked icons.
        isLocked = doLock;
    }

    public virtual void OnPointerClick()
    {
        if (OnIconClicked != null)
        {
            OnIconClicked(this);
        }
    }

    public void SetGenre(PowerUp.Genre genre)
    {
        powerupGenre = genre;
    }
}
