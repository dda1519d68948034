// Stands in for the PlayFab service itself: one title and the players made on it, held in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab
{
    /// <summary>
    /// The in-memory title. Title data, news, catalogs and stores are empty until a test sets them
    /// through the setters below; players are made by the logins and registrations.
    /// </summary>
    public static class PlayFabBackend
    {
        internal class PlayerAccount
        {
            public string PlayFabId, CustomId, DeviceId, GameCenterId, Username, Password, Email, DisplayName, SessionTicket;
            public DateTime Created, LastLogin;
            public Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();
            public HashSet<string> PublicKeys = new HashSet<string>();
            public Dictionary<string, UserDataRecord> ReadOnlyData = new Dictionary<string, UserDataRecord>();
            public uint DataVersion;
            public Dictionary<string, int> Statistics = new Dictionary<string, int>();
            public Dictionary<string, int> VirtualCurrency = new Dictionary<string, int>();
            public List<ItemInstance> Inventory = new List<ItemInstance>();
            public List<string> Friends = new List<string>();
        }

        internal class Refusal : Exception
        {
            public readonly PlayFabErrorCode Code;

            public Refusal(PlayFabErrorCode code, string message) : base(message)
            {
                Code = code;
            }
        }

        internal static readonly List<PlayerAccount> Players = new List<PlayerAccount>();
        internal static PlayerAccount Current;
        internal static readonly Dictionary<string, string> TitleData = new Dictionary<string, string>();
        internal static readonly List<TitleNewsItem> News = new List<TitleNewsItem>();
        internal static readonly Dictionary<string, List<CatalogItem>> Catalogs = new Dictionary<string, List<CatalogItem>>();
        internal static readonly Dictionary<string, List<StoreItem>> Stores = new Dictionary<string, List<StoreItem>>();
        /// <summary>Per currency: units recharged per day and the balance the recharge stops at.</summary>
        internal static readonly Dictionary<string, (int PerDay, int Max)> Recharge = new Dictionary<string, (int, int)>();
        /// <summary>The coupon codes set, each with the catalog item ids it grants; the redeemed ones are refused.</summary>
        internal static readonly Dictionary<string, List<string>> Coupons = new Dictionary<string, List<string>>();
        internal static readonly HashSet<string> RedeemedCoupons = new HashSet<string>();
        static string primaryCatalog;
        static readonly Random random = new Random();

        /// <summary>The logged-in player's id, or null before a login.</summary>
        public static string LoggedInPlayFabId
        {
            get { return Current == null ? null : Current.PlayFabId; }
        }

        /// <summary>Forgets every player, the session and all title content.</summary>
        public static void Reset()
        {
            Players.Clear();
            Current = null;
            TitleData.Clear();
            News.Clear();
            Catalogs.Clear();
            Stores.Clear();
            Recharge.Clear();
            Coupons.Clear();
            RedeemedCoupons.Clear();
            primaryCatalog = null;
        }

        /// <summary>Sets one title data key; a null value removes it.</summary>
        public static void SetTitleData(string key, string value)
        {
            if (value == null)
                TitleData.Remove(key);
            else
                TitleData[key] = value;
        }

        /// <summary>Publishes a news item; the newest comes first.</summary>
        public static void AddNews(string newsId)
        {
            News.Insert(0, new TitleNewsItem { NewsId = newsId });
        }

        /// <summary>Sets a catalog version's items; the first version set is the title's primary catalog.</summary>
        public static void SetCatalog(string catalogVersion, List<CatalogItem> items)
        {
            Catalogs[catalogVersion] = items;
            if (primaryCatalog == null)
                primaryCatalog = catalogVersion;
        }

        public static void SetStore(string catalogVersion, string storeId, List<StoreItem> items)
        {
            Stores[StoreKey(catalogVersion, storeId)] = items;
        }

        /// <summary>Read-only data is the server's to write: a test sets it here (private to the player); a null value removes the key.</summary>
        public static void SetUserReadOnlyData(string playFabId, string key, string value)
        {
            if (value == null)
                Find(playFabId).ReadOnlyData.Remove(key);
            else
                Find(playFabId).ReadOnlyData[key] = new UserDataRecord { Value = value };
        }

        public static void SetVirtualCurrency(string playFabId, string currency, int balance)
        {
            Find(playFabId).VirtualCurrency[currency] = balance;
        }

        /// <summary>The currency recharges by rechargePerDay units a day, up to rechargeMax.</summary>
        public static void SetVirtualCurrencyRecharge(string currency, int rechargePerDay, int rechargeMax)
        {
            Recharge[currency] = (rechargePerDay, rechargeMax);
        }

        /// <summary>A coupon code that grants these catalog items once.</summary>
        public static void SetCoupon(string code, List<string> itemIds)
        {
            Coupons[code] = itemIds;
            RedeemedCoupons.Remove(code);
        }

        /// <summary>The server's clock, in seconds since 1970 (UTC).</summary>
        internal static long ServerTimeSeconds
        {
            get { return (long)(DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds; }
        }

        internal static string Required(string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new Refusal(PlayFabErrorCode.InvalidParams, "A required parameter is empty");
            return value;
        }

        internal static PlayerAccount Find(string playFabId)
        {
            PlayerAccount player = Players.Find(p => p.PlayFabId == playFabId);
            if (player == null)
                throw new Refusal(PlayFabErrorCode.AccountNotFound, "User not found");
            return player;
        }

        /// <summary>Logs in the player whose id (of the login's kind) this is, or makes one when the login may create an account.</summary>
        internal static LoginResult Login(string id, Func<PlayerAccount, string> idOf, bool? createAccount, Action<PlayerAccount> fill, GetPlayerCombinedInfoRequestParams info)
        {
            Required(id);
            PlayerAccount player = Players.Find(p => idOf(p) == id);
            bool created = false;
            if (player == null)
            {
                if (createAccount != true)
                    throw new Refusal(PlayFabErrorCode.AccountNotFound, "User not found");
                player = NewPlayer();
                fill(player);
                created = true;
            }
            player.LastLogin = DateTime.UtcNow;
            Current = player;
            player.SessionTicket = player.PlayFabId + "-" + NewId();
            return new LoginResult
            {
                PlayFabId = player.PlayFabId,
                SessionTicket = player.SessionTicket,
                NewlyCreated = created,
                InfoResultPayload = info == null ? null : Payload(player, info),
            };
        }

        internal static PlayerAccount NewPlayer()
        {
            PlayerAccount player = new PlayerAccount { PlayFabId = NewId(), Created = DateTime.UtcNow, LastLogin = DateTime.UtcNow };
            Players.Add(player);
            return player;
        }

        static GetPlayerCombinedInfoResultPayload Payload(PlayerAccount player, GetPlayerCombinedInfoRequestParams info)
        {
            GetPlayerCombinedInfoResultPayload payload = new GetPlayerCombinedInfoResultPayload();
            if (info.GetUserAccountInfo)
                payload.AccountInfo = AccountInfo(player);
            if (info.GetUserInventory)
                payload.UserInventory = player.Inventory;
            if (info.GetUserVirtualCurrency)
            {
                payload.UserVirtualCurrency = player.VirtualCurrency;
                payload.UserVirtualCurrencyRechargeTimes = RechargeTimes();
            }
            if (info.GetUserData)
            {
                payload.UserData = player.Data;
                payload.UserDataVersion = player.DataVersion;
            }
            if (info.GetUserReadOnlyData)
                payload.UserReadOnlyData = player.ReadOnlyData;
            if (info.GetPlayerStatistics)
                payload.PlayerStatistics = player.Statistics.Select(s => new StatisticValue { StatisticName = s.Key, Value = s.Value }).ToList();
            if (info.GetPlayerProfile)
                payload.PlayerProfile = Profile(player, info.ProfileConstraints);
            if (info.GetTitleData)
                payload.TitleData = TitleData;
            return payload;
        }

        /// <summary>
        /// The currencies that recharge: their maximum and the seconds until the next unit, the units
        /// coming at even intervals of the day (UTC). Null when none recharges.
        /// </summary>
        internal static Dictionary<string, VirtualCurrencyRechargeTime> RechargeTimes()
        {
            if (Recharge.Count == 0)
                return null;
            return Recharge.ToDictionary(r => r.Key, r =>
            {
                long interval = 86400 / r.Value.PerDay;
                return new VirtualCurrencyRechargeTime { RechargeMax = r.Value.Max, SecondsToRecharge = (int)(interval - ServerTimeSeconds % interval) };
            });
        }

        internal static UserAccountInfo AccountInfo(PlayerAccount player)
        {
            return new UserAccountInfo
            {
                PlayFabId = player.PlayFabId,
                Username = player.Username,
                Created = player.Created,
                TitleInfo = new UserTitleInfo { DisplayName = player.DisplayName, LastLogin = player.LastLogin, isBanned = false },
            };
        }

        /// <summary>The profile with the parts the constraints ask for; no real money was ever paid here.</summary>
        internal static PlayerProfileModel Profile(PlayerAccount player, PlayerProfileViewConstraints constraints)
        {
            PlayerProfileModel profile = new PlayerProfileModel();
            if (constraints != null)
            {
                if (constraints.ShowCreated)
                    profile.Created = player.Created;
                if (constraints.ShowLastLogin)
                    profile.LastLogin = player.LastLogin;
                if (constraints.ShowTotalValueToDateInUsd)
                    profile.TotalValueToDateInUSD = 0;
            }
            return profile;
        }

        /// <summary>Own records all; another player's only the public ones.</summary>
        internal static Dictionary<string, UserDataRecord> ReadData(PlayerAccount player, Dictionary<string, UserDataRecord> data, List<string> keys)
        {
            return data.Where(r => (player == Current || player.PublicKeys.Contains(r.Key)) && (keys == null || keys.Contains(r.Key)))
                .ToDictionary(r => r.Key, r => r.Value);
        }

        internal static List<CatalogItem> Catalog(string catalogVersion)
        {
            List<CatalogItem> items;
            return Catalogs.TryGetValue(catalogVersion ?? primaryCatalog ?? string.Empty, out items) ? items : new List<CatalogItem>();
        }

        internal static List<StoreItem> Store(string catalogVersion, string storeId)
        {
            List<StoreItem> items;
            return Stores.TryGetValue(StoreKey(catalogVersion ?? primaryCatalog, storeId), out items) ? items : new List<StoreItem>();
        }

        static string StoreKey(string catalogVersion, string storeId)
        {
            return catalogVersion + "/" + storeId;
        }

        /// <summary>Grants one of a catalog item: a stackable one adds its uses to the instance held, any other is a new instance.</summary>
        internal static ItemInstance Grant(PlayerAccount player, CatalogItem item, string currency, uint price)
        {
            int? uses = item.Consumable == null || item.Consumable.UsageCount == null ? (int?)null : (int)item.Consumable.UsageCount.Value;
            ItemInstance held = item.IsStackable ? player.Inventory.Find(i => i.ItemId == item.ItemId) : null;
            if (held != null)
            {
                if (uses != null)
                    held.RemainingUses = held.RemainingUses.GetValueOrDefault() + uses;
                return held;
            }
            ItemInstance instance = new ItemInstance
            {
                ItemId = item.ItemId,
                ItemInstanceId = NewId(),
                RemainingUses = uses,
                UnitCurrency = currency,
                UnitPrice = price,
            };
            player.Inventory.Add(instance);
            return instance;
        }

        /// <summary>Grants a catalog item and, for a bundle, what it bundles; answers every instance granted.</summary>
        internal static List<ItemInstance> GrantWithContents(PlayerAccount player, CatalogItem item, string catalogVersion, string currency, uint price)
        {
            List<ItemInstance> granted = new List<ItemInstance> { Grant(player, item, currency, price) };
            if (item.Bundle != null)
                granted.AddRange(GrantContents(player, item.Bundle.BundledItems, item.Bundle.BundledVirtualCurrencies, catalogVersion));
            return granted;
        }

        internal static List<ItemInstance> GrantContents(PlayerAccount player, List<string> itemIds, Dictionary<string, uint> currencies, string catalogVersion)
        {
            List<ItemInstance> granted = new List<ItemInstance>();
            foreach (string id in itemIds ?? new List<string>())
            {
                CatalogItem content = Catalog(catalogVersion).Find(c => c.ItemId == id);
                if (content != null)
                    granted.Add(Grant(player, content, null, 0));
            }
            foreach (KeyValuePair<string, uint> vc in currencies ?? new Dictionary<string, uint>())
                AddCurrency(player, vc.Key, (int)vc.Value);
            return granted;
        }

        internal static void AddCurrency(PlayerAccount player, string currency, int amount)
        {
            int balance;
            player.VirtualCurrency.TryGetValue(currency, out balance);
            player.VirtualCurrency[currency] = balance + amount;
        }

        /// <summary>Takes the amount off, refusing when the balance is short.</summary>
        internal static void SubtractCurrency(PlayerAccount player, string currency, int amount)
        {
            int balance;
            player.VirtualCurrency.TryGetValue(currency, out balance);
            if (balance < amount)
                throw new Refusal(PlayFabErrorCode.InsufficientFunds, "Insufficient funds: " + currency + " balance " + balance + ", needs " + amount);
            AddCurrency(player, currency, -amount);
        }

        internal static List<PlayerLeaderboardEntry> Leaderboard(string statisticName, string includePlayFabId)
        {
            List<PlayerAccount> ranked = Players.Where(p => p.Statistics.ContainsKey(statisticName) || p.PlayFabId == includePlayFabId)
                .OrderByDescending(p => Statistic(p, statisticName)).ToList();
            return ranked.Select(p => new PlayerLeaderboardEntry { PlayFabId = p.PlayFabId, DisplayName = p.DisplayName, StatValue = Statistic(p, statisticName) }).ToList();
        }

        static int Statistic(PlayerAccount player, string statisticName)
        {
            int value;
            player.Statistics.TryGetValue(statisticName, out value);
            return value;
        }

        /// <summary>An answer goes over the wire: the caller gets its own copy, never the backend's objects.</summary>
        internal static T Wire<T>(T answer)
        {
            return JsonWrapper.DeserializeObject<T>(JsonWrapper.SerializeObject(answer));
        }

        static string NewId()
        {
            lock (random)
                return random.Next().ToString("X8") + random.Next().ToString("X8");
        }
    }
}
