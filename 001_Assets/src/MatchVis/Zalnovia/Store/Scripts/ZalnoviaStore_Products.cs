/*
 * Product holds a store item's configured identity, consumable flag, quantity and reference price,
 * plus non-serialized fields that OnInitialized fills from the store. Receipt is a plain record of
 * one purchase attempt, built by GoogleLogPurchaseAnalytics for PurchaseReceiptReceived.
 */
using System.Collections.Generic;
	
public partial class ZalnoviaStore
{
	[System.Serializable]
	public class Product
	{
		public enum Availability
		{
			k_eUnknown = -1,
			k_eUnavailable = 0,
			/// <summary>
			/// Implicitly 1. IsProductAvailableInStore allows a purchase only at this value, and
			/// products stay k_eUnknown until OnInitialized sets them.
			/// </summary>
			k_eAvailable
		}

		public string m_sProductIdentifier;				// Product identifier, must match the one in the Google Play Store

		/// <summary>
		/// Name of the currency or bundle this product credits. CurrencyPurchaseComplete and
		/// BundlePurchaseComplete look it up, and AddCurrency sets it to the currency name.
		/// </summary>
		public string m_sGameItem;

		public bool m_bIsConsumable;

		public int	m_nQuantity = 1;

		// Mostly for product list display and tax calculation purposes (not the actual purchase price!)
		public string m_sReferencePrice;

		[System.NonSerialized]
		public Availability m_available = Availability.k_eUnknown;

		[System.NonSerialized]
		public string m_sTitle;

		[System.NonSerialized]
		public string m_sDescription;

		[System.NonSerialized]
		public string m_sPrice;

		[System.NonSerialized]
		public string m_sCurrencySymbol;

		[System.NonSerialized]
		public string m_sCurrencyCode;

		[System.NonSerialized]
		public string m_sFormattedPrice;

		[System.NonSerialized]
		public bool m_bHasBeenPurchased = false;	
		
		[System.NonSerialized]
		public Dictionary<string, object> m_extraData;
		
		public Product()
		{
			m_extraData = new Dictionary<string, object>();
		}
	}

	public class Receipt
	{
		public string m_sProductID;
		public string m_sTransactionID;
		public string m_sData;
		public byte[] m_rawData;
		public string m_sSignature;
		public bool   m_bSuccessful;
		public bool   m_bActualPurchase;

		public Receipt(string sProductID, string sTransactionID, string sData, byte[] data, string sSignature, bool bSuccessful, bool bActualPurchase)
		{
			m_sProductID		= sProductID;
			m_sTransactionID	= sTransactionID;
			m_sData				= sData;
			m_rawData			= data;
			m_sSignature		= sSignature;
			m_bSuccessful		= bSuccessful;
			m_bActualPurchase	= bActualPurchase;
		}
	}
}
