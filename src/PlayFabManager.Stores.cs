/*
 * Wraps the PlayFab client calls for sign-out, account deletion, store fetching, purchasing, hero
 * redemption, container opening and item granting. Each request runs asynchronously, and its
 * success callback mirrors the server outcome into the local Player, for example currency, items
 * and heroes. Results then go out through the onReceivedStoreData and onPurchaseItem events,
 * through caller callbacks, or as entries on the reward panel. Purchases that yield a hero chain
 * into a cloud-script redemption for duplicates. Reward display is deferred through coroutines
 * that wait until the panel exists and no other overlay is showing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

public partial class PlayFabManager : Singleton<PlayFabManager>
{
	/// <summary>
	/// Does nothing but log when no player is logged in. Otherwise it renames the title display
	/// name to the player's saved ID and only then asks the server to delete the user. The
	/// deleteUser cloud script is sent only from the rename's success callback, so a failed rename
	/// skips the deletion entirely.
	/// </summary>
	public void DeleteUser(){
        if (!isLoggedIn)
        {
            // No player login, return.
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH))
            {
                Debug.LogError("Error: Failed to reset server data. This player is not logged in.");
            }

            return;
        }

        UpdateUserTitleDisplayNameRequest request = new UpdateUserTitleDisplayNameRequest()
        {
            DisplayName = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID.ToString()
        };

		// Only exceptions thrown while issuing the request are caught here; failures reported by
		// the server arrive in the error lambda.
		try{
			PlayFabClientAPI.UpdateUserTitleDisplayName (request, updateDisplayNameResult => {

				ExecuteCloudScriptRequest req = new PlayFab.ClientModels.ExecuteCloudScriptRequest()
				{
					FunctionName = "deleteUser",
					FunctionParameter = new {},
					GeneratePlayStreamEvent = true, // Generate an event automatically and send to PlayStream
				};

				// This runs inside the rename callback, so it needs its own try block; the outer
				// one has already returned by the time the callback runs.
				try{
					
					PlayFabClientAPI.ExecuteCloudScript (req, result => { 
						}, error => { 
						});
					
				} catch(System.Exception e) {
					ExceptionHandler (e);
				}
				
			}, error => {
				});
		} catch(System.Exception e) {
			ExceptionHandler (e);
		}
	}

	/// <summary>
	/// Resets the social-auth retry counter and the login and session flags, drops the cached
	/// combined player info and clears PlayFab's stored credentials, so the next login starts from
	/// a clean state.
	/// </summary>
	public void SignOut () {
		tryAuthenticateSocialTimes = 0;
		isLoggedIn = false;
        isSessionVerified = false;
		combinedPlayerInfo = null;
		PlayFabClientAPI.ForgetAllCredentials ();
	}

	// store

	public void retrieveAllStores(){
		// Sends four independent store requests without the loading panel; each reports through
		// onReceivedStoreData when its own response arrives, so completion order is not fixed.
		getLimitedStore ();
		getGemStore ();
		getGoldStore ();
		getPotionStore ();
	}

	/// <summary>
	/// Each of these getters passes false, so store refreshes started through them never show the
	/// loading panel.
	/// </summary>
	public void getLimitedStore(){
		getStore (CatalogName, LimitedStoreName, false);
	}

	public void getGemStore () {
		getStore (CatalogName, GemStoreName, false);
	}

	public void getGoldStore () {
		getStore (CatalogName, GoldStoreName, false);
	}

	public void getMiscStore(){
		getStore (CatalogName, MiscellaneousStoreName, false);
	}

	public void getPotionStore(){
		getStore (CatalogName, PotionStoreName, false);
	}

	public void getQuickBuyStore(){
		getStore (CatalogName, QuickBuyStoreName, false);
	}

	public void getBundleStore(){
		getStore (CatalogName, BundleStoreName, false);
	}

	public void getGachaStore(){
		getStore (CatalogName, GachaStoreName, false);
	}

	/// <summary>
	/// Fetches one store from the given catalog version, reshapes the limited store, caches the
	/// result and raises onReceivedStoreData. On failure it raises no event; it shows a localized
	/// error, and for the miscellaneous and bundle stores it schedules another fetch.
	/// </summary>
	public void getStore(string catalogVersion, string storeName, bool _displayLoadingPanel = true) {

		// An already visible loading page suppresses this call's own panel, so it neither shows a
		// second one nor hides the page that someone else opened.
		if (UIGlobalCanvas.Instance.loadingPage.isLoading)
		{
			_displayLoadingPanel = false;
		}

		GetStoreItemsRequest request = new GetStoreItemsRequest ();
		request.CatalogVersion = catalogVersion;
		request.StoreId = storeName;

        try {
			if (_displayLoadingPanel) {
				displayLoadingPanel (true);
			}
									
			PlayFabClientAPI.GetStoreItems (request, result => {

				// The match is against the literal id "LimitedStore". An item priced in both gold
				// and gems is split into two entries: the original keeps only its non-gold prices,
				// and a copy priced only in gold is appended to the list.
				if(storeName.Equals("LimitedStore")){

					// The loop walks backwards from the original last index, so the copies
					// appended at the end are never visited again. For example, with 3 items where
					// item 1 has both prices, the list ends as 4 entries, with item 1 gem-only and
					// item 3 its gold-only copy.
					for (int i = (result.Store.Count - 1); i >= 0; i--) {
						StoreItem checkItem = result.Store [i];

						// Items carrying only one of the two currencies are left untouched.
						if (checkItem.VirtualCurrencyPrices.ContainsKey (goldCode) && checkItem.VirtualCurrencyPrices.ContainsKey (gemCode)) {

							// The copy carries over only ItemId, CustomData and DisplayPosition
							// and gets a fresh price map, so the server's other fields on the copy
							// stay at their defaults.
							StoreItem newItem = new StoreItem ();
							newItem.ItemId = checkItem.ItemId;
							newItem.CustomData = checkItem.CustomData;
							newItem.DisplayPosition = checkItem.DisplayPosition;
							newItem.VirtualCurrencyPrices = new Dictionary<string, uint> ();
							foreach (KeyValuePair<string, uint> price in checkItem.VirtualCurrencyPrices) {
								if (price.Key.Equals (goldCode)) {
									newItem.VirtualCurrencyPrices.Add (PlayFabManager.goldCode, price.Value);
								}
							}

							if (checkItem.VirtualCurrencyPrices.ContainsKey (goldCode)) {
								checkItem.VirtualCurrencyPrices.Remove (PlayFabManager.goldCode);
							}

							result.Store.Add (newItem);
						}
					}
				}
					
				if (_displayLoadingPanel) {
					hideLoadingPanel ();
				}
					
				var res = new ReceiveStoreDataResult () {
					itemList = result.Store,
					catalogID = catalogVersion,
					storeID =  storeName,
					success = true
				};

				// The cache is filled before listeners are notified, so a handler that reads the
				// cache sees the new data.
				setStoreCache (storeName, res);

				if (onReceivedStoreData != null) {
					onReceivedStoreData (res);
				}

				// Only the miscellaneous store also feeds its items into miscItemData.
				if(storeName == MiscellaneousStoreName)
				{
					miscItemData.setItems (result.Store);
				}

			}, error => {
				var res = new ReceiveStoreDataResult () {
					itemList = null,
					catalogID = catalogVersion,
					storeID = storeName,
					success = false
				};

				// Show log
				string ErrorMessage = string.Format ("Failed to get target store from server. Error: {0}", error.ErrorMessage);
				UIGlobalCanvas.Instance.ShowLog<PlayFabManager>(string.Format ("{0}\n{1}", Singleton<TextDatabase>.Instance.uielementData.error_getStore, error.Error), this);

                if (_displayLoadingPanel) {
                    hideLoadingPanel ();
                }

				// Only these two stores retry, after authenciateSocialTime, asking for the loading
				// panel. Every failed retry schedules another, so the loop lasts until a fetch
				// succeeds.
				if (storeName == MiscellaneousStoreName || storeName == BundleStoreName) {
					StartCoroutine(DelayedAction (authenciateSocialTime, () => {
						getStore(catalogVersion, storeName, true);
					}));
				}
			});
		} catch(System.Exception e) {
			ExceptionHandler (e);
		}
	}

	/// <summary>
	/// Buys one item for a virtual currency at the expected price. On success it adjusts local
	/// currency and items, fills the reward panel and raises onPurchaseItem. Every failure path,
	/// server error or thrown exception, raises onPurchaseItem with success false and no item list.
	/// </summary>
	public void purchaseItem(string itemId, string virtualCurrency, int expectedPrice, string catalogVersion = null,string storeID = null){

		string itemBundleId = string.Empty;
		bool getHeroItem = false;

		CatalogItem catalogItem = getCatalogItem (itemId);

		// Only catalog items tagged as item bundles with at least one bundled item get their id
		// remembered. It is used for the second onPurchaseItem notification below.
		if (catalogItem != null && catalogItem.Bundle != null && catalogItem.Tags.Contains(itemTag_itemBundle) && catalogItem.Bundle.BundledItems.Count > 0) {
			itemBundleId = itemId;
		}

		PurchaseItemRequest request = new PurchaseItemRequest () {
			ItemId = itemId,
			VirtualCurrency = virtualCurrency,
			Price = expectedPrice,
			CatalogVersion = catalogVersion,
			StoreId = storeID
		};

		try {
			displayLoadingPanel (true);

			// The loading panel shown just above is hidden in both the success and the error
			// callbacks.
			PlayFabClientAPI.PurchaseItem (
				request,
				result => {

					// manually take away the currency
					subtractLocalCurrency (virtualCurrency, expectedPrice);
					// add reward panel messege in this result
					bool itemIsBundle = false;
					// Whether the purchased item is a bundle decides how every granted instance
					// below is handled: it is treated as a single item, or as part of a bundle.
					CatalogItem reqCatalogItem = getCatalogItem (itemId);

					if (reqCatalogItem.Bundle != null) {
						itemIsBundle = true;
					}

					for (int i = 0; i < result.Items.Count; i++) {
						var item = result.Items [i];
						var scitem = getCatalogItem (item.ItemId);

						// A single purchase adds a reward-panel entry only for a pool item that is
						// not a bundle. A hero goes through GetHeroItem instead. Items tagged
						// not-in-inventory are neither stored locally nor shown.
						if (!itemIsBundle) {   //Purchase single item

							var reqItem = Singleton<ItemPool>.Instance.items.Find (it => it.ItemId.Equals (item.ItemId));

							if (reqItem != null && scitem.Bundle == null) { 
								if (reqItem is HeroItem) {
									GetHeroItem ((HeroItem)reqItem);
									getHeroItem = true;
								} else if (!reqItem.Tags.Contains (itemTag_NotInventory) && scitem.Bundle == null) {
									Singleton<GlobalGameController>.Instance.CurrentPlayer.UpdateLocalItem (item);

									SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName (
										reqItem.GetIconSprite (),
										Singleton<TextDatabase>.Instance.uielementDict [item.ItemId + "_n"]
									));
								}
							}
						} else {    //Purchase item bundle
							// In a bundle purchase only granted instances that are themselves
							// bundles are processed; their contents are read from the catalog
							// definition, not from the result list.
							if (scitem.Bundle != null) {
								// A currency-only bundle credits each bundled currency locally and
								// adds one reward-panel entry per currency with its amount. For
								// example, a bundle of 500 gold adds 500 to the local gold and
								// shows a 500-gold reward.
								if (scitem.Tags.Contains(itemTag_onlyOneVc)) {
									foreach (KeyValuePair<string, uint> bundledVC in scitem.Bundle.BundledVirtualCurrencies) {
										addLocalCurrency (bundledVC.Key, (int)bundledVC.Value);

										SingleInstance<UI_RewardPanel>.Instance.addList(new Reward (cCodeToCurrency (bundledVC.Key), (int)bundledVC.Value), (int)bundledVC.Value);
									}

								} else if (scitem.Tags.Contains (itemTag_itemBundle) && scitem.Bundle.BundledItems.Count > 0) {

                                    if ((SingleInstance<UI_RewardPanel>.Instance != null))
                                    {
                                        foreach (string bundledItem in scitem.Bundle.BundledItems)
                                        {
                                            var reqItem = Singleton<ItemPool>.Instance.items.Find(itm => itm.ItemId == bundledItem);
                                            // Bundled items whose id contains "random" are added
                                            // with an amount of 1 and the extra flag set true; all
                                            // other bundled items use the default constructor.
                                            if (reqItem.ItemId.Contains("random"))
                                            {
                                                SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(
                                                    reqItem.GetIconSprite(),
                                                    Singleton<TextDatabase>.Instance.uielementDict[reqItem.ItemId + "_n"],
													1, true
                                                ));
                                            }
                                            else 
                                            {
                                                SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(
                                                    reqItem.GetIconSprite(),
                                                    Singleton<TextDatabase>.Instance.uielementDict[reqItem.ItemId + "_n"]
                                                ));
                                            }
                                        }
                                    }
                                    // The inventory is re-fetched after each item bundle processed
                                    // here, since local items were not updated one by one in this
                                    // branch.
                                    getCurrentUserInventory(null);
								}
							}
						}
					}

					// The balance is refreshed from the server after the local subtraction, so the
					// server value ends up as the final one.
					getVirtualCurrency (true);

					// After any hero purchase the server is asked to convert duplicate heroes,
					// with the reward shown.
					if (getHeroItem) {
						CosumeDuplicatedHero (true);
					}

					if (onPurchaseItem != null) {
						var res = new PurchaseItemResult () 
						{
							itemList = result.Items,
							success = true
						};
						onPurchaseItem (res);

						// For an item-bundle purchase, listeners are notified a second time with a
						// single synthetic ItemInstance carrying only the bundle's own id, so that
						// they can react to the bundle as a whole.
						if (!string.IsNullOrEmpty (itemBundleId)) {
							res = new PurchaseItemResult () 
							{
								itemList = new List<ItemInstance> () {
									new ItemInstance () {
										ItemId = itemBundleId
									}
								},
								success = true
							};
							onPurchaseItem (res);
						}
					}

					hideLoadingPanel ();
				},
				error => {
					string ErrorMessage = string.Format ("Failed to purchase item {0}. Error: {1}", itemId, error.ErrorMessage);
					UIGlobalCanvas.Instance.ShowLog<PlayFabManager>(string.Format ("{0}\n{1}", Singleton<TextDatabase>.Instance.uielementData.error_purchase, error.Error), this);
                    hideLoadingPanel ();

                    if (onPurchaseItem != null)
                    {
                        var res = new PurchaseItemResult()
                        {
                            success = false
                        };
                        onPurchaseItem(res);
                    }
				}
			);

		} catch(System.Exception e) {
			ExceptionHandler (e);

			// Due to exception, inform main ui that task is complete
			if (onPurchaseItem != null) {
				var res = new PurchaseItemResult () 
				{
					success = false
				};
				onPurchaseItem (res);
			}
		}
	}	

	/// <summary>
	/// Puts a hero on the reward panel. An unowned hero is first added to the player with the
	/// current player's saved ID as owner; an owned one is only looked up. Either way it is shown
	/// if the panel exists.
	/// </summary>
	public void GetHeroItem (HeroItem heroItem)
	{
		if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.ContainsHero (heroItem.heroID)) {
			var heroMetaData = new HeroMetaData ();
			heroMetaData.id = heroItem.heroID;
			heroMetaData.ownerId = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID;
			Hero newHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.AddHero (heroMetaData);
			if (newHero != null) {
				// Get string id
				string key = CustomMethods.KeepAlphabeticalAndTransToLower (newHero.Name);

				// The key is replaced with its localized text. On a miss, TryGetValue sets the out
				// parameter to its default, so the label passed on becomes null.
				Singleton<TextDatabase>.Instance.uielementDict.TryGetValue (key, out key);

				if (SingleInstance<UI_RewardPanel>.Instance != null) {
					SingleInstance<UI_RewardPanel>.Instance.addList (new UI_RewardPanel.IconName (newHero.DialogIcon, key));
				}
			}
		}
		else {
			var newHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero (heroItem.heroID);
			if (newHero != null) {
				// Get string id
				string key = CustomMethods.KeepAlphabeticalAndTransToLower (newHero.Name);

				Singleton<TextDatabase>.Instance.uielementDict.TryGetValue (key, out key);

				if (SingleInstance<UI_RewardPanel>.Instance != null) {
					SingleInstance<UI_RewardPanel>.Instance.addList (new UI_RewardPanel.IconName (newHero.DialogIcon, key));
				}
			}
		}
	}	
	/// <summary>
	/// Runs the RedeemDuplicatedHero cloud script, which returns a JSON object. With code "0" and a
	/// positive balance, it sets the local gem bank to that balance, an absolute value that is not
	/// added. When showReward is true and the reward is positive, a deferred reward popup is
	/// queued. No error callback is given, so server failures are silent.
	/// </summary>
	public void CosumeDuplicatedHero(bool showReward) {
		var req = new PlayFab.ClientModels.ExecuteCloudScriptRequest
		{
			FunctionName = "RedeemDuplicatedHero",
			GeneratePlayStreamEvent = true
		};

		PlayFabClientAPI.ExecuteCloudScript(req, result =>
		{
            try {
                // Any cast or parse exception, for example a result that is not a JsonObject, is
                // caught by the bare catch below and only logged.
                JsonObject jobj = (JsonObject)result.FunctionResult;
                object code = null;
                string codeCode = string.Empty;

                if (jobj.TryGetValue("code", out code)) {
                    codeCode = code.ToString();
                    if (codeCode == "0") {
                        object balance;
                        int newBalance = 0;
                        object reward;
                        int newReward = 0;
                        if (jobj.TryGetValue("balance", out balance)) {
                            if (int.TryParse(balance.ToString(), out newBalance)) {
                                if (newBalance > 0) {
                                    Singleton<GlobalGameController>.Instance.CurrentPlayer.setBank(ItemType.gems, newBalance);

                                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.MEDIUM))
                                    {
                                        Debug.Log("<color=red>[PlayfabManager]</color>Redeemed some hero, current GEM: " + newBalance);
                                    }

                                    if (showReward && jobj.TryGetValue("reward", out reward)) {
                                        if (int.TryParse(reward.ToString(), out newReward)) {
                                            if (newReward > 0) {
                                                StartCoroutine (DelayShowRewardAfterCosumeDuplicatedHero (new Reward (ItemType.gems, newReward)));
                                            }
                                        }
                                    }
                                }                   
                            }
                        }
                    }
                }
            }
            catch {
                Debug.LogError("Failed to handle the result of CosumeDuplicatedHero");
            }
		},null, null);
	}

    /// <summary>
    /// Coroutine that waits for the game controller and the item pool to initialize. It then
    /// unlocks the first owned item whose id contains "container" (case-insensitive) with a
    /// positive amount and a known pool entry. Its rewards are shown through DelayShowRewardList.
    /// </summary>
    public IEnumerator OpenRemainingContainer()
    {
        yield return new WaitUntil(() => {
            return GlobalGameController.initialized && Singleton<ItemPool>.Instance.initialized;
        });

        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        // The count is read once before the loop; nothing is removed from the list synchronously
        // here, since the unlock completes later.
        int itemAmount = player.items.Count;
        for (int i = 0; i < itemAmount; i++)
        {
            var imd = player.items[i];
            if (CustomMethods.ContainsString(imd.id, "container", System.StringComparison.OrdinalIgnoreCase) && imd.amount > 0) 
            {
                var containerItem = Singleton<ItemPool>.Instance.items.Find(itm => itm.ItemId == imd.id);
                if (containerItem != null)
                {
                    // Open
                    List<Reward> openContainerRewardList = new List<Reward>(2);
                    List<ItemMetaData> unmodifiedItemMetaList = new List<ItemMetaData>(2);

                    var request = new UnlockContainerItemRequest()
                    {
                        ContainerItemId = imd.id
                    };

                    // On success the container is consumed locally by adding an amount of -1 to
                    // its entry before the granted items are processed.
                    PlayFabClientAPI.UnlockContainerItem(request, result => {
                        // Remove container from player data
                        player.AddLocalItem(new ItemMetaData(imd.id, imd.instanceId, -1));

                        // container or seal get items
                        if (result.GrantedItems != null)
                        {
                            for (int j = 0; j < result.GrantedItems.Count; j++)
                            {
                                var item = result.GrantedItems[j];
                                // insert reward
                                if (item != null && item.RemainingUses.GetValueOrDefault() > 0)
                                {
                                    Reward reward = Singleton<ItemPool>.Instance.ItemIdToReward(item.ItemId);

                                    // The pre-unlock amount is recorded once per item id, before
                                    // UpdateLocalItem changes it, so repeated entries for the same
                                    // id are still measured against the original amount.
                                    int unmodifiedItemMetaListIndex = unmodifiedItemMetaList.FindIndex(_imd => _imd.id == item.ItemId);
                                    if (unmodifiedItemMetaListIndex < 0)
                                    {
                                        unmodifiedItemMetaList.Add(new ItemMetaData(item.ItemId, item.ItemInstanceId, player.GetItemAmountByItemId(item.ItemId)));
                                        unmodifiedItemMetaListIndex = unmodifiedItemMetaList.Count - 1;
                                    }

                                    // Update amount. PlayFab does not return the amount of the item. So we manually calculate.
                                    reward.amount = item.RemainingUses.GetValueOrDefault() - unmodifiedItemMetaList[unmodifiedItemMetaListIndex].amount;

                                    player.UpdateLocalItem(item);

                                    openContainerRewardList.Add(reward);
                                }
                            }
                        }

                        Debug.LogFormat("<color=green>[Container]</color>Open the container item {0} successfully with {1} items.", imd.id, openContainerRewardList.Count);

                        // The container's description becomes the extra text of the reward panel.
                        StartCoroutine(DelayShowRewardList(openContainerRewardList, containerItem.GetDescription));
                    }, error => {
                        Debug.LogErrorFormat("Failed to unlock container item {0}. Error: {1}.", imd.id, error.ErrorMessage);
                    });

                    // only consume first container in the list
                    break;
                }
            }
        }
    }

	/// <summary>
	/// Coroutine that polls once per second until the reward panel exists, then waits while the
	/// login reward panel, the reward panel itself, the interlude or the ticket delivery panel is
	/// visible. It then shows the gem reward, with the redeem text formatted with the amount.
	/// </summary>
	IEnumerator DelayShowRewardAfterCosumeDuplicatedHero(Reward reward) {
		while (SingleInstance<UI_RewardPanel>.Instance == null) {
			yield return new WaitForSeconds (1f);
		}

		UI_RewardPanel rewardPanel = SingleInstance<UI_RewardPanel>.Instance;
        yield return new WaitWhile(() => {
            return SingleInstance<UI_CanvasOverlay>.Instance.LoginRewardPanel.foreground.activeInHierarchy ||
                SingleInstance<UI_RewardPanel>.Instance.foreground.activeInHierarchy ||
                Singleton<UIGlobalCanvas>.Instance.uiInterlude.isActiveAndEnabled ||
                SingleInstance<UI_CanvasOverlay>.Instance.TicketDeliveryPanel.foreground.activeInHierarchy;
        });

        yield return new WaitUntil(() => {
            return rewardPanel != null || !rewardPanel.foreground.activeSelf;
        });

		if (rewardPanel != null) {
			rewardPanel.addList(reward);
            rewardPanel.setExtraText(string.Format(Singleton<TextDatabase>.Instance.uielementData.redeemDuplicatedHero, reward.amount));
            rewardPanel.showPanel();
		}

		yield break;
	}

	/// <summary>
	/// Same waiting sequence as the duplicate-hero popup, but it shows a whole reward list with
	/// caller-supplied extra text; the container opening flow uses it.
	/// </summary>
	public IEnumerator DelayShowRewardList(List<Reward> rewardList, string extraText) {
		while (SingleInstance<UI_RewardPanel>.Instance == null) {
			yield return new WaitForSeconds (1f);
		}

		UI_RewardPanel rewardPanel = SingleInstance<UI_RewardPanel>.Instance;
        yield return new WaitWhile(() => {
            return SingleInstance<UI_CanvasOverlay>.Instance.LoginRewardPanel.foreground.activeInHierarchy ||
                SingleInstance<UI_RewardPanel>.Instance.foreground.activeInHierarchy ||
                Singleton<UIGlobalCanvas>.Instance.uiInterlude.isActiveAndEnabled ||
                SingleInstance<UI_CanvasOverlay>.Instance.TicketDeliveryPanel.foreground.activeInHierarchy;
        });
        
        yield return new WaitUntil(() => {
            return rewardPanel != null || !rewardPanel.foreground.activeSelf;
        });

		if (rewardPanel != null) {
			rewardPanel.addList(rewardList);
            rewardPanel.setExtraText(extraText);
            rewardPanel.showPanel();
		}

		yield break;
	}

    /// <summary>
    /// Redeems a random-hero item. It picks an unrecruited hero in the star range locally and sends
    /// that choice, with the item instance and a gem compensation, to the RedeemHero cloud script.
    /// The callback reports true for codes "0" and "1" and false for other codes or request errors;
    /// a response without a code entry calls it neither way.
    /// </summary>
    public void CosumeRandomHeroItem(string randomHeroItemInstanceId, int starMin = 2, int starMax = 3, bool showUI = true, System.Action<bool> callback = null) {
        int recruitedHeroID = Singleton<GlobalGameController>.Instance.CurrentPlayer.GetOneUnrecruitedHeroId(starMin, starMax);
        int compensate = 0;
        // An id of 0 means no unrecruited hero is left in the range, so gems are offered instead:
        // 300 when starMax is 2, otherwise 600. For example, the defaults 2 to 3 give 600.
        if (recruitedHeroID == 0)
        {
            // heroes are all recruited.
            if (starMax == 2)
            {
                // 50% compensation
                compensate = 300;
            }
            else
            {
                // 100% compensation
                compensate = 600;
            }
        }

        Debug.LogFormat("Try redeem hero {0}, gem {1}", recruitedHeroID, compensate);

        var req = new PlayFab.ClientModels.ExecuteCloudScriptRequest
        {
            FunctionName = "RedeemHero",
            FunctionParameter = new
            {
                instanceId = randomHeroItemInstanceId,
                heroID = recruitedHeroID,
                gem = compensate
            },
            GeneratePlayStreamEvent = true
        };

        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        PlayFabClientAPI.ExecuteCloudScript(req, result => {
            JsonObject jobj = (JsonObject)result.FunctionResult;
            object code = null;
            string codeCode = string.Empty;

            // The hero id sent back by the server is used, not the one chosen locally, and it is
            // added only if positive and not already owned.
            if (jobj.TryGetValue("code", out code)) {
                object heroID = null;
                codeCode = code.ToString();
                if (codeCode == "0") {
                    // 成功取得英雄
                    int requestId = 0;

                    // 取得英雄
                    if (jobj.TryGetValue("hero", out heroID) &&
                        int.TryParse(heroID.ToString(), out requestId) &&
                        requestId > 0 &&
                        !player.heroInventory.ContainsHero(requestId)
                    ) {
                        // 只處理還沒擁有的英雄，不然會當機 (requestId 為 0 表示英雄都收集完畢了)
                        var heroMetaData = new HeroMetaData(requestId, 1);
                        Hero newHero = player.AddHero(heroMetaData);
                        if (showUI)
                        {
                            if (newHero != null)
                            {
                                // Get string id
                                string key = CustomMethods.KeepAlphabeticalAndTransToLower(newHero.Name);

                                Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(key, out key);

                                SingleInstance<UI_RewardPanel>.Instance.addList(new UI_RewardPanel.IconName(
                                    newHero.DialogIcon,
                                    key
                                , 1, true));
                            }
                        }
                    }

                    if (callback != null)
                    {
                        callback(true);
                    }
                }
                else if (codeCode == "1")
                {
                    // 成功取得寶石補償
                    if (showUI)
                    {
                        // The gem reward shown uses the locally computed compensation, not a value
                        // from the response.
                        SingleInstance<UI_RewardPanel>.Instance.addList(new Reward(ItemType.gems, compensate));
                    }

                    if (callback != null)
                    {
                        callback(true);
                    }
                }
                else {
                    if (callback != null) {
                        callback(false);
                    }
                }
            }            

        },
        error => {
            if (callback != null) {
                callback(false);
            }
        },null, null);
    }

    /// <summary>
    /// Asks the grantItemSafe cloud script to grant amount copies of each id. It parses the
    /// returned JSON array into ItemMetaData, refreshes inventory and currency, and passes a
    /// GrantItemResult to the callback. A null or empty id array only logs, and the callback is
    /// never called.
    /// </summary>
    public void GrantItem(string[] itemIds, int amount = 1, System.Action<GrantItemResult> callback = null) {
        if (itemIds == null || itemIds.Length == 0) {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH)) {
                Debug.LogError("Failed to grant item. The input item is empty.");
            }
            return;
        }

        // The anonymous parameter object is passed through DecorateRequestParameter together with
        // the current local time before being sent.
        object req = new
        {
            itemIds = itemIds,
            amount = amount
        };

        var request = new PlayFab.ClientModels.ExecuteCloudScriptRequest
        {
            FunctionName = "grantItemSafe",
            FunctionParameter = CustomMethods.DecorateRequestParameter(req, System.DateTime.Now),
            GeneratePlayStreamEvent = true
        };

        try {
            PlayFabClientAPI.ExecuteCloudScript(request, result => {
                // The function result must be enumerable; anything else leaves resultList null and
                // takes the logging branch below.
                var resultList = result.FunctionResult as System.Collections.IEnumerable;

                var res = new GrantItemResult()
                {
                    success = true,
                    itemList = new List<ItemMetaData>()
                };

                if (resultList != null) {
                    foreach (var itemObj in resultList)
                    {
                        // itemInstanceObj is converted to a dictionary.
                        try
                        {
                            var itemInstanceObj = ((JsonObject)itemObj);
                            // Fields missing from an entry keep these defaults, an empty id and
                            // instance id and an amount of 0. An entry that is not a JsonObject
                            // throws on the cast and is skipped by the empty catch.
                            ItemMetaData imd = new ItemMetaData(string.Empty, string.Empty, 0);

                            object id;
                            if (itemInstanceObj.TryGetValue("id", out id))
                                imd.id = id.ToString();

                            object instanceID;
                            if (itemInstanceObj.TryGetValue("instanceId", out instanceID))
                                imd.instanceId = instanceID.ToString();

                            object amountObj;
                            // A non-numeric amount makes TryParse write 0 into imd.amount.
                            if (itemInstanceObj.TryGetValue("amount", out amountObj))
                                int.TryParse(amountObj.ToString(), out imd.amount);

                            res.itemList.Add(imd);
                        }
                        catch {
                            // none item obj result?
                        }
                    }

                    // Request for recent user inventory
                    getCurrentUserInventory(null);
                    // The currency refresh passes false, unlike the true used after a purchase.
                    getVirtualCurrency(false);

                    if (callback != null) {
                        callback(res);
                    }
                }
                else {
                    // When the result cannot be enumerated, the callback still receives success
                    // true with an empty item list, and no inventory or currency refresh is
                    // requested.
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH)) {
                        Debug.LogError("Failed to convert grated item result to items array. Error: Failed to parse result to ienumerable.");
                    }

                    if (callback != null) {
                        callback(res);
                    }
                }

            }, error => {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH)) {
                    Debug.Log("Error executing cloud script:");
                    Debug.Log(error.ErrorMessage);
                }

                // On a request error the callback gets success false with a null item list, so
                // handlers must check success before reading items.
                var res = new GrantItemResult() {
                    success = false
                };

                if (callback != null) {
                    callback(res);
                }

            }, null, null);

        } catch (System.Exception e) {
            ExceptionHandler(e);
        }
    }
}
