/*
 * The home screen creates three crate slots once, then refreshes the free crate timer, race crate
 * progress and rewarded-ad promotion button on entry and every real second while visible. On
 * arrival it disposes any leftover race, ends matchmaking and may offer the rate-this-app popup.
 * The crate buttons either open a crate or show a popup explaining why they cannot.
 */
using QuaroLia;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ZalnoviaUI;

public class UIHomeScreen : ZalnoviaScreenBase
{

	// crates =========================================================
	[Header("Homescreen")]
	[SerializeField] private Transform m_cratesParent;
	[SerializeField] private GameObject m_cratePrefab;

	// race progress
	[Header("Race Crate")]
	[SerializeField] private ZalnoviaSlider m_raceCrateProgress;
	[SerializeField] private ZalnoviaTextPro m_raceCrateProgressLabel;
	[SerializeField] private ZalnoviaAnimatedUI m_raceCrateAnimator;

	// free crate
	[Header("Free Crate")]
	[SerializeField] private CountdownTimer m_freeCrateTimer;
	[SerializeField] private ZalnoviaAnimatedUI m_freeCrateAnimator;

	// wte reward
	[Header("WTE")]
	[SerializeField] private GameObject m_wtePopupButton;
	[SerializeField] private ZalnoviaAnimatedUI m_wteButtonAnimator;
	[SerializeField] private CountdownTimer m_wteCountdownTimer;


	// popups
	[Header("Popups")]
	[SerializeField] private UIPopupSettings m_noRaceCratePopup;
	[SerializeField] private UIPopupSettings m_noFreeCratePopup;

	// temporary
	[Header("Temporary Info")]
	[SerializeField] private ZalnoviaText m_versionText;


	protected override void Awake()
	{
		base.Awake();

		// instantiate crates ========================
		for(int i = 1; i <= 3; i++)
		{
			GameObject crate = Instantiate(m_cratePrefab, m_cratesParent);
            var crateSlot = crate.GetComponent<UICrateSlot>();
			crate.name = "CrateSlot" + (i + 1);

            crateSlot.m_slotIndex = i;
            crateSlot.Refresh();
		}
	}

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);
		bool showVersionNumber = false;
		m_versionText.gameObject.SetActive(showVersionNumber);
		if (showVersionNumber)
		{
			m_versionText.text = "v" + ZalnoviaCore.GetBundleVersion();
		}
	}

	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();

		refreshSpecialCrates();
		refreshWTEPromotion();
	}

	private void refreshSpecialCrates()
	{
		var cratemanager = ZalnoviaSingleton<CrateManager>.Get;

		// The free crate animator has separate bools for one and for two available crates.
		m_freeCrateTimer.TargetDate = cratemanager.NextFreeCrateDate;
		m_freeCrateAnimator.SetBool("On", cratemanager.IsFreeCrateAvailable);
		m_freeCrateAnimator.SetBool("SecondCrate", cratemanager.AreTwoFreeCratesAvailable);

		// race crate progress
		m_raceCrateProgress.maxValue = CrateManager.k_raceCratePointsNeeded;
		m_raceCrateProgress.value = cratemanager.RaceCrateProgress;
		// The label shows current over required points, e.g. 3 points of 10 reads "3 / 10Pts".
		m_raceCrateProgressLabel.text = string.Format("{0} / {1}Pts", cratemanager.RaceCrateProgress, CrateManager.k_raceCratePointsNeeded);
		m_raceCrateAnimator.SetBool("On", cratemanager.IsRaceCrateAvailable);
	}

	private void refreshWTEPromotion()
	{
		WTEPromotion promotion = ZalnoviaSingleton<RewardedAdsManager>.Get.Promotion;

		// Without a promotion the button is hidden and nothing else is refreshed.
		if(promotion == null)
		{
			m_wtePopupButton.SetActive(false);
			return;
		}
		else
		{
			m_wtePopupButton.SetActive(true);

			// When ads are available the button animates on and an ad is cached ahead of the tap;
			// otherwise the timer counts down the promotion's remaining seconds from now.
			if(ZalnoviaSingleton<RewardedAdsManager>.Get.HasAdsAvailable)
			{
				m_wteButtonAnimator.SetBool("On", true);

				if(!ZalnoviaSingleton<ZalnoviaAds>.Get.IsAdCached(-2))
				{
					ZalnoviaSingleton<ZalnoviaAds>.Get.CacheAd(-2);
				}
			}
			else
			{
				m_wteButtonAnimator.SetBool("On", false);

				m_wteCountdownTimer.TargetDate = DateTime.Now.AddSeconds(promotion.TimeRemaining);
			}
		}
	}

	private void checkRateThisAppPopup()
	{
		if(Save.Current.ShouldShowRateThisApp())
		{
			ZalnoviaScreenManager.OpenPopup(PopupNames.RateTheGamePopup);
		}
	}

	public void OpenWTEPopup()
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, new object[] { PopupNames.WTEPopup, true });
	}

	public override void OnHasTransitionedIn()
	{
		base.OnHasTransitionedIn();

		// A race left over from the previous match is disposed when the player lands here.
		if(Game.Race != null)
		{
			Game.Race.Dispose();
		}

		Game.MatchMaking.EndMatch();
		checkRateThisAppPopup();

		// The refresh loop runs until OnWillTransitionOut stops all coroutines.
		StartCoroutine(EverySecond());
	}

	public override void OnWillTransitionOut()
	{
		base.OnWillTransitionOut();
		StopAllCoroutines();
	}

	private IEnumerator EverySecond()
	{
		while(true)
		{
			refreshSpecialCrates();
			refreshWTEPromotion();

			yield return new WaitForSecondsRealtime(1f);
		}
	}

	public void OpenFreeCrate()
	{
		// The first-time flow can block the free crate entirely, before availability is checked.
		if(!Game.FTUE.CanOpenFreeCrate)
		{
			return;
		}

		if(ZalnoviaSingleton<CrateManager>.Get.IsFreeCrateAvailable)
		{
			ZalnoviaSingleton<CrateManager>.Get.OpenFreeCrate(null);
			return;
		}

		// Only the Hours component of the remaining time is shown, e.g. 2 h 45 min reads as 2.
		var timeleft = ZalnoviaSingleton<CrateManager>.Get.NextFreeCrateDate - DateTime.Now;
		UIYesNoPopup.Show(m_noFreeCratePopup.FormatContent(timeleft.Hours.ToString()), null, null);
	}

	public void OpenRaceCrate()
	{
		if(ZalnoviaSingleton<CrateManager>.Get.IsRaceCrateAvailable)
		{
			ZalnoviaSingleton<CrateManager>.Get.OpenRaceCrate(null);
			return;
		}

		// With no race crate ready, the static no-race-crate popup is shown unchanged.
		UIYesNoPopup.Show(m_noRaceCratePopup, null, null);
	}

	public void ClickRaceButton()
	{
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.GameModeScreen);
	}
}
