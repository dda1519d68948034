using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;

/// <summary>
/// Which bundles of the bundle store the player is offered now: the limited-time bundles still
/// running and the daily bundles drawn for today (their ids kept in the save so a day keeps its
/// draw).
/// </summary>
public class BundleManager
{
    public delegate void OnDailyBundlesInitialized();
    public static OnDailyBundlesInitialized onDailyBundlesInitialized;

    /// <summary>
    /// How many daily bundles are drawn each day.
    /// </summary>
    public const int DAILY_BUNDLE_AMOUNT = 3;
    /// <summary>
    /// Title data key naming a bundle to promote in place of the limited bundle ending first.
    /// </summary>
    public const string overridePromotionKey = "OverridePromotionBundleID";

    public List<CatalogItem> limitedBundles = new List<CatalogItem>();
    public List<CatalogItem> visibleDailyBundles = new List<CatalogItem>();

    public void initBundleData()
    {
        limitedBundles.Clear();
        foreach (CatalogItem item in BundleCatalogItems(UI_BundleShop.bundleCategory.limited))
        {
            if (item.Tags != null && item.Tags.Contains("Expires") && GetExpirationDate(item) == null)
                continue;
            if (didPlayerReachPurchaseLimitOfBundle(item.ItemId))
                continue;
            limitedBundles.Add(item);
        }
        initDailyBundles();
    }

    /// <summary>
    /// Draws today's daily bundles when the save has none yet, shows the drawn ones and tells the
    /// listeners.
    /// </summary>
    public void initDailyBundles()
    {
        List<string> dailyIds = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.dailyBundleIds;
        List<CatalogItem> dailyBundles = BundleCatalogItems(UI_BundleShop.bundleCategory.daily);
        if (dailyIds.Count == 0)
        {
            List<CatalogItem> candidates = new List<CatalogItem>(dailyBundles);
            while (dailyIds.Count < DAILY_BUNDLE_AMOUNT && candidates.Count > 0)
            {
                CatalogItem picked = candidates[UnityEngine.Random.Range(0, candidates.Count)];
                candidates.Remove(picked);
                dailyIds.Add(picked.ItemId);
            }
        }
        visibleDailyBundles = dailyBundles.FindAll(item => dailyIds.Contains(item.ItemId));
        onDailyBundlesInitialized?.Invoke();
    }

    public void removeLimitedBundle(string itemId)
    {
        limitedBundles.RemoveAll(item => item.ItemId == itemId);
    }

    /// <summary>
    /// The limited bundle that ends first, or an empty string when none is running.
    /// </summary>
    public string getLimitedBundleIDWithLeastTime()
    {
        string id = string.Empty;
        DateTime earliest = DateTime.MaxValue;
        foreach (CatalogItem item in limitedBundles)
        {
            customDate expiration = GetExpirationDate(item);
            DateTime end = expiration != null ? expiration.ToDateTime() : DateTime.MaxValue;
            if (string.IsNullOrEmpty(id) || end < earliest)
            {
                id = item.ItemId;
                earliest = end;
            }
        }
        return id;
    }

    public string getOverridePromotionBundleID()
    {
        Dictionary<string, string> titleData = Singleton<PlayFabManager>.Instance.playfabTitleData;
        string id;
        if (titleData != null && titleData.TryGetValue(overridePromotionKey, out id))
            return id;
        return string.Empty;
    }

    /// <summary>
    /// True when the bundle's "PurchaseLimitPerPlayer" is set (not negative) and the player owns
    /// that many.
    /// </summary>
    public bool didPlayerReachPurchaseLimitOfBundle(string bundleId)
    {
        CatalogItem item = Singleton<PlayFabManager>.Instance.getCatalogItem(bundleId);
        if (item == null || string.IsNullOrEmpty(item.CustomData))
            return false;
        string s_limit;
        int limit;
        if (!PlayFabManager.deserializeString(item.CustomData).TryGetValue("PurchaseLimitPerPlayer", out s_limit) || !int.TryParse(s_limit, out limit) || limit < 0)
            return false;
        ItemMetaData imd = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemMetaDataByItemId(bundleId);
        return imd != null && imd.amount >= limit;
    }

    /// <summary>
    /// Catalog items of the bundle store's items in the given category.
    /// </summary>
    private List<CatalogItem> BundleCatalogItems(UI_BundleShop.bundleCategory category)
    {
        List<CatalogItem> result = new List<CatalogItem>();
        PlayFabManager playFabManager = Singleton<PlayFabManager>.Instance;
        if (playFabManager.bundleStoreCache == null || playFabManager.bundleStoreCache.itemList == null)
            return result;
        foreach (StoreItem storeItem in playFabManager.bundleStoreCache.itemList)
        {
            CatalogItem item = playFabManager.getCatalogItem(storeItem.ItemId);
            if (item == null || string.IsNullOrEmpty(item.CustomData))
                continue;
            if (UI_BundleShop.getBundleCategory(PlayFabManager.deserializeString(item.CustomData)) == category)
                result.Add(item);
        }
        return result;
    }

    /// <summary>
    /// The end of an expiring bundle from its "expirationMDY" custom data ("M,D,Y"); null when it
    /// has none, cannot be read, or has passed.
    /// </summary>
    private static customDate GetExpirationDate(CatalogItem item)
    {
        string expMDY;
        if (!PlayFabManager.deserializeString(item.CustomData).TryGetValue("expirationMDY", out expMDY))
            return null;
        string[] mdy = expMDY.Split(',');
        int m, d, y;
        if (mdy.Length != 3 || !int.TryParse(mdy[0], out m) || !int.TryParse(mdy[1], out d) || !int.TryParse(mdy[2], out y))
            return null;
        customDate date = new customDate(y, m, d, 0, 0, 0);
        return customDate.hasExpired(date) ? null : date;
    }
}
