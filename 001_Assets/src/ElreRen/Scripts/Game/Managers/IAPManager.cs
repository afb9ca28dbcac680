/*
 * Drives in-app purchases on top of ZalnoviaStore. Awake creates the store singleton, subscribes
 * to its setup, purchase and restore events, registers the inspector-configured IAP products and
 * requests the product list. ChangeState tracks progress from waiting for products through to the
 * outcome of the current purchase, and m_sPurchaseProductID holds the product being bought between
 * the start and end events. Query methods read a product's reward, price and offer timing from the
 * store by id, returning false with placeholder out values for unknown ids. Restore events show
 * localised system dialogs.
 */
using System;
using UnityEngine;

public partial class IAPManager : ZalnoviaSingleton<IAPManager>
{
    /// <summary>
    /// States move forward through ChangeState, which ignores a transition to the state already
    /// held.
    /// </summary>
    private enum EState
    {
        k_eNone,
        k_eWaitForProductList,
        k_eProductListReceived,
        k_ePurchaseStarted,
        k_ePurchaseComplete,
        k_ePurchaseFailed,
        k_ePurchaseCancelled
    }


    /// <summary>
    /// Registered with the store in StartStore; these IAP entries carry the offer fields that
    /// GetIAPIsOfferActiveNow and GetIAPOfferIfActive read.
    /// </summary>
    public IAP[] m_IAPProducts;
    public bool m_bIAPManagerLogging = true;

    EState m_eCurrState = EState.k_eNone;

    /// <summary>
    /// Set by OnPurchaseStart and cleared when the product list arrives and when a purchase
    /// completes, fails or is cancelled.
    /// </summary>
    string m_sPurchaseProductID = string.Empty;

    public void StartStore()
    {
        ZalnoviaSingleton<ZalnoviaStore>.Create();
        ZalnoviaStore.Get.StoreSetup += OnStoreSetup;
        ZalnoviaStore.Get.PurchaseStart += OnPurchaseStart;
        ZalnoviaStore.Get.PurchaseComplete += OnPurchaseComplete;
        ZalnoviaStore.Get.PurchaseHasFailed += OnPurchaseFailed;
        ZalnoviaStore.Get.PurchaseIsCancelled += OnPurchaseCancelled;
        ZalnoviaStore.Get.RestoreStarted += OnRestoreStarted;
        ZalnoviaStore.Get.RestoreFailed += OnRestoreFailed;

        if (m_IAPProducts != null)
        {
            for (int i = 0; i < m_IAPProducts.Length; ++i)
            {
                ZalnoviaStore.Get.AddProduct(m_IAPProducts[i]);
            }
        }

        // The initial state is k_eNone, so this transition always runs on the first call and sends
        // the product-list request.
        ChangeState(EState.k_eWaitForProductList);
    }

    public void StopStore()
    {
        // Guarded by Exists, unlike StartStore, so the handlers are removed only when a store is
        // present.
        if (ZalnoviaStore.Exists)
        {
            ZalnoviaStore.Get.StoreSetup -= OnStoreSetup;
            ZalnoviaStore.Get.PurchaseStart -= OnPurchaseStart;
            ZalnoviaStore.Get.PurchaseComplete -= OnPurchaseComplete;
            ZalnoviaStore.Get.PurchaseHasFailed -= OnPurchaseFailed;
            ZalnoviaStore.Get.PurchaseIsCancelled -= OnPurchaseCancelled;
            ZalnoviaStore.Get.RestoreStarted -= OnRestoreStarted;
            ZalnoviaStore.Get.RestoreFailed -= OnRestoreFailed;

            ZalnoviaSingleton<ZalnoviaStore>.Destroy();
        }
    }

    public bool IsIAPAvailable(string sProductId)
    {
        // Needs both a finished store setup and the product being present, so this is false until
        // the store has been set up.
        return ZalnoviaSingleton<ZalnoviaStore>.Get.IsStoreSetup && ZalnoviaStore.Get.IsProductAvailableInStore(sProductId);
    }

    public bool GetIAPReward(string sProductId, out string sRewardCurrency, out int nRewardQuantity)
    {
        sRewardCurrency = null;
        nRewardQuantity = -1;

        ZalnoviaStore.Product product = ZalnoviaStore.Get.GetProduct(sProductId);
        if (product == null) return false;

        sRewardCurrency = product.m_sGameItem;
        nRewardQuantity = product.m_nQuantity;

        return true;
    }

    public bool GetIAPFormattedPrice(string sProductId, out string sFormattedPrice)
    {
        sFormattedPrice = null;

        ZalnoviaStore.Product product = ZalnoviaStore.Get.GetProduct(sProductId);
        if (product == null) return false;

        // The store's formatted price is preferred. Otherwise the reference currency code is
        // prefixed to the reference price: code "USD" and price "0.99" give "USD0.99".
        if (!string.IsNullOrEmpty(product.m_sFormattedPrice))
        {
            sFormattedPrice = product.m_sFormattedPrice;
        }
        else
        {
            sFormattedPrice = ZalnoviaSingleton<ZalnoviaStore>.Get.ReferenceCurrencyCode + product.m_sReferencePrice;
        }

        return true;
    }

    public bool GetIAPReferencePrice(string sProductId, out string sReferencePrice)
    {
        sReferencePrice = null;

        ZalnoviaStore.Product product = ZalnoviaStore.Get.GetProduct(sProductId);
        if (product == null) return false;

        sReferencePrice = product.m_sReferencePrice;

        return true;
    }

