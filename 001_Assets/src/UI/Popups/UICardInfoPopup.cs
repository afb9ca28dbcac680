/*
 * Popup data that carries at most one driver card and one component card for display. SetCard
 * compares exact runtime types, so a subclass or any other card type leaves both fields unchanged.
 */
using UnityEngine;

public class UICardInfoPopup : ZalnoviaPopupBase<UICardInfoPopup.Data> {

	public class Data : ZalnoviaPopupData
	{
		public DriverCard m_driver;
		public ComponentCard m_component;


		public Data(LocalisationKeys title = LocalisationKeys.None, LocalisationKeys body = LocalisationKeys.None)
			: base(title, body)
		{
		}

		public void SetCard(Card card)
		{
			if (card.GetType() == typeof(DriverCard))
			{
				m_driver = (DriverCard)card;
			}
			else if (card.GetType() == typeof(ComponentCard))
			{
				m_component = (ComponentCard)card;
			}
		}
	}
}
