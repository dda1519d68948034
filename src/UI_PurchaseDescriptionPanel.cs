/*
 * Shows a preview of a shop or gacha item and carries out its purchase. setItem fills the panel
 * for catalog items, which are bought through PlayFab with virtual currency or, for "RM", through
 * the real-money Purchaser. setNonCatalogItem fills it for gacha draws and plain currency spends.
 * updatePriceColor colors the price by what the player can afford, and that color then sets the
 * button states and decides whether onClickPurchase opens the quick-buy panel instead. Handlers
 * subscribed in OnEnable react to purchase results: they close the panel, record limited items as
 * bought and show the reward panel. itemID, vCurrency, expPrice and the gacha flags persist
 * between a setter and the click handlers, so one setter must run before any click.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using PlayFab.ClientModels;

using UnityEngine.Purchasing;
using PlayFab;
using TMPro;

public class UI_PurchaseDescriptionPanel : UI_Panel
{
    #region//////////////////////////////////////////////plumbing
    [Header("Item")]
    public Image itemImage;
    public TextMeshProUGUI itemName;
    public TextMeshProUGUI itemAmount;
    public Text itemDescription;
    [Header("Costs")]
    public Image itemCostImage;
    public Image item10CostImage;
    public TextMeshProUGUI itemPrice;
    public TextMeshProUGUI item10Price;
    public Button purchaseButton;
    public Button purchase10Button;
    public TextMeshProUGUI purchaseButtonText;
    public TextMeshProUGUI purchase10ButtonText;
    /// <summary>
    /// Holds the buy-ten button and its price; only a "precious" gacha item makes it visible.
    /// </summary>
    public GameObject purchase10Panel;
    public Sprite buttonImage_canPress;
    public Sprite buttonImage_cannotPress;
    public Material buttonMaterial_canPress;
    public Material buttonMaterial_cannotPress;
    [Header("Other")]
    public bool isSoldOut = false;
    public bool isLimited = false;
    /// <summary>
    /// ClickTierupTicket and ClickRarelegTicket toggle these flags, and the draw passes them to
    /// OpenGatcha. setNonCatalogItem clears both.
    /// </summary>
    private bool ticket_tierup_ison = false;
    private bool ticket_rareleg_ison = false;
    public GameObject tierupCheck;
    public GameObject rarelegCheck;
    public GameObject tierupButton;
    public GameObject rarelegButton;
    public TextMeshProUGUI tierupAmount;
    public TextMeshProUGUI rarelegAmount;
    /// <summary>
    /// True on the setItem path. False sends onClickPurchase to a gacha draw or a direct currency
    /// subtraction. hidePanel sets it back to true.
    /// </summary>
    private bool isCatalogItem = true;
    private bool isGachaItem = false;
    private bool gachaUseCurrency = true;
    private string gachaCode = string.Empty;
    public string gachaPurchaseMethod;
    private string itemID;
    private string vCurrency;
    private string catalog;
    private string storeId;
    /// <summary>
    /// These stay -1 until setNonCatalogItem sets them to 0, or for ultimate draws to the number of
    /// owned tickets capped at the draw count.
    /// </summary>
    public int rarityUpTicketsAvailable = -1;
    public int tierUpTicketsAvailable = -1;
    /// <summary>
    /// expPrice is the price checked and charged for the main button. originalPrice is the
    /// single-draw price that the buy-ten option multiplies by ten.
    /// </summary>
    private int expPrice;
    private int originalPrice;
    #region//////////////////////////////event
    /// <summary>
    /// hidePanel raises this on every close.
    /// </summary>
    public static event OnPanelClosed onPanelClosed;
    public delegate void OnPanelClosed();
    #endregion////////////////////////////////

    #endregion///////////////////////////////////////////////////
    public string CurrentVirtualCurrency { get { return vCurrency; } }
    /// <summary>
    /// A precious gacha reports the ten-draw cost, for example originalPrice 300 gives 3000. Every
    /// other item reports expPrice.
    /// </summary>
    public int CurrentExpectedPrice {
        get {
            return (isGachaItem && gachaCode.Equals("precious")) ? originalPrice * 10 : expPrice;
        }
    }
    public bool DidUseRareLegTicket { get { return ticket_rareleg_ison; } }
    public bool DidUseTierUpTicket { get { return ticket_tierup_ison; } }

    #region MonoBehaviour Functions
    /// <summary>
    /// The events are static, so the handlers are attached only while the panel is enabled. Any
    /// local currency change re-runs updatePriceColor.
    /// </summary>
    private void OnEnable()
    {
        PlayFabManager.onPurchaseItem += PlayFabManager_onPurchaseItem;
        PlayFabManager.onAddLocalCurrencyCallback += updatePriceColor;
        PlayFabManager.onSubtractLocalCurrencyCallback += updatePriceColor;
        Purchaser.onPurchaserCallback += onReceivedPurchaserCallback;
        Purchaser.onPurchaserFailCallback += Purchaser_onPurchaserFailCallback;
    }
    private void OnDisable()
    {
        // Clears the sold-out and limited flags, so the next item starts unflagged unless
        // setSpecialFlags is called again.
        setSpecialFlags(false, false);
        PlayFabManager.onPurchaseItem -= PlayFabManager_onPurchaseItem;
        PlayFabManager.onAddLocalCurrencyCallback -= updatePriceColor;
        PlayFabManager.onSubtractLocalCurrencyCallback -= updatePriceColor;
        Purchaser.onPurchaserCallback -= onReceivedPurchaserCallback;
        Purchaser.onPurchaserFailCallback -= Purchaser_onPurchaserFailCallback;
    }

    void onReceivedPurchaserFailCallback(Product product, PurchaseFailureReason failureReason)
    {
        Singleton<PlayFabManager>.Instance.hideLoadingPanel();
    }

    #endregion

    /// <summary>
    /// Call this before setItem, because setItem's checkLimited reads isLimited.
    /// </summary>
    public void setSpecialFlags(bool sold, bool limited)
    {
        isSoldOut = sold;
        isLimited = limited;
    }

    /// <summary>
    /// Set the item to preview before purchasing, this is called everytime item is selected
    /// </summary>
    /// <param name="itemId">item ID, correspond with playfab items</param>
    /// <param name="virtualCurrency">the virtual currency use to purchase this item. ie. gold, gem, ruby slipper, RM (Real Money)</param>
    /// <param name="expectedPrice">UI displayed price</param>
    /// <param name="catalogVersion">version of the item, defined in playfab</param>
    /// <param name="storeID">store catalog it belongs, defined in playfab</param>
    /// <param name="iitemImage">item image</param>
    /// <param name="iitemName">item name</param>
    /// <param name="iitemDescription">item description, explaining effects</param>
    /// <param name="iitemAmount">amount of the item</param>
    /// <param name="iitemPriceImage">the icon on the buy button</param>
    /// <param name="iitemPrice">the actual pice (may not equal to UI price)</param>
    public void setItem(string itemId, string virtualCurrency, int expectedPrice, string catalogVersion, string storeID, Sprite iitemImage, string iitemName, string iitemDescription, int iitemAmount, Sprite iitemPriceImage, int iitemPrice, bool isPureCurrency)
    {
        // The panel is reused, so state left over from an earlier gacha selection is reset here.
        isGachaItem = false;
        isCatalogItem = true;
        itemID = itemId;
        vCurrency = virtualCurrency;
        catalog = catalogVersion;
        storeId = storeID;
        expPrice = expectedPrice;
        itemImage.sprite = iitemImage;
        itemImage.rectTransform.sizeDelta = new Vector2(256, 256);
        itemName.text = iitemName;
        itemDescription.text = iitemDescription;
        purchase10Panel.SetActive(false);
        // Pure currency shows no amount. A zero or negative amount shows as one, so 0 gives "x1".
        if (isPureCurrency)
        {
            itemAmount.text = string.Empty;
        }
        else
        {
            if (iitemAmount > 0)
                itemAmount.text = String.Format("x{0}", iitemAmount);
            else
                itemAmount.text = String.Format("x{0}", 1);
        }

        // Real money prefers the store's localized price string. Without a store product, expPrice
        // is read as cents, so 499 gives "$4.99". The cost icon is made transparent because no
        // currency icon applies.
        if (vCurrency == "RM")
        {
            Product product = null;
            if (Purchaser.storeController != null)
                product = Purchaser.storeController.products.WithID(itemId);
            if (product != null)
                itemPrice.text = product.metadata.localizedPriceString;
            else
                itemPrice.text = String.Format("${0}", (expPrice / 100.0f).ToString());
            itemCostImage.color = new Color(0, 0, 0, 0);
        }
        else
        {
            // The shown price comes from iitemPrice, while affordability and the charge use
            // expPrice.
            itemPrice.text = iitemPrice.ToString();
            itemCostImage.color = new Color(1, 1, 1, 1);
            itemCostImage.sprite = iitemPriceImage;
        }
        // Coloring runs before checkLimited so that a sold-out state overrides the enabled button
        // that updatePriceColor may set.
        updatePriceColor();
        checkLimited();

        // If the Purchaser must re-initialize, the button stays disabled until InitPurchaser
        // answers. Failure closes the panel; success re-applies coloring and the limit check.
        if (vCurrency == "RM" && Singleton<Purchaser>.Instance.NeedReinitialize)
        {
            setCannotPurchase();
            Singleton<Purchaser>.Instance.InitPurchaser((success) =>
            {
                if (!success)
                {
                    hidePanel();
                }
                else
                {
                    updatePriceColor();
                    checkLimited();
                }
            });
        }

        // Catalog items never offer the gacha ticket buttons.
        tierupButton.SetActive(false);
        rarelegButton.SetActive(false);
    }
    /// <summary>
    /// Set the item to preview before purchasing, this is called everytime item is selected
    /// </summary>
    /// <param name="virtualCurrency">the virtual currency use to purchase this item. ie. gold, gem, ruby slipper, RM (Real Money)</param>
    /// <param name="expectedPrice">UI displayed price</param>
    /// <param name="iitemImage">item image</param>
    /// <param name="iitemName">item name</param>
    /// <param name="iitemDescription">item description, explaining effects</param>
    /// <param name="iitemAmount">amount of the item</param>
    /// <param name="iitemPriceImage">the icon on the buy button</param>
    /// <param name="iitemPrice">the actual pice (may not equal to UI price)</param>
    /// <param name="gachaItem">set to true if this item is a gacha, also set useGachaCurrency and gachaT</param>
    /// <param name="useGachaCurrency">set to false if player need to use item (ie, normal gacha ticket) to draw</param>
    /// <param name="gachaT">must match gatcha type when loading items</param>
    public void setNonCatalogItem(string virtualCurrency, int expectedPrice, Sprite iitemImage, string iitemName, string iitemDescription, int iitemAmount, Sprite iitemPriceImage, int iitemPrice, int oPrice, bool gachaItem = false, bool useGachaCurrency = true, string gachaT = "")
    {

        isCatalogItem = false;
        isGachaItem = gachaItem;
        gachaUseCurrency = useGachaCurrency;
        gachaCode = gachaT;
        // Both ticket counts start at 0 here; only the ultimate branch below raises them.
        rarityUpTicketsAvailable = 0;
        tierUpTicketsAvailable = 0;
        vCurrency = virtualCurrency;
        expPrice = expectedPrice;
        itemImage.sprite = iitemImage;
        itemImage.rectTransform.sizeDelta = new Vector2(256, 256);
        itemName.text = iitemName;
        itemDescription.text = iitemDescription;
        itemAmount.text = string.Empty;
        // Only a gacha item whose code is "precious" gets the buy-ten option.
        if (isGachaItem && gachaT.Equals("precious"))
            purchase10Panel.SetActive(true);
        else
            purchase10Panel.SetActive(false);
        if (vCurrency == "RM")
        {
            // Real-money prices are taken as cents with two decimals, so 1999 gives "$19.99".
            itemPrice.text = String.Format("${0:F2}", iitemPrice / 100f);
            itemCostImage.color = new Color(0, 0, 0, 0);
        }
        else
        {
            itemPrice.text = iitemPrice.ToString();
            itemCostImage.color = new Color(1, 1, 1, 1);
            itemCostImage.sprite = iitemPriceImage;

            // originalPrice is set only for virtual currency. An "RM" item keeps the value from
            // the previous item.
            originalPrice = oPrice;
            // The ten-draw price is oPrice times ten, so 150 gives "1500".
            item10Price.text = (oPrice * 10).ToString();
            item10CostImage.color = new Color(1, 1, 1, 1);
            item10CostImage.sprite = iitemPriceImage;
        }
        updatePriceColor();
        checkLimited();

        // The tickets offered are capped at the draws made: 1 for "ultimate" and 10 for
        // "ultimate10". Owning 3 tickets shows x3 for ultimate10 and x1 for ultimate.
        if (gachaT.Equals("ultimate") || gachaT.Equals("ultimate10"))
        {
            int amountNeeded = 0;
            switch (gachaT)
            {
                case "ultimate":
                    amountNeeded = 1;
                    break;
                case "ultimate10":
                    amountNeeded = 10;
                    break;
            }
            int tierupHas = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId("gacha_Ticket_TierUp");
            if (tierupHas > 0)
            {
                tierupButton.SetActive(true);
                tierUpTicketsAvailable = Mathf.Min(tierupHas, amountNeeded);
                tierupAmount.text = String.Concat("x",tierUpTicketsAvailable);
            }
            else
                tierupButton.SetActive(false);

            // tierupHas is reused here to hold the rare-leg ticket count.
            tierupHas = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId("gacha_Ticket_RareLeg");
            if (tierupHas > 0)
            {
                rarelegButton.SetActive(true);
                rarityUpTicketsAvailable = Mathf.Min(tierupHas, amountNeeded);
                rarelegAmount.text = String.Concat("x", rarityUpTicketsAvailable);
            }
            else
                rarelegButton.SetActive(false);

            // Check marks and flags are cleared so a ticket choice from an earlier item isn't
            // carried over.
            tierupCheck.SetActive(false);
            rarelegCheck.SetActive(false);
            ticket_tierup_ison = false;
            ticket_rareleg_ison = false;
        }
        else
        {
            tierupButton.SetActive(false);
            rarelegButton.SetActive(false);
            ticket_tierup_ison = false;
            ticket_rareleg_ison = false;
        }
    }

    #region PanelFunctions
    /// <summary>
    /// Brings the top panel to the front and closes the quick-buy panel before showing this panel.
    /// </summary>
    public void showPanel()
    {
        SingleInstance<MapCanvas>.Instance.TopPanelToggler.bringToFront();
        SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.hidePanel();
        base.showPanel();
    }
    /// <summary>
    /// Resets isCatalogItem, returns the top panel to normal, then notifies any onPanelClosed
    /// listeners.
    /// </summary>
    public void hidePanel()
    {
        isCatalogItem = true;
        SingleInstance<MapCanvas>.Instance.TopPanelToggler.returnToNormal();
        base.hidePanel();
        if (onPanelClosed != null)
        {
            onPanelClosed();
        }
    }
    #endregion

    /// <summary>
    /// Acts only on limited items. It clears the sold-out state, then re-applies it if itemID is in
    /// hasPurchasedItems. Non-limited items keep their current isSoldOut.
    /// </summary>
    public void checkLimited()
    {
        if (isLimited)
        {
            isSoldOut = false;
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.hasPurchasedItems.Contains(itemID))
            {
                setSoldOut();
            }
        }
    }

    // Buttons' state
    public void setCanPurchase()
    {
        // A price of zero swaps the label to the free text and hides the container holding the
        // cost icon. Any other price shows it.
        purchaseButton.interactable = true;
        purchaseButton.image.sprite = buttonImage_canPress;
        purchaseButtonText.fontMaterial = buttonMaterial_canPress;
        purchaseButtonText.color = Color.white;
        purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.purchase;
        if (expPrice == 0) {
            itemCostImage.transform.parent.gameObject.SetActive(false);
            purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.free;

        } else {
            itemCostImage.transform.parent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Greys the main button but keeps the purchase label. It leaves the cost icon's visibility as
    /// it was.
    /// </summary>
    public void setCannotPurchase()
    {
        purchaseButton.interactable = false;
        purchaseButton.image.sprite = buttonImage_cannotPress;
        purchaseButtonText.fontMaterial = buttonMaterial_cannotPress;
        purchaseButtonText.color = new Color32(220, 220, 220, 255);
        purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.purchase;
    }

    /// <summary>
    /// The buy-ten counterpart of setCanPurchase. It has no free case and always shows its cost
    /// icon.
    /// </summary>
    public void setCanPurchase10()
    {
        purchase10Button.interactable = true;
        purchase10Button.image.sprite = buttonImage_canPress;
        purchase10ButtonText.fontMaterial = buttonMaterial_canPress;
        purchase10ButtonText.color = Color.white;
        purchase10ButtonText.text = Singleton<TextDatabase>.Instance.uielementData.purchase + " 10";
        item10CostImage.transform.parent.gameObject.SetActive(true);
    }

    public void setCannotPurchase10()
    {
        purchase10Button.interactable = false;
        purchase10Button.image.sprite = buttonImage_cannotPress;
        purchase10ButtonText.fontMaterial = buttonMaterial_cannotPress;
        purchase10ButtonText.color = new Color32(220, 220, 220, 255);
        purchase10ButtonText.text = Singleton<TextDatabase>.Instance.uielementData.purchase + " 10";
    }

    /// <summary>
    /// Disables the main button and shows the sold-out label. A later setCanPurchase call enables
    /// it again.
    /// </summary>
    public void setSoldOut()
    {
        isSoldOut = true;
        purchaseButton.interactable = false;
        purchaseButton.image.sprite = buttonImage_cannotPress;
        purchaseButtonText.fontMaterial = buttonMaterial_cannotPress;
        purchaseButtonText.color = new Color32(220, 220, 220, 255);
        purchaseButtonText.text = Singleton<TextDatabase>.Instance.uielementData.soldout;
    }

    #region purchase function
    /// <summary>
    /// Failed results are ignored. For a limited item whose ID is in the returned list, the ID is
    /// saved as purchased and the panel is marked sold out. The panel then closes, re-colors and
    /// shows the reward panel if one exists.
    /// </summary>
    void PlayFabManager_onPurchaseItem(PlayFabManager.PurchaseItemResult result)
    {
        if (!result.success)
            return;
        if (isLimited)
        {
            for (int i = 0; i < result.itemList.Count; i++)
            {
                if (result.itemList[i].ItemId == itemID)
                {
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.hasPurchasedItems.Add(itemID);
                    checkLimited();
                    break;
                }
            }
        }
        hidePanel();
        updatePriceColor();
        if (SingleInstance<UI_RewardPanel>.Instance != null)
            SingleInstance<UI_RewardPanel>.Instance.showPanel();
    }

    /// <summary>
    /// Detaches itself first so that each subscription handles only one subtraction result. On
    /// success the panel closes and re-colors.
    /// </summary>
    void PlayFabManager_onSubtractCurrencyCallback(string code, int amount, bool successful)
    {
        PlayFabManager.onSubtractCurrencyCallback -= PlayFabManager_onSubtractCurrencyCallback;
        if (!successful)
            return;
        hidePanel();
        updatePriceColor();
    }

    /// <summary>
    /// Only a matching product tagged "OnlyOneVC" adds rewards. Each bundled currency goes to the
    /// reward panel, currencies are refreshed, the pending purchase is confirmed and the reward
    /// panel appears after 0.5 s. The panel closes for every product ID, matching or not.
    /// </summary>
    private void onReceivedPurchaserCallback(string productID)
    {
        if (productID == itemID)
        {
            CatalogItem catalogItem = Singleton<PlayFabManager>.Instance.getCatalogItem(itemID);
            if (catalogItem != null && catalogItem.Tags.Contains("OnlyOneVC"))
            {
                if (catalogItem.Bundle != null && catalogItem.Bundle.BundledVirtualCurrencies != null)
                {
                    if (SingleInstance<UI_RewardPanel>.Instance != null)
                    {
                        foreach (KeyValuePair<string, uint> virtualCurrency in catalogItem.Bundle.BundledVirtualCurrencies)
                        {
                            // The bundled uint amount is cast to int, both for the reward and for
                            // the list count.
                            SingleInstance<UI_RewardPanel>.Instance.addList(new Reward(Singleton<PlayFabManager>.Instance.cCodeToCurrency(virtualCurrency.Key), (int)virtualCurrency.Value), (int)virtualCurrency.Value);
                        }
                    }
                }
                Singleton<PlayFabManager>.Instance.getVirtualCurrency(false);
                Singleton<Purchaser>.Instance.ConfirmPendingPurchase();
                StartCoroutine(DelayedShowRewardPanel(0.5f));
            }
        }
        hidePanel();
        updatePriceColor();
    }
    /// <summary>
    /// Reacts only to the current item. A reason containing "cancel" in any letter case shows the
    /// cancel message; any other reason shows the failure message. Both are formatted with
    /// UnknownError, and the IAP loading panel is hidden afterwards.
    /// </summary>
    private void Purchaser_onPurchaserFailCallback(string productId, string reason)
    {
        if (productId == itemID)
        {
            if (CustomMethods.ContainsString(reason, "cancel", StringComparison.OrdinalIgnoreCase))
            {
                Singleton<UIGlobalCanvas>.Instance.ShowLog<UI_PurchaseDescriptionPanel>(String.Format(Singleton<TextDatabase>.Instance.uielementData.info_pay_cancel, PlayFabErrorCode.UnknownError), this, false, confirmText: "confirm");
            }
            else
            {
                Singleton<UIGlobalCanvas>.Instance.ShowLog<UI_PurchaseDescriptionPanel>(String.Format(Singleton<TextDatabase>.Instance.uielementData.info_pay_fail, PlayFabErrorCode.UnknownError), this, false, confirmText: "confirm");
            }
            Singleton<UIGlobalCanvas>.Instance.iapLoadingPanel.hide();
        }
    }

    /// <summary>
    /// Waits the given seconds, hides the IAP loading panel, then shows the reward panel if one
    /// exists.
    /// </summary>
    IEnumerator DelayedShowRewardPanel(float delay)
    {
        yield return new WaitForSeconds(delay);
        Singleton<UIGlobalCanvas>.Instance.iapLoadingPanel.hide();
        if (SingleInstance<UI_RewardPanel>.Instance != null)
            SingleInstance<UI_RewardPanel>.Instance.showPanel();
    }
    #endregion

    /// <summary>
    /// The color from the shared price helper is the affordability signal: matching tooPoorColor
    /// disables the button. onClickPurchase and onClickPurchase10 later compare the same color.
    /// </summary>
    public void updatePriceColor()
    {
        
        itemPrice.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(vCurrency, expPrice);
        if (itemPrice.color == SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor)
        {
            setCannotPurchase();
        }
        else
        {
            setCanPurchase();
        }
        if (isGachaItem && gachaCode.Equals("precious"))
        {
            // The buy-ten button is judged on originalPrice times ten, not on expPrice.
            item10Price.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(vCurrency, originalPrice * 10);
            if (item10Price.color == SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor)
                setCannotPurchase10();
            else
                setCanPurchase10();
        }
    }

    /// <summary>
    /// Checks the five tutorial flags in order. The first flag that is set and whose tutorial ball
    /// matches the given code opens that fake gacha and clears the flag, so each runs once. The
    /// fourth records "currency" and the others record "tutorial". It returns false when nothing
    /// matches.
    /// </summary>
    public bool interceptGachaForTutorial(string gachaCode)
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha1 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[0].gachaType == gachaCode)
        {
            gachaPurchaseMethod = "tutorial";
            SingleInstance<MapCanvas>.Instance.GatchaShop.OpenFakeGatcha(0);
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha1 = false;
            return true;
        }
        else if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha2 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[1].gachaType == gachaCode)
        {
            gachaPurchaseMethod = "tutorial";
            SingleInstance<MapCanvas>.Instance.GatchaShop.OpenFakeGatcha(1);
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha2 = false;
            return true;
        }
        else if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha3 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[2].gachaType == gachaCode)
        {
            gachaPurchaseMethod = "tutorial";
            SingleInstance<MapCanvas>.Instance.GatchaShop.OpenFakeGatcha(2);
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha3 = false;
            return true;
        }
        else if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha4 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[3].gachaType == gachaCode)
        {
            gachaPurchaseMethod = "currency";
            SingleInstance<MapCanvas>.Instance.GatchaShop.OpenFakeGatcha(3);
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha4 = false;
            return true;
        }
        else if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha5 && SingleInstance<MapCanvas>.Instance.GatchaShop.tutorialGachaBallList[4].gachaType == gachaCode)
        {
            gachaPurchaseMethod = "tutorial";
            SingleInstance<MapCanvas>.Instance.GatchaShop.OpenFakeGatcha(4);
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.fakeGatcha5 = false;
            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// An unaffordable price opens quick-buy. A gacha item either takes the tutorial path or draws
    /// "normal" or "free" with the ticket flags and logs an event such as
    /// "Gacha_currency_ultimate". A catalog item is bought through PlayFab, or through the
    /// Purchaser for "RM". Anything else subtracts currency directly.
    /// </summary>
    public void onClickPurchase()
    {

        if (itemPrice.color == SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.showPanel(vCurrency, expPrice);
        }
        else
        {
            if (isGachaItem)
            {
                if (interceptGachaForTutorial(gachaCode))
                {
                    SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.hidePanel();
                    return;
                }
                else if (gachaUseCurrency)
                {
                    gachaPurchaseMethod = "currency";
                    SingleInstance<MapCanvas>.Instance.GatchaShop.OpenGatcha(gachaCode, "normal", ticket_tierup_ison, ticket_rareleg_ison);
                }
                else
                {
                    gachaPurchaseMethod = "item";
                    SingleInstance<MapCanvas>.Instance.GatchaShop.OpenGatcha(gachaCode, "free", ticket_tierup_ison, ticket_rareleg_ison);
                }
                AnalyticsManager.storePurchaseEvent(String.Format("Gacha_{0}_{1}", gachaPurchaseMethod, gachaCode), vCurrency, expPrice);
            }
            else if (isCatalogItem)
            {
                if (hasEnoughCurrency(expPrice, vCurrency))
                {
                    if (vCurrency != "RM")
                    {
                        // Buying with "GM" resets the promotion counter of store visits without a
                        // purchase.
                        if(vCurrency == "GM")
                            Singleton<GlobalGameController>.Instance.promotion_playerVisitStoreButNotBuyAmount = 0;
                        AnalyticsManager.storePurchaseEvent(itemID, vCurrency, expPrice);
                        Singleton<PlayFabManager>.Instance.purchaseItem(itemID, vCurrency, expPrice, catalog, storeId);
                    }
                    else
                    {
                        CatalogItem item = Singleton<PlayFabManager>.Instance.getCatalogItem(itemID);
                        Singleton<Purchaser>.Instance.promotionItem = false;
                        Singleton<Purchaser>.Instance.BuyRealMoneyItem(itemID);
                    }
                }
            }
            else
            {
                // The result arrives through onSubtractCurrencyCallback.
                // PlayFabManager_onSubtractCurrencyCallback closes the panel on success.
                Singleton<PlayFabManager>.Instance.subtractCurrency(vCurrency, expPrice, true);
                PlayFabManager.onSubtractCurrencyCallback += PlayFabManager_onSubtractCurrencyCallback;
            }
        }
    }

    /// <summary>
    /// An unaffordable ten-draw price opens quick-buy with the single expPrice. A precious gacha
    /// draws "precious10" without tickets and logs "Gacha_currency_precious10". Any other item only
    /// logs an error when debug logging allows it.
    /// </summary>
    public void onClickPurchase10()
    {

        if (item10Price.color == SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.showPanel(vCurrency, expPrice);
        }
        else if (isGachaItem && gachaCode.Equals("precious"))
        {
            gachaPurchaseMethod = "currency";
            SingleInstance<MapCanvas>.Instance.GatchaShop.OpenGatcha("precious10", "normal", false, false);
            AnalyticsManager.storePurchaseEvent(String.Format("Gacha_{0}_{1}", gachaPurchaseMethod, gachaCode+"10"), vCurrency, expPrice);
        }
        else if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
            Debug.LogError(itemName.text + " shouldn't have purchase 10 option");
    }

    /// <summary>
    /// Real money always passes. Otherwise the amount is compared with the bank entry for the
    /// mapped currency, so 500 against a balance of 499 returns false.
    /// </summary>
    public bool hasEnoughCurrency(int amount, string type)
    {
        if (type == "RM")
            return true;
        else
            return amount <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[Singleton<PlayFabManager>.Instance.cCodeToCurrency(type)];
    }

    /// <summary>
    /// Each click flips the flag and shows the check mark only while the flag is on.
    /// </summary>
    public void ClickTierupTicket()
    {
        ticket_tierup_ison = !ticket_tierup_ison;
        if (ticket_tierup_ison)
        {
            tierupCheck.SetActive(true);
        }
        else
        {
            tierupCheck.SetActive(false);
        }
    }

    /// <summary>
    /// Same toggle for the rare-leg ticket and its check mark.
    /// </summary>
    public void ClickRarelegTicket()
    {
        ticket_rareleg_ison = !ticket_rareleg_ison;
        if (ticket_rareleg_ison)
        {
            rarelegCheck.SetActive(true);
        }
        else
        {
            rarelegCheck.SetActive(false);
        }
    }
}
