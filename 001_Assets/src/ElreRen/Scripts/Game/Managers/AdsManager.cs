/*
 * Wraps the ZalnoviaAds singleton so game code can cache, show and hide ads, query and play
 * rewarded videos, open offer walls and check IAP offers, each gated per ad zone. Awake creates
 * the ads singleton and subscribes to its reward and video-detail events, and OnDestroy undoes
 * both, so every query returns false while ZalnoviaAds does not exist. Most calls first go through
 * ShouldShowAds, which blocks TV devices, passes everything when forcing is on, and otherwise
 * reads a per-zone suppression flag kept in player prefs. Rewards arriving through
 * OnIncentivePerformed are capped at configurable maximums before being credited to the store
 * wallet.
 */
using System;

namespace Demo
{
    public class AdsManager : ZalnoviaSingleton<AdsManager>
    {
        // Used to specify which ad zone to use.
        public enum AdZone
        {
            /// <summary>
            /// Current and None are negative sentinels: the suppression methods turn Current into
            /// the live zone and None into Default, and OnUpdateVideoDetails skips both by keeping
            /// only values of zero or more.
            /// </summary>
            Current = -2,
            None = -1,
            Default = 0,
            /// <summary>
            /// Members from here are numbered implicitly (HomeScreen = 1, AfterRace = 2, and so
            /// on), and that int is what reaches ZalnoviaAds, so reordering members changes the
            /// zone ids sent.
            /// </summary>
            HomeScreen,
            AfterRace,
            RewardSoft,
            RewardHard,
            RewardTickets
        }

        /// <summary>
        /// The key is this prefix plus the zone's enum name, e.g. "SuppressAdZone_AfterRace", so
        /// renaming an enum member leaves its stored flag behind under the old key.
        /// </summary>
        private const string k_sSuppressAdZoneKeyPrefix = "SuppressAdZone_";

        /// <summary>
        /// When true, ShouldShowAds ignores suppression flags, but the TV-device check still
        /// applies before it.
        /// </summary>
        private bool m_bForceShowAds = false;
        /// <summary>
        /// Set by OnIncentivePerformed when a reported reward exceeds the allowed amount.
        /// </summary>
        private bool m_bIsCheating = false;
        public bool m_bAdsManagerLogging = true;


        /// <summary>
        /// Caps for rewarded-video payouts: currency "Hard" uses m_nMaxRewardHard and every other
        /// currency name uses m_nMaxRewardSoft. SetAttribute can overwrite both at runtime.
        /// </summary>
        public int m_nMaxRewardSoft = 1000;
        public int m_nMaxRewardHard = 10;

        /// <summary>
        /// The zone is stored inside ZalnoviaAds as an int and cast back; this reads
        /// ZalnoviaAds.Get directly, without the Exists check the other methods make.
        /// </summary>
        public AdZone CurrentAdZone
        {
            get { return (AdZone)ZalnoviaAds.Get.CurrentAdZone; }
            set { ZalnoviaAds.Get.CurrentAdZone = (int)value; }
        }
        public bool ForceShowAds
        {
            get { return m_bForceShowAds; }
        }
        public bool IsAdShowing
        {
            // Don't report ads as showing when running on Apple TV
            get { return ZalnoviaCore.IsDeviceTV() ? false : ZalnoviaAds.IsShowingAd; }
        }


        // Functions
        public void StartAds()
        {
            // The singleton is created before the static events are hooked, so it is in place when
            // rewards start arriving.
            ZalnoviaSingleton<ZalnoviaAds>.Create();

            // Listen for video rewards
            ZalnoviaAds.IncentivePerformed += OnIncentivePerformed;
            ZalnoviaAds.UpdateVideoDetails += OnUpdateVideoDetails;
        }
        public void StopAds()
        {
            // Stop listening for video rewards
            ZalnoviaAds.IncentivePerformed -= OnIncentivePerformed;
            ZalnoviaAds.UpdateVideoDetails -= OnUpdateVideoDetails;

            // Mirrors StartAds in reverse: both handlers are removed before the singleton is
            // destroyed.
            ZalnoviaSingleton<ZalnoviaAds>.Destroy();
        }
        /// <summary>
        /// Expects "Key.Value" and splits at the first dot, so "MaxSoft.500" sets m_nMaxRewardSoft
        /// to 500. Input with no dot is ignored without a message, and an unknown key with a valid
        /// int is ignored too. "MaxHard.2.5" yields the value "2.5", which fails int parsing and is
        /// logged as an error.
        /// </summary>
        public void SetAttribute(string sArgument)
        {
            int n_Split = sArgument.IndexOf('.');

            if (-1 == n_Split)
                return;

            string sKey = sArgument.Substring(0, n_Split);
            string sValue = sArgument.Substring(n_Split + 1);

            int nValue = 0;
            if (int.TryParse(sValue, out nValue))
            {
                switch (sKey)
                {
                    case "MaxSoft":
                        m_nMaxRewardSoft = nValue;
                        break;
                    case "MaxHard":
                        m_nMaxRewardHard = nValue;
                        break;
                }
            }
            else
            {
                ZalnoviaCore.LogError("AdsManager: Error parsing int for " + sKey + " from " + sValue);
            }
        }


