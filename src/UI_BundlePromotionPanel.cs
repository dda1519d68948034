/*
 * Decides which store bundle promotion, if any, to show on the map, and keeps a list of bundle
 * item objects under contentList. checkConditions starts a coroutine that waits until the map is
 * ready and the reward, gacha, delivery and interlude overlays are closed, then runs
 * checkConditionsAndLoadPromotion. That method prefers a limited-time bundle and otherwise tests
 * numbered promotions 0 to 7 in turn, each gated by progress, counters in the player's meta info
 * and a per-index cooldown in promotionConditionList. Cooldown stamps and one-shot flags are
 * written back to meta info, and loadPromotion hands the chosen product to the overlay's bundle
 * panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UI_BundlePromotionPanel : UI_Panel {

	/// <summary>
	/// Parent of the bundle item objects: loadItem adds children here, clearPanel destroys them,
	/// and the two purchaseable toggles walk them.
	/// </summary>
	public Transform contentList;
    
    /// <summary>
    /// True while conditionCheckCoroutine is waiting, so repeated checkConditions calls do not
    /// stack several coroutines.
    /// </summary>
    private bool isRunning = false;

    /// <summary>
    /// Entry point; it does nothing synchronously except start the waiting coroutine, so the
    /// promotion appears later, once the screen is free.
    /// </summary>
    public void checkConditions()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId <= 6)
        {
            // Prevent triggers during Map Tutorial
            return;
        }

        // A call made while a check is already waiting is dropped rather than queued.
        if (!isRunning)
        {
            StartCoroutine(conditionCheckCoroutine());
        }
    }

    private IEnumerator conditionCheckCoroutine()
    {
        isRunning = true;
        // The instance must exist before the next wait reads its currentMap, otherwise that lambda
        // would dereference null.
        yield return new WaitUntil(() => SingleInstance<MapManager>.Instance != null);
        yield return new WaitUntil(() => SingleInstance<MapManager>.Instance.currentMap.Initialized);
        // Waits until the login reward panel has finished its own check, so the promotion never
        // races it.
        yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.LoginRewardPanel.PanelChecked == false);
        // activeInHierarchy is false when any parent is inactive, so this only waits for overlays
        // that are actually visible.
        yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.LoginRewardPanel.foreground.activeInHierarchy
            || SingleInstance<UI_RewardPanel>.Instance.foreground.activeInHierarchy
            || Singleton<UIGlobalCanvas>.Instance.uiInterlude.isActiveAndEnabled
            || SingleInstance<UI_CanvasOverlay>.Instance.TicketDeliveryPanel.foreground.activeInHierarchy);
        // These activeSelf waits also catch panels switched on under a still-inactive parent,
        // which the previous wait would let through.
        yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.LoginRewardPanel.foreground.activeSelf);
        yield return new WaitWhile(() => SingleInstance<UI_RewardPanel>.Instance.foreground.activeSelf);
        yield return new WaitWhile(() => SingleInstance<UI_GachaRewardPanel>.Instance.foreground.activeSelf);
        yield return new WaitWhile(() => SingleInstance<UI_GachaReward10Panel>.Instance.foreground.activeSelf);
        yield return new WaitWhile(() => SingleInstance<UI_CanvasOverlay>.Instance.TicketDeliveryPanel.foreground.activeSelf);
        // Last gate: the map tutorial must be over before anything is shown.
        yield return new WaitWhile(() => SingleInstance<MapManager>.Instance.inMapTutorial);
        // Cleared before the synchronous check so a later checkConditions call can start a fresh
        // coroutine.
        isRunning = false;
        checkConditionsAndLoadPromotion();
    }


    /// <summary>
    /// Picks at most one limited-time bundle; only if none qualifies does it test promotions 0 to
    /// 7, several of which may fire in the same pass, each calling loadPromotion.
    /// </summary>
    private void checkConditionsAndLoadPromotion()
    {
        string limitedTimeBundleID = string.Empty;

        // An override bundle ID from the bundle manager takes precedence over the limited bundle
        // with the least time left.
        if (string.IsNullOrEmpty(Singleton<GlobalGameController>.Instance.CurrentBundleManager.getOverridePromotionBundleID()))
        {
            limitedTimeBundleID = Singleton<GlobalGameController>.Instance.CurrentBundleManager.getLimitedBundleIDWithLeastTime();
        }
        else
        {
            limitedTimeBundleID = Singleton<GlobalGameController>.Instance.CurrentBundleManager.getOverridePromotionBundleID();
        }
        
        // Recording the ID in the history list makes canShowLimited reject it afterwards, so each
        // limited bundle is shown once.
        if (canShowLimited(limitedTimeBundleID))
        {
            setLimitedTime(limitedTimeBundleID);
            // The limited path reports promotion ID 8 and skips every condition promotion for this
            // pass.
            loadPromotion(8, limitedTimeBundleID, string.Empty, true);
        }
        else
        {			
            // Promotion 0
            // 100+ Hero Stone & beyond 15 & Player lost 1 time since last promotion & Promotion 0 cooldown is over
            
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.ValueToDate >= 99)
            {
                // Reached only when ValueToDate is 99 or more; values 1 to 98 skip promotions 0 to
                // 3 entirely, since the other branch needs exactly 0.
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_playerLoseAmount >= 1
                    && canShowCondition(0)
                    && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId > 15)
                {
                    // The cooldown and loss counter are reset before a hero is chosen, so they are
                    // consumed even when no listed hero qualifies.
                    setConditionTime(0);
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_playerLoseAmount = 0;
                    
                    int heroFillingID = -1;
                    ZombieRollerz.Item soulStone;
                    // First priority is to fill the heroes max level but not yet max stars.
                    foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
                    {
                        // A hero qualifies when it is at max level but below max tier and the
                        // player holds fewer soul stones than the next tier needs.
                        if (hero.Level == hero.MaxLevel && hero.Tier < hero.MaxTier)
                        {
                            soulStone = Singleton<ItemPool>.Instance.items.Find(itm =>
                                itm is SoulStone && ((SoulStone) itm).heroID.Equals(hero.ID));
                            
                            // Find returns the first SoulStone in the pool whose heroID matches; a
                            // hero with no such item is skipped.
                            if (soulStone != null && Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(soulStone.ItemId) < Hero.NextTierSoulStone(hero.Tier + 1))
                            {
                                heroFillingID = hero.ID;
                                // The first qualifying hero in inventory order wins, unlike
                                // promotion 7, which compares stars.
                                break;
                            }
                        }
                    }
                    
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
                    {
                        Debug.LogFormat("Show Promotion 0: {0}", heroFillingID);
                    }
                    
                    // Only the hero IDs listed below have a stone bundle; any other ID, including
                    // -1 when nobody qualified, loads nothing.
                    if (heroFillingID == 10001)
                    {
                        loadPromotion(0, "com.landetra.pinballquest.bundle_herostone_fireknight", "c0_d49", false);
                    }
                    
                    if (heroFillingID == 10002)
                    {
                        loadPromotion(0, "com.landetra.pinballquest.bundle_herostone_polarbear", "c0_d49", false);
                    }
                    
                    if (heroFillingID == 10003)
                    {
                        loadPromotion(0, "com.landetra.pinballquest.bundle_herostone_clown", "c0_d49", false);
                    }
                    
                    if (heroFillingID == 10004)
                    {
                        loadPromotion(0, "com.landetra.pinballquest.bundle_herostone_blacksmith", "c0_d49", false);
                    }

                    if (heroFillingID == 10006)
                    {
                        loadPromotion(0, "com.landetra.pinballquest.bundle_herostone_twins", "c0_d49", false);
                    }
                    
                    if (heroFillingID == 10008)
                    {
                        loadPromotion(0, "com.landetra.pinballquest.bundle_herostone_alien", "c0_d49", false);
                    }
                }
            
                // Promotion 1
                // 100+ Hero Stone & 3 times visit shop but close without buying & Promotion 1 cooldown is over
                if (Singleton<GlobalGameController>.Instance.promotion_playerVisitStoreButNotBuyAmount >= 3
                    && canShowCondition(1)
                    && !Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.adsremoval"))
                {
                    // Tested even when promotion 0 already loaded, so one pass can reach
                    // loadPromotion twice.
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
                    {
                        Debug.Log("Show Promotion 1");
                    }
                    setConditionTime(1);
                    loadPromotion(1, "com.landetra.pinballquest.adsremoval", "c0_d49", false);

                }
            }
            
            
            // Promotion 2
            // No Hero Stone & Player lost game 3 times & Promotion 2 cooldown is over
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.ValueToDate == 0)
            {
                // Reached only when ValueToDate is exactly 0; like promotions 0 and 1, these also
                // need both payment-point flags via canShowCondition.
                if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_playerLoseAmount >= 3
                    && canShowCondition(2)
                    && !Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_newplayer"))
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
                    {
                        Debug.Log("Show Promotion 2");
                    }

                    setConditionTime(2);
                    // The loss counter restarts so another three losses are needed before the next
                    // trigger, besides the cooldown.
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_playerLoseAmount = 0;
                    loadPromotion(2, "com.landetra.pinballquest.bundle_newplayer", "c0_d49", false);

                }
            
                // Promotion 3
                // No Hero Stone & 3 times visit shop but close without buying & Promotion 3 cooldown is over
                if (Singleton<GlobalGameController>.Instance.promotion_playerVisitStoreButNotBuyAmount >= 3
                    && canShowCondition(3)
                    && !Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_newplayer"))
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
                    {
                        Debug.Log("Show Promotion 3");
                    }

                    setConditionTime(3);
                    loadPromotion(3, "com.landetra.pinballquest.bundle_newplayer", "c0_d49", false);

                }
            }
        
            // Promotion 4
            // Borrowed hero expired
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero != 0
                && canShowCondition(4)
                && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId > 13)
            {
                // Mathf.Abs makes the stored sign irrelevant: -10006 and 10006 both match the
                // 10006 check.
                if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.ContainsHero(10004)
                    && Mathf.Abs(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero)
                    == 10004
                    && !Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_hero_blacksmith"))
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
                    {
                        Debug.Log("Show Promotion 4: 10004");
                    }

                    // Clearing the expired hero makes the remaining checks in this block fail and
                    // stops this promotion repeating on the next pass.
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero = 0;
                    loadPromotion(4, "com.landetra.pinballquest.bundle_hero_blacksmith", "c0_d49", false);
                    // The cooldown is stamped only when one of the three heroes matched; otherwise
                    // promotion 4 stays eligible.
                    setConditionTime(4);
                }
                
                if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.ContainsHero(10006)
                    && Mathf.Abs(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero)
                    == 10006
                    && !Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_hero_twins"))
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
                    {
                        Debug.Log("Show Promotion 4: 10006");
                    }

                    Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero = 0;
                    loadPromotion(4, "com.landetra.pinballquest.bundle_hero_twins", "c0_d49", false);
                    setConditionTime(4);
                }
                
                if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.ContainsHero(10008)
                    && Mathf.Abs(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero)
                    == 10008
                    && !Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_hero_alien"))
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
                    {
                        Debug.Log("Show Promotion 4: 10008");
                    }

                    Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero = 0;
                    loadPromotion(4, "com.landetra.pinballquest.bundle_hero_alien", "c0_d49", false);
                    setConditionTime(4);
                }
            }
            


            // Promotion 5
            // Not previously triggered
            if (canShowCondition(5)
                && !Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_FirstPaymentPoint
                && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 8)
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
                {
                    Debug.Log("Show Promotion 5");
                }

                // This flag, together with promotion 6's, unlocks promotions 0 to 3 in
                // canShowCondition; because 5 and 6 are tested after them, those unlock only from
                // the next pass.
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_FirstPaymentPoint = true;
                
                if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_newplayer"))
                {
                    loadPromotion(5, "com.landetra.pinballquest.bundle_newplayer", "c0_d49", false);
                }
                
                // The flag and cooldown are set even when the bundle is already owned and nothing
                // was shown.
                setConditionTime(5);
            }
        

            // Promotion 6
            // Not previously triggered
            if (canShowCondition(6)
                && !Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_SecondPaymentPoint
                && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 13)
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
                {
                    Debug.Log("Show Promotion 6");
                }
                // One-shot flag, set regardless of ownership, so promotion 6 is considered at most
                // once.
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_SecondPaymentPoint = true;
                
                if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.ownsBundleItem("com.landetra.pinballquest.bundle_hero_twins"))
                {
                    loadPromotion(6, "com.landetra.pinballquest.bundle_hero_twins", "c0_d49", false);
                    setConditionTime(4);
                }
                
                setConditionTime(6);
            }

            // Promotion 7
            // cooldown
            if (canShowCondition(7)
                && Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId >= 15)
            {
                // Chooses, among qualifying heroes as in promotion 0, the one with the highest
                // Star rather than the first found.
                int heroFillingID = -1;
                ZombieRollerz.Item soulStone;
                // First priority is to fill the heroes max level but not yet max stars.
                int maxStars = -1;
                foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
                {
                    if (hero.Level == hero.MaxLevel && hero.Tier < hero.MaxTier)
                    {
                        soulStone =
                            Singleton<ItemPool>.Instance.items.Find(itm =>
                                itm is SoulStone && ((SoulStone) itm).heroID.Equals(hero.ID));
                        // Strict comparison keeps the first of equal stars: qualifying heroes with
                        // Star 2, 4, 4 give the first Star 4 hero.
                        if (soulStone != null &&
                            Singleton<GlobalGameController>.Instance.CurrentPlayer.GetItemAmountByItemId(
                                soulStone.ItemId) < Hero.NextTierSoulStone(hero.Tier + 1) && maxStars < hero.Star)
                        {
                            maxStars = hero.Star;
                            heroFillingID = hero.ID;
                        }
                    }
                }

                // Only on the first trigger, and only if no hero qualified, it falls back to the
                // highest-level hero so something is still offered.
                if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_ThirdPaymentPoint)
                {
                    setConditionTime(0);
                    Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_ThirdPaymentPoint = true;
                    if (heroFillingID == -1)
                    {
                        int max = 0;
                        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
                        {
                            // Strict comparison from max 0 picks the first of equal levels and
                            // never picks a hero with Level 0.
                            if (hero.Level > max)
                            {    
                                heroFillingID = hero.ID;
                                max = hero.Level;
                            }
                        }
                    }
                }

                // After the first trigger, a pass with no qualifying hero shows nothing and leaves
                // the promotion 7 cooldown unstamped.
                if (heroFillingID != -1)
                {
                    if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW))
                    {
                        Debug.LogFormat("Show Promotion 7:{0}", heroFillingID);
                    }

                    // Stamped before the ID lookup, so an unlisted hero ID still consumes the
                    // cooldown.
                    setConditionTime(7);
                    if (heroFillingID == 10001)
                    {
                        loadPromotion(7, "com.landetra.pinballquest.bundle_herostone_fireknight", "c0_d49", false);
                    }
                    
                    if (heroFillingID == 10002)
                    {
                        loadPromotion(7, "com.landetra.pinballquest.bundle_herostone_polarbear", "c0_d49", false);
                    }
                    
                    if (heroFillingID == 10003)
                    {
                        loadPromotion(7, "com.landetra.pinballquest.bundle_herostone_clown", "c0_d49", false);
                    }
                    
                    if (heroFillingID == 10004)
                    {
                        loadPromotion(7, "com.landetra.pinballquest.bundle_herostone_blacksmith", "c0_d49", false);
                    }

                    if (heroFillingID == 10006)
                    {
                        loadPromotion(7, "com.landetra.pinballquest.bundle_herostone_twins", "c0_d49", false);
                    }
                    
                    if (heroFillingID == 10008)
                    {
                        loadPromotion(7, "com.landetra.pinballquest.bundle_herostone_alien", "c0_d49", false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows a promotion only when the store controller has loaded a product with that ID;
    /// otherwise it returns silently with no analytics, while the caller's cooldown stamps stay
    /// written.
    /// </summary>
    public void loadPromotion(int promotionID, string promotedItemID, string dialogueID, bool isLimited = false)
    {
		// Each link in the chain is checked so a store that has not initialized simply suppresses
		// the promotion.
		if(Purchaser.storeController != null && Purchaser.storeController.products != null && Purchaser.storeController.products.WithID(promotedItemID) != null)
        {
            clearPanel();
            // The analytics event fires only after the product check passes, so it counts
            // promotions actually displayed.
            AnalyticsManager.onPromotionShownEvent(promotionID, promotedItemID);
			SingleInstance<UI_CanvasOverlay>.Instance.BundlePanel.displayPromotionPanel(promotedItemID, dialogueID, isLimited);
		}
	}
	
	/// <summary>
	/// Adds one bundle item object to contentList and, if the purchaser needs reinitializing, locks
	/// every bundle until that finishes.
	/// </summary>
	public void loadItem(GameObject obj)
    {
		obj.transform.SetParent( contentList );
		// SetParent keeps the world transform by default, so the local scale is reset to one under
		// the new parent.
		obj.transform.localScale = Vector3.one;
		if (Singleton<Purchaser>.Instance.NeedReinitialize)
        {
			// Bundles are disabled first, and the InitPurchaser callback re-enables them when it
			// runs.
			setAllBundlesToUnpurchaseable();
			Singleton<Purchaser>.Instance.InitPurchaser(success => setAllBundlesToPurchaseable());
		}
	}

	/// <summary>
	/// Children without a UI_BundleItem component are left untouched.
	/// </summary>
	public void setAllBundlesToUnpurchaseable()
    {
        foreach (Transform item in contentList)
        {
            var uiShopItem = item.GetComponent<UI_BundleItem>();
            if (uiShopItem != null)
            {
                uiShopItem.setCannotPurchase();
            }
        }
    }

	/// <summary>
	/// Mirror of setAllBundlesToUnpurchaseable, also skipping children without a UI_BundleItem.
	/// </summary>
	public void setAllBundlesToPurchaseable()
    {
        foreach (Transform item in contentList)
        {
            var uiShopItem = item.GetComponent<UI_BundleItem>();
            if (uiShopItem != null)
            {
                uiShopItem.setCanPurchase();
            }
        }
	}

	public void clearPanel()
    {
		foreach (Transform item in contentList)
        {
			// Unity's Destroy takes effect after the current update, so the children are still
			// there while the loop walks them.
			Destroy( item.gameObject );
		}
	}

    /// <summary>
    /// Stamps the current getRealTimeInvestment value as the last trigger time for promotion index,
    /// growing the list first when it is missing or too short.
    /// </summary>
    public void setConditionTime(int index)
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList == null || Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList.Length <= index)
        {
            // Every new slot starts at -604800, the same amount as the cooldown threshold, so an
            // untouched promotion is due as soon as the time value is positive.
            float[] newList = { -604800f, -604800f, -604800f, -604800f, -604800f, -604800f, -604800f, -604800f };
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList != null)
            {
                for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList.Length; i++)
                {
                    newList[i] = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList[i];
                }
            }
            Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList = newList;
        }
        // Stored as float, so the time value loses precision once it grows large.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList[index] = (float)Singleton<GlobalGameController>.Instance.CurrentPlayer.getRealTimeInvestment();
    }

    /// <summary>
    /// Records a shown limited bundle ID in the history, adding it only once so the list holds no
    /// duplicates.
    /// </summary>
    public void setLimitedTime(string id)
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.bundlePromoHistoryList != null)
        {
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.bundlePromoHistoryList.Contains(id))
                Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.bundlePromoHistoryList.Add(id);
        }
        else
        {
            // In checkConditionsAndLoadPromotion, canShowLimited has already created the list, so
            // the add branch above is the one taken there.
            Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.bundlePromoHistoryList = new List<string>();
        }
    }

    /// <summary>
    /// Returns true when promotion index is unlocked and more than 604800 has passed on
    /// getRealTimeInvestment since its last stamp.
    /// </summary>
    public bool canShowCondition(int index)
    {
        // Promotions 0 to 3 stay locked until both payment-point flags, set by promotions 5 and 6,
        // are true.
        if (index <= 3 && 
            (!Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_FirstPaymentPoint
            || !Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotion_SecondPaymentPoint))
        {
            return false;
        }

        // Same growth as setConditionTime, so reading an index never outruns the array.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList == null || Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList.Length <= index)
        {
            float[] newList = { -604800f, -604800f, -604800f, -604800f, -604800f, -604800f, -604800f, -604800f };
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList != null)
            {
                for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList.Length; i++)
                {
                    newList[i] = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList[i];
                }
            }
            Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList = newList;
        }

        // Example: a fresh slot holds -604800, so at time 10 the difference is 604810 and the
        // check passes; after a stamp at 1000 it passes again only after time 605800.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.getRealTimeInvestment() - Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.promotionConditionList[index] > 604800d)
            return true;
        return false;
    }

    /// <summary>
    /// Rejects a limited bundle already shown or one whose purchase limit is reached, and creates
    /// the history list if it is missing.
    /// </summary>
    public bool canShowLimited(string id)
    {
        if(Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.bundlePromoHistoryList != null)
        {
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.bundlePromoHistoryList.Contains(id))
                return false;
        }
        else
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.bundlePromoHistoryList = new List<string>();
        }
        
        // The purchase limit is checked only after the history, so a bundle already shown is
        // rejected without asking the bundle manager.
        if (Singleton<GlobalGameController>.Instance.CurrentBundleManager.didPlayerReachPurchaseLimitOfBundle(id))
            return false;
        return true;
    }
}
