/*
 * Runs the energy refill panel. While its foreground is shown, a half-second loop copies the
 * vitality balance, refresh timers and refill price from PlayFabManager into the texts and
 * switches between the active and inactive refill buttons. The loop also sets canPurchase and
 * purchasePrice. OnRefillPressed reads these to either start a cloud-script purchase or open the
 * quick-buy panel. A finished rewarded ad instead adds one "VT" directly. While
 * energyPurchasesAttempted is below MAX_FREEENERGY, refills use the free item and send a gem price
 * of 0; after that the price is computed from the daily counter.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using PlayFab;
using PlayFab.ClientModels;

using UnityEngine.Advertisements;

using System.Collections.Generic;
using System.Collections;

public class UI_EnergyPanel : UI_Panel
{


    #region Properties
    public Text textbox;
    public TextMeshProUGUI priceText,
                           inactivePriceText;
    public Text resetTextbox;
    public Image priceImage;
    public Button videoButton,
                  refillButton;
    public GameObject activeVideoButton,
                      deactiveVideoButton,
                      activeRefillButton,
                      deactiveRefillButton,
                      chooseVTPanelPrefab;

    private bool IsVitalityEmpty
    {
        get
        {
            return GlobalGameController.Instance.CurrentPlayer.bank[ItemType.vitality] <= 0;
        }
    }

    private bool IsVitalityFull
    {
        get
        {
            return GlobalGameController.Instance.CurrentPlayer.bank[ItemType.vitality] >= GlobalGameController.Instance.CurrentGlobalSetting.MAX_VITALITY;
        }
    }

    /// <summary>
    /// Starts at -1000 so that, against any real balance other than that, the first loop pass sees
    /// a change and computes a price.
    /// </summary>
    private int storedGemAmount = -1000;
    /// <summary>
    /// This is set by the loop and read by OnRefillPressed. If it is false, a refill tap opens the
    /// quick-buy panel instead of buying.
    /// </summary>
    private bool canPurchase;
    /// <summary>
    /// Stops the loop from requesting the currency again every half second while the timer stays
    /// negative.
    /// </summary>
    private bool waitingForServerCallback = false;
    private float refreshTimer;

    private uint price;
    private int purchasePrice;
    #endregion

    #region Callbacks
    /// <summary>
    /// This is a one-shot handler. It clears the wait flag and unsubscribes itself, so the next
    /// negative timer can trigger one new request.
    /// </summary>
    void virtualCurrencyCallback()
    {
        waitingForServerCallback = false;
        PlayFabManager.onVirtualCurrencyReceived -= virtualCurrencyCallback;

    }
    #endregion

    private IEnumerator updateCoroutine()
    {
        // The loop ends when the foreground is hidden. showPanel starts it again.
        while (foreground.activeSelf)
        {
            if (PlayFabManager.Instance != null && GlobalGameController.Instance.CurrentPlayer != null)
            {

                // The refresh timer is split into hours, minutes and seconds. For example, 3725
                // seconds shows as 01:02:05.
                resetTextbox.text = string.Format("{0} {1:D2}:{2:D2}:{3:D2}",
                                                  Singleton<TextDatabase>.Instance.uielementData.energyPriceReset,
                                                  (int)Mathf.Floor(PlayFabManager.Instance.refreshTimer / 3600f),
                                                  (int)Mathf.Floor(PlayFabManager.Instance.refreshTimer % 3600f / 60f),
                                                  (int)Mathf.Floor(PlayFabManager.Instance.refreshTimer % 3600f % 60f));

                refreshTimer = PlayFabManager.Instance.vitalityRefreshTimer;

                // A negative vitality timer triggers a currency refresh from the server. The
                // handler is subscribed so the flag is cleared when the data arrives.
                if (refreshTimer < 0 && !waitingForServerCallback)
                {
                    PlayFabManager.Instance.getVirtualCurrency(true);
                    waitingForServerCallback = true;
                    PlayFabManager.onVirtualCurrencyReceived += virtualCurrencyCallback;
                }

                // Full vitality: refill is disabled and the next price is only displayed. For
                // example, with energyPurchasesAttemptedToday at 2, the price is 40 + 2 × 25 = 90.
                if (IsVitalityFull)
                {
                    activeVideoButton.SetActive(false);
                    activeRefillButton.SetActive(false);

                    deactiveRefillButton.SetActive(true);

					if (GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted < GlobalGameController.Instance.CurrentGlobalSetting.MAX_FREEENERGY)//the player can get first few refills only for the price of FREE
						PlayFabManager.Instance.setTextPrice(inactivePriceText, priceImage, PlayFabManager.Instance.miscItemData.energyPanelVitalityItem_Free);
					else
					{
						purchasePrice = 40 + GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttemptedToday * 25;//price starts at 40 gems and increases by 25 gems on each refill
						if (purchasePrice > 9999999)
							purchasePrice = 9999999;
						inactivePriceText.text = purchasePrice.ToString();
						inactivePriceText.color = UI_Global_PriceColorImage
							.Instance.getColorFromCodePrice("GM", purchasePrice);					
					}

                    textbox.text = Singleton<TextDatabase>.Instance.uielementData.energyisfull;

                    canPurchase = false;
                }
                else if (refreshTimer > 0 || IsVitalityEmpty || GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted < GlobalGameController.Instance.CurrentGlobalSetting.MAX_FREEENERGY)
                {
                    textbox.text = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                                (int)(refreshTimer / 3600f),
                                                (int)(refreshTimer % 3600f / 60f),
                                                (int)(refreshTimer % 3600f % 60f));
                    if (storedGemAmount != GlobalGameController.Instance.CurrentPlayer.bank[ItemType.gems])
                    {
                        storedGemAmount = GlobalGameController.Instance.CurrentPlayer.bank[ItemType.gems];
						if (GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted < GlobalGameController.Instance.CurrentGlobalSetting.MAX_FREEENERGY)//the player can get first few refills only for the price of FREE
							canPurchase = PlayFabManager.Instance.setTextPrice(priceText, priceImage, PlayFabManager.Instance.miscItemData.energyPanelVitalityItem_Free);
						else
						{
							purchasePrice = 40 + GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttemptedToday * 25;//price starts at 40 gems and increases by 25 gems on each refill
							if (purchasePrice > 9999999)
								purchasePrice = 9999999;
							priceText.text = purchasePrice.ToString();
							priceText.color = UI_Global_PriceColorImage
								.Instance.getColorFromCodePrice("GM", purchasePrice);
							// Affordability is read from the price color: any color other than
							// tooPoorColor allows the purchase.
							canPurchase = (priceText.color != UI_Global_PriceColorImage.Instance.tooPoorColor);

						}
                        activeRefillButton.SetActive(true);
                        deactiveRefillButton.SetActive(false);
                    }
                }
                else
                {
                    // This is reached only when the timer is 0, vitality is neither full nor
                    // empty, and no free refills remain.
                    textbox.text = Singleton<TextDatabase>.Instance.uielementData.energyisfull;
                    canPurchase = false;

					if (GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted < GlobalGameController.Instance.CurrentGlobalSetting.MAX_FREEENERGY)//the player can get first few refills only for the price of FREE
						PlayFabManager.Instance.setTextPrice(inactivePriceText, priceImage, PlayFabManager.Instance.miscItemData.energyPanelVitalityItem_Free);
					else
					{
						purchasePrice = 40 + GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttemptedToday * 25;//price starts at 40 gems and increases by 25 gems on each refill
						if (purchasePrice > 9999999)
							purchasePrice = 9999999;
						inactivePriceText.text = purchasePrice.ToString();
						inactivePriceText.color = UI_Global_PriceColorImage
							.Instance.getColorFromCodePrice("GM", purchasePrice);
					}
				

                    activeRefillButton.SetActive(false);
                    deactiveRefillButton.SetActive(true);
                }

            }

            yield return new WaitForSeconds(0.5f);
        }
    }

    #region Button Methods
    public void OnVideoPressed()
    {
        var options = new ShowOptions();
        // The callback is set before the ad coroutine starts, so the result reaches
        // unityAdCallback.
        options.resultCallback = unityAdCallback;
        StartCoroutine(Singleton<UnityAdManager>.Instance.showSimpleAd(options));
    }

    void unityAdCallback(ShowResult result)
    {
        switch (result)
        {
            // A finished ad adds one "VT" and resets the vitality timer. Skipped or failed ads
            // only log the analytics event and show a message.
            case ShowResult.Finished:
                PlayFabManager.Instance.addCurrency("VT", 1);
                PlayFabManager.Instance.vitalityRefreshTimer = 0f;
                AnalyticsManager.otherVideoEvent("FreeVitality", true);

                hidePanel();

                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
                    Debug.Log("Video Completed. User Rewarded");
                break;
            case ShowResult.Skipped:
                AnalyticsManager.otherVideoEvent("FreeVitality", false);
                Singleton<UIGlobalCanvas>.Instance.ShowLog<UI_EnergyPanel>(
                        Singleton<TextDatabase>.Instance.uielementData.skip_video,
                        this);

                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
                    Debug.Log("Video was Skipped.");
                break;
            case ShowResult.Failed:
                AnalyticsManager.otherVideoEvent("FreeVitality", false);
                Singleton<UIGlobalCanvas>.Instance.ShowLog<UI_EnergyPanel>(
                        Singleton<TextDatabase>.Instance.uielementData.error_video,
                        this);

                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.UI, DebugLogUtility.Degree.MEDIUM))
                    Debug.Log("Video failed to show");
                break;
        }
    }

    public void OnRefillPressed()
    {
        // Taps are ignored while vitality is full.
        if (!IsVitalityFull)
        {
            if (canPurchase)
            {
                // The active button is swapped for the inactive one at once, so it cannot be
                // pressed again while the request runs. The error callback swaps it back.
                activeRefillButton.SetActive(false);
                deactiveRefillButton.SetActive(true);
                inactivePriceText.text = purchasePrice.ToString();
                inactivePriceText.color = UI_Global_PriceColorImage
                    .Instance.getColorFromCodePrice
                    ("GM", purchasePrice);

                PlayFabManager.Instance.displayLoadingPanel(false);
                executeCloudScriptPurchase();
            }
            else
            {
                // When the purchase is not affordable, the quick-buy panel opens with the current
                // gem price.
                UI_CanvasOverlay.Instance.QuickbuyPanel.showPanel("GM", purchasePrice);
            }
        }
    }

    #endregion

    #region PURCHASE
    public void onPurchaseCallback(bool successful)
    {
        #region Success Reward
        if (successful)
        {
            // get amount
            Dictionary<string, string> customData = PlayFabManager.Instance.deserializeitemIDCustomData(PlayFabManager.Instance.miscItemData.energyPanelVitalityItem.ItemId);
            string amountString;
            // If "Amount" is missing, amountString stays null. TryParse then fails and nothing is
            // added.
            customData.TryGetValue("Amount", out amountString);

            int amount = 0;
            if (int.TryParse(amountString, out amount))
            {
                // The amount is capped at the room left below MAX_VITALITY. For example, with a
                // maximum of 20, a balance of 15 and an Amount of 10, only 5 is added.
                amount = Mathf.Min(amount, GlobalGameController.Instance.CurrentGlobalSetting.MAX_VITALITY - GlobalGameController.Instance.CurrentPlayer.bank[ItemType.vitality]);
                PlayFabManager.Instance.addCurrency("VT", amount);
                PlayFabManager.Instance.vitalityRefreshTimer = 0f;
            }

        }
        #endregion
        else
        {
            // The loading panel is hidden only on failure. On success it is left as it is.
            PlayFabManager.Instance.hideLoadingPanel();
        }


        // The panel is hidden and the handler unsubscribed on both outcomes.
        hidePanel();
        PlayFabManager.onMiscPurchase -= onPurchaseCallback;
    }
    #endregion

    IEnumerator TutorialCoroutine()
    {
        // This runs once until hasChooseVT is set, or on every opening while testAllTutorials is
        // on.
        if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasChooseVT || Singleton<GlobalGameController>.Instance.testAllTutorials)
        {
            GameObject chooseVTPanel = Instantiate(chooseVTPanelPrefab) as GameObject;
            // Passing false for worldPositionStays makes the panel take its layout from the
            // foreground.
            chooseVTPanel.transform.SetParent(foreground.transform, false);
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d61a", false, false, 3);
            // The second dialog waits until the hasChooseVT flag turns true.
            yield return new WaitUntil(() => Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasChooseVT);
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d61b", false, true, 3);
        }
    }

    #region Panel Methods
    public override void showPanel()
    {
        base.showPanel();
        StartCoroutine(TutorialCoroutine());
        StartCoroutine(updateCoroutine());
    }

    public override void hidePanel()
    {
        // While the mentor is showing and hasChooseVT is still false, closing is refused so the
        // panel stays open for the tutorial step.
        if (Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing && !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasChooseVT)
        {
            return;
        }
        base.hidePanel();
    }
    #endregion


    public void executeCloudScriptPurchase()
	{

		// A free refill sends a gem price of 0 to the cloud script.
		if (GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted < GlobalGameController.Instance.CurrentGlobalSetting.MAX_FREEENERGY)
			purchasePrice = 0;

        // cloud script code
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest
        {
            FunctionName = "purchaseVitality",
            FunctionParameter = new
            {
                gem = purchasePrice
            },
            GeneratePlayStreamEvent = true
        };

        PlayFabManager.Instance.displayLoadingPanel(true);
        PlayFabClientAPI.ExecuteCloudScript(request,
            result =>
            {
				// On success, the free counter rises while it is below the limit; after that the
				// daily counter rises, which adds 25 to the next price.
				if (GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted < GlobalGameController.Instance.CurrentGlobalSetting.MAX_FREEENERGY)
					GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttempted++;
				else
					GlobalGameController.Instance.CurrentPlayer.currentSave.basicData.energyPurchasesAttemptedToday++;
                Activity.consumeItem_Add(ItemType.gems, string.Empty, purchasePrice);
                PlayFabManager.Instance.getVirtualCurrency(true);
                PlayFabManager.Instance.hideLoadingPanel();

                //upload playerlog and point
                Dictionary<string, string> titleData = new Dictionary<string, string>
                {
                { "basic" , JsonUtility.ToJson( GlobalGameController.Instance.CurrentPlayer.currentSave.basicData ) }
                };
                // basicData is uploaded as JSON under "basic" so the updated counters are stored
                // on the server.
                Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(titleData);
                hidePanel();
            }, error =>
            {
                PlayFabManager.Instance.getVirtualCurrency(true);
                PlayFabManager.Instance.hideLoadingPanel();
                Debug.LogError(error.ErrorMessage);
                // On error, the active button comes back only if vitality is still not full and
                // the purchase was affordable.
                if(!IsVitalityFull&&canPurchase)
                {
                    activeRefillButton.SetActive(true);
                    deactiveRefillButton.SetActive(false);
                }
            });
    }

    
}