        // Ad zone settings
        public void SetAdZoneSuppressed(AdZone adZone, bool bIsSuppressed)
        {
            // Sentinels are resolved first so that Current and None never become keys themselves;
            // None shares Default's flag.
            if (adZone == AdZone.Current) adZone = CurrentAdZone;
            if (adZone == AdZone.None) adZone = AdZone.Default;

            string sKey = k_sSuppressAdZoneKeyPrefix + adZone.ToString();
            ZalnoviaPlayerPrefs.SetInt(sKey, bIsSuppressed == true ? 1 : 0, true);
        }
        public bool IsAdZoneSuppressed(AdZone adZone)
        {
            if (adZone == AdZone.Current) adZone = CurrentAdZone;
            if (adZone == AdZone.None) adZone = AdZone.Default;

            string sKey = k_sSuppressAdZoneKeyPrefix + adZone.ToString();
            // A missing key reads as 0, so a zone is unsuppressed until it is explicitly flagged.
            bool bIsSuppressed = ZalnoviaPlayerPrefs.GetInt(sKey, 0, true) == 1;

            return bIsSuppressed;
        }


        // Ad controls
        public bool CacheAd(AdZone adZone = AdZone.Current)
        {
            // This caching method is used for pop up ads
            if (ZalnoviaAds.Exists == false) return false;
            if (ShouldShowAds(adZone) == false) return false;

            // adZone is passed on unresolved, possibly as Current (-2); only the suppression
            // lookup inside ShouldShowAds turns the sentinel into a real zone.
            ZalnoviaAds.Get.CacheAd((int)adZone);
            return true;
        }
        /// <summary>
        /// Unlike the show methods, this does not consult ShouldShowAds, so a suppressed zone can
        /// still report a cached ad.
        /// </summary>
        public bool IsAdCached(AdZone adZone = AdZone.Current)
        {
            // Popup ads, such as interstitial, must be cached before being shown.
            if (ZalnoviaAds.Exists == false ||
                ZalnoviaAds.Get.IsAdCached((int)adZone) == false)
            {
                return false;
            }

            return true;
        }
        public bool ShowAdIfRequired(AdZone adZone = AdZone.Current)
        {
            if (ZalnoviaAds.Exists == false) return false;
            if (ShouldShowAds(adZone) == false) return false;

            ZalnoviaAds.Get.ShowAd((int)adZone);
            return true;
        }
        public bool ShowBannerAdIfRequired(AdZone adZone = AdZone.Current, float fScreenHeight = 0.0f)
        {
            if (ZalnoviaAds.Exists == false) return false;
            if (ShouldShowAds(adZone) == false) return false;

            // fScreenHeight is forwarded unchanged, and the result is ShowBanner's own return
            // value rather than a fixed true.
            return ZalnoviaAds.Get.ShowBanner(fScreenHeight, (int)adZone);
        }
        /// <summary>
        /// The suppression check is skipped, so a banner can still be hidden after its zone is
        /// suppressed; this returns true whenever ZalnoviaAds exists.
        /// </summary>
        public bool HideBannerAdIfRequired(AdZone adZone = AdZone.Current)
        {
            if (ZalnoviaAds.Exists)
            {
                ZalnoviaAds.Get.HideBanner((int)adZone);
                return true;
            }

            return false;
        }


        // Incentivised video controls
        public bool IsIncentivisedVideoAvailable(AdZone adZone = AdZone.Current)
        {
            if (ZalnoviaAds.Exists == false) return false;
            if (ShouldShowAds(adZone, true) == false) return false;

            return ZalnoviaAds.Get.IsVideoIncentiveAvailable((int)adZone);
        }

        /// <summary>
        /// On false the outputs are null and -1. On true they come straight from ZalnoviaAds for
        /// the zone and are not capped by the m_nMaxReward limits, which apply only when the reward
        /// is credited.
        /// </summary>
        public bool GetIncentivisedVideoReward(out string sRewardCurrency, out int nRewardQuantity, AdZone adZone = AdZone.Current)
        {
            sRewardCurrency = null;
            nRewardQuantity = -1;

            if (ZalnoviaAds.Exists == false) return false;
            if (ShouldShowAds(adZone, true) == false) return false;

            sRewardCurrency = ZalnoviaAds.Get.VideoIncentiveName((int)adZone);
            nRewardQuantity = ZalnoviaAds.Get.VideoIncentiveAmount((int)adZone);

            return true;
        }


