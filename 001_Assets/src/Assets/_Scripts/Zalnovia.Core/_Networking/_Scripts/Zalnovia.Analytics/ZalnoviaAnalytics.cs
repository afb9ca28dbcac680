// Stands in for the analytics providers (Fuse, GameAnalytics, Crashlytics, attribution): each event is printed with the providers it goes to; the A/B attributes are the defaults the game passes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ZalnoviaAnalytics : ZalnoviaSingleton<ZalnoviaAnalytics>
{
    [Flags]
    public enum EAnalyticsProvider
    {
        k_eNone = 0,
        k_eFuse = 1 << 0,
        k_gameAnalytics = 1 << 1,
        k_eAll = k_eFuse | k_gameAnalytics,
        k_MaskAll = ~0,
    }

    public EAnalyticsProvider m_eDefaultEventProviders = EAnalyticsProvider.k_eAll;

    public event Action ABTestDataReceived;

    private bool m_abTestDataPending;

    public static void StartSession()
    {
        Record("Session.Start", null, EAnalyticsProvider.k_eNone);
        // No provider sends A/B data: the defaults are the data, announced on the next frame as a provider would
        ZalnoviaSingleton<ZalnoviaAnalytics>.Get.m_abTestDataPending = true;
    }

    private void Update()
    {
        if (m_abTestDataPending)
        {
            m_abTestDataPending = false;
            ABTestDataReceived?.Invoke();
        }
    }

    public void InitAttribution()
    {
        Record("Attribution.Init", null, EAnalyticsProvider.k_eNone);
    }

    public static void DisplayNotifications(EAnalyticsProvider eProviders)
    {
        Debug.Log("[Analytics] No provider notifications to display for " + eProviders);
    }

    public void SetCrashlyticUserDetails(string sUserId, string sUserName, string sUserEmail)
    {
        Record("Crashlytics.User", new Dictionary<string, string> { { "UserId", sUserId ?? string.Empty }, { "UserName", sUserName }, { "UserEmail", sUserEmail } }, EAnalyticsProvider.k_eNone);
    }

    public static int GetABTestAttributeInt(string sAttribute, int nDefault, EAnalyticsProvider eProvider)
    {
        return nDefault;
    }

    public static bool GetABTestAttributeBool(string sAttribute, bool bDefault, EAnalyticsProvider eProvider)
    {
        return bDefault;
    }

    public static void AutoApplyABTestAttributes(EAnalyticsProvider eProvider)
    {
        Debug.Log("[Analytics] No A/B attributes received: defaults stay applied");
    }

    public static void ApplyABTestAttributes(EAnalyticsProvider eProvider)
    {
        Debug.Log("[Analytics] No A/B attributes received: defaults stay applied");
    }

    public static void Log(string sEvent, EAnalyticsProvider eProviders)
    {
        Record(sEvent, null, eProviders);
    }

    public static void Log(string sEvent, Dictionary<string, string> parameters, EAnalyticsProvider eProviders)
    {
        Record(sEvent, parameters, eProviders);
    }

    public static void LogWithPayload(string sEvent, EAnalyticsProvider eProviders)
    {
        Record(sEvent, null, eProviders);
    }

    public static void LogWithPayload(string sEvent, Dictionary<string, string> payload, EAnalyticsProvider eProviders)
    {
        Record(sEvent, payload, eProviders);
    }

    public static void LogCurrencyGiven(string sCurrency, int nAmount, string sRewardType, float fBonus)
    {
        Record("Currency.Given", new Dictionary<string, string> { { "Currency", sCurrency }, { "Amount", nAmount.ToString() }, { "RewardType", sRewardType ?? string.Empty }, { "Bonus", fBonus.ToString("0.##") } }, EAnalyticsProvider.k_eNone);
    }

    public static void LogCurrencySpent(string sCurrency, int nAmount, string sItemType, string sItem, float fDiscount)
    {
        Record("Currency.Spent", new Dictionary<string, string> { { "Currency", sCurrency }, { "Amount", nAmount.ToString() }, { "ItemType", sItemType ?? string.Empty }, { "Item", sItem ?? string.Empty }, { "Discount", fDiscount.ToString("0.##") } }, EAnalyticsProvider.k_eNone);
    }

    public static void LogCurrencyBalance(string sCurrency, int nBalance)
    {
        Record("Currency.Balance", new Dictionary<string, string> { { "Currency", sCurrency }, { "Balance", nBalance.ToString() } }, EAnalyticsProvider.k_eNone);
    }

    public static void LogPurchaseAttempt(string sProductId, string sTransactionId, string sPurchaseData, string sReceipt, string sSignature, bool bSucceeded, bool bIsActualSale, EAnalyticsProvider eProviders)
    {
        Record("Purchase.Attempt", new Dictionary<string, string> { { "ProductId", sProductId }, { "TransactionId", sTransactionId ?? string.Empty }, { "Succeeded", bSucceeded.ToString() }, { "ActualSale", bIsActualSale.ToString() }, { "Signed", (!string.IsNullOrEmpty(sSignature)).ToString() } }, eProviders);
    }

    public static void LogProductList(IDictionary products, EAnalyticsProvider eProviders)
    {
        List<string> ids = new List<string>();
        if (products != null)
        {
            foreach (object key in products.Keys)
            {
                ids.Add(key.ToString());
            }
        }
        Record("Store.ProductList", new Dictionary<string, string> { { "Products", string.Join(",", ids) } }, eProviders);
    }

    private static void Record(string sEvent, Dictionary<string, string> payload, EAnalyticsProvider eProviders)
    {
        if (eProviders == EAnalyticsProvider.k_eNone && ZalnoviaSingleton<ZalnoviaAnalytics>.Exists)
        {
            eProviders = ZalnoviaSingleton<ZalnoviaAnalytics>.Get.m_eDefaultEventProviders;
        }

        StringBuilder line = new StringBuilder("[Analytics] ").Append(sEvent);
        if (payload != null)
        {
            foreach (KeyValuePair<string, string> pair in payload)
            {
                line.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
            }
        }
        Debug.Log(line.Append(" -> ").Append(eProviders).ToString());
    }
}
