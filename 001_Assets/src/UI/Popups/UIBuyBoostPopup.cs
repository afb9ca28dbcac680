/*
 * Shows a popup for buying one boost card: its name, icon, owned count, one row per modifier and
 * one row per store offer. The Data constructor settles which boost to show, and looks it up from
 * a store item id when no boost id is given. OnDataReceived finds the card and calls Refresh.
 * Refresh rewrites the header and rebuilds both lists from the hidden templates that Awake moved
 * aside. Each store row is handed Refresh as a callback, so it can redraw the whole popup.
 */
using System.Linq;
using UnityEngine;

public class UIBuyBoostPopup : ZalnoviaScreenBase<UIBuyBoostPopup.Data>
{
	public class Data : ZalnoviaPopupData
	{
		public string BoostId;
		public string StoreItemId;
		public bool SendToStoreIfNotEnoughCurrency;

		public Data(string cardGuid, string storeItemId = null, bool sendToStore = true) : base(LocalisationKeys.None, LocalisationKeys.None)
		{
			this.BoostId = cardGuid;
			this.StoreItemId = storeItemId;
			this.SendToStoreIfNotEnoughCurrency = sendToStore;

			// A boost id that is passed in wins. The store item id is only used to look one up
			// when the boost id is null or empty.
			if (string.IsNullOrEmpty(BoostId) && !string.IsNullOrEmpty(StoreItemId))
				BoostId = ZalnoviaSingleton<StoreManager>.Get.GotBoostItemIdFromStoreItemId(StoreItemId);
		}
	}

	[Header("Buy Boost Popup")]
	[SerializeField] private ZalnoviaText m_boostName;
	[SerializeField] private ZalnoviaImage m_boostIcon;
	[SerializeField] private ZalnoviaText m_ownedLabel;

	[Header("Effects")]
	[SerializeField] private Transform m_boostEffectsParent;
	[SerializeField] private UIBoostEffect m_boostEffect;

	[Header("Store Items")]
	[SerializeField] private Transform m_storeItemsParent;
	[SerializeField] private UIBuyBoostItem m_storeItem;

	BoostCard m_boost;

	protected override void Awake()
	{
		base.Awake();
		//Move these templates out to the first canvas
		m_boostEffect.transform.SetParent(Canvases[0].transform);
		m_boostEffect.gameObject.SetActive(false);

		m_storeItem.transform.SetParent(Canvases[0].transform);
		m_storeItem.gameObject.SetActive(false);
	}

	protected override void OnDataReceived(Data data)
	{
		base.OnDataReceived(data);

		//Find card
		m_boost = Game.CardManager.GetBoostCard(data.BoostId);
		Refresh();
	}
	
	private void Refresh()
	{
		var cardCount = Game.CardManager.GetCardRecordAmount(m_boost.GUID);
		m_boostName.text = m_boost.LocalisedName;
		m_boostIcon.sprite = Resources.Load<Sprite>(m_boost.Icon);

		m_ownedLabel.text = Game.Localise(LocalisationKeys.GENERAL_OWNED_COUNT, new object[] { cardCount });

		ShowBoostEffects();
		ShowBoostStoreItems();
	}

	private void ShowBoostEffects()
	{
		var modifiers = m_boost.Modifiers();

		// DestroyImmediate is needed here. Destroy is deferred to the end of the frame, so
		// childCount would not drop and this loop would never end.
		while (m_boostEffectsParent.childCount > 0)
		{
			DestroyImmediate(m_boostEffectsParent.GetChild(0).gameObject);
		}
		foreach (var modifier in modifiers)
		{
			var modifierUI = Instantiate(m_boostEffect, m_boostEffectsParent);
			modifierUI.gameObject.SetActive(true);
			modifierUI.SetEffect(modifier);
		}
	}

	private void ShowBoostStoreItems()
	{
		while (m_storeItemsParent.childCount > 0)
		{
			DestroyImmediate(m_storeItemsParent.GetChild(0).gameObject);
		}
		var items = ZalnoviaSingleton<StoreManager>.Get.GetBoostStoreItems(m_boost.GUID);
		// Offers are listed in ascending Amount order, e.g. 10, 1 and 5 become 1, 5, 10.
		items = items.OrderBy(storeItem => storeItem.Amount).ToArray();
		foreach (var storeItem in items)
		{
			var storeItemUI = Instantiate(m_storeItem, m_storeItemsParent);
			storeItemUI.SetItem(storeItem, m_data.SendToStoreIfNotEnoughCurrency, Refresh);
			storeItemUI.gameObject.SetActive(true);
		}
	}
}
