using UnityEngine;


public partial class ZalnoviaStore
{
    // Bundle is a club for two (or more) products
    [System.Serializable]
    public class Bundle
    {
	/// <summary>
	/// Key in the store's bundle table; a product grants this bundle when its m_sGameItem equals
	/// this name.
	/// </summary>
	public string				m_sName;									// Bundle name
	public CurrencyAmount[]		m_currencyAmounts; 							// Currency related items in the bundle			
    }


    [System.Serializable]
    public class CurrencyAmount
    {
	public string				m_sName; 									// Currency name
	public int					m_nQuantity; 								// Amount of the currency
    }
}
