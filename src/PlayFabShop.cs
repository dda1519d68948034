/*
 * Builds the item buttons for one PlayFab store inside a grid. It works in one of three modes set
 * by inspector flags: quick-buy, limited-slot or full listing. Awake shows a pending placeholder,
 * hides the configured objects and feeds any cached store result into onStoreReceiveCurrencyItems,
 * which is also the entry point for fresh results. That method removes old buttons, restores the
 * grid and instantiates one prefab per chosen item. Each button is filled by setCurrencyButtonItem
 * from the catalog item's tags and custom data, with price, currency icon and sale banner handled
 * by setButtonItem and setSale, and real-money prices may be filled in later by a coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using System;

public class PlayFabShop : MonoBehaviour {
	/// <summary>
	/// Raised with this shop's StoreID once a successful, matching store result has been turned
	/// into buttons. The event is static, so every shop instance shares the same subscribers, and
	/// listeners tell shops apart by the ID passed in.
	/// </summary>
	public delegate void OnStoreLoaded(string storeID);
	public static event OnStoreLoaded onStoreCompletedLoading;

	/// <summary>
	/// quickBuyStore is checked before limitedStore in onStoreReceiveCurrencyItems; with neither
	/// set, every item in the store result gets a button.
	/// </summary>
	public bool quickBuyStore = false;
	public bool limitedStore = false;

	/// <summary>
	/// Potion stores skip all loading in Awake and hide their parent each time they are enabled;
	/// the flag is also copied onto each button.
	/// </summary>
	public bool isPotionStore = false;


	public int limitedAmount = 3; // the limited slot amount

	/// <summary>
	/// Catalog version from the last matching store result, passed to every button through
	/// setHiddenVars.
	/// </summary>
	private string CatalogID;
	public string StoreID;


	public GameObject shopItemPrefab;

	[Header("Pending stuff")]
	public GridLayoutGroup myGLG;
	public GameObject pendingPrefab;
	/// <summary>
	/// Placeholder shown while waiting for store data; created only when none exists and destroyed
	/// when a matching result arrives.
	/// </summary>
	private GameObject pendingReference;
	public GameObject[] itemsToHideWhilePending;
	public string pendingText;
	/// <summary>
	/// Grid alignment saved before switching to UpperCenter for the placeholder, put back once
	/// items are shown.
	/// </summary>
	private TextAnchor myGLGTextAnchor;

	[System.Serializable]
	public class tagImage {
		public string tag;
		public Sprite image;
	}
	

	void Awake () {
		if(isPotionStore) {
			return;
		}
		// Players whose farthest level point is below 5 only see the quick-buy, gold and gem
		// stores; any other store hides its parent and never loads.
		if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId < 5 
			&& !StoreID.Equals("QuickBuyStore")
			&& !StoreID.Equals("GoldStore")
			&& !StoreID.Equals("GemStore")) {
			transform.parent.gameObject.SetActive(false);
			return;
		}
		
		if(pendingReference == null) {
			//if this is the first time instantiated, instantiate loading stuff and show to player.
			//we don't want to keep showing this when activated again because
			//we don't want to cause confusion to the player
			pendingReference = Instantiate(pendingPrefab, transform);
			pendingReference.transform.localScale = Vector3.one;
			UIPendingIconPanel uiPip = pendingReference.GetComponent<UIPendingIconPanel>();
			if(uiPip != null) {
				uiPip.SetText(pendingText);
			}
		}
		
		disableObjects();
		
		// Centre the lone placeholder at the top; the old alignment is kept so
		// onStoreReceiveCurrencyItems can restore it.
		myGLGTextAnchor = myGLG.childAlignment;
		myGLG.childAlignment = TextAnchor.UpperCenter;

		// A cached result fills the shop at once; otherwise the placeholder stays until
		// onStoreReceiveCurrencyItems is called with a result for this StoreID.
		PlayFabManager.ReceiveStoreDataResult result = Singleton<PlayFabManager>.Instance.getStoreCache(StoreID);
		if(result != null) {
			onStoreReceiveCurrencyItems(result);
		}
	}

	void OnEnable () {
		// Awake returns early for potion stores, so this is where they get hidden, on every
		// activation.
		if(isPotionStore) {
			transform.parent.gameObject.SetActive(false);
			return;
		}
	}
	
	void serverTimeRefreshed() {
		// Only limited stores ask the manager for a new limited store when the server time
		// refreshes.
		if(limitedStore) {
			Singleton<PlayFabManager>.Instance.getLimitedStore();
		}
	}

	//CLEAR ALL CHILDREN AND DISPLAY PENDING MODE
	//USED FOR LIMITED STORE
	public void clearChildrenAndDisplayPending() {
		// Only children with a PlayFab_UI_ButtonItem are removed, so the placeholder and other
		// layout children survive.
		foreach(Transform child in transform) {
			if(child.GetComponent<PlayFab_UI_ButtonItem>() != null) {
				Destroy(child.gameObject);
			}
		}
		if(pendingReference == null) {
			//if this is the first time instantiated, instantiate loading stuff and show to player.
			//we don't want to keep showing this when activated again because
			//we don't want to cause confusion to the player
			pendingReference = Instantiate(pendingPrefab, transform);
			pendingReference.transform.localScale = Vector3.one;
			UIPendingIconPanel uiPip = pendingReference.GetComponent<UIPendingIconPanel>();
			if(uiPip != null) {
				uiPip.SetText(pendingText);
			}
		}
		
		disableObjects();
		
		myGLGTextAnchor = myGLG.childAlignment;
		myGLG.childAlignment = TextAnchor.UpperCenter;
	}

	public void onStoreReceiveCurrencyItems(PlayFabManager.ReceiveStoreDataResult result) {
		// Does nothing for failed results or for results whose storeID differs from this shop's
		// StoreID.
		if(result.success == false) {
			return;
		}
		if((StoreID.CompareTo(result.storeID)==0)) {
			// Old buttons are destroyed before new ones are built, so a repeated result replaces
			// the list instead of duplicating it.
			foreach(Transform child in transform) {
				if(child.GetComponent<PlayFab_UI_ButtonItem>() != null) {
					Destroy(child.gameObject);
				}
			}
			if(pendingReference != null) {
				Destroy(pendingReference);
			}
			enableObjects();
			myGLG.childAlignment = myGLGTextAnchor;

			CatalogID = result.catalogID;

			// Quick-buy shows at most two offers sized to the shortfall in the quick-buy panel:
			// the cheapest OnlyOneVC bundle that covers it and, for gold, also the gem bundle that
			// covers that gold pack's gem price.
			if(quickBuyStore) {
				if((SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel != null)) {
					uint tempPrice;
					// Start values larger than any expected bundle amount; each loop keeps the
					// smallest qualifying amount seen.
					int tempClosest = 99999999;
					int tempClosestB = 99999999;
					StoreItem goldTemp = new StoreItem();
					StoreItem gemTemp = new StoreItem();

					if(SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.currentCode == "GC") {
						// Shortfall is the requested amount minus gold already banked. Example:
						// need 300 and hold 180, so goldNeeded is 120; bundles of 100, 500 and
						// 1000 gold leave 500 as goldTemp. A bundle exactly equal to the shortfall
						// does not qualify, because the test is strictly greater.
						int goldNeeded = SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.currentAmount - Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold]; 
						foreach(StoreItem storeItem in result.itemList) {
							if(Singleton<PlayFabManager>.Instance.getCatalogItem(storeItem.ItemId).Bundle != null 
								&& hasTag(storeItem, "OnlyOneVC")
								&& Singleton<PlayFabManager>.Instance.getCatalogItem(storeItem.ItemId).Bundle.BundledVirtualCurrencies.TryGetValue("GC", out tempPrice)) {
								if((int)tempPrice > goldNeeded && (int)tempPrice < tempClosest) {
									goldTemp = storeItem;
									tempClosest = (int)tempPrice;
								}
							}
						}

						uint gemNeeded;
						// gemNeeded becomes the chosen gold pack's gem price, or 0 if it has none,
						// so the next pass picks the smallest gem bundle that pays for that pack.
						goldTemp.VirtualCurrencyPrices.TryGetValue("GM", out gemNeeded);
						foreach(StoreItem storeItem in result.itemList) {
							if(Singleton<PlayFabManager>.Instance.getCatalogItem(storeItem.ItemId).Bundle != null 
							&& hasTag(storeItem, "OnlyOneVC")
							&& Singleton<PlayFabManager>.Instance.getCatalogItem(storeItem.ItemId).Bundle.BundledVirtualCurrencies.TryGetValue("GM", out tempPrice)) {
								if(tempPrice > gemNeeded && (int)tempPrice < tempClosestB) {
									gemTemp = storeItem;
									tempClosestB = (int)tempPrice;
								}
							}
						}
					}
					if(SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.currentCode == "GM") {
						// Same search for gems alone; goldTemp is left unset in this branch.
						int gemNeeded = SingleInstance<UI_CanvasOverlay>.Instance.QuickbuyPanel.currentAmount - Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems];
						foreach(StoreItem storeItem in result.itemList) {
							if(Singleton<PlayFabManager>.Instance.getCatalogItem(storeItem.ItemId).Bundle != null 
								&& hasTag(storeItem, "OnlyOneVC")
								&& Singleton<PlayFabManager>.Instance.getCatalogItem(storeItem.ItemId).Bundle.BundledVirtualCurrencies.TryGetValue("GM", out tempPrice)) {
								if((int)tempPrice > gemNeeded && (int)tempPrice < tempClosestB) {
									gemTemp = storeItem;
									tempClosestB = (int)tempPrice;
								}
							}
						}
					}
					

					// Buttons follow the store's item order, not the order in which the offers
					// were chosen.
					foreach(StoreItem storeItem in result.itemList) {
						if(storeItem.ItemId == goldTemp.ItemId || storeItem.ItemId == gemTemp.ItemId) {
							GameObject tmp= Instantiate(shopItemPrefab) as GameObject;
							setCurrencyButtonItem(tmp.GetComponent<PlayFab_UI_ButtonItem>(), storeItem);
							tmp.transform.SetParent(transform);
							tmp.transform.localScale = Vector3.one;
						}
					}
				}
			}
			else if(!limitedStore) {
				for( int i = 0; i < result.itemList.Count; i++) {
					GameObject tmp= Instantiate(shopItemPrefab) as GameObject;
					setCurrencyButtonItem(tmp.GetComponent<PlayFab_UI_ButtonItem>(), result.itemList[i]);
					tmp.transform.SetParent(transform);
					tmp.transform.localScale = Vector3.one;
				}
			}
			else {
				// The manager's shared list is appended to and not cleared here, so entries it
				// already holds count toward limitedAmount and are shown again.
				List<StoreItem> items = Singleton<PlayFabManager>.Instance.currentLimitedItemsToDisplay;
				//load the items again
				foreach(LimitedStoreItemMeta limitedItem in Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.itemsData.limitedSlotItems) {
					for( int i = 0; i < result.itemList.Count; i++) {
						// Each saved slot takes the first store item with the same id that is
						// priced in the slot's currency; break stops further matches for that
						// slot, and nothing is added once limitedAmount items are held.
						if(result.itemList[i].ItemId == limitedItem.itemId && result.itemList[i].VirtualCurrencyPrices.ContainsKey(limitedItem.currencyType) && items.Count < limitedAmount) {
							items.Add(result.itemList[i]);
							break;
						}
					}
				}
				for(int i = 0; i < items.Count; i++) {
					GameObject tmp = Instantiate(shopItemPrefab) as GameObject;
					setCurrencyButtonItem(tmp.GetComponent<PlayFab_UI_ButtonItem>(), items[i]);
					tmp.transform.SetParent(transform);
					tmp.transform.localScale = Vector3.one;
				}
				// An empty list asks the manager to regenerate the limited store and puts the shop
				// back into pending mode, using the same steps as clearChildrenAndDisplayPending
				// without the button teardown.
				if(items.Count <= 0) {
					Singleton<PlayFabManager>.Instance.refreshLimitedStore(true);
					if(pendingReference == null) {
						//if this is the first time instantiated, instantiate loading stuff and show to player.
						//we don't want to keep showing this when activated again because
						//we don't want to cause confusion to the player
						pendingReference = Instantiate(pendingPrefab, transform);
						pendingReference.transform.localScale = Vector3.one;
						UIPendingIconPanel uiPip = pendingReference.GetComponent<UIPendingIconPanel>();
						if(uiPip != null) {
							uiPip.SetText(pendingText);
						}
					}
					
					disableObjects();
					
					myGLGTextAnchor = myGLG.childAlignment;
					myGLG.childAlignment = TextAnchor.UpperCenter;

					if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH)) {
						Debug.Log("NO ITEMS FOUND TO DISPLAY IN LIMITED STORE, REQUESTING ITEMS...");
					}
				}
			}

			// Real-money buttons register products with the Purchaser, so it is reinitialised
			// after building when it reports it needs to; the outcome is ignored.
			if(Singleton<Purchaser>.Instance.NeedReinitialize) {
				Singleton<Purchaser>.Instance.InitPurchaser(delegate (bool success) {
					
				});
			}
			
			if(onStoreCompletedLoading != null) {
				onStoreCompletedLoading(StoreID);
			}
		}
	}

	//determine if the data in PlayFab Catalog and the game itself can match
	public static bool isValidItem(StoreItem item) {
		// Checks run in order and the first decisive one wins: a missing item or catalog entry
		// fails, the rescue-clown flag admits only its listed ids, xp_pk_xl is decided by map
		// progress alone, and hero or soulstone items then need a hero available in the pool.
		if(item == null) {
			if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH)) {
				Debug.LogError("The item in shop is null");
			}
			return false;
		}
		CatalogItem cItem = Singleton<PlayFabManager>.Instance.getCatalogItem(item.ItemId);
		if(cItem == null) {
			if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH)) {
				Debug.LogErrorFormat("The catalog item in shop of item {0} is null.", item.ItemId);
			}
			return false;
		}

		// While this save flag is set, only these six ids pass; every other item fails regardless
		// of its tags.
		if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.fakeLimitedItemSequenceAfterRescueClown) {
			if(item.ItemId == "xp_pk_m" || item.ItemId == "hero_alien" 
			|| item.ItemId.Equals("soulstone_clown")
			|| item.ItemId.Equals("soulstone_icebear")
			|| item.ItemId == "xp_pk_s"
			|| item.ItemId.Equals("pu_stone_tail_01")) {
				return true;
			}
			return false;
		}
		else {
			//XL always requires one's farthest map to be at least 30
			if(item.ItemId == "xp_pk_xl") {
				// Returning here means XL packs never reach the hero and soulstone tag checks.
				if(Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 30) {
					return true;
				}
				return false;
			}
		}

		//this is a hero skin
		if(cItem.Tags.Contains("Hero")) {
			// Hero items carry the hero id in custom data; int.Parse throws if it is missing, and
			// the item fails when the pool lacks that hero or the player already owns it.
			Dictionary<string, string> deserializedCustomData = PlayFabManager.deserializeString(cItem.CustomData);

			string idStr;
			deserializedCustomData.TryGetValue("id", out idStr);
			int id = int.Parse(idStr);
			if(!Singleton<HeroPool>.Instance.HasAvailableHero(id)) {
				return false;
			}
			if(Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.ContainsHero(id)) {
				return false;
			}
			
		}

		if(cItem.Tags.Contains("soulstone")) {
			Dictionary<string, string> deserializedCustomData = PlayFabManager.deserializeString(cItem.CustomData);

			string idStr;
			int id = 0;
			// Unlike hero items, a missing or non-numeric heroID lets a soulstone pass; only a
			// parsed id with no available hero fails it.
			if(deserializedCustomData.TryGetValue("heroID", out idStr) && int.TryParse(idStr, out id) && !Singleton<HeroPool>.Instance.HasAvailableHero(id)) {
				return false;
			}
			
		}

		return true;
	}

	private void onReceivedCurrency(Dictionary<string, int> data) {
		
	}

	//this function retrieves the specified amount in code (ex. GM)
	public uint getCodePrice(StoreItem item, string code) {
		uint price;
		// TryGetValue leaves price at 0 when the code is absent, so callers read 0 as not priced
		// in that currency.
		item.VirtualCurrencyPrices.TryGetValue(code, out price);
		return price;
	}

	public uint getCodePrice(CatalogItem item, string code) {
		uint price;
		item.VirtualCurrencyPrices.TryGetValue(code, out price);
		return price;
	}

	private void setPowerupItem() {
		
	}

	private void setCurrencyButtonItem(PlayFab_UI_ButtonItem buttonItem, StoreItem item) {
		buttonItem.isLimited = false;
		buttonItem.isPotionShopItem = isPotionStore;
		if(limitedStore) {
			buttonItem.isLimited = true;
		}
		buttonItem.itemPriceImage.color = new Color(255, 255, 255, 1);
		ZombieRollerz.Item itemInfo = Singleton<PlayFabManager>.Instance.FindItemFromStoreItem(item);
		// With no matching game item the button is left with only its flags and price tint set.
		if(itemInfo == null)
			return;
		//set sprite, mostly for potions
		buttonItem.itemImage.sprite = itemInfo.GetIconSprite();
		
		// All three currencies are checked and each match overwrites the previous one, so an item
		// priced in several shows RM over GC over GM.
		if(getCodePrice(item, "GM") != 0) { //is gems
			setButtonItem(buttonItem, item, "GM");
		}
		if(getCodePrice(item, "GC") != 0) { //is gold
			setButtonItem(buttonItem, item, "GC");
		}
		if(getCodePrice(item, "RM") != 0) { //is real currency
			setButtonItem(buttonItem, item, "RM");
			// Real-money prices hide the currency icon and register the id as a consumable product
			// with the Purchaser.
			buttonItem.itemPriceImage.color = new Color(0,0,0,0);
			Singleton<Purchaser>.Instance.addProduct(item.ItemId, ProductType.Consumable);
		}
		
		
		uint value;
		
		CatalogItem cItem = Singleton<PlayFabManager>.Instance.getCatalogItem(item.ItemId);

		// OnlyOneVC bundles show their bundled currency amount, with a later match overwriting an
		// earlier one; ItemBundle entries show how many items they contain, with xp_pk ids flagged
		// as potion items; anything else passes -1.
		if(cItem != null && cItem.Tags.Contains("OnlyOneVC")) {
			if(cItem.Bundle.BundledVirtualCurrencies.TryGetValue("GM", out value)) {
				buttonItem.setAmount((int)value, true);
			}
			if(cItem.Bundle.BundledVirtualCurrencies.TryGetValue("GC", out value)) {
				buttonItem.setAmount((int)value, true);
			}
			if(cItem.Bundle.BundledVirtualCurrencies.TryGetValue("RM", out value)) {
				buttonItem.setAmount((int)value, true);
			}
		}
		else if(cItem != null && cItem.Tags.Contains("ItemBundle")) {
			if(cItem.ItemId.Contains("xp_pk")) {
				buttonItem.isPotionShopItem = true;
				buttonItem.setAmount(cItem.Bundle.BundledItems.Count, false);
			}
			else {
				buttonItem.setAmount(cItem.Bundle.BundledItems.Count, false);
			}
		}
		else {
			buttonItem.setAmount(-1, false);
		}
		setSale(buttonItem, item);

		
		//set item name
		CatalogItem catalogItem = Singleton<PlayFabManager>.Instance.getCatalogItem(item.ItemId);
		//catalogItem.DisplayName should contain language itself
		if(buttonItem.itemName != null) {
			string nameLocalized;
			// A localized name keyed by ItemId plus "_n" takes priority over the catalog
			// DisplayName.
			if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(item.ItemId + "_n", out nameLocalized)) {
				buttonItem.itemName.text = nameLocalized;
			}
			else {
				buttonItem.itemName.text = catalogItem.DisplayName;
			}
		}
		
		
		//for star, default initalization
		buttonItem.initStarPanel(0);

		// Hero items replace the default 0 stars with their template's star count; int.Parse
		// throws if id is absent from custom data.
		if(catalogItem.Tags.Contains("Hero")) {
			Dictionary<string, string> deserializedCustomData = PlayFabManager.deserializeString(catalogItem.CustomData);
			
			//set the initial star again, now that we got data from custom data
			string tmp;
			deserializedCustomData.TryGetValue("id", out tmp);
			int ID = int.Parse(tmp);
			buttonItem.initStarPanel(Singleton<HeroPool>.Instance.GetHeroTemplate(ID).Star);
		}

		if(catalogItem.Tags.Contains("Powerup")) {
			
			Dictionary<string, string> deserializedCustomData = PlayFabManager.deserializeString(catalogItem.CustomData);

			//set value specific stuff
			string tmp;
			deserializedCustomData.TryGetValue("enumValue", out tmp);
			PowerUp.Genre ID = (PowerUp.Genre)Enum.Parse(typeof(PowerUp.Genre), tmp);
			
			//move image up a bit becaue powerup images are below center
			buttonItem.itemImage.GetComponent<RectTransform>().offsetMin = new Vector2(0, 20);
			buttonItem.itemImage.GetComponent<RectTransform>().offsetMax = new Vector2(0, 20);
		}
		if(catalogItem.Tags.Contains("soulstone")) {
			Dictionary<string, string> deserializedCustomData = PlayFabManager.deserializeString(catalogItem.CustomData);
			//set value specific stuff
			string tmp;
			deserializedCustomData.TryGetValue("heroID", out tmp);
			int ID = int.Parse(tmp);
		}
		if(catalogItem.Tags.Contains("pustone")) {
			Dictionary<string, string> deserializedCustomData = PlayFabManager.deserializeString(catalogItem.CustomData);
			//set value specific stuff
			string tmp;
			deserializedCustomData.TryGetValue("genre", out tmp);
			PowerUp.Genre ID = (PowerUp.Genre)Enum.Parse(typeof(PowerUp.Genre), tmp);
			deserializedCustomData.TryGetValue("tier", out tmp);
			int tier = int.Parse(tmp);
		}
		if(catalogItem.Tags.Contains("xppotion")) {
			Dictionary<string, string> deserializedCustomData = PlayFabManager.deserializeString(catalogItem.CustomData);
			//set value specific stuff
			string tmp;
			deserializedCustomData.TryGetValue("tier", out tmp);
			int tier = int.Parse(tmp);
			deserializedCustomData.TryGetValue("amount", out tmp);
			int amount = int.Parse(tmp);
			// An xppotion amount from custom data overwrites any amount set above.
			buttonItem.setAmount(amount, true);
		}
		buttonItem.checkLimited();
	}
	
	private void setButtonItem(PlayFab_UI_ButtonItem buttonItem, StoreItem item, string code) {
		if(code.Equals("RM")) { //real money currency
			// The localized price string exists only once the purchasing store controller knows
			// the product; until then the button is marked sold out and a coroutine fills in the
			// price.
			if(Purchaser.storeController != null && Purchaser.storeController.products != null && Purchaser.storeController.products.WithID(item.ItemId) != null) {
				//store probably is successfully loaded in async, lets change stuff
				buttonItem.itemPrice.text = Purchaser.storeController.products.WithID(item.ItemId).metadata.localizedPriceString;
			}
			else {
				PlayFab_UI_ButtonItem buttonItemTemp = buttonItem;
				StoreItem itemTemp = item;
				string codeTemp = code;
				
				buttonItem.setSoldOut();
				// The coroutine runs on GlobalGameController, so it keeps waiting even if this
				// shop's object is deactivated.
				Singleton<GlobalGameController>.Instance.StartCoroutine(WaitForStoreController(buttonItemTemp, itemTemp, codeTemp));
			}
		}
		else {
			buttonItem.itemPrice.text = getCodePrice(item, code).ToString();
		}
		buttonItem.itemPrice.color = SingleInstance<UI_Global_PriceColorImage>.Instance.getColorFromCodePrice(code, (int)getCodePrice(item, code));
		buttonItem.itemPriceImage.sprite = SingleInstance<UI_Global_PriceColorImage>.Instance.getImageFromCode(code);
		// Every path, including the pending RM one, stores id, currency, numeric price and this
		// shop's catalog and store ids on the button.
		buttonItem.setHiddenVars(item.ItemId, code, (int)getCodePrice(item, code), CatalogID, StoreID);
	}

	private IEnumerator WaitForStoreController(PlayFab_UI_ButtonItem buttonItem, StoreItem item, string code) {
		// Checked every frame until the product exists, with no timeout.
		yield return new WaitUntil(() => Purchaser.storeController != null && Purchaser.storeController.products != null && Purchaser.storeController.products.WithID(item.ItemId) != null);
		SetPrices(buttonItem, item, code);
	}

	private void SetPrices(PlayFab_UI_ButtonItem buttonItem, StoreItem item, string code) {
		buttonItem.itemPrice.text = Purchaser.storeController.products.WithID(item.ItemId).metadata.localizedPriceString;
	}
	
	/// <summary>
	/// Collects distinct catalog tags across items in first-seen order, leaving out any tag
	/// containing "Sale" (case-sensitive).
	/// </summary>
	private List<string> getTags(List<StoreItem> items) {
		List<string> tags = new List<string>();
		foreach(StoreItem item in items) {
			List<string> currentTags = Singleton<PlayFabManager>.Instance.getCatalogItem(item.ItemId).Tags;
			for(int i = 0; i < currentTags.Count; i++) {
				if(!tags.Contains(currentTags[i]) && !currentTags[i].Contains("Sale")) {
					tags.Add(currentTags[i]);
				}
			}
		}
		return tags;
	}
	private bool hasTag(StoreItem item, string tag) {
		if(Singleton<PlayFabManager>.Instance.getCatalogItem(item.ItemId).Tags.Contains(tag)) {
			return true;
		}
		return false;
	}
	
	private void setSale(PlayFab_UI_ButtonItem buttonItem, StoreItem item) {
		//reset
		buttonItem.itemSpecialBanner.SetActive(false);
		
		CatalogItem cItem = Singleton<PlayFabManager>.Instance.getCatalogItem(item.ItemId);
		for(int i = 0; i < cItem.Tags.Count; i++) {
			//show sale tags
			if(cItem.Tags[i].Length >= 4 && cItem.Tags[i].Substring(0,4).ToUpper().CompareTo("SALE") == 0) {
				string saleText;
				if(Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(CustomMethods.KeepAlphabeticalAndTransToLower(cItem.Tags[i].Substring(4,cItem.Tags[i].Length-4)), out saleText)) {
					//is a valid sale id
					buttonItem.itemSpecialText.text = saleText;
				}
				else {
					//not valid sale id, set normal text
					buttonItem.itemSpecialText.text = cItem.Tags[i].Substring(4,cItem.Tags[i].Length-4);
				}
				
				buttonItem.itemSpecialBanner.SetActive(true);
			}
			// This block sits inside the tag loop, so it runs once per tag, and any custom tag
			// text it finds overwrites the sale text. An item with no catalog tags never reaches
			// it, and the banner is shown even when neither language key is found.
			if(item.CustomData != null) {
				try {
					PlayFab.Json.JsonObject itemCustomData = (PlayFab.Json.JsonObject)item.CustomData;
					object customTag;
					
					//check if there is the current language custom tag
					if(itemCustomData.TryGetValue("customTag" + Singleton<TextDatabase>.Instance.currentLanguage.ToString(), out customTag)) {
						buttonItem.itemSpecialText.text = customTag.ToString();
					}
					//try creating the english version
					else if(itemCustomData.TryGetValue("customTagenUS", out customTag)) {
						buttonItem.itemSpecialText.text = customTag.ToString();
					}
					
					buttonItem.itemSpecialBanner.SetActive(true);
				}
				catch(Exception e) {
					if(DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.PLAYFAB, DebugLogUtility.Degree.HIGH)) {
						Debug.LogError(item.CustomData.ToString() + ". " + e.ToString());
					}
					// Custom data that is not a JsonObject is logged and ends the whole tag loop,
					// so any remaining tags are not checked.
					break;
				}
			}
		}
	}
	/// <summary>
	/// Show or hide the objects listed in itemsToHideWhilePending while the placeholder is up.
	/// </summary>
	private void enableObjects() {
		foreach(GameObject go in itemsToHideWhilePending) {
			go.SetActive(true);
		}
	}
	
	private void disableObjects() {
		foreach(GameObject go in itemsToHideWhilePending) {
			go.SetActive(false);
		}
	}
}
