/*
 * One selectable dust option in a picker, showing the item's icon and a tooltip with its
 * description and owned amount. Init must run first, since every other method reads myDust. A
 * press marks the option chosen once and reports it to the overlay's dust panel, and OnPressOthers
 * clears the mark.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_KnowndustButton : MonoBehaviour
{
    public Image icon;
    public GameObject chosenFrame;
    public UI_TooltipHandler tooltip;
    private bool isChosen = false;
    private SuperDust myDust;

    public void Init(SuperDust myItem)
    {
        myDust = myItem;
        icon.sprite = myItem.GetIconSprite();
        tooltip.tooltipText = myDust.GetDescription + " " + string.Format(Singleton<TextDatabase>.Instance.uielementData.itemowned, Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(myDust.ItemId));
    }

    public void ResetTooltip()
    {
        tooltip.tooltipText = myDust.GetDescription + " " + string.Format(Singleton<TextDatabase>.Instance.uielementData.itemowned, Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(myDust.ItemId));
    }

    public void OnPress()
    {
        // Repeated presses while chosen do nothing, so the panel is told only once until
        // OnPressOthers resets the flag.
        if (!isChosen)
        {
            isChosen = true;
            chosenFrame.SetActive(true);
            SingleInstance<UI_CanvasOverlay>.Instance.unknowndustPanel.PressOption(this.gameObject, myDust);
        }
    }

    public void OnPressOthers()
    {
        isChosen = false;
        chosenFrame.SetActive(false);
    }
}
