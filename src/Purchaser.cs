using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections;
using System;

/// <summary>
/// Unity IAP listener: registers products, starts purchases, validates Google Play receipts through
/// PlayFabManager with timed retries, then raises the static success or failure events.
/// </summary>
public class Purchaser : Singleton<Purchaser>, IStoreListener
{
    #region Variables

    /// <summary>
    /// Prefix added to every product id in addProduct and BuyRealMoneyItem and cut off again with
    /// Remove(0, Length) before ids are reported, so all these sites must agree on it.
    /// </summary>
    private static string kGenericProductName = string.Empty;
    private static string kProductNameAppleSubscription = string.Empty;
    private static string kProductNameGooglePlaySubscription = string.Empty;

    /// <summary>
    /// Static and set only in OnInitialized; IsInitialized and storeController read these.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
    private ConfigurationBuilder builder;
    Product product;
    /// <summary>
    /// Set whenever a product is added; cleared by either initialization result.
    /// </summary>
    bool needReinitialize;
    public bool promotionItem;
    private enum PurchaseStatus { none, waiting, success, fail }
    private PurchaseStatus currentPurchaseStatus;

    public delegate void OnPurchaserInitalizedCallback(bool success);
    public OnPurchaserInitalizedCallback onPurchaserInitalizedCallback;

    public delegate void OnPurchaserCallback(string productID);
    static OnPurchaserCallback purchaserCallback;

    public delegate void OnPurchaserFailed(string productID, string reason);
    static OnPurchaserFailed purchaserFailCallback;

    private Coroutine repeatValidationCoroutine;
    /// <summary>
    /// Counts waits done by ProcessPurchaseCoroutine; ValidationFail gives up only once it reaches
    /// maxRetryTimes.
    /// </summary>
    int retryTimes = 0;
    int maxRetryTimes = 5;
    /// <summary>
    /// Seconds to wait after each attempt. Only indices 0 to maxRetryTimes-1 are read, so with 5
    /// the waits are 20, 20, 20, 40, 40 (140 s in all). The list must keep at least maxRetryTimes
    /// entries.
    /// </summary>
    private System.Collections.Generic.List<int> intervals = new System.Collections.Generic.List<int>() { 20, 20, 20, 40, 40, 40, 40, 40, 60 };
    #endregion
    #region Base Purchaser Instance
    protected Purchaser()
    {
    }

    public static IStoreController storeController
    {
        get
        {
            return m_StoreController;
        }
    }

    /// <summary>
    /// IsInitialized must be tested before storeController.products, because the controller is null
    /// until OnInitialized.
    /// </summary>
    public bool NeedReinitialize
    {
        get
        {
            return needReinitialize || !IsInitialized() || storeController.products == null || storeController.products.all == null || storeController.products.all.Length == 0;
        }
    }
    #endregion

    #region Delegate
    /// <summary>
    /// Lock-free add and remove: CompareExchange repeats until no other thread changed the delegate
    /// between the read and the write, so a concurrent subscription is not lost.
    /// </summary>
    public static event OnPurchaserCallback onPurchaserCallback
    {
        add
        {
            OnPurchaserCallback tempHandler, handler = purchaserCallback;
            do
            {
                tempHandler = handler;
                handler = System.Threading.Interlocked.CompareExchange(ref purchaserCallback, (OnPurchaserCallback)System.Delegate.Combine(tempHandler, value), handler);
            } while (handler != tempHandler);
        }
        remove
        {
            OnPurchaserCallback tempHandler, handler = purchaserCallback;
            do
            {
                tempHandler = handler;
                handler = System.Threading.Interlocked.CompareExchange(ref purchaserCallback, (OnPurchaserCallback)System.Delegate.Remove(tempHandler, value), handler);
            } while (handler != tempHandler);
        }
    }

    public static event OnPurchaserFailed onPurchaserFailCallback
    {
        add
        {
            OnPurchaserFailed tempHandler, handler = purchaserFailCallback;
            do
            {
                tempHandler = handler;
                handler = System.Threading.Interlocked.CompareExchange(ref purchaserFailCallback, (OnPurchaserFailed)System.Delegate.Combine(tempHandler, value), handler);
            } while (handler != tempHandler);
        }
        remove
        {
            OnPurchaserFailed tempHandler, handler = purchaserFailCallback;
            do
            {
                tempHandler = handler;
                handler = System.Threading.Interlocked.CompareExchange(ref purchaserFailCallback, (OnPurchaserFailed)System.Delegate.Remove(tempHandler, value), handler);
            } while (handler != tempHandler);
        }
    }
    #endregion

