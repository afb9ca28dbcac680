/*
 * Drives a card info popup that switches among a details, compare, bio and info view by turning
 * Animator-driven panels on and off. Every view change goes through ShowView, which records the
 * view being left so the info view can return to it and the back button can step back out of it.
 * ToggleAnimators sets the "On" flag on all five panels, true only for the panels the chosen view
 * lists, and raises those panels to the top of their parent. Subclasses fill in the content by
 * overriding refresh, which RefreshContent calls after the base popup has taken the payload.
 */
using System.Collections.Generic;
using UnityEngine;

public class UICardInfoPopup<T> : ZalnoviaPopupBase<T> where T : UICardInfoPopup.Data
{
	//----------------------------------------------------------------------------------------------------
	#region Inspector Fields
#pragma warning disable 0649

	[Header("Comparison Popup")]
	[SerializeField] protected GameObject m_cardPrefab;
	/// <summary>
	/// Objects a subclass shows only when the popup holds a driver card; the next array is for
	/// component cards.
	/// </summary>
	[SerializeField] protected GameObject[] m_visibleForDrivers;
	[SerializeField] protected GameObject[] m_visibleForComponents;

	[Header("Views Animators")]
	[SerializeField] protected ZalnoviaAnimatedUI m_animatorCardInfo;
	[SerializeField] protected ZalnoviaAnimatedUI m_animatorSingleView;
	[SerializeField] protected ZalnoviaAnimatedUI m_animatorCompareView;
	[SerializeField] protected ZalnoviaAnimatedUI m_animatorBioView;
	[SerializeField] protected ZalnoviaAnimatedUI m_animatorInfoView;

	[Header("Card Info Header")]
	[SerializeField] protected ZalnoviaTextPro m_cardName;
	[Multiline]
	[SerializeField] protected string m_nameFormat;
	[SerializeField] protected ZalnoviaText m_cardLevel;
	[SerializeField] protected ZalnoviaText m_cardOwned;
	[SerializeField] protected ZalnoviaImage m_cardUpgradeProgress;
	[SerializeField] protected PaletteTinter[] m_rarityTinters;
	[SerializeField] protected ZalnoviaText m_cardRarityName;
	[SerializeField] protected ZalnoviaImage m_driverIcon;
	[SerializeField] protected ZalnoviaImage m_componentIcon;
	[SerializeField] protected ZalnoviaText m_upgradeTip;
	[SerializeField] protected ZalnoviaAnimatedUI m_upgradeBar;

	[Header("Single View")]
	[SerializeField] protected UIButtonSpawner m_buttonAssign;
	[SerializeField] protected UIButtonSpawner m_buttonAssigned;
	[SerializeField] protected UIButtonSpawner m_upgradeButtonEquipped;

	[Header("Comparison View")]

	[Header("Info View")]
	[SerializeField] protected ZalnoviaText m_infoText;

	[Header("Bio View")]

#pragma warning restore 0649
	#endregion Inspector Fields

	private EView m_currentView;
	private EView m_previousView;

	//-----------------------------------------------------------------------

	private enum EView
	{
		NONE = 0,
		Details = 1,
		Compare = 2,
		Bio = 3,
		Info = 4,
	}

	//----------------------------------------------------------------------------------------------------

	public override void RefreshContent(object payload)
	{
		base.RefreshContent(payload);
		refresh();
	}

	protected virtual void refresh()
	{
	}

	/// <summary>
	/// Back from details closes the popup through the base, back from compare or bio returns to
	/// details, and back from info returns to whichever view was open before it.
	/// </summary>
	public override void OnBackButton()
	{
		switch(m_currentView) 
		{
			case EView.Details:
				base.OnBackButton();
				break;
			case EView.Compare:
				ShowDetailsView();
				break;
			case EView.Bio:
				ShowDetailsView();
				break;
			case EView.Info:
				HideInfoView();
				break;
		}
	}

	//----------------------------------------------------------------------------------------------------
	#region UCardInfoState

	public void ShowDetailsView()
	{
		ShowView(EView.Details);
	}

	/// <summary>
	/// Only the compare view announces itself through the global event router; the other views
	/// switch without an event.
	/// </summary>
	public void ShowCompareView()
	{
		EventRouter.Global.RouteEvent(MultiplayerEventCode.ShowDriverComparisonView);
		ShowView(EView.Compare);
	}

	public void ShowBioView()
	{
		ShowView(EView.Bio);
	}

	public void ToggleInfoView()
	{
		if(m_currentView == EView.Info)
		{
			HideInfoView();
		}
		else
		{
			ShowInfoView();
		}
	}

	public void ShowInfoView()
	{
		ShowView(EView.Info);
	}

	/// <summary>
	/// Returns to the view recorded before info opened; for example details, then info, then hide
	/// shows details again and records info as the previous view.
	/// </summary>
	public void HideInfoView()
	{
		ShowView(m_previousView);
	}

	private void ShowView(EView view)
	{
		// A request for the view already on screen is ignored, so the previous view is never
		// overwritten with the current one and repeated info requests still return to the right
		// place.
		if(view != m_currentView)
		{
			m_previousView = m_currentView;
			m_currentView = view;

			switch(m_currentView) 
			{
				case EView.Details:
					ToggleAnimators(m_animatorCardInfo, m_animatorSingleView);
					break;
				case EView.Compare:
					ToggleAnimators(m_animatorCardInfo, m_animatorCompareView);
					break;
				case EView.Bio:
					ToggleAnimators(m_animatorCardInfo, m_animatorBioView);
					break;
				case EView.Info:
					// The info panel is listed alone, so the card info header and all other panels
					// get their "On" flag cleared while it is open.
					ToggleAnimators(m_animatorInfoView);
					break;
			}
		}
	}

	/// <summary>
	/// Every panel's GameObject is activated, and its "On" flag decides whether it shows, so a
	/// panel is hidden through its animator state, not by disabling it.
	/// </summary>
	private void ToggleAnimators(params ZalnoviaAnimatedUI[] animators)
	{
		List<ZalnoviaAnimatedUI> animatorList = new List<ZalnoviaAnimatedUI>(animators);

		ZalnoviaAnimatedUI[] allAnimators = new ZalnoviaAnimatedUI[] 
		{
			m_animatorCardInfo,
			m_animatorSingleView,
			m_animatorCompareView,
			m_animatorBioView,
			m_animatorInfoView
		};

		foreach(ZalnoviaAnimatedUI animator in allAnimators)
		{
			bool show = animatorList.Contains(animator);
			animator.gameObject.SetActive(true);
			animator.SetBool("On", show);

			if(show)
			{
				// Moving a shown panel to the last sibling makes Unity UI draw it over its
				// siblings.
				animator.transform.SetAsLastSibling();
			}
		}
	}

	#endregion UCardInfoState

}