    public bool GetIAPIsOfferActiveNow(string sProductId)
    {
        var product = ZalnoviaStore.Get.GetProduct(sProductId);
        // Only IAP products carry offer data; any other product type reports no active offer.
        if (product == null || !(product is IAP))
        {
            return false;
        }

        var offer = product as IAP;
        return offer.IsOfferActiveNow;
    }

    public bool GetIAPOfferIfActive(string sProductId, out int nOriginalQuantity, out int nOfferPercentage, out string sOfferExpiryTime)
    {
        nOriginalQuantity = -1;
        nOfferPercentage = -1;
        sOfferExpiryTime = null;

        var product = ZalnoviaSingleton<ZalnoviaStore>.Get.GetProduct(sProductId);
        if (product == null || !(product is IAP))
        {
            return false;
        }

        var offer = product as IAP;
        if (!offer.IsOfferActiveNow)
        {
            return false;
        }

        nOriginalQuantity = offer.m_nQuantity;
        nOfferPercentage = offer.m_nOfferPercentage;

        // An end date of DateTime.MaxValue means an open-ended offer, and the expiry string then
        // stays null. A remaining 1 day, 2 h, 3 min and 4 s formats as "01D 02:03:04". Local time
        // is used, which matches IsOfferActiveNow.
        if (offer.m_offerPeriodEndDate < DateTime.MaxValue)
        {
            var duration = offer.m_offerPeriodEndDate - DateTime.Now;
            sOfferExpiryTime = string.Format("{0:00}D {1:00}:{2:00}:{3:00}", duration.Days, duration.Hours, duration.Minutes, duration.Seconds);
        }

        return true;
    }

    /// <summary>
    /// Returns only whether the store accepted the start; the outcome arrives later through the
    /// purchase events.
    /// </summary>
    public bool StartIAPPurchase(string sProductId)
    {
        return ZalnoviaSingleton<ZalnoviaStore>.Get.StartPurchaseStoreProduct(sProductId);
    }

    #region Unity
    void Awake()
    {
        StartStore();
    }

    void OnDestroy()
    {
        StopStore();
    }
    #endregion


    #region Private Methods
    /// <summary>
    /// Compiled out, calls included, unless DEVELOPMENT is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEVELOPMENT")]
    void IAPManagerLog(string sMessage)
    {
        if (m_bIAPManagerLogging)
        {
            ZalnoviaCore.Log("IAPManager: " + sMessage, "IAPManager");
        }
    }

    void ChangeState(EState eNewState)
    {
        // Because a repeated state is ignored, re-entering k_eWaitForProductList does not request
        // the list again. Only the wait and list-received states have side effects.
        if (eNewState == m_eCurrState) return;

        switch (eNewState)
        {
            case EState.k_eWaitForProductList:
                {
                    ZalnoviaSingleton<ZalnoviaStore>.Get.RequestProductList(false);
                }
                break;
            case EState.k_eProductListReceived:
                {
                    m_sPurchaseProductID = string.Empty;
                }
                break;
            case EState.k_ePurchaseStarted:
                {

                }
                break;
            case EState.k_ePurchaseComplete:
                {

                }
                break;
            case EState.k_ePurchaseFailed:
                {

                }
                break;
            case EState.k_ePurchaseCancelled:
                {

                }
                break;
        }

        m_eCurrState = eNewState;
    }

    void OnStoreSetup()
    {
        ChangeState(EState.k_eProductListReceived);
    }

    void OnPurchaseStart(string sProductID)
    {
        m_sPurchaseProductID = sProductID;
        ChangeState(EState.k_ePurchaseStarted);
    }

    void OnPurchaseComplete(string sProductID, bool bIsActualSale)
    {
        // Only actual sales that follow a started purchase move to k_ePurchaseComplete; the
        // product id is cleared either way.
        if (bIsActualSale)
        {
            if (m_eCurrState == EState.k_ePurchaseStarted)
            {
                ChangeState(EState.k_ePurchaseComplete);
            }
        }

        m_sPurchaseProductID = string.Empty;
    }

    void OnPurchaseFailed()
    {
        if (m_eCurrState == EState.k_ePurchaseStarted)
        {
            ChangeState(EState.k_ePurchaseFailed);
        }

        m_sPurchaseProductID = string.Empty;
    }

    void OnPurchaseCancelled()
    {
        // Unlike a failure, a cancellation changes state whatever the current state is.
        ChangeState(EState.k_ePurchaseCancelled);
        m_sPurchaseProductID = string.Empty;
    }

    void OnRestoreStarted()
    {
        const string sTITLE = "RESTORE_PURCHASES_TITLE";
        const string sBODY = "RESTORE_PURCHASES_BODY";
        const string sOK = "BUTTON_OK";

        var title = ZalnoviaCore.Localise(sTITLE);
        var body = ZalnoviaCore.Localise(sBODY);
        var ok = ZalnoviaCore.Localise(sOK);
        // Shows an OK-only dialog; the callback ignores which button was pressed.
        ZalnoviaCore.ShowSystemDialog(title, body, ok, null, (bOK) => { });
    }

    void OnRestoreFailed()
    {
        const string sTITLE = "LOGIN_FAIL";
        const string sBODY = "NOT_ONLINE";
        const string sOK = "BUTTON_OK";

        var title = ZalnoviaCore.Localise(sTITLE);
        var body = ZalnoviaCore.Localise(sBODY);
        var ok = ZalnoviaCore.Localise(sOK);
        ZalnoviaCore.ShowSystemDialog(title, body, ok, null, (bOK) => { });
    }
    #endregion
}
