// Stands in for the PlayFab client models of the catalog, stores, inventory, virtual currency, coupons and receipts.
using System;
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.ClientModels
{
    public class CatalogItem
    {
        public string ItemId;
        public string DisplayName;
        public string Description;
        public string ItemImageUrl;
        public string CustomData;
        public List<string> Tags;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public Dictionary<string, uint> RealCurrencyPrices;
        public bool IsStackable;
        public bool IsTradable;
        public bool CanBecomeCharacter;
        public CatalogItemConsumableInfo Consumable;
        public CatalogItemContainerInfo Container;
        public CatalogItemBundleInfo Bundle;
    }

    public class CatalogItemConsumableInfo
    {
        public uint? UsageCount;
    }

    public class CatalogItemContainerInfo
    {
        public List<string> ItemContents;
        public Dictionary<string, uint> VirtualCurrencyContents;
    }

    public class CatalogItemBundleInfo
    {
        public List<string> BundledItems;
        public List<string> BundledResultTables;
        public Dictionary<string, uint> BundledVirtualCurrencies;
    }

    public class StoreItem
    {
        public string ItemId;
        public object CustomData;
        public uint? DisplayPosition;
        public Dictionary<string, uint> VirtualCurrencyPrices;
    }

    public class ItemInstance
    {
        public string ItemId;
        public string ItemInstanceId;
        public int? RemainingUses;
        public DateTime? Expiration;
        public string UnitCurrency;
        public uint UnitPrice;
    }

    /// <summary>
    /// The SDK's type also gives RechargeTime, the moment of the next recharge; this stub has only
    /// the maximum and the seconds to go.
    /// </summary>
    public class VirtualCurrencyRechargeTime
    {
        public int RechargeMax;
        public int SecondsToRecharge;
    }

    public class GetCatalogItemsRequest
    {
        public string CatalogVersion;
    }

    public class GetCatalogItemsResult : PlayFabResultCommon
    {
        public List<CatalogItem> Catalog;
    }

    public class GetStoreItemsRequest
    {
        public string CatalogVersion;
        public string StoreId;
    }

    public class GetStoreItemsResult : PlayFabResultCommon
    {
        public List<StoreItem> Store;
    }

    /// <summary>
    /// Empty here, while the SDK's request also carries CustomTags.
    /// </summary>
    public class GetUserInventoryRequest
    {
    }

    public class GetUserInventoryResult : PlayFabResultCommon
    {
        public List<ItemInstance> Inventory;
        public Dictionary<string, int> VirtualCurrency;
        public Dictionary<string, VirtualCurrencyRechargeTime> VirtualCurrencyRechargeTimes;
    }

    public class PurchaseItemRequest
    {
        public string ItemId;
        public string VirtualCurrency;
        public int Price;
        public string CatalogVersion;
        public string StoreId;
    }

    public class PurchaseItemResult : PlayFabResultCommon
    {
        public List<ItemInstance> Items;
    }

    public class ConsumeItemRequest
    {
        public string ItemInstanceId;
        public int ConsumeCount;
    }

    public class ConsumeItemResult : PlayFabResultCommon
    {
    }

    public class UnlockContainerItemRequest
    {
        public string ContainerItemId;
    }

    public class UnlockContainerItemResult : PlayFabResultCommon
    {
        public List<ItemInstance> GrantedItems;
    }

    public class AddUserVirtualCurrencyRequest
    {
        public string VirtualCurrency;
        public int Amount;
    }

    public class SubtractUserVirtualCurrencyRequest
    {
        public string VirtualCurrency;
        public int Amount;
    }

    public class ModifyUserVirtualCurrencyResult : PlayFabResultCommon
    {
    }

    public class RedeemCouponRequest
    {
        public string CatalogVersion;
        public string CouponCode;
    }

    public class RedeemCouponResult : PlayFabResultCommon
    {
        public List<ItemInstance> GrantedItems;
    }

    /// <summary>
    /// Empty here, while the SDK's request carries the receipt data with its currency code and
    /// price, so nothing of a receipt reaches the validation call.
    /// </summary>
    public class ValidateIOSReceiptRequest
    {
    }

    public class ValidateIOSReceiptResult : PlayFabResultCommon
    {
    }

    public class ValidateGooglePlayPurchaseRequest
    {
        public string ReceiptJson;
        public string Signature;
        public string CurrencyCode;
        public uint? PurchasePrice;
    }

    public class ValidateGooglePlayPurchaseResult : PlayFabResultCommon
    {
    }
}
