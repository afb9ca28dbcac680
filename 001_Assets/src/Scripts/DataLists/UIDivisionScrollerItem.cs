/*
 * Fills one scroller row with a division's name, rank sprite and card-drop bonus, listing
 * divisions in reverse order of the data array.
 */
using UnityEngine;

public class UIDivisionScrollerItem : ZalnoviaScrollerItem
{
	[SerializeField] private Divisions m_divisions;
	[SerializeField] private ZalnoviaImage m_icon;
	[SerializeField] private ZalnoviaText m_cardDropLabel;
	[SerializeField] private Sprite[] m_rankSprites;

	protected override void OnIndexChanged(int index)
	{
		base.OnIndexChanged(index);

		// With 5 divisions, row 0 maps to entry 4. m_rankSprites is read with the same reversed
		// index, so it must follow the data array's order.
		index = m_divisions.dataArray.Length - index - 1;
		var divData = m_divisions.dataArray[index];
		m_itemText.text = divData.DIVISION.ToString();
		m_icon.sprite = m_rankSprites[index];
		// A multiplier of 1.25 gives 125 - 100 = 25, shown as "+25%". The int cast truncates.
		var mult = (int)(divData.Carddropmultiplier * 100f) - 100;
		if(divData.DIVISION == Division.Beginner)
			m_cardDropLabel.text = "None";
		else
			m_cardDropLabel.text = string.Format("+{0}% driver cards in crates", mult);
	}
}
