/*
 * Builds a shop panel of bundle buttons from a PlayFab store listing and keeps it in step with
 * purchases, daily refreshes and hidden bundles. Each load goes through initLoadingStore. It uses
 * the cached store if one exists and calls loadStore, which clears contentList, filters the items
 * by mode and category, creates buttons and registers every item with the Purchaser. Otherwise it
 * shows a pending placeholder. After each load, checkInitialized waits for the bundle components
 * to finish initializing and then calls checkEmptyPanel. That method decides whether to show the
 * no-bundles message or hide parentObject. When loadEverything is false, the panel shows at most
 * one featured bundle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class UI_BundleShop : MonoBehaviour
{
	[Header("Pending stuff")]
	public GameObject pendingPrefab;

	/// <summary>
	/// Placeholder instance shown under contentList while no cached store exists; loadStore
	/// destroys it before building buttons.
	/// </summary>
	private GameObject pendingReference;

	/// <summary>
	/// Key passed to PlayFabManager.getStoreCache, and the value compared against incoming store
	/// results.
	/// </summary>
	public string StoreID;

	public UI_BundleShop.bundleCategory category;

	/// <summary>
	/// When false, loadStore shows only the first qualifying entry of featuredBundleLoadList, and
	/// the panel reloads after each purchase.
	/// </summary>
	public bool loadEverything;

	public GameObject bundlePrefab;

	public Transform contentList;

	public Transform specialTransform;

	public GameObject noBundlesText;

	public GameObject parentObject;

	public bool createNoBundlesObject = true;

	public bool disableParentObjectIfNoBundles;

	public Text dailyBundleTimerText;

	/// <summary>
	/// Set while loadStoreCoroutine waits for ItemPool and Purchaser; store results that arrive
	/// during the wait are dropped instead of queued.
	/// </summary>
	private bool coroutineWaiting;

	/// <summary>
	/// Guards reinitLoadingStore so overlapping calls during its delay do not trigger extra
	/// reloads.
	/// </summary>
	protected bool isReinitializingLoadingStore;

	/// <summary>
	/// Order matters: in featured mode the first unowned match wins. The last entry is also
	/// accepted when already owned or not listed, subject to the Pass tag check.
	/// </summary>
	private static List<string> featuredBundleLoadList = new List<string>
	{
		"com.landetra.pinballquest.bundle_newplayer",
		"com.landetra.pinballquest.bundle_newplayer_2",
		"com.landetra.pinballquest.bundle_gem_600",
		"com.landetra.pinballquest.bundle_gacha_bundle",
		"com.landetra.pinballquest.bundle_hero_blacksmith",
		"com.landetra.pinballquest.bundle_hero_twins",
		"com.landetra.pinballquest.adsremoval"
	};

	private void OnEnable()
	{
		// Loads at once from whatever cache exists, so the panel is filled or shows the
		// placeholder before any event fires.
		this.initLoadingStore();
		if (!this.loadEverything)
		{
			// Only featured mode listens for purchases, because owning a bundle removes it from
			// the featured choice.
			Purchaser.onPurchaserCallback += new Purchaser.OnPurchaserCallback(this.onReceivedPurchaserCallback);
		}
		if (this.category == UI_BundleShop.bundleCategory.daily && this.dailyBundleTimerText != null)
		{
			base.StartCoroutine(this.dailyBundleTimerCoroutine());
		}
		UI_PurchaseableBundle.onPurchaseableBundleHidden += new UI_PurchaseableBundle.OnPurchaseableBundleHidden(this.onBundleHidden);
		if (this.category == UI_BundleShop.bundleCategory.daily)
		{
			// Daily panels rebuild when BundleManager finishes choosing the visible daily bundles.
			BundleManager.onDailyBundlesInitialized = (BundleManager.OnDailyBundlesInitialized)Delegate.Combine(BundleManager.onDailyBundlesInitialized, new BundleManager.OnDailyBundlesInitialized(this.onDailyBundlesInitialized));
		}
	}

	private void OnDisable()
	{
		if (!this.loadEverything)
		{
			// Each unsubscription mirrors the matching condition in OnEnable, so the handler lists
			// stay balanced.
			Purchaser.onPurchaserCallback -= new Purchaser.OnPurchaserCallback(this.onReceivedPurchaserCallback);
		}
		UI_PurchaseableBundle.onPurchaseableBundleHidden -= new UI_PurchaseableBundle.OnPurchaseableBundleHidden(this.onBundleHidden);
		if (this.category == UI_BundleShop.bundleCategory.daily)
		{
			BundleManager.onDailyBundlesInitialized = (BundleManager.OnDailyBundlesInitialized)Delegate.Remove(BundleManager.onDailyBundlesInitialized, new BundleManager.OnDailyBundlesInitialized(this.onDailyBundlesInitialized));
		}
	}

	private IEnumerator dailyBundleTimerCoroutine()
	{
		// Counts down a local copy of refreshTimer once per second; later changes to refreshTimer
		// are not read until the countdown ends.
		for (float timer = Singleton<PlayFabManager>.Instance.refreshTimer; timer > 0f; timer -= 1f)
		{
			// Example: a timer of 3725 gives 1 hour, 125 % 3600 / 60 = 2 minutes and 3725 % 60 = 5
			// seconds, each passed through its localized format string.
			this.dailyBundleTimerText.text = string.Concat(new string[]
			{
				Singleton<TextDatabase>.Instance.uielementData.timeleft,
				" ",
				string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeH, (int)(timer / 3600f)),
				":",
				string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeM, (int)(timer % 3600f / 60f)),
				":",
				string.Format(Singleton<TextDatabase>.Instance.uielementData.remainingTimeS, (int)(timer % 3600f % 60f))
			});
			yield return new WaitForSeconds(1f);
		}
		// Waits for PlayFabManager to set a positive refreshTimer again, then reloads the daily
		// items and starts a fresh countdown; this run ends afterwards.
		yield return new WaitWhile(() => Singleton<PlayFabManager>.Instance.refreshTimer <= 0f);
		this.initLoadingStore();
		base.StartCoroutine(this.dailyBundleTimerCoroutine());
		yield break;
	}

	private void onReceivedPurchaserFailCallback(string reason)
	{
	}

	private void onReceivedPurchaserCallback(string productID)
	{
		if (!this.loadEverything)
		{
			// Reloads so that a bundle the player now owns is skipped and the next featured entry
			// takes its place.
			this.initLoadingStore();
		}
	}

	private void onBundleHidden(string bundleID)
	{
		// A hidden bundle may leave no visible buttons, so the empty-panel state is re-evaluated.
		this.checkEmptyPanel();
	}

	private void onDailyBundlesInitialized()
	{
		if (this.category == UI_BundleShop.bundleCategory.daily)
		{
			this.initLoadingStore();
		}
	}

	private void onStoreReceiveCurrencyItems(PlayFabManager.ReceiveStoreDataResult result)
	{
		// Ignores results for other stores and any result arriving while an earlier one is still
		// waiting.
		if (!this.coroutineWaiting && result.storeID == this.StoreID)
		{
			base.StartCoroutine(this.loadStoreCoroutine(result));
		}
	}

	private IEnumerator loadStoreCoroutine(PlayFabManager.ReceiveStoreDataResult result)
	{
		this.coroutineWaiting = true;
		// Buttons need both the item pool and the Purchaser to be ready, so building is delayed
		// until both report initialized.
		yield return new WaitUntil(() => Singleton<ItemPool>.Instance.initialized && Singleton<Purchaser>.Instance.IsInitialized());
		this.loadStore(result);
		this.coroutineWaiting = false;
		yield break;
	}

	private GameObject findBundleObject(string name)
	{
		// Returns the first child whose UI_BundleItem has a matching BundleID, or null when no
		// child matches.
		foreach (Transform child in this.contentList)
		{
			if (child.GetComponent<UI_BundleItem>().BundleID == name)
			{
				return child.gameObject;
			}
		}
		return null;
	}

	public void createSeparateBundleButton(StoreItem sItem, Transform parentTransform)
	{
		CatalogItem catalogItem = Singleton<PlayFabManager>.Instance.getCatalogItem(sItem.ItemId);
		Dictionary<string, string> dictionary = PlayFabManager.deserializeString(catalogItem.CustomData);
		// Creates one button under the caller's parent rather than contentList, so clearPanel and
		// checkEmptyPanel do not see it.
		GameObject bundleButton = UnityEngine.Object.Instantiate<GameObject>(this.bundlePrefab, Vector3.zero, Quaternion.identity);
		bundleButton.transform.SetParent(parentTransform);
		bundleButton.transform.localScale = Vector3.one;
		bundleButton.GetComponent<UI_BundleButton>().init(sItem, this);
	}

	private void loadStore(PlayFabManager.ReceiveStoreDataResult data)
	{
		// Unity defers Destroy to the end of the frame, so the old children still exist while the
		// new buttons are added.
		this.clearPanel();
		if (this.pendingReference != null)
		{
			UnityEngine.Object.Destroy(this.pendingReference);
		}
		// Once set, the first button that gets past the category, tab and daily filters ends the
		// loop, so featured mode produces at most one button.
		bool flag = false;
		foreach (StoreItem storeItem in data.itemList)
		{
			if (!this.loadEverything)
			{
				// Skips entries that are not featured or are already owned, except the last list
				// entry, which stays eligible even when owned or not listed.
				if (!UI_BundleShop.featuredBundleLoadList.Contains(storeItem.ItemId) || Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem(storeItem.ItemId))
				{
					if (!(storeItem.ItemId == UI_BundleShop.featuredBundleLoadList[UI_BundleShop.featuredBundleLoadList.Count - 1]))
					{
						continue;
					}
					// Catalog items tagged Pass are shown only when canShowPass allows it.
					if (Singleton<PlayFabManager>.Instance.getCatalogItem(storeItem.ItemId).Tags.Contains("Pass"))
					{
						if (!this.canShowPass())
						{
							continue;
						}
						flag = true;
					}
					else
					{
						flag = true;
					}
				}
				else
				{
					flag = true;
				}
			}
			CatalogItem catalogItem = Singleton<PlayFabManager>.Instance.getCatalogItem(storeItem.ItemId);
			Dictionary<string, string> dictionary = PlayFabManager.deserializeString(catalogItem.CustomData);
			UI_BundleShop.bundleCategory bundleCategory = UI_BundleShop.getBundleCategory(dictionary);
			// A featured panel accepts every category; any other panel needs an exact match with
			// the item's category field.
			if (this.category != bundleCategory && this.category != UI_BundleShop.bundleCategory.featured)
			{
				continue;
			}
			// Featured buttons are built only while the shop is on the special tab.
			if (this.category == UI_BundleShop.bundleCategory.featured && SingleInstance<UI_ShopTabHandler>.Instance.currentTab != UI_ShopTabHandler.ShopTabEnum.special)
			{
				continue;
			}
			// Daily panels show only the catalog items BundleManager currently lists as visible.
			if (this.category == UI_BundleShop.bundleCategory.daily && !Singleton<GlobalGameController>.Instance.CurrentBundleManager.visibleDailyBundles.Contains(catalogItem))
			{
				continue;
			}
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.bundlePrefab, Vector3.zero, Quaternion.identity);
			gameObject.transform.SetParent(this.contentList);
			gameObject.transform.localScale = Vector3.one;
			gameObject.GetComponent<UI_BundleButton>().init(storeItem, this);
			if (flag)
			{
				break;
			}
		}
		// Every item in the store is registered as consumable, including items that got no button.
		foreach (StoreItem storeItem2 in data.itemList)
		{
			Singleton<Purchaser>.Instance.addProduct(storeItem2.ItemId, ProductType.Consumable);
		}
		// Runs on the tab handler rather than this panel, so the wait is tied to that component's
		// lifetime.
		SingleInstance<UI_ShopTabHandler>.Instance.StartCoroutine(this.checkInitialized());
		// While the Purchaser reinitializes, buttons are locked, and they are unlocked in the
		// callback whether or not it succeeded.
		if (Singleton<Purchaser>.Instance.NeedReinitialize)
		{
			this.setAllBundlesToUnpurchaseable();
			Singleton<Purchaser>.Instance.InitPurchaser(delegate(bool success)
			{
				this.setAllBundlesToPurchaseable();
			});
		}
	}

	public void setAllBundlesToUnpurchaseable()
	{
		// Children without a UI_BundleButton, such as the placeholder or the no-bundles message,
		// are skipped.
		foreach (object obj in this.contentList)
		{
			UI_BundleButton component = ((Transform)obj).GetComponent<UI_BundleButton>();
			if (component != null)
			{
				component.setCannotPurchase();
			}
		}
	}

	public void setAllBundlesToPurchaseable()
	{
		foreach (object obj in this.contentList)
		{
			UI_BundleButton component = ((Transform)obj).GetComponent<UI_BundleButton>();
			if (component != null)
			{
				component.setCanPurchase();
			}
		}
	}

	public void clearPanel()
	{
		foreach (Transform child in this.contentList)
		{
			// Keeps the first child of a daily panel that has a timer text; the same exception is
			// used in checkEmptyPanel.
			if (child.GetSiblingIndex() != 0 || this.category != UI_BundleShop.bundleCategory.daily || !(this.dailyBundleTimerText != null))
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}
	}

	public void initLoadingStore()
	{
		// A cached store loads at once, without the ItemPool and Purchaser wait that
		// loadStoreCoroutine applies.
		if (Singleton<PlayFabManager>.Instance.getStoreCache(this.StoreID) != null)
		{
			this.loadStore(Singleton<PlayFabManager>.Instance.getStoreCache(this.StoreID));
		}
		else
		{
			this.clearPanel();
			// Creates at most one placeholder while pendingReference still refers to a live
			// object.
			if (this.pendingReference == null)
			{
				this.pendingReference = UnityEngine.Object.Instantiate<GameObject>(this.pendingPrefab, this.contentList);
				this.pendingReference.transform.localScale = Vector3.one;
			}
		}
	}

	/// <summary>
	/// Returns an enumerator, so the caller must start it as a coroutine for the delay and reload
	/// to happen.
	/// </summary>
	public IEnumerator reinitLoadingStore(float delay)
	{
		if (!this.isReinitializingLoadingStore)
		{
			this.isReinitializingLoadingStore = true;
			yield return new WaitForSeconds(delay);
			this.initLoadingStore();
			this.isReinitializingLoadingStore = false;
		}
		yield break;
	}

	public IEnumerator checkInitialized()
	{
		// GetComponentsInChildren without the inactive flag returns only bundles on active
		// objects, captured once at the start.
		UI_PurchaseableBundle[] bundleItems = base.GetComponentsInChildren<UI_PurchaseableBundle>();
		if (bundleItems.Length > 0)
		{
			// If no bundles were found, the check runs at once without waiting.
			yield return new WaitUntil(delegate()
			{
				for (int i = 0; i < bundleItems.Length; i++)
				{
					if (!bundleItems[i].Initialized)
					{
						return false;
					}
				}
				return true;
			});
		}
		this.checkEmptyPanel();
		yield break;
	}

	public void checkEmptyPanel()
	{
		bool isPanelEmpty = true;
		foreach (Transform child in this.contentList)
		{
			// Any active child other than the kept daily timer slot counts as content, including
			// the placeholder and the no-bundles message.
			if (child.GetSiblingIndex() != 0 || this.category != UI_BundleShop.bundleCategory.daily || !(this.dailyBundleTimerText != null))
			{
				if (child.gameObject.activeSelf)
				{
					isPanelEmpty = false;
				}
				if (child.GetComponent<UI_BundleButton>() != null)
				{
					child.GetComponent<UI_BundleButton>().recheckVisibility();
				}
			}
		}
		// Once added, the no-bundles object is itself a child, so later checks count it until
		// clearPanel removes it.
		if (isPanelEmpty && this.createNoBundlesObject)
		{
			GameObject noBundlesObject = UnityEngine.Object.Instantiate<GameObject>(this.noBundlesText, Vector3.zero, Quaternion.identity);
			noBundlesObject.transform.SetParent(this.contentList);
			noBundlesObject.transform.localScale = Vector3.one;
			noBundlesObject.GetComponentInChildren<Text>().text = Singleton<TextDatabase>.Instance.uielementData.noBundles;
		}
		// parentObject is switched on in every other case, so it must be assigned.
		if (isPanelEmpty && this.disableParentObjectIfNoBundles)
		{
			this.parentObject.SetActive(false);
		}
		else
		{
			this.parentObject.SetActive(true);
		}
	}

	public bool canShowPass()
	{
		// Passes are hidden when the current version runs under censorship.
		return !Singleton<GlobalGameController>.Instance.IsCurrentVersionUnderCensorship;
	}

	public static UI_BundleShop.bundleCategory getBundleCategory(Dictionary<string, string> cData)
	{
		string categoryText;
		UI_BundleShop.bundleCategory result = UI_BundleShop.bundleCategory.unknown;
		int value;
		// Example: "category" = "102" gives daily. A missing or non-numeric value gives unknown,
		// and an undefined number is cast as is and matches no named category.
		if (cData.TryGetValue("category", out categoryText) && int.TryParse(categoryText, out value))
		{
			result = (UI_BundleShop.bundleCategory)value;
		}
		return result;
	}

	public class BundleClaimData
	{
		public string[] claimData;
	}

	/// <summary>
	/// Explicit values start at 101; newPlayer through special take 0 to 4.
	/// </summary>
	public enum bundleCategory
	{
		newPlayer,
		hero,
		heroStone,
		featured,
		special,
		limited = 101,
		daily = 102,
		booster = 103,
		free = 104,
		unknown = 1000
	}
}
