/*
 * Shows the contents and unlock options of a loot crate, either one owned in a crate slot or one
 * offered in the store. The data decides which: a slot index means an owned crate whose record
 * supplies unlock state and rush cost, and a store item means a purchase. OnDataReceived looks up
 * the crate and fills the header and card counts once, while Update refreshes the countdown and
 * the visible buttons every frame so they follow the unlock timer. Each click handler checks the
 * state again before acting through CrateManager or StoreManager and closing the popup.
 */
using UnityEngine;

public class UICrateInfoPopup : ZalnoviaPopupBase<UICrateInfoPopup.Data>
{
	//----------------------------------------------------------------------------------------------------
	#region Inspector Fields
#pragma warning disable 0649

	[Header("Crate Info Popup")]
	[SerializeField] private ZalnoviaTextPro m_titleSeries;
	[SerializeField] private ZalnoviaText m_titleCrate;
	[SerializeField] private UICrateIcon m_crateIcon;

	[Header("Card Drops")]
	[SerializeField] private ZalnoviaText m_numberOfTotalCards;
	[SerializeField] private ZalnoviaText m_numberOfRareCards;
	[SerializeField] private ZalnoviaText m_numberOfEpicCards;
	[SerializeField] private GameObject m_rareParent;
	[SerializeField] private GameObject m_epicParent;
	[SerializeField] private GameObject m_guaranteedParent;

	[Header("Unlock Info")]
	[SerializeField] private GameObject m_unlockInfoParent;
	[SerializeField] private GameObject m_cantUnlockRushInstead;
	[SerializeField] private CountdownTimer m_timeToUnlock;
	[SerializeField] private UIButtonSpawner m_startUnlockButton;
	[SerializeField] private UIButtonSpawner m_rushUnlockButton;
	[SerializeField] private UIButtonSpawner m_openButton;
	[SerializeField] private UIButtonSpawner m_purchaseButton;

#pragma warning restore 0649
	#endregion Inspector Fields
	
	//-----------------------------------------------------------------------

	public class Data : ZalnoviaPopupData
	{
		/// <summary>
		/// An owned crate has no store item, which is what IsOwnedCrate tests.
		/// </summary>
		public Data (int slotIndex): base(LocalisationKeys.None, LocalisationKeys.None)
		{
			StoreItem = null;
			SlotIndex = slotIndex;
		}

		public Data (StoreItem storeItem) : base(LocalisationKeys.None, LocalisationKeys.None)
		{
			StoreItem = storeItem;
			// A store crate has no slot, marked by -1.
			SlotIndex = -1;
		}

		public int SlotIndex { get; protected set; }
		public StoreItem StoreItem { get; protected set; }

		public bool IsOwnedCrate { get { return StoreItem == null; } }
	}

	private int m_slotIndex;
	private CrateRecord m_crateRecord;
	private Crate m_crate;

	//-----------------------------------------------------------------------
	#region Initial Setup

	protected override void OnDataReceived(Data data)
	{
		base.OnDataReceived(data);
		// The record is cleared so a store crate never keeps the record of a crate shown earlier.
		m_crateRecord = null;

		if(data.IsOwnedCrate)
		{
			// Expects the slot to hold a record; its crate ID then selects the crate definition.
			m_crateRecord = CrateManager.Get.GetCrateRecordInSlot(data.SlotIndex);
			m_crate = CrateManager.Get.GetCrate(m_crateRecord.CrateID);
		}
		else
		{
			m_crate = CrateManager.Get.GetCrate(data.StoreItem.ItemId);
		}

		if(m_crate != null)
		{
			m_crateIcon.CrateType = m_crate.CrateType;
			m_titleCrate.text = m_crate.LocalisedName;
			m_titleSeries.text = Game.Localise(LocalisationKeys.SERIES_WITH_NUMBER, m_crate.Series);
		}

		refreshCardNumbers();
		refreshUnlockInfo();
		refreshUnlockButtons();

		if(m_crateRecord != null)
		{
			// Only an owned crate has a rush price, paid in premium currency.
			m_rushUnlockButton.SetupPurchase(EllaRiaManager<Save>.Current.PremiumCurrency, m_crateRecord.RushCost, Game.Palette.PremiumCurrencyImage);
		}
	}

	#endregion Initial Setup

	/// <summary>
	/// Runs every frame so the countdown and buttons change as soon as the record starts or
	/// finishes unlocking.
	/// </summary>
	private void Update()
	{
		refreshUnlockInfo();
		refreshUnlockButtons();
	}

	private void refreshUnlockInfo()
	{
		if(m_crateRecord == null)
		{
			return;
		}

		if(m_crateRecord.IsUnlocking)
		{
			m_timeToUnlock.enabled = true;
			m_timeToUnlock.TargetDate = m_crateRecord.ExpiryDate;
		}
		else
		{
			m_timeToUnlock.enabled = false;
			// While idle, the timer component is disabled and the record writes its unlock
			// duration into the text on the same object.
			m_crateRecord.SetUnlockTime(m_timeToUnlock.GetComponent<ZalnoviaTextPro>());
		}
	}

