using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Zalnovia.Player;

namespace Tests.Client
{
    // The World Tour promotion: stage rewards from the backend stand-in's ad progress, claims and the period's cap.
    public class WteTests : IDisposable
    {
        private readonly string m_dataFolder = Path.Combine(Path.GetTempPath(), "wte-" + Guid.NewGuid().ToString("N"));

        public WteTests()
        {
            EngineHost.Reset();
            ReturningPlayer.SaveWithTutorialDone(m_dataFolder);
        }

        public void Dispose()
        {
            EngineHost.Reset();
            try { Directory.Delete(m_dataFolder, true); } catch (IOException) { }
        }

        private JObject BackendPlayer()
        {
            JObject state = JObject.Parse(File.ReadAllText(Path.Combine(m_dataFolder, "backend.json")));
            return (JObject)((JProperty)state["Players"].First).Value;
        }

        private static bool Claim(PlayerHost host)
        {
            bool claimed = false;
            ZalnoviaSingleton<RewardedAdsManager>.Get.ClaimAd(() => claimed = true);
            host.RunUntil(() => claimed, 10f);
            return claimed;
        }

        [Fact]
        public void ThePromotionListsItsStagesAndAClaimGrantsTheNextStagesReward()
        {
            using (PlayerHost host = PlayerHost.Start(m_dataFolder, Loopback.FreePort(), null, false))
            {
                Assert.True(host.Boot(60f), PlayerHost.DescribeScreen());
                host.Press("/ZalnoviaUI/HomeScreen(Clone)/Canvas/WTEButton");
                host.RunUntilIdle(10f);
                UIWTEPopup popup = ProfileTests.Open<UIWTEPopup>();
                RewardedAdsManager ads = ZalnoviaSingleton<RewardedAdsManager>.Get;
                UIWTEAdListItem[] rows = popup.GetComponentsInChildren<UIWTEAdListItem>();
                Assert.Equal(ads.Promotion.Ads.Count, rows.Length);
                Assert.Equal(0, ads.CurrentAdIndex);
                Assert.Equal(ads.Promotion.Ads[0].Amount.ToString("N0"), ProfileTests.TextAt(rows[0], "SoftCurrency/Amount"));
                Assert.True(rows[0].transform.Find("SoftCurrency").gameObject.activeSelf);

                // The ad service has no video: nothing to watch, nothing rewarded
                Assert.False(ZalnoviaSingleton<ZalnoviaAds>.Get.IsVideoIncentiveAvailable());
                Assert.False(popup.transform.Find("Canvas/WatchButton").GetComponent<ZalnoviaButton>().interactable);

                int soft = (int)BackendPlayer()["SoftCurrency"];
                Assert.True(Claim(host));

                Assert.Equal(1, ads.CurrentAdIndex);
                Assert.Equal(soft + ads.Promotion.Ads[0].Amount, (int)BackendPlayer()["SoftCurrency"]);
                Assert.Equal(soft + ads.Promotion.Ads[0].Amount, Save.Current.SoftCurrency);
                Assert.Empty(EngineHost.Exceptions);
            }
        }

        [Fact]
        public void AClaimPastThePeriodsCapIsRefused()
        {
            using (PlayerHost host = PlayerHost.Start(m_dataFolder, Loopback.FreePort(), null, false))
            {
                Assert.True(host.Boot(60f), PlayerHost.DescribeScreen());
                RewardedAdsManager ads = ZalnoviaSingleton<RewardedAdsManager>.Get;
                int stages = ads.Promotion.Ads.Count;
                while (ads.HasAdsAvailable)
                {
                    Assert.True(Claim(host));
                }
                Assert.Equal(stages, ads.CurrentAdIndex);
                JObject capped = BackendPlayer();

                Assert.False(Claim(host));
                host.RunUntilIdle(10f);

                Assert.Equal(stages, ads.CurrentAdIndex);
                JObject after = BackendPlayer();
                Assert.Equal((int)capped["SoftCurrency"], (int)after["SoftCurrency"]);
                Assert.Equal((int)capped["HardCurrency"], (int)after["HardCurrency"]);
                Assert.Equal(stages, (int)after["AdsWatched"]);
                UIYesNoPopup refused = ProfileTests.Open<UIYesNoPopup>();
                Assert.Equal("SERVER ERROR", ProfileTests.TextAt(refused, "Canvas/Title"));
            }
        }
    }
}
