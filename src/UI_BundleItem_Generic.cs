/*
 * Base bundle tile plus the bundle's main image, sized to twice the sprite's pixel pivot, which is
 * the full sprite size when the pivot is centered.
 */
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

public class UI_BundleItem_Generic : UI_BundleItem
{
    public Image bundleImage;

    public override void init(StoreItem sItem, UI_BundlePanel bundlePanel)
    {
        base.init(sItem, bundlePanel);

        var mainIcon = GlobalGameController.Instance.GetIcon(bundleMainImageString());
        if (mainIcon != null)
        {
            bundleImage.sprite = mainIcon;
            bundleImage.rectTransform.sizeDelta = new Vector2(mainIcon.pivot.x * 2f, mainIcon.pivot.y * 2f);
        }
    }
}
