using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Networking;
using System;


public partial class ZalnoviaStore : ZalnoviaSingleton<ZalnoviaStore>, IStoreListener
{
	// Bundles
	public Action<bool> AppPurchased;

	/// <summary>
	/// Keyed by Bundle.m_sName; a purchased product grants a bundle when its m_sGameItem equals one
	/// of these keys.
	/// </summary>
	private Dictionary<string, Bundle> m_bundles;

	// Currency
	// Currency balance M1 value is stored in Prefs with name: currency name
	// Currency balance M2 value is stored in Prefs with name: k_checkSaveKey concat with FNV1aHash32 hashed currency name
	public const string k_checkSaveKey = "Receipt";
	/// <summary>
	/// Arguments are currency name, new balance and signed change, e.g. spending 30 from 100 passes
	/// (name, 70, -30).
	/// </summary>
	[NonSerialized]
	public Action<string, int, int> CurrencyBalanceChanged;
	/// <summary>
	/// Raised from Update_Currency when a currency's in-memory check fails; while nothing is
	/// subscribed, no per-frame check runs at all.
	/// </summary>
	public event EventHandler<CurrencyChangeArgs> CurrencyChangeDetected;

	/// <summary>
	/// Keyed by Currency.m_sName, which is also the prefs key that holds the balance.
	/// </summary>
	private Dictionary<string, Currency> m_currencies;
	/// <summary>
	/// Stays null until Awake_Currency; StoreBalance and CheckStoredBalance skip the check value
	/// while it is null.
	/// </summary>
	private RijndaelManaged m_encryptor;

	public Action<string, string, int> SpecialOfferAccepted;

	private const float k_fProductListWaitTime = 30f;		// number of seconds to wait for any IAP provider to respond

	public bool m_bWindowsTestMode = false;

	private const int k_nGoogleIABRequestLimitPerCall = 20;

	// Store
	public enum EValidationProvider
	{
		/// <summary>
		/// With k_none, purchases are not validated and ProcessPurchase grants straight away, even
		/// when m_bPurchaseWaitsForValidation is set.
		/// </summary>
		k_none			= -1,
		k_local			= 0,
	    k_gameSparks	= 1,
		/// <summary>
		/// In this class k_fuse only removes k_gameAnalytics from the purchase analytics mask;
		/// ProcessPurchase runs no validation for it.
		/// </summary>
		k_fuse			= 2,
		/// <summary>
		/// k_local and k_restApi are the only values ProcessPurchase validates with, and only for
		/// GooglePlay receipts.
		/// </summary>
		k_restApi		= 3,
	}

	public EValidationProvider	m_eReceiptValidation			= EValidationProvider.k_none;
	/// <summary>
	/// When true, PurchaseComplete for a validated GooglePlay receipt is raised by the validation
	/// events instead of at the end of ProcessPurchase.
	/// </summary>
	public bool					m_bPurchaseWaitsForValidation	= false;
	public bool					m_bUseAmazonStore				= false;

	public Action<string>	ProductSetup;			// Event: productid
	public Action			StoreSetup;
	public Action 			StoreSetupFailed;
	public Action<string>	PurchaseStart;			// Event: productid
	/// <summary>
	/// The bool is false for a Google receipt whose purchaseState is "2"; the bundle and currency
	/// handlers grant whatever its value.
	/// </summary>
	public Action<string, bool>	PurchaseComplete;		// Event: product id, is actual sale
	/// <summary>
	/// Raised for Google receipts only, and not while purchases are being restored.
	/// </summary>
	public Action<Receipt>	PurchaseReceiptReceived;

	public Action<string>	PurchaseRefund;			// Event: productid
	public Action			PurchaseHasFailed;
	public Action			PurchaseIsCancelled;
	public Action<string> 	PurchaseDeferred;

	public Action			RestoreStarted;
	/// <summary>
	/// Also raised when a product list request fails during a restore.
	/// </summary>
	public Action			RestoreFailed;

	// All Products
	private Dictionary<string, Product>		m_storeProducts;

	/// <summary>
	/// Set by RequestProductList and FinishPendingTransactions_UnityIAP, cleared when the store
	/// answers either way.
	/// </summary>
	private bool	m_bWaitingForProductList;
	private float	m_fWaitingForProductListTimeout;
	/// <summary>
	/// Stays true until RemoveAllProducts or a forced request, so later RequestProductList calls
	/// return without asking the store again.
	/// </summary>
	private bool	m_bReceivedProductList;
	/// <summary>
	/// Set when a purchase starts, cleared on completion, failure, cancellation or a validation
	/// result.
	/// </summary>
	private bool	m_bWaitingForPurchase;
	/// <summary>
	/// While true, purchase analytics and PurchaseReceiptReceived are suppressed, so restored
	/// purchases are not reported as new sales.
	/// </summary>
	private bool	m_bIsRestoringPurchases;
	private bool 	m_bIsFinishingPendingTransactions;

	// Scientific Revenue. Used to track revenue in a particular region.
	private const string k_srNewUserKey = "SRNewUser";

	[Header("Scientific Revenue")]
	public bool	m_srEnabled						= false;		// enable Scientific Revenue Tracking
	public bool	m_srLogging						= false;		// enable debug logging from the Scientific Revenue API
	public bool	m_srAutoStart;									// activate SR tracking automatically or wait for SrStart method to be called
	public bool m_srEnableLocationServices		= false;		// determine location via native device location services if we don't have localized products/prices

	// IS STORE IN SANDBOX MODE?
	public static bool m_isSandbox = false;

	// Public key of the app in the Google Play console
	public string m_sAndroidAppPublicKey = "YOUR_ANDROID_APP_PUBLIC_KEY";

	// Analytics context for the next currency given / spent
	private string m_rewardType = string.Empty;
	/// <summary>
	/// Give context is consumed by the next logged CurrencyAddToBalance and then reset to empty and
	/// 1; calls with logging off leave it for the next one.
	/// </summary>
	private float m_bonus = 1f;
	/// <summary>
	/// Spend context works the same way for CurrencySubtractFromBalance.
	/// </summary>
	private string m_itemType = string.Empty;
	private string m_item = string.Empty;
	private float m_discount = 1f;

