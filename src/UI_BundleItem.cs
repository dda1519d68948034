/*
 * Builds one shop tile for a store bundle. init looks up the catalog item, fills the name,
 * description and sale tag from its custom data, and adds one child tile per bundled item,
 * currency or result table. It hides the tile when the bundle is not visible to the player or is
 * past its expiry date. Prices arrive later: when the IAP store controller exists, a coroutine
 * waits for the bundle's product, then SetPrices writes the localized and crossout prices and
 * enables purchasing. Subclasses call base init first, then add their own art and text using the
 * panel and custom data it has filled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using ZombieRollerz;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class UI_BundleItem : UI_PurchaseableBundle
{
    /// <summary>
    /// Catalog item ID set by init, also used as the product ID looked up in the store controller,
    /// so it is only meaningful after init.
    /// </summary>
    public string BundleID
    {
        get { return cItem.ItemId; }
    }

    /// <summary>
    /// Disables the button and fully greys every UIToggleImageGreyScale under it; with no button
    /// assigned nothing happens.
    /// </summary>
    public override void setCannotPurchase()
    {
        if (purchaseButton != null)
        {
            purchaseButton.interactable = false;
            foreach (var it in purchaseButton.GetComponentsInChildren<UIToggleImageGreyScale>())
            {
                it.SetGreyScale(1f);
            }
        }
    }

    /// <summary>
    /// Counterpart of setCannotPurchase: greyscale 0 restores full colour.
    /// </summary>
    public override void setCanPurchase()
    {
        if (purchaseButton != null)
        {
            purchaseButton.interactable = true;
            foreach (var it in purchaseButton.GetComponentsInChildren<UIToggleImageGreyScale>())
            {
                it.SetGreyScale(0f);
            }
        }
    }

    public Image image_bundleBG;
    public Image image_leftFader;
    public Image image_rightFader;
    public Image image_purchaseButton;

    public TextMeshProUGUI bundleNameText;
    public Text bundleDescriptionText;
    public TextMeshProUGUI bundlePriceText;
    public Transform bundleItemPanel;
    public GameObject bundleItemPrefab;
    public Transform saleTag;
    public TextMeshProUGUI saleTagText;
    public GameObject crossoutGroup;
    public TextMeshProUGUI crossoutText;
    public Button purchaseButton;

    public GameObject loadingObject;

    public GameObject timerObject;
    public TextMeshProUGUI timerText;

    protected UI_BundlePanel myBundleShop;

    public virtual void init(StoreItem sItem, UI_BundlePanel bundlePanel)
    {
        // Kept so WaitForStoreController can ask the panel to reload the store.
        myBundleShop = bundlePanel;
        cItem = Singleton<PlayFabManager>.Instance.getCatalogItem(sItem.ItemId);
        cibi = cItem.Bundle;

        // Without a store controller the tile stays unpurchasable; otherwise prices are filled in
        // asynchronously.
        if (Purchaser.storeController == null)
        {
            setCannotPurchase();
        }
        else
        {
            // Started on GlobalGameController rather than this object, so the coroutine survives
            // this tile being deactivated further down; Unity stops a GameObject's coroutines when
            // it is deactivated.
            GlobalGameController.Instance.StartCoroutine(WaitForStoreController());
        }

        if (cibi != null)
        {
            // Name, description and item tiles are only filled for bundles tagged ItemBundle; for
            // other bundles cData is not loaded here.
            if (hasTag(sItem, "ItemBundle"))
            {
                cData = PlayFabManager.deserializeString(cItem.CustomData);
                bundleNameText.text = getValue(getKey("Name"));
                bundleDescriptionText.text = getValue(getKey("Description"));

                if (saleTag != null)
                {
                    // An empty SaleTagText hides the tag.
                    string str = getValue("SaleTagText");
                    if (string.IsNullOrEmpty(str))
                    {
                        saleTag.gameObject.SetActive(false);
                    }
                    else
                    {
                        saleTagText.text = str;
                        saleTag.gameObject.SetActive(true);
                    }
                }

                // Limited bundles never show the sale tag, even when SaleTagText is set.
                if (UI_BundleShop.getBundleCategory(cData) == UI_BundleShop.bundleCategory.limited)
                {
                    saleTag.gameObject.SetActive(false);
                }

                // Old children are destroyed before the display calls add item tiles, then
                // currency tiles, then a single mystery tile for result tables, in that order.
                clearPanel();
                displayItems(cibi.BundledItems);
                displayItems(cibi.BundledVirtualCurrencies);

                displayTableItems(cibi.BundledResultTables);
            }
        }

        // The tile is hidden when custom data was never loaded, or when the panel is not loading a
        // promotion and bundleIsVisibleToPlayer rejects the bundle; init still runs to the end.
        if (cData == null || (!bundlePanel.LoadPromotion && !bundleIsVisibleToPlayer(cData)))
        {
            this.gameObject.SetActive(false);
        }

        // expirationMDY holds three comma-separated integers in month, day, year order, and the
        // date is read as midnight of that day.
        if (cItem.Tags.Contains("Expires"))
        {
            if (cData == null)
            {
                cData = PlayFabManager.deserializeString(cItem.CustomData);
            }
            string dateString;
            if (!cData.TryGetValue("expirationMDY", out dateString))
            {
                dateString = string.Empty;
            }
            string[] splitDate = dateString.Split(',');
            int month = int.Parse(splitDate[0]);
            int day = int.Parse(splitDate[1]);
            int year = int.Parse(splitDate[2]);

            customDate expireDate = new customDate(year, month, day, 0, 0, 0);
            // Expired bundles are hidden; live ones start the countdown and show the timer.
            bool hasExpired = customDate.hasExpired(expireDate);
            m_ExpirationDate = expireDate;
            if (hasExpired)
            {
                this.gameObject.SetActive(false);
            }
            else
            {
                CalculateExpirationTime(expireDate);
                if (timerObject != null)
                {
                    timerObject.SetActive(true);
                }
            }
        }
        else
        {
            if (timerObject != null)
            {
                timerObject.SetActive(false);
            }
        }
        initialized = true;
    }

    /// <summary>
    /// If the purchaser needs reinitializing or the product is still unknown, this shows the
    /// spinner, hides the prices and asks the panel to reload the store (passing 3f). It then polls
    /// each frame until the product exists; if it never appears, the prices stay hidden.
    /// </summary>
    private IEnumerator WaitForStoreController()
    {
        if (Purchaser.Instance.NeedReinitialize || Purchaser.storeController.products.WithID(BundleID) == null)
        {
            loadingObject.SetActive(true);
            bundlePriceText.gameObject.SetActive(false);
            crossoutGroup.SetActive(false);
            myBundleShop.reinitLoadingStore(3f);
        }

        yield return new WaitUntil(() => Purchaser.storeController.products.WithID(BundleID) != null);

        loadingObject.SetActive(false);
        bundlePriceText.gameObject.SetActive(true);
        crossoutGroup.SetActive(true);
        SetPrices();
    }

    /// <summary>
    /// localizedPrice is a decimal in Unity IAP and is narrowed to float for expPrice.
    /// </summary>
    private void SetPrices()
    {
        Product p = Purchaser.storeController.products.WithID(BundleID);
        expPrice = (float) p.metadata.localizedPrice;
        bundlePriceText.text = p.metadata.localizedPriceString;

        if (crossoutGroup != null)
        {
            // CrossOutText is either an integer discount percent, from which the undiscounted
            // price is rebuilt, or literal text shown as is.
            string val = getValue("CrossOutText");

            if (string.IsNullOrEmpty(val))
            {
                crossoutGroup.gameObject.SetActive(false);
            }
            else
            {
                int discPercent;
                if (int.TryParse(val, out discPercent))
                {
                    if (saleTag != null)
                    {
                        saleTagText.text = string.Format(TextDatabase.Instance.uielementData.bundle_tagOff, discPercent);
                    }

                    // Rebuilds the pre-discount price, truncates it to whole units, subtracts 0.01
                    // and prefixes the first character of the localized price string: "$4.99" at
                    // 50 percent gives 9.98, then 9, then "$8.99".
                    crossoutText.text = string.Format("{1}{0:N2}", ((int) (expPrice / (100 - discPercent) * 100f)) - .01f, p.metadata.localizedPriceString[0]);
                }
                else
                {
                    crossoutText.text = val;
                }
                crossoutGroup.gameObject.SetActive(true);
            }
        }
        // Runs last, so a subclass override decides the final state; the pass tile uses this to
        // keep an owned pass unpurchasable.
        setCanPurchase();
    }

    /// <summary>
    /// Groups duplicate IDs so that each distinct item gets one tile carrying its count:
    /// ["a","b","a"] yields tiles a (2) and b (1), in first-seen order.
    /// </summary>
    public void displayItems(List<string> itemList)
    {
        if (itemList == null)
        {
            return;
        }

        var checkList = new List<string>();
        var countList = new List<int>();

        foreach (var itemID in itemList) // check for multiple instances of items
        {
            if (checkList.Contains(itemID)) // get rid of multiples
            {
                countList[checkList.FindIndex(ss => ss == itemID)]++;
            }
            else
            {
                checkList.Add(itemID);
                countList.Add(1);
            }
        }

        // count advances in step with checkList, so countList[count] is the count for the current
        // itemID.
        int count = 0;
        foreach (var itemID in checkList)
        {
            GameObject itemObject = Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
            itemObject.transform.SetParent(bundleItemPanel);
            itemObject.transform.localScale = Vector3.one;

            // IDs containing "random", in any letter case, become a mystery hero tile of amount 1,
            // and their duplicate count is not used.
            if (CustomMethods.ContainsString(itemID, "random", StringComparison.OrdinalIgnoreCase))
            {
                Reward currencyReward = new Reward(ItemType.randomHeroCharacter_1_1, 1);
                var loot = itemObject.GetComponent<UI_LootTemplate>();
                loot.setItem(currencyReward);
                loot.setToolTipText(TextDatabase.Instance.uielementData.mysteryItem);
            }
            else
            {
                ZombieRollerz.Item item = Singleton<PlayFabManager>.Instance.FindItemFromCatalogItem(Singleton<PlayFabManager>.Instance.getCatalogItem(itemID));
                UI_LootTemplate loot = itemObject.GetComponent<UI_LootTemplate>();
                loot.setItem(new ItemMetaData(item.ItemId, string.Empty, countList[count]));
                loot.setToolTipText(item.GetDisplayName());

                // For hero items, the icon is replaced with the hero template's dialog icon when
                // that template exists.
                if (item is HeroItem)
                {
                    int heroID = ((HeroItem) item).heroID;
                    Hero h = Singleton<HeroPool>.Instance.GetHeroTemplate(heroID);
                    if (h != null)
                    {
                        loot.setIconAndTooltipOnly(h.DialogIcon, item.GetDisplayName());
                    }
                }
            }
            count++;
        }
    }

    /// <summary>
    /// All result tables collapse into one mystery tile whose amount is the number of tables, so
    /// three tables show one tile of 3.
    /// </summary>
    public void displayTableItems(List<string> tableList)
    {
        if (tableList == null || tableList.Count == 0)
        {
            return;
        }

        GameObject itemObject = Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
        itemObject.transform.SetParent(bundleItemPanel);
        itemObject.transform.localScale = Vector3.one;

        Reward currencyReward = new Reward(ItemType.randomHeroCharacter_1_1, tableList.Count);
        var loot = itemObject.GetComponent<UI_LootTemplate>();
        loot.setItem(currencyReward);
        loot.setToolTipText(TextDatabase.Instance.uielementData.mysteryItem);
    }

    /// <summary>
    /// Adds one tile per currency code; the uint amount is cast to int for Reward.
    /// </summary>
    public void displayItems(Dictionary<string, uint> currencyList)
    {
        if (currencyList == null)
        {
            return;
        }

        foreach (var item in currencyList)
        {
            GameObject itemObject = Instantiate(bundleItemPrefab, Vector3.zero, Quaternion.identity);
            itemObject.transform.SetParent(bundleItemPanel);
            itemObject.transform.localScale = Vector3.one;

            ItemType currencyType = Singleton<PlayFabManager>.Instance.cCodeToCurrency(item.Key);
            Reward currencyReward = new Reward(currencyType, (int) item.Value);
            var loot = itemObject.GetComponent<UI_LootTemplate>();
            loot.setItem(currencyReward);
        }
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the children are still listed under the
    /// panel until then.
    /// </summary>
    public void clearPanel()
    {
        foreach (Transform child in bundleItemPanel)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Returns the image_url_main custom-data value, or an empty string when the key is absent;
    /// cData must already be loaded. Subclasses pass the result to GetIcon.
    /// </summary>
    public string bundleMainImageString()
    {
        string test;
        if (!cData.TryGetValue("image_url_main", out test))
        {
            test = string.Empty;
        }
        return test;
    }

    /// <summary>
    /// Returns early unless both timer fields are assigned. From one day up it shows days, hours
    /// and minutes; below a day it shows hours, minutes and seconds. 90061 seconds gives 1 day, 1
    /// hour, 1 minute; 3661 gives 1 hour, 1 minute, 1 second.
    /// </summary>
    protected override void setLimitedTime(float secondsRemaining)
    {
        if (timerText == null || timerObject == null)
        {
            return;
        }
        timerObject.SetActive(true);

        int daysRemaining = (int) (secondsRemaining / (60f * 60f * 24f));
        if (daysRemaining > 0)
        {
            timerText.text = string.Format("{0}:{1}:{2}",
                                           string.Format(TextDatabase.Instance.uielementData.remainingTimeD, daysRemaining),
                                           string.Format(TextDatabase.Instance.uielementData.remainingTimeH, (int) (secondsRemaining % (60f * 60f * 24f) / (60f * 60f))),
                                           string.Format(TextDatabase.Instance.uielementData.remainingTimeM, (int) (secondsRemaining % (60f * 60f * 24f) % (60f * 60f) / 60f)));
        }
        else
        {
            timerText.text = string.Format("{0}:{1}:{2}",
                                           string.Format(TextDatabase.Instance.uielementData.remainingTimeH, (int) (secondsRemaining % (60f * 60f * 24f) / (60f * 60f))),
                                           string.Format(TextDatabase.Instance.uielementData.remainingTimeM, (int) (secondsRemaining % (60f * 60f * 24f) % (60f * 60f) / 60f)),
                                           string.Format(TextDatabase.Instance.uielementData.remainingTimeS, (int) (secondsRemaining % (60f * 60f * 24f) % (60f * 60f) % 60f)));
        }
    }
}
