/*
 * Starts the analytics session, keeps an install timestamp in a stats prefs store, and forwards
 * ad-reward and store purchase events to ZalnoviaAnalytics as named events with string key/value
 * payloads. Awake creates the analytics singleton, hooks the A/B test callback, and subscribes
 * static handlers to ZalnoviaAds and ZalnoviaStore events; reading ZalnoviaStore.Get there relies
 * on the store singleton that IAPManager.StartStore creates. The purchase handlers look up the
 * reward, reference price and offer status through IAPManager, and drop the event if any lookup
 * fails. Send turns an alternating key/value argument list into the payload dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Demo
{
    public class AnalyticsManager : ZalnoviaSingleton<AnalyticsManager>
    {  
        const string k_sStatsPrefsName = "AM_stats";

        const string k_sInstallDateTimeKey = "InstallDateTime";

        #region Player Values.
        const string k_sUserGender = "UserGender";
        const string k_sUserLocale = "UserLocale";
        #endregion

        #region Stats Tracking Utility Methods
        private static CultureInfo g_invarCulture = CultureInfo.InvariantCulture;
        /// <summary>
        /// Returns 0 instead of throwing when the divisor is zero. SafeDivideInt(7, 0) gives 0, and
        /// SafeDivideInt(7, 2) gives 3 through integer truncation.
        /// </summary>
        private static int SafeDivideInt(int a, int b)
        {
            return b != 0 ? a / b : 0;
        }

        private static float SafeDivideFloat(float a, float b)
        {
            return b != 0.0f ? a / b : 0.0f;
        }

        /// <summary>
        /// Uses the invariant culture so that decimals are written with '.' whatever the device
        /// locale.
        /// </summary>
        private static string InvariantFormat(string format, params object[] args)
        {
            return String.Format(g_invarCulture, format, args);
        }
        #endregion

        #region Time Stats.
        /// <summary>
        /// Static, so it is shared by all instances; Awake sets it from the stats store or from the
        /// current UTC time.
        /// </summary>
        static DateTime m_installDateTime;
        /// <summary>
        /// Counts whole days only: an install 36 hours ago gives "1".
        /// </summary>
        string DaysSinceInstall { get { return (DateTime.UtcNow - m_installDateTime).Days.ToString(); } }
        #endregion

        #region Race Stats.
        string Laps { get { return InvariantFormat("{0}", 3); } }
        string Skill_Race
        {
            get
            {
                // Formats to "100.000" using the fixed value shown.
                return InvariantFormat("{0:00.000}", 100f);
            }
        }

        /// <summary>
        /// Returns the skill rating as a group, de-limited to the nearest 10. 
        /// </summary>
        string Skillgroup_Race
        {
            get
            {
                // Mathf.Ceil(1000f) * 10 gives 10000, which "{0:00}" prints as "10000".
                return InvariantFormat("{0:00}", Mathf.Ceil(1000f) * 10.0f);
            }
        }

        #endregion    
        #region Event Tracking
        static Prefs m_stats;

        #region Unity
        void Awake()
        {
            // Create the ZalnoviaAnalytics singleton
            ZalnoviaSingleton<ZalnoviaAnalytics>.Create();
            ZalnoviaSingleton<ZalnoviaAnalytics>.Get.ABTestDataReceived += ApplyLatestABTestData;

            // Start the analytics session
            ZalnoviaAnalytics.StartSession();

            m_stats = new Prefs(k_sStatsPrefsName, saveImmediately: false);

            // Set up ad events
            ZalnoviaAds.IncentivePerformed += AnalyticsManager.OnAdWatch2Earn;

            // Set up store events
            ZalnoviaStore.Get.PurchaseStart += AnalyticsManager.OnPurchaseStart;
            ZalnoviaStore.Get.PurchaseComplete += AnalyticsManager.OnPurchaseComplete;

            // Gather PlayerPrefs stats
            if (m_stats.HasKey(k_sInstallDateTimeKey))
            {
                // The fallback default is never used, because HasKey has already confirmed that
                // the key exists.
                var installTime = m_stats.GetString(k_sInstallDateTimeKey, DateTime.UtcNow.ToString());

                // The value is written with DateTime.ToString() and read with DateTime.TryParse,
                // both in the current culture. An unparsable value resets the install time to now
                // and overwrites the stored string.
                if (!DateTime.TryParse(installTime, out m_installDateTime))
                {
                    m_installDateTime = DateTime.UtcNow;
                    m_stats.SetString(k_sInstallDateTimeKey, m_installDateTime.ToString());
                }
            }
            else
            {
                // First run: the install time becomes now and is stored for later sessions.
                m_installDateTime = DateTime.UtcNow;
                m_stats.SetString(k_sInstallDateTimeKey, m_installDateTime.ToString());
            }
        }
        #endregion



        void ApplyLatestABTestData()
        {
            ZalnoviaCore.Log("Applying latest AB test data");
            // Both automatic and explicit A/B attributes are applied with provider k_eNone each
            // time new test data arrives.
            ZalnoviaAnalytics.AutoApplyABTestAttributes(ZalnoviaAnalytics.EAnalyticsProvider.k_eNone);
            ZalnoviaAnalytics.ApplyABTestAttributes(ZalnoviaAnalytics.EAnalyticsProvider.k_eNone);
        }
        #endregion

        #region Analytic Events
        /// <summary>
        /// Each handler passes an event name followed by alternating keys and values, e.g.
        /// OnAdWatch2Earn("Gold", 5) sends "Ad.Watch2Earn" with RewardType "Gold" and RewardValue
        /// "5".
        /// </summary>
        public static void OnAdWatch2Earn(string sReward, int nQuantity) { Send("Ad.Watch2Earn", "RewardType", sReward, "RewardValue", nQuantity); }
        public static void OnFacebookLogin(bool success) { Send("Facebook.Login", "Success", success); }
        public static void OnFacebookLogout() { Send("Facebook.Logout"); }
        public static void OnStorePurchaseStart(string type, string amount, string id, string price) { Send("StorePurchase.Start", "Type", type, "Amount", amount, "ID", id, "Price", price); }
        public static void OnStorePurchaseComplete(string type, string amount, string id, string price) { Send("StorePurchase.Complete", "Type", type, "Amount", amount, "ID", id, "Price", price); }
        #endregion

        #region IAP
        /// <summary>
        /// Unknown products, or products without a reference price, are not reported. While an
        /// offer is active the Type gets "-Offer" appended, e.g. "Gold-Offer".
        /// </summary>
        static void OnPurchaseStart(string sProductId)
        {
            string sResourceType;
            int nResourceQuantity;
            if (!ZalnoviaSingleton<IAPManager>.Get.GetIAPReward(sProductId, out sResourceType, out nResourceQuantity)) return;

            string sReferencePrice;
            if (!ZalnoviaSingleton<IAPManager>.Get.GetIAPReferencePrice(sProductId, out sReferencePrice)) return;

            bool bIsOfferActive = ZalnoviaSingleton<IAPManager>.Get.GetIAPIsOfferActiveNow(sProductId);
            var sOffer = bIsOfferActive ? "-Offer" : string.Empty;

            OnStorePurchaseStart(
                sResourceType + sOffer,
                nResourceQuantity.ToString(),
                sProductId,
                sReferencePrice
                );
        }

        static void OnPurchaseComplete(string sProductId, bool bIsActualSale)
        {
            // Purchase completions that are not actual sales are not reported.
            if (!bIsActualSale) return;

            string sResourceType;
            int nResourceQuantity;
            if (!ZalnoviaSingleton<IAPManager>.Get.GetIAPReward(sProductId, out sResourceType, out nResourceQuantity)) return;

            string sReferencePrice;
            if (!ZalnoviaSingleton<IAPManager>.Get.GetIAPReferencePrice(sProductId, out sReferencePrice)) return;

            bool bIsOfferActive = ZalnoviaSingleton<IAPManager>.Get.GetIAPIsOfferActiveNow(sProductId);
            var sOffer = bIsOfferActive ? "-Offer" : string.Empty;

            OnStorePurchaseComplete(
                sResourceType + sOffer,
                nResourceQuantity.ToString(),
                sProductId,
                sReferencePrice
                );
        }
        #endregion

        #region Send custom event
        /// <summary>
        /// Arguments are paired in order: even positions are keys and odd positions are values. A
        /// trailing key without a value is dropped, nulls become empty strings, and a repeated key
        /// makes Dictionary.Add throw ArgumentException. With no arguments, the payload-less
        /// overload is used.
        /// </summary>
        static void Send(string sEventName, params object[] args)
        {
            if (args.Length > 0)
            {
                // Create a dictionary of parameters
                Dictionary<string, string> dictParams = new Dictionary<string, string>();

                // First arg will be used as the key. Second arg will be used as the value. Third arg are keys. Fourth arg are values. So forth.
                string sKey = null;
                for (int nArg = 0; nArg < args.Length; ++nArg)
                {
                    if (sKey == null)
                    {
                        sKey = (args[nArg] == null) ? string.Empty : args[nArg].ToString();
                    }
                    else
                    {
                        var value = (args[nArg] == null) ? string.Empty : args[nArg].ToString();
                        dictParams.Add(sKey, value);
                        sKey = null;
                    }
                }

                ZalnoviaAnalytics.LogWithPayload(sEventName, dictParams, ZalnoviaAnalytics.EAnalyticsProvider.k_eNone);
            }
            else
            {
                ZalnoviaAnalytics.LogWithPayload(sEventName, ZalnoviaAnalytics.EAnalyticsProvider.k_eNone);
            }
        }
        #endregion
    }
}
