/*
 * Drives one store bundle entry: it decides whether a catalog bundle may be shown or bought,
 * starts a real-money purchase through Purchaser, and on that purchaser's success callback builds
 * a grant result from the bundle's items and currencies. It then hands that result to a coroutine
 * that fills the reward panel, adds heroes and skills, and confirms the pending purchase. The
 * entry listens to purchaser events only between OnEnable and OnDisable, and each instance reacts
 * only to its own catalog ItemId. An expiration countdown ticks once a second and feeds virtual
 * hooks that subclasses override. cItem and cData must be set before purchaseBundle or a callback
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using PlayFab;
using PlayFab.ClientModels;

using ZombieRollerz;

public class UI_PurchaseableBundle : MonoBehaviour
{
	/// <summary>
	/// Raised with the bundle's ItemId when a completed purchase leaves the bundle no longer
	/// visible.
	/// </summary>
	public delegate void OnPurchaseableBundleHidden( string bundleID );

	/// <summary>
	/// BundleID reads cItem.ItemId, so it throws NullReferenceException while cItem is unset.
	/// </summary>
	protected CatalogItem cItem; public string BundleID{ get{ return cItem.ItemId; } }
	protected CatalogItemBundleInfo cibi;
	/// <summary>
	/// Per-bundle key/value data: language-prefixed text keys of the form Language_suffix, plus
	/// PurchaseLimitPerPlayer, PreReqID, heroStarMin, heroStarMax and skills.
	/// </summary>
	protected Dictionary< string, string > cData;
	
	/// <summary>
	/// Replaced with a fresh result on every matching success callback.
	/// </summary>
	protected PlayFabManager.GrantItemResult m_GrantItemResult;
	
	protected bool isPromotionItem;	public bool IsPromotionItem{ get{ return isPromotionItem; } set{ isPromotionItem = value; } }
	/// <summary>
	/// Cast to int for analytics, which truncates fractions, so 4.99 is sent as 4.
	/// </summary>
	protected float expPrice; //expected price

	/// <summary>
	/// Ticks remaining when last calculated; -1 means no countdown, and OnEnable restarts the
	/// countdown only when this is positive.
	/// </summary>
	protected long m_expirationTime = -1;

	/// <summary>
	/// Both stay -1 until bundleIsVisibleToPlayer finds a numeric PurchaseLimitPerPlayer.
	/// </summary>
	protected int currentPurchases = -1;
	protected int currentPurchaseLimit = -1;

	protected customDate m_ExpirationDate;

	/// <summary>
	/// Stops CalculateExpirationTime from starting a second countdown while one is still looping.
	/// </summary>
	protected bool runningExpirationCoroutine = false;

	protected bool initialized = false; public bool Initialized{ get{ return initialized; } }

	/// <summary>
	/// Static, so one subscriber hears about every bundle instance.
	/// </summary>
	public static event OnPurchaseableBundleHidden onPurchaseableBundleHidden;

	protected virtual void OnEnable()
	{
		Purchaser.onPurchaserCallback += new Purchaser.OnPurchaserCallback( onReceivedPurchaserCallback );
		Purchaser.onPurchaserFailCallback += new Purchaser.OnPurchaserFailed( onReceivedPurchaserFailCallback );

		// Recomputes from the stored date so time spent disabled is subtracted from the countdown.
		if( m_expirationTime > 0 )
		{
			CalculateExpirationTime( m_ExpirationDate );
		}
	}

	void OnDisable()
	{
		// Removing a newly built delegate works because delegate equality compares target and
		// method.
		Purchaser.onPurchaserCallback -= new Purchaser.OnPurchaserCallback( onReceivedPurchaserCallback );
		Purchaser.onPurchaserFailCallback -= new Purchaser.OnPurchaserFailed( onReceivedPurchaserFailCallback );

		// Clearing the flag lets the recalculation in OnEnable start a new countdown.
		runningExpirationCoroutine = false;
	}

	public void purchaseBundle()
	{
		// Visibility is checked again at tap time; if the limit is reached meanwhile, the
		// exceed-limit message shows and the entry hides itself.
		if( cData == null || !bundleIsVisibleToPlayer( cData ) )
		{
			UIGlobalCanvas.Instance.ShowLog<UI_PurchaseableBundle>( TextDatabase.Instance.uielementData.error_bundle_exceedLimit, 
				this, false, false, false, false, false);
			gameObject.SetActive( false );

			return;
		}

		// The promotion flag is set on the shared Purchaser before buying, so it matches the item
		// being bought.
		Purchaser.Instance.promotionItem = isPromotionItem; 
		Purchaser.Instance.BuyRealMoneyItem( cItem.ItemId );
	}

	//get the value from bundle cData that matches the langauge which has been prepend to the key
	//ensures proper language value is shown for the relevant language
	public string getValue( string s )
	{
		string value = null;
		// The fallback keeps only the second '_' segment: a missing "frFR_title" retries
		// "enUS_title", "frFR_sub_title" retries "enUS_sub", and a key without '_' yields an empty
		// string.
		if ( !cData.TryGetValue( s, out value ) )
		{
			if( DebugLogUtility.CanDisplayLog( DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW ) )
			{
				Debug.LogFormat( "Couldn't find {0}", s );
			}
			
			string[] cKey = s.Split ('_');
			if( DebugLogUtility.CanDisplayLog( DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.LOW ) )
			{
				Debug.LogFormat( "Split string into {0} parts", cKey.Length );
				
			}
			if( cKey.Length > 1 )
			{
				if( !cData.TryGetValue( getKey( Language.enUS, cKey[1] ), out value ) )
				{
					return string.Empty;
				}
				return value;
			}
			return string.Empty;
		}

		return value;
	}

	//return the key with the language prepended
	public string getKey( string s )
	{
		return string.Format( "{0}_{1}", TextDatabase.Instance.currentLanguage.ToString(), s );
	}

	public string getKey( Language lang, string s )
	{
		return string.Format( "{0}_{1}", lang.ToString(), s );
	}

	#region Static Method for getValue and getKey
	/// <summary>
	/// Same lookup and enUS fallback as getValue, without logging, for callers holding only a data
	/// dictionary.
	/// </summary>
	public static string S_getValue( Dictionary< string, string > _cData, string s )
	{
		string value = null;
		if ( !_cData.TryGetValue( s, out value ) )
		{
			string[] cKey = s.Split ('_');
			if( cKey.Length > 1 )
			{
				if( !_cData.TryGetValue( S_getKey( Language.enUS, cKey[1] ), out value ) )
				{
					return string.Empty;
				}
				return value;
			}
			return string.Empty;
		}
		
		return value;
	}
	
	//return the key with the language prepended
	public static string S_getKey( string s )
	{
		return string.Format( "{0}_{1}", TextDatabase.Instance.currentLanguage.ToString(), s );
	}
	
	public static string S_getKey( Language lang, string s )
	{
		return string.Format( "{0}_{1}", lang.ToString(), s );
	}
	#endregion

	/// <summary>
	/// Checks run in order: per-player limit, prerequisite ownership, expiry, then daily rotation;
	/// any failure hides the bundle. The parameter shadows the cData field.
	/// </summary>
	public bool bundleIsVisibleToPlayer( Dictionary< string, string > cData )
	{
		string s_limit;
		int limit;

		//per-player purchase limit
		if( cData.TryGetValue("PurchaseLimitPerPlayer", out s_limit) && int.TryParse( s_limit, out limit ) )
		{
			ItemMetaData imd = GlobalGameController.Instance.CurrentPlayer.GetItemMetaDataByItemId( cItem.ItemId );
			currentPurchaseLimit = limit;
			currentPurchases = 0;
			
			if( imd != null )
			{
				// Purchase counters and updatePurchaseCount are refreshed only when the player
				// already has metadata for this item.
				currentPurchases = imd.amount;
				updatePurchaseCount();
				// With limit 3 and 3 owned the bundle is hidden; a negative limit never hides it.
				if( limit >= 0 && limit <= imd.amount )
				{
					//max amount
					return false;
				}
			}

		}

		// s_limit is reused here to hold the prerequisite item id.
		if( cData.TryGetValue("PreReqID", out s_limit) && !GlobalGameController.Instance.CurrentPlayer.ownsBundleItem( s_limit ) )
			return false;

		if( cItem.Tags.Contains( "Expires" ) && m_ExpirationDate != null && HasExpired() )
			return false;

		UI_BundleShop.bundleCategory category = UI_BundleShop.getBundleCategory( cData );
		
		// Check CurrentBundleManager if the current bundle exists
		if( category == UI_BundleShop.bundleCategory.daily && !isPromotionItem && !GlobalGameController.Instance.CurrentBundleManager.visibleDailyBundles.Contains( cItem ) )
			return false;
		

		return true;
	}

	protected virtual void updatePurchaseCount()
    {
		
	}
	
	protected void CalculateExpirationTime( customDate expirationDate )
	{
		// The timespan goes through customDate.timeRemaining and is stored as ticks.
		TimeSpan ts = new TimeSpan();
		customDate.timeRemaining( expirationDate, ref ts );
		m_ExpirationDate = expirationDate;
		m_expirationTime = ts.Ticks;
		
		// The countdown starts only on an active object; otherwise OnEnable restarts it later,
		// provided the stored ticks are positive.
		if( !runningExpirationCoroutine && gameObject.activeInHierarchy )
		{
			StartCoroutine( expirationTimerCoroutine() );
		}
	}
	
	protected bool HasExpired()
	{
		return customDate.hasExpired( m_ExpirationDate );
	}

	IEnumerator expirationTimerCoroutine()
	{

		runningExpirationCoroutine = true;
		// This is integer long division by ticks per second, so partial seconds are dropped:
		// 25,000,000 ticks gives 2.
		float timerSeconds = m_expirationTime / 10000000;

		setLimitedTime( timerSeconds );

		// Starting at 2, the loop shows 2, then 1, then 0 with onTimerExpired, then ends at -1
		// after one more wait. A start of 0 or less expires at once.
		do
		{
			if( timerSeconds > 0 )
			{
				setLimitedTime( timerSeconds );
			}
			else
			{
				setLimitedTime( 0 );

				onTimerExpired();
			}
			timerSeconds--;

			yield return new WaitForSeconds( 1 );

		}while( timerSeconds >= 0 );

		runningExpirationCoroutine = false;
	}

	protected virtual void setLimitedTime( float secondsRemaining )
	{

	}

	protected virtual void onTimerExpired()
	{

	}

	#region On Callback events

	void onReceivedPurchaserFailCallback( string productId, string reason )
	{
		if( productId == cItem.ItemId ) 
		{
			// A reason containing "cancel" in any case selects the cancel text, otherwise the fail
			// text; both are formatted with UnknownError, and the loading panel hides either way.
			if( CustomMethods.ContainsString( reason, "cancel", StringComparison.OrdinalIgnoreCase ) )
				UIGlobalCanvas.Instance.ShowLog<UI_PurchaseableBundle>( string.Format( TextDatabase.Instance.uielementData.info_pay_cancel, PlayFabErrorCode.UnknownError ),
				                                                 this, false, false, false, false, false );
			else
				UIGlobalCanvas.Instance.ShowLog<UI_PurchaseableBundle>( string.Format( TextDatabase.Instance.uielementData.info_pay_fail, PlayFabErrorCode.UnknownError ),
				                                                 this, false, false, false, false, false );
			UIGlobalCanvas.Instance.iapLoadingPanel.hide();
		}

	}

	void onReceivedPurchaserCallback( string productID )
	{
		if( productID == cItem.ItemId )
		{
			UIGlobalCanvas.Instance.iapLoadingPanel.display( false );
			AnalyticsManager.SendIapEvent( productID, (int)expPrice, "RM", GlobalGameController.Instance.CurrentPlayer.ValueToDate, isPromotionItem );
			
			// Built by hand from catalog data rather than from a server grant response.
			m_GrantItemResult = new PlayFabManager.GrantItemResult(){ success = true, itemList = new List< ItemMetaData >() };
			
			//manually populate the reward panel
			if( cItem.Bundle != null )
			{
				if( cItem.Bundle.BundledItems != null )
				{
					for (int i = 0; i < cItem.Bundle.BundledItems.Count; i++) 
					{
						string itemId = cItem.Bundle.BundledItems[ i ];

						// Repeated ids are merged: bundled items ["a","a","b"] become a with
						// amount 2 and b with amount 1.
						ItemMetaData item = m_GrantItemResult.itemList.Find( ( _imd ) => 
						{ 
							return _imd.id == itemId; 
						} );
						if( item == null ){
							item = new ItemMetaData( itemId, string.Empty, 1 );
							m_GrantItemResult.itemList.Add( item );
						}
						else
						{
							item.amount++;
						}
					}
				}

				//add virtual currencies
				if( cItem.Bundle.BundledVirtualCurrencies != null )
				{
					foreach( KeyValuePair< string, uint > vc in cItem.Bundle.BundledVirtualCurrencies )
					{
						// Each currency becomes its own entry, with its uint amount cast to int.
						ItemMetaData item = new ItemMetaData( vc.Key, string.Empty, (int)vc.Value );
						m_GrantItemResult.itemList.Add( item );
					}
				}

			}
			
			PlayFabManager.Instance.getVirtualCurrency( false );
			PlayFabManager.Instance.getCurrentUserInventory( null );
			// Runs on GlobalGameController, so granting continues even if the lines below
			// deactivate this object.
			GlobalGameController.Instance.StartCoroutine( OnGrantBundleCoroutine( m_GrantItemResult ) );
			// The bought bundle is recorded locally before the visibility recheck below.
			GlobalGameController.Instance.CurrentPlayer.AddLocalItem( new ItemMetaData( cItem.ItemId, string.Empty, 1 ) );
			if( !bundleIsVisibleToPlayer(cData) )
			{
				gameObject.SetActive( false );
				
				if( onPurchaseableBundleHidden != null )
					onPurchaseableBundleHidden( cItem.ItemId );
			}

			if( cItem.Tags.Contains("Pass") )
			{
				// Bundles tagged Pass switch to the cannot-purchase state after buying, even if
				// they stay visible.
				setCannotPurchase();
			}
			SingleInstance<UI_CanvasOverlay>.Instance.bundleInfoPanel.hidePanel();
			SingleInstance<UI_CanvasOverlay>.Instance.BundlePanel.checkEmptyPanel();
			
		}
	}
	#endregion


	#region Grant Bundle
	/// <summary>
	/// Acts only on a successful result; it confirms the pending purchase first and the reward
	/// panel is shown at the end.
	/// </summary>
	IEnumerator OnGrantBundleCoroutine( PlayFabManager.GrantItemResult grantItemResult )
	{

		if( grantItemResult.success )
		{
			Player player = GlobalGameController.Instance.CurrentPlayer;
			bool getHeroItem = false;
			
			Purchaser.Instance.ConfirmPendingPurchase();
			
			//manually set rewards panel
			if( cItem.Bundle.BundledVirtualCurrencies != null )
			{
				foreach( KeyValuePair< string, uint > vc in cItem.Bundle.BundledVirtualCurrencies )
				{
					ItemType itemType = PlayFabManager.Instance.cCodeToCurrency( vc.Key );
					if( itemType != ItemType.none )
					{
						UI_RewardPanel.Instance.addList( new Reward( itemType, (int)vc.Value ) );
						// Any non-gem currency is counted as gold collected.
						Statistics.trackedStatistic stat = Statistics.trackedStatistic.S_Gold_Collected;
						if( itemType == ItemType.gems )
						{
							stat = Statistics.trackedStatistic.S_Gems_Collected;
						}
						Statistics.Instance.addValue( stat, (int)vc.Value );
					}
				}
			}
			
			List< SkillMetaData.ProgressData > skillInBundleList = new List<SkillMetaData.ProgressData>(20);

			for(int i = 0; i < grantItemResult.itemList.Count; i++)
			{
				// Entries not in ItemPool, such as currency codes, are skipped, and so are nested
				// bundles.
				Item item = ItemPool.Instance.items.Find(( itm ) => itm.ItemId.Equals( grantItemResult.itemList[i].id ));

				if( item == null )
					continue;

				CatalogItem tempCatalogItem = PlayFabManager.Instance.getCatalogItem( item.ItemId );

				//exclude other bundle items
				if( tempCatalogItem != null && tempCatalogItem.Bundle != null )
				{
					continue;
				}

				if( item is RandomItem && item.ItemId.Equals( "randomHeroCharacter" ) )
				{
					bool consumedRandomHeroItem = false;
					int starMin = 2;
					int starMax = 2;
					string cval;
					// Star range defaults to 2..3 when a key is missing or unparsable; the loop
					// waits for the consume callback before the next item.
					if( !cData.TryGetValue("heroStarMin", out cval ) || !int.TryParse( cval, out starMin ) )
                    {
						starMin = 2;
                    }
					if( !cData.TryGetValue("heroStarMax", out cval) || !int.TryParse( cval, out starMax ) )
                    {
						starMax = 3;
                    }

					PlayFabManager.Instance.CosumeRandomHeroItem( grantItemResult.itemList[ i ].instanceId, starMin, starMax, true, ( _result ) => { consumedRandomHeroItem = true; } );
					yield return new WaitUntil( ()=>consumedRandomHeroItem );
				}
				else if( item is HeroItem )
				{
					HeroItem hitm = (HeroItem)item;
					
					PlayFabManager.Instance.GetHeroItem( hitm );
					getHeroItem = true;
					Hero hr = player.heroInventory.GetHero(hitm.heroID);
					string s;
					// The format is comma-separated "name@level": "skillA@7,skillB" gives skillA
					// at level 5 and skips skillB; an unparsable level becomes 0, which the clamp
					// raises to 1.
					if( cData.TryGetValue( "skills", out s ) )
					{
						string[] sp = s.Split( ',' );
						
						if( sp != null )
						{
							foreach( string ss in sp )
							{
								if( ss.Length <= 0 )
								{
									continue;
								}
								
								string[] pt = ss.Split('@');
								if( pt.Length != 2 )
								{
									continue;
								}
								
								string skillName = pt[ 0 ];
								string levelStr = pt[ 1 ];
								
								int level = 1;
								int.TryParse( levelStr, out level );
								level = Mathf.Clamp( level, 1, 5 );
								
								SkillMetaData skillMetaData = SkillPool.Instance.GetSkill( skillName );
								
								if( skillMetaData != null )
								{
									
									// Only the first level seen for a skill name goes into the
									// batch sent to PlayFabManager.
									if( skillInBundleList.FindIndex( ( pd ) => pd.id == skillName ) < 0)
									{
										skillInBundleList.Add(new SkillMetaData.ProgressData
										                      {
											id = skillName,
											level = level
										});
									}
									player.AddSkill( skillName, level );
									if(hr != null)
									{
										// A skill is equipped only when the hero exists, the skill
										// suits it, and no hero already equips it. Slots are 0 for
										// ball modifier, 1 for ultimate, and 2 then 3 for
										// passives, each filled only if empty.
										if( skillMetaData.IsValidForHero(hr) && player.GetHeroIdWhoEquippedSkill( skillMetaData.ID ) <= 0)
										{
											if( skillMetaData.SkillGenre == SkillMetaData.Genre.ballModifier )
											{
												//bmodifier  slot
												HeroSkilData ball_mod_skill = hr.GetBallModifierSkill();
												
												if( String.IsNullOrEmpty( ball_mod_skill.id ) )
												{
													hr.EquipSkill( skillMetaData, 0, level );
													
													continue;
												}
											}
											
											
											if(  skillMetaData.SkillGenre == SkillMetaData.Genre.ultimate )
											{
												
												//ultimate slot
												if( String.IsNullOrEmpty( hr.GetUltimateSkill().id ) )
												{
													hr.EquipSkill( skillMetaData, 1, level );
													
													continue;
												}
											}
											
											
											if( skillMetaData.SkillGenre == SkillMetaData.Genre.passive )
											{
												//passive slot 1
												if( String.IsNullOrEmpty( hr.GetPassiveSkills() [ 0 ].id ) )
												{
													hr.EquipSkill( skillMetaData, 2, level );
												}
												//passive slot 2
												else if( String.IsNullOrEmpty( hr.GetPassiveSkills() [ 1 ].id ) )
												{
													hr.EquipSkill( skillMetaData, 3, level );
												}
											}
										}
									}
								}
								
							}
						}
					}
					
				}
				else
				{
                    // XP potions pass false as the last IconName argument.
                    bool isPot = item.Type == ItemType.xpPotion;
					
					UI_RewardPanel.IconName ui_itemIcon = new UI_RewardPanel.IconName( item.GetIconSprite(), item.GetDisplayName(), grantItemResult.itemList[ i ].amount, !isPot );
					UI_RewardPanel.Instance.addList( ui_itemIcon );
				}
			}

			// All collected skills are sent in one call after the loop.
			PlayFabManager.Instance.AddSkills( skillInBundleList, true );

			yield return new WaitForSeconds( 0.2f );
			// The short delay comes before the loading panel is hidden and the reward panel is
			// shown.
			UIGlobalCanvas.Instance.iapLoadingPanel.hide();

			if (UI_RewardPanel.Instance != null)
            {
				UI_RewardPanel.Instance.showPanel();
            }

			// Duplicate heroes are consumed only when the bundle granted a hero item.
			if( getHeroItem )
				PlayFabManager.Instance.CosumeDuplicatedHero( true );
		}
		
	}
	#endregion


	#region Tag Checker
	public bool hasTag( StoreItem item, string tag )
	{
		// Throws if the catalog has no item with this id.
		if( PlayFabManager.Instance.getCatalogItem(item.ItemId ).Tags.Contains( tag ) )
		{
			return true;
		}
		
		return false;
	}
	#endregion

	/// <summary>
	/// Hooks with empty bodies here; setCannotPurchase is called after buying a Pass bundle.
	/// </summary>
	public virtual void setCanPurchase()
	{

	}

	public virtual void setCannotPurchase()
	{
		
	}

}
