// Stands in for the PlayFab client API: each call is answered by the in-memory PlayFabBackend through the callbacks passed, on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PlayFab.ClientModels;
using PlayFab.Json;
using PlayFab.SharedModels;
using PlayerAccount = PlayFab.PlayFabBackend.PlayerAccount;
using Refusal = PlayFab.PlayFabBackend.Refusal;

namespace PlayFab
{
    /// <summary>
    /// Every call here ignores customData and extraHeaders, while the SDK hands customData back on
    /// the result's CustomData.
    /// </summary>
    public static class PlayFabClientAPI
    {
        // ---- calls made before a login ----

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, false, () => PlayFabBackend.Login(request.CustomId, p => p.CustomId, request.CreateAccount,
                p => p.CustomId = request.CustomId, request.InfoRequestParameters));
        }

        public static void LoginWithIOSDeviceID(LoginWithIOSDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, false, () => PlayFabBackend.Login(request.DeviceId, p => p.DeviceId, request.CreateAccount,
                p => p.DeviceId = request.DeviceId, request.InfoRequestParameters));
        }

        public static void LoginWithGameCenter(LoginWithGameCenterRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, false, () => PlayFabBackend.Login(request.PlayerId, p => p.GameCenterId, request.CreateAccount,
                p => p.GameCenterId = request.PlayerId, request.InfoRequestParameters));
        }

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, false, () =>
            {
                PlayerAccount player = PlayFabBackend.Players.Find(p => p.Username == request.Username);
                if (player != null && player.Password != request.Password)
                    throw new Refusal(PlayFabErrorCode.InvalidUsernameOrPassword, "Invalid username or password");
                return PlayFabBackend.Login(request.Username, p => p.Username, false, null, request.InfoRequestParameters);
            });
        }

        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, false, () =>
            {
                // Only emptiness and a taken username are checked; the service also wants a
                // username of 3 to 20 characters, a password of 6 to 100 and, by default, an email
                // address.
                ClaimUsername(PlayFabBackend.Required(request.Username));
                PlayFabBackend.Required(request.Password);
                PlayerAccount player = PlayFabBackend.NewPlayer();
                player.Username = request.Username;
                player.Password = request.Password;
                if (!string.IsNullOrEmpty(request.DisplayName))
                    player.DisplayName = request.DisplayName;
                // The new player gets no SessionTicket and the result only a PlayFabId, while the
                // service logs the new player in with a session ticket; a VerifySessionTicket call
                // right after therefore gives code 1.
                PlayFabBackend.Current = player;
                return new RegisterPlayFabUserResult { PlayFabId = player.PlayFabId };
            });
        }

        public static void SendAccountRecoveryEmail(SendAccountRecoveryEmailRequest request, Action<SendAccountRecoveryEmailResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, false, () =>
            {
                // No mail is sent: the answer rests only on whether some account holds that
                // address.
                if (!PlayFabBackend.Players.Exists(p => p.Email != null && p.Email == request.Email))
                    throw new Refusal(PlayFabErrorCode.AccountNotFound, "No account with that email address");
                return new SendAccountRecoveryEmailResult();
            });
        }

        public static bool IsClientLoggedIn()
        {
            return PlayFabBackend.Current != null;
        }

        public static void ForgetAllCredentials()
        {
            PlayFabBackend.Current = null;
        }

        // ---- account ----

        public static void AddUsernamePassword(AddUsernamePasswordRequest request, Action<AddUsernamePasswordResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                // As with registration, only emptiness, a taken username and a loose email pattern
                // are checked, not the service's length limits.
                ClaimUsername(PlayFabBackend.Required(request.Username));
                if (request.Email == null || !Regex.IsMatch(request.Email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                    throw new Refusal(PlayFabErrorCode.InvalidEmailAddress, "Invalid email address: " + request.Email);
                PlayerAccount player = PlayFabBackend.Current;
                player.Password = PlayFabBackend.Required(request.Password);
                player.Username = request.Username;
                player.Email = request.Email;
                return new AddUsernamePasswordResult { Username = player.Username };
            });
        }

        public static void LinkGameCenterAccount(LinkGameCenterAccountRequest request, Action<LinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                string id = PlayFabBackend.Required(request.GameCenterId);
                // The service can take the link over with ForceLink; here another player's claim
                // always refuses the call.
                if (PlayFabBackend.Players.Exists(p => p.GameCenterId == id && p != PlayFabBackend.Current))
                    throw new Refusal(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "That Game Center account is linked to another player");
                PlayFabBackend.Current.GameCenterId = request.GameCenterId;
                return new LinkGameCenterAccountResult();
            });
        }

        /// <summary>The account of the player with that display name, or the logged-in one's.</summary>
        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                // Only TitleDisplayName is read; the service also looks players up by PlayFabId,
                // Username or Email.
                PlayerAccount player = request.TitleDisplayName == null ? PlayFabBackend.Current : PlayFabBackend.Players.Find(p => p.DisplayName == request.TitleDisplayName);
                if (player == null)
                    throw new Refusal(PlayFabErrorCode.AccountNotFound, "No player named " + request.TitleDisplayName);
                return new GetAccountInfoResult { AccountInfo = PlayFabBackend.AccountInfo(player) };
            });
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                // Only emptiness is checked; the service takes 3 to 25 characters and refuses a
                // name another player of the title already uses.
                PlayFabBackend.Current.DisplayName = PlayFabBackend.Required(request.DisplayName);
                return new UpdateUserTitleDisplayNameResult { DisplayName = request.DisplayName };
            });
        }

        // ---- player data ----

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                PlayerAccount player = Whose(request.PlayFabId);
                return new GetUserDataResult { Data = PlayFabBackend.ReadData(player, player.Data, request.Keys) };
            });
        }

        public static void GetUserReadOnlyData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                PlayerAccount player = Whose(request.PlayFabId);
                // Read-only records are filtered by the same PublicKeys set that UpdateUserData
                // fills for ordinary data, so another player sees a read-only key only when a data
                // key of the same name was made public, while the service keeps its own permission
                // for each read-only record.
                return new GetUserDataResult { Data = PlayFabBackend.ReadData(player, player.ReadOnlyData, request.Keys) };
            });
        }

        /// <summary>Sets the given keys (a null value removes its key) and removes KeysToRemove; records are private unless the request says public.</summary>
        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                PlayerAccount player = PlayFabBackend.Current;
                foreach (KeyValuePair<string, string> kv in request.Data ?? new Dictionary<string, string>())
                {
                    if (kv.Value == null)
                        player.Data.Remove(kv.Key);
                    else
                        player.Data[kv.Key] = new UserDataRecord { Value = kv.Value };
                    if (request.Permission == UserDataPermission.Public)
                        player.PublicKeys.Add(kv.Key);
                    else
                        player.PublicKeys.Remove(kv.Key);
                }
                foreach (string key in request.KeysToRemove ?? new List<string>())
                    player.Data.Remove(key);
                player.DataVersion++;
                return new UpdateUserDataResult { DataVersion = player.DataVersion };
            });
        }

        // ---- title ----

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () => new GetTitleDataResult
            {
                Data = PlayFabBackend.TitleData.Where(kv => request.Keys == null || request.Keys.Contains(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value),
            });
        }

        /// <summary>The newest news first, at most Count of them.</summary>
        public static void GetTitleNews(GetTitleNewsRequest request, Action<GetTitleNewsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () => new GetTitleNewsResult
            {
                News = PlayFabBackend.News.Take(request.Count ?? 10).ToList(),
            });
        }

        /// <summary>The stand-in holds no content files.</summary>
        public static void GetContentDownloadUrl(GetContentDownloadUrlRequest request, Action<GetContentDownloadUrlResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer<GetContentDownloadUrlResult>(resultCallback, errorCallback, true, () => { throw new Refusal(PlayFabErrorCode.ContentNotFound, "Content not found: " + request.Key); });
        }

        /// <summary>Accepted; no push is ever sent from here.</summary>
        public static void AndroidDevicePushNotificationRegistration(AndroidDevicePushNotificationRegistrationRequest request, Action<AndroidDevicePushNotificationRegistrationResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () => new AndroidDevicePushNotificationRegistrationResult());
        }

        /// <summary>
        /// The title's server scripts are not here. The session and clock functions answer from the login's session
        /// and the server's clock: VerifySessionTicket (code 0 when the ticket is the current login's, else 1, and
        /// serverTime), UpdateSessionTicket and serverTimeSeconds (time); every other function an empty FunctionResult.
        /// </summary>
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                JsonObject result = new JsonObject();
                JsonObject args = JsonWrapper.DeserializeObject<JsonObject>(JsonWrapper.SerializeObject(request.FunctionParameter)) ?? new JsonObject();
                object ticket;
                switch (request.FunctionName)
                {
                    case "VerifySessionTicket":
                        args.TryGetValue("ticket", out ticket);
                        result["code"] = ticket != null && ticket.Equals(PlayFabBackend.Current.SessionTicket) ? 0 : 1;
                        result["serverTime"] = PlayFabBackend.ServerTimeSeconds;
                        break;
                    case "UpdateSessionTicket":
                    case "serverTimeSeconds":
                        result["time"] = PlayFabBackend.ServerTimeSeconds;
                        break;
                }
                return new ExecuteCloudScriptResult { FunctionResult = result };
            });
        }

        // ---- economy ----

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () => new GetCatalogItemsResult { Catalog = PlayFabBackend.Catalog(request.CatalogVersion) });
        }

        public static void GetStoreItems(GetStoreItemsRequest request, Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () => new GetStoreItemsResult { Store = PlayFabBackend.Store(request.CatalogVersion, request.StoreId) });
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () => new GetUserInventoryResult
            {
                Inventory = PlayFabBackend.Current.Inventory,
                VirtualCurrency = PlayFabBackend.Current.VirtualCurrency,
                VirtualCurrencyRechargeTimes = PlayFabBackend.RechargeTimes(),
            });
        }

        /// <summary>Buys at the store's price (the catalog's without a store), which must be the price the request expects; the balance must cover it.</summary>
        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                CatalogItem item = PlayFabBackend.Catalog(request.CatalogVersion).Find(c => c.ItemId == request.ItemId);
                Dictionary<string, uint> prices = item == null ? null : item.VirtualCurrencyPrices;
                if (request.StoreId != null)
                {
                    StoreItem storeItem = PlayFabBackend.Store(request.CatalogVersion, request.StoreId).Find(s => s.ItemId == request.ItemId);
                    prices = storeItem == null ? null : storeItem.VirtualCurrencyPrices;
                }
                uint price = 0;
                if (item == null || prices == null)
                    throw new Refusal(PlayFabErrorCode.ItemNotFound, "Item not for sale: " + request.ItemId);
                if (request.VirtualCurrency == null || !prices.TryGetValue(request.VirtualCurrency, out price) || price != request.Price)
                    throw new Refusal(PlayFabErrorCode.WrongPrice, "The price of " + request.ItemId + " in " + request.VirtualCurrency + " is not " + request.Price);
                PlayFabBackend.SubtractCurrency(PlayFabBackend.Current, request.VirtualCurrency, (int)price);
                return new PurchaseItemResult { Items = PlayFabBackend.GrantWithContents(PlayFabBackend.Current, item, request.CatalogVersion, request.VirtualCurrency, price) };
            });
        }

        public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                ItemInstance item = Held(request.ItemInstanceId);
                if (item.RemainingUses.GetValueOrDefault() < request.ConsumeCount)
                    throw new Refusal(PlayFabErrorCode.NoRemainingUses, "Not enough uses left on " + item.ItemInstanceId);
                item.RemainingUses -= request.ConsumeCount;
                if (item.RemainingUses == 0)
                    PlayFabBackend.Current.Inventory.Remove(item);
                return new ConsumeItemResult();
            });
        }

        /// <summary>Opens one container of that item id the player holds and grants what its catalog entry contains.</summary>
        public static void UnlockContainerItem(UnlockContainerItemRequest request, Action<UnlockContainerItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                PlayerAccount player = PlayFabBackend.Current;
                ItemInstance container = player.Inventory.Find(i => i.ItemId == request.ContainerItemId);
                // The primary catalog is always searched; no key item is asked for and no drop
                // table is rolled, which the service does for containers that name them.
                CatalogItem item = container == null ? null : PlayFabBackend.Catalog(null).Find(c => c.ItemId == container.ItemId);
                if (item == null || item.Container == null)
                    throw new Refusal(PlayFabErrorCode.ItemNotFound, "No container " + request.ContainerItemId + " held");
                if (container.RemainingUses > 1)
                    container.RemainingUses--;
                else
                    player.Inventory.Remove(container);
                return new UnlockContainerItemResult { GrantedItems = PlayFabBackend.GrantContents(player, item.Container.ItemContents, item.Container.VirtualCurrencyContents, null) };
            });
        }

        public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                // The service refuses this client call unless the title allows clients to add
                // currency, and answers the new Balance and BalanceChange; here any non-empty
                // currency and any amount go through and the result is empty.
                PlayFabBackend.AddCurrency(PlayFabBackend.Current, PlayFabBackend.Required(request.VirtualCurrency), request.Amount);
                return new ModifyUserVirtualCurrencyResult();
            });
        }

        public static void SubtractUserVirtualCurrency(SubtractUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                // As with adding, the service needs the title to allow clients to subtract
                // currency and answers the new balance; the result here carries none.
                PlayFabBackend.SubtractCurrency(PlayFabBackend.Current, PlayFabBackend.Required(request.VirtualCurrency), request.Amount);
                return new ModifyUserVirtualCurrencyResult();
            });
        }

        /// <summary>A coupon set on the backend grants its catalog items into the inventory once; a used or unknown code is refused.</summary>
        public static void RedeemCoupon(RedeemCouponRequest request, Action<RedeemCouponResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                List<string> itemIds;
                if (PlayFabBackend.RedeemedCoupons.Contains(PlayFabBackend.Required(request.CouponCode)))
                    throw new Refusal(PlayFabErrorCode.CouponAlreadyRedeemed, "Coupon already redeemed: " + request.CouponCode);
                if (!PlayFabBackend.Coupons.TryGetValue(request.CouponCode, out itemIds))
                    throw new Refusal(PlayFabErrorCode.CouponCodeNotFound, "Coupon not found: " + request.CouponCode);
                PlayFabBackend.RedeemedCoupons.Add(request.CouponCode);
                return new RedeemCouponResult { GrantedItems = PlayFabBackend.GrantContents(PlayFabBackend.Current, itemIds, null, request.CatalogVersion) };
            });
        }

        /// <summary>Billing is not here: no receipt is valid.</summary>
        public static void ValidateIOSReceipt(ValidateIOSReceiptRequest request, Action<ValidateIOSReceiptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer<ValidateIOSReceiptResult>(resultCallback, errorCallback, true, () => { throw new Refusal(PlayFabErrorCode.InvalidReceipt, "Receipt not valid"); });
        }

        /// <summary>Billing is not here: no purchase is valid.</summary>
        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer<ValidateGooglePlayPurchaseResult>(resultCallback, errorCallback, true, () => { throw new Refusal(PlayFabErrorCode.InvalidReceipt, "Receipt not valid"); });
        }

        // ---- statistics, leaderboards, friends ----

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                // Each value replaces the stored one; the service can instead sum or keep the
                // highest or lowest value, by the statistic's aggregation method, and by default
                // refuses statistic updates from clients.
                foreach (StatisticUpdate update in request.Statistics ?? new List<StatisticUpdate>())
                    PlayFabBackend.Current.Statistics[PlayFabBackend.Required(update.StatisticName)] = update.Value;
                return new UpdatePlayerStatisticsResult();
            });
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            // MaxResultsCount has no cap here; the service allows at most 100.
            Answer(resultCallback, errorCallback, true, () => new GetLeaderboardResult
            {
                Leaderboard = PlayFabBackend.Leaderboard(request.StatisticName, null).Skip(request.StartPosition).Take(request.MaxResultsCount ?? 10).ToList(),
            });
        }

        /// <summary>A window of MaxResultsCount entries around the player, who is ranked (with 0) even without a value yet.</summary>
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                PlayerAccount player = Whose(request.PlayFabId);
                List<PlayerLeaderboardEntry> board = PlayFabBackend.Leaderboard(request.StatisticName, player.PlayFabId);
                int count = request.MaxResultsCount ?? 10;
                int start = Math.Max(0, Math.Min(board.FindIndex(e => e.PlayFabId == player.PlayFabId) - count / 2, board.Count - count));
                return new GetLeaderboardAroundPlayerResult { Leaderboard = board.Skip(start).Take(count).ToList() };
            });
        }

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () => new GetFriendsListResult
            {
                Friends = PlayFabBackend.Current.Friends.Select(PlayFabBackend.Find).Select(f => new FriendInfo
                {
                    FriendPlayFabId = f.PlayFabId,
                    TitleDisplayName = f.DisplayName,
                    Profile = PlayFabBackend.Profile(f, request.ProfileConstraints),
                }).ToList(),
            });
        }

        public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                // Only FriendPlayFabId is read; the service also finds the friend by username,
                // email or title display name.
                PlayerAccount friend = PlayFabBackend.Find(request.FriendPlayFabId);
                if (PlayFabBackend.Current.Friends.Contains(friend.PlayFabId))
                    throw new Refusal(PlayFabErrorCode.UsersAlreadyFriends, "Already friends");
                PlayFabBackend.Current.Friends.Add(friend.PlayFabId);
                return new AddFriendResult { Created = true };
            });
        }

        public static void RemoveFriend(RemoveFriendRequest request, Action<RemoveFriendResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Answer(resultCallback, errorCallback, true, () =>
            {
                PlayFabBackend.Current.Friends.Remove(request.FriendPlayFabId);
                return new RemoveFriendResult();
            });
        }

        // ---- answering ----

        /// <summary>
        /// Works the answer out when the call is made, as the server does when the request arrives, and hands a copy
        /// of it (or the refusal) to the caller's callback on the next frame of the engine loop, the answers of one
        /// frame in the order of the calls. A call that needs a session, made before any login, is refused as
        /// NotAuthenticated. An exception from a callback is logged by the loop, as the SDK does for callbacks it
        /// runs from its update loop, and goes no further.
        /// </summary>
        static void Answer<T>(Action<T> resultCallback, Action<PlayFabError> errorCallback, bool needsLogin, Func<T> answer) where T : PlayFabResultCommon
        {
            T result = null;
            PlayFabError error = null;
            try
            {
                // The SDK's own call throws a PlayFabException (NotLoggedIn) here before any
                // request goes out; this stub instead hands the refusal to errorCallback a frame
                // later.
                if (needsLogin && PlayFabBackend.Current == null)
                    throw new Refusal(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                result = PlayFabBackend.Wire(answer());
            }
            catch (Refusal refusal)
            {
                error = new PlayFabError
                {
                    HttpCode = refusal.Code == PlayFabErrorCode.NotAuthenticated ? 401 : 400,
                    HttpStatus = refusal.Code == PlayFabErrorCode.NotAuthenticated ? "Unauthorized" : "BadRequest",
                    Error = refusal.Code,
                    ErrorMessage = refusal.Message,
                };
            }
            UnityEngine.EngineLoop.NextFrame(() =>
            {
                if (error == null)
                {
                    if (resultCallback != null)
                        resultCallback(result);
                }
                else if (errorCallback != null)
                    errorCallback(error);
            });
        }

        static void ClaimUsername(string username)
        {
            if (PlayFabBackend.Players.Exists(p => p.Username == username))
                throw new Refusal(PlayFabErrorCode.UsernameNotAvailable, "Username not available: " + username);
        }

        /// <summary>The player named, or the logged-in one when no id is given.</summary>
        static PlayerAccount Whose(string playFabId)
        {
            return string.IsNullOrEmpty(playFabId) ? PlayFabBackend.Current : PlayFabBackend.Find(playFabId);
        }

        static ItemInstance Held(string itemInstanceId)
        {
            ItemInstance item = PlayFabBackend.Current.Inventory.Find(i => i.ItemInstanceId == itemInstanceId);
            if (item == null)
                throw new Refusal(PlayFabErrorCode.ItemNotFound, "No item instance " + itemInstanceId + " held");
            return item;
        }
    }
}
