/*
 * A Currency pairs a name and the products that buy it with a balance held in a
 * ZalnoviaCheckedInt. Every Balance read and write goes through that object. When
 * CheckAndFixBalance returns false, the store's per-frame check raises CurrencyChangeDetected with
 * k_eMemory.
 */
using System.Security.Cryptography;
using UnityEngine;

public partial class ZalnoviaStore
{
    [System.Serializable]
    public class Currency
    {
        public string m_sName;

        public Product[] m_products;

        private ZalnoviaCheckedInt m_balance;
        public int Balance
        {
            get { return m_balance.Value; }
            set { m_balance.Value = value; }
        }

        public Currency()
        {
            // Starts at zero; AddCurrency then overwrites it from prefs.
            m_balance = new ZalnoviaCheckedInt(0);
        }

        public bool CheckAndFixBalance()
        {
            return m_balance.CheckAndFix();
        }
    }

    public enum CurrencyChangeType
    {
        k_eUnknown = 0,
        k_eMemory,
        k_eSaveFile
    }
	
    public class CurrencyChangeArgs : System.EventArgs
	{
		private CurrencyChangeType m_type;
	
		public CurrencyChangeArgs(CurrencyChangeType type)
		{
			m_type = type;
		}
		
		public CurrencyChangeType ChangeType
		{
			get { return m_type; }
		}
	}
}
