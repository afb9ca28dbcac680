/*
 * Tracks the player's rewarded-ad progress from the backend. Init creates an empty promotion and
 * fetches ad config and progress; Update fetches again whenever the promotion asks to refresh,
 * with IsLoading stopping overlapping requests. Each response replaces the promotion, sets
 * CurrentAdIndex to the number of ads watched and raises OnUpdated.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

public class RewardedAdsManager : ZalnoviaSingleton<RewardedAdsManager>
{
    public UnityEvent OnUpdated = new UnityEvent();
    public bool IsLoading { get; protected set; }
    public bool IsReady { get; protected set; }
    public int CurrentAdIndex { get; protected set; }

    public WTEPromotion Promotion { get; protected set; }
    
    public WTEPromotionAd CurrentAd => Promotion.Ads[CurrentAdIndex];

    /// <summary>
    /// CurrentAdIndex is the count watched, so it points at the next ad: with 3 ads and 2 watched,
    /// index 2 is the last one; at 3 none remain.
    /// </summary>
    public bool HasAdsAvailable => CurrentAdIndex < Promotion.Ads.Count;

    public void Init()
    {
        Promotion = new WTEPromotion();
        UpdateFromServer();
    }

    private void Update()
    {
        if (!IsLoading && Promotion != null && Promotion.ShouldRefresh)
        {
            UpdateFromServer();
        }
    }

    private void UpdateFromServer()
    {
        if (!IsLoading)
        {
            IsLoading = true;
            
            BackendAPI.GetAdsProgress(OnGotServerAds);
        }
    }

    public void ClaimAd(System.Action callback)
    {
        BackendAPI.ClaimRewardedAd(response => OnClaimAd(response, callback));
    }

    private void OnClaimAd(IDictionary<string, object> response, System.Action callback)
    {
        var responseHelper = new ResponseHelper(response);
        // The ad is read before progress is updated from the response, so the crate opened belongs
        // to the ad just claimed.
        var currentAd = CurrentAd;

        if (currentAd.IsCrate)
        {
            CrateManager.Get.OpenCrateRewardsFromServerResponse(CurrentAd.ItemGUID, "RewardedAds", response);
        }

        UpdateUserProgres(responseHelper);
        
        callback?.Invoke();
    }

    private void OnGotServerAds(IDictionary<string, object> response)
    {
        ResponseHelper responseHelper = new ResponseHelper(response);
        ResponseHelper adRewardConfig = new ResponseHelper(responseHelper.GetDictionary("adRewardConfig"));

        UpdateUserProgres(responseHelper);
        
        Promotion = new WTEPromotion(adRewardConfig);
        IsReady = true;
        IsLoading = false;

        OnUpdated.Invoke();
    }

    public void UpdateUserProgres(ResponseHelper responseData)
    {
        var adRewardProgress = new ResponseHelper(responseData.GetDictionary("adRewardProgress"));
        CurrentAdIndex = adRewardProgress.GetInt("numAdsWatched");
    }
}
