/*
 * Shows one store bundle as a shop button. init looks up the catalog item for a store entry and
 * adds one loot tile per bundled item, currency and result table. It sets the images from the
 * banner and the comma-separated image URL list, and hides the button when its custom data, an
 * "Expires" date or the censorship check says so. Prices arrive later: a coroutine waits until the
 * store controller knows the product, then SetPrices fills the price texts and enables buying.
 * Passes switch to an owned view with days left when owned, and get two extra tiles. The notice
 * dot and the info panel read bundleVersion and the tiles that init builds, so init must run
 * before either of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PlayFab.ClientModels;
using Rewired;
using TMPro;
using UnityEngine.Purchasing;
using System.Linq;

/// <summary>
/// Holds the catalog item (cItem), its bundle contents (cibi) and its parsed custom data (cData) in
/// base-class fields, and all of them are filled by init.
/// </summary>
public class UI_BundleButton : UI_PurchaseableBundle
{
    public TextMeshProUGUI bundleNameText;
    public Image[] bundleImages;
    public GameObject priceObject;
    public Button purchaseButton;
    public GameObject ownedObject;
    public TextMeshProUGUI daysText;
    public TextMeshProUGUI bannerText;
    public TextMeshProUGUI bundlePriceText;
    public TextMeshProUGUI bundleDiscountText;
    public TextMeshProUGUI bundleCrossOutText;
    public Transform bundleItemPanel;
    public GameObject bundleItemPrefab;
    public GameObject loadingObject;
    public TextMeshProUGUI timerText;
    public GameObject timerObject;
    public TextMeshProUGUI purchaseLimitText;
    public UI_NoticeDot noticeDot;

    /// <summary>
    /// Gem amount of a pass's gem tile, read after setItemAmount has lowered it by MONTHLYGEM. It
    /// stays 0 for bundles that aren't passes, and the info panel uses it to build a pass's
    /// description.
    /// </summary>
    protected int instantAmount;
    public int InstantAmount { get { return instantAmount; } }

    public int PurchaseCount { get { return currentPurchases; } }

    public int PurchaseLimit { get { return currentPurchaseLimit; } }

    /// <summary>
    /// Set to the store item id in init for every bundle, not only passes. It is the product id
    /// looked up in the store controller and the item id used in ownership checks.
    /// </summary>
    public string passID;
    /// <summary>
    /// Parsed from the "ver" custom data entry: "3" gives 3, text that isn't a number gives -1, and
    /// a missing entry leaves the current value. A value above zero turns on the free-gift claim
    /// logic keyed "&lt;itemId&gt;_v&lt;version&gt;".
    /// </summary>
    public int bundleVersion;

    protected UI_BundleShop myBundleShop;

    /// <summary>
    /// Cleared by onTimerExpired, so later OnEnable and recheckVisibility calls keep an expired
    /// bundle hidden instead of showing it again.
    /// </summary>
    protected bool canRecheckVisibility = true;

    public bool IsPass { get { return cItem != null && cItem.Tags.Contains("Pass"); } }

    /// <summary>
    /// cItem is null until init runs, so an enable before init only runs the base logic. After
    /// init, each enable re-evaluates the notice dot and visibility.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        // NOTE: this may become dangerous if Visible is used AFTER initialization and we dont recheck
        if (cItem != null)
        {
            updateNoticeDot();
            recheckVisibility();
        }
    }

    /// <summary>
    /// Call order matters here. The catalog item must be set before setCannotPurchase, which reads
    /// its tags, and bundleVersion must be parsed before updateNoticeDot.
    /// </summary>
    public virtual void init(StoreItem sItem, UI_BundleShop bundleShop)
    {
        myBundleShop = bundleShop;
        cItem = Singleton<PlayFabManager>.Instance.getCatalogItem(sItem.ItemId);
        cibi = cItem.Bundle;
        passID = sItem.ItemId;
        // Keeps the button non-interactive and greyed until SetPrices calls setCanPurchase.
        setCannotPurchase();

        // The price coroutine runs on the global controller, not on this button, so it keeps
        // running when init deactivates the button. That is why it checks for destroyed objects
        // before it touches the UI.
        GlobalGameController gc = Singleton<GlobalGameController>.Instance;

        // Note: we need to wait for our store controller to be initialized, otherwise we can't get
        // prices of our items!
        Singleton<GlobalGameController>.Instance.StartCoroutine(WaitForStoreController());
        // Only catalog items with bundle contents and the "ItemBundle" tag build tiles. Other
        // items leave the panel as it is.
        if (cibi != null && hasTag(sItem, "ItemBundle"))
        {
            cData = PlayFabManager.deserializeString(cItem.CustomData);
            bundleNameText.text = getValue(getKey("Name"));

            if (cItem.Tags.Contains("Pass"))
                bundleNameText.text = Singleton<TextDatabase>.Instance.uielementData.bundle_monthlyPass;

            clearPanel();

            // Tiles are added in a fixed order: items, then currencies, then one tile for all
            // result tables, with the pass extras after them. The info panel picks pass tooltips
            // by tile position, so this order matters.
            displayItems(cibi.BundledItems);
            displayItems(cibi.BundledVirtualCurrencies);
            displayTableItems(cibi.BundledResultTables);
        }

        // cData is still null here when the ItemBundle branch was skipped.
        if (cData == null)
        {
            cData = PlayFabManager.deserializeString(cItem.CustomData);
        }

        // A missing banner becomes an empty string, which sends the images to the URL list below.
        if (!cData.TryGetValue("image_url_banner", out string imgBanner))
            imgBanner = string.Empty;

        if (cData.TryGetValue("ver", out string ver))
        {
            if (!int.TryParse(ver, out bundleVersion))
                bundleVersion = -1;
        }

        updateNoticeDot();

        // We need to do this again to get the icons
        Sprite ico;

        // The banner always goes into bundleImages[0].
        if (!string.IsNullOrEmpty(imgBanner) && bundleImages.Length > 0)
        {
            bundleImages[0].gameObject.SetActive(true);
            bundleImages[0].sprite = Singleton<GlobalGameController>.Instance.GetIcon(imgBanner);
        }

        //There could be multiple images within an image url
        string[] hyperlinkList;
        int images;

        // Splits ItemImageUrl on commas. For example "a,b" gives two icons, which go into
        // bundleImages[0] and bundleImages[1].
        hyperlinkList = cItem.ItemImageUrl.Split(',');
        images = 0;

        // The URL list is used when it has several entries or there is no banner. With a banner
        // and several URLs, the first URL replaces the banner in slot 0. With a banner and a
        // single URL, the banner is kept.
        if (hyperlinkList.Length > 1 || string.IsNullOrEmpty(imgBanner))
        {
            while (images < hyperlinkList.Length)
            {
                ico = Singleton<GlobalGameController>.Instance.GetIcon(hyperlinkList[images]);
                bundleImages[images].gameObject.SetActive(true);
                bundleImages[images].sprite = ico;
                images++;
            }
        }

        // When hidden, the button asks the UI_BundleShop on its parent transform to re-check
        // whether its panel is now empty.
        if (cData == null || !bundleIsVisibleToPlayer(cData))
        {
            gameObject.SetActive(false);
            transform.parent.GetComponent<UI_BundleShop>().checkEmptyPanel();
        }
        if (cItem.Tags.Contains("Pass"))
        {
            // An owned pass turns off buying, swaps the price for the owned object and shows the
            // days left.
            if (ownsPass(passID, out int daysRemaining))
            {
                purchaseButton.interactable = false;
                priceObject.SetActive(false);
                ownedObject.SetActive(true);
                daysText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.bundle_daysRemaining, daysRemaining);
            }

            // Get instant amount
            instantAmount = 0;
            // The pass's gem tile shows only the instant part. For example, a 600-gem reward with
            // MONTHLYGEM 20 is set to 580, because the daily part gets its own tile below.
            foreach(Transform child in bundleItemPanel)
            {
                UI_LootTemplate uiLoot = child.GetComponent<UI_LootTemplate>();
                if(uiLoot != null)
                {
                    Reward reward = uiLoot.MyReward;
                    if(reward.myRewardType == ItemType.gems)
                    {
                        uiLoot.setItemAmount(reward.amount - gc.CurrentGlobalSetting.MONTHLYGEM);
                        instantAmount = uiLoot.MyReward.amount;
                    }
                }
            }

            // Add default items manually
            GameObject defaultDailyBonus = GameObject.Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
            // Two tiles follow the bundled ones: the free-ad perk, using the "freeAdIcon" custom
            // value, and MONTHLYGEM gems for the daily part. localScale is reset because SetParent
            // keeps world scale, which would rescale the prefab under the panel.
            defaultDailyBonus.transform.SetParent(bundleItemPanel);
            defaultDailyBonus.transform.localScale = Vector3.one;
            UI_LootTemplate ul = defaultDailyBonus.GetComponent<UI_LootTemplate>();
            ul.setIconAndTooltipOnly(gc.GetIcon(getValue("freeAdIcon")), Singleton<TextDatabase>.Instance.uielementData.bundle_freeAd);

            GameObject dailyBonus = GameObject.Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
            dailyBonus.transform.SetParent(bundleItemPanel);
            dailyBonus.transform.localScale = Vector3.one;
            ul = dailyBonus.GetComponent<UI_LootTemplate>();
            ul.setItem(new Reward(ItemType.gems, gc.CurrentGlobalSetting.MONTHLYGEM));
            
            // Under censorship a pass is hidden even when its custom data makes it visible.
            if (!canShowPass())
                gameObject.SetActive(false);

        }
        if (cItem.Tags.Contains("Expires"))
        {
            // Updated 05/08/2019: EXPIRING BUNDLES no longer use PlayFab's custom date.  We work around format issues by getting this directly from our custom data
            if (cData == null)
            {
                cData = PlayFabManager.deserializeString(cItem.CustomData);
            }

            // "expirationMDY" holds month, day and year as comma-separated integers, in that
            // order.
            if (!cData.TryGetValue("expirationMDY", out string expMDY))
                expMDY = string.Empty;

            // We broke expiration dates into M/D/Y before
            string[] sDateTime = expMDY.Split(',');
            int m = int.Parse(sDateTime[0]);
            int d = int.Parse(sDateTime[1]);
            int y = int.Parse(sDateTime[2]);

            // The bundle expires at midnight at the start of the given day.
            customDate date = new customDate(y, m, d, 0, 0, 0);

            bool hasPassed = customDate.hasExpired(date);

            // The expiry date is stored even when it has already passed.
            m_ExpirationDate = date;
            if (hasPassed)
            {
                gameObject.SetActive(false);
            }
            else
            {
                // Note if a bundle has both expiration AND purchase limits,
                // don't recalculate again to prevent overwriting
                CalculateExpirationTime(date);
                if (timerObject != null)
                    timerObject.SetActive(true);
            }
        }
        else
        {
            // Bundles without the "Expires" tag never show a timer.
            if (timerObject != null)
                timerObject.SetActive(false);
        }

        // Initialize our purchase count Hud
        updatePurchaseCount();

        // Set last, after tiles, images, visibility and timer are all in place.
        initialized = true;
    }

    /// <summary>
    /// This override hides the purchase-limit label, so the button never shows purchase counts. The
    /// info panel shows the limit instead, using PurchaseLimit and PurchaseCount.
    /// </summary>
    protected override void updatePurchaseCount()
    {
        if (purchaseLimitText != null)
            purchaseLimitText.gameObject.SetActive(false);
    }

    /// <summary>
    /// When visibility fails, the bundle is also removed from the bundle manager's limited bundles,
    /// by item id. Once canRecheckVisibility is false, this always hides the button.
    /// </summary>
    public void recheckVisibility()
    {
        GlobalGameController gc = Singleton<GlobalGameController>.Instance;
        if (!canRecheckVisibility || cData == null || !bundleIsVisibleToPlayer(cData))
        {
            if (cItem != null)
                gc.CurrentBundleManager.removeLimitedBundle(cItem.ItemId);

            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    // Necessary to get our price since PreloadPrices gives us a bigger price than purchaseprice!
    // For the time being this is just hotwired to assume we will have these set so the time
    // remaining disappears after 3 seconds
    IEnumerator WaitForStoreController()
    {
        // If the store must be set up again or doesn't know this product yet, the button shows a
        // loading state with the price texts hidden, and asks the shop to stall for 3 seconds
        // while the store is set up again.
        if(Singleton<Purchaser>.Instance.NeedReinitialize || 
            Purchaser.storeController.products.WithID(passID) == null)
        {
            loadingObject.SetActive(true);
            bundleDiscountText.gameObject.SetActive(false);
            bundlePriceText.gameObject.SetActive(false);
            bundleCrossOutText.gameObject.SetActive(false);

            // Initate bundle re-init and stall our bundle from updating for 3s
            myBundleShop.reinitLoadingStore(3f);
        }

        // WaitUntil re-checks every frame and only goes on once the store controller, its product
        // list and this product all exist.
        yield return new WaitUntil(() =>
            Purchaser.storeController != null &&
            Purchaser.storeController.products != null &&
            Purchaser.storeController.products.WithID(passID) != null);

        // Cancel if button no longer exists
        // This happens if we click away from shop
        try
        {
            // Unity's == makes destroyed objects compare equal to null, and reaching a destroyed
            // component's gameObject throws MissingReferenceException. Both cases end the
            // coroutine without touching the UI.
            if (this.gameObject == null || this.loadingObject == null)
                yield break;
        }
        catch (MissingReferenceException)
        {
            yield break;
        }

        loadingObject.SetActive(false);
        bundleDiscountText.gameObject.SetActive(true);
        bundlePriceText.gameObject.SetActive(true);
        bundleCrossOutText.gameObject.SetActive(true);

        SetPrices();
    }

    /// <summary>
    /// Whole days switch the format to days:hours:minutes. For example, 90061 s gives 1 day, 1 hour
    /// and 1 minute. Under a day it shows hours:minutes:seconds, so 3725 s gives 1 hour, 2 minutes
    /// and 5 seconds.
    /// </summary>
    protected override void setLimitedTime(float secondsRemaining)
    {
        // Not all limited bundles may have a timer active.  Return here in case!
        if (timerText == null)
            return;

        int days = (int)(secondsRemaining / 86400);
        if (days > 0)
        {
            timerText.text = string.Format("{0}:{1}:{2}", string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeD, days)
              , string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeH, (int)((secondsRemaining % 86400) / 3600))
              , string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeM, (int)(((secondsRemaining % 86400) % 3600) / 60)));
        }
        else
        {
            timerText.text = string.Format("{0}:{1}:{2}", string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeH, (int)((secondsRemaining % 86400) / 3600))
            , string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeM, (int)(((secondsRemaining % 86400) % 3600) / 60))
            , string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeS, (int)((((secondsRemaining % 86400) % 3600) % 60))));
        }
    }

    /// <summary>
    /// Hides the button and makes the parent shop re-check for an empty panel.
    /// </summary>
    protected override void onTimerExpired()
    {
        // Sometimes this is called after we've already destroyed our prefab! Instead of sorting out the
        // destruction set up just make it so this never runs if we've already expired (i.e. called restart!)
        canRecheckVisibility = false;
        gameObject.SetActive(false);
        transform.parent.GetComponent<UI_BundleShop>().checkEmptyPanel();
    }

    /// <summary>
    /// Reads the store's localized price into expPrice, then builds the cross-out text from the
    /// "CrossOutText" custom value. An integer value is a discount percent, any other text is shown
    /// as it is, and an empty value leaves the cross-out text unchanged.
    /// </summary>
    void SetPrices()
    {
        Product product = Purchaser.storeController.products.WithID(passID);
        expPrice = (float) product.metadata.localizedPrice;

        bundlePriceText.text = product.metadata.localizedPriceString;
        string crossOutText = getValue("CrossOutText");

        if (!string.IsNullOrEmpty(crossOutText))
        {
            if (int.TryParse(crossOutText, out int discount))
            {
                bundleDiscountText.text = string.Format("-{0}%", discount);
                // The characters before the first digit of the localized price are used as the
                // currency prefix. When the string starts with a digit, or has none (IndexOfAny
                // gives -1), the prefix is empty.
                var someStrArr = new[] {'1', '2', '3', '4', '5', '6', '7', '8', '9', '0'};
                int symbolStartIndex = product.metadata.localizedPriceString.IndexOfAny(someStrArr);
                // The original price is worked back from the discount and cut to a whole number,
                // minus 0.01. For example, "$4.99" at 50 gives 4.99 / 50 * 100 = 9.98, then 9,
                // then "$8.99".
                bundleCrossOutText.text = string.Format("<s>{1}{0:N2}", (int)(expPrice / (100 - discount) * 100f) - 0.01f, product.metadata.localizedPriceString.Substring(0, symbolStartIndex > 0 ? symbolStartIndex : 0));
            } else
            {
                bundleCrossOutText.text = crossOutText;
            }
        }

        // Buying is enabled only once a price is shown.
        setCanPurchase();
    }

    /// <summary>
    /// Opens the shared info panel, which copies this button's texts and tiles.
    /// </summary>
    public void OnPress()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.bundleInfoPanel.init(cItem, this);
    }

    /// <summary>
    /// Greys every UIToggleImageGreyScale under the purchase button (value 1). An owned pass also
    /// swaps the price for the owned object.
    /// </summary>
    public override void setCannotPurchase()
    {
        purchaseButton.interactable = false;
        if (cItem.Tags.Contains("Pass"))
        {
            if (ownsPass(passID, out int daysRemaining))
            {
                priceObject.SetActive(false);
                ownedObject.SetActive(true);
            }
        }

        // New: greyscale materials
        var greyscaleComponents = purchaseButton.GetComponentsInChildren<UIToggleImageGreyScale>();
        foreach (var greyscaleComponent in greyscaleComponents)
        {
            greyscaleComponent.SetGreyScale(1);
        }
    }

    /// <summary>
    /// An owned pass stays non-interactive even here. The greyscale is still cleared to 0.
    /// </summary>
    public override void setCanPurchase()
    {
        purchaseButton.interactable = true;
        if (cItem.Tags.Contains("Pass"))
        {
            if (ownsPass(passID, out int daysRemaining))
            {
                purchaseButton.interactable = false;
                priceObject.SetActive(false);
                ownedObject.SetActive(true);
            }
        }

        var greyscaleComponents = purchaseButton.GetComponentsInChildren<UIToggleImageGreyScale>();
        foreach (var greyscaleComponent in greyscaleComponents)
        {
            greyscaleComponent.SetGreyScale(0);
        }
    }

    public void clearPanel()
    {
        foreach (Transform child in bundleItemPanel)
            Destroy(child.gameObject);
    }

    /// <summary>
    /// Merges duplicate ids into counts, keeping first-seen order. For example, ["a","b","a"] gives
    /// names [a,b] and counts [2,1], and i walks counts alongside itemNames.
    /// </summary>
    public void displayItems(List<string> itemList)
    {
        if (itemList == null)
            return;

        // 13/06/2019 - Filter out potential duplicate items (Ie: 1x Item + 1x Item = 2x Item)
        // We presume that our default enumeration order is the same, since we rarely update catalog
        List<string> itemNames = new List<string>();
        List<int> itemCounts = new List<int>();
        foreach (string s in itemList)
        {
            if (itemNames.Contains(s))
            {
                itemCounts[itemNames.FindIndex((ss) => ss == s)] = itemCounts[itemNames.FindIndex((ss) => ss == s)] + 1;
            }
            else
            {
                itemNames.Add(s);
                itemCounts.Add(1);
            }
        }

        // Iterate over our non-duplicate list
        int i = 0;
        foreach (string id in itemNames)
        {
            GameObject k = GameObject.Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
            k.transform.SetParent(bundleItemPanel);
            k.transform.localScale = Vector3.one;
            // Any id containing "random" (ignoring case) becomes a mystery hero tile with amount
            // 1, whatever its count.
            if (id.ContainsString("random", System.StringComparison.OrdinalIgnoreCase))
            {
                Reward reward = new Reward(ItemType.randomHeroCharacter_1_1, 1);

                UI_LootTemplate uiLootTemplate = k.GetComponent<UI_LootTemplate>();
                uiLootTemplate.setItem(reward);
                uiLootTemplate.setToolTipText(Singleton<TextDatabase>.Instance.uielementData.mysteryItem);
            }
            else
            {
                // Other ids are looked up as game items, and their merged count becomes the tile
                // amount.
                ZombieRollerz.Item item = Singleton<PlayFabManager>.Instance.FindItemFromCatalogItem(Singleton<PlayFabManager>.Instance.getCatalogItem(id));

                UI_LootTemplate lootTemplate = k.GetComponent<UI_LootTemplate>();

                lootTemplate.setItem(new ItemMetaData(item.ItemId, string.Empty, itemCounts[i]));
                lootTemplate.setToolTipText(item.GetDisplayName());

                // Update info if its a hero
                if (item is HeroItem)
                {
                    // A hero item whose template is found shows the hero's dialog icon instead of
                    // the item icon.
                    int heroItemId = ((HeroItem)item).heroID;
                    Hero hero = Singleton<HeroPool>.Instance.GetHeroTemplate(heroItemId);
                    if (hero != null)
                    {
                        lootTemplate.setIconAndTooltipOnly(hero.DialogIcon, item.GetDisplayName());
                    }
                }
            }
            i++;
        }
    }

    /// <summary>
    /// All result tables share one mystery tile whose amount is the table count, so 3 tables give
    /// one tile of 3.
    /// </summary>
    public void displayTableItems(List<string> tableList)
    {
        // Ignore for monthly bundles
        if (tableList == null || tableList.Count == 0)
            return;

        GameObject k = GameObject.Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
        k.transform.SetParent(bundleItemPanel);
        k.transform.localScale = Vector3.one;

        Reward reward = new Reward(ItemType.randomHeroCharacter_1_1, tableList.Count);
        k.GetComponent<UI_LootTemplate>().setItem(reward);
        k.GetComponent<UI_LootTemplate>().setToolTipText(Singleton<TextDatabase>.Instance.uielementData.mysteryItem);
    }

    /// <summary>
    /// Adds one tile per currency code, mapped to an ItemType by cCodeToCurrency, with the uint
    /// amount cast to int.
    /// </summary>
    public void displayItems(Dictionary<string, uint> currencyList)
    {
        if (currencyList == null)
            return;

        foreach (KeyValuePair<string, uint> currency in currencyList)
        {
            GameObject k = GameObject.Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
            k.transform.SetParent(bundleItemPanel);
            k.transform.localScale = Vector3.one;

            ItemType ct = Singleton<PlayFabManager>.Instance.cCodeToCurrency(currency.Key);
            Reward reward = new Reward(ct, (int)currency.Value);
            k.GetComponent<UI_LootTemplate>().setItem(reward);
        }
    }

    /// <summary>
    /// A pass counts as owned when any item in the player's list has a matching id.
    /// </summary>
    private bool ownsPass(string itemID)
    {
        GlobalGameController gc = Singleton<GlobalGameController>.Instance;
        int index = gc.CurrentPlayer.items.FindIndex((imd) => imd.id == itemID);
        if (index >= 0)
            return true;

        return false;
    }

    /// <summary>
    /// When the owned item has no expiration, it is given one 30 days from now. Days left count
    /// from today's midnight, so an expiration at noon in 30 days gives 30. Not owned gives -1.
    /// </summary>
    private bool ownsPass(string itemID, out int daysRemaining)
    {
        GlobalGameController gc = Singleton<GlobalGameController>.Instance;
        int index = gc.CurrentPlayer.items.FindIndex((imd) => imd.id == itemID);

        // We don't handle expiration dates!  For now assume the only thing we need to do is check for purchase and set expiration to 30 days
        if (index >= 0)
        {
            ItemMetaData imd = gc.CurrentPlayer.items[index];
            if (!imd.expiration.HasValue)
            {
                imd.expiration = DateTime.Now + new TimeSpan(30, 0, 0, 0);
            }

            daysRemaining = (imd.expiration.Value - DateTime.Today).Days;
            return true;
        }
        daysRemaining = -1;
        return false;
    }

    public bool canShowPass()
    {
        return !Singleton<GlobalGameController>.Instance.IsCurrentVersionUnderCensorship;
	}

    /// <summary>
    /// Only bundles with bundleVersion above zero can show the dot. The dot stays on until the
    /// read-only claim record contains "&lt;itemId&gt;_v&lt;version&gt;", found by a substring
    /// search of the raw record. For example, item "bundleA" at version 2 looks for "bundleA_v2".
    /// </summary>
    public void updateNoticeDot()
    {
        if (bundleVersion > 0)
        {
            // Check for DataRecord
            if (Singleton<PlayFabManager>.Instance.combinedPlayerInfo.UserReadOnlyData.TryGetValue("FreeBundleClaimData", out UserDataRecord data))
            {
                // Check if this bundleId_vVersion is claimed
                string bVKey = string.Format("{0}_v{1}", cItem.ItemId, bundleVersion);

                if (data.Value.Contains(bVKey))
                    noticeDot.setDot(false, 0);
                else
                    // We haven't claimed the item BUT user data exists
                    noticeDot.setDot(true, 1);
            }
            else
            {
                // Nothing element exists, so we haven't claimed anything
                noticeDot.setDot(true, 1);
            }
        }
        else
            noticeDot.setDot(false, 0);
    }
}
