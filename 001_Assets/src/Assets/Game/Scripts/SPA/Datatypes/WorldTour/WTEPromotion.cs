/*
 * Builds the list of stage reward ads from a server config and tracks a repeating window of
 * CapPeriod seconds. The window index and the offset into it come from the current Unix time, and
 * ShouldRefresh turns true once the window has moved past the one recorded at construction.
 */
using System;
using System.Collections.Generic;

public class WTEPromotion
{
	public WTEPromotion()
	{
		CapPeriod = 0;
		m_ads = new List<WTEPromotionAd>();
	}

	public WTEPromotion(ResponseHelper serverConfig)
	{
		ResponseHelper gameConfig = new ResponseHelper(serverConfig.GetDictionary("gameConfig"));
		List<IDictionary<string, object>> stageRewards = gameConfig.GetList<IDictionary<string, object>>("stageRewards");
		List<WTEPromotionAd> ads = new List<WTEPromotionAd>(stageRewards.Count);
		
		for(int i = 0; i < stageRewards.Count; i++)
		{
			ResponseHelper rewardInfo = new ResponseHelper(stageRewards[i]);
			WTEPromotionAd ad;
			ad.Type = rewardInfo.GetInt("type", 0);
			ad.Amount = rewardInfo.GetInt("amount", 0);
			ad.ItemGUID = rewardInfo.GetString("itemGUID", string.Empty);
			ad.CustomIcon = rewardInfo.GetString("displayIcon", string.Empty);
			
			ads.Add(ad);
		}
		
		m_ads = ads;
		
		CapPeriod = serverConfig.GetInt("capPeriod", 0);		
		// Records the window at load time; with CapPeriod 0 both this and CurrentPeriod stay 0, so
		// ShouldRefresh stays false.
		m_lastUpdatedPeriod = CurrentPeriod;
	}
	
	public int CapPeriod { get; protected set; }
	public long TimeOffset
	{
		get
		{
			// With CapPeriod 3600 at Unix time 7300 this gives 100 seconds into window 2, leaving
			// a TimeRemaining of 3500.
			return CapPeriod != 0 
				? DateTimeOffset.UtcNow.ToUnixTimeSeconds() % CapPeriod
				: 0;
		}
	}
	public float TimeRemaining
	{
		get { return CapPeriod - TimeOffset; }
	}
	
	public List<WTEPromotionAd> Ads 			{ get { return m_ads; } }
	public long CurrentPeriod					{ get { return CapPeriod != 0 ? DateTimeOffset.UtcNow.ToUnixTimeSeconds() / CapPeriod : 0; } }
	public bool ShouldRefresh					{ get { return m_lastUpdatedPeriod < CurrentPeriod; } }


	
			
	private List<WTEPromotionAd> m_ads;
	private long m_lastUpdatedPeriod;

}
