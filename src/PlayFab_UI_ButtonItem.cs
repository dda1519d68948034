using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PlayFab;
using PlayFab.ClientModels;

//Display class for shop item
public class PlayFab_UI_ButtonItem : MonoBehaviour {
    //UI Displays
    public TextMeshProUGUI itemName;
    /// <summary>
    /// Shows "x" and the amount when amount is above zero and the item is not limited, and always
    /// for potion shop items; otherwise blank.
    /// </summary>
    public TextMeshProUGUI itemAmount; //If > 1, add to x, else just store #
    public Image itemImage;
    public TextMeshProUGUI itemPrice; //The cost
    public Image itemPriceImage;

    public GameObject itemSpecialBanner;
    public TextMeshProUGUI itemSpecialText;

    public Transform starPanel;
    public GameObject starPrefab;

    //Special flags
    public bool isSoldOut;
    public bool isLimited;
    public bool isPotionShopItem;

    //MetaDatas
    private CatalogItem myItem; //the item
    private string itemID; //itemID, can get from Catalog Item
    private string vCurrency; //The version of currency needed to purchase, can get from Catalog Item
    private string catalog; // the version of catalog to purchase from, can get from Store Item
    private string storeId; //The kind of store, can get from store item
    private int amount;
    private int expPrice;
    private bool pureCurrency;

    // Use this for initialization
    void OnEnable()
    {
        // Each subscription here has a matching removal in OnDisable, so disabled buttons get no
        // currency or purchase events.
        PlayFabManager.onPurchaseItem += this.onStorePurchase;
        PlayFabManager.onAddLocalCurrencyCallback += this.updatePriceColor;
        PlayFabManager.onSubtractLocalCurrencyCallback += this.updatePriceColor;
        PlayFabManager.onVirtualCurrencyReceived += this.updatePriceColor;
        PlayFabManager.onPlayerFinishLevelCallback += this.updatePriceColor;
        // vCurrency is null until setHiddenVars runs, so the colour is not refreshed before price
        // data exists.
        if (vCurrency != null)
            updatePriceColor();
    }

    void OnDisable()
    {
        PlayFabManager.onPurchaseItem -= onStorePurchase;
        PlayFabManager.onAddLocalCurrencyCallback -= updatePriceColor;
        PlayFabManager.onSubtractLocalCurrencyCallback -= updatePriceColor;
        PlayFabManager.onVirtualCurrencyReceived -= updatePriceColor;
        PlayFabManager.onPlayerFinishLevelCallback -= updatePriceColor;
    }

    public void setAmount(int amt, bool isPureCurrency)
    {
        amount = amt;
        pureCurrency = isPureCurrency;
        if (((amount > 0) && !isLimited) || isPotionShopItem)
            itemAmount.text = string.Format("x{0}", amt);
        else
            itemAmount.text = string.Empty;
    }

    // Set the hidden variables
    public void setHiddenVars(string itemId, string virtualCurrency, int expectedPrice, string catalogVersion, string storeID)
    {
        itemID = itemId;
        vCurrency = virtualCurrency;
        catalog = catalogVersion;
        storeId = storeID;
        expPrice = expectedPrice;
    }

