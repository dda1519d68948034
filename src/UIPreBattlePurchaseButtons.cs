using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The button of one item that can be bought before a battle: its icon and price, the price red
/// when the player can't afford it; a click selects the item (if affordable) or deselects it.
/// </summary>
public class UIPreBattlePurchaseButtons : MonoBehaviour
{
    public static bool inPrebattlePurchaseTutorial;

    public Image itemImage;
    public Text priceText;
    public GameObject selectedMark;

    private PrebattleItem item;

    public PrebattleItem getItem
    {
        get { return item; }
    }

    public void setItem(PrebattleItem _item)
    {
        item = _item;
        itemImage.sprite = item.GetIconSprite();
        priceText.text = item.Price.ToString();
        updatePriceColor();
        selectedMark.SetActive(item.isSelected);
    }

    public void Click()
    {
        if (item.isSelected)
        {
            deselectPrebattleItem();
        }
        else if (item.IsAffordable)
        {
            item.isSelected = true;
            selectedMark.SetActive(true);
        }
    }

    public void deselectPrebattleItem()
    {
        if (item == null)
        {
            return;
        }
        item.isSelected = false;
        selectedMark.SetActive(false);
    }

    public void updatePriceColor()
    {
        priceText.text = item.Price.ToString();
        priceText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(Singleton<PlayFabManager>.Instance.CurrencyToCCode(item.Currency), item.Price);
    }
}