	// Logging
	public bool m_bProductLogging = true;
	public bool m_bLogAnalytics = true;
	/// <summary>
	/// When false, purchases are logged only to the analytics default providers.
	/// </summary>
	public bool m_bLogPurchasesToAllProviders = true;

	public string m_sWP8LicenseFile = "wp8license";

#region Init

	//------------------------------------------------------------
	/// <takes>None</takes>
	/// <gives>None</gives>
	/// <summary>
	/// Initialises all the parts of the store
	/// </summary>
	void Awake()
	{
		// Jobs
		Awake_TransactionValidation();
		// Subscribes to the static validation events; OnDestroy_Products must remove them, since
		// static events outlive this instance.
		Awake_Products();
		// Currency subscribes to PurchaseComplete before bundles, so its handler runs first for
		// the same purchase.
		Awake_Currency();
		Awake_Bundles();
		Awake_Offers();
		Awake_Zones();
		// Hooks StoreSetup, so exchange rates are refreshed once the product list arrives.
		Awake_Tax();
	}

	void Update()
	{
		// Runs the memory check every frame, but only while CurrencyChangeDetected has a
		// subscriber.
		Update_Currency();
	}

	//------------------------------------------------------------
	/// <takes>None</takes>
	/// <gives>None</gives>
	/// <summary>
	/// Uinsubscribes to events, cleanup etc
	/// </summary>
	void OnDestroy()
	{
		OnDestroy_Bundles();
		OnDestroy_Currency();
		OnDestroy_Products();

		OnDestroy_TransactionValidation();
		OnDestroy_Offers();
		OnDestroy_Zones();
		OnDestroy_Tax();
	}

    public bool IsAppInTrialMode()
    {
		return false;
	}

    public void PurchaseFullApp()
    {
    }

#endregion Init

#region Bundles

	//------------------------------------------------------------
	/// <takes>None</takes>
	/// <gives>None</gives>
	/// <summary>
	/// Set up bundle management
	/// </summary>
	private void Awake_Bundles()
	{
		m_bundles = new Dictionary<string, Bundle>();

		PurchaseComplete += BundlePurchaseComplete;
	}