    /// <summary>
    /// builder exists only from Start on; addProduct and InitializePurchasing dereference it.
    /// </summary>
    void Start()
    {
        builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
    }

    /// <summary>
    /// Replaces any earlier callback; it is called with true or false once initialization reports
    /// back.
    /// </summary>
    public void InitPurchaser(OnPurchaserInitalizedCallback callback)
    {
        onPurchaserInitalizedCallback = callback;
        InitializePurchasing();
    }

    #region Initial
    /// <summary>
    /// A definition already in the builder is not added twice. needReinitialize tells callers to
    /// run InitializePurchasing again.
    /// </summary>
    public void addProduct(string itemName, ProductType productType)
    {
        itemName = string.Format("{0}{1}", kGenericProductName, itemName);

        if (builder.products.Count == 0)
        {
            builder.AddProduct(itemName, productType);
            needReinitialize = true;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.LOW))
                Debug.LogFormat("<color=cyan>[Purchaser]</color>: Added {0} to purchaser list", itemName);
        }
        else if (!builder.products.Contains(new ProductDefinition(itemName, productType)))
        {
            builder.AddProduct(itemName, productType);
            needReinitialize = true;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.LOW))
                Debug.LogFormat("<color=cyan>[Purchaser]</color>: Added {0} to purchaser list", itemName);
        }
    }

    /// <summary>
    /// Same as above with store-specific ids; the duplicate check ignores ids.
    /// </summary>
    public void addProduct(string itemName, ProductType productType, IDs ids)
    {
        itemName = string.Format("{0}{1}", kGenericProductName, itemName);

        if (builder.products.Count == 0)
        {
            builder.AddProduct(itemName, productType, ids);
            needReinitialize = true;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.LOW))
                Debug.LogFormat("<color=cyan>[Purchaser]</color>: Added {0} to purchaser list", itemName);
        }
        else if (!builder.products.Contains(new ProductDefinition(itemName, productType)))
        {
            builder.AddProduct(itemName, productType, ids);
            needReinitialize = true;
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.LOW))
                Debug.LogFormat("<color=cyan>[Purchaser]</color>: Added {0} to purchaser list", itemName);
        }
    }

    /// <summary>
    /// Asynchronous; the result arrives in OnInitialized or OnInitializeFailed.
    /// </summary>
    public void InitializePurchasing()
    {
        // Initialize Unity IAP with our predefine set. Only called after we have added all our products
        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }
    #endregion

    #region Buys Methods
    /// <summary>
    /// Shows the loading panel first; every early failure in BuyProductID hides it again.
    /// </summary>
    public void BuyRealMoneyItem(string productID)
    {
        UIGlobalCanvas.Instance.iapLoadingPanel.display();
        productID = string.Format("{0}{1}", kGenericProductName, productID);
        // Store products are registered under the prefixed id, so lookup needs it too.
        BuyProductID(productID);
    }
    /// <summary>
    /// Buy ProductID:  It should be called when the user clicking on a button
    /// </summary>
    void BuyProductID(string productId)
    {
        // If Purchasing has been initialized 
        // we try to fetch the designed product to buy byh our productId in param.
        if (IsInitialized())
        {
            // Get the product
            product = m_StoreController.products.WithID(productId);

            // If it is good and available for purchasing, then initiating purchase steps
            if (product != null && product.availableToPurchase)
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
                    Debug.Log(string.Format("<color=cyan>[Purchaser]</color>:Purchasing product asychronously: '{0}'", product.definition.id));

                // buy the product with a purchase ordering from Store.
                m_StoreController.InitiatePurchase(product);
            }
            else if (product != null && !product.availableToPurchase)
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
                    Debug.Log("<color=cyan>[Purchaser]</color>:BuyProductID: FAIL. Not purchasing product, not available for purchase");

                // Show error message that product is not available for purchase
                UIGlobalCanvas.Instance.ShowLog(TextDatabase.Instance.uielementData.error_iap_notAvailable, this, confirmText: "confirm");
                UIGlobalCanvas.Instance.iapLoadingPanel.hide();
            }
            else
            {
                if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
                    Debug.Log("<color=cyan>[Purchaser]</color>:BuyProductID: FAIL. Not purchasing product, not found");

                // Show error message that the product is not found
                UIGlobalCanvas.Instance.ShowLog(TextDatabase.Instance.uielementData.error_iap_noProduct, this, confirmText: "confirm");
                UIGlobalCanvas.Instance.iapLoadingPanel.hide();
            }
        }
        // Otherwise ...
        else
        {
            // ... report the product look-up failure situation  
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
                Debug.Log("<color=cyan>[Purchaser]</color>:BuyProductID FAIL. Not initialized.");

            // Show error message 
            UIGlobalCanvas.Instance.ShowLog(TextDatabase.Instance.uielementData.error_iap_notAvailable, this, confirmText: "confirm");
            UIGlobalCanvas.Instance.iapLoadingPanel.hide();
        }
    }
    /// <summary>
    /// Restore purchase for ios
    /// </summary>
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and halt
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
                Debug.Log("<color=cyan>[Purchaser]</color>:RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
                Debug.Log("<color=cyan>[Purchaser]</color>:RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. 
            // Expect a confirmation response in the Action<bool> below, and ProcessPurchase if there are previously
            // purchased products to restore.
            apple.RestoreTransactions((result) =>
                     {
                         // The first phase of restoration. 
                         // This handler is called once for each restored product.
                         // In general you should wait until restoration is complete before making
                         // your products available to the user.
                         if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
                             Debug.Log("<color=cyan>[Purchaser]</color>:RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
                     });
        }
        // Otherwise ...
        else
        {
            // ... inform the user that purchase recovery is not supported on this platform
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
                Debug.Log("<color=cyan>[Purchaser]</color>:RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }
    #endregion

    #region IStoreListener 
    /// <summary>
    /// Storing both references makes IsInitialized true; needReinitialize is cleared before the
    /// caller hears of success.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
            Debug.Log("<color=cyan>[Purchaser]</color>:OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
        needReinitialize = false;

        foreach (Product p in controller.products.all)
        {
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.LOW))
                Debug.Log("<color=cyan>[Purchaser]</color>" + p.metadata.localizedPrice + ", " + p.metadata.localizedPriceString + ", " + p.metadata.localizedTitle);
        }
        if (onPurchaserInitalizedCallback != null)
            onPurchaserInitalizedCallback(true);
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
            Debug.Log("<color=cyan>[Purchaser]</color>:OnInitializeFailed InitializationFailureReason:" + error);

        // Cleared on failure too, so NeedReinitialize then rests on IsInitialized alone.
        needReinitialize = false;

        if (onPurchaserInitalizedCallback != null)
            onPurchaserInitalizedCallback(false);
    }

    /// <summary>
    /// Called when a purchase completes.
    /// May be called at any time after OnInitialized().
    /// </summary>
    /// <param name="args"> Store PurchaseEventArgs</param>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // Determine if the product bought by the user is available for our product list  
        bool validPurchase = false;
        // Only ids registered through addProduct count; the match is exact and case-sensitive.
        foreach (var item in builder.products)
        {

            if (string.Equals(args.purchasedProduct.definition.id, item.id, StringComparison.Ordinal))
            {
                validPurchase = true;
            }
        }

        // If it was a successful validation, then ...
        if (validPurchase && args.purchasedProduct.hasReceipt)
        {
            // ... start validating the receipt
            repeatValidationCoroutine = StartCoroutine(ProcessPurchaseCoroutine(args));
            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
                Debug.Log(string.Format("<color=cyan>[Purchaser]</color>:ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id.Remove(0, kGenericProductName.Length)));
        }
        // ... otherwise report the situation
        else
        {
            // Raised for an unregistered product or one without a receipt; the reported id has the
            // prefix removed.
            if (purchaserFailCallback != null)
                purchaserFailCallback(args.purchasedProduct.definition.id.Remove(0, kGenericProductName.Length), string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));

            if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
                Debug.Log(string.Format("<color=cyan>[Purchaser]</color>:ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
        }

        // Return a flag indicating wither this product has completely been received, or if the application needs  
        // to be reminded of this purchase at next app launch. We presume we always complete it so that the game can receive that item.
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// JsonUtility maps fields by name, so these names must match the receipt's JSON keys exactly.
    /// </summary>
    private struct ReceiptJSON
    {
        public string Store;
        public string TransactionID;
        public string Payload;
    }

    /// <summary>
    /// Payload is itself a JSON string holding the Google Play receipt and its signature, parsed a
    /// second time.
    /// </summary>
    private struct PayloadGP
    {
        public string json;
        public string signature;
    }

    /// <summary>
    /// Sends a validation request on each pass while the status is waiting and stops once a
    /// callback sets success or fail. i runs 0 to 5, so up to six requests are sent.
    /// </summary>
    IEnumerator ProcessPurchaseCoroutine(PurchaseEventArgs args)
    {
        currentPurchaseStatus = PurchaseStatus.waiting;

        ReceiptJSON r = JsonUtility.FromJson<ReceiptJSON>(args.purchasedProduct.receipt);
        // The Product ID
        // Check receipt as official receipt type
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
            Debug.Log("Process purchase. Price: " + args.purchasedProduct.metadata.localizedPrice + " String: " + args.purchasedProduct.metadata.localizedPriceString);

        for (int i = 0; i <= maxRetryTimes; ++i)
        {
            if (currentPurchaseStatus == PurchaseStatus.waiting)
            {
                // Building receipt
                PayloadGP payload = JsonUtility.FromJson<PayloadGP>(r.Payload);
                var request = new PlayFab.ClientModels.ValidateGooglePlayPurchaseRequest()
                {
                    ReceiptJson = payload.json,              // Original JSON string of the Google Play receipt
                    CurrencyCode = args.purchasedProduct.metadata.isoCurrencyCode,            // ISO 4217 code of currency for the purchased item
                    PurchasePrice = (uint)args.purchasedProduct.metadata.localizedPrice,   // Purchase price of the item
                    Signature = payload.signature
                };
                // Call api to validate
                PlayFabManager.Instance.ValidateReceipt(request, ValidationSuccess, ValidationFail, args);
            }
            else if (currentPurchaseStatus == PurchaseStatus.success || currentPurchaseStatus == PurchaseStatus.fail)
            {
                break;
            }

            // No wait after the last attempt, so intervals is never read at maxRetryTimes.
            if (i < maxRetryTimes)
            {
                yield return new WaitForSecondsRealtime(intervals[i]);
                // A request's failure normally arrives during the following wait, while retryTimes
                // still equals that request's index; so only the failure of the last request
                // reaches the give-up branch in ValidationFail.
                retryTimes++;
            }
        }
    }

    /// <summary>
    /// Call back handle in the case that a product purchasing is failed.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        string productId = string.Empty;
        try
        {
            // Remove throws if the id is shorter than the prefix; productId then stays empty.
            productId = product.definition.id.Remove(0, kGenericProductName.Length);
        }
        catch
        {

        }
        if (purchaserFailCallback != null)
            purchaserFailCallback(productId, string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        if (DebugLogUtility.CanDisplayLog(DebugLogUtility.LogGenre.IAP, DebugLogUtility.Degree.HIGH))
            Debug.Log(string.Format("<color=cyan>[Purchaser]</color>:OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
    }

    #endregion

    public void ConfirmPendingPurchase()
    {
    }

    #region Validation Callbacks
    /// <summary>
    /// Ends the retry loop and resets the counter so the next purchase starts from zero.
    /// </summary>
    void ValidationSuccess(PurchaseEventArgs args)
    {
        currentPurchaseStatus = PurchaseStatus.success;

        if (repeatValidationCoroutine != null)
            StopCoroutine(repeatValidationCoroutine);

        retryTimes = 0;

        string productTranslatedId = args.purchasedProduct.definition.id.Remove(0, kGenericProductName.Length);
        // Same truncation as the request price: 4.99 is reported as 4.
        int price = (int)args.purchasedProduct.metadata.localizedPrice;
        string currency = args.purchasedProduct.metadata.isoCurrencyCode;

        AnalyticsManager.SendIapEvent(
        productTranslatedId, price, currency, GlobalGameController.Instance.CurrentPlayer.ValueToDate, promotionItem);

        if (purchaserCallback != null)
            purchaserCallback(productTranslatedId);
    }
    void ValidationFail(string reason, PlayFab.PlayFabErrorCode code)
    {
        // Sending the same receipt again cannot succeed, so retries end at once and the user is
        // told the purchase may still have gone through.
        if (code == PlayFab.PlayFabErrorCode.ReceiptAlreadyUsed)
        {
            currentPurchaseStatus = PurchaseStatus.fail;

            if (repeatValidationCoroutine != null)
                StopCoroutine(repeatValidationCoroutine);

            retryTimes = 0;

            UIGlobalCanvas.Instance.ShowLog(TextDatabase.Instance.uielementData.info_iapfailbutmightsuccess, this, confirmText: "confirm");
            UIGlobalCanvas.Instance.iapLoadingPanel.hide();
        }
        else
        {
            // Retry to connect to our server
            if (retryTimes >= maxRetryTimes)
            {
                currentPurchaseStatus = PurchaseStatus.fail;

                if (repeatValidationCoroutine != null)
                    StopCoroutine(repeatValidationCoroutine);

                retryTimes = 0;

                // Show error message retry until success
                UIGlobalCanvas.Instance.ShowLog(reason, this, confirmText: "confirm");
                UIGlobalCanvas.Instance.iapLoadingPanel.hide();
            }
        }
    }
    #endregion
}
