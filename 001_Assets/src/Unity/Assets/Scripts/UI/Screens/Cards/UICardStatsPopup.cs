/*
 * Fills the card info popup with one driver or component card taken from the popup data, showing
 * its name, level, rarity, upgrade progress and stats compared with the team's equipped cards.
 * RefreshContent caches the player's team loadout before the base call, because the base invokes
 * refresh, which redraws the header through ShowCardInfoHeader and the stats through Select, and
 * both read that loadout. AssignToSlot equips the card and closes the popup, while UpgradeSelected
 * asks CardManager to upgrade it and, on success, plays the level-up popup, swaps in the
 * next-level card in the data and the loadout, saves and redraws. Every loadout change goes
 * through SaveLoadout.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UICardStatsPopup : UICardInfoPopup<UICardStatsPopup.Data>
{
	//----------------------------------------------------------------------------------------------------
	#region Inspector Fields
#pragma warning disable 0649

	[Header("Stats")]
	[SerializeField] private UICardStats m_selectedStats;
	[SerializeField] private UICardStats m_equipped1Stats;
	[SerializeField] private UICardStats m_equipped2Stats;

#pragma warning restore 0649
	#endregion Inspector Fields

	//-----------------------------------------------------------------------

	public class Data : UICardInfoPopup.Data
	{
		public Data(LocalisationKeys title = LocalisationKeys.None, LocalisationKeys body = LocalisationKeys.None) : base( title, body ) { }
	}

	public bool HasDriverData
	{
		get { return m_data != null && m_data.m_driver != null; }
	}

	public bool HasComponentData
	{
		get { return m_data != null && m_data.m_component != null; }
	}
	
	private TeamLoadout m_teamLoadout;
	/// <summary>
	/// Last index passed to Select; it is only stored, because the card shown always comes from the
	/// popup data.
	/// </summary>
	private int m_selectedIndex;

	//-----------------------------------------------------------------------

	public override void RefreshContent(object payload)
	{
		// Set before base.RefreshContent, since the base triggers refresh, and SelectDriver and
		// SelectComponent read m_teamLoadout.
		m_teamLoadout = Game.SeriesList.GetPlayerLoadout();
		m_selectedIndex = 0;
		base.RefreshContent(payload);
	}
	
	protected override void OnDataReceived(Data data)
	{
		// Shows the header, shows the driver-only or component-only objects according to which
		// card the data holds, and opens on the details view.
		base.OnDataReceived(data);
		ShowCardInfoHeader();

		foreach(GameObject visibleForDrivers in m_visibleForDrivers)
		{
			visibleForDrivers.SetActive(HasDriverData);
		}

		foreach(GameObject visibleForComponents in m_visibleForComponents)
		{
			visibleForComponents.SetActive(HasComponentData);
		}

		ShowDetailsView();
	}
	
	protected override void refresh()
	{
		base.refresh();
		ShowCardInfoHeader();
		Select(m_selectedIndex);
	}
		
	//-----------------------------------------------------------------------
	#region Select
	
	public void Select(int index)
	{
		// When the data holds both a driver and a component, the component is handled second and
		// its stats and assign-button state replace the driver's.
		if(HasDriverData)
		{
			SelectDriver(m_data.m_driver);
		}

		if(HasComponentData)
		{
			SelectComponent(m_data.m_component);
		}

		m_selectedIndex = index;
	}
	
	private void SelectComponent(ComponentCard component)
	{
		CardManager cardManager = Game.CardManager;
		TeamLoadout loadout = Game.SeriesList.GetPlayerLoadout();

		ComponentCard stats = component;
		ComponentCard oldStats = null;

		bool showChange = false;
		// The card can be assigned only when it is not already equipped and the player owns it or
		// it is a starter card.
		bool canSwap = !loadout.IsEquipped(component) && (Game.CardManager.DoesOwnCard(component.GUID) || component.IsStarterCard);

		// When an upgrade is available, the main stats show the next level's card against the
		// current one, so the player sees what the upgrade changes.
		if(CanUpgrade(component))
		{
			stats = cardManager.GetComponentCard(component.GUID, component.Level + 1);
			oldStats = component;
			showChange = true;
		}

		m_selectedStats.Show(stats, oldStats, showChange);

		// The equipped component of the same type is compared with this card in the first
		// comparison panel; components use only that panel.
		ComponentCard equipped = m_teamLoadout.GetEquippedItem(component.ComponentType);
		m_buttonAssign.gameObject.SetActive(canSwap);
		m_buttonAssign.Button.interactable = canSwap;

		m_equipped1Stats.Show(component, equipped, false);
	}

	private void SelectDriver(DriverCard driver)
	{
		CardManager cardManager = Game.CardManager;
		TeamLoadout loadout = Game.SeriesList.GetPlayerLoadout();

		DriverCard stats = driver;
		DriverCard oldStats = null;

		bool showChange = false;
		bool canSwap = !loadout.IsEquipped(driver) && (Game.CardManager.DoesOwnCard(driver.GUID) || driver.IsStarterCard);

		if(CanUpgrade(driver))
		{
			stats = cardManager.GetDriverCard(driver.GUID, driver.Level + 1);
			oldStats = driver;
			showChange = true;
		}

		m_selectedStats.Show(stats, oldStats, showChange);

		m_buttonAssign.gameObject.SetActive(canSwap);
		m_buttonAssign.Button.interactable = canSwap;

		// A driver is compared with both loadout drivers, one per comparison panel.
		m_equipped1Stats.Show(driver, m_teamLoadout.Driver1, false);
		m_equipped2Stats.Show(driver, m_teamLoadout.Driver2, false);
	}

	/// <summary>
	/// True only when the card needs a positive number of copies and enough are owned; for example
	/// 12 owned against 10 needed gives true, while a card needing 0 copies gives false, the case
	/// the header labels as max.
	/// </summary>
	private bool CanUpgrade(Card card)
	{
		int numOwned = Game.CardManager.GetCardRecordAmount(card.GUID);
		int cardsToUpgrade = card.CardsToUpgrade;
		bool canUpgrade = cardsToUpgrade > 0 && numOwned >= cardsToUpgrade;
		return canUpgrade;
	}

	private void ShowCardInfoHeader()
	{
		CardManager cardManager = Game.CardManager;
		TeamLoadout loadout = Game.SeriesList.GetPlayerLoadout();

		Card card = null;
		bool isEquipped = false;

		// The flags are cleared first so a previous card's state does not linger; they get their
		// real values below only while the animator is active and enabled.
		m_animatorCardInfo.SetBool("IsDriver", false);
		m_animatorCardInfo.SetBool("IsComponent", false);
		m_animatorCardInfo.SetBool("IsStock", false);
		m_animatorCardInfo.SetBool("IsReadyToUpgrade", false);

		if(HasDriverData)
		{
			DriverCard driver = m_data.m_driver;
			card = driver;
			isEquipped = loadout.IsEquipped(driver);
			m_driverIcon.sprite = Resources.Load<Sprite>(driver.Icon);
		}

		// If the data holds both cards, the component's values replace the driver's for the rest
		// of the header.
		if(HasComponentData)
		{
			ComponentCard component = m_data.m_component;
			card = component;
			isEquipped = loadout.IsEquipped(component);
			m_componentIcon.sprite = Game.Palette.ComponentImage(component);
		}

		// With neither card present the header keeps its earlier text and the flags stay cleared.
		if(card == null) 
		{
			return;
		}

		// FirstLastNames must return at least two parts, since both indexes are read below.
		string [] splitName = card.FirstLastNames();
		int level = card.Level;
		int numOwned = cardManager.GetCardRecordAmount(card.GUID);
		int cardsToUpgrade = card.CardsToUpgrade;
		int coins = card.CoinsToUpgrade;
		Rarity rarity = card.Rarity;

		bool canUpgrade = cardsToUpgrade > 0 && numOwned >= cardsToUpgrade;

		if(m_animatorCardInfo.isActiveAndEnabled)
		{
			m_animatorCardInfo.SetBool("IsDriver", HasDriverData);
			m_animatorCardInfo.SetBool("IsComponent", HasComponentData);
			m_animatorCardInfo.SetBool("IsStock", card.IsStock);
			m_animatorCardInfo.SetBool("IsReadyToUpgrade", canUpgrade);
		}

		// Starter cards replace the second name part with the card's type name.
		if(rarity == Rarity.Starter)
		{
			splitName[1] = card.GetTypeName();
		}

		m_cardName.text = string.Format(m_nameFormat, splitName[0], splitName[1]);
		m_cardLevel.text = level.ToString();

		// A requirement of zero shows the max label and a full bar, which also keeps the division
		// below from dividing by zero.
		if(cardsToUpgrade == 0)
		{
			m_cardOwned.text = ZalnoviaText.Localise(LocalisationKeys.POPUP_CARD_MAX);
			m_cardUpgradeProgress.fillAmount = 1;
		}
		else
		{
			m_cardOwned.text = string.Format("<b>{0}</b>/{1}", numOwned, cardsToUpgrade);
			// For example 3 owned of 10 needed fills 0.3 of the bar.
			m_cardUpgradeProgress.fillAmount = ((float) numOwned) / ((float) cardsToUpgrade);
		}

		m_cardRarityName.text = Game.Palette.GetRarityName(rarity);
		foreach(PaletteTinter tinter in m_rarityTinters)
		{
			tinter.ItemType = PaletteTinter.RarityToRarityItemType(rarity);
		}

		m_buttonAssigned.gameObject.SetActive(isEquipped);

		// Interactable is set only while equipped; a hidden button keeps whatever state it had.
		if(isEquipped)
		{
			m_buttonAssigned.Button.interactable = isEquipped;
		}

		UpdateUpgradeButton(level, numOwned, cardsToUpgrade, coins);
	}

	private void UpdateUpgradeButton(int level, int ownedCards, int cardsToUpgrade, int coinsToUpgrade)
	{
		bool canUpgrade = cardsToUpgrade > 0 && ownedCards >= cardsToUpgrade;
		m_upgradeButtonEquipped.gameObject.SetActive(canUpgrade);
		m_upgradeButtonEquipped.Button.interactable = canUpgrade;

		if(m_upgradeBar.isActiveAndEnabled)
		{
			m_upgradeBar.SetBool("IsReadyToUpgrade", canUpgrade);
		}

		// The tip has three cases: ready to upgrade, with the coin price shown on the button; no
		// further level; or the number of copies still missing.
		if(canUpgrade)
		{
			m_upgradeTip.text = ZalnoviaText.Localise(LocalisationKeys.CARD_UPGRADE_READY_TIP);
			m_upgradeButtonEquipped.SetupPurchase(EllaRiaManager<Save>.Current.SoftCurrency, coinsToUpgrade, Game.Palette.SoftCurrencyImage, false);
		}
		else if(cardsToUpgrade == 0)
		{
			m_upgradeTip.text = ZalnoviaText.Localise(LocalisationKeys.POPUP_NO_MORE_UPGRADES);
		}
		else
		{
			// For example 7 owned of 10 needed asks for 3 more.
			int cardsTillUpgrade = cardsToUpgrade - ownedCards;
			m_upgradeTip.text = ZalnoviaText.Localise(LocalisationKeys.POPUP_CARDS_REQUIRED_FOR_UPGRADE, cardsTillUpgrade);
		}
	}
	
	#endregion Select
	
	//-----------------------------------------------------------------------
	#region Equipment
	
	public void AssignToSlot(int slot)
	{
		if(HasDriverData)
		{
			DriverCard driver = m_data.m_driver;

			// If the driver already holds the other slot, that slot takes this slot's current
			// driver, so one driver never fills both; for example with A in slot 0 and B in slot
			// 1, assigning B to slot 0 leaves B in slot 0 and A in slot 1.
			if(slot == 0)
			{
				if(m_teamLoadout.Driver2.GUID == driver.GUID)
				{
					m_teamLoadout.Driver2 = m_teamLoadout.Driver1;
				}

				m_teamLoadout.Driver1 = driver;

				// The static index tells the drivers overlay which slot changed.
				UICardsScreenDriversOverlay.DriverChangedIndex = 0;
				EventRouter.Global.RouteEvent(MultiplayerEventCode.AssignDriver, 0);
			}
			else if(slot == 1)
			{
				if(m_teamLoadout.Driver1.GUID == driver.GUID)
				{
					m_teamLoadout.Driver1 = m_teamLoadout.Driver2;
				}

				m_teamLoadout.Driver2 = driver;

				UICardsScreenDriversOverlay.DriverChangedIndex = 1;
				EventRouter.Global.RouteEvent(MultiplayerEventCode.AssignDriver, 1);
			}
			else
			{
				// Even after this error the loadout is still saved and the popup closed.
				Debug.LogError("Can't assign driver to slot " + slot);
			}
		}

		if(HasComponentData)
		{
			ComponentCard component = m_data.m_component;
			m_teamLoadout.SetEquippedComponent(component);

			// The static field tells the components overlay which component type changed.
			UICardsScreenComponentsOverlay.ComponentChanged = component.ComponentType;
		}

		SaveLoadout();

		Close();
	}

	public void UpgradeSelected()
	{
		// The driver is upgraded when present, otherwise the component.
		Card card = m_data.m_driver;

		if(card == null) 
		{
			card = m_data.m_component;
		}

		if(EllaRiaManager<Save>.Current.CanAfford(card))
		{
			string cardGUID = card.GUID;

			if(string.IsNullOrEmpty(cardGUID))
			{
				ZalnoviaCore.LogError("[UICardStatsPopup] - guid is null when trying to upgrade a card.");
				return;
			}

			// All three action buttons are disabled while the upgrade request is pending, so the
			// card cannot be assigned or upgraded again meanwhile.
			m_buttonAssign.Button.interactable = false;
			m_buttonAssigned.Button.interactable = false;
			m_upgradeButtonEquipped.Button.interactable = false;

			ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);

			// The loading popup is closed whether or not the upgrade succeeded; only success
			// starts the animation and the data update.
			Game.CardManager.UpgradeItem(cardGUID, (success) =>
			{
				ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);

				if(success)
				{
					StartCoroutine(UpgradeCardWithAnimation());
				}
			});

		}
		else
		{
			UINotEnoughCurrencyPopup.Data data = new UINotEnoughCurrencyPopup.Data(false);
			ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughCurrencyPopup, data);
		}
	}

	private IEnumerator UpgradeCardWithAnimation()
	{
		ShowUpgradeAnimation();

		// WaitForSeconds uses scaled time, so this one-second delay before the data swap stretches
		// if Time.timeScale is lowered.
		yield return new WaitForSeconds(1f);

		CardManager cardManager = Game.CardManager;

		if(HasDriverData)
		{
			DriverCard driver = m_data.m_driver;
			string cardGUID = driver.GUID;

			// The next-level card replaces the old one in whichever driver slot has the same GUID
			// and in the popup data, so later redraws show the new level.
			DriverCard upgradeDriver = cardManager.GetDriverCard(cardGUID, driver.Level +1);

			if(cardGUID == m_teamLoadout.Driver1.GUID)
			{
				m_teamLoadout.Driver1 = upgradeDriver;
			}
			else if(cardGUID == m_teamLoadout.Driver2.GUID)
			{
				m_teamLoadout.Driver2 = upgradeDriver;
			}

			m_data.m_driver = upgradeDriver;
		}

		if(HasComponentData)
		{
			ComponentCard component = m_data.m_component;
			string cardGUID = component.GUID;

			ComponentCard upgradeComponent = cardManager.GetComponentCard(cardGUID, component.Level +1);

			if(m_teamLoadout.IsEquipped(component))
			{
				m_teamLoadout.SetEquippedComponent(upgradeComponent);
			}

			m_data.m_component = upgradeComponent;
		}

		SaveLoadout();
		// refresh redraws the header and stats from the upgraded card.
		refresh();
	}

	private void SaveLoadout()
	{
		m_teamLoadout.Save();
		// Listeners hear of the change only after the loadout has been saved.
		EventRouter.Global.RouteEvent(F1EventCode.LoadoutChanged);
	}

	private void ShowUpgradeAnimation()
	{
		UICardInfoPopup.Data data = new UICardInfoPopup.Data();

		if(HasComponentData)
		{
			data.SetCard(m_data.m_component);
		}

		if(HasDriverData)
		{
			data.SetCard(m_data.m_driver);
		}

		ZalnoviaScreenManager.OpenPopup(PopupNames.LevelUpPopup, data);
	}

	#endregion Equipment

}
