/*
 * Wraps PlayFab client calls for item uses, item consumption, store purchases, catalog loading,
 * virtual currency changes, level rewards, server time and daily resets, and copies each
 * server-confirmed change into the current player's local bank. Request methods send
 * asynchronously and report outcomes through callback fields or a supplied delegate, not return
 * values. getServerTime drives the daily cycle: when the saved daily timestamp falls on an earlier
 * day, or the cached read-only DailyResetStatus is ForceReset, it calls updateDailies, which calls
 * updateServerDailies, whose reset path ends in updateServerStatus. Shared state includes
 * catalogItems, the isUpdatingDailies guard, waitingForRefreshServerCallback and
 * combinedPlayerInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

public partial class PlayFabManager : Singleton<PlayFabManager>
{
	/// <summary>
	/// Asks the modifyItemUses cloud script to change an item instance's remaining uses by
	/// useAmount, then updates the local item from the ItemInstanceId and RemainingUses the script
	/// returns. If either key is absent from the result, no callback fires. Otherwise
	/// onModifyItemUsesCallback receives either a filled-in result or a default one for parse
	/// failures, conversion exceptions and request errors.
	/// </summary>
	public void ModifyItemUses(string _itemInstanceId, int useAmount)
	{
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
		{
			FunctionName = "modifyItemUses",
			FunctionParameter = new Dictionary<string, object>
			{
				{
					"itemInstanceId",
					_itemInstanceId
				},
				{
					"useAmount",
					useAmount
				}
			},
			GeneratePlayStreamEvent = new bool?(true)
		};
		try
		{
			PlayFabClientAPI.ExecuteCloudScript(request, delegate(ExecuteCloudScriptResult result)
			{
				// The cast expects the script to return a JSON object whose keys are read below.
				PlayFab.Json.JsonObject jsonObject = (PlayFab.Json.JsonObject)result.FunctionResult;
				object itemInstanceIdValue;
				object remainingUsesValue;
				if (jsonObject.TryGetValue("ItemInstanceId", out itemInstanceIdValue) && jsonObject.TryGetValue("RemainingUses", out remainingUsesValue))
				{
					try
					{
						string itemInstanceId = (string)itemInstanceIdValue;
						int remainingUses = 0;
						// Parsing through ToString accepts any numeric JSON type that holds a
						// whole number, such as a long 3 becoming 3. A fractional value like 2.5
						// fails to parse and takes the else branch.
						if (int.TryParse(remainingUsesValue.ToString(), out remainingUses))
						{
							Singleton<GlobalGameController>.Instance.CurrentPlayer.UpdateLocalItem(itemInstanceId, remainingUses);
							if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
							{
								UnityEngine.Debug.LogFormat("successfully modify item: {0}. The remaining uses: {1}", new object[]
								{
									itemInstanceId,
									remainingUses
								});
							}
							// Only this branch sets succeess to true. Every other path sends a
							// default-constructed result, leaving the field at its default.
							PlayFabManager.ModifyItemUsesResult modifyResult = new PlayFabManager.ModifyItemUsesResult
							{
								itemInstanceId = itemInstanceId,
								remainingUses = remainingUses,
								succeess = true
							};
							if (this.onModifyItemUsesCallback != null)
							{
								this.onModifyItemUsesCallback(modifyResult);
							}
						}
						else
						{
							if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
							{
								UnityEngine.Debug.LogErrorFormat("Failed to get remain uses of item {0}, error: Failed to parse remain uses data.", new object[]
								{
									itemInstanceId
								});
							}
							if (this.onModifyItemUsesCallback != null)
							{
								this.onModifyItemUsesCallback(new PlayFabManager.ModifyItemUsesResult());
							}
						}
					}
					catch (Exception ex)
					{
						if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
						{
							UnityEngine.Debug.LogError("Failed to convert modified item uses result to items. error: " + ex);
						}
						if (this.onModifyItemUsesCallback != null)
						{
							this.onModifyItemUsesCallback(new PlayFabManager.ModifyItemUsesResult());
						}
					}
				}
			}, delegate(PlayFabError error)
			{
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
				{
					UnityEngine.Debug.Log("Error executing cloud script:");
					UnityEngine.Debug.Log(error.ErrorMessage);
				}
				if (this.onModifyItemUsesCallback != null)
				{
					this.onModifyItemUsesCallback(new PlayFabManager.ModifyItemUsesResult());
				}
			}, null, null);
		}
		catch (Exception e)
		{
			// This catch covers only exceptions thrown while issuing the request. The callbacks
			// run later, outside this try.
			this.ExceptionHandler(e);
		}
	}

	/// <summary>
	/// Consumes amount uses of the given inventory instance on the server. A null item is logged
	/// and ignored. Both outcomes are only logged: no local inventory or callback is touched, so
	/// any local change is left to the caller.
	/// </summary>
	public void ConsumeItem(ItemInstance item, int amount = 1)
	{
		if (item == null)
		{
			if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
			{
				UnityEngine.Debug.LogError("Failed to consume item. The input item is null.");
			}
			return;
		}
		ConsumeItemRequest request = new ConsumeItemRequest
		{
			ItemInstanceId = item.ItemInstanceId,
			ConsumeCount = amount
		};
		try
		{
			PlayFabClientAPI.ConsumeItem(request, delegate(ConsumeItemResult result)
			{
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
				{
					// The log shows the catalog ItemId, while the request was keyed by
					// ItemInstanceId.
					UnityEngine.Debug.LogFormat("Item {0} consumes by amount {1}", new object[]
					{
						item.ItemId,
						amount
					});
				}
			}, delegate(PlayFabError error)
			{
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
				{
					UnityEngine.Debug.LogErrorFormat("Failed to consume item. Error: {0}", new object[]
					{
						error.ErrorMessage
					});
				}
			}, null, null);
		}
		catch (Exception e)
		{
			this.ExceptionHandler(e);
		}
	}

	/// <summary>
	/// Buys a catalog item from the miscellaneous store. The currency is chosen from the item's
	/// price table, and each later check overrides the earlier one, so real money beats gems and
	/// gems beat gold. Gems is the default when none match. For example, an item priced in both
	/// gold and gems is bought with gems.
	/// </summary>
	public void purchaseMiscItem(StoreItem item, bool showLoading = true)
	{
		string currencyCode = gemCode;
		if (this.requiresCurrencyToPurchase(goldCode, item))
		{
			currencyCode = goldCode;
		}
		if (this.requiresCurrencyToPurchase(gemCode, item))
		{
			currencyCode = gemCode;
		}
		if (this.requiresCurrencyToPurchase(realMoneyCode, item))
		{
			currencyCode = realMoneyCode;
		}
		uint num;
		// If the chosen code has no price entry, TryGetValue leaves num at 0 and the request is
		// sent with Price 0.
		item.VirtualCurrencyPrices.TryGetValue(currencyCode, out num);
		PurchaseItemRequest request = new PurchaseItemRequest
		{
			ItemId = item.ItemId,
			VirtualCurrency = currencyCode,
			Price = (int)num,
			CatalogVersion = this.CatalogName,
			StoreId = this.MiscellaneousStoreName
		};
		try
		{
			if (showLoading)
			{
				this.displayLoadingPanel(false);
			}
			PlayFabClientAPI.PurchaseItem(request, delegate(PlayFab.ClientModels.PurchaseItemResult result)
			{
				// Each returned line item is deducted locally at its own unit currency and price,
				// so a purchase that returns three items makes three deductions before
				// getVirtualCurrency(true) is called.
				for (int i = 0; i < result.Items.Count; i++)
				{
					this.subtractLocalCurrency(result.Items[i].UnitCurrency, (int)result.Items[i].UnitPrice);
				}
				this.getVirtualCurrency(true);
				if (onMiscPurchase != null)
				{
					onMiscPurchase(true);
				}
				if (showLoading)
				{
					this.hideLoadingPanel();
				}
			}, delegate(PlayFabError error)
			{
				if (onMiscPurchase != null)
				{
					onMiscPurchase(false);
				}
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
				{
					UnityEngine.Debug.Log("Error attempting to Purchase Misc Item:");
					UnityEngine.Debug.Log(error.ErrorMessage);
				}
				if (showLoading)
				{
					this.hideLoadingPanel();
				}
			}, null, null);
		}
		catch (Exception e)
		{
			this.ExceptionHandler(e);
		}
	}

	/// <summary>
	/// Loads the catalog for the given version into catalogItems, passes it to
	/// onGetCatalogItemCallback, and then calls getMiscStore, so the store request always follows a
	/// catalog load. On error, it schedules the same call again after authenciateSocialTime. This
	/// retry has no attempt limit, so a lasting failure keeps retrying.
	/// </summary>
	public void getCatalogItems(string catalogVersion)
	{
		GetCatalogItemsRequest request = new GetCatalogItemsRequest
		{
			CatalogVersion = catalogVersion
		};
		try
		{
			PlayFabClientAPI.GetCatalogItems(request, delegate(GetCatalogItemsResult result)
			{
				this.catalogItems = result;
				if (this.onGetCatalogItemCallback != null)
				{
					this.onGetCatalogItemCallback(this.catalogItems);
				}
				this.getMiscStore();
			}, delegate(PlayFabError error)
			{
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
				{
					UnityEngine.Debug.Log("Error attempting to Retrieve Catalog Items:");
					UnityEngine.Debug.Log(error.ErrorMessage);
				}
				// The lambda captures catalogVersion, so each retry asks for the same version as
				// the failed call.
				base.StartCoroutine(this.DelayedAction(authenciateSocialTime, delegate
				{
					this.getCatalogItems(catalogVersion);
				}));
			}, null, null);
		}
		catch (Exception e)
		{
			this.ExceptionHandler(e);
		}
	}

	/// <summary>
	/// Needs a completed getCatalogItems call, because catalogItems is only assigned in its success
	/// callback. The linear scan returns the first item whose ItemId compares equal under
	/// string.CompareTo, or null when none matches.
	/// </summary>
	public CatalogItem getCatalogItem(string itemName)
	{
		foreach (CatalogItem catalogItem in this.catalogItems.Catalog)
		{
			if (catalogItem.ItemId.CompareTo(itemName) == 0)
			{
				return catalogItem;
			}
		}
		return null;
	}

	/// <summary>
	/// Subtracts currency on the server with no loading panel, no error dialog and no try/catch.
	/// Both outcomes go through the supplied callback with code, amount and a success flag, so
	/// callback must not be null. The local bank is reduced only after the server confirms.
	/// </summary>
	public void subtractCurrencyOnly(string code, int amount, Action<string, int, bool> callback)
	{
		SubtractUserVirtualCurrencyRequest request = new SubtractUserVirtualCurrencyRequest
		{
			VirtualCurrency = code,
			Amount = amount
		};
		PlayFabClientAPI.SubtractUserVirtualCurrency(request, delegate(ModifyUserVirtualCurrencyResult result)
		{
			this.subtractLocalCurrency(code, amount);
			callback(code, amount, true);
		}, delegate(PlayFabError error)
		{
			callback(code, amount, false);
		}, null, null);
	}

	/// <summary>
	/// Subtracts currency on the server and reports through onSubtractCurrencyCallback. On failure
	/// it shows a localized dialog, and vitality gets its own message text. The local bank changes
	/// only after server success.
	/// </summary>
	public void subtractCurrency(string currencyID, int amount, bool showLoading = true)
	{
		SubtractUserVirtualCurrencyRequest request = new SubtractUserVirtualCurrencyRequest
		{
			VirtualCurrency = currencyID,
			Amount = amount
		};
		try
		{
			if (showLoading)
			{
				this.displayLoadingPanel(true);
			}
			PlayFabClientAPI.SubtractUserVirtualCurrency(request, delegate(ModifyUserVirtualCurrencyResult result)
			{
				// hideLoadingPanel runs here even when showLoading was false and no panel was
				// shown.
				this.hideLoadingPanel();
				this.subtractLocalCurrency(currencyID, amount);
				if (onSubtractCurrencyCallback != null)
				{
					onSubtractCurrencyCallback(currencyID, amount, true);
				}
			}, delegate(PlayFabError error)
			{
				if (onSubtractCurrencyCallback != null)
				{
					onSubtractCurrencyCallback(currencyID, amount, false);
				}
				this.hideLoadingPanel();
				string message = string.Empty;
				if (currencyID.Equals(vitalityCode))
				{
					// error.Error is appended below the localized text, so the dialog shows the
					// error code on its own line.
					message = string.Format("{0}\n{1}", Singleton<TextDatabase>.Instance.uielementData.error_subtractCurrency_vitality, error.Error);
				}
				else
				{
					message = string.Format("{0}\n{1}", Singleton<TextDatabase>.Instance.uielementData.error_subtractCurrency, error.Error);
				}
				Singleton<UIGlobalCanvas>.Instance.ShowLog<PlayFabManager>(message, this, false, false, false, false, false, null, "confirm", null);
			}, null, null);
		}
		catch (Exception e)
		{
			this.ExceptionHandler(e);
		}
	}

	/// <summary>
	/// Grants currency on the server and, only after success, adds the same amount locally. The
	/// loading panel is always shown, and onAddCurrencyCallback reports the outcome. Failures also
	/// open a localized dialog.
	/// </summary>
	public void addCurrency(string currencyID, int amount)
	{
		AddUserVirtualCurrencyRequest request = new AddUserVirtualCurrencyRequest
		{
			VirtualCurrency = currencyID,
			Amount = amount
		};
		try
		{
			this.displayLoadingPanel(true);
			PlayFabClientAPI.AddUserVirtualCurrency(request, delegate(ModifyUserVirtualCurrencyResult result)
			{
				this.hideLoadingPanel();
				this.addLocalCurrency(currencyID, amount);
				if (onAddCurrencyCallback != null)
				{
					onAddCurrencyCallback(true);
				}
			}, delegate(PlayFabError error)
			{
				this.hideLoadingPanel();
				if (onAddCurrencyCallback != null)
				{
					onAddCurrencyCallback(false);
				}
				Singleton<UIGlobalCanvas>.Instance.ShowLog<PlayFabManager>(string.Format("{0}\n{1}", Singleton<TextDatabase>.Instance.uielementData.error_addCurrency, error.Error), this, false, false, false, false, false, null, "confirm", null);
			}, null, null);
		}
		catch (Exception e)
		{
			this.ExceptionHandler(e);
		}
	}

	/// <summary>
	/// Sends the level's gold and gem rewards to the playerFinishLevel cloud script as strings. On
	/// success, it adds the same amounts locally and reports through onPlayerFinishLevelCallback.
	/// </summary>
	public void finishLevel(int goldAmount, int gemAmount)
	{
		// Checked once and captured, so the hide call in either callback matches the show call
		// even if the scene changes before the response arrives.
		bool displayLoading = GlobalGameController.currentScene.Equals("MapCore");
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
		{
			FunctionName = "playerFinishLevel",
			FunctionParameter = new Dictionary<string, object>
			{
				{
					"goldAmount",
					goldAmount.ToString()
				},
				{
					"gemAmount",
					gemAmount.ToString()
				}
			},
			GeneratePlayStreamEvent = new bool?(true)
		};
		try
		{
			if (displayLoading)
			{
				this.displayLoadingPanel(true);
			}
			PlayFabClientAPI.ExecuteCloudScript(request, delegate(ExecuteCloudScriptResult result)
			{
				// The local additions use the requested amounts, not values read from the script
				// result.
				this.addLocalCurrency(goldCode, goldAmount);
				this.addLocalCurrency(gemCode, gemAmount);
				if (displayLoading)
				{
					this.hideLoadingPanel();
				}
				if (onPlayerFinishLevelCallback != null)
				{
					onPlayerFinishLevelCallback(true);
				}
			}, delegate(PlayFabError error)
			{
				if (displayLoading)
				{
					this.hideLoadingPanel();
				}
				if (onPlayerFinishLevelCallback != null)
				{
					onPlayerFinishLevelCallback(false);
				}
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
				{
					UnityEngine.Debug.Log("Error executing cloud script:");
					UnityEngine.Debug.Log(error.ErrorMessage);
				}
			}, null, null);
		}
		catch (Exception e)
		{
			this.ExceptionHandler(e);
		}
	}

	/// <summary>
	/// Reads the server clock from the serverTimeSeconds script and derives refreshTimer,
	/// limitedStoreTimer and currentServerTime. It stores the seconds in the save, starts a daily
	/// reset when a new day has begun, sets the ready flags and fires onPlayerGotServerTime. On
	/// error, only waitingForRefreshServerCallback is cleared, so pulledServerTime keeps its
	/// previous value.
	/// </summary>
	public void getServerTime()
	{
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
		{
			FunctionName = "serverTimeSeconds",
			FunctionParameter = new Dictionary<string, object>(),
			GeneratePlayStreamEvent = new bool?(true)
		};
		try
		{
			PlayFabClientAPI.ExecuteCloudScript(request, delegate(ExecuteCloudScriptResult result)
			{
				PlayFab.Json.JsonObject jsonObject = (PlayFab.Json.JsonObject)result.FunctionResult;
				object timeValue;
				jsonObject.TryGetValue("time", out timeValue);
				this.timeValString = timeValue.ToString();
				// Drops any fractional part before the integer parse, so "12345.678" becomes
				// "12345".
				int decimalPointIndex = this.timeValString.LastIndexOf(".");
				if (decimalPointIndex >= 0)
				{
					this.timeValString = this.timeValString.Substring(0, this.timeValString.LastIndexOf("."));
				}
				int serverTimeSeconds = int.Parse(this.timeValString, NumberStyles.Integer);
				TimeSpan timeSpan = TimeSpan.FromSeconds((double)serverTimeSeconds);
				// Counts the seconds left until the next whole multiple of 86400. For example,
				// 90061 seconds is 1 day 1:01:01, so the time of day is 3661 and refreshTimer
				// becomes 86400 - 3661 = 82739.
				this.refreshTimer = 86400 - (timeSpan.Hours * 3600 + timeSpan.Minutes * 60 + timeSpan.Seconds);
				this.currentServerTime = timeSpan;
				Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastServerTimeSeconds = serverTimeSeconds;
				int secondsSinceShopRefresh;
				if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockShop)
				{
					secondsSinceShopRefresh = serverTimeSeconds - Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.lastRefreshLimitedShopTimeSeconds;
					// The limited shop runs on 28800-second cycles. With a last refresh at 1000
					// and server time 11000, the elapsed 10000 gives 28800 - 10000 = 18800. With
					// 30000 elapsed, the timer becomes -(30000 % 28800) = -1200.
					if (secondsSinceShopRefresh >= 28800)
					{
						this.limitedStoreTimer = -(secondsSinceShopRefresh % 28800);
					}
					else
					{
						this.limitedStoreTimer = 28800 - secondsSinceShopRefresh;
					}
					// The cap only takes effect when the elapsed time is negative, meaning the
					// stored refresh stamp is ahead of server time. For example, -500 elapsed
					// gives 29300, which is capped to 28800.
					this.limitedStoreTimer = Mathf.Min(this.limitedStoreTimer, 28800f);
				}
				else
				{
					// While the shop is still locked, the timer stays at one full cycle.
					this.limitedStoreTimer = 28800f;
				}
				// Both timestamps become day numbers by floor division. A dailyTimestamp of 86399
				// is day 0 and a server time of 86400 is day 1, so the reset below runs.
				int lastDailyDay = (int)Math.Floor(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.dailyTimestamp / 86400.0);
				int serverDay = (int)Math.Floor((double)serverTimeSeconds / 86400.0);
				UserDataRecord userDataRecord;
				string dailyResetStatus = string.Empty;
				if (this.combinedPlayerInfo.UserReadOnlyData != null && this.combinedPlayerInfo.UserReadOnlyData.TryGetValue("DailyResetStatus", out userDataRecord))
				{
					dailyResetStatus = userDataRecord.Value;
				}
				if (string.IsNullOrEmpty(dailyResetStatus))
				{
					dailyResetStatus = string.Empty;
				}
				if (lastDailyDay < serverDay || dailyResetStatus == "ForceReset")
				{
					this.updateDailies(serverTimeSeconds);
				}
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
				{
					UnityEngine.Debug.Log(string.Concat(new object[]
					{
						"Server Time is Days[",
						timeSpan.Days,
						"]Hours[",
						timeSpan.Hours,
						"]Minutes[",
						timeSpan.Minutes,
						"]Seconds[",
						timeSpan.Seconds,
						"]"
					}));
				}
				// These flags and the ActivityPool switch are set only on the success path, after
				// all timers and any daily reset request have been handled.
				this.waitingForRefreshServerCallback = false;
				this.pulledServerTime = true;
				Singleton<ActivityPool>.Instance.canUpdateActivities = true;
				if (onPlayerGotServerTime != null)
				{
					onPlayerGotServerTime();
				}
			}, delegate(PlayFabError error)
			{
				this.waitingForRefreshServerCallback = false;
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
				{
					UnityEngine.Debug.Log("Error executing cloud script:");
					UnityEngine.Debug.Log(error.ErrorMessage);
				}
			}, null, null);
		}
		catch (Exception e)
		{
			this.ExceptionHandler(e);
		}
	}

	/// <summary>
	/// Runs the updateDailies script, guarded by isUpdatingDailies so overlapping calls return at
	/// once. The flag is cleared in both callbacks and in the catch. When the script reports
	/// Pending or ForceReset, the local daily state is reset and the saves are pushed through
	/// updateServerStatus, which stamps dailyTimestamp only on its own success. For any other
	/// status, dailyTimestamp is stamped here right away.
	/// </summary>
	public void updateServerDailies(int newDailyTimestamp)
	{
		if (this.isUpdatingDailies)
		{
			return;
		}
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
		{
			FunctionName = "updateDailies",
			FunctionParameter = new Dictionary<string, object>(),
			GeneratePlayStreamEvent = new bool?(true)
		};
		try
		{
			this.isUpdatingDailies = true;
			PlayFabClientAPI.ExecuteCloudScript(request, delegate(ExecuteCloudScriptResult result)
			{
				PlayFab.Json.JsonObject jsonObject = (PlayFab.Json.JsonObject)result.FunctionResult;
				object obj;
				jsonObject.TryGetValue("DailyResetStatus", out obj);
				string text = obj.ToString();
				if (text == "Pending" || text == "ForceReset")
				{
					// The daily quest panel reset and the login activity update happen before the
					// save fields are cleared below.
					this.shouldResetDailyQuestPanel = true;
					global::Activity.login_Add(1);
					Singleton<ActivityPool>.Instance.savePlayerActivityData();
					base.StartCoroutine(Singleton<QuestPool>.Instance.resetDailies());
					this.didResetDailies = true;
					Player currentPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer;
					// wasVIP is only ever set to true here, never cleared, so it stays true after
					// VIP status ends.
					if (currentPlayer.isVIP)
					{
						currentPlayer.currentSave.basicData.wasVIP = true;
					}
					currentPlayer.currentSave.basicData.sentAllToday = false;
					currentPlayer.currentSave.basicData.askedAllToday = false;
					currentPlayer.currentSave.basicData.askedFriends.Clear();
					currentPlayer.currentSave.basicData.sentFriends.Clear();
					currentPlayer.currentSave.heroData.borrowedHero = false;
					currentPlayer.currentSave.basicData.weeklyAttemptsToday = 0;
					currentPlayer.currentSave.basicData.survivalAttemptsToday = 0;
					currentPlayer.currentSave.basicData.survivalTicketsPurchased = 0;
					currentPlayer.currentSave.basicData.energyPurchasesAttemptedToday = 0;
					// The two refresh allowances are set to the fixed value 9999999, not to a
					// count from settings.
					currentPlayer.currentSave.basicData.refreshLimitedStoreTimesLeft = 9999999;
					currentPlayer.currentSave.basicData.refreshMissionTimesLeft = 9999999;
					currentPlayer.currentSave.questBasic.hasClaimedDailies.Clear();
					currentPlayer.currentSave.basicData.showLoginRewardPanel = true;
					currentPlayer.currentSave.basicData.dailyBundleIds.Clear();
					// initDailyBundles runs after dailyBundleIds has been cleared, so it builds
					// today's bundles from an empty list.
					Singleton<GlobalGameController>.Instance.CurrentBundleManager.initDailyBundles();
					currentPlayer.metaInfo.bundlePromoHistoryList.Clear();
					jsonObject.TryGetValue("ResetTickets", out obj);
					bool flag = false;
					bool flag2 = false;
					// bool.TryParse accepts "True" or "true". Any other text leaves the flag
					// false.
					bool.TryParse(obj.ToString(), out flag);
					jsonObject.TryGetValue("MonthlyPass", out obj);
					bool.TryParse(obj.ToString(), out flag2);
					// ResetTickets refills weekly and survival tickets to their global maximums
					// and zeroes dailyScore. MonthlyPass adds 20 gems to the local bank only.
					if (flag)
					{
						Singleton<GlobalGameController>.Instance.CurrentPlayer.setBank(ItemType.weeklyTicket, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MAX_WTICKETS);
						Singleton<GlobalGameController>.Instance.CurrentPlayer.setBank(ItemType.survivalTicket, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.MAX_STICKETS);
						Singleton<GlobalGameController>.Instance.CurrentPlayer.setBank(ItemType.dailyScore, 0);
					}
					if (flag2)
					{
						Singleton<GlobalGameController>.Instance.CurrentPlayer.addToBank(ItemType.gems, 20);
					}
					// Called after all local changes, so the basic and hero JSON it uploads
					// already contains the reset values.
					this.updateServerStatus(newDailyTimestamp, text);
				}
				else
				{
					Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.dailyTimestamp = newDailyTimestamp;
				}
				// The level play list is cleared after every successful script call, whatever the
				// status. A failure here is only logged.
				try
				{
					this.levelPlayedAmountList.recordList.Clear();
				}
				catch
				{
					if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
					{
						UnityEngine.Debug.LogErrorFormat("Failed to reset level played amount list.", new object[0]);
					}
				}
				this.isUpdatingDailies = false;
			}, delegate(PlayFabError error)
			{
				this.isUpdatingDailies = false;
				this.waitingForRefreshServerCallback = false;
				if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
				{
					UnityEngine.Debug.Log("Error executing cloud script:");
					UnityEngine.Debug.Log(error.ErrorMessage);
				}
			}, null, null);
		}
		catch (Exception e)
		{
			this.isUpdatingDailies = false;
			this.ExceptionHandler(e);
		}
	}

	/// <summary>
	/// Serializes the player's basicData and heroData with JsonUtility, each under a single key,
	/// and sends both to the updateServerStatus script as an anonymous object. On success, it
	/// copies resetStatus into the cached read-only data and stamps dailyTimestamp. Errors are
	/// ignored, so dailyTimestamp keeps its old day and the next getServerTime sees a new day
	/// again.
	/// </summary>
	public void updateServerStatus(int newDailyTimestamp, string resetStatus)
	{
		Dictionary<string, string> basicSaveData = new Dictionary<string, string>
		{
			{
				"basic",
				JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData)
			}
		};
		Dictionary<string, string> heroSaveData = new Dictionary<string, string>();
		heroSaveData.Add("hero", JsonUtility.ToJson(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData));
		ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
		{
			FunctionName = "updateServerStatus",
			FunctionParameter = new
			{
				basicData = basicSaveData,
				heroData = heroSaveData
			},
			GeneratePlayStreamEvent = new bool?(true)
		};
		Action<ExecuteCloudScriptResult> resultCallback = delegate(ExecuteCloudScriptResult result)
		{
			if (this.combinedPlayerInfo.UserReadOnlyData != null && this.combinedPlayerInfo.UserReadOnlyData.ContainsKey("DailyResetStatus"))
			{
				// The cached copy is updated only when the key already exists. It is not added
				// otherwise.
				this.combinedPlayerInfo.UserReadOnlyData["DailyResetStatus"].Value = resetStatus;
			}
			Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.dailyTimestamp = newDailyTimestamp;
		};
		Action<PlayFabError> errorCallback = delegate(PlayFabError error)
		{
		};
		PlayFabClientAPI.ExecuteCloudScript(request, resultCallback, errorCallback, null, null);
		// The uploader is notified right after the request is sent, not after the script succeeds.
		AutoDataUploader.UpdateKeyUploadingTimeFromOtherFunctions("basic");
		AutoDataUploader.UpdateKeyUploadingTimeFromOtherFunctions("hero");
	}

	/// <summary>
	/// Maps the currency code to an ItemType and subtracts only when the bank already has that key,
	/// returning true in that case. An unmapped code becomes ItemType.none, which normally gives
	/// false.
	/// </summary>
	private bool subtractLocalCurrency(string type, int amount)
	{
		Player currentPlayer = Singleton<GlobalGameController>.Instance.CurrentPlayer;
		ItemType itemType = PlayFabManager.virtualCurrencyToItemType(type);
		if (currentPlayer.bank.ContainsKey(itemType))
		{
			currentPlayer.subFromBank(itemType, amount);
			if (onSubtractLocalCurrencyCallback != null)
			{
				onSubtractLocalCurrencyCallback();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Unlike subtraction, any mapped type is added whether or not the bank already holds it. An
	/// unmapped code adds nothing and hides the loading panel instead.
	/// </summary>
	public void addLocalCurrency(string type, int amount)
	{
		ItemType itemType = PlayFabManager.virtualCurrencyToItemType(type);
		if (itemType != ItemType.none)
		{
			Singleton<GlobalGameController>.Instance.CurrentPlayer.addToBank(itemType, amount);
			if (onAddLocalCurrencyCallback != null)
			{
				onAddLocalCurrencyCallback();
			}
		}
		else
		{
			this.hideLoadingPanel();
		}
	}

	/// <summary>
	/// Matches vc against the static currency codes in a fixed order, so the first equal code wins.
	/// Null or an unmatched code gives ItemType.none. ItemTypeToVirtualCurrency is the inverse, so
	/// gems maps to gemCode and back to gems.
	/// </summary>
	public static ItemType virtualCurrencyToItemType(string vc)
	{
		if (vc != null)
		{
			if (vc == PlayFabManager.goldCode)
			{
				return ItemType.gold;
			}
			if (vc == PlayFabManager.gemCode)
			{
				return ItemType.gems;
			}
			if (vc == PlayFabManager.vitalityCode)
			{
				return ItemType.vitality;
			}
			if (vc == PlayFabManager.dailyScoreCode)
			{
				return ItemType.dailyScore;
			}
			if (vc == PlayFabManager.survivalTicketsCode)
			{
				return ItemType.survivalTicket;
			}
			if (vc == PlayFabManager.weeklyTicketsCode)
			{
				return ItemType.weeklyTicket;
			}
			if (vc == PlayFabManager.skillDustCode)
			{
				return ItemType.skillDust;
			}
		}
		return ItemType.none;
	}

	/// <summary>
	/// Types without a currency code, including none, map to string.Empty.
	/// </summary>
	public static string ItemTypeToVirtualCurrency(ItemType type)
	{
		switch (type)
		{
		case ItemType.gems:
			return PlayFabManager.gemCode;
		case ItemType.gold:
			return PlayFabManager.goldCode;
		case ItemType.vitality:
			return PlayFabManager.vitalityCode;
		case ItemType.dailyScore:
			return PlayFabManager.dailyScoreCode;
		case ItemType.survivalTicket:
			return PlayFabManager.survivalTicketsCode;
		case ItemType.weeklyTicket:
			return PlayFabManager.weeklyTicketsCode;
		case ItemType.skillDust:
			return PlayFabManager.skillDustCode;
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// Logs and hands off to updateServerDailies. The reset itself, and its guard against
	/// overlapping runs, live there.
	/// </summary>
	private void updateDailies(int newDailyTimestamp)
	{
		if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.LOW))
		{
			UnityEngine.Debug.Log("Updating Dailies...");
		}
		this.updateServerDailies(newDailyTimestamp);
	}

	/// <summary>
	/// Fetches up to 100 entries around the player on the Highest_Survival_Phase statistic. It
	/// rebuilds nearDailyLeaderboardForFriendSuggestion as a map from PlayFab id to display name,
	/// skipping the player and anyone already in friendList. Errors are ignored, so the previous
	/// map stays in place.
	/// </summary>
	private void RefreshNearDailyLeaderboardForFriendSuggestion()
	{
		GetLeaderboardAroundPlayerRequest request = new GetLeaderboardAroundPlayerRequest
		{
			PlayFabId = PlayFabId,
			MaxResultsCount = new int?(100),
			StatisticName = "Highest_Survival_Phase"
		};
		PlayFabClientAPI.GetLeaderboardAroundPlayer(request, delegate(GetLeaderboardAroundPlayerResult result)
		{
			// A new dictionary replaces the old one on each success, and indexer assignment
			// tolerates a repeated id.
			this.nearDailyLeaderboardForFriendSuggestion = new Dictionary<string, string>();
			foreach (PlayerLeaderboardEntry playerLeaderboardEntry in result.Leaderboard)
			{
				if (!playerLeaderboardEntry.PlayFabId.Equals(PlayFabId))
				{
					// A null friendList excludes no one, so every other entry becomes a
					// suggestion.
					if (this.friendList == null || this.friendList.FindIndex((FriendInfo x) => x.FriendPlayFabId.Equals(playerLeaderboardEntry.PlayFabId)) < 0)
					{
						// Entries with an empty display name get the localized default nickname.
						if (string.IsNullOrEmpty(playerLeaderboardEntry.DisplayName))
						{
							this.nearDailyLeaderboardForFriendSuggestion[playerLeaderboardEntry.PlayFabId] = Singleton<TextDatabase>.Instance.uielementData.defaultnickname;
						}
						else
						{
							this.nearDailyLeaderboardForFriendSuggestion[playerLeaderboardEntry.PlayFabId] = playerLeaderboardEntry.DisplayName;
						}
					}
				}
			}
		}, delegate(PlayFabError error)
		{
		}, null, null);
	}
}
