/*
 * Describes purchasable store entries configured in the inspector and routes each one by its
 * purchase type: IAP entries go to IAPManager, video and offer-wall entries go to AdsManager
 * zones, and Facebook-like entries open a page and set a persisted liked flag. Callers find an
 * item by name, check IsItemAvailable, read GetItemReward, then call PurchaseItem. The item's
 * m_bIsAvailable flag gates availability and the reward lookup, but PurchaseItem does not check
 * it.
 */
using System;
using System.Linq;

namespace Demo
{
    public class StoreManager : ZalnoviaSingleton<StoreManager>
    {
        #region Nested Classes
        [Serializable]
        public class StoreItem
        {
            public string m_sName;
            public bool m_bIsAvailable = true;
            public StoreItemType m_purchaseType;
            public StoreItemReward m_rewardType;
            /// <summary>
            /// Only the field matching m_purchaseType is read: the product id for IAP entries, the
            /// zone for video and offer-wall entries.
            /// </summary>
            public string m_sIAPProductId;              // Used for IAP
            public AdsManager.AdZone m_adZone;              // Used for Ads
        }
        [Serializable]
        public enum StoreItemType
        {
            IAP,
            IncentivisedVideoAd,
            OfferWall,
            FacebookLike
        }

        [Serializable]
        public enum StoreItemReward
        {
            Cash,
            Gold,
            Tickets
        }
        #endregion

        #region Constants
        private const string k_sLikedOnFacebookKey = "LikedOnFacebook";
        #endregion

        #region Unity Properties
        public StoreItem[] m_storeItems;
        #endregion

        /// <summary>
        /// Gets whether the player has already liked on facebook.
        /// </summary>
        public bool HasLikedOnFacebook
        {
            // Stored as an int, 1 or 0, in player prefs; a missing key reads as not liked.
            get { return ZalnoviaPlayerPrefs.GetInt(k_sLikedOnFacebookKey, 0, true) == 1; }
            set { ZalnoviaPlayerPrefs.SetInt(k_sLikedOnFacebookKey, value == true ? 1 : 0, true); }
        }

        public StoreItem FindStoreItem(string sName)
        {
            // Returns the first item whose name matches, or null when none matches; a null
            // m_storeItems makes Where throw ArgumentNullException.
            return m_storeItems.Where(x => x.m_sName == sName).FirstOrDefault();
        }

        public bool IsItemAvailable(StoreItem item)
        {
            if (item.m_bIsAvailable == false) return false;

            switch (item.m_purchaseType)
            {
                case StoreItemType.IAP:
                    return ZalnoviaSingleton<IAPManager>.Get.IsIAPAvailable(item.m_sIAPProductId);
                case StoreItemType.IncentivisedVideoAd:
                    return ZalnoviaSingleton<AdsManager>.Get.IsIncentivisedVideoAvailable(item.m_adZone);
                case StoreItemType.OfferWall:
                    return ZalnoviaSingleton<AdsManager>.Get.IsOfferWallAvailable(item.m_adZone);
                case StoreItemType.FacebookLike:
                    // Available only until the first like, because PurchaseItem sets the flag.
                    return HasLikedOnFacebook == false;
                default:
                    return false;
            }
        }

        public bool GetItemReward(StoreItem item, out string sRewardCurrency, out int nRewardQuantity)
        {
            sRewardCurrency = null;
            nRewardQuantity = -1;

            if (item.m_bIsAvailable == false) return false;

            switch (item.m_purchaseType)
            {
                case StoreItemType.IAP:
                    {
                        return ZalnoviaSingleton<IAPManager>.Get.GetIAPReward(item.m_sIAPProductId, out sRewardCurrency, out nRewardQuantity);
                    }
                case StoreItemType.IncentivisedVideoAd:
                    {
                        return ZalnoviaSingleton<AdsManager>.Get.GetIncentivisedVideoReward(out sRewardCurrency, out nRewardQuantity, item.m_adZone);
                    }
                case StoreItemType.OfferWall:
                    {
                        // Reports success while the outputs stay null and -1.
                        return true;
                    }
                case StoreItemType.FacebookLike:
                    {
                        // The currency is the enum name, e.g. "Gold", and the quantity stays -1.
                        sRewardCurrency = item.m_rewardType.ToString();
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        public void PurchaseItem(StoreItem item)
        {
            // Return values from the managers are discarded, and m_bIsAvailable is not checked
            // here.
            switch (item.m_purchaseType)
            {
                case StoreItemType.IAP:
                    {
                        ZalnoviaSingleton<IAPManager>.Get.StartIAPPurchase(item.m_sIAPProductId);
                    }
                    break;
                case StoreItemType.IncentivisedVideoAd:
                    {
                        ZalnoviaSingleton<AdsManager>.Get.ShowIncentivisedVideo(item.m_adZone);
                    }
                    break;
                case StoreItemType.OfferWall:
                    {
                        ZalnoviaSingleton<AdsManager>.Get.LaunchOfferWall(item.m_adZone);
                    }
                    break;
                case StoreItemType.FacebookLike:
                    {
                        ZalnoviaCore.ShowWebPage("https://www.facebook.com/ExampleGamePage",null);
                        // The flag is set as soon as the page is opened, so the entry becomes
                        // unavailable from then on.
                        HasLikedOnFacebook = true;
                    }
                    break;
            }
        }
        #region Unity

        private void Awake()
        {
        }

        private void OnDestroy()
        {
        }
        #endregion
    }
}
