/*
 * Spawns tooltip bubbles under this object and keeps each in a list, so destroyTooltip can remove
 * one at a time and closeAllTooltips can remove them all.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens the tooltip bubbles of a canvas and keeps them until they close.
/// </summary>
public class UI_TooltipController : MonoBehaviour
{
    public UI_DynamicTooltip tooltipPrefab;

    private List<GameObject> tooltips = new List<GameObject>();

    public UI_DynamicTooltip createTooltip(Transform anchor, string text)
    {
        UI_DynamicTooltip tooltip = Instantiate(tooltipPrefab, transform);
        tooltips.Add(tooltip.gameObject);
        tooltip.setBubble(anchor, text);
        tooltip.animateOpen();
        return tooltip;
    }

    public void destroyTooltip(GameObject tooltip)
    {
        tooltips.Remove(tooltip);
        Destroy(tooltip);
    }

    public void closeAllTooltips()
    {
        foreach (GameObject tooltip in tooltips)
        {
            Destroy(tooltip);
        }
        // The list is emptied only after the loop, because removing entries while the foreach runs
        // would throw.
        tooltips.Clear();
    }
}
