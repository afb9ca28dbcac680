// Stands in for the ironSource mediation SDK: an ad service is not rebuilt; initialisation succeeds, no ad is ever loaded, available or shown, and no reward is ever given.
using System;
using System.Collections.Generic;

public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
    public const string INTERSTITIAL = "interstitial";
    public const string OFFERWALL = "offerwall";
    public const string BANNER = "banner";
}

public enum IronSourceBannerPosition
{
    TOP = 1,
    BOTTOM = 2,
}

public class IronSourceBannerSize
{
    public static readonly IronSourceBannerSize BANNER = new IronSourceBannerSize("BANNER");

    private readonly string m_description;

    private IronSourceBannerSize(string description)
    {
        m_description = description;
    }

    public override string ToString()
    {
        return m_description;
    }
}

public class IronSourceError
{
    private readonly int m_code;
    private readonly string m_description;

    internal IronSourceError(int code, string description)
    {
        m_code = code;
        m_description = description;
    }

    public override string ToString()
    {
        return m_code + " : " + m_description;
    }
}

public class IronSourcePlacement
{
    private string m_placementName;
    private string m_rewardName;
    private int m_rewardAmount;

    public string getPlacementName() { return m_placementName; }
    public string getRewardName() { return m_rewardName; }
    public int getRewardAmount() { return m_rewardAmount; }
}

public static class IronSourceEvents
{
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action onRewardedVideoAdStartedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action onInterstitialAdReadyEvent;
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action onInterstitialAdShowSucceededEvent;
    public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
    public static event Action onInterstitialAdClickedEvent;
    public static event Action onInterstitialAdOpenedEvent;
    public static event Action onInterstitialAdClosedEvent;
    public static event Action onBannerAdLoadedEvent;
    public static event Action<IronSourceError> onBannerAdLoadFailedEvent;
    public static event Action onBannerAdClickedEvent;
    public static event Action onBannerAdScreenPresentedEvent;
    public static event Action onBannerAdScreenDismissedEvent;
    public static event Action onBannerAdLeftApplicationEvent;
    public static event Action onOfferwallClosedEvent;
    public static event Action onOfferwallOpenedEvent;
    public static event Action<IronSourceError> onOfferwallShowFailedEvent;
    public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
    public static event Action<IronSourceError> onGetOfferwallCreditsFailedEvent;
    public static event Action<bool> onOfferwallAvailableEvent;

    internal static void NoFill(string adUnit, bool showing)
    {
        IronSourceError error = new IronSourceError(509, "No ads to show for " + adUnit);
        switch (adUnit)
        {
            case IronSourceAdUnits.REWARDED_VIDEO:
                onRewardedVideoAdShowFailedEvent?.Invoke(error);
                break;
            case IronSourceAdUnits.INTERSTITIAL:
                (showing ? onInterstitialAdShowFailedEvent : onInterstitialAdLoadFailedEvent)?.Invoke(error);
                break;
            case IronSourceAdUnits.BANNER:
                onBannerAdLoadFailedEvent?.Invoke(error);
                break;
            case IronSourceAdUnits.OFFERWALL:
                onOfferwallShowFailedEvent?.Invoke(error);
                break;
        }
    }
}

public class IronSource
{
    private static readonly IronSource s_agent = new IronSource();

    private readonly HashSet<string> m_initialisedUnits = new HashSet<string>();
    private bool m_consent;
    private bool m_trackNetworkState;

    public static IronSource Agent
    {
        get { return s_agent; }
    }

    public void init(string appKey, params string[] adUnits)
    {
        m_initialisedUnits.UnionWith(adUnits);
    }

    public void setConsent(bool consent)
    {
        m_consent = consent;
    }

    public void shouldTrackNetworkState(bool track)
    {
        m_trackNetworkState = track;
    }

    public bool isRewardedVideoPlacementCapped(string placementName)
    {
        return false;
    }

    public bool isInterstitialPlacementCapped(string placementName)
    {
        return false;
    }

    public IronSourcePlacement getPlacementInfo(string placementName)
    {
        return null;
    }

    public void loadInterstitial()
    {
        IronSourceEvents.NoFill(IronSourceAdUnits.INTERSTITIAL, false);
    }

    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position, string placementName)
    {
        IronSourceEvents.NoFill(IronSourceAdUnits.BANNER, false);
    }

    public void showInterstitial(string placementName)
    {
        IronSourceEvents.NoFill(IronSourceAdUnits.INTERSTITIAL, true);
    }

    public void showRewardedVideo(string placementName)
    {
        IronSourceEvents.NoFill(IronSourceAdUnits.REWARDED_VIDEO, true);
    }

    public void showOfferwall(string placementName)
    {
        IronSourceEvents.NoFill(IronSourceAdUnits.OFFERWALL, true);
    }

    public void displayBanner()
    {
    }

    public void hideBanner()
    {
    }

    public void destroyBanner()
    {
    }
}