        public bool ShowIncentivisedVideo(AdZone adZone = AdZone.Current)
        {
            if (ZalnoviaAds.Exists == false) return false;
            if (ShouldShowAds(adZone, true) == false) return false;
            // Availability is checked again here, so the call reports false instead of asking
            // ZalnoviaAds to play a video it does not have.
            if (ZalnoviaAds.Get.IsVideoIncentiveAvailable((int)adZone) == false) return false;

            ZalnoviaAds.Get.ShowVideoIncentive((int)adZone);
            return true;
        }


        // Iteration Offer Wall controls
        public bool IsOfferWallAvailable(AdZone adZone = AdZone.Current)
        {
            if (ZalnoviaAds.Exists == false) return false;
            if (ShouldShowAds(adZone, true) == false) return false;

            return ZalnoviaAds.Get.OfferWallAvailable((int)adZone);
        }

        public bool LaunchOfferWall(AdZone adZone = AdZone.Current)
        {
            if (ZalnoviaAds.Exists == false) return false;
            if (ShouldShowAds(adZone, true) == false) return false;
            // Same pattern as ShowIncentivisedVideo: the wall is launched only when ZalnoviaAds
            // reports it available for the zone.
            if (ZalnoviaAds.Get.OfferWallAvailable((int)adZone) == false) return false;

            ZalnoviaAds.Get.LaunchOfferWall((int)adZone);
            return true;
        }


        // Iteration IAP Offer controls
        public bool IsIAPOfferAvailable(AdZone adZone = AdZone.Current)
        {
            if (ZalnoviaAds.Exists == false) return false;
            // IAP offers are gated the same way as non-rewarded ads.
            if (ShouldShowAds(adZone) == false) return false;

            return ZalnoviaAds.Get.IsIAPOfferAvailable((int)adZone);
        }


        /// <summary>
        /// Ties the ads singleton's lifetime to this component's: created on Awake and destroyed in
        /// OnDestroy.
        /// </summary>
        private void Awake()
        {
            StartAds();
        }

        private void OnDestroy()
        {
            StopAds();
        }
        /// <summary>
        /// The Conditional attribute removes every call to this method unless DEVELOPMENT is
        /// defined, so the message string is not even built in other builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEVELOPMENT")]
        private void AdsManagerLog(string sMessage)
        {
            if (m_bAdsManagerLogging)
            {
                ZalnoviaCore.Log("AdsManager: " + sMessage, "AdsManager");
            }
        }
        /// <summary>
        /// The order of checks matters: the TV check comes first, so forcing cannot enable ads
        /// there, and forcing comes before suppression, so it overrides suppressed zones. A Current
        /// zone is resolved inside IsAdZoneSuppressed.
        /// </summary>
        private bool ShouldShowAds(AdZone adZone = AdZone.Current, bool bIncentivised = false)
        {
            // Don't show ads when running on Apple TV
            if (ZalnoviaCore.IsDeviceTV() == true)
            {
                return false;
            }

            // Always show ads if ForceShowAds is on
            if (m_bForceShowAds == true)
            {
                return true;
            }

            // Don't show ads in a suppressed ad zone
            if (IsAdZoneSuppressed(adZone) == true)
            {
                return false;
            }

            return true;
        }

        // Ads callbacks
        void OnIncentivePerformed(string sRewardCurrency, int nRewardQuantity)
        {
            // Only currencies whose store balance is zero or more are credited. For example, with
            // m_nMaxRewardSoft = 1000, a report of 1500 of any currency other than "Hard" is
            // flagged and credited as 1000. Other currencies are not credited here; only "Race
            // Ticket" is checked, and quantities above 1 are flagged.
            if (ZalnoviaStore.Get.GetBalance(sRewardCurrency) >= 0)
            {
                // Sanity check we didn't get more than the max incentive 
                int nMaxQuantity = sRewardCurrency == "Hard" ? m_nMaxRewardHard : m_nMaxRewardSoft;
                if (nRewardQuantity > nMaxQuantity)
                {
                    m_bIsCheating = true;
                    nRewardQuantity = nMaxQuantity;
                }

                // Add to wallet balance of currency
                ZalnoviaStore.Get.SetCurrencyGiveContext("Incentive performed", 1.0f);
                ZalnoviaStore.Get.CurrencyAddToBalance(sRewardCurrency, nRewardQuantity, true);
            }
            else
            {
                if (sRewardCurrency == "Race Ticket")
                {
                    // Sanity check that we didn't get more than 1 race ticket when watching an ad.
                    if (nRewardQuantity > 1)
                    {
                        m_bIsCheating = true;
                    }
                }
            }
        }

        void OnUpdateVideoDetails()
        {
            // Enum.GetValues returns the members ordered by value, so the negative sentinels come
            // first and are filtered out below.
            foreach (AdZone adzone in Enum.GetValues(typeof(AdZone)))
            {
                if (adzone >= 0) //ignore the negative based ones for signifying specific situations
                {
                    string sReward = ZalnoviaAds.Get.VideoIncentiveName((int)adzone);
                    int nAmount = ZalnoviaAds.Get.VideoIncentiveAmount((int)adzone);
                }
            }
        }

    }
}
