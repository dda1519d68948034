/*
 * Bundle tile that, after the base setup, adds localized flavor text and the bundle's main image,
 * sized to twice the sprite's pixel pivot, which is the full sprite size when the pivot is
 * centered.
 */
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_BundleItem_Flavored : UI_BundleItem
{
    public TextMeshProUGUI flavorText;
    public Image bundleImage;

    public override void init(StoreItem sItem, UI_BundlePanel bundlePanel)
    {
        base.init(sItem, bundlePanel);
        flavorText.text = getValue(getKey("Flavor"));

        var mainIcon = GlobalGameController.Instance.GetIcon(bundleMainImageString());
        if (mainIcon != null)
        {
            bundleImage.sprite = mainIcon;
            bundleImage.rectTransform.sizeDelta = new Vector2(mainIcon.pivot.x * 2f, mainIcon.pivot.y * 2f);
        }
    }
}
