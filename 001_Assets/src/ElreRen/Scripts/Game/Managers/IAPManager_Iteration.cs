/*
 * Adds the IAP product type, a store product with a time-bounded offer that IAPManager and
 * AnalyticsManager query; an offer counts as active only when it is flagged and the local time
 * lies strictly inside its start and end dates.
 */
using System;
using UnityEngine;

public partial class IAPManager
{
    #region Nested Classes
    [Serializable]
    public class IAP : ZalnoviaStore.Product
    {
        #region Unity Properties
        public bool m_bIsOfferActive = false;
        public int m_nOfferQuantity = -1;
        public int m_nOfferPercentage = -1;
        /// <summary>
        /// With these default dates the window is unbounded, so m_bIsOfferActive alone decides.
        /// </summary>
        public DateTime m_offerPeriodStartDate = DateTime.MinValue;
        public DateTime m_offerPeriodEndDate = DateTime.MaxValue;
        #endregion

        public bool IsOfferActiveNow
        {
            get
            {
                var now = DateTime.Now;
                return m_bIsOfferActive && 
                    DateTime.Compare(now, m_offerPeriodStartDate) > 0 && 
                    DateTime.Compare(now, m_offerPeriodEndDate) < 0;
            }
        }
    }
    #endregion
}
