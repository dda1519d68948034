/*
 * Keeps the player's limited-time store, free bundle claims, friends, messages, inventory and
 * saved title data in step between the local save and PlayFab. Most methods send one PlayFab
 * request and apply the reply to the shared `PlayFabManager` and `GlobalGameController` player
 * state only inside the callback, so callers must wait for the callback or the matching event.
 * Refreshing the limited store runs in two steps: `refreshLimitedStore` changes the local save and
 * snapshots it first, then `updateLimitedStoreServerData` sends it and either accepts the new
 * slots or rolls back to the snapshot. Loading runs the other way: `updateCurrentUserTitleData`
 * copies the already pulled `combinedPlayerInfo` into the player, and `uploadCurrentUserTitleData`
 * pushes the whole save back.
 */
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;

public partial class PlayFabManager : Singleton<PlayFabManager>
{
	public void refreshLimitedStore(bool isFree)
	{
		// Snapshot taken before any field below is changed; it is handed to
		// `updateLimitedStoreServerData` so a failed server call can put the store back as it was.
		limitedTimeStoreState limitedTimeStoreState = limitedTimeStoreState.createCurrentState();
		// A positive timer is zeroed before adding, while zero or negative values are kept, e.g.
		// -100 becomes 28700 and stays there, and 500 becomes 28800; the clamp keeps the result
		// inside 0..28800.
		if (limitedStoreTimer > 0f)
		{
			limitedStoreTimer = 0f;
		}
		limitedStoreTimer += 28800f;
		limitedStoreTimer = Mathf.Clamp(limitedStoreTimer, 0f, 28800f);
		Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastRefreshLimitedShopTimeSeconds = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastServerTimeSeconds;
		forceRefreshLimitedStore = true;
		newLimitedItemsToDisplay = new List<StoreItem>();
		// Both lists are created together when the slot list is missing, so the `Clear` calls
		// further down have lists to work on.
		if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.limitedSlotItems == null)
		{
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.limitedSlotItems = new List<LimitedStoreItemMeta>();
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.hasPurchasedItems = new List<string>();
		}
		// On the first visit, the items named in the "FirstTimeLimitedStoreItems" title data (a
		// JSON string array) are put in front of the random picks. Without that key the single
		// default id is used. Ids that are not in the store cache are skipped.
		if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.firstTimeInLimitedShop)
		{
			string[] firstTimeItemIds = new string[0];
			if (playfabTitleData.TryGetValue("FirstTimeLimitedStoreItems", out string firstTimeItemsJson))
			{
				firstTimeItemIds = JsonWrapper.DeserializeObject<string[]>(firstTimeItemsJson);
			}
			else
			{
				string[] defaultItemIds = new string[1];
				defaultItemIds[0] = "hero_alien";
				firstTimeItemIds = defaultItemIds;
			}
			foreach (string s in firstTimeItemIds)
			{
				StoreItem storeItem = limitedStoreCache.itemList.Find((StoreItem theItem) => theItem.ItemId.Equals(s));
				if (storeItem != null)
				{
					newLimitedItemsToDisplay.Add(storeItem);
				}
			}
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.firstTimeInLimitedShop = false;
		}
		List<StoreItem> candidates = new List<StoreItem>(limitedStoreCache.itemList);
		// Random fill up to 6 slots. Each drawn candidate is removed whether or not it is
		// accepted, so the loop ends after at most as many draws as the cache holds. Invalid items
		// and ids already chosen, such as first-visit items, are skipped, so a cache with fewer
		// than 6 valid items gives fewer slots.
		while (newLimitedItemsToDisplay.Count < 6 && candidates.Count > 0)
		{
			StoreItem tempItem = candidates[UnityEngine.Random.Range(0, candidates.Count)];
			if (PlayFabShop.isValidItem(tempItem) && newLimitedItemsToDisplay.FindIndex((StoreItem itm) => itm.ItemId.Equals(tempItem.ItemId)) < 0)
			{
				newLimitedItemsToDisplay.Add(tempItem);
			}
			candidates.Remove(tempItem);
		}
		// The saved slot list and purchased list are rebuilt from scratch, so nothing bought in
		// the earlier rotation carries over.
		Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.limitedSlotItems.Clear();
		Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.hasPurchasedItems.Clear();
		Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastRefreshLimitedShopTimeSeconds = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastServerTimeSeconds;
		foreach (StoreItem limitedItem in newLimitedItemsToDisplay)
		{
			LimitedStoreItemMeta item = default(LimitedStoreItemMeta);
			item.itemId = limitedItem.ItemId;
			// The slot records only the currency of the first price entry. `Enumerable.First`
			// throws on an item with an empty price dictionary.
			KeyValuePair<string, uint> firstPrice = limitedItem.VirtualCurrencyPrices.First();
			item.currencyType = firstPrice.Key;
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.limitedSlotItems.Add(item);
		}
		// Cleared again here because the first-visit branch may not have run, and the rescue-clown
		// sequence flag is also ended by any refresh.
		Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.firstTimeInLimitedShop = false;
		Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.fakeLimitedItemSequenceAfterRescueClown = false;
		int price = 0;
		// A free refresh sends price 0 and leaves the counter alone. Otherwise price = 3 + 3 ×
		// (9999999 − timesLeft), read before the decrement: with timesLeft at 9999999 the price is
		// 3, the next paid refresh costs 6, then 9.
		if (!isFree)
		{
			price = 3 + 3 * (9999999 - Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.refreshLimitedStoreTimesLeft);
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.refreshLimitedStoreTimesLeft--;
		}
		// Serialized only after every change above, so the server gets the new slots, refresh
		// time, flags and counter in one call.
		string basicData = JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData);
		string itemsData = JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData);
		updateLimitedStoreServerData(price, basicData, itemsData, limitedTimeStoreState);
	}

	/// <summary>
	/// Sends the gem currency code, the price and the two JSON blobs to the "updateLimitedShop"
	/// cloud script. On success the new slots become the shown ones, the store is reloaded, the gem
	/// spend is logged to `Activity` and balances are refetched. On failure the snapshot is
	/// restored and the store reloaded. The loading panel is hidden in both cases.
	/// </summary>
	public void updateLimitedStoreServerData(int price, string basicJSONData, string itemsJSONData, limitedTimeStoreState ltssBefore)
	{
		ExecuteCloudScriptRequest executeCloudScriptRequest = new ExecuteCloudScriptRequest();
		executeCloudScriptRequest.FunctionName = "updateLimitedShop";
		executeCloudScriptRequest.FunctionParameter = new
		{
			gemName = gemCode,
			tempPrice = price,
			basic = basicJSONData,
			items = itemsJSONData
		};
		executeCloudScriptRequest.GeneratePlayStreamEvent = true;
		ExecuteCloudScriptRequest request = executeCloudScriptRequest;
		PlayFabClientAPI.ExecuteCloudScript(request, delegate(ExecuteCloudScriptResult result)
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
			{
				UnityEngine.Debug.Log("LIMITED SHOP WAS UPDATED SUCCESSFULLY");
			}
			// The shown list only switches to the new picks once the server has accepted them;
			// until then `currentLimitedItemsToDisplay` keeps the old rotation.
			currentLimitedItemsToDisplay = newLimitedItemsToDisplay;
			getLimitedStore();
			Activity.consumeItem_Add(ItemType.gems, string.Empty, price);
			Singleton<PlayFabManager>.Instance.getVirtualCurrency(true);
			Singleton<PlayFabManager>.Instance.hideLoadingPanel();
		}, delegate(PlayFabError error)
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
			{
				UnityEngine.Debug.Log("LIMITED SHOP FAILED TO UPDATE");
			}
			// Rolls the local store back to the state captured before `refreshLimitedStore`
			// changed it, so the client does not show slots the server never saved.
			limitedTimeStoreState.restoreStateTo(ltssBefore);
			getLimitedStore();
			Singleton<PlayFabManager>.Instance.hideLoadingPanel();
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
			{
				UnityEngine.Debug.LogError(error.ErrorMessage);
			}
		});
		// These run right after the request is sent, without waiting for its result, and record
		// upload times for the "basic" and "items" keys with `AutoDataUploader`.
		AutoDataUploader.UpdateKeyUploadingTimeFromOtherFunctions("basic");
		AutoDataUploader.UpdateKeyUploadingTimeFromOtherFunctions("items");
	}

	public void toggleShop()
	{
	}

	/// <summary>
	/// Shows the loading panel, then asks the "claimFreeBundleGift" cloud script to claim the
	/// bundle. `returnFunction` gets the server's code and message, or 102 with the error message
	/// when the request fails. Balances are refetched and the panel hidden after any reply.
	/// </summary>
	public void claimFreeBundleGift(string bundleID, FreeBundleClaimDelegate returnFunction)
	{
		ExecuteCloudScriptRequest executeCloudScriptRequest = new ExecuteCloudScriptRequest();
		executeCloudScriptRequest.FunctionName = "claimFreeBundleGift";
		executeCloudScriptRequest.FunctionParameter = new { id = bundleID };
		executeCloudScriptRequest.GeneratePlayStreamEvent = true;
		ExecuteCloudScriptRequest request = executeCloudScriptRequest;
		Singleton<PlayFabManager>.Instance.displayLoadingPanel(false);
		PlayFabClientAPI.ExecuteCloudScript(request, delegate(ExecuteCloudScriptResult result)
		{
			JsonObject jsonObject = (JsonObject)result.FunctionResult;
			try
			{
				int num = int.Parse(jsonObject["code"].ToString());
				string msg = jsonObject["msg"].ToString();
				// Code 100 is the only case that grants anything. Each of gold, gems and vitality
				// is queued only when positive, and the reward panel opens only if at least one
				// was queued. Other codes go straight to `returnFunction` with the server's
				// message.
				if (num == 100)
				{
					int num2 = int.Parse(jsonObject["gold"].ToString());
					int num3 = int.Parse(jsonObject["gems"].ToString());
					int num4 = int.Parse(jsonObject["vit"].ToString());
					if (num2 > 0)
					{
						SingleInstance<UI_RewardPanel>.Instance.addList(new Reward(ItemType.gold, num2));
					}
					if (num3 > 0)
					{
						SingleInstance<UI_RewardPanel>.Instance.addList(new Reward(ItemType.gems, num3));
					}
					if (num4 > 0)
					{
						SingleInstance<UI_RewardPanel>.Instance.addList(new Reward(ItemType.vitality, num4));
					}
					if (num2 > 0 || num3 > 0 || num4 > 0)
					{
						SingleInstance<UI_RewardPanel>.Instance.showPanel();
					}
					// Writes the returned claim data into the locally cached read-only user data,
					// adding the record if it is missing, so later checks see the claim without a
					// new pull.
					if (!Singleton<PlayFabManager>.Instance.combinedPlayerInfo.UserReadOnlyData.ContainsKey("FreeBundleClaimData"))
					{
						Singleton<PlayFabManager>.Instance.combinedPlayerInfo.UserReadOnlyData.Add("FreeBundleClaimData", new UserDataRecord());
					}
					Singleton<PlayFabManager>.Instance.combinedPlayerInfo.UserReadOnlyData["FreeBundleClaimData"].Value = jsonObject["claimData"].ToString();
				}
				returnFunction(num, msg, bundleID);
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogError(ex);
			}
			Singleton<PlayFabManager>.Instance.getVirtualCurrency(true);
			Singleton<PlayFabManager>.Instance.hideLoadingPanel();
		}, delegate(PlayFabError error)
		{
			returnFunction(102, error.ErrorMessage, bundleID);
			Singleton<PlayFabManager>.Instance.hideLoadingPanel();
		});
	}

	/// <summary>
	/// Fetches up to `numberOfEntries` news items and caches the result in `titleNewsResult`. The
	/// optional callback gets (result, null) on success and (null, error) on failure.
	/// </summary>
	public void getTitleNews(int numberOfEntries, Action<GetTitleNewsResult, PlayFabError> callback)
	{
		GetTitleNewsRequest request = new GetTitleNewsRequest
		{
			Count = numberOfEntries
		};
		try
		{
			PlayFabClientAPI.GetTitleNews(request, delegate(GetTitleNewsResult result)
			{
				titleNewsResult = result;
				callback?.Invoke(result, null);
			}, delegate(PlayFabError error)
			{
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
				{
					UnityEngine.Debug.Log("Error getting Title News: " + error.ErrorMessage);
				}
				callback?.Invoke(null, error);
			});
		}
		catch (Exception innerException)
		{
			ExceptionHandler(innerException);
		}
	}

	/// <summary>
	/// Reads up to 100 "Zombies_Killed" leaderboard entries around the player and sends one
	/// `AddFriend` request per entry that has a display name. The requests run in parallel with
	/// nothing waiting for them. When a friend is not created, its id is logged.
	/// </summary>
	public void AddFriendTest()
	{
		GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest();
		request.StatisticName = "Zombies_Killed";
		request.MaxResultsCount = 100;
		PlayFabClientAPI.GetLeaderboardAroundPlayer(request, delegate(GetLeaderboardAroundPlayerResult result)
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TEST, DebugLogUtility.Degree.MEDIUM))
			{
				UnityEngine.Debug.Log(result.Leaderboard.Count);
			}
			foreach (PlayerLeaderboardEntry item in result.Leaderboard)
			{
				if (string.IsNullOrEmpty(item.DisplayName))
				{
					continue;
				}
				AddFriendRequest requestA = new AddFriendRequest
				{
					FriendPlayFabId = item.PlayFabId
				};
				PlayFabClientAPI.AddFriend(requestA, delegate(AddFriendResult resultA)
				{
					if (!resultA.Created && DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TEST, DebugLogUtility.Degree.MEDIUM))
					{
						UnityEngine.Debug.Log(requestA.FriendPlayFabId);
					}
				}, delegate(PlayFabError error)
				{
					if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TEST, DebugLogUtility.Degree.HIGH))
					{
						UnityEngine.Debug.LogError(string.Concat(error.HttpCode, error.ErrorMessage));
					}
				});
			}
		}, delegate(PlayFabError error)
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.TEST, DebugLogUtility.Degree.HIGH))
			{
				UnityEngine.Debug.LogError("<color=#3b93ab>[Friend] </color>AddFriendTest() error: " + error.ErrorMessage);
			}
		});
	}

	/// <summary>
	/// Sends one `RemoveFriend` request per entry in the cached `friendList`, ignoring results. The
	/// cached list itself is not changed here, so it stays stale until `GetFriendsList` runs again.
	/// </summary>
	public void RemoveAllFriend()
	{
		foreach (FriendInfo friend in friendList)
		{
			RemoveFriendRequest requestA = new RemoveFriendRequest
			{
				FriendPlayFabId = friend.FriendPlayFabId
			};
			PlayFabClientAPI.RemoveFriend(requestA, delegate
			{
			}, delegate
			{
			});
		}
	}

	public void GetMessageList()
	{
		// The request is built once and reused for every later call.
		if (getMessageListRequest == null)
		{
			getMessageListRequest = new GetUserDataRequest
			{
				Keys = new List<string>
				{
					"messageList"
				}
			};
		}
		PlayFabClientAPI.GetUserReadOnlyData(getMessageListRequest, delegate(GetUserDataResult result)
		{
			// If the "messageList" key is absent, nothing changes and no event fires. Request
			// errors are also ignored.
			if (result.Data.TryGetValue("messageList", out var messageListRecord))
			{
				// The stored value is a bare JSON array, so it is wrapped as {"messageList":
				// [...]} to match the shape that `FriendMessageData` deserializes from.
				string messageJson = "{\"messageList\":" + messageListRecord.Value + "}";
				FriendMessageData messageData = JsonIO.Deserialization<FriendMessageData>(messageJson);
				messageList = messageData.messageList;
				// Sorted by ascending `mid`, so listeners of `OnRetrievedMessageList` get the
				// messages in id order.
				messageList.Sort((MessageDataItem x, MessageDataItem y) => x.mid.CompareTo(y.mid));
				OnRetrievedMessageList?.Invoke();
			}
		}, delegate
		{
		});
	}

	/// <summary>
	/// Requests profiles with last login, display name and creation time, replaces `friendList`,
	/// sorts it and then updates leaderboard-based friend suggestions before raising
	/// `OnRetrievedFriendList`. A failure only shows a log on the global canvas.
	/// </summary>
	public void GetFriendsList()
	{
		GetFriendsListRequest request = new GetFriendsListRequest
		{
			ProfileConstraints = new PlayerProfileViewConstraints
			{
				ShowLastLogin = true,
				ShowDisplayName = true,
				ShowCreated = true
			}
		};
		PlayFabClientAPI.GetFriendsList(request, delegate(GetFriendsListResult result)
		{
			friendList = result.Friends;
			friendList.Sort(delegate(FriendInfo x, FriendInfo y)
			{
				// Most recent login comes first. A pair in which either friend has no last-login
				// value compares as equal.
				if (x.Profile.LastLogin.HasValue && y.Profile.LastLogin.HasValue)
				{
					return y.Profile.LastLogin.Value.CompareTo(x.Profile.LastLogin.Value);
				}
				return 0;
			});
			RefreshNearDailyLeaderboardForFriendSuggestion();
			OnRetrievedFriendList?.Invoke();
		}, delegate(PlayFabError error)
		{
			Singleton<UIGlobalCanvas>.Instance.ShowLog<PlayFabManager>("<color=#3b93ab>[Friend] </color>Failed to get friends list. Error: " + error.ErrorMessage, this);
		});
	}

	/// <summary>
	/// Asks the "addPlayerTag" cloud script to tag this player and logs the outcome; nothing local
	/// changes.
	/// </summary>
	public void AddPlayerTag(string tag)
	{
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest();
		request.FunctionName = "addPlayerTag";
		request.FunctionParameter = new { tagName = tag };
		request.GeneratePlayStreamEvent = true;
		try
		{
			PlayFabClientAPI.ExecuteCloudScript(request, delegate(ExecuteCloudScriptResult result)
			{
				UnityEngine.Debug.LogFormat("Added a tag <{0}> to this player.", tag);
			}, delegate(PlayFabError error)
			{
				UnityEngine.Debug.LogFormat("Failed to add a tag <{0}> to this player. Error: {1}.", tag, error);
			});
		}
		catch (Exception innerException)
		{
			ExceptionHandler(innerException);
		}
	}

	/// <summary>
	/// Pulls the server inventory and makes the local item list match it in two passes, then calls
	/// the optional callback with true, or with false when the request fails.
	/// </summary>
	public void getCurrentUserInventory(Action<bool> onGetUserInventory = null)
	{
		GetUserInventoryRequest getUserInventoryRequest = new GetUserInventoryRequest();
		try
		{
			PlayFabClientAPI.GetUserInventory(getUserInventoryRequest, delegate(GetUserInventoryResult result)
			{
				foreach (ItemInstance item in result.Inventory)
				{
					CatalogItem catalogItem = getCatalogItem(item.ItemId);
					// Only items found in the catalog are applied, and only if they have remaining
					// uses or are not stackable; other server items are skipped in this pass.
					if (catalogItem != null && (item.RemainingUses.HasValue || !catalogItem.IsStackable))
					{
						Singleton<GlobalGameController>.Instance.CurrentPlayer.UpdateLocalItem(item);
					}
				}
				Player currentPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer;
				// Second pass: any local item whose id is not in the pulled inventory is dropped.
				// For example, local [a, b, c] against server [a, c] removes b. The loop runs
				// backwards so that `RemoveAt` never shifts an index not yet visited.
				for (int itemIndex = currentPlayer.items.Count - 1; itemIndex >= 0; itemIndex--)
				{
					bool isInPulledInventory = false;
					string itemId = currentPlayer.items[itemIndex].id;
					for (int i = 0; i < result.Inventory.Count; i++)
					{
						ItemInstance itemInstance = result.Inventory[i];
						if (itemInstance.ItemId == itemId)
						{
							isInPulledInventory = true;
							break;
						}
					}
					if (!isInPulledInventory)
					{
						UnityEngine.Debug.LogFormat("<color=red>Remove <{0}> from local inventory since there isn't such an item in pulled inventory.</color>", itemId);
						currentPlayer.items.RemoveAt(itemIndex);
					}
				}
				onGetUserInventory?.Invoke(true);
			}, delegate
			{
				onGetUserInventory?.Invoke(false);
			});
		}
		catch (Exception innerException)
		{
			ExceptionHandler(innerException);
		}
	}

	/// <summary>
	/// Copies the already pulled `combinedPlayerInfo` into the current player. It returns false
	/// when that info is missing or the save JSON fails to parse, and true otherwise; guest mode
	/// returns true right after starting `setMiscItems`. Each section is applied only if present.
	/// It ends by starting `OpenRemainingContainer` and requesting server time.
	/// </summary>
	public bool updateCurrentUserTitleData()
	{
		StartCoroutine(setMiscItems());
		if (isGuestMode)
		{
			return true;
		}
		if (combinedPlayerInfo == null)
		{
			Singleton<UIGlobalCanvas>.Instance.ShowLog<PlayFabManager>("Failed to load player's data. The player's info is not pulled yet. Please restart and try again.", this);
			return false;
		}
		Player currentPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer;
		if (combinedPlayerInfo.AccountInfo != null)
		{
			currentPlayer.metaInfo.savedDisplayName = combinedPlayerInfo.AccountInfo.TitleInfo.DisplayName;
		}
		if (combinedPlayerInfo.UserVirtualCurrency != null)
		{
			// `TryGetValue` leaves 0 for a missing currency code, so a currency absent from the
			// pulled data sets that bank to 0 instead of keeping the local amount.
			combinedPlayerInfo.UserVirtualCurrency.TryGetValue(gemCode, out int gemsAmount);
			combinedPlayerInfo.UserVirtualCurrency.TryGetValue(goldCode, out int goldAmount);
			combinedPlayerInfo.UserVirtualCurrency.TryGetValue(vitalityCode, out int vitalityAmount);
			combinedPlayerInfo.UserVirtualCurrency.TryGetValue(realMoneyCode, out int realMoneyAmount);
			combinedPlayerInfo.UserVirtualCurrency.TryGetValue(survivalTicketsCode, out int survivalTicketsAmount);
			combinedPlayerInfo.UserVirtualCurrency.TryGetValue(weeklyTicketsCode, out int weeklyTicketsAmount);
			combinedPlayerInfo.UserVirtualCurrency.TryGetValue(dailyScoreCode, out int dailyScoreAmount);
			combinedPlayerInfo.UserVirtualCurrency.TryGetValue(skillDustCode, out int skillDustAmount);
			currentPlayer.setBank(ItemType.gems, gemsAmount);
			currentPlayer.setBank(ItemType.gold, goldAmount);
			currentPlayer.setBank(ItemType.survivalTicket, survivalTicketsAmount);
			currentPlayer.setBank(ItemType.vitality, vitalityAmount);
			currentPlayer.setBank(ItemType.weeklyTicket, weeklyTicketsAmount);
			currentPlayer.setBank(ItemType.dailyScore, dailyScoreAmount);
			currentPlayer.setBank(ItemType.skillDust, skillDustAmount);
			currentPlayer.setBank(ItemType.realMoney, realMoneyAmount);
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.MEDIUM))
			{
				UnityEngine.Debug.Log(string.Format("Gems({0})Gold({1})vit({2})RM({3})ST({4})WT({5})DS({6})SD({7})", gemsAmount, goldAmount, vitalityAmount, realMoneyAmount, survivalTicketsAmount, weeklyTicketsAmount, dailyScoreAmount, skillDustAmount));
			}
		}
		if (combinedPlayerInfo.UserVirtualCurrencyRechargeTimes != null)
		{
			combinedPlayerInfo.UserVirtualCurrencyRechargeTimes.TryGetValue(vitalityCode, out vitalityRechargeTime);
			vitalityRefreshTimer = vitalityRechargeTime.SecondsToRecharge;
		}
		if (combinedPlayerInfo.PlayerProfile != null && combinedPlayerInfo.PlayerProfile.TotalValueToDateInUSD.HasValue)
		{
			currentPlayer.ValueToDate = (int)combinedPlayerInfo.PlayerProfile.TotalValueToDateInUSD.Value;
		}
		if (combinedPlayerInfo.UserInventory != null)
		{
			foreach (ItemInstance item in combinedPlayerInfo.UserInventory)
			{
				currentPlayer.UpdateLocalItem(item);
			}
		}
		if (combinedPlayerInfo.UserData != null)
		{
			// The pulled data version is recorded before parsing, so it is saved even when
			// `GetPlayerDataFromJson` then fails and the method returns early.
			currentPlayer.metaInfo.localUserTitleDataVersion = combinedPlayerInfo.UserDataVersion;
			if (!GetPlayerDataFromJson(combinedPlayerInfo.UserData))
			{
				return false;
			}
			// The `(int)` cast drops the fractional part of `TotalDays`, so the device login is
			// recorded by whole day.
			currentPlayer.AddDeviceLoginInfo(PlayFabSettings.DeviceUniqueIdentifier, (int)currentServerTime.TotalDays);
			if (combinedPlayerInfo.UserData.TryGetValue("signature", out UserDataRecord signatureRecord))
			{
				currentPlayer.metaInfo.savedSignature = signatureRecord.Value;
			}
			// Collects whichever of the eight "-1000N_xp" keys exist and deletes them in one
			// fire-and-forget request; nothing is sent when none are found.
			UserDataRecord oldXpRecord = null;
			List<string> oldXpKeys = new List<string>();
			if (combinedPlayerInfo.UserData.TryGetValue("-10001_xp", out oldXpRecord))
			{
				oldXpKeys.Add("-10001_xp");
			}
			if (combinedPlayerInfo.UserData.TryGetValue("-10002_xp", out oldXpRecord))
			{
				oldXpKeys.Add("-10002_xp");
			}
			if (combinedPlayerInfo.UserData.TryGetValue("-10003_xp", out oldXpRecord))
			{
				oldXpKeys.Add("-10003_xp");
			}
			if (combinedPlayerInfo.UserData.TryGetValue("-10004_xp", out oldXpRecord))
			{
				oldXpKeys.Add("-10004_xp");
			}
			if (combinedPlayerInfo.UserData.TryGetValue("-10005_xp", out oldXpRecord))
			{
				oldXpKeys.Add("-10005_xp");
			}
			if (combinedPlayerInfo.UserData.TryGetValue("-10006_xp", out oldXpRecord))
			{
				oldXpKeys.Add("-10006_xp");
			}
			if (combinedPlayerInfo.UserData.TryGetValue("-10007_xp", out oldXpRecord))
			{
				oldXpKeys.Add("-10007_xp");
			}
			if (combinedPlayerInfo.UserData.TryGetValue("-10008_xp", out oldXpRecord))
			{
				oldXpKeys.Add("-10008_xp");
			}
			if (oldXpKeys.Count != 0)
			{
				UpdateUserDataRequest request = new UpdateUserDataRequest();
				request.KeysToRemove = oldXpKeys;
				request.Permission = UserDataPermission.Public;
				PlayFabClientAPI.UpdateUserData(request, delegate
				{
				}, delegate
				{
				});
			}
		}
		StartCoroutine(OpenRemainingContainer());
		getServerTime();
		return true;
	}

	/// <summary>
	/// Builds the upload map from either `PlayerSaveZipper` or the save's per-key JSON, depending
	/// on `compressSave`, and writes it as public user data. On success the returned data version
	/// becomes the local version and `onUploadUserData` gets true; on failure it gets false.
	/// </summary>
	public void uploadCurrentUserTitleData()
	{
		Dictionary<string, string> dictionary;
		if (Singleton<GlobalGameController>.Instance.compressSave)
		{
			PlayerSaveZipper playerSaveZipper = new PlayerSaveZipper();
			dictionary = playerSaveZipper.GetZip();
		}
		else
		{
			dictionary = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.ConvertToJson();
		}
		UpdateUserDataRequest request = new UpdateUserDataRequest();
		request.Data = dictionary;
		request.Permission = UserDataPermission.Public;
		try
		{
			PlayFabClientAPI.UpdateUserData(request, delegate(UpdateUserDataResult result)
			{
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.MEDIUM))
				{
					UnityEngine.Debug.Log("All player data is successfully uploaded. Current version: " + result.DataVersion);
				}
				Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.localUserTitleDataVersion = result.DataVersion;
				onUploadUserData?.Invoke(true);
			}, delegate(PlayFabError error)
			{
				UnityEngine.Debug.LogErrorFormat("Error Updating User Data. {0}. Details: {1}", error.ErrorMessage, error.ErrorDetails);
				onUploadUserData?.Invoke(false);
			});
			// Runs as soon as the request is sent, not when it succeeds, so upload times are
			// recorded even for an upload that later fails.
			AutoDataUploader.UpdateAllKeysUploadingTimeFromOtherFunctions();
		}
		catch (Exception innerException)
		{
			ExceptionHandler(innerException);
		}
	}
}