    // For limited items, check if it has already been purchased
    public void checkLimited()
    {
        // Set flag to sold out and check if constraint is violated
        if (isLimited)
        {
            // The flag is reset first, so a limited item counts as sold out only when its ID is in
            // the purchase list.
            isSoldOut = false;
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.hasPurchasedItems.Contains(itemID))
                setSoldOut();
        }
    }

    // Changes the gameObject UI to indicate that item has been sold out
    public void setSoldOut()
    {
        isSoldOut = true;
        itemPrice.text = Singleton<TextDatabase>.Instance.uielementData.soldout;
        itemPrice.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
        // The currency icon is made fully transparent so only the sold out text shows.
        itemPriceImage.color = new Color(0, 0, 0, 0);
    }

    // Called when player clicks the purchase button
    public void onClickPurchase()
    {
        // Check if player has enough currency
        if (hasEnoughCurrency(expPrice, vCurrency))
        {
            // Both branches make the same call.
            if (isLimited)
                Singleton<PlayFabManager>.Instance.purchaseItem(itemID, vCurrency, expPrice, catalog, storeId);
            else
                Singleton<PlayFabManager>.Instance.purchaseItem(itemID, vCurrency, expPrice, catalog, storeId);
        }
    }

    void onStorePurchase(PlayFabManager.PurchaseItemResult result)
    {
        bool success = result.success;
        List<ItemInstance> itemList = result.itemList;
        // A failed purchase returns before anything is recorded or recoloured.
        if (!success)
            return;

        if (isLimited)
        {
            for (int i = 0; i < itemList.Count; i++)
            {
                // Only the first matching instance is recorded, then the loop stops.
                if (itemList[i].ItemId == itemID)
                {
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.hasPurchasedItems.Add(itemID);
                    checkLimited();
                    break;
                }
            }
        }

        updatePriceColor();
    }

    public void updatePriceColor(bool successful)
    {
        if (successful)
            this.updatePriceColor();
    }

    //Update the color. We can do this by checking if the player has sufficient amount of money
    public void updatePriceColor()
    {
        if (isLimited && isSoldOut)
        {
            itemPrice.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
        }
        else
        {
            // Sold out limited items stay in the poor colour; otherwise colour depends on currency
            // and price.
            itemPrice.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(vCurrency, expPrice);
        }
    }

    //Initiate the confirmation panel
    public void OnClickDescription()
    {
        //Initiate player panel
        SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.showPanel();
        SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.setSpecialFlags(isSoldOut,isLimited);

        //Get item
        CatalogItem thisItem = Singleton<PlayFabManager>.Instance.getCatalogItem(itemID);

        //Get description
        string name = (string)thisItem.DisplayName; //Default
        string desc = (string)thisItem.Description;
        // Looks up "<id>_n" first, then the part after the last dot plus "_n", then the catalog
        // name; "a.b.potion" tries "a.b.potion_n", then "potion_n".
        if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(itemID + "_n", out name))
        {
            int index = itemID.LastIndexOf('.');
            // A missing dot, or one at the end of the ID, skips the short key lookup.
            if (index < 0 || index + 1 >= itemID.Length || !Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(itemID.Substring(index + 1) + "_n", out name))
                name = (string)thisItem.DisplayName; //Final cleanup
        }
        if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(itemID + "_d", out desc))
        {
            int index = itemID.LastIndexOf('.');
            if (index < 0 || index + 1 >= itemID.Length || !Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(itemID.Substring(index + 1) + "_d", out desc))
                desc = (string)thisItem.Description; //Final cleanup
        }

        // For these items the pool item description replaces any text found above.
        if (itemID.Contains("soulstone") ||  thisItem.Tags.Contains("OnlyOneVC"))
        {
            ZombieRollerz.Item item = Singleton<ItemPool>.Instance.items.Find(x => x.ItemId == itemID);
            desc = item.GetDescription;
        }
            
        SingleInstance<UI_CanvasOverlay>.Instance.PurchaseDescriptionPanel.setItem(
            itemID, vCurrency, expPrice, catalog, storeId,
            itemImage.sprite, name, desc, amount, itemPriceImage.sprite,
            expPrice, pureCurrency);
    }

    // Check if player has enough pure currency
    public bool hasEnoughCurrency(int amount, string type)
    {
        // Price equal to the balance is enough; the currency code is mapped to the bank's key
        // first.
        return amount <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[Singleton<PlayFabManager>.Instance.cCodeToCurrency(type)];
    }

    public void initStarPanel(int amount)
    {
        if (starPanel == null)
            return;
        // Old stars are destroyed before new ones, so repeated calls leave the given number of
        // stars.
        foreach (Transform child in starPanel)
        {
            GameObject.Destroy(child.gameObject);
        }

        for (int i = 0; i < amount; i++)
        {
            var star = Instantiate(starPrefab, this.transform.position, this.transform.rotation);
            star.transform.SetParent(starPanel);
            // Scale is reset after reparenting so the parent's scale does not distort the star.
            star.transform.localScale = Vector3.one;
        }
    }

    // Deserialize MetaData field
    public string getValue(string s)
    {
        // Returns empty both when no item or custom data exists and when the key is missing.
        if (myItem == null || myItem.CustomData == null)
            return string.Empty;
        string result;
        if (!PlayFabManager.deserializeString(myItem.CustomData.ToString()).TryGetValue(s, out result))
        {
            return string.Empty;
        }
        return result;
    }

    // Get the key for the current language
    public string getKey(string s)
    {
        // The key is "<language>_<name>".
        return string.Format("{0}_{1}", new object[]
        {
            Singleton<TextDatabase>.Instance.currentLanguage.ToString(),
            s
        });
    }

    // Get the key for the desired language
    public string getKey(Language lang, string s)
    {
        return string.Format("{0}_{1}", new object[]
        {
            lang.ToString(),
            s
        });
    }
}