	//------------------------------------------------------------
	/// <takes>None</takes>
	/// <gives>None</gives>
	/// <summary>
	/// Cleans up bundles subsystem
	/// </summary>
	private void OnDestroy_Bundles()
	{
		if (m_bundles != null)
		{
			m_bundles.Clear();
		}

		PurchaseComplete -= BundlePurchaseComplete;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Add a new bundle
	/// </summary>
	public bool AddBundle(Bundle newBundle)
	{
		if (m_bundles == null)
		{
			return false;
		}

		// A duplicate name is rejected and the existing bundle is kept; a null name makes the
		// dictionary throw.
		if (!m_bundles.ContainsKey(newBundle.m_sName))
		{
			m_bundles.Add(newBundle.m_sName, newBundle);
			return true;
		}

		return false;
	}

	public bool AddBundle(string sBundleName)
	{
		if (m_bundles == null)
		{
			return false;
		}

		if (!m_bundles.ContainsKey(sBundleName))
		{
			Bundle bundleFields = new Bundle();
			bundleFields.m_sName = sBundleName;

			m_bundles.Add(bundleFields.m_sName, bundleFields);
			return true;
		}

		return false;
	}

	public Bundle GetBundle(string sBundleName)
	{
		if (sBundleName == null || m_bundles == null || !m_bundles.ContainsKey(sBundleName))
		{
			return null;
		}

		return m_bundles[sBundleName];
	}

	public bool AddBundleCurrency(string sBundleName, string sCurrency, int nQuantity)
	{
		if (m_bundles == null || !m_bundles.ContainsKey(sBundleName))
		{
			return false;
		}

		Bundle bundle = m_bundles[sBundleName];
		
		// Oooh scary code but faster
		if (bundle.m_currencyAmounts == null)
		{
			bundle.m_currencyAmounts = new CurrencyAmount[1];
		}
		else
		{
			// Grows the array by one per call and copies the old entries; the same currency may be
			// added twice, and both entries are granted.
			CurrencyAmount[] arrayBefore = bundle.m_currencyAmounts;
			bundle.m_currencyAmounts = new CurrencyAmount[arrayBefore.Length + 1];

			for (int i = 0; i < arrayBefore.Length; i++)
			{
				bundle.m_currencyAmounts[i] = arrayBefore[i];
			}
		}

		// The new entry always goes last, at the old length.
		int index = bundle.m_currencyAmounts.Length - 1;

		bundle.m_currencyAmounts[index] = new CurrencyAmount();

		bundle.m_currencyAmounts[index].m_sName = sCurrency;
		bundle.m_currencyAmounts[index].m_nQuantity = nQuantity;

		return true;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Set the amount of a particular currency for this bundle
	/// </summary>
	public bool SetBundleCurrencyQuantity(string sBundleName, string sCurrency, int nQuantity)
	{
		if (m_bundles == null || !m_bundles.ContainsKey(sBundleName))
		{
			return false;
		}

		Bundle bundle = m_bundles[sBundleName];

		if (bundle.m_currencyAmounts == null)
		{
			return false;
		}

		// Only the first entry with a matching name is changed; returns false when the currency is
		// not in the bundle.
		for (int i = 0; i < bundle.m_currencyAmounts.Length; ++i)
		{
			if (bundle.m_currencyAmounts[i].m_sName == sCurrency)
			{
				bundle.m_currencyAmounts[i].m_nQuantity = nQuantity;
				return true;
			}
		}

		return false;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Subscribed to the store's event that a purchase has completed
	/// </summary>
	public void BundlePurchaseComplete(string sProductId, bool bIsActualSale = true)
	{
		Product product = GetProduct(sProductId);

		if (product == null)
		{
			return;
		}

		// A bundle is granted only when the product's game item names a registered bundle.
		string sBundleName = product.m_sGameItem;

		if (sBundleName != null)
		{
			if (m_bundles != null && m_bundles.ContainsKey(sBundleName))
			{
				Bundle bundle = m_bundles[sBundleName];

				if (bundle.m_currencyAmounts == null)
				{
					return;
				}

				for (int i = 0; i < bundle.m_currencyAmounts.Length; ++i)
				{
					// Context is set per entry because each logged CurrencyAddToBalance resets it;
					// e.g. 100 Gems records reward type "Bundle_Gems_100".
					SetCurrencyGiveContext(string.Format("Bundle_{0}_{1}", bundle.m_currencyAmounts[i].m_sName, bundle.m_currencyAmounts[i].m_nQuantity), 1f);
					// Entries naming an unknown currency are skipped, as CurrencyAddToBalance
					// returns false for them.
					CurrencyAddToBalance(bundle.m_currencyAmounts[i].m_sName, bundle.m_currencyAmounts[i].m_nQuantity);
				}
			}
		}
	}

#endregion Bundles
	
#region Currency

	//------------------------------------------------------------
	/// <takes>None</takes>
	/// <gives>None</gives>
	/// <summary>
	/// Set up currency management
	/// </summary>
	private void Awake_Currency()
	{
		m_currencies = new Dictionary<string, Currency>();

		// Balances are reloaded from prefs whenever PrefsUpdatedEvent fires, see
		// CurrencyLoadBalances.
		ZalnoviaSingleton<ZalnoviaPlayerPrefs>.Get.PrefsUpdatedEvent += CurrencyLoadBalances;

		PurchaseComplete += CurrencyPurchaseComplete;

		m_encryptor = new RijndaelManaged();

		// The IV is generated once and persisted, so checks written in one session still match in
		// the next; clearing the "IV" key changes every check value.
		string encryptorIV = ZalnoviaPlayerPrefs.GetString("IV", string.Empty);
		if (string.IsNullOrEmpty(encryptorIV))
		{
			m_encryptor.GenerateIV();
			encryptorIV = Convert.ToBase64String(m_encryptor.IV);
			ZalnoviaPlayerPrefs.SetString("IV", encryptorIV);
		}
		else
		{
			m_encryptor.IV = Convert.FromBase64String(encryptorIV);
		}
		string keyStr = ZalnoviaCore.DeviceIdentifier();
		// DeviceIdentifier must return a Guid-formatted string; otherwise the constructor throws
		// and the remaining Awake steps do not run.
		Guid guid = new Guid(keyStr);
		// The 16 Guid bytes form an AES-128 key, so the same balance gives a different check value
		// on another device.
		m_encryptor.Key = guid.ToByteArray();
	}

	private void Update_Currency()
	{
		if (CurrencyChangeDetected != null)
		{
			foreach (KeyValuePair<string, Currency> entry in m_currencies)
			{
				Currency c = entry.Value;
				if (!c.CheckAndFixBalance())
				{
					Debug.LogError("Currency memory value altered!");
					CurrencyChangeDetected(this, new CurrencyChangeArgs(CurrencyChangeType.k_eMemory));
				}
			}
		}
	}

	//------------------------------------------------------------
	/// <takes>None</takes>
	/// <gives>None</gives>
	/// <summary>
	/// Cleans up
	/// </summary>
	private void OnDestroy_Currency()
	{
		if (m_currencies != null)
		{
			m_currencies.Clear();
		}

		if(ZalnoviaPlayerPrefs.Exists)
		{
			ZalnoviaSingleton<ZalnoviaPlayerPrefs>.Get.PrefsUpdatedEvent -= CurrencyLoadBalances;
		}	
		
		PurchaseComplete -= CurrencyPurchaseComplete;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Add a new currency
	/// </summary>
	public bool AddCurrency(Currency newCurrency)
	{
		if (m_currencies == null)
		{
			return false;
		}

		// The stored balance wins; the inspector balance is only the default when no prefs value
		// exists.
		newCurrency.Balance = ZalnoviaPlayerPrefs.GetInt(newCurrency.m_sName, newCurrency.Balance);

		// Runs before the duplicate check, so a rejected duplicate still reads prefs and may
		// rewrite the check value.
		CheckStoredBalance(newCurrency);

		if (!m_currencies.ContainsKey(newCurrency.m_sName))
		{
			m_currencies.Add(newCurrency.m_sName, newCurrency);	
			
			// m_products must not be null; each product is tagged as a consumable of this currency
			// so CurrencyPurchaseComplete can map it back.
			for (int i = 0; i < newCurrency.m_products.Length; ++i)
			{
				// cant have these set in inspector because of circular references
				newCurrency.m_products[i].m_sGameItem = newCurrency.m_sName;
				newCurrency.m_products[i].m_bIsConsumable = true;

				// A product id already registered is not replaced, although the tags above are
				// still applied to the rejected object.
				AddProduct(newCurrency.m_products[i]);
			}

			return true;
		}

		return false;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Get the curreny balance for a currency
	/// </summary>

	public int GetBalance(string sCurrency)
	{
		if (m_currencies == null || !m_currencies.ContainsKey(sCurrency))
		{
			// -1 tells an unknown currency apart from a zero balance.
			return -1;
		}

		return m_currencies[sCurrency].Balance;
	}

	public bool SetBalance(string sCurrency, int nAmount)
	{
		if (!m_currencies.ContainsKey(sCurrency))
		{
			return false;
		}

		// Signed change for listeners, e.g. setting 80 over 50 reports +30.
		int diff = nAmount - m_currencies[sCurrency].Balance;

		m_currencies[sCurrency].Balance = nAmount;

		// Persisting before notifying means listeners that read prefs see the new value.
		StoreBalance(m_currencies[sCurrency]);
		
		if (CurrencyBalanceChanged != null)
		{
			CurrencyBalanceChanged(sCurrency, m_currencies[sCurrency].Balance, diff);
		}

		return true;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Subscribed to the store's event that a purchase has completed
	/// </summary>
	public void CurrencyPurchaseComplete(string sProductId, bool bIsActualSale = true)
	{
		Product product = GetProduct(sProductId);

		if (product == null)
		{
			return;
		}

		// Products added through AddCurrency carry the currency name here; other products fall
		// through without a currency grant.
		string sCurrency = product.m_sGameItem;

		if (sCurrency != null)
		{
			if (m_currencies != null && m_currencies.ContainsKey(sCurrency))
			{
				// Reward type records currency and pack size, e.g. "IAP_Gold_500"; the bonus is
				// always 1 here.
				SetCurrencyGiveContext(string.Format("IAP_{0}_{1}", sCurrency, product.m_nQuantity), 1f);
				// Grants product.m_nQuantity per purchase, not 1.
				CurrencyAddToBalance(sCurrency, product.m_nQuantity);
			}
		}
	}

	public void SetCurrencyGiveContext(string rewardType, float bonus)
	{
		m_rewardType = rewardType;
		m_bonus = bonus;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Add an amount to the balance for a currency by name
	/// </summary>

	public bool CurrencyAddToBalance(string sCurrency, int nAmount, bool bLogAnalytics = true)
	{
		if (m_currencies == null || !m_currencies.ContainsKey(sCurrency))
		{
			return false;
		}

		// nAmount is added as given, with no bounds check, so a negative amount lowers the
		// balance.
		m_currencies[sCurrency].Balance += nAmount;

		StoreBalance(m_currencies[sCurrency]);

		if (CurrencyBalanceChanged != null)
		{
			CurrencyBalanceChanged(sCurrency, m_currencies[sCurrency].Balance, nAmount);
		}

		if (bLogAnalytics)
		{
			ZalnoviaAnalytics.LogCurrencyGiven(sCurrency, nAmount, m_rewardType, m_bonus);

			// Resetting here makes the give context one-shot.
			m_rewardType = string.Empty;
			m_bonus = 1f;

			ZalnoviaAnalytics.LogCurrencyBalance(sCurrency, m_currencies[sCurrency].Balance);
		}	

		return true;
	}

	public void SetCurrencySpendContext(string itemType, string item, float discount)
	{
		m_itemType = itemType;
		m_item = item;
		m_discount = discount;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Subtract an amount from the balance for a currency by name. Returns false if not enough of the 
	/// currency for the deduction.
	/// </summary>
	public bool CurrencySubtractFromBalance(string sCurrency, int nAmount, bool bLogAnalytics = true)
	{
		if (!m_currencies.ContainsKey(sCurrency))
		{
			return false;
		}

		// A balance equal to nAmount is allowed and leaves 0.
		if (m_currencies[sCurrency].Balance < nAmount)
		{
			return false;
		}

		m_currencies[sCurrency].Balance -= nAmount;

		StoreBalance(m_currencies[sCurrency]);

		if (CurrencyBalanceChanged != null)
		{
			CurrencyBalanceChanged(sCurrency, m_currencies[sCurrency].Balance, -nAmount);
		}

		if (bLogAnalytics)
		{
			ZalnoviaAnalytics.LogCurrencySpent(sCurrency, nAmount, m_itemType, m_item, m_discount);

			m_itemType = string.Empty;
			m_item = string.Empty;
			m_discount = 1f;

			ZalnoviaAnalytics.LogCurrencyBalance(sCurrency, m_currencies[sCurrency].Balance);
		}

		return true;
	}

	//------------------------------------------------------------
	/// <takes>None</takes>
	/// <gives>None</gives>
	/// <summary>
	/// Load the currency balances back from player prefs
	/// </summary>
	private void CurrencyLoadBalances()
	{
		foreach (KeyValuePair<string, Currency> entry in m_currencies)
		{
			Currency c = entry.Value;

			if (c != null)
			{
				// Read before CheckStoredBalance, which compares the stored check against the
				// in-memory balance, not against this value.
				int storageValue = ZalnoviaPlayerPrefs.GetInt(c.m_sName, c.Balance);

				CheckStoredBalance(c);

				// Only a changed value is written back and reported; the change is stored minus
				// memory, e.g. 120 stored over 100 reports +20.
				if (storageValue != c.Balance)
				{
					int diff = storageValue - c.Balance;

					c.Balance = storageValue;
					StoreBalance(c);

					if (CurrencyBalanceChanged != null)
					{
						CurrencyBalanceChanged(c.m_sName, c.Balance, diff);
					}
				}
			}
		}
	}

	private void StoreBalance(Currency currency)
	{
		// Value and check are written as a pair; the check key is k_checkSaveKey followed by the
		// decimal FNV-1a hash of the name.
		ZalnoviaPlayerPrefs.SetInt(currency.m_sName, currency.Balance);
		if (m_encryptor != null)
		{
			byte[] check = ComputeCheck(currency.Balance);
            uint nameHash = Prefs.FNV1aHash32(currency.m_sName);
			// Of the 16 encrypted bytes only the last four, at offset 12, become the stored check.
			int intCheck = BitConverter.ToInt32(check, check.Length - 4);
			ZalnoviaPlayerPrefs.SetInt(k_checkSaveKey + nameHash, intCheck, false);
		}
	}

	/// <summary>
	/// Check the secondary storage for the given currency balance is correct with respect to the current balance
	/// </summary>
	/// <param name="currency">The currency to check</param>
	private void CheckStoredBalance(Currency currency)
	{
		if (m_encryptor != null)
		{
			byte[] check = ComputeCheck(currency.Balance);
            uint nameHash = Prefs.FNV1aHash32(currency.m_sName);
			int intCheck = BitConverter.ToInt32(check, check.Length - 4);
			// A mismatched check is overwritten with the one for the current balance rather than
			// reported.
			if (ZalnoviaPlayerPrefs.GetInt(k_checkSaveKey + nameHash, intCheck, false) != intCheck)
			{
				ZalnoviaPlayerPrefs.SetInt(k_checkSaveKey + nameHash, intCheck, false);
			}
		}
	}

	private byte[] ComputeCheck(int value)
	{
		// With the RijndaelManaged defaults (128-bit block, CBC, PKCS7) the 4 input bytes pad to
		// one block, so 16 bytes come back.
		byte[] bytes = System.BitConverter.GetBytes(value);
		// A new transform per call starts from the stored IV each time, so the same balance always
		// gives the same check.
		ICryptoTransform encryptor = m_encryptor.CreateEncryptor();

		byte[] encryptedBytes = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
		return encryptedBytes;
	}

#endregion Currency

#region Offers

	private void Awake_Offers()
	{
	}

	private void OnDestroy_Offers()
	{
	}

#endregion Offers

#region Products

	public string CurrencyCode
	{
		get
		{
			// pull the currency code off one of the products

			if (string.IsNullOrEmpty(m_sCurrencyCode) && m_storeProducts != null && m_storeProducts.Count > 0)
			{
				foreach (KeyValuePair<string,Product> storeProduct in m_storeProducts)
				{
					// Takes the code of whichever product enumerates first, assuming all products
					// share one store currency; an empty or null code is retried on the next read.
					m_sCurrencyCode = storeProduct.Value.m_sCurrencyCode;
					break;
				}
			}

			return m_sCurrencyCode;
		}
	}

	private string                	m_sCurrencyCode = string.Empty;

	// Scientific Pricing
	public string					m_srIOSProgramId								= string.Empty;
	public string					m_srAndroidProgramId							= string.Empty;
	public bool						m_srReplaceAllProducts							= true;
	public string					m_srProductPrefix								= "com.zenvalia";

	private void Awake_Products()
	{
		m_storeProducts = new Dictionary<string, Product>();

		g_validationSucceededEvent += TransactionValidationSucceeded;
		g_validationFailedEvent += TransactionValidationFailed;
	}
	
	//------------------------------------------------------------
	/// <takes>None</takes>
	/// <gives>None</gives>
	/// <summary>
	/// Cleans up products subsystem
	/// </summary>
	private void OnDestroy_Products()
	{
		g_validationSucceededEvent -= TransactionValidationSucceeded;
		g_validationFailedEvent -= TransactionValidationFailed;

		m_storeProducts.Clear();
	}

	//------------------------------------------------------------
	/// <summary>
	/// Called on pause to resume
	/// </summary>
	private void OnApplicationPause(bool bIsPaused)
	{
		if (!bIsPaused)
		{
			// Not paused

			if (!m_bWaitingForProductList && !m_bWaitingForPurchase)
			{
				// If we're NOT still waiting for a response
			}
		}
	}

	//------------------------------------------------------------
	/// <summary>
	/// Adds a product directly
	/// </summary>
	public bool AddProduct(Product newProduct)
	{
		if (m_storeProducts == null)
		{
			return false;
		}

		if (!m_storeProducts.ContainsKey(newProduct.m_sProductIdentifier))
		{
			m_storeProducts.Add(newProduct.m_sProductIdentifier, newProduct);
			return true;
		}

		return false;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Adds a product using just it's ID and a quantity
	/// </summary>
	public bool AddProduct(string sProductID, int nQuantity = 1, bool bIsConsumable = false)
	{
		Product prod = new Product();
		prod.m_sProductIdentifier = sProductID;
		prod.m_nQuantity = nQuantity;
		prod.m_bIsConsumable = bIsConsumable;

		return AddProduct(prod);
	}

	//------------------------------------------------------------
	/// <summary>
	/// Remove a product using it's ID
	/// </summary>
	public bool RemoveProduct(string sProductID)
	{
		if (m_storeProducts == null)
		{
			return false;
		}

		if (!m_storeProducts.ContainsKey(sProductID))
		{
			return false;
		}

		m_storeProducts.Remove(sProductID);
		RemoveZoneProduct(sProductID);

		return true;
	}

	//------------------------------------------------------------
	/// <takes>None</takes>
	/// <gives>None</gives>
	/// <summary>
	/// Remoes all products
	/// </summary>
	public void RemoveAllProducts()
	{
		if (m_storeProducts == null)
		{
			return;
		}

		m_storeProducts.Clear();
		RemoveZoneAllProducts();

		m_bWaitingForProductList = false;
		m_bReceivedProductList = false;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Returns the product list
	/// </summary>
	public Dictionary<string, Product> GetProductList()
	{
		return m_storeProducts;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Request a list of products from the store for all the 
	/// added products, store will update their price etc.
	/// </summary>
	public void RequestProductList(bool bForceRequest = false)
	{
		bool performRequest = true;

		if (bForceRequest)
		{
			// Forcing clears both flags, so a list already received is fetched again.
			m_bWaitingForProductList = false;
			m_bReceivedProductList = false;
		}

		// A request still pending past m_fWaitingForProductListTimeout is treated as lost and may
		// be sent again.
		if (m_bWaitingForProductList && Time.realtimeSinceStartup > m_fWaitingForProductListTimeout)
		{
			ZalnoviaCore.Log("ZalnoviaStore: previous Request Product List timed out, trying again..");
			m_bWaitingForProductList = false;
		}

		if (m_bWaitingForProductList || m_bReceivedProductList || !performRequest)
		{
			return;
		}

		string[] skuArray = new string[m_storeProducts.Count];

		// Setup SKU collection
		int index = 0;
		foreach(KeyValuePair<string, Product> entry in m_storeProducts)
		{
			skuArray[index++] = entry.Value.m_sProductIdentifier;

			if (m_bProductLogging)
			{
				ZalnoviaCore.Log("ZalnoviaStore: product " + index + ": " + entry.Value.m_sProductIdentifier);
			}
		}

		RequestProductList_UnityIAP();

		m_bWaitingForProductList = true;
		m_bReceivedProductList = false;
	}

	public void FinishPendingTransactions()
	{
		// Nothing in this class clears the flag; callers reset it through
		// IsFinishingPendingTransactions.
		m_bIsFinishingPendingTransactions = true;

		FinishPendingTransactions_UnityIAP();
	}

	public bool IsFinishingPendingTransactions
	{
		get
		{
			return m_bIsFinishingPendingTransactions;
		}
		set
		{
			m_bIsFinishingPendingTransactions = value;
		}
	}

	//------------------------------------------------------------
	/// <takes>None</takes>
	/// <gives>None</gives>
	/// <summary>
	/// Request restore all / existing purchases from the IAP provider.
	/// </summary>
	public void RestorePurchases()
	{
		RestorePurchases_UnityIAP();

		// Cleared by RestoreTransactionsFinished, RestoreTransactionsFailed or the next
		// StartPurchaseStoreProduct.
		m_bIsRestoringPurchases = true;

        // Wait for message that restore is complete
	}


	//------------------------------------------------------------
	/// <summary>
	/// Wait two seconds then pretend the purchase went ok.... for debug only
	/// </summary>
	private IEnumerator DelayedPurchaseComplete(string sProductId)
	{
		// wait for a little while
		float start = Time.realtimeSinceStartup;
		// Uses real time, so a zero timeScale does not stall the fake purchase.
		while (Time.realtimeSinceStartup < start + 2f)
		{
			yield return null;
		}

		if (PurchaseComplete != null)
		{
			PurchaseComplete(sProductId, true);
		}

		m_bWaitingForPurchase = false;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Start a purchase on a product for the 'sale' (may include a pre-sale)
	/// </summary>
	public bool StartPurchaseStoreProduct(string sProductId)
	{
		// Starting a purchase ends restore mode, so this purchase is logged to analytics.
		m_bIsRestoringPurchases = false;

		// Availability is only set to k_eAvailable in OnInitialized after m_controller is
		// assigned, so any purchase before store setup returns false here.
		if (!IsProductAvailableInStore(sProductId))
			return false;

		ZalnoviaCore.Log("ZalnoviaStore: Start purchase of product: " + sProductId);

		StartPurchaseStoreProduct_UnityIAP(sProductId);

		m_bWaitingForPurchase = true;

		if (PurchaseStart != null)
		{
			PurchaseStart(sProductId);
		}
		return true;
	}

	//------------------------------------------------------------
	/// <summary>
	/// True if the store has been set up and we've got a list of SKUs with prices etc.
	/// </summary>
	public bool IsStoreSetup
	{
		get
		{
			return m_bReceivedProductList;
		}
	}

	//------------------------------------------------------------
	/// <summary>
	/// True if the store is currently waiting for a purchase to complete
	/// </summary>
	public bool IsWaitingForPurchase
	{
		get
		{
			return m_bWaitingForPurchase;
		}
	}

	//------------------------------------------------------------
	/// <summary>
	/// True if the store is currently restoring purchases
	/// </summary>
	public bool IsRestoringPurchases
	{
		get
		{
			return m_bIsRestoringPurchases;
		}
	}

	//------------------------------------------------------------
	/// <summary>
	/// Gets a product with the given product ID, or null
	/// </summary>
	public Product GetProduct(string sProductId)
	{
		if (m_storeProducts == null || !m_storeProducts.ContainsKey(sProductId))
		{
			return null;
		}

		return m_storeProducts[sProductId];
	}

	//------------------------------------------------------------
	/// <summary>
	/// Gets a product's price by ID
	/// </summary>

	public string GetProductFormattedPrice(string sProductId, bool bUseCurrencySymbol = false, bool bUseCurrencyCode = false)
	{
		Product pProd = GetProduct(sProductId);

		if (pProd == null)
		{
			return string.Empty;
		}

		// The symbol form takes precedence when both flags are set.
		if (bUseCurrencySymbol)
		{
			return pProd.m_sFormattedPrice;
		}

		if (bUseCurrencyCode)
		{
			// Code and number are joined without a space, e.g. "USD0.99".
			return pProd.m_sCurrencyCode + pProd.m_sPrice;
		}

		return pProd.m_sPrice;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Gets a product's quantity by ID
	/// </summary>

	public int GetProductQuantity(string sProductId, int nDefaultQuantity = 1)
	{
		Product pProd = GetProduct(sProductId);

		if (pProd == null)
		{
			// Unknown products report the default, 1 unless given.
			return nDefaultQuantity;
		}

		return pProd.m_nQuantity;
	}

	//------------------------------------------------------------
	/// <summary>
	/// Returns true if the given product is available to buy in the store
	/// </summary>
	public bool IsProductAvailableInStore(string sProductId)
	{
		Product pProd = GetProduct(sProductId);

		return (pProd != null && pProd.m_available == Product.Availability.k_eAvailable);
	}


	//------------------------------------------------------------
	/// <takes>None</takes>
	/// <gives>None</gives>
	/// <summary>
	/// Product list request failed
	/// </summary>
	private void ProductListRequestFailed()
	{
		ZalnoviaCore.Log("ZalnoviaStore: ProductListRequestFailed");

		if (StoreSetupFailed != null)
		{
			StoreSetupFailed();
		}

		m_bWaitingForProductList = false;
	}

	/// <summary>
	/// Unlike the parameterless overload, this one also ends a restore in progress.
	/// </summary>
	private void ProductListRequestFailed(string error)
	{
		ZalnoviaCore.Log("ZalnoviaStore: ProductListRequestFailed: " + error);

		if (StoreSetupFailed != null)
		{
			StoreSetupFailed();
		}

		m_bWaitingForProductList = false;

		if (m_bIsRestoringPurchases)
		{
			RestoreTransactionsFailed(error);
		}
	}

	//------------------------------------------------------------
	/// <summary>
	/// Store purchase failed
	/// </summary>
	private void PurchaseFailed(string error)
	{
		ZalnoviaCore.Log("ZalnoviaStore: PurchaseFailed: " + error);

		m_bWaitingForPurchase = false;

		if (PurchaseHasFailed != null)
		{
			PurchaseHasFailed();
		}
	}

	private void PurchaseCancelled(string error)
	{
		ZalnoviaCore.Log("ZalnoviaStore: PurchaseCancelled: " + error);

		m_bWaitingForPurchase = false;

		if (PurchaseIsCancelled != null)
		{
			PurchaseIsCancelled();
		}
	}

	//------------------------------------------------------------
	/// <summary>
	/// Store's restore transactions failed
	/// </summary>
	private void RestoreTransactionsFailed(string error)
	{
		ZalnoviaCore.Log("ZalnoviaStore: RestoreTransactionsFailed: " + error);

		m_bIsRestoringPurchases = false;

		if (RestoreFailed != null)
		{
			RestoreFailed();
		}
	}

	//------------------------------------------------------------
	/// <takes>None</takes>
	/// <gives>None</gives>
	/// <summary>
	/// Store's restore transactions succeeded
	/// </summary>
	private void RestoreTransactionsFinished()
	{
		ZalnoviaCore.Log("ZalnoviaStore: RestoreTransactionsFinished");

		m_bIsRestoringPurchases = false;

		if (RestoreStarted != null)
		{
			RestoreStarted();
		}
	}

#region Receipt validation

	private void TransactionValidationSucceeded(string sProductID, bool bIsActualSale, object serverResponse)
	{
		// Without waiting, ProcessPurchase has already raised PurchaseComplete, so this handler
		// does nothing to avoid a second grant.
		if (m_bPurchaseWaitsForValidation)
		{
			if (m_bProductLogging)
			{
				ZalnoviaCore.Log("ZalnoviaStore: Receipt Validation Success - firing PurchaseComplete event. ");
			}

			if (PurchaseComplete != null)
			{
				PurchaseComplete(sProductID, bIsActualSale);
			}

			m_bWaitingForPurchase = false;

			// Finalise this transaction now...
			FinalisePendingPurchase_UnityIAP (sProductID);
		}
	}

	/// <summary>
	/// Same rule as the success handler: a failed validation only blocks the grant when purchases
	/// wait for validation.
	/// </summary>
	private void TransactionValidationFailed(string sProductID, bool bIsActualSale, object serverResponse)
	{
		if (m_bPurchaseWaitsForValidation)
		{
			if (m_bProductLogging)
			{
				ZalnoviaCore.Log("ZalnoviaStore: Receipt Validation Failed - firing PurchaseHasFailed event. ");
			}

			if (PurchaseHasFailed != null)
			{
				PurchaseHasFailed();
			}

			m_bWaitingForPurchase = false;

			// Finalise this transaction now...
			FinalisePendingPurchase_UnityIAP (sProductID);
		}
	}

#endregion // Receipt validation

	private void AndroidExtractPricingInfo(Product product, System.String formattedPrice, long priceMicros)
	{
		int  nSymbolPos = 0;
		// Leading non-digits become the symbol, e.g. "£0.99" gives "£" and "0.99"; with no digit
		// at all the whole string becomes the symbol and the price is empty.
		while (nSymbolPos < formattedPrice.Length)
		{
			if (Char.IsDigit(formattedPrice[nSymbolPos]))		// Assumption: there is at least one digit in the price string! 
				break;
			nSymbolPos++;
		}

		product.m_sPrice = (nSymbolPos == 0) ? formattedPrice : formattedPrice.Substring(nSymbolPos);
		product.m_sCurrencySymbol = (nSymbolPos == 0) ? String.Empty : formattedPrice.Substring(0, nSymbolPos);

		// Chinese Yuan
		// Apparently there are some places that have the currency sign after the digits so we need to also cater for this!!!
		string strPrice = product.m_sPrice;
		int nLastDigitPos = strPrice.Length - 1;
		while (nLastDigitPos >= 0)
		{
			if (Char.IsDigit(strPrice[nLastDigitPos]))
				break;
			nLastDigitPos--;
		}

		if (nLastDigitPos < strPrice.Length - 1)
		{
			product.m_sPrice = strPrice.Substring(nSymbolPos, nLastDigitPos + 1 - nSymbolPos);
			product.m_sCurrencySymbol = strPrice.Substring(nLastDigitPos + 1);
		}

		// Decimal commas become points, e.g. "0,99" becomes "0.99".
		product.m_sPrice = product.m_sPrice.Replace(",", ".");

		//  Get the price from the micros value.
		if(priceMicros>=0)
		{
			// Micros override the parsed text: 1,990,000 gives 1 and 99, so "1.99"; 1,995,000 also
			// gives "1.99" because pennies are truncated.
			int pounds = (int) (priceMicros / 1000000);
			int pennies = (int)(( priceMicros % 1000000)/10000);
			product.m_sPrice = System.String.Format("{0}.{1}", pounds, pennies.ToString("D2"));
		}
		
		//remove any spaces
		product.m_sCurrencySymbol = product.m_sCurrencySymbol.Replace(" ", string.Empty);

		// May still be empty if no product has carried a currency code yet.
		product.m_sCurrencyCode = CurrencyCode;
		if (m_bProductLogging)
		{
			ZalnoviaCore.Log("ZalnoviaStore: Product Retrieved Price: " + formattedPrice);
			ZalnoviaCore.Log("ZalnoviaStore: Product Price: " + product.m_sPrice);
			ZalnoviaCore.Log("ZalnoviaStore: Product CurrencySymbol: " + product.m_sCurrencySymbol);
			ZalnoviaCore.Log("ZalnoviaStore: Product CurrencyCode: " + product.m_sCurrencyCode);
		}
		product.m_sFormattedPrice = formattedPrice;
	}

	private void GoogleLogPurchaseAnalytics(string sProductId, string sTransactionId, string sGoogleIAPData, string sGoogleSignature, bool bIsActualSale, bool bSucceeded)
	{
		// Restored purchases raise neither PurchaseReceiptReceived nor analytics.
		if (!m_bIsRestoringPurchases)
		{
			if (PurchaseReceiptReceived != null)
			{
				PurchaseReceiptReceived(new Receipt(sProductId, sTransactionId, sGoogleIAPData, null, sGoogleSignature, bSucceeded, bIsActualSale));
			}
			
			if (m_bLogAnalytics)
			{
				// Analytics enabled
					
				// Analytics: Select log providers
				ZalnoviaAnalytics.EAnalyticsProvider eProviders;
				
				if (m_bLogPurchasesToAllProviders)
				{
					// Log to all providers
					eProviders = ZalnoviaAnalytics.EAnalyticsProvider.k_MaskAll;
				}
				else
				{
					// Only log default providers
					eProviders = ZalnoviaSingleton<ZalnoviaAnalytics>.Get.m_eDefaultEventProviders;
				}
				
				if (m_eReceiptValidation == ZalnoviaStore.EValidationProvider.k_fuse)
				{
					// Dont send to GameAnalytics if Fuse is active otherwise we'll get two messages
					eProviders = eProviders & ~ZalnoviaAnalytics.EAnalyticsProvider.k_gameAnalytics;
				}
		
				// Analytics: Send to providers
				ZalnoviaAnalytics.LogPurchaseAttempt(sProductId, sTransactionId, sGoogleIAPData, null, sGoogleSignature,
					bSucceeded, bIsActualSale, eProviders);
			}
		}
	}

	private void AmazonLogPurchaseAnalytics(string sProductId, string sTransactionId, string sAmazonIAPData, bool bIsActualSale, bool bSucceeded)
	{
		if (m_bLogAnalytics && !m_bIsRestoringPurchases)
		{
			// Analytics enabled
					
			// Analytics: Select log providers
			ZalnoviaAnalytics.EAnalyticsProvider eProviders;
			
			if (m_bLogPurchasesToAllProviders)
			{
				// Log to all providers
				eProviders = ZalnoviaAnalytics.EAnalyticsProvider.k_MaskAll;
			}
			else
			{
				// Only log default providers
				eProviders = ZalnoviaSingleton<ZalnoviaAnalytics>.Get.m_eDefaultEventProviders;
			}
			
			if (m_eReceiptValidation == ZalnoviaStore.EValidationProvider.k_fuse)
			{
				// Dont send to GameAnalytics if Fuse is active otherwise we'll get two messages
				eProviders = eProviders & ~ZalnoviaAnalytics.EAnalyticsProvider.k_gameAnalytics;
			}
			
			// Analytics: Send to providers
			ZalnoviaAnalytics.LogPurchaseAttempt(sProductId, sTransactionId, sAmazonIAPData, null, null, bSucceeded, bIsActualSale, eProviders);
		}
	}

#endregion // Products

#region Zones
		/// <summary>
		/// Raised with the new zone id, or with null when a zone is left; switching zones raises it
		/// twice.
		/// </summary>
		public Action<string> CurrentZoneChanged;

    [System.Serializable]
    public class StoreZone
    {
        public string m_zoneId;
        public string m_name;
        public string m_title;
        public List<Product> m_products;
    }

    private Dictionary<string, StoreZone> m_storeZones;

    private string m_currentZoneId;

    public Dictionary<string, StoreZone> StoreZones
    {
        get { return m_storeZones; }
    }

    public string CurrentZoneId
    {
        get { return m_currentZoneId; }
    }

    public StoreZone CurrentStoreZone
    {
        get
        {
            if (m_storeZones == null || string.IsNullOrEmpty(m_currentZoneId) || !m_storeZones.ContainsKey(m_currentZoneId))
            {
                return null;
            }
            else
            {
                return m_storeZones[m_currentZoneId];
            }
        }
    }

    private void Awake_Zones()
    {
        m_storeZones = new Dictionary<string, StoreZone>();
    }

    private void OnDestroy_Zones()
    {
        if (m_storeZones != null)
        {
            m_storeZones.Clear();
        }
    }

    public bool AddZone(string zoneId, string name = null, string title = null)
    {
        if (m_storeZones == null || string.IsNullOrEmpty(zoneId) || m_storeZones.ContainsKey(zoneId))
        {
            return false;
        }

        StoreZone newZone = new StoreZone();

        newZone.m_zoneId = zoneId;
        newZone.m_name = name;
        newZone.m_title = title;
        newZone.m_products = new List<ZalnoviaStore.Product>();

        // An empty or duplicate id returns false before any zone is built.
        return AddZone(newZone);
    }

    /// <summary>
    /// Adds to the zone only; unlike AddZone(StoreZone), the product is not registered with the
    /// store.
    /// </summary>
    public bool AddZoneProduct(string zoneId, Product product)
    {
        if (m_storeZones == null || string.IsNullOrEmpty(zoneId) || !m_storeZones.ContainsKey(zoneId))
        {
            return false;
        }

        StoreZone newZone = m_storeZones[zoneId];
        newZone.m_products.Add(product);
        return true;
    }

    public void RemoveZoneProduct(string productId)
    {      
        if (m_storeZones == null)
        {
            return;
        }
        
        foreach (KeyValuePair<string, ZalnoviaStore.StoreZone> zone in m_storeZones)
        {
            StoreZone newZone = zone.Value;

            foreach (Product product in newZone.m_products)
            {
                if (product.m_sProductIdentifier == productId)
                {
                    // Removing inside the foreach only works because of the break below;
                    // continuing would make the List enumerator throw. Only the first match per
                    // zone goes.
                    newZone.m_products.Remove(product);
                    if (m_bProductLogging)
                    {
                        ZalnoviaCore.Log("ZalnoviaStore: removed product " + productId + " from store zone " + newZone.m_zoneId);
                    }
                    break;
                }
            }
        }
    }

    public void RemoveZoneAllProducts()
    {
        if (m_storeZones == null)
        {
            return;
        }        

        foreach (KeyValuePair<string, ZalnoviaStore.StoreZone> zone in m_storeZones)
        {
            StoreZone newZone = zone.Value;
            // Store products are untouched here; RemoveAllProducts clears both.
            newZone.m_products.Clear();
        }
    }

    public bool AddZone(StoreZone newZone)
    {
        if (m_storeZones == null)
        {
            return false;
        }

        // m_products must not be null; product ids already registered keep their existing store
        // object.
        if (!m_storeZones.ContainsKey(newZone.m_zoneId))
        {
            m_storeZones.Add(newZone.m_zoneId, newZone);

            // New store zone has been added so register all the products in it directly with
            // the store
            for (int i = 0; i < newZone.m_products.Count; ++i)
            {
                AddProduct(newZone.m_products[i]);
            }

            ZalnoviaCore.Log("ZalnoviaStore: Added StoreZone: " + newZone.m_zoneId);
            
            return true;
        }

        return false;
    }

    public bool RemoveZone(string zoneId)
    {
        if (m_storeZones == null || string.IsNullOrEmpty(zoneId) || !m_storeZones.ContainsKey(zoneId))
        {
            return false;
        }

        // Products this zone registered stay in the store list.
        m_storeZones.Remove(zoneId);

        return true;
    }

    public void RemoveAllZones()
    {
        if (m_storeZones != null)
        {
            m_storeZones.Clear();
        }
    }

    public StoreZone GetZone(string zoneId)
    {
        if (m_storeZones == null || string.IsNullOrEmpty(zoneId) || !m_storeZones.ContainsKey(zoneId))
        {
            return null;
        }

        return m_storeZones[zoneId];
    }

    public void EnterZone(string zoneId)
    {
        if (m_storeZones == null || string.IsNullOrEmpty(zoneId) || !m_storeZones.ContainsKey(zoneId))
        {
            return;
        }

        // Re-entering the current zone raises no event.
        if (m_currentZoneId == zoneId)
        {
            return;
        }

        if (!string.IsNullOrEmpty(m_currentZoneId))
        {
            // The exit raises CurrentZoneChanged with null before the new zone is announced.
            ExitZone();
        }

        m_currentZoneId = zoneId;

        if (CurrentZoneChanged != null)
        {
            CurrentZoneChanged(m_currentZoneId);
        }
    }

    public void ExitZone()
    {
        // Raises the event even when no zone was current.
        m_currentZoneId = null;

        if (CurrentZoneChanged != null)
        {
            CurrentZoneChanged(m_currentZoneId);
        }
    }
#endregion

}
