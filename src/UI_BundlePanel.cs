/*
 * Fills a scrolling store panel with bundle cards built from PlayFab store data, using three tabs
 * to filter the items into bundles, hero stones and passes. Data comes either from the PlayFab
 * store cache through initLoadingStore or from a store callback that waits for ItemPool to
 * initialize. Both paths end in loadStore, which rebuilds the list and can also build a promoted
 * item for the overlay promotion panel. While no cache exists, a pending placeholder is shown, and
 * loadStore destroys it once data arrives. After each rebuild a coroutine waits for every
 * purchaseable bundle to initialize, then shows a "no bundles" entry if nothing is visible.
 */
using PlayFab.ClientModels;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_BundlePanel : UI_Panel {
    public string StoreID;
    public GameObject closeButton;
    public Transform contentList;
    public GameObject[] bundleItemPrefabs;

    [Header("Styles")]
    public UI_BundleItemStyle style_normal;
    public UI_BundleItemStyle style_limited;

    [Header("Package Tab")]
    public Button button_package;
    public TMPro.TextMeshProUGUI text_package;
    public Image myImage_package;
    public UI_NoticeDot packageDot;

    [Header("Herostone Tab")]
    public Button button_herostone;
    public TMPro.TextMeshProUGUI text_herostone;
    public Image myImage_herostone;
    public UI_NoticeDot herostoneDot;

    [Header("Passes Tab")]
    public Button button_cards;
    public TMPro.TextMeshProUGUI text_cards;
    public Image myImage_cards;
    public UI_NoticeDot cardsDot;

    [Header("Tab Images")]
    public Sprite tabOn;
    public Sprite tabOff;

    [Header("Pending stuff")]
    public GameObject pendingPrefab;
    private GameObject pendingReference;
    public GameObject noBundlesText;

    /// <summary>
    /// Set while loadStoreCoroutine waits for ItemPool, so store results that arrive during that
    /// wait are dropped rather than queued.
    /// </summary>
    private bool coroutineWaiting = false;
    /// <summary>
    /// Promotion state is stored by displayPromotionPanel and read by loadStore, so it must be set
    /// before the store loads; displayPanel clears it.
    /// </summary>
    private bool loadPromotion = false;
    private bool promotionIsLimited = false;
    private string promotionItemID;
    private string promotionDialogue;

    public enum filterType {
        bundles,
        herostones,
        cards
    }
    private filterType currentFilter;

    protected bool isReinitializingLoadingStore;

    public bool LoadPromotion {
        get {
            return loadPromotion;
        }
    }

    public bool canShowPass () {
        // Passes are hidden while the running version is under censorship.
        return !Singleton<GlobalGameController>.Instance.IsCurrentVersionUnderCensorship;
    }

    /// <summary>
    /// Besides answering whether the hero stone tab is unlocked by the tutorial, this also lights
    /// the hero stone notice dot when the player's meta info asks for it.
    /// </summary>
    public bool canShowStones () {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.showHeroStoneDot) {
            herostoneDot.setDot(true, 1);
        }
        return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.heroStone;
    }

    /// <summary>
    /// Greys out and locks all three tabs, as displayPanel does before a load; enableButtons undoes
    /// this when loadStore runs.
    /// </summary>
    public void disableButtons () {
        button_herostone.interactable = false;
        button_package.interactable = false;
        button_cards.interactable = false;
        myImage_package.sprite = tabOff;
        myImage_herostone.sprite = tabOff;
        myImage_cards.sprite = tabOff;
    }

    /// <summary>
    /// Tabs that fail their checks are deactivated entirely, and the rest are made interactable
    /// again. The highlight is then restored to the tab that matches currentFilter, so the filter
    /// survives a reload.
    /// </summary>
    public void enableButtons () {
        if (!canShowPass()) {
            button_cards.gameObject.SetActive(false);
        }
        if (!canShowStones()) {
            button_herostone.gameObject.SetActive(false);
        }

        button_herostone.interactable = true;
        button_package.interactable = true;
        button_cards.interactable = true;
        myImage_package.sprite = tabOff;
        myImage_herostone.sprite = tabOff;
        myImage_cards.sprite = tabOff;
        if(currentFilter == filterType.bundles) {
            setPackageButton();
        }
        if (currentFilter == filterType.herostones) {
            setAsciotaButton();
        }
        if(currentFilter == filterType.cards) {
            setCardButton();
        }
    }

    private void setPackageButton () {
        currentFilter = filterType.bundles;
        myImage_package.sprite = tabOn;
        myImage_herostone.sprite = tabOff;
        myImage_cards.sprite = tabOff;
    }

    /// <summary>
    /// Opening the hero stone tab clears the persistent dot flag and its dot, then asks the ark
    /// panel to recount its bundle notice dots.
    /// </summary>
    private void setAsciotaButton () {
        Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.showHeroStoneDot = false;
        herostoneDot.setDot(false, 0);
        SingleInstance<MapCanvas>.Instance.UIArkPanel.recountBundleNoticeDots();
        currentFilter = filterType.herostones;
        myImage_package.sprite = tabOff;
        myImage_herostone.sprite = tabOn;
        myImage_cards.sprite = tabOff;
    }

    private void setCardButton () {
        currentFilter = filterType.cards;
        myImage_package.sprite = tabOff;
        myImage_herostone.sprite = tabOff;
        myImage_cards.sprite = tabOn;
    }

    /// <summary>
    /// Each press selects a filter first and then reloads, because loadStore reads currentFilter to
    /// decide which items to show.
    /// </summary>
    public void pressPackageButton() {
        setPackageButton();
        initLoadingStore();
    }

    public void pressAsciotaButton() {
        setAsciotaButton();
        initLoadingStore();
    }

    public void pressCardButton () {
        setCardButton();
        initLoadingStore();
    }

    void onStoreReceiveCurrencyItems(PlayFabManager.ReceiveStoreDataResult result) {
        // Only results for this panel's StoreID are used.
        if (!coroutineWaiting && result.storeID == StoreID) {
            StartCoroutine(loadStoreCoroutine(result));
        }
    }

    IEnumerator loadStoreCoroutine(PlayFabManager.ReceiveStoreDataResult result) {
        coroutineWaiting = true;
        yield return new WaitUntil(() => Singleton<ItemPool>.Instance.initialized);
        loadStore(result);
        coroutineWaiting = false;
    }

    /// <summary>
    /// Matches children by UI_BundleItem.BundleID and returns null when no child matches.
    /// </summary>
    GameObject findBundleObject(string name) {
        foreach (Transform child in contentList) {
            if (child.GetComponent<UI_BundleItem>().BundleID == name) {
                return child.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Destroys the current cards and any pending placeholder, then builds one card per store item
    /// that passes the tab filter.
    /// </summary>
    void loadStore(PlayFabManager.ReceiveStoreDataResult data) {
        enableButtons();
        clearPanel();
        if(pendingReference != null) {
            GameObject.Destroy(pendingReference);
        }
        GameObject promotionBundle = null;
        StoreItem promotionStoreItem = null;

        foreach(StoreItem item in data.itemList) {
            CatalogItem catalogItem = Singleton<PlayFabManager>.Instance.getCatalogItem(item.ItemId);

            var data_cat = PlayFabManager.deserializeString(catalogItem.CustomData);

            bool shouldShow = false;
            // Tag rules: an item tagged "Pass" shows only under cards, even if it also has
            // "HeroStoneBundle"; "HeroStoneBundle" alone shows only under herostones; an item with
            // neither tag shows under bundles.
            if (currentFilter == filterType.bundles) {
                if (!catalogItem.Tags.Contains("HeroStoneBundle") && !catalogItem.Tags.Contains("Pass")) {
                    shouldShow = true;
                }
            }else if(currentFilter == filterType.herostones) {
                if (catalogItem.Tags.Contains("HeroStoneBundle") && !catalogItem.Tags.Contains("Pass")) {
                    shouldShow = true;
                }
            } else if (currentFilter == filterType.cards) {
                if (catalogItem.Tags.Contains("Pass")) {
                    shouldShow = true;
                }
            }

            // The catalog item's BundleStyle custom data picks the prefab, for example "2" selects
            // bundleItemPrefabs[2]; a missing or non-numeric value falls back to index 0.
            GameObject prefab = bundleItemPrefabs[0];
            var bundleStyleAsString = UI_PurchaseableBundle.S_getValue(data_cat, "BundleStyle");
            int bundleStyle = 0;
            if (!int.TryParse(bundleStyleAsString, out bundleStyle)) {    
                
                bundleStyle = 0;
                prefab = bundleItemPrefabs[bundleStyle];
            } else {
                prefab = bundleItemPrefabs[bundleStyle];
            }

            // The promoted item is found among all store items, not only the ones that pass the
            // current tab filter.
            if (loadPromotion && item.ItemId == promotionItemID) {
                promotionBundle = prefab;
                promotionStoreItem = item;
            }

            if (shouldShow) {
                GameObject prefabBundle = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
                prefabBundle.transform.SetParent(contentList);
                prefabBundle.transform.localScale = Vector3.one;
                prefabBundle.GetComponent<UI_BundleItem>().init(item, this);
            }
        }
       
        closeButton.SetActive(true);

        // Started after the cards are created so the coroutine can collect their
        // UI_PurchaseableBundle components.
        StartCoroutine(checkInitialized());

         // The promotion copy is created with no parent and handed to the overlay promotion panel.
         // If the promoted ID is not in this store, that panel is hidden instead.
         if (loadPromotion) {
            if(promotionBundle != null && promotionStoreItem != null) {
                GameObject prefabBundle = GameObject.Instantiate(promotionBundle);
                prefabBundle.GetComponent<UI_BundleItem>().init(promotionStoreItem, this);
                prefabBundle.GetComponent<UI_BundleItem>().IsPromotionItem = true;

                // Styles are applied after init, so they override whatever look init set on the
                // item.
                if (promotionIsLimited) {
                    style_limited.applyStyle(prefabBundle.GetComponent<UI_BundleItem>());
                } else {                   
                    style_normal.applyStyle(prefabBundle.GetComponent<UI_BundleItem>());
                }

                SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.loadItem(prefabBundle);
            }
            else {
                SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.hidePanel();
            }
        }
    }

    /// <summary>
    /// The flag makes overlapping calls do nothing: a second call during the delay is ignored, not
    /// deferred.
    /// </summary>
    public IEnumerator reinitLoadingStore (float delay) {
        if (!isReinitializingLoadingStore) {
            isReinitializingLoadingStore = true;
            yield return new WaitForSeconds(delay);
            initLoadingStore();
            isReinitializingLoadingStore = false;
        }
    }

    /// <summary>
    /// Children without a UI_BundleItem, such as the placeholder or the empty text, are skipped.
    /// </summary>
    public void setAllBundlesToUnpurchaseable () {
        foreach (Transform t in contentList) {
            var bItem = t.GetComponent<UI_BundleItem>();
            if (bItem != null) {
                bItem.setCannotPurchase();
            }
        }
    }

    public void setAllBundlesToPurchaseable () {
        foreach (Transform t in contentList) {
            var bItem = t.GetComponent<UI_BundleItem>();
            if (bItem != null) {
                bItem.setCanPurchase();
            }
        }
    }

    public void clearPanel() {
        foreach (Transform child in contentList) {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// A normal open clears the promotion flag so that loadStore leaves the promotion panel alone.
    /// </summary>
    public void displayPanel() {
        loadPromotion = false;
        disableButtons();
        initLoadingStore();
        showPanel();
    }

    /// <summary>
    /// When the store is already cached, the promotion is built at once. Otherwise the promotion
    /// panel is cleared and given the pending placeholder, which loadStore later destroys when the
    /// store result arrives.
    /// </summary>
    public void displayPromotionPanel(string promotedItemID, string dialogueID, bool isLimited = false) {
        loadPromotion = true;
        promotionIsLimited = isLimited;
        promotionItemID = promotedItemID;
        promotionDialogue = dialogueID;

        SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.showPanel();

        if (Singleton<PlayFabManager>.Instance.getStoreCache(StoreID) != null) {
            loadStore(Singleton<PlayFabManager>.Instance.getStoreCache(StoreID));
        } else {
            SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.clearPanel();
            if (pendingReference == null) {
                pendingReference = GameObject.Instantiate(pendingPrefab, SingleInstance<UI_CanvasOverlay>.Instance.bundlePromotionPanel.contentList);
                pendingReference.transform.localScale = Vector3.one;
            }
        }
    }

    /// <summary>
    /// A cache hit loads synchronously. Otherwise the list is cleared and one placeholder is added,
    /// and the null check keeps repeated calls from adding more.
    /// </summary>
    public void initLoadingStore() {
        if (Singleton<PlayFabManager>.Instance.getStoreCache(StoreID) != null) {
            loadStore(Singleton<PlayFabManager>.Instance.getStoreCache(StoreID));
        } else {
            clearPanel();
            if (pendingReference == null) {
                pendingReference = GameObject.Instantiate(pendingPrefab, contentList);
                pendingReference.transform.localScale = Vector3.one;
            }
        }
    }

    public void hidePanel() {
        clearPanel();
        base.hidePanel();
    }

    /// <summary>
    /// The array is taken when the coroutine starts, so only bundles present at that moment are
    /// waited on.
    /// </summary>
    public IEnumerator checkInitialized() {
        UI_PurchaseableBundle[] bundleItems = GetComponentsInChildren<UI_PurchaseableBundle>();
        yield return new WaitUntil(() => {
            for (int i = 0; i < bundleItems.Length; i++) {
                if (!bundleItems[i].Initialized) {
                    return false;
                }                
            }
            return true;
        });
        checkEmptyPanel();
    }

    /// <summary>
    /// Any child whose own active flag is set counts as content. If none is active, for example
    /// when every card hid itself during init, the localized "no bundles" text is added to the
    /// list.
    /// </summary>
    public void checkEmptyPanel() {
        bool active = true;
        foreach (Transform child in contentList) {
            if (child.gameObject.activeSelf) {
                active = false;
            }
        }
        if (active) {
            GameObject bundlesText = GameObject.Instantiate(noBundlesText, Vector3.zero, Quaternion.identity);
            bundlesText.transform.SetParent(contentList);
            bundlesText.transform.localScale = Vector3.one;
            bundlesText.GetComponentInChildren<Text>().text = Singleton<TextDatabase>.Instance.uielementData.noBundles;
        }
    }
}

[System.Serializable]
public class UI_BundleItemStyle {
    public Sprite image_bundleBG;
    public Sprite image_fader;
    public Sprite image_purchaseButton;
    public TMPro.TMP_FontAsset font_purchaseButton;
    public Material material_purchaseButton;
    public TMPro.TMP_FontAsset font_crossoutButton;
    public Material material_crossoutButton;

    public Color textColor_Description;

    /// <summary>
    /// The single fader sprite is used on both the left and right faders, and the price and
    /// crossout texts each get their font together with its matching material.
    /// </summary>
    public void applyStyle(UI_BundleItem item) {
        item.image_bundleBG.sprite = image_bundleBG;
        item.image_leftFader.sprite = image_fader;
        item.image_rightFader.sprite = image_fader;
        item.image_purchaseButton.sprite = image_purchaseButton;
        item.bundlePriceText.font = font_purchaseButton;
        item.bundlePriceText.fontMaterial = material_purchaseButton;
        item.crossoutText.font = font_crossoutButton;
        item.crossoutText.fontMaterial = material_crossoutButton;
        item.bundleDescriptionText.color = textColor_Description;
    }
}
