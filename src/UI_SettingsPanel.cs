/*
 * Fills a profile panel with player details, a statistics list and an inventory grid, and switches
 * between its four social sub-panels. `init` clears the old rows and starts two coroutines that
 * build one row per frame. `OnEnable` and `updateInventory` later bring the inventory in line with
 * the player's bank and item list through `updateInventoryItems`. `inventoryItemList` holds the
 * same UI_LootTemplate objects as the children of `inventoryPanel`. `SortInventory` is the step
 * that makes them visible and sets their sibling order. The `hasLoaded`, `isUpdating` and
 * `inventoryLoadRoutine` fields keep a full load and an incremental update from running over each
 * other.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;

public class UI_SettingsPanel : MonoBehaviour
{

    public UI_PlayerInformationPanel playerInfoPanel;

    [Header("Buttons")]
    public Sprite buttonOn;
    public Sprite buttonOff;
    public Image myselfButtonImage, friendButtonImage, findButtonImage, messageButtonImage;
    public Button signoutBtn;

    public GameObject shareButton, profileButton, redeemCodeButton;
    [Header("Debug")]
    public Button backButton;

    [Header("SubPanels")]
    public GameObject myselfPanel, friendPanel, findPanel, messagePanel, lockPanel;

    [Header("Inventory")]
    public GameObject inventoryPanel;
    public GameObject inventoryItemPrefab;
    /// <summary>
    /// One entry per inventory row, in display order once sorted. It stays null until `init` runs,
    /// and `OnEnable` uses that null to tell that no load was ever started.
    /// </summary>
    List<UI_LootTemplate> inventoryItemList;

    [Header("Statistics")]
    public GameObject statisticsPanel;
    public GameObject statisticsItemPrefab;

    public List<string> invalidItems;

    float lastCheckHeightTime;

    #region Stats Initialize
    /// <summary>
    /// Resets the whole panel. It opens the Myself tab first, fills the name and signature from
    /// saved meta info, then rebuilds statistics and inventory from scratch. `Destroy` is deferred
    /// to the end of the frame, so old rows are gone before the new coroutines add rows in later
    /// frames.
    /// </summary>
    public void init()
    {
        //init types:
        pressMyselfButton();
        playerInfoPanel.init();
        updatePlayerID();
        playerInfoPanel.CurrentNameText.text = GlobalGameController.Instance.CurrentPlayer.metaInfo.savedDisplayName;
        playerInfoPanel.playerDescText.text = GlobalGameController.Instance.CurrentPlayer.metaInfo.savedSignature;
        lockPanel.GetComponentInChildren<Text>().text = TextDatabase.Instance.uielementData.social_lock_d;

        foreach (Transform child in statisticsPanel.transform)
        {
            Destroy(child.gameObject);
        }
        inventoryItemList = new List<UI_LootTemplate>();
        // Only one inventory load may fill `inventoryItemList` at a time. A previous load still
        // running would otherwise add duplicate rows to the new list.
        if (inventoryLoadRoutine != null)
        {
            StopCoroutine(inventoryLoadRoutine);
        }
        inventoryLoadRoutine = StartCoroutine(loadInventoryItems());
        StartCoroutine(loadStatistics());
    }

    public void updatePlayerID()
    {
        // The username label ends with the "ID: " caption. The ID value itself goes in the
        // separate `playerIDText` field.
        playerInfoPanel.playerUsernameText.text = TextDatabase.Instance.uielementData.username + ": " + GlobalGameController.Instance.CurrentPlayer.metaInfo.savedUsername + "    ID: ";
        playerInfoPanel.playerIDText.text = GlobalGameController.Instance.CurrentPlayer.metaInfo.savedID;
    }

    /// <summary>
    /// Runs on every activation. The redeem button is hidden under censorship, the back button only
    /// shows in debug builds, and the share button is always hidden here.
    /// </summary>
    private void OnEnable()
    {

        playerInfoPanel.init();
        if (GlobalGameController.Instance.IsCurrentVersionUnderCensorship)
        {
            redeemCodeButton.SetActive(false);
        }

        shareButton.SetActive(false);
        if (!Debug.isDebugBuild)
        {
            backButton.gameObject.SetActive(false);
        }

        // `hasLoaded` is set only when a full load ran to its end, so only then is an incremental
        // update enough.
        if (hasLoaded)
        {
            //there are items, to be checked if updated
            StartCoroutine(updateInventoryItems());
        }
        else if (inventoryItemList != null)
        {
            // A load started by init was cut off when the panel was disabled; rebuild it.
            inventoryItemList = new List<UI_LootTemplate>();
            inventoryLoadRoutine = StartCoroutine(loadInventoryItems());
        }
    }

    /// <summary>
    /// Unity stops this object's coroutines when it is disabled, so an `updateInventoryItems` run
    /// cut off midway would leave `isUpdating` true and block every later update.
    /// </summary>
    private void OnDisable()
    {
        isUpdating = false;
    }

    /// <summary>
    /// Builds one row per tracked statistic, then four rows per hero, yielding a frame after each
    /// so large lists do not stall one frame.
    /// </summary>
    public IEnumerator loadStatistics()
    {
        foreach (Statistics.trackValue tv in Statistics.Instance.stats)
        {
            // The statistic's enum name is lowered to letters only and used as a text key. A
            // statistic with no entry in `uielementDict` gets no row.
            string statKey = CustomMethods.KeepAlphabeticalAndTransToLower(tv.statisticName.ToString());
            string statName = string.Empty;
            if (TextDatabase.Instance.uielementDict.TryGetValue(statKey, out statName))
            {
                if (tv.statisticName != Statistics.trackedStatistic.S_Highest_Survival_Phase && tv.statisticName != Statistics.trackedStatistic.S_None)
                {
                    createStatItem(statName, tv.value, tv);
                }

            }
            yield return null;
        }

        //StatisticsForEachHero
        foreach(Hero hero in GlobalGameController.Instance.CurrentPlayer.heroInventory.Heros)
        {
			// Hero ID 10000 and negative IDs get no statistic rows.
			if (hero.ID == 10000 || hero.ID < 0) {
				continue;
			}
            // The hero's display name comes from its lowered alphabetic name plus "_s". The
            // indexer throws `KeyNotFoundException` if that key is absent. These rows use the
            // overload without a `trackValue`.
            createStatItem(string.Format(TextDatabase.Instance.uielementData.herouses, TextDatabase.Instance.uielementDict[CustomMethods.KeepAlphabeticalAndTransToLower(hero.Name) + "_s"]), hero.uses);
            createStatItem(string.Format(TextDatabase.Instance.uielementData.heroskilluses, TextDatabase.Instance.uielementDict[CustomMethods.KeepAlphabeticalAndTransToLower(hero.Name) + "_s"]), hero.skillUses);
            createStatItem(string.Format(TextDatabase.Instance.uielementData.herokills, TextDatabase.Instance.uielementDict[CustomMethods.KeepAlphabeticalAndTransToLower(hero.Name) + "_s"]), hero.kills);
            createStatItem(string.Format(TextDatabase.Instance.uielementData.herodeaths, TextDatabase.Instance.uielementDict[CustomMethods.KeepAlphabeticalAndTransToLower(hero.Name) + "_s"]), hero.deaths);
            
            yield return null;
        }
    }

    /// <summary>
    /// True once `loadInventoryItems` has finished. It is never reset here, so every later enable
    /// takes the incremental update path.
    /// </summary>
    bool hasLoaded = false;
    /// <summary>
    /// Guards `updateInventoryItems` so only one run works on `inventoryItemList` at a time.
    /// </summary>
    bool isUpdating;
    /// <summary>
    /// Handle of the running full load, kept so `init` can stop it before starting another.
    /// </summary>
    Coroutine inventoryLoadRoutine;
    /// <summary>
    /// Full rebuild of the inventory rows, one bank entry or item per frame. Rows are created
    /// hidden so the grid does not show them in arrival order. `SortInventory` then orders and
    /// reveals them all at once.
    /// </summary>
    public IEnumerator loadInventoryItems()
    {
        foreach (Transform child in inventoryPanel.transform)
        {
            Destroy(child.gameObject);
        }
        Dictionary<ItemType, int> tempBank = GlobalGameController.Instance.CurrentPlayer.bank;
        // The bank is walked by index with `ElementAt` rather than `foreach`. A dictionary
        // enumerator held across a `yield` would throw if the bank changed between frames.
        for (int j = 0; j < tempBank.Count; j++)
        {
            KeyValuePair<ItemType, int> kvp = tempBank.ElementAt(j);
            // Only weekly and survival tickets with a positive count become bank rows. Other bank
            // currencies are not shown.
            if (kvp.Key == ItemType.weeklyTicket || kvp.Key == ItemType.survivalTicket)
            {
                if (kvp.Value > 0)
                {
                    UI_LootTemplate lootTemp = createInventoryItem(kvp.Key);
                    inventoryItemList.Add(lootTemp);
                    lootTemp.gameObject.SetActive(false);
                }
            }

            yield return null;
        }
        for (int i = 0; i < GlobalGameController.Instance.CurrentPlayer.items.Count; i++)
        {
            ItemMetaData imd = GlobalGameController.Instance.CurrentPlayer.items[i];
            // An item gets a row only if it passes `isValidInventoryItem` and has `amount` above
            // zero.
            if (isValidInventoryItem(imd) && imd.amount > 0)
            {
                UI_LootTemplate lootTemp = createInventoryItem(imd);
                inventoryItemList.Add(lootTemp);
                lootTemp.gameObject.SetActive(false);
            }

            yield return null;
        }

        SortInventory();

        hasLoaded = true;
    }
    #endregion

    /// <summary>
    /// Returns false, meaning keep the row, when the row's item type is any key of the bank,
    /// whatever its count. It also keeps rows whose matching item metadata has `amount` above zero.
    /// Example: `imd` null and the type not in the bank gives true, so the row is removed.
    /// </summary>
    public bool shouldRemove(ItemMetaData imd, ItemType it)
    {
        if (GlobalGameController.Instance.CurrentPlayer.bank.ContainsKey(it))
        {
            return false;
        }
            
        if (imd != null && imd.amount > 0)
        {
            return false;
        }
        return true;
    }

    public void updateInventory()
    {
        StartCoroutine(updateInventoryItems());
    }

    /// <summary>
    /// Incremental sync in three passes. First it adds missing bank tickets, then it removes stale
    /// rows, then it adds new items. After that it re-sorts, which also re-activates every row.
    /// </summary>
    public IEnumerator updateInventoryItems()
    {
        if (isUpdating)
        {
            yield break;
        }
        isUpdating = true;

        Dictionary<ItemType, int> tempBank = GlobalGameController.Instance.CurrentPlayer.bank;
        for (int i = 0; i < tempBank.Count; i++)
        {
            KeyValuePair<ItemType, int> kvp = tempBank.ElementAt(i);
            // A bank ticket already shown is matched by item type, so at most one row per ticket
            // type is added here.
            if (inventoryItemList.Find(uilt => uilt.MyItem.Type == kvp.Key) == null)
            {
                if (kvp.Key == ItemType.weeklyTicket || kvp.Key == ItemType.survivalTicket)
                {
                    if (kvp.Value > 0)
                    {
                        UI_LootTemplate lootTemp = createInventoryItem(kvp.Key);
                        inventoryItemList.Add(lootTemp);
                    }
                }
            }
            yield return null;
        }
        // Removal walks backwards so `RemoveAt(i)` only shifts entries that were already checked.
        // This pass has no `yield`, so it finishes within one frame.
        for (int i = inventoryItemList.Count - 1; i >= 0; i--)
        {
            UI_LootTemplate lootTemp = inventoryItemList[i];
            // Rows are matched to player items by `ItemId`. A bank ticket row without a matching
            // item is kept by `shouldRemove` through its bank key.
            ItemMetaData imd = GlobalGameController.Instance.CurrentPlayer.items.Find(imdt => imdt.id == lootTemp.MyItem.ItemId);
            if (shouldRemove(imd, lootTemp.MyItem.Type))
            {
                Destroy(lootTemp.gameObject);
                inventoryItemList.RemoveAt(i);
            }
        }
        for (int i = 0; i < GlobalGameController.Instance.CurrentPlayer.items.Count; i++)
        {
            ItemMetaData imd = GlobalGameController.Instance.CurrentPlayer.items[i];
            // Items already shown are matched by id, so an existing row is never duplicated. New
            // rows get `updateInventoryItem` called on them straight away.
            if (imd != null && inventoryItemList.Find(uilt => uilt.MyItem.ItemId == imd.id) == null)
            {
                if (imd.amount > 0 && isValidInventoryItem(imd))
                {
                    if (imd.amount > 0)
                    {
                        UI_LootTemplate lootTemp = createInventoryItem(imd);
                        inventoryItemList.Add(lootTemp);
                        lootTemp.updateInventoryItem();
                    }
                }
            }
            yield return null;
        }
        SortInventory();
        isUpdating = false;
    }

    /// <summary>
    /// Orders rows by item type, then by a per-class key, then activates them and sets each sibling
    /// index to its list position so the layout follows the sorted order.
    /// </summary>
    private void SortInventory()
    {
        inventoryItemList.Sort((x, y) =>
        {
            // A row without an item compares equal to everything, so its place among the others is
            // left to the sort.
            if(x.MyItem == null || y.MyItem == null)
            {
                return 0;
            }

            int result = x.MyItem.Type.CompareTo(y.MyItem.Type);
            if (result != 0)
                return result;

            // From here on x and y have equal types, and y is cast to x's class. This relies on
            // one ItemType always belonging to one class; otherwise the cast throws
            // `InvalidCastException`.
            if (x.MyItem is SoulStone)
            {
                SoulStone s1 = (SoulStone)x.MyItem, s2 = (SoulStone)y.MyItem;
                return s1.heroID.CompareTo(s2.heroID);
            }
            else if (x.MyItem is PowerupStone)
            {
                PowerupStone p1 = (PowerupStone)x.MyItem, p2 = (PowerupStone)y.MyItem;

                // Powerup stones order by genre, then tier. Example: same genre, tier 1 against
                // tier 3 gives a negative result, so tier 1 comes first.
                result = p1.genre.CompareTo(p2.genre);
                if (result != 0)
                    return result;

                result = p1.tier.CompareTo(p2.tier);
                return result;
            }
            else if (x.MyItem is IEvolvable)
            {
                IEvolvable ev1 = (IEvolvable)x.MyItem, ev2 = (IEvolvable)y.MyItem;
                return ev1.Tier.CompareTo(ev2.Tier);
            }
            else if (x.MyItem is SuperDust)
            {
                // Super dust orders by element, then rarity. When both are equal, control falls
                // through to the final return of 0.
                result = (x.MyItem as SuperDust).Element.CompareTo((y.MyItem as SuperDust).Element);
                if (result != 0)
                    return result;
                result = (x.MyItem as SuperDust).Rarity.CompareTo((y.MyItem as SuperDust).Rarity);
                if (result != 0)
                    return result;

            }
            else if (x.MyItem is GachaTicket)
            {
                GachaTicket gt1 = (GachaTicket)x.MyItem, gt2 = (GachaTicket)y.MyItem;
                return gt1.ItemId.CompareTo(gt2.ItemId);
            }
            return 0;
        });
        // Each row is activated here, including rows created hidden by `loadInventoryItems`.
        for (int i = 0; i < inventoryItemList.Count; i++)
        {
            inventoryItemList[i].gameObject.SetActive(true);
            inventoryItemList[i].transform.SetSiblingIndex(i);
        }
    }

    #region Panel Switches
    /// <summary>
    /// Each tab press first resets all four button sprites and hides all five sub-panels, so
    /// exactly one tab is highlighted and at most one panel shows.
    /// </summary>
    public void pressMyselfButton()
    {
        turnOffAllButtons();
        disableAllSubPanels();

        myselfButtonImage.sprite = buttonOn;
        myselfPanel.SetActive(true);

    }
    public void pressFriendButton()
    {
        turnOffAllButtons();
        disableAllSubPanels();

        friendButtonImage.sprite = buttonOn;
        // Friend and Find stay gated until `unlocksocial` is set. The lock panel shows instead,
        // while the tab's button still shows as on. Opening the friend panel also asks
        // `PlayFabManager` for the friends list.
        if (GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.unlocksocial)
        {
            friendPanel.SetActive(true);
            PlayFabManager.Instance.GetFriendsList();
        }
        else
            lockPanel.SetActive(true);
    }
    public void pressFindButton()
    {
        turnOffAllButtons();
        disableAllSubPanels();

        findButtonImage.sprite = buttonOn;
        if (GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.unlocksocial)
        {
            findPanel.SetActive(true);
        }
        else
            lockPanel.SetActive(true);
    }
    public void pressMessageButton()
    {
        turnOffAllButtons();
        disableAllSubPanels();

        messageButtonImage.sprite = buttonOn;
        messagePanel.SetActive(true);
    }
    public void disableAllSubPanels()
    {
        myselfPanel.SetActive(false);
        friendPanel.SetActive(false);
        findPanel.SetActive(false);
        messagePanel.SetActive(false);
        lockPanel.SetActive(false);
    }
    public void turnOffAllButtons()
    {
        myselfButtonImage.sprite = buttonOff;
        friendButtonImage.sprite = buttonOff;
        findButtonImage.sprite = buttonOff;
        messageButtonImage.sprite = buttonOff;
    }
    #endregion

    /// <summary>
    /// An item is hidden when its id is in the `invalidItems` list, or when its catalog entry
    /// carries the `NotInventory` or `NotVisible` tag or is a bundle. An item with no catalog entry
    /// at all counts as valid.
    /// </summary>
    public bool isValidInventoryItem(ItemMetaData imd)
    {
        if (invalidItems.Contains(imd.id))
            return false;
        
        CatalogItem catalogItem = PlayFabManager.Instance.getCatalogItem(imd.id);
        if(catalogItem != null)
        {
            if (catalogItem.Tags.Contains("NotInventory") || catalogItem.Tags.Contains("NotVisible") || catalogItem.Bundle != null)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Two overloads, one for bank types and one for item metadata. Each instantiates the prefab,
    /// parents it under `inventoryPanel` and flags it as an inventory row.
    /// </summary>
    public UI_LootTemplate createInventoryItem(ItemType it)
    {
        GameObject InventoryItem = Instantiate(inventoryItemPrefab, transform.position, transform.rotation);
        InventoryItem.transform.SetParent(inventoryPanel.transform);
        // `SetParent` keeps the world transform by default, which changes local scale under a
        // scaled canvas. Resetting it to one keeps rows at prefab size.
        InventoryItem.transform.localScale = Vector3.one;
        UI_LootTemplate lt = InventoryItem.GetComponent<UI_LootTemplate>();
        lt.setItem(it);
        lt.isInventoryItem = true;
        return lt;
    }
    public UI_LootTemplate createInventoryItem(ItemMetaData imd)
    {
        GameObject InventoryItem = Instantiate(inventoryItemPrefab, transform.position, transform.rotation);
        InventoryItem.transform.SetParent(inventoryPanel.transform);
        InventoryItem.transform.localScale = Vector3.one;
        UI_LootTemplate lt = InventoryItem.GetComponent<UI_LootTemplate>();
        lt.setItem(imd);
        lt.isInventoryItem = true;
        return lt;
    }

    public void createStatItem(string name, int value)
    {
        GameObject StatItem = Instantiate(statisticsItemPrefab, transform.position, transform.rotation);
        StatItem.transform.SetParent(statisticsPanel.transform);
        StatItem.transform.localScale = Vector3.one;
        UI_StatisticsItem si = StatItem.GetComponent<UI_StatisticsItem>();
        si.statNameText.text = name;
        // "n0" prints no decimals with the culture's group separator, for example 1234567 as
        // "1,234,567" under a comma-grouping culture.
        si.statValueText.text = value.ToString("n0");
        si.stat = null;
    }
    /// <summary>
    /// Same as the overload above, but it keeps the statistic's `trackValue` on the row, where the
    /// hero rows get null.
    /// </summary>
    public void createStatItem(string name, int value, Statistics.trackValue tv)
    {
        GameObject StatItem = Instantiate(statisticsItemPrefab, transform.position, transform.rotation);
        StatItem.transform.SetParent(statisticsPanel.transform);
        StatItem.transform.localScale = Vector3.one;
        UI_StatisticsItem si = StatItem.GetComponent<UI_StatisticsItem>();
        si.statNameText.text = name;
        si.statValueText.text = value.ToString("n0");
        si.stat = tv;
    }

    #region ShareButton
    public void OnSharePressed()
    {
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW)) Debug.LogError("Share function is not implemented");
    }
    #endregion

    #region SettingsButtons
    public void OnSettingsPressed()
    {
        SingleInstance<UI_CanvasOverlay>.Instance.SettingsPopupPanel.showPanel();
    }
    public void OnBackToMenuPressed()
    {

        Singleton<UIGlobalCanvas>.Instance.screenFader.FadeOutAndLoadScene("SettingMenu", 0.5f);
    }

    // signout button
    public void OnSignOutPressed()
    {
        // Players signed in by device ID see a separate guest-mode confirmation text. Sign-out
        // itself runs only in the confirm callback.
        string confirmMessage = TextDatabase.Instance.uielementData.confirmSignout;

        if(GlobalGameController.Instance.CurrentPlayer.metaInfo.loginMethod == PlayerMetaInfo.LoginMethod.deviceId)
        {
            confirmMessage = TextDatabase.Instance.uielementData.confirmSignout_guestMode;
        }

            Singleton<UIGlobalCanvas>.Instance.ShowLog<UI_SettingsPanel>(confirmMessage, this, false, false, false, false, true, () =>
        {
            GlobalGameController.Instance.SignOut();
        }, "confirm", null);
    }
    #endregion
    // enable the social system
    public void EnableSocialSystem()
    {
        // Sets the same `unlocksocial` flag that gates the Friend and Find tabs. It takes effect
        // the next time either tab is pressed.
        GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.unlocksocial = true;
    }
}
