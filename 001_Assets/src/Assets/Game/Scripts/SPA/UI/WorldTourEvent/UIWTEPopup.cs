using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The World Tour promotion (PopupNames.WTEPopup): a row per stage reward of the period, the time until the period resets,
/// and a rewarded video whose reward claims the next stage.
/// </summary>
public class UIWTEPopup : ZalnoviaScreenBase
{
    [SerializeField] private Transform m_listParent;
    [SerializeField] private UIWTEAdListItem m_itemPrefab;
    [SerializeField] private ZalnoviaButton m_watchButton;
    [SerializeField] private GameObject m_noMorePrizes;
    [SerializeField] private CountdownTimer m_resetTimer;

    private readonly List<UIWTEAdListItem> m_items = new List<UIWTEAdListItem>();

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        ZalnoviaSingleton<RewardedAdsManager>.Get.OnUpdated.AddListener(Refresh);
        ZalnoviaAds.VideoCacheStateChanged += Refresh;
        Refresh();
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        ZalnoviaSingleton<RewardedAdsManager>.Get.OnUpdated.RemoveListener(Refresh);
        ZalnoviaAds.VideoCacheStateChanged -= Refresh;
        ZalnoviaAds.IncentivePerformed -= OnIncentivePerformed;
    }

    private void Refresh()
    {
        RewardedAdsManager rewardedAds = ZalnoviaSingleton<RewardedAdsManager>.Get;
        List<WTEPromotionAd> ads = rewardedAds.Promotion.Ads;

        while (m_items.Count < ads.Count)
        {
            m_items.Add(Instantiate(m_itemPrefab, m_listParent));
        }
        for (int i = 0; i < m_items.Count; i++)
        {
            m_items[i].gameObject.SetActive(i < ads.Count);
            if (i < ads.Count)
            {
                m_items[i].Show(i, ads[i]);
            }
        }

        bool hasAds = rewardedAds.HasAdsAvailable;
        m_watchButton.gameObject.SetActive(hasAds);
        m_watchButton.interactable = hasAds && ZalnoviaSingleton<ZalnoviaAds>.Get.IsVideoIncentiveAvailable();
        m_noMorePrizes.SetActive(!hasAds);
        m_resetTimer.TargetDate = DateTime.Now.AddSeconds(rewardedAds.Promotion.TimeRemaining);
    }

    // Button event: the video's reward claims the next stage
    public void WatchAd()
    {
        if (!ZalnoviaSingleton<RewardedAdsManager>.Get.HasAdsAvailable || !ZalnoviaSingleton<ZalnoviaAds>.Get.IsVideoIncentiveAvailable())
        {
            return;
        }
        ZalnoviaAds.IncentivePerformed -= OnIncentivePerformed;
        ZalnoviaAds.IncentivePerformed += OnIncentivePerformed;
        ZalnoviaSingleton<ZalnoviaAds>.Get.ShowVideoIncentive();
    }

    private void OnIncentivePerformed(string rewardName, int amount)
    {
        ZalnoviaAds.IncentivePerformed -= OnIncentivePerformed;
        ZalnoviaSingleton<RewardedAdsManager>.Get.ClaimAd(Refresh);
    }
}
