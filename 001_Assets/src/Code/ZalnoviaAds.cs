/*
 * Routes ad requests for rewarded videos, interstitials, banners and offerwalls through
 * per-category priority lists of ad networks, though only the IronSource entries do any work here
 * and every other network in a list is passed over. Awake counts app sessions in player prefs,
 * reorders the three lists from A/B test attributes, then initialises IronSource and subscribes to
 * its static events. Each public query or show method first writes its zone argument into
 * CurrentAdZone, and the IronSource helpers then read that shared value to pick an entry of
 * m_ironSourceAdZones. The m_bShowingAd flag is set when a show starts and cleared by the
 * IronSource close callbacks or by HideBanner, so a new interstitial or banner is refused while
 * another ad is up. A rewarded-video reward that arrives while the video is still showing is held
 * until the close event, then optionally confirmed in a system dialog, logged, and passed to
 * IncentivePerformed listeners.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using Object = UnityEngine.Object;

/// <summary>
/// Singleton component. Zone state is shared across calls: a call made with an explicit zone
/// changes the zone that later calls see when they pass k_nCurrentAdZone.
/// </summary>
public class ZalnoviaAds : ZalnoviaSingleton<ZalnoviaAds> {
	/// <summary>
	/// Entries of VideoAdNetworkList. k_eNone marks an empty slot. ApplyLatestABTestData drops the
	/// first three characters of each name to build its keys, so k_eIronSource is read as
	/// "VideoAdNetwork.IronSource.Priority". Renaming a value changes its key.
	/// </summary>
	public enum EVideoAdNetwork {
		k_eNone = -1,

		//The below should be ordered by which network you prefer to use when multiple networks are available - inidividual zones may overwrite the order
		k_eAdColony = 0,			//Video and Interstitial Ad Network
		k_eSponsorPay = 1,			//Video and Offerwall Ad Network
		k_eSupersonic = 2,			//Video and Offerwall Ad Network
		k_eAppLovin = 3,			//Video and Interstitial Ad Network
		k_eFuse = 4,				//Video(Fuse as Video Advert Only) Interstitial & Banner Ad Network
		k_eColorTV = 5,				//Video Ad Network
		k_eMoPub = 6,				//Video and Interstitial Ad Network
		k_eIronSource = 7,			//Video, Interstitial, Banner and Offerwall Ad Network
	};
	/// <summary>
	/// Entries of InterstitialAdNetworkList. The A/B keys come from the same three-character strip,
	/// for example "InterstitialAdNetwork.IronSource.Priority".
	/// </summary>
	public enum EInterstitialAdNetwork {
		k_eNone = -1,

		//The below should be ordered by which network you prefer to use when multiple networks are available - inidividual zones may overwrite the order
		k_eAdWhirl = 0,				//Interstitial Ad Network
		k_eChartBoost = 1,			//Interstitial Ad Network
		k_eMoPub = 2,				//Interstitial Ad Network
		k_eFuse = 3,				//Interstitial & Banner Ad Network
		k_eHeyZap = 4,				//Interstitial Ad Network
		k_eIAd = 5,					//Interstitial Ad Network
		k_eAppLovin = 6,			//Interstitial Ad Network
		k_eIddiction = 7,			//Interstitial Ad Network
		k_eAdMob = 8,				//Interstitial Ad Network
		k_eIronSource = 9,			//Video, Interstitial, Banner and Offerwall Ad Network
	};
	/// <summary>
	/// Entries of BannerAdNetworkList. The A/B keys use the prefix "BannerAdNetwork.". k_eNone
	/// fills padded or vacated slots.
	/// </summary>
	public enum EBannerAdNetwork {
		k_eNone = -1,
		k_eIAd = 0,					//Banner Ad Network
		k_eAdMob = 1,				//Interstitial & Banner Ad Network
		k_eAppLovin = 2,			//Banner Ad Network
		k_eMicrosoft = 3,			//Banner Ad Network
		k_eMoPub = 4,				//Banner Ad Network
		k_eIronSource = 5,			//Video, Interstitial, Banner and Offerwall Ad Network
	};
	public enum AdShowOptions {
		OnlyIfCached,
		ShowUncached,
	};
	/// <summary>
	/// The type of an IronSource zone. In the helper parameters, k_none means "use whatever type
	/// the current zone has" rather than naming a type.
	/// </summary>
	public enum IronSourceAdType {
		k_none,
		k_rewardedVideo,
		k_interstitial,
		k_banner,
		k_offerWall,
	};
	public enum MoPubAdType {
		k_none,
		k_banner,
		k_interstitial,
		k_rewardedVideo,
		k_rewardedRichMedia,
		k_native,
	};
	/// <summary>
	/// SetGDPRConsent_IronSource turns only Given into consent. Unknown, NotNeeded, Pending and
	/// NotGiven all send false to IronSource.
	/// </summary>
	public enum GDPRConsent {
		Unknown,
		NotNeeded,
		Pending,
		Given,
		NotGiven,

	};
	/// <summary>
	/// The same alignment enum is used for both the vertical and the horizontal placement in
	/// ZalnoviaMetroAdConfig.
	/// </summary>
	[System.Serializable]
	public enum ZalnoviaMetroAdHorizontalAlignment {
		Center,
		Left,
		Right,
		Stretch,
	};

	/// <summary>
	/// One configured IronSource zone. Its index in m_ironSourceAdZones is the zone number that
	/// callers pass. m_placementName is matched against the placement IronSource reports when a
	/// reward arrives. The reward strings are localised before use, and m_rewardMessage is a format
	/// string that takes the amount as {0} and the currency as {1}.
	/// </summary>
	[System.Serializable]
	public class IronSourceAdZone {
		public string m_name;
		public IronSourceAdType m_adType;
		public string m_placementName;
		public string m_rewardMessage;
		public string m_rewardCurrency;
		public string m_rewardConfirm;
	}

	[System.Serializable]
	public class ZalnoviaMetroAdConfig {
		public double height;
		public double width;
		public bool isAutoRefreshEnabled;
		public RectOffset margins;
		public string adUnitId;
		public string applicationId;
		public ZalnoviaMetroAdHorizontalAlignment verticalAlignment;
		public ZalnoviaMetroAdHorizontalAlignment horizontalAlignment;
	}

	/// <summary>
	/// The NonSerialized fields are runtime state that Unity does not save with the component.
	/// </summary>
	[System.Serializable]
	public class MoPubAdZone {
		public string m_name;
		public MoPubAdType m_adType;
		public string m_phoneAdUnitId;
		public string m_tabletAdUnitId;
		public bool m_preLoadAd;
		public string m_rewardMessage;
		public string m_rewardCurrency;
		public string m_rewardConfirm;
		[System.NonSerialized]
		public bool m_loaded;
		[System.NonSerialized]
		public bool m_shown;
		[System.NonSerialized]
		public bool m_showOnLoad;
		[System.NonSerialized]
		public List<int> m_rewards;

		/// <summary>
		/// The tablet id is used only on a tablet with a non-empty tablet id. Otherwise the phone
		/// id is returned, so leaving the tablet id blank makes tablets share the phone unit.
		/// </summary>
		public string AdUnitId {
			get {
				return ( ZalnoviaCore.IsDeviceTablet() && !string.IsNullOrEmpty(m_tabletAdUnitId) ) ? m_tabletAdUnitId : m_phoneAdUnitId;
			}
		}
	}

	/// <summary>
	/// As a zone argument, -1 selects the first configured zone, because IronSourceCurrentAdZone
	/// maps it to index 0. -2 means "keep the current zone": every method tests for it before
	/// assigning, so those methods never write -2 into CurrentAdZone.
	/// </summary>
	public const int k_nDefaultAdZone = -1;
	public const int k_nCurrentAdZone = -2;

	/// <summary>
	/// -1 means the age is unknown. IsChild is false for any negative value, so child restrictions
	/// only apply once an age has been set.
	/// </summary>
	private static int g_nCoppaAge = -1;
	public static int CoppaAge { get { return g_nCoppaAge; } set { g_nCoppaAge = value;} }
	public static bool IsShowingAd { get { return Get.m_bShowingAd; } }
	public static int ShowingAdZone { get { return Get.m_nShowingAdZone; } }
	/// <summary>
	/// The range is inclusive. With the default maximum of 13, an age of 13 counts as a child, 14
	/// does not, and -1 does not.
	/// </summary>
	private bool IsChild { get { return g_nCoppaAge >= 0 && g_nCoppaAge <= m_coppaMaxChildAge; } }
	/// <summary>
	/// Requires a non-child user and enough launches. With the default of 2, the first launch
	/// stores a count of 1 and gives false, and the second launch gives true.
	/// </summary>
	private bool CanAskForConsent { get { return !IsChild && m_nNumSessions >= m_consentSessions; } }

	public bool m_bLogAnalytics = true;
	public int m_consentSessions = 2;
	public int m_coppaMaxChildAge = 13;
	public bool m_showSystemDialogForRewardedVideos = true;
	/// <summary>
	/// Starts on the default zone, so the first zone is used until a caller passes another index.
	/// </summary>
	private int m_nCurrentAdZone = k_nDefaultAdZone;
	/// <summary>
	/// Records the zone that was current when ShowAd or ShowBanner began. It starts at -2 and is
	/// not cleared when the ad closes.
	/// </summary>
	private int m_nShowingAdZone = k_nCurrentAdZone;
	
	/// <summary>
	/// These delegates are static, so subscribers stay attached beyond this instance. AdClosed
	/// fires on rewarded-video, interstitial and offerwall close and on banner hide.
	/// InterstitialClosed fires after AdClosed on interstitial close.
	/// </summary>
	public static System.Action InterstitialClosed;
	/// <summary>
	/// Raised by VideoWatched with the reward name and quantity, after analytics logging and before
	/// UpdateVideoDetails.
	/// </summary>
	public static System.Action<string,int> IncentivePerformed;
	public static System.Action UpdateVideoDetails;
	public static System.Action VideoCacheStateChanged;
	public static System.Action AdClosed;

	private const string k_sVideoWatchedKey = "VideoWatched";
	/// <summary>
	/// Index 0 is tried first. ApplyLatestABTestData edits these arrays in place and may replace
	/// them with longer ones, so keep no separate reference to them.
	/// </summary>
	public EVideoAdNetwork[] VideoAdNetworkList;
	public EInterstitialAdNetwork[] InterstitialAdNetworkList;
	public EBannerAdNetwork[] BannerAdNetworkList;
	/// <summary>
	/// Guards against overlapping ads. ShowAd and ShowBanner refuse to start while it is true, and
	/// it stays true from a successful show until a close callback or HideBanner.
	/// </summary>
	private bool m_bShowingAd;

	private const string k_sNumSessionsKey = "AdSessions";
	/// <summary>
	/// Launch count persisted under k_sNumSessionsKey. Awake increments it once per instance.
	/// </summary>
	private int m_nNumSessions;

	[Header( "AdColony" )]
	public bool m_bUseAdColony;
	public string m_sAdColonyAppVersion = "1.0";
	public string m_sAdColonyAppID = string.Empty;
	public string m_sAdColonyZoneID = string.Empty;
	public string m_sAdColonyZone2ID = string.Empty;
	public string m_sAdColonyZone3ID = string.Empty;
	public string m_sAdColonyZone4ID = string.Empty;

	[Header( "AdMob" )]
	public string k_sAdMobBannerAdUnitId = string.Empty;
	public string k_sAdMobInterstitialAdUnitId = string.Empty;
	public bool m_bUseAdMobBanners;
	public bool m_bUseAdMobInterstitials;

	//removed due to no support
	[Header( "AdWhirl" )]
	public bool m_bUseAdWhirl;
	public string m_sAdWhirlAppID = string.Empty;

	[Header( "AppLovin" )]
	public bool m_bUseAppLovin;
	public string m_sAppLovinKey;
	private bool m_bAppLovinBannerLoaded;
	private bool m_bAppLovinInterstitialLoaded;
	private bool m_bAppLovinVideoLoaded;

	//removed due to no support
	[Header( "ChartBoost" )]
	public bool m_bUseChartBoost;
	public string m_sChartBoostAppID = string.Empty;
	public string m_sChartBoostAppSig = string.Empty;
	
	[Header( "ColorTV" )]
	public string m_sColorTvAppId;
	public bool m_bColorTvDebugMode;
	public string[] m_sColorTvZoneNames = new string[0];
	private bool[] m_bColorTvPlacementAdCached;

	private const string k_sFuseDefaultZoneName = "";
	[Header( "Fuse" )]
	public bool m_bUseFuse;
	public bool m_bFuseLogging;
	public bool m_bFusePreCacheAllZones;
	public string[] m_fuseZoneNames;
	public string[] m_fuseSandboxZoneNames;

	//removed due to no support
	[Header( "HeyZap" )]
	public bool m_bUseHeyZap;
	public int m_nHeyZapId;

	[Header( "Iddiction" )]
	public bool m_bUseIddiction = true;
	/// <summary>
	/// When true, an IronSource interstitial is requested during initialisation and again after
	/// each interstitial closes.
	/// </summary>
	public bool m_preLoadInterstitial = true;

	[Header( "iAd" )]
	public bool m_bUseIAdInterstitials;
	public bool m_bUseIAdBanners;
	public string m_sIddictionAppHandle;
	public string m_sIddictionAppSecret;


	/// <summary>
	/// The fallback reward text when a zone has none. An amount of 5 with currency "Coins" gives "+
	/// 5 Coins".
	/// </summary>
	private const string k_sISDefaultRewardMessage = "+ {0} {1}";
	private const string k_sISDefaultRewardConfirm = "OK";
	[Header( "IronSource" )]
	public bool m_bUseIronSource;
	public bool m_bIronSourceLogging;
	public string m_ironSourceAppKey;
	public GameObject m_ironSourceEventsPrefab; // IronSource interaction event wrappers
	public IronSourceAdZone[] m_ironSourceAdZones;
	/// <summary>
	/// The availability flags are written by IronSource callbacks, and the banner flag is also
	/// cleared by IronSourceHideAd. IsIronSourceAdCached reads them and never queries IronSource
	/// for availability.
	/// </summary>
	private bool m_ironSourceRewardedVideoAvailable;
	private bool m_ironSourceInterstitialAvailable;
	private bool m_ironSourceBannerAvailable;
	private bool m_ironSourceOfferWallAvailable;
	/// <summary>
	/// Holds a reward that arrived while a rewarded video was still on screen. It is cleared when a
	/// video opens, and applied then cleared when it closes.
	/// </summary>
	private IronSourcePlacement m_ironSourcePlacementRewardOnClose;


	[Header( "Microsoft" )]
	public bool m_bUseMicrosoft;
	public ZalnoviaMetroAdConfig[] m_microsoftAdZones;
	
	[Header( "MobileAppTracking" )]
	public bool m_bUseHasOffers;
	public string m_sHasOffersAdvertiserId = string.Empty;
	public string m_sHasOffersAdvertiserKey = string.Empty;
	
	private const string k_sDefaultRewardMessage = "+ {0} {1}";
	private const string k_sDefaultRewardConfirm = "OK";
	[Header( "MoPub" )]
	public bool m_bUseMoPub;
	public bool m_bMoPubLogging;
	public MoPubAdZone[] m_mopubAdZones;
	public string[] m_mopubMediationSDKs;

	//removed due to no support
	[Header( "SponsorPay" )]
	public bool m_bUseSponsorPay;
	public bool m_bUseSponsorPayVideos;
	public string m_sSponsorPayAppId = string.Empty;
	public string m_sSponsorPaySecurityToken = string.Empty;
	public string m_sSponsorPayCurrencyId = string.Empty;
	public short m_nDelayValue;
	private const string k_sSponsorPayCoinsReceived = "SponsorPayCoinsReceieved";


	//removed due to no support
	[Header( "Supersonic" )]
	public bool m_bUseSupersonicVideos;
	public bool m_bUseSupersonicOfferwall;
	public string m_sSupersonicAppKey;
	public string m_sSupersonicRewardCurrency;
	public bool m_bSupersonicGetLocation;
	public int m_nSupersonicAdZone = k_nDefaultAdZone;


	/// <summary>
	/// The steps run in a fixed order: count the session, apply any A/B ordering already available,
	/// then initialise IronSource.
	/// </summary>
	void Awake() {
		//Increment Session
		m_nNumSessions = ZalnoviaPlayerPrefs.GetInt( k_sNumSessionsKey, 0, true );
		++m_nNumSessions;
		ZalnoviaPlayerPrefs.SetInt( k_sNumSessionsKey, m_nNumSessions, true );
		//
		ApplyLatestABTestData();
		// Later A/B data reruns the reordering on the current lists, so overrides apply on top of
		// earlier ones rather than on the Inspector order.
		ZalnoviaAnalytics.Get.ABTestDataReceived += ApplyLatestABTestData;

		Awake_IronSource();
   }    
    // Use this for initialization
    void Start () {    
    }
	
    /// <summary>
    /// Removes the IronSource handlers so the static IronSource event lists stop calling into this
    /// destroyed instance.
    /// </summary>
    void OnDestroy()
	{
		OnDestroy_IronSource();
	}
    
	/// <summary>
	/// Only IronSource receives the consent. The value is logged first.
	/// </summary>
	public static void SetGDPRConsent( GDPRConsent consent ) {
		ZalnoviaCore.Log("Setting GDPR consent to " + consent.ToString());
		SetGDPRConsent_IronSource(consent);
	}

	public static GDPRConsent GetGDPRConsent() {
		return GDPRConsent.Unknown;
	}

	/// <summary>
	/// Runs one pass over each category. For every enum value it reads an integer priority from the
	/// A/B data, defaulting to 0. A value of 0 leaves the list alone. Any non-zero value first
	/// turns every existing occurrence of that network into k_eNone, so a negative value only
	/// removes it. A value of 1 or more then writes it at slot priority minus one, overwriting
	/// whatever was there.
	/// </summary>
	public void ApplyLatestABTestData() {
		// Values are visited in the order Enum.GetValues returns them. When two networks claim the
		// same slot, the one visited later keeps it.
		foreach( EVideoAdNetwork element in Enum.GetValues(typeof(EVideoAdNetwork))) {
			string sName = element.ToString().Substring(3);
			//Set Order
			int Priority = ZalnoviaAnalytics.GetABTestAttributeInt("VideoAdNetwork." + sName + ".Priority", 0, ZalnoviaAnalytics.EAnalyticsProvider.k_eNone );
			if(Priority != 0) { //Remove Order Alteration
				for(int i = 0; i < VideoAdNetworkList.Length; ++i) {
					if(VideoAdNetworkList[i] == element) {
						VideoAdNetworkList[i] = EVideoAdNetwork.k_eNone;
					}
				}
			}
			if(Priority >= 1) { //Add Order Alteration
				int PriorityZeroIndexed = Priority - 1;
				// The list grows when the slot is past its end. A length-2 list given priority 4
				// becomes length 4: slots 0 and 1 are copied, slot 2 is padded with k_eNone, and
				// the network is written to slot 3.
				if(PriorityZeroIndexed >= VideoAdNetworkList.Length) {
					EVideoAdNetwork[] tempList = new EVideoAdNetwork[PriorityZeroIndexed + 1];
					for(int i = 0; i < PriorityZeroIndexed; ++i)
					{
						tempList[i] = ( (i) >= VideoAdNetworkList.Length ) ? EVideoAdNetwork.k_eNone : VideoAdNetworkList[i];
					}
					VideoAdNetworkList = tempList;
				}
				// Example with the list [IronSource, MoPub] and MoPub at priority 1: the removal
				// gives [IronSource, None], then slot 0 is overwritten to give [MoPub, None].
				VideoAdNetworkList[PriorityZeroIndexed] = element;
			}
		}  
		// Same algorithm for the interstitial list, using keys of the form
		// "InterstitialAdNetwork.<name>.Priority".
		foreach( EInterstitialAdNetwork element in Enum.GetValues(typeof(EInterstitialAdNetwork))) {
			string sName = element.ToString().Substring(3);
			//Set Order
			int Priority = ZalnoviaAnalytics.GetABTestAttributeInt("InterstitialAdNetwork." + sName + ".Priority", 0, ZalnoviaAnalytics.EAnalyticsProvider.k_eNone );
			if(Priority != 0) { //Remove Order Alteration
				for(int i = 0; i < InterstitialAdNetworkList.Length; ++i) {
					if(InterstitialAdNetworkList[i] == element) {
						InterstitialAdNetworkList[i] = EInterstitialAdNetwork.k_eNone;
					}
				}
			}
			if(Priority >= 1) { //Add Order Alteration
				int PriorityZeroIndexed = Priority - 1;
				if(PriorityZeroIndexed >= InterstitialAdNetworkList.Length) {
					EInterstitialAdNetwork[] tempList = new EInterstitialAdNetwork[PriorityZeroIndexed + 1];
					for(int i = 0; i < PriorityZeroIndexed; ++i)
					{
						tempList[i] = ( (i) >= InterstitialAdNetworkList.Length ) ? EInterstitialAdNetwork.k_eNone : InterstitialAdNetworkList[i];
					}
					InterstitialAdNetworkList = tempList;
				}
				InterstitialAdNetworkList[PriorityZeroIndexed] = element;
			}
		} 

		// Same algorithm for the banner list, using keys of the form
		// "BannerAdNetwork.<name>.Priority".
		foreach( EBannerAdNetwork element in Enum.GetValues(typeof(EBannerAdNetwork))) {
			string sName = element.ToString().Substring(3);
			//Set Order
			int Priority = ZalnoviaAnalytics.GetABTestAttributeInt("BannerAdNetwork." + sName + ".Priority", 0, ZalnoviaAnalytics.EAnalyticsProvider.k_eNone );
			if(Priority != 0) { //Remove Order Alteration
				for(int i = 0; i < BannerAdNetworkList.Length; ++i) {
					if(BannerAdNetworkList[i] == element) {
						BannerAdNetworkList[i] = EBannerAdNetwork.k_eNone;
					}
				}
			}
			if(Priority >= 1) { //Add Order Alteration
				int PriorityZeroIndexed = Priority - 1;
				if(PriorityZeroIndexed >= BannerAdNetworkList.Length) {
					EBannerAdNetwork[] tempList = new EBannerAdNetwork[PriorityZeroIndexed + 1];
					for(int i = 0; i < PriorityZeroIndexed; ++i)
					{
						tempList[i] = ( (i) >= BannerAdNetworkList.Length ) ? EBannerAdNetwork.k_eNone : BannerAdNetworkList[i];
					}
					BannerAdNetworkList = tempList;
				}
				BannerAdNetworkList[PriorityZeroIndexed] = element;
			}
		} 		
	}
	
	/// <summary>
	/// Shared by every query and show method and read by IronSourceCurrentAdZone. Setting it
	/// directly changes which IronSource zone the next -2 call uses.
	/// </summary>
	public int CurrentAdZone { get { return m_nCurrentAdZone; } set { m_nCurrentAdZone = value; } }
	
	/// <summary>
	/// Called only once a reward is actually granted: from the dialog callback, or directly when
	/// dialogs are off. An empty reward name logs the event without parameters.
	/// </summary>
	private void VideoWatched( string sRewardName, int nQuantity ) {
		if( m_bLogAnalytics ) {
			if(string.IsNullOrEmpty(sRewardName))
			{
				ZalnoviaAnalytics.Log(k_sVideoWatchedKey, ZalnoviaAnalytics.EAnalyticsProvider.k_eNone);
			}
			else
			{
				Dictionary<string, string> parameters = new Dictionary<string, string> ();
				parameters.Add("Reward", sRewardName);
				parameters.Add("Quantity", nQuantity.ToString());
				ZalnoviaAnalytics.Log(k_sVideoWatchedKey, parameters, ZalnoviaAnalytics.EAnalyticsProvider.k_eNone);
			}			
		}
		
		if( IncentivePerformed != null ) {
			IncentivePerformed(sRewardName,nQuantity);
		}
		if( UpdateVideoDetails != null ) {
			UpdateVideoDetails();
		}
	}

	/// <summary>
	/// Walks the video list in priority order and returns the first positive IronSource reward
	/// amount. If no IronSource entry exists the result is -1. If IronSource yields zero or -1,
	/// that last value is returned once the walk ends.
	/// </summary>
	public int VideoIncentiveAmount( int nAdZone = k_nCurrentAdZone ) {
		int nIncentiveAmount = -1;
		
		// A value of -2 keeps the current zone. Any other value, including -1, becomes the current
		// zone for this call and for later ones.
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;
		
		for (int i = 0; i < VideoAdNetworkList.Length; ++i) {
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eAdColony )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eSponsorPay )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eSupersonic )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eColorTV )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eMoPub )
				continue;
			
			switch( VideoAdNetworkList[i] ) {						
			case EVideoAdNetwork.k_eIronSource:				
				nIncentiveAmount = IronSourceGetRewardAmount();
				if( nIncentiveAmount > 0 ) {
					return nIncentiveAmount;
				}
				break;
			}
		}
		return nIncentiveAmount;
	}
	
	/// <summary>
	/// Returns the first non-empty IronSource reward name. The result is the empty string when the
	/// list has no IronSource entry. It is null when IronSource was asked but had no zone, was
	/// capped, or did not know the placement.
	/// </summary>
	public string VideoIncentiveName( int nAdZone = k_nCurrentAdZone ) {
		string sIncentiveName = string.Empty;
		
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;
		
		for (int i = 0; i < VideoAdNetworkList.Length; ++i) {
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eFuse )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eAdColony )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eSponsorPay )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eSupersonic )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eMoPub )
				continue;
			
			switch( VideoAdNetworkList[i] ) {
			case EVideoAdNetwork.k_eIronSource:				
				sIncentiveName = IronSourceGetRewardName();
				if( !string.IsNullOrEmpty(sIncentiveName) ) {
					return sIncentiveName;
				}
				break;
			default:
				break;
			}
		}
		return sIncentiveName;
	}


	
	//Network state queries
	public bool IsIAPOfferAvailable( int nAdZone = k_nCurrentAdZone ) {
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;
		
		return false;
	}
	
	/// <summary>
	/// Passes -2 to both inner calls so they use the zone set here. The check needs a ready network
	/// and a reward amount above zero.
	/// </summary>
	public bool IsVideoIncentiveAvailable( int nAdZone = k_nCurrentAdZone ) {
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;
		
		return (VideoIncentiveNetworkReady(k_nCurrentAdZone) != EVideoAdNetwork.k_eNone) && (VideoIncentiveAmount(k_nCurrentAdZone) > 0);
	}

	/// <summary>
	/// Returns the first network in priority order whose ad is cached. Only IronSource can qualify,
	/// and its check uses the current zone's configured type, whatever that type is.
	/// </summary>
	public EVideoAdNetwork VideoIncentiveNetworkReady( int nAdZone = k_nCurrentAdZone ) {
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone; // Gets Ad Network Setting for the selected zone

		for( int i = 0; i < VideoAdNetworkList.Length; ++i ) {
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eFuse )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eAdColony )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eSponsorPay )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eSupersonic )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eAppLovin )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eColorTV )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eMoPub )
				continue;
			
			switch( VideoAdNetworkList[i] ) {
			case EVideoAdNetwork.k_eIronSource:
				if( IsIronSourceAdCached ) {
					return VideoAdNetworkList[i];
				}
				break;
			default:
				break;
			}
		}
		return EVideoAdNetwork.k_eNone;
	}

	
	/// <summary>
	/// Stops at the first network that shows an ad. It does not check m_bShowingAd itself:
	/// IronSourceShowAd sets that flag on success. If nothing is cached, it returns without any
	/// signal.
	/// </summary>
	public void ShowVideoIncentive( int nAdZone = k_nCurrentAdZone ) {
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;

		for (int i = 0; i < VideoAdNetworkList.Length; ++i) {
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eFuse ) {
				continue;
			}
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eAdColony )
				continue;
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eSponsorPay ) {
				continue;
			}
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eSupersonic ) {
				continue;
			}
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eAppLovin ) {
				continue;
			}
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eColorTV ) {
				continue;
			}
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eMoPub ) {
				continue;
			}
			switch( VideoAdNetworkList[i] ) {
			case EVideoAdNetwork.k_eIronSource:
				if( IronSourceShowAd() ) {
					return;
				}				
				break;
			default:
				break;

			}
		}
	}

	/// <summary>
	/// For IronSource this asks IronSourceCacheAd to load the current zone's own type. Only banner
	/// and interstitial zones trigger a load, so rewarded-video zones rely on the availability
	/// event. Duplicate IronSource entries request a load once per entry.
	/// </summary>
	public void CacheVideoIncentive( int nAdZone = k_nCurrentAdZone ) {

		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;

		for (int i = 0; i < VideoAdNetworkList.Length; ++i) {
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eFuse ) {
				continue;
			}
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eColorTV ) {
				continue;
			}
			if( VideoAdNetworkList[i] == EVideoAdNetwork.k_eMoPub ) {
				continue;
			}
			switch( VideoAdNetworkList[i] ) {
			case EVideoAdNetwork.k_eIronSource:				
				IronSourceCacheAd();
				break;
			default:
				break;
			}
		}
	}
	
	/// <summary>
	/// Uses the same IronSource load path as CacheVideoIncentive, but walks the interstitial list.
	/// </summary>
	public void CacheAd( int nAdZone = k_nCurrentAdZone ) {
		
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;

		for (int i = 0; i < InterstitialAdNetworkList.Length; ++i) {
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eFuse ) {
				continue;
			}
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eMoPub ) {
				continue;
			}
			switch( InterstitialAdNetworkList[i] ) {
						
			case EInterstitialAdNetwork.k_eIronSource:
				IronSourceCacheAd();
				break;
			}
		}
	}
	
	/// <summary>
	/// Refuses while another ad is showing or when the interstitial list is null or empty.
	/// </summary>
	public void ShowAd( int nAdZone = k_nCurrentAdZone) {
		ZalnoviaCore.Log ("ZalnoviaAds: show interstitial. Already showing ad=" + m_bShowingAd);
		if( m_bShowingAd || InterstitialAdNetworkList == null || InterstitialAdNetworkList.Length == 0 )
			return;
		
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;
		
		// The flag is set before the walk and cleared at the end only if no network showed
		// anything. On success it stays true until the interstitial close callback clears it.
		m_bShowingAd = true;
		m_nShowingAdZone = CurrentAdZone;
		
		for (int i = 0; i < InterstitialAdNetworkList.Length; ++i) {
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eHeyZap ) {
				continue;
			}
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eFuse ) {
				continue;
			}
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eChartBoost ) {
				continue;
			}
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eAdWhirl )
				continue;
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eIAd ) {
				continue;
			}
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eAppLovin ) {
				continue;
			}
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eIddiction ) {
				continue;
			}
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eAdMob ) {
				continue;
			}
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eMoPub ) {
				continue;
			}
			switch( InterstitialAdNetworkList[i] ) {
					case EInterstitialAdNetwork.k_eIronSource:
				if( IronSourceShowAd()) {
					return;
				}
				break;
				
				default:
					break;
			}
		}

		m_bShowingAd = false;
	}
	
	/// <summary>
	/// Calls AdNetworkCached with its default -2, so it checks the zone that was just set.
	/// </summary>
	public bool IsAdCached( int nAdZone = k_nCurrentAdZone ) {
		
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;
		
		return AdNetworkCached() != EInterstitialAdNetwork.k_eNone;
	}
	
	/// <summary>
	/// Returns the first interstitial-list entry whose ad is cached for the current zone, or
	/// k_eNone. Only IronSource entries are tested.
	/// </summary>
	public EInterstitialAdNetwork AdNetworkCached( int nAdZone = k_nCurrentAdZone ) {
		
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;
		
		for (int i = 0; i < InterstitialAdNetworkList.Length; ++i) {
			
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eChartBoost ) {
				continue;
			}
			
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eAdWhirl )
				continue;
			
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eHeyZap ) {
				continue;
			}
			
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eFuse ) {
				continue;
			}
			
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eIAd ) {
				continue;
			}
			
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eAppLovin ) {
				continue;
			}
			
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eIddiction ) {
				continue;
			}
			
			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eAdMob ) {
				continue;
			}

			if( InterstitialAdNetworkList[i] == EInterstitialAdNetwork.k_eMoPub ) {
				continue;
			}

			switch( InterstitialAdNetworkList[i] ) {

			case EInterstitialAdNetwork.k_eIronSource:
				if( IsIronSourceAdCached ) {
					return InterstitialAdNetworkList[i];
				}
				break;
			}
		}

		return EInterstitialAdNetwork.k_eNone;
	}
	
	/// <summary>
	/// fScreenHeight is only logged. A banner is shown only if the current IronSource zone is a
	/// banner zone that has loaded.
	/// </summary>
	public bool ShowBanner( float fScreenHeight = 0.0f, int nAdZone = k_nCurrentAdZone ) {
		ZalnoviaCore.Log ("ZalnoviaAds: show banner "+ fScreenHeight + " showingad=" + m_bShowingAd);
		if( m_bShowingAd ) {
			return false;
		}
		
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;

		m_bShowingAd = true;
		m_nShowingAdZone = CurrentAdZone;
		
		for (int i = 0; i < BannerAdNetworkList.Length; ++i) {
			if( BannerAdNetworkList[i] == EBannerAdNetwork.k_eIAd )
				continue;
			if( BannerAdNetworkList[i] == EBannerAdNetwork.k_eAdMob ) {
				continue;
			}
			if( BannerAdNetworkList[i] == EBannerAdNetwork.k_eAppLovin ) {
				continue;
			}
			if( BannerAdNetworkList[i] == EBannerAdNetwork.k_eMicrosoft ) {
				continue;
			}
			if( BannerAdNetworkList[i] == EBannerAdNetwork.k_eMoPub ) {
				continue;
			}
			
			switch( BannerAdNetworkList[i] ) {

			case EBannerAdNetwork.k_eIronSource:
				// Restricting the type means an interstitial or video zone fails here instead of
				// showing something else as a banner.
				if( IronSourceShowAd( IronSourceAdType.k_banner) ) {
					return true;
				}
				break;

			default:
				break;
			}
		}

		// Nothing was shown, so the busy flag set above is released. m_nShowingAdZone keeps the
		// zone that was attempted.
		m_bShowingAd = false;
		return false;
	}
	
	/// <summary>
	/// Clears m_bShowingAd even when the current zone is not a banner zone and nothing was hidden.
	/// </summary>
	public void HideBanner( int nAdZone = k_nCurrentAdZone ) {
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;
		IronSourceHideAd( IronSourceAdType.k_banner );
		m_bShowingAd = false;
	}
	
	public bool IsBannerCached( int nAdZone = k_nCurrentAdZone ) {		
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;
		
		return BannerNetworkCached() != EBannerAdNetwork.k_eNone;
	}
	
	/// <summary>
	/// Returns k_eIronSource when an IronSource entry is listed and the current zone's ad is
	/// available, and k_eNone otherwise.
	/// </summary>
	public EBannerAdNetwork BannerNetworkCached( int nAdZone = k_nCurrentAdZone ) {
		
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;

		for (int i = 0; i < BannerAdNetworkList.Length; ++i) {
			if( BannerAdNetworkList[i] == EBannerAdNetwork.k_eIAd )
				continue;
			
			if( BannerAdNetworkList[i] == EBannerAdNetwork.k_eAdMob ) {
				continue;
			}
			if( BannerAdNetworkList[i] == EBannerAdNetwork.k_eAppLovin ) {
				continue;
			}
			if( BannerAdNetworkList[i] == EBannerAdNetwork.k_eMicrosoft ) {
				continue;
			}
			if( BannerAdNetworkList[i] == EBannerAdNetwork.k_eMoPub ) {
				continue;
			}
			
			switch( BannerAdNetworkList[i] ) {

			case EBannerAdNetwork.k_eIronSource:
				if( IsIronSourceAdCached ) {
					return BannerAdNetworkList[i];
				}
				break;

			default:
				break;
			}
		}

		return EBannerAdNetwork.k_eNone;
	}
	
	/// <summary>
	/// Shows only when the current zone is an offerwall zone that is available. Otherwise nothing
	/// happens and nothing is reported.
	/// </summary>
	public void LaunchOfferWall( int nAdZone = k_nCurrentAdZone ) {
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;
		
		if( IronSourceShowAd( IronSourceAdType.k_offerWall ) ) {
			return;
		}
	}

	/// <summary>
	/// Reports whether the current IronSource zone's ad is available, whatever type that zone is.
	/// </summary>
	public bool OfferWallAvailable( int nAdZone = k_nCurrentAdZone ) {
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;

		if( IsIronSourceAdCached ) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only records the zone.
	/// </summary>
	public void RequestRewards( int nAdZone = k_nCurrentAdZone ) {
		CurrentAdZone = (nAdZone == k_nCurrentAdZone) ? CurrentAdZone : nAdZone;
	}
	
	/// <summary>
	/// Calls to it are omitted unless the VERBOSE symbol is defined where they are made. When
	/// present, output also needs m_bFuseLogging.
	/// </summary>
	[System.Diagnostics.Conditional("VERBOSE")]
	public static void DebugLogFuse(string format, params object[] parameters)
	{
		if(ZalnoviaSingleton<ZalnoviaAds>.Get.m_bFuseLogging)
			ZalnoviaCore.Log("ZalnoviaAds[Fuse]: " + String.Format(format, parameters));
	}
	
#region iron source
	/// <summary>
	/// With no zones configured, IronSource is switched off so that every later helper returns
	/// early. Consent is withdrawn for a child before any init call. Init is then issued once for
	/// each ad unit type that at least one zone uses.
	/// </summary>
	private void Awake_IronSource() {
		if( m_ironSourceAdZones == null || m_ironSourceAdZones.Length == 0 )
			m_bUseIronSource = false;
		
		if( m_bUseIronSource ) {
			if( m_ironSourceEventsPrefab != null )
			{
				// The events prefab is parented to this object so it lives and dies with it.
				var ironSourceEvents = (GameObject)Object.Instantiate(m_ironSourceEventsPrefab, Vector3.zero, Quaternion.identity);
				ironSourceEvents.transform.parent = transform;
			}

			if( IsChild ) {
				IronSource.Agent.setConsent(false);
			}

			if( m_ironSourceAdZones.Where(x => x.m_adType == IronSourceAdType.k_rewardedVideo).Count() > 0 ) {
				IronSource.Agent.init(m_ironSourceAppKey, IronSourceAdUnits.REWARDED_VIDEO);
			}
			if( m_ironSourceAdZones.Where(x => x.m_adType == IronSourceAdType.k_interstitial).Count() > 0 ) {
				IronSource.Agent.init(m_ironSourceAppKey, IronSourceAdUnits.INTERSTITIAL);
			}
			if( m_ironSourceAdZones.Where(x => x.m_adType == IronSourceAdType.k_offerWall).Count() > 0 ) {
				IronSource.Agent.init(m_ironSourceAppKey, IronSourceAdUnits.OFFERWALL);
			}
			if( m_ironSourceAdZones.Where(x => x.m_adType == IronSourceAdType.k_banner).Count() > 0 ) {
				IronSource.Agent.init(m_ironSourceAppKey, IronSourceAdUnits.BANNER);
			}

			IronSource.Agent.shouldTrackNetworkState(true);
		
		
			// The interstitial load starts before the handlers below are attached, so an immediate
			// ready or failed event would not reach them.
			if( m_preLoadInterstitial ) {
				IronSource.Agent.loadInterstitial();
			}
		
			IronSourceEvents.onRewardedVideoAdOpenedEvent += OnISRewardedVideoAdOpenedEvent;
			IronSourceEvents.onRewardedVideoAdClosedEvent += OnISRewardedVideoAdClosedEvent;
			IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += OnISRewardedVideoAvailabilityChangedEvent;
			IronSourceEvents.onRewardedVideoAdStartedEvent += OnISRewardedVideoAdStartedEvent;
			IronSourceEvents.onRewardedVideoAdEndedEvent += OnISRewardedVideoAdEndedEvent;
			IronSourceEvents.onRewardedVideoAdRewardedEvent += OnISRewardedVideoAdRewardedEvent;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent += OnISRewardedVideoAdShowFailedEvent;

			IronSourceEvents.onInterstitialAdReadyEvent += OnISInterstitialAdReadyEvent;
			IronSourceEvents.onInterstitialAdLoadFailedEvent += OnISInterstitialAdLoadFailedEvent;
			IronSourceEvents.onInterstitialAdShowSucceededEvent += OnISInterstitialAdShowSucceededEvent;
			IronSourceEvents.onInterstitialAdShowFailedEvent += OnISInterstitialAdShowFailedEvent;
			IronSourceEvents.onInterstitialAdClickedEvent += OnISInterstitialAdClickedEvent;
			IronSourceEvents.onInterstitialAdOpenedEvent += OnISInterstitialAdOpenedEvent;
			IronSourceEvents.onInterstitialAdClosedEvent += OnISInterstitialAdClosedEvent;
		
			IronSourceEvents.onBannerAdLoadedEvent += OnISBannerAdLoadedEvent;
			IronSourceEvents.onBannerAdLoadFailedEvent += OnISBannerAdLoadFailedEvent;
			IronSourceEvents.onBannerAdClickedEvent += OnISBannerAdClickedEvent;
			IronSourceEvents.onBannerAdScreenPresentedEvent += OnISBannerAdScreenPresentedEvent;
			IronSourceEvents.onBannerAdScreenDismissedEvent += OnISBannerAdScreenDismissedEvent;
			IronSourceEvents.onBannerAdLeftApplicationEvent += OnISBannerAdLeftApplicationEvent;

			IronSourceEvents.onOfferwallClosedEvent += OnISOfferwallClosedEvent;
			IronSourceEvents.onOfferwallOpenedEvent += OnISOfferwallOpenedEvent;
			IronSourceEvents.onOfferwallShowFailedEvent += OnISOfferwallShowFailedEvent;
			IronSourceEvents.onOfferwallAdCreditedEvent += OnISOfferwallAdCreditedEvent;
			IronSourceEvents.onGetOfferwallCreditsFailedEvent += OnISGetOfferwallCreditsFailedEvent;
			IronSourceEvents.onOfferwallAvailableEvent += OnISOfferwallAvailableEvent;
		}
	}
	
	/// <summary>
	/// Uses the same flag as Awake_IronSource, so it removes exactly the handlers added there
	/// unless the flag changed in between.
	/// </summary>
	private void OnDestroy_IronSource() {
		if( m_bUseIronSource ) {
			IronSourceEvents.onRewardedVideoAdOpenedEvent -= OnISRewardedVideoAdOpenedEvent;
			IronSourceEvents.onRewardedVideoAdClosedEvent -= OnISRewardedVideoAdClosedEvent;
			IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= OnISRewardedVideoAvailabilityChangedEvent;
			IronSourceEvents.onRewardedVideoAdStartedEvent -= OnISRewardedVideoAdStartedEvent;
			IronSourceEvents.onRewardedVideoAdEndedEvent -= OnISRewardedVideoAdEndedEvent;
			IronSourceEvents.onRewardedVideoAdRewardedEvent -= OnISRewardedVideoAdRewardedEvent;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent -= OnISRewardedVideoAdShowFailedEvent;
			IronSourceEvents.onInterstitialAdReadyEvent -= OnISInterstitialAdReadyEvent;
			IronSourceEvents.onInterstitialAdLoadFailedEvent -= OnISInterstitialAdLoadFailedEvent;
			IronSourceEvents.onInterstitialAdShowSucceededEvent -= OnISInterstitialAdShowSucceededEvent;
			IronSourceEvents.onInterstitialAdShowFailedEvent -= OnISInterstitialAdShowFailedEvent;
			IronSourceEvents.onInterstitialAdClickedEvent -= OnISInterstitialAdClickedEvent;
			IronSourceEvents.onInterstitialAdOpenedEvent -= OnISInterstitialAdOpenedEvent;
			IronSourceEvents.onInterstitialAdClosedEvent -= OnISInterstitialAdClosedEvent;
			IronSourceEvents.onBannerAdLoadedEvent -= OnISBannerAdLoadedEvent;
			IronSourceEvents.onBannerAdLoadFailedEvent -= OnISBannerAdLoadFailedEvent;
			IronSourceEvents.onBannerAdClickedEvent -= OnISBannerAdClickedEvent;
			IronSourceEvents.onBannerAdScreenPresentedEvent -= OnISBannerAdScreenPresentedEvent;
			IronSourceEvents.onBannerAdScreenDismissedEvent -= OnISBannerAdScreenDismissedEvent;
			IronSourceEvents.onBannerAdLeftApplicationEvent -= OnISBannerAdLeftApplicationEvent;
			IronSourceEvents.onOfferwallClosedEvent -= OnISOfferwallClosedEvent;
			IronSourceEvents.onOfferwallOpenedEvent -= OnISOfferwallOpenedEvent;
			IronSourceEvents.onOfferwallShowFailedEvent -= OnISOfferwallShowFailedEvent;
			IronSourceEvents.onOfferwallAdCreditedEvent -= OnISOfferwallAdCreditedEvent;
			IronSourceEvents.onGetOfferwallCreditsFailedEvent -= OnISGetOfferwallCreditsFailedEvent;
			IronSourceEvents.onOfferwallAvailableEvent -= OnISOfferwallAvailableEvent;
		}
	}
	

	/// <summary>
	/// With three zones: -1 gives zone 0, 2 gives zone 2, and 3 or -2 give null. Null also results
	/// when IronSource is off or has no zones.
	/// </summary>
	private IronSourceAdZone IronSourceCurrentAdZone() {
		if( !m_bUseIronSource || m_ironSourceAdZones == null || m_ironSourceAdZones.Length == 0 ) {
			return null;
		}

		if( CurrentAdZone == k_nDefaultAdZone ) {
			return m_ironSourceAdZones[0];
		}
		if( CurrentAdZone < 0 || CurrentAdZone >= m_ironSourceAdZones.Length ) {
			return null;
		}
		return m_ironSourceAdZones[CurrentAdZone];
	}
	/// <summary>
	/// Returns the index of the first zone with the given placement name. It returns -3 when there
	/// is no match or IronSource is off, a value distinct from both -1 and -2.
	/// </summary>
	private int IronSourceAdZoneIndex(string placementName) {
		if( !m_bUseIronSource || m_ironSourceAdZones == null || m_ironSourceAdZones.Length == 0 ) {
			return -3;
		}		
		for(int i = 0; i < m_ironSourceAdZones.Length; ++i) {
			if( m_ironSourceAdZones[i].m_placementName == placementName ) {
				return i;
			}
		}
		return -3;
	}

	
	///<summary>
	///Checks whether IronSource is configured and IronSource reports an ad as cached for the current zone.
	///</summary>
	private bool IsIronSourceAdCached {
		// Rewarded-video and interstitial zones also require that IronSource reports the placement
		// as not capped. Banner and offerwall zones use only the callback flags. A k_none zone is
		// never cached.
		get {
			IronSourceAdZone zone = IronSourceCurrentAdZone();
			if( zone == null ) {
				return false;
			}
			else if( zone.m_adType == IronSourceAdType.k_rewardedVideo ) {
				return m_ironSourceRewardedVideoAvailable && !IronSource.Agent.isRewardedVideoPlacementCapped(zone.m_placementName);
			}
			else if( zone.m_adType == IronSourceAdType.k_interstitial ) {
				return m_ironSourceInterstitialAvailable && !IronSource.Agent.isInterstitialPlacementCapped(zone.m_placementName);
			}
			else if( zone.m_adType == IronSourceAdType.k_banner ) {
				return m_ironSourceBannerAvailable;
			}
			else if( zone.m_adType == IronSourceAdType.k_offerWall ) {
				return m_ironSourceOfferWallAvailable;
			}
			return false;
		}
	}
	///<summary>
	///Request an ad from IronSource, if possible.
	///<param name="adType">If k_none, will use the ad type for the current zone. Otherwise, check only this ad type.</param>
	///</summary>
	public void IronSourceCacheAd( IronSourceAdType adType = IronSourceAdType.k_none ) {
		IronSourceAdZone zone = IronSourceCurrentAdZone();
		if( zone == null ) {
			//No Zone
			return;
		}
		if( adType != IronSourceAdType.k_none && adType != zone.m_adType ) {
			//Requested Ad Type is wrong
			return;
		}
		// Rewarded-video and offerwall zones request nothing here. A banner is loaded at the
		// standard size at the bottom of the screen for the zone's placement.
		if( zone.m_adType == IronSourceAdType.k_banner ) {
			IronSource.Agent.loadBanner(IronSourceBannerSize.BANNER, IronSourceBannerPosition.BOTTOM, zone.m_placementName);
		} else if( zone.m_adType == IronSourceAdType.k_interstitial ) {
			IronSource.Agent.loadInterstitial();
		}
	}
	///<summary>
	///Show the cached ad for the current IronSource zone, if applicable.
	///<param name="adType">If k_none, will use the ad type for the current zone. Otherwise, check only this ad type.</param>
	///</summary>
	private bool IronSourceShowAd( IronSourceAdType adType = IronSourceAdType.k_none ) {
		IronSourceAdZone zone = IronSourceCurrentAdZone();
		if( zone == null ) {
			return false;
		}
		// Availability is checked before the type filter, so both must pass before anything is
		// displayed.
		if( !IsIronSourceAdCached ) {
			return false;
		}
		if( adType != IronSourceAdType.k_none && adType != zone.m_adType ) {
			return false;
		}
		if( zone.m_adType == IronSourceAdType.k_banner ) {
			IronSource.Agent.displayBanner();
		} else if( zone.m_adType == IronSourceAdType.k_interstitial ) {
			IronSource.Agent.showInterstitial(zone.m_placementName);
		} else if( zone.m_adType == IronSourceAdType.k_rewardedVideo ) {
			IronSource.Agent.showRewardedVideo(zone.m_placementName);
		} else if( zone.m_adType == IronSourceAdType.k_offerWall ) {
			IronSource.Agent.showOfferwall(zone.m_placementName);
        } else {
			return false;
		}
		// Set here as well as by the callers, so a video started through ShowVideoIncentive also
		// blocks ShowAd and ShowBanner until its close event.
		m_bShowingAd = true;
		return true;
	}
	///<summary>
	///Hide the IronSource ad, if applicable for the current zone.
	///<param name="adType">If k_none, will use the ad type for the current zone. Otherwise, check only this ad type.</param>
	///</summary>
	private bool IronSourceHideAd( IronSourceAdType adType = IronSourceAdType.k_none ) {
		IronSourceAdZone zone = IronSourceCurrentAdZone();
		if( zone == null ) {
			return false;
		}
		if( adType != IronSourceAdType.k_none && adType != zone.m_adType ) {
			return false;
		}
		// The banner is destroyed, not just hidden, and its flag is cleared. A new
		// IronSourceCacheAd load and its loaded event are needed before ShowBanner can succeed
		// again.
		if( zone.m_adType == IronSourceAdType.k_banner ) {
			IronSource.Agent.hideBanner();
			IronSource.Agent.destroyBanner();
			m_ironSourceBannerAvailable = false;
			m_bShowingAd = false;
			if( AdClosed != null ) {
				AdClosed();
			}
		} else {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Only Given becomes true, so consent withheld and consent not yet known are treated the same.
	/// </summary>
	public static void SetGDPRConsent_IronSource( GDPRConsent consent ) {
		bool ironConsent = ( consent==GDPRConsent.Given );
		IronSource.Agent.setConsent(ironConsent);
	}

	public static GDPRConsent GetGDPRConsent_IronSource() {
		return GDPRConsent.Unknown;
	}
	
	/// <summary>
	/// Returns -1 when there is no zone, when the placement is capped, or when IronSource has no
	/// info for it. Otherwise it returns IronSource's amount for the placement.
	/// </summary>
	public int IronSourceGetRewardAmount() {
		IronSourceAdZone zone = IronSourceCurrentAdZone();
		if( zone == null ) {
			//No Zone
			return -1;
		}
		if( IronSource.Agent.isRewardedVideoPlacementCapped( zone.m_placementName ) ) {
			//Capped Currently
			return -1;
		}
		IronSourcePlacement placement = IronSource.Agent.getPlacementInfo(zone.m_placementName);
		if(placement == null) {
			//Invalid Placement
			return -1;
		}
		return placement.getRewardAmount();
	}
	/// <summary>
	/// Mirrors IronSourceGetRewardAmount but returns null in each failure case.
	/// </summary>
	public string IronSourceGetRewardName() {
		IronSourceAdZone zone = IronSourceCurrentAdZone();
		if( zone == null ) {
			//No Zone
			return null;
		}
		if( IronSource.Agent.isRewardedVideoPlacementCapped( zone.m_placementName ) ) {
			//Capped Currently
			return null;
		}
		IronSourcePlacement placement = IronSource.Agent.getPlacementInfo(zone.m_placementName);
		if(placement == null) {
			//Invalid Placement
			return null;
		}
		return placement.getRewardName();
	}

	/// <summary>
	/// Looks up the zone by the placement IronSource rewarded, not by CurrentAdZone. An unknown
	/// placement grants nothing and raises no events.
	/// </summary>
	private void IronSourceApplyPlacementReward(IronSourcePlacement placement) {
		IronSourceAdZone zone = m_ironSourceAdZones.Where(z => z.m_placementName == placement.getPlacementName()).FirstOrDefault();
		if( zone == null ) {
			return;
		}

		if(m_showSystemDialogForRewardedVideos) {
			// Zone strings are localised when present. Otherwise the currency falls back to
			// IronSource's reward name and the message and button fall back to the defaults. For
			// example, a message "+ {0} {1}", amount 10 and currency "Gems" show "+ 10 Gems".
			string sCurrency = (!string.IsNullOrEmpty(zone.m_rewardCurrency)) ? ZalnoviaCore.Localise(zone.m_rewardCurrency) : placement.getRewardName();
			string sMessage = (!string.IsNullOrEmpty(zone.m_rewardMessage)) ? ZalnoviaCore.Localise(zone.m_rewardMessage) : k_sISDefaultRewardMessage;
			string sContent = string.Format(sMessage, placement.getRewardAmount(), sCurrency);
			string sConfirm = (!string.IsNullOrEmpty(zone.m_rewardConfirm)) ? ZalnoviaCore.Localise(zone.m_rewardConfirm) : k_sISDefaultRewardConfirm;
			
			// The reward is granted when the dialog callback runs, whatever its bool argument is.
			// It is therefore delivered only after the dialog is answered.
			ZalnoviaCore.ShowSystemDialog(sContent, null, sConfirm, null, delegate(bool isTrue) {
				VideoWatched( placement.getRewardName(), placement.getRewardAmount() );
			});
		} else {
			VideoWatched( placement.getRewardName(), placement.getRewardAmount() );
		}
	}

	/// <summary>
	/// Calls to it are omitted unless DEVELOPMENT is defined. The prefix is joined to the format
	/// before formatting, so it must contain no braces.
	/// </summary>
	[System.Diagnostics.Conditional("DEVELOPMENT")]
	public static void DebugLogIronSource(string format, params object[] parameters)
	{
		if(ZalnoviaSingleton<ZalnoviaAds>.Get.m_bIronSourceLogging)
			ZalnoviaCore.Log(String.Format("ZalnoviaAds[IronSource]: " + format, parameters), "IRONSOURCE");
	}
	
	#region RewardedVideo
    //Invoked when the RewardedVideo ad view has opened.
	private void OnISRewardedVideoAdOpenedEvent() {
		// Drops any held reward so that only one earned during this video is applied when it
		// closes.
		m_ironSourcePlacementRewardOnClose = null;
    }
    
    //Invoked when the RewardedVideo ad view is about to be closed.
    //A reward received while the video was showing is applied now.
	private void OnISRewardedVideoAdClosedEvent() {
		// The busy flag is cleared and AdClosed is raised before the held reward is applied.
		// Listeners therefore see the close before IncentivePerformed.
		m_bShowingAd = false;
		if( AdClosed != null ) {
			AdClosed();
		}
		if( m_ironSourcePlacementRewardOnClose != null ) {
			IronSourceApplyPlacementReward(m_ironSourcePlacementRewardOnClose);
			m_ironSourcePlacementRewardOnClose = null;
		}
    }
    
    //Invoked when there is a change in the ad availability status.
    //@param - available - value will change to true when rewarded videos are available. 
    //Value will change to false when no videos are available.
	private void OnISRewardedVideoAvailabilityChangedEvent(bool available) {
		// Only this callback sets the rewarded-video flag. IsIronSourceAdCached also checks
		// capping on top of it.
		m_ironSourceRewardedVideoAvailable = available;
    }
    
    //Invoked when the video ad starts playing. 
	private void OnISRewardedVideoAdStartedEvent() {
    }
    
    //Invoked when the video ad finishes playing.
	private void OnISRewardedVideoAdEndedEvent() {
    }
    
    //Invoked when the user completed the video and should be rewarded. 
    //If the ad is still showing, the reward is held until it closes.
    //
    //@param - placement - placement object which contains the reward data
    //
	private void OnISRewardedVideoAdRewardedEvent(IronSourcePlacement placement) {
		// While a video is still on screen the reward is held for the close handler, and only one
		// is held, so a second reward replaces the first. Once the video has closed, the reward is
		// applied at once.
		if( m_bShowingAd ) {
			m_ironSourcePlacementRewardOnClose = placement;
		} else {
			IronSourceApplyPlacementReward(placement);
		}
    }
    //Invoked when RewardedVideo call to show a rewarded video has failed
    //IronSourceError contains the reason for the failure.
	private void OnISRewardedVideoAdShowFailedEvent(IronSourceError error) {
    }
	#endregion
	
	#region Interstitial
    //Invoked when the interstitial ad failed to load.
    //@param error - IronSourceError - contains information about the failure.
	private void OnISInterstitialAdLoadFailedEvent(IronSourceError error) {
		// A failed load leaves no interstitial available until a later ready event.
		m_ironSourceInterstitialAvailable = false;
    }

    //Invoked when the interstitial ad was shown successfully.
	private void OnISInterstitialAdShowSucceededEvent() {
    }
    //Invoked when the interstitial ad failed to show.
	private void OnISInterstitialAdShowFailedEvent(IronSourceError error) {
    }
    
    //Invoked when the ad is clicked. 
	private void OnISInterstitialAdClickedEvent() {
    }
    
    //Invoked when the interstitial ad closed and the user goes back to the application screen.
	private void OnISInterstitialAdClosedEvent() {
		// Availability is cleared because the shown interstitial is used up. When preloading is
		// on, the next one is requested after both close events have been raised.
		m_bShowingAd = false;
		m_ironSourceInterstitialAvailable = false;
		if( AdClosed != null ) {
			AdClosed();
		}
		if( InterstitialClosed != null ) {
			InterstitialClosed();
		}
		
		if( m_preLoadInterstitial ) {
			IronSource.Agent.loadInterstitial();
		}
    }
    
    //Invoked when the Interstitial is Ready to shown after load function is called
	private void OnISInterstitialAdReadyEvent() {
		// Set after a loadInterstitial call succeeds. ShowAd needs this flag and an uncapped
		// placement.
		m_ironSourceInterstitialAvailable = true;
    }
    
    //Invoked when the Interstitial Ad Unit has opened
	private void OnISInterstitialAdOpenedEvent() {
    }
	#endregion
	
	#region Banner
    //Invoked once the banner has loaded
	private void OnISBannerAdLoadedEvent() {
		// Lets ShowBanner display the banner that IronSourceCacheAd loaded.
		m_ironSourceBannerAvailable = true;
    }
    //Invoked when the banner loading process has failed.
    //@param error - IronSourceError - contains information about the failure.
	private void OnISBannerAdLoadFailedEvent(IronSourceError error) {
		m_ironSourceBannerAvailable = false;
    }
    // Indicates that the banner was clicked.
	private void OnISBannerAdClickedEvent() {
    }   
    // invoked when the Banner Ad Unit has opened. This is the impression indication. 
	private void OnISBannerAdScreenPresentedEvent() {
    }   
    // Invoked when the banner is about to close.
	private void OnISBannerAdScreenDismissedEvent() {
    }   
    // Invoked when the user leaves the app.
	private void OnISBannerAdLeftApplicationEvent() {
    }
	#endregion

	#region OfferWall
	//Invoked when there is a change in the ad availability status.
	//@param - canShowOfferwall - true when the offerwall is available
	private void OnISOfferwallAvailableEvent(bool canShowOfferwall) {
		// Only this callback sets offerwall availability. LaunchOfferWall and OfferWallAvailable
		// read it through IsIronSourceAdCached.
		m_ironSourceOfferWallAvailable = canShowOfferwall;
	}

    //invoked when the Offerwall successfully loads for the user, after calling the 'showOfferwall' method
	private void OnISOfferwallOpenedEvent() {
    }
    
    //Invoked when the method 'showOfferWall' is called and the OfferWall fails to load.
    //@param error - IronSouceError - Contains information about the failure.
	private void OnISOfferwallShowFailedEvent(IronSourceError error) {
    }
    
    //Invoked each time the user completes an Offer.
    //@param creditInfo - Dictonary - Contains number of credits the user has completed.
	private void OnISOfferwallAdCreditedEvent(Dictionary<string,object> dict) {
		IronSourceAdZone zone = IronSourceCurrentAdZone();
		if( zone == null ) {
			//No Zone
			return;
		}
    }
    
    //Invoked when the method 'getOfferWallCredits' fails to retrieve
    //the user credits info.
    //@param error - IronSourceError - Contains information about the failure.
	private void OnISGetOfferwallCreditsFailedEvent(IronSourceError error) {
    }
    
    //Invoked when the offerwall closed and the user goes back to the application screen.
	private void OnISOfferwallClosedEvent() {
		// Releases the busy flag and notifies AdClosed listeners. Offerwall availability is left
		// to its own callback.
		m_bShowingAd = false;
		if( AdClosed != null ) {
			AdClosed();
		}
    }
	#endregion
#endregion
}
