/*
 * Detail popup for one bundle button. init copies the button's name, description, price and tiles
 * into its own content panel, and labels the purchase button, adding the remaining count for
 * bundles with a purchase limit that aren't passes. For bundles with bundleVersion above zero, it
 * checks the player's read-only claim record to decide whether the button offers a free gift.
 * purchase either buys through the button or sends the free-gift claim, whose success callback
 * re-reads the record and refreshes this panel, the button's notice dot and the shop dots. The
 * button must have finished init before it is passed here.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PlayFab.ClientModels;

public class UI_BundleInfoPanel : UI_Panel
{
    /// <summary>
    /// Same record key that UI_BundleButton.updateNoticeDot reads as a literal.
    /// </summary>
    public const string freeGiftClaimDataKey = "FreeBundleClaimData";

    [Header("Contents")]
    public Transform contentPanel;
    public GameObject bundleItemPrefab;
    public Sprite normalBG, heroBG;

    [Header("Item Description")]
    public TextMeshProUGUI itemName;
    public Text itemDescription;
    public Text duplicateDescription;

    [Header("Costs")]
    public TextMeshProUGUI itemPrice;
    public Button purchaseButton;
    public TextMeshProUGUI purchaseButtonText;
    public Sprite buttonImage_canPress;
    public Sprite buttonImage_cannotPress;
    public Material buttonMaterial_canPress;
    public Material buttonMaterial_cannotPress;

    private CatalogItem cItem;

    string itemID;
    string vCurrency, catalog, storeId;

    int expPrice;

    UI_BundleButton bundleButton;

    /// <summary>
    /// Reset on every check, and set only when the claim key is found in the record.
    /// </summary>
    bool didClaimFreeBundle;
    UI_BundleShop.BundleClaimData bundleClaimData;

    // If happened to claim before, disable purchase button
    // Otherwise, enable purchase button only after calling claim script
    public void init(CatalogItem _cItem, UI_BundleButton _bundleButton)
    {
        // The button's name, price and tiles are copied as they stand, so its init and SetPrices
        // should already have run.
        cItem = _cItem;
        bundleButton = _bundleButton;

        duplicateDescription.text = Singleton<TextDatabase>.Instance.uielementData.duplicateInfo_heroAndCostume;
        duplicateDescription.gameObject.SetActive(false);

        itemName.text = bundleButton.bundleNameText.text;

        itemDescription.text = bundleButton.getValue(bundleButton.getKey("Description"));
        // For passes the description gets two numbers: InstantAmount minus MONTHLYGEM, and
        // MONTHLYGEM. For example, 580 and 20 give 560 and 20.
        if (cItem.Tags.Contains("Pass"))
            itemDescription.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.bundle_getInstantlyAndDaily, bundleButton.InstantAmount - Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MONTHLYGEM, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MONTHLYGEM);
        itemPrice.text = bundleButton.bundlePriceText.text;

        showPanel();

        // clear existing bundle contents
        clearPanel();

        // copy bundle button contents so we won't make up the handling process again
        copyBundleButtonContents(bundleButton);

        // Re-enable our panel to refresh it manually
        contentPanel.gameObject.SetActive(false);
        // Turning the content panel off and on, then forcing a canvas update, rebuilds the layout
        // with the new tiles in this frame.
        contentPanel.gameObject.SetActive(true);

        // Explicitly refresh the canvas in accordance with our changes
        Canvas.ForceUpdateCanvases();

        // Show purchase limit if we have one
        if (bundleButton.PurchaseLimit > 0 && !bundleButton.IsPass)
        {
            // For example, a limit of 5 with 2 bought shows the purchase label, then a new line
            // with "3/5".
            purchaseButtonText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.purchase + "\n{0}/{1}", bundleButton.PurchaseLimit - bundleButton.PurchaseCount, bundleButton.PurchaseLimit);
        }
        else
        {
            purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.purchase;
        }

        // This may replace the label set above with the free-gift text.
        if (bundleButton.bundleVersion > 0)
        {
            updatePurchaseButtonAndCheckForFreeGift();
        }
    }

    /// <summary>
    /// Looks for the claim key in the raw record text. An unclaimed bundle, or no record at all,
    /// shows the free-gift label, and a claimed one keeps the label from init. The parsed record is
    /// only stored.
    /// </summary>
    public void updatePurchaseButtonAndCheckForFreeGift()
    {
        didClaimFreeBundle = false;

        // Check for DataRecord
        if (Singleton<PlayFabManager>.Instance.combinedPlayerInfo.UserReadOnlyData.TryGetValue(freeGiftClaimDataKey, out UserDataRecord data))
        {
            bundleClaimData = JsonUtility.FromJson<UI_BundleShop.BundleClaimData>(data.Value);

            string bVKey = string.Format("{0}_v{1}", cItem.ItemId, bundleButton.bundleVersion);

            if (data.Value.Contains(bVKey))
                didClaimFreeBundle = true;

            if (!didClaimFreeBundle)
                purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.freegift;
        }
        else
        {
            purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.freegift;
        }
    }

    public void purchase()
    {
        // Claimed bundles and version 0 go to the paid purchase, and any other version sends the
        // free-gift claim with its "<itemId>_v<version>" key.
        if (didClaimFreeBundle || bundleButton.bundleVersion == 0)
            bundleButton.purchaseBundle();
        else
        {
            // Validate our data
            Singleton<PlayFabManager>.Instance.claimFreeBundleGift(string.Format("{0}_v{1}", cItem.ItemId, bundleButton.bundleVersion), freeBundleGiftCallback);
        }
    }

    public void freeBundleGiftCallback(int code, string msg, string bundleID)
    {
        // Code 100 is success and refreshes the record, this panel, the button's dot and the shop
        // dots. Codes 101 and 102 are only logged, and other codes are ignored.
        if (code == 100)
        {
            // Update our claimData from playfab combinedPlayerInfo (should be updated after claim is called)
            if(Singleton<PlayFabManager>.Instance.combinedPlayerInfo.UserReadOnlyData.TryGetValue(freeGiftClaimDataKey, out UserDataRecord data))
            {
                bundleClaimData = JsonUtility.FromJson<UI_BundleShop.BundleClaimData>(data.Value);
            }

            updatePurchaseButtonAndCheckForFreeGift();
            bundleButton.updateNoticeDot();
            SingleInstance<MapCanvas>.Instance.UIArkPanel.recountShopDots();
            Debug.LogFormat("Successful Claim:{0}", msg);
        }

        if (code == 101)
        {
            Debug.LogErrorFormat("Cloudscript error:{0}", msg);
        }

        if (code == 102)
        {
            Debug.LogErrorFormat("Playfab Error:{0}", msg);
        }
    }

    /// <summary>
    /// Copies each tile of the button that has a UI_LootTemplate: its sprite, a "Name amount" label
    /// ("Name x1" when the amount text is empty) and its description as tooltip. Hero tiles get a
    /// hero tooltip built from this bundle's custom data.
    /// </summary>
    public void copyBundleButtonContents(UI_BundleButton bundleButton)
    {
        bool isHero = false, isCostume = false;
        int j = 0;
        foreach (Transform child in bundleButton.bundleItemPanel)
        {
            UI_LootTemplate uiLootTemplate = child.GetComponent<UI_LootTemplate>();

            if (uiLootTemplate != null)
            {
                GameObject k = GameObject.Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
                k.transform.SetParent(contentPanel);
                k.transform.localScale = Vector3.one;
                UI_LootTemplate copyLootTemplate = k.GetComponent<UI_LootTemplate>();
                copyLootTemplate.lootImage.sprite = uiLootTemplate.lootImage.sprite;

                if (uiLootTemplate.lootAmount.text != string.Empty)
                    copyLootTemplate.lootAmount.text = uiLootTemplate.Name + " " + uiLootTemplate.lootAmount.text;
                else
                    copyLootTemplate.lootAmount.text = uiLootTemplate.Name + " x1";

                copyLootTemplate.setToolTipText(uiLootTemplate.Description);

                if (uiLootTemplate.IsCostume)
                    isCostume = true;

                // turn on tooltip
                if (uiLootTemplate.IsHero)
                {
                    copyLootTemplate.gameObject.GetComponent<UI_TooltipHandler>().setHeroTooltip(PlayFabManager.deserializeString(cItem.CustomData), uiLootTemplate.heroID);
                    isHero = true;
                }

                // Hack: manually edit tooltip for specific items
                if (cItem.Tags.Contains("Pass"))
                {
                    // j counts only copied tiles. For passes, tiles 0 to 2 are taken to be the gem
                    // tile, the free-ad tile and the daily-gem tile, in the order the button adds
                    // them, and these lines replace their tooltips.
                    if (j == 0)
                        copyLootTemplate.setToolTipText(Singleton<TextDatabase>.Instance.uielementData.bundle_getInstantly);
                    if (j == 1)
                        copyLootTemplate.setToolTipText(Singleton<TextDatabase>.Instance.uielementData.bundle_freeAd);
                    if (j == 2)
                        copyLootTemplate.setToolTipText(Singleton<TextDatabase>.Instance.uielementData.bundle_getDailyFor30Days);
                }

                j++;
            }
        }

        // The duplicate note is shown only when a hero or costume was copied. Both give the
        // combined text, and with neither it stays hidden with the text set in init.
        if (isCostume || isHero)
            duplicateDescription.gameObject.SetActive(true);

        if (isCostume && isHero)
            duplicateDescription.text = Singleton<TextDatabase>.Instance.uielementData.duplicateInfo_heroAndCostume;
        else if (isCostume && !isHero)
            duplicateDescription.text = Singleton<TextDatabase>.Instance.uielementData.duplicateInfo_costume;
        else
        {
            if (isHero)
                duplicateDescription.text = Singleton<TextDatabase>.Instance.uielementData.duplicateInfo_hero;
        }
    }

    public void clearPanel()
    {
        foreach (Transform child in contentPanel)
            Destroy(child.gameObject);
    }

    public void setCanPurchase()
    {
        purchaseButton.interactable = true;
        purchaseButton.image.sprite = buttonImage_canPress;
        purchaseButtonText.fontMaterial = buttonMaterial_canPress;
        purchaseButtonText.color = Color.white;
        purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.purchase;
        // A price of 0 replaces the purchase label with the free label.
        if (expPrice == 0)
            purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.free;
    }

    public void setCannotPurchase()
    {
        purchaseButton.interactable = false;
        purchaseButton.image.sprite = buttonImage_cannotPress;
        purchaseButtonText.fontMaterial = buttonMaterial_cannotPress;
        purchaseButtonText.color = new Color(220f, 220f, 220f, 1f);
        purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.purchase;
    }
}