	private void refreshCardNumbers()
	{
		// Without a crate the counts fall back to two cards and no guaranteed rares or epics.
		int totalCards = (m_crate == null) ? 2 : m_crate.TotalCards;
		int numGuaranteedRares = (m_crate == null) ? 0 : m_crate.GuaranteedRares;
		int numGuaranteedEpics = (m_crate == null) ? 0 : m_crate.GuaranteedEpics;

		m_numberOfTotalCards.text = string.Format("x{0}", totalCards);
		m_numberOfRareCards.text = string.Format("{0} RARE", numGuaranteedRares);
		m_numberOfEpicCards.text = string.Format("{0} EPIC", numGuaranteedEpics);

		// For example one guaranteed rare and no epics shows the rare row and the guaranteed group
		// but hides the epic row.
		m_rareParent.SetActive(numGuaranteedRares > 0);
		m_epicParent.SetActive(numGuaranteedEpics > 0);
		m_guaranteedParent.SetActive(numGuaranteedRares > 0 || numGuaranteedEpics > 0);
	}

	private void refreshUnlockButtons()
	{
		// All controls are hidden first, then only those for the current state are shown.
		m_startUnlockButton.gameObject.SetActive(false);
		m_rushUnlockButton.gameObject.SetActive(false);
		m_openButton.gameObject.SetActive(false);
		m_purchaseButton.gameObject.SetActive(false);
		m_unlockInfoParent.SetActive(false);
		m_cantUnlockRushInstead.SetActive(false);

		if(m_crateRecord != null && m_data.IsOwnedCrate)
		{
			bool isUnlocking = m_crateRecord.IsUnlocking;
			bool isUnlocked = m_crateRecord.Unlocked;

			// The branches are checked in order: an unlocking crate shows the timer and rush; a
			// locked crate while another crate is unlocking offers only rush; a locked crate with
			// no unlock running offers start; and an unlocked crate offers open.
			if(isUnlocking && !isUnlocked)
			{
				m_unlockInfoParent.SetActive(true);
				m_rushUnlockButton.gameObject.SetActive(true);
			}
			else if(!isUnlocking && !isUnlocked && CrateManager.Get.NumUnlocking != 0)
			{
				m_cantUnlockRushInstead.SetActive(true);
				m_rushUnlockButton.gameObject.SetActive(true);
			}
			else if(!isUnlocking && !isUnlocked)
			{
				m_unlockInfoParent.SetActive(true);
				m_startUnlockButton.gameObject.SetActive(true);
			}
			else if(isUnlocked)
			{
				m_unlockInfoParent.SetActive(true);
				m_openButton.gameObject.SetActive(true);
			}
		}

		if(!m_data.IsOwnedCrate)
		{
			bool hardCurrency = m_data.StoreItem.IsPriceHardCurrency;
			// costPerUnit holds the player's balance in the price's currency, which SetupPurchase
			// takes as its first argument just as the rush button gets the premium balance; the
			// price is rounded to a whole number.
			int costPerUnit = !hardCurrency ? EllaRiaManager<Save>.Current.SoftCurrency : EllaRiaManager<Save>.Current.PremiumCurrency;

			m_purchaseButton.gameObject.SetActive(true);
			m_purchaseButton.SetupPurchase(costPerUnit, Mathf.RoundToInt(m_data.StoreItem.Price), !hardCurrency ? Game.Palette.SoftCurrencyImage : Game.Palette.PremiumCurrencyImage, false);
		}
	}

	public void ClickPurchaseButton()
	{
		if(m_data.IsOwnedCrate)
		{
			return;
		}

		StoreItem storeItem = m_data.StoreItem;

		// The popup closes only through the success callback; no failure callback is given.
		StoreManager.Get.PurchaseItem(storeItem, true, () =>
		{
			Close();
		}, null);
	}

	public void ClickOpenButton()
	{
		if(m_crateRecord != null && m_crateRecord.Unlocked)
		{
			OpenCrate(false);
		}
	}

	public void ClickRushUnlockButton()
	{
		// Rushing needs the premium balance to cover RushCost; otherwise the not-enough-currency
		// popup opens instead.
		if(EllaRiaManager<Save>.Current.PremiumCurrency >= m_crateRecord.RushCost)
		{
			OpenCrate(true);
		}
		else
		{
			UINotEnoughCurrencyPopup.Data data = new UINotEnoughCurrencyPopup.Data(true);
			ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughCurrencyPopup, data);
		}
	}

	public void ClickStartUnlockButton()
	{
		// Starts the unlock only under the same condition that shows the start button: this crate
		// is idle and no crate is unlocking.
		if(m_crateRecord != null && !m_crateRecord.IsUnlocking && CrateManager.Get.NumUnlocking == 0)
		{
			CrateManager.Get.UnlockCrate(m_crateRecord);
			Close();
		}
	}

	private void OpenCrate(bool rushWithPremium)
	{
		// The popup closes before CrateManager opens the crate; m_crateRecord is still read after
		// Close.
		Close();
		CrateManager.Get.OpenCrate(m_crateRecord, rushWithPremium);
	}
}
