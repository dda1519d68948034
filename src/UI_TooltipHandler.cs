using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Opens a tooltip bubble with tooltipText over this element when it is pressed, while pressing is
/// allowed.
/// </summary>
public class UI_TooltipHandler : MonoBehaviour, IPointerClickHandler
{
    public string tooltipText;
    public bool canPress = true;
    public bool canTriggerByPress = true;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!canPress || !canTriggerByPress || string.IsNullOrEmpty(tooltipText))
        {
            return;
        }
        // The map canvas holds the tooltips while it exists; elsewhere the global canvas does.
        if (SingleInstance<MapCanvas>.Instance != null)
        {
            SingleInstance<MapCanvas>.Instance.TooltipController.createTooltip(transform, tooltipText);
        }
        else if (Singleton<UIGlobalCanvas>.Instance != null)
        {
            Singleton<UIGlobalCanvas>.Instance.tooltipController.createTooltip(transform, tooltipText);
        }
    }

    /// <summary>
    /// A hero's tooltip: the description in the item's custom data, or else the hero's name.
    /// </summary>
    public void setHeroTooltip(Dictionary<string, string> customData, int heroID)
    {
        string description;
        if (customData != null && customData.TryGetValue(Singleton<TextDatabase>.Instance.Key_ItemDescription, out description))
        {
            tooltipText = description;
        }
        else
        {
            tooltipText = Singleton<HeroPool>.Instance.GetHeroTemplate(heroID).Name;
        }
    }
}
