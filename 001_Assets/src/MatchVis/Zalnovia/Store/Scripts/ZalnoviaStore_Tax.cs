/*
 * Works out the player's country from the store currency code, falling back to the system country
 * and then the device language. The country picks a sales tax rate for estimating net revenue from
 * a product price. Net revenue removes sales tax and a fixed 30 percent store cut, and can be
 * converted into USD or GBP. The exchange rates are cached in prefs and refreshed after StoreSetup
 * when they are a day old or more. A separate path parses an Apple pricing matrix CSV to map
 * prices to proceeds for the current country and infer a sales tax rate from them.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public partial class ZalnoviaStore
{
    /// <summary>
    /// Only alive during TaxReadApplePricingMatrix, which sets it back to null when done.
    /// </summary>
    private CSVParser m_csvApplePricingMatrix;
    /// <summary>
    /// Maps a price string to its proceeds string for the current country's columns in the Apple
    /// matrix; the first entry for each price wins.
    /// </summary>
    private Dictionary<string, string> m_applePriceProceeds;

	/// <summary>
	/// Doubles as the GBP code for the second conversion target and as the key that maps GBP to GB.
	/// </summary>
	private const string k_sEditorCurrencyCode = "GBP";
	
	// Percentages to deduct from gross revenue to calculate net revenue, by store
    private const float k_fAppleTaxRate = 0.30f;
    /// <summary>
    /// Fraction of the gross kept by the store. CalculateIAPNetRevenue multiplies by 1 minus this,
    /// so 30 percent leaves 0.7 of the price.
    /// </summary>
    private const float k_fGoogleTaxRate = 0.30f;
    private const float k_fAmazonTaxRate = 0.30f;

    [Header("Tax")]
    public bool m_taxLogging = true;

    /// <summary>
    /// Day counts for the exchange-rate timestamps are whole days since this date.
    /// </summary>
    private System.DateTime m_epoch = new System.DateTime(1970, 1, 1);

	/// <summary>
	/// Cache for CountryCode; empty means not yet worked out, and once set it is kept for the
	/// object's life.
	/// </summary>
	private string m_sCountryCode = string.Empty;

    // Whether to support third-party currency convertors via public APIs
    public bool m_supportCurrencyConversion = false;		// if there is no live currency convertor then this will be false

	// Country codes derived by currency code of the store (assumption)
    private static readonly Dictionary<string, string> CurrencyCountryMap = new Dictionary<string, string>
    {
        {"AED", "AE"},
        {"ALL", "AL"},
        {"AMD", "AM"},
        {"ANG", "NL"},
        {"AOA", "AO"},
        {"ARS", "AR"},
        {"AUD", "AU"},
        {"AWG", "AW"},
        {"AZN", "AZ"},
        {"BDT", "BD"},
        {"BGN", "BG"},
        {"BOB", "BO"},
        {"BRL", "BR"},
        {"BSD", "BS"},
        {"BYN", "BY"},
        {"BZD", "BZ"},
        {"BAM", "BA"},
        {"BWP", "BW"},
        {"CAD", "CA"},
        {"CLP", "CL"},
        {"CNY", "CN"},
        {"COP", "CO"},
        {"CRC", "CR"},
        {"CVE", "CV"},
        {"CZK", "CZ"},
        {"DKK", "DK"},
        {"DOP", "DO"},
        {"DZD", "DZ"},
        {"EGP", "EG"},
        {"FJD", "FJ"},
        {k_sEditorCurrencyCode, "GB"},
        {"GHS", "GH"},
        {"GTQ", "GT"},
        {"HKD", "HK"},
        {"HNL", "HN"},
        {"HRK", "HR"},
        {"HTG", "HT"},
        {"HUF", "HU"},
        {"IDR", "ID"},
        {"ILS", "IL"},
        {"INR", "IN"},
        {"ISK", "IS"},
        {"JMD", "JM"},
        {"JOD", "JO"},
        {"JPY", "JP"},
        {"KES", "KE"},
        {"KGS", "KG"},
        {"KRW", "KR"},
        {"KZT", "KZ"},
        {"LAK", "LA"},
        {"LBP", "LB"},
        {"LKR", "LK"},
        {"MAD", "MA"},
        {"MDL", "MD"},
        {"MKD", "MK"},
        {"MOP", "MO"},
        {"MXN", "MX"},
        {"MUR", "MU"},
        {"MYR", "MY"},
        {"MZN", "MZ"},
        {"NAD", "NA"},
        {"NGN", "NG"},
        {"NIO", "NI"},
        {"NOK", "NO"},
        {"NPR", "NP"},
        {"NZD", "NZ"},
        {"PAB", "PA"},
        {"PEN", "PE"},
        {"PGK", "PG"},
        {"PHP", "PH"},
        {"PKR", "PK"},
        {"PLN", "PL"},
        {"PYG", "PY"},
        {"QAR", "QA"},
        {"RON", "RO"},
        {"RSD", "RS"},
        {"RUB", "RU"},
        {"RWF", "RW"},
        {"SAR", "SA"},
        {"SEK", "SE"},
        {"SGD", "SG"},
        {"SVC", "SV"},
        {"THB", "TH"},
        {"TJS", "TJ"},
        {"TND", "TN"},
        {"TMT", "TM"},
        {"TRY", "TR"},
        {"TTD", "TT"},
        {"TWD", "TW"},
        {"TZS", "TZ"},
        {"UAH", "UA"},
        {"UGX", "UG"},
        {"UYI", "UY"},
        {"UYU", "UY"},
        {"UYW", "UY"},
        {"UZS", "UZ"},
        {"VES", "VE"},
        {"VND", "VN"},
        {"XCD", "AG"},
        {"YER", "YE"},
        {"ZAR", "ZA"},
        {"ZMW", "ZM"},
        {"ZWL", "ZW"}
    };

	// Country codes derived by language code of the device (assumption)
	//
    // Complete euro language country map
    private static readonly Dictionary<SystemLanguage, string> EuroLanguageCountryMap = new Dictionary<SystemLanguage, string> {
    	{SystemLanguage.Austrian, "AT"},
    	{SystemLanguage.Cyprus, "CY"},
    	{SystemLanguage.Estonian, "EE"},
    	{SystemLanguage.Finnish, "FI"},
    	{SystemLanguage.French, "FR"},
    	{SystemLanguage.German, "DE"},
    	{SystemLanguage.Greek, "GR"},
    	{SystemLanguage.Irish, "IE"},
    	{SystemLanguage.Italian, "IT"},
    	{SystemLanguage.Latvian, "LV"},
    	{SystemLanguage.Lithuanian, "LT"},
    	{SystemLanguage.Dutch, "NL"},
    	{SystemLanguage.Portuguese, "PT"},
    	{SystemLanguage.Slovak, "SK"},
    	{SystemLanguage.Slovenian, "SI"},
    	{SystemLanguage.Spanish, "ES"}};
    
    // Complete usd language country map
    private static readonly Dictionary<SystemLanguage, string> USDLanguageCountryMap = new Dictionary<SystemLanguage, string> {
		{SystemLanguage.Bulgarian, "BH"},
		{SystemLanguage.Danish, "BY"},
		{SystemLanguage.English, "US"},
		{SystemLanguage.Icelandic, "IS"},
		{SystemLanguage.Ukrainian, "UA"}};

	// Apple Apps Store
	//
	// Map of names in Apple pricing matrix CSV to country codes
    private static readonly Dictionary<string, string> AppleCountryCodeName = new Dictionary<string, string> {
		{"AE", "United Arab Emirates"},
		{"AL", "Albania"},
		{"AM", "Armenia"},
		{"AR", "Argentina"},
		{"AT", "Austria"},
		{"AU", "Australia"},
		{"BE", "Belgium"},
		{"BG", "Bulgaria"},
		{"BH", "Bahrain"},
		{"BO", "Bolivia"},
		{"BR", "Brazil"},
		{"BY", "Belarus"},
		{"CA", "Canada"},
		{"CH", "Switzerland"},
		{"CL", "Chile"},
		{"CN", "China"},
		{"CO", "Colombia"},
		{"CR", "Costa Rica"},
		{"CY", "Cyprus"},
		{"CZ", "Czech Republic"},
		{"DE", "Germany"},
		{"DK", "Denmark"},
		{"DO", "Dominican Republic"},
		{"EC", "Ecuador"},
		{"EE", "Estonia"},
		{"EG", "Egypt"},
		{"ES", "Spain"},
		{"FI", "Finland"},
		{"FR", "France"},
		{"GB", "United Kingdom"},
		{"GR", "Greece"},
		{"GT", "Guatemala"},
		{"HK", "Hong Kong"},
		{"HN", "Honduras"},
		{"HR", "Croatia"},
		{"HU", "Hungary"},
		{"ID", "Indonesia"},
		{"IE", "Ireland"},
		{"IL", "Israel"},
		{"IN", "India"},
		{"IS", "Iceland"},
		{"IT", "Italy"},
		{"JP", "Japan"},
		{"KZ", "Kazakhstan"},
		{"KR", "Korea, Republic Of"},
		{"LT", "Lithuania"},
		{"LU", "Luxembourg"},
		{"LV", "Latvia"},
		{"MT", "Malta"},
		{"MX", "Mexico"},
		{"MY", "Malaysia"},
		{"NG", "Nigeria"},
		{"NI", "Nicaragua"},
		{"NL", "Netherlands"},
		{"NO", "Norway"},
		{"NZ", "New Zealand"},
		{"PA", "Panama"},
		{"PE", "Peru"},
		{"PH", "Philippines"},
		{"PK", "Pakistan"},
		{"PL", "Poland"},
		{"PT", "Portugal"},
		{"PY", "Paraguay"},
		{"QA", "Qatar"},
		{"RO", "Romania"},
		{"RU", "Russia"},
		{"SA", "Saudi Arabia"},
		{"SE", "Sweden"},
		{"SG", "Singapore"},
		{"SI", "Slovenia"},
		{"SK", "Slovakia"},
		{"SV", "El Salvador"},
		{"TH", "Thailand"},
		{"TR", "Turkey"},
		{"TW", "Taiwan"},
		{"TZ", "Tanzania, United Republic Of"},
		{"UA", "Ukraine"},
		{"US", "United States"},
		{"VN", "Vietnam"},
		{"ZA", "South Africa"}
	};
 
	// Google Play
	//
	// Map of tax rates per country code
    private static readonly Dictionary<string, float> GoogleCountryTaxRate = new Dictionary<string, float> {
		{"MA", 20f},
		{"AU", 10f},
		{"IN", 18f},
		{"NZ", 15f},
		{"SA", 5f},
		{"KR", 10f},		// above $2,000 (there is a cut-off but Google do not publish it publicly)
		{"TW", 5f},			// above $2.36 (there is a cut-off but Google do not publish it publicly)
		{"AE", 5f},
		
		// European countries
		{"AL", 20f},
		{"AT", 20f},
		{"BY", 20f},
		{"BE", 21f},
		{"BG", 20f},
		{"HR", 25f},
		{"CY", 19f},
		{"CZ", 21f},
		{"DK", 25f},
		{"EE", 20f},
		{"FI", 24f},
		{"FR", 20f},
		{"DE", 19f},
		{"GR", 24f},
		{"HU", 27f},
		{"IS", 24f},
		{"IE", 23f},
		{"IT", 22f},
		{"LV", 21f},
		{"LI", 8f},
		{"LT", 21f},
		{"LU", 17f},
		{"MT", 18f},
		{"NL", 21f},
		{"NO", 25f},
		{"PL", 23f},
		{"PT", 23f},
		{"RO", 19f},
		{"RU", 18f},
		{"RS", 20f},
		{"SK", 20f},
		{"SI", 22f},
		{"ES", 21f},
		{"SE", 25f},
		{"TR", 18f},
		{"GB", 20f},
    };

    // The currency in which all product price references are given
    // so that net revenue can be calculated
    private string m_sReferenceCurrencyCode = "USD";
    public string ReferenceCurrencyCode {
        get {
            return m_sReferenceCurrencyCode;
        }
        set {
            m_sReferenceCurrencyCode = value;
        }
    }

    // Path to Apple's official CSV containing recommended net profits for each of their prices
    // Downloaded from App Store > Pricing Overview > Running Total > Recommended Customer-Paid Taxes and Your Proceeds
	public TextAsset	m_applePricingMatrix;

	// Sales tax rate worked out from the Apple pricing matrix
	private float		m_appleSalesTaxRate	= -1f;

    /// <summary>
    /// Minimal CSV reader that keeps each non-empty line as an array of trimmed cells, splitting
    /// only where a comma touches a double quote.
    /// </summary>
    public class CSVParser
    {
        private List<string[]> lCells;

        public CSVParser(string sCSV)
        {
            char[] lineSeparators = new char[] { '\n', '\r' };
            // Splitting on both characters turns CRLF endings into an extra empty line, which the
            // loop below skips.
            string[] lines = sCSV.Split(lineSeparators, System.StringSplitOptions.None);
            if (lines == null || lines.Length == 0)
            {
                return;
            }

            lCells = new List<string[]>();
            for (int row = 0; row < lines.Length; ++row)
            {
                if (string.IsNullOrEmpty(lines[row]))
                {
                    continue;
                }

                // Splitting works on quote-comma pairs, so a plain comma inside a number such as
                // 1,000 does not split. For the line "A","B",C the cells become "A (leading quote
                // kept), B and C; Trim below removes whitespace, not quotes.
                string[] cellSeparators = new string[] { "\",\"", ",\"", "\"," };
                string[] cells = lines[row].Split(cellSeparators, System.StringSplitOptions.None);
                if (cells == null || cells.Length == 0)
                {
                    continue;
                }

                for (int col = 0; col < cells.Length; ++col)
                {
                    cells[col] = cells[col].Trim();
                }

                lCells.Add(cells);
            }
        }

        /// <summary>
        /// Counts the kept, non-empty lines.
        /// </summary>
        public int Rows
        {
            get { return lCells.Count; }
        }

        /// <summary>
        /// Width of the first row only; later rows may be shorter or longer, which is why Cell
        /// checks each row's own length.
        /// </summary>
        public int Cols
        {
            get { return lCells[0].Length; }
        }

        /// <summary>
        /// Returns null for any row or column outside the stored data instead of throwing.
        /// </summary>
        public string Cell(int nRow, int nCol)
        {
            if (nRow < 0 || nRow >= lCells.Count || nCol < 0 || nCol >= lCells[nRow].Length)
            {
                return null;
            }

            return lCells[nRow][nCol];
        }
    }
 
	/// <summary>
	/// Resolved once and cached. The store currency code goes through CurrencyCountryMap, else the
	/// system country is used. If that is still empty, EUR or USD is narrowed by device language
	/// with DE or US as defaults, and anything else ends at US. Example: JPY gives JP; EUR with an
	/// empty system country and French gives FR. If read before products report a currency, the
	/// system country is cached and later currency codes are not consulted.
	/// </summary>
	public string CountryCode
	{
		get {
			if (string.IsNullOrEmpty(m_sCountryCode))
			{
				if (!string.IsNullOrEmpty(CurrencyCode) && CurrencyCountryMap.ContainsKey(CurrencyCode))
				{
					m_sCountryCode = CurrencyCountryMap[CurrencyCode];
					ZalnoviaCore.DebugLog("ZalnoviaStore: store currency " + CurrencyCode + " mapped to country code " + m_sCountryCode);
				}
				else
				{
					m_sCountryCode = ZalnoviaCore.GetSystemCountry();
					ZalnoviaCore.DebugLog("ZalnoviaStore: system locale country code: " + m_sCountryCode);
				}

				// Only reached when the system country came back empty.
				if (string.IsNullOrEmpty(m_sCountryCode))
				{
					// We could not determine the country from the device.

					// Use the euro or USD language as close to home as possible if we have those currency codes.
					if (CurrencyCode == "EUR")
					{
						// Check the langauge
						if (EuroLanguageCountryMap.ContainsKey(Application.systemLanguage))
						{
							m_sCountryCode = EuroLanguageCountryMap[Application.systemLanguage];
							ZalnoviaCore.DebugLog("ZalnoviaStore: system language " + Application.systemLanguage + " mapped to euro country code " + m_sCountryCode);
						}
						else
						{
							// Default to germany
							m_sCountryCode = "DE";
							ZalnoviaCore.DebugLog("ZalnoviaStore: system language " + Application.systemLanguage + " does not map to a euro country so defaulting to " + m_sCountryCode);
						}
					}
					else if (CurrencyCode == "USD")
					{
						// Check the langauge
						if (USDLanguageCountryMap.ContainsKey(Application.systemLanguage))
						{
							m_sCountryCode = USDLanguageCountryMap[Application.systemLanguage];
							ZalnoviaCore.DebugLog("ZalnoviaStore: system language " + Application.systemLanguage + " mapped to USD country code " + m_sCountryCode);
						}
						else
						{
							// Default to US
							m_sCountryCode = "US";
							ZalnoviaCore.DebugLog("ZalnoviaStore: system language " + Application.systemLanguage + " does not map to a USD country so defaulting to " + m_sCountryCode);
						}
					}
				}

				// Final fallback, so the cached value is never empty and this block runs at most
				// once.
				if (string.IsNullOrEmpty(m_sCountryCode))
				{
					// We couldn't determine the country from the currency or the system locale nor could
					// we guess it from the currency with the current language, so default to USA
					m_sCountryCode = "US";
				}

				ZalnoviaCore.Log("ZalnoviaStore: store country code determined to be: " + m_sCountryCode);
			}

			return m_sCountryCode;
		}
	}

	/// <summary>
	/// The table holds percentages, so GB at 20 gives 0.2; a country not in the table gives 0.
	/// </summary>
	public float SalesTaxRate
	{
		get {
			return GoogleCountryTaxRate.ContainsKey(CountryCode) ? GoogleCountryTaxRate[CountryCode] / 100f : 0f;
		}
	}
	        
	// Current exchange rate for USD to our store currency
	public float CurrencyUSDExchangeRate
	{
		get {
			// The key combines the store currency and the target, for example ExchangeRateEURUSD
			// when the store currency is EUR; -1 means no rate is cached.
			return ZalnoviaPlayerPrefs.GetFloat("ExchangeRate" + CurrencyCode + "USD", -1f);
		}
		set {
			ZalnoviaPlayerPrefs.SetFloat("ExchangeRate" + CurrencyCode + "USD", value);
			
			// Record the time of this retrieve so we can fetch the rates daily
			int since = (int)(System.DateTime.UtcNow - m_epoch).TotalDays;
			ZalnoviaPlayerPrefs.SetInt("ExchangeRate" + CurrencyCode + "USDDate", since);
		}
	}

	public int DaysSinceLastCurrencyUSDExchangeRate
	{
		get
		{
			// With no stored date, the default 0 makes the result the full day count since 1970,
			// so a first run always looks stale.
			int lastRetrieval = ZalnoviaPlayerPrefs.GetInt("ExchangeRate" + CurrencyCode + "USDDate", 0);
			int now = (int)(System.DateTime.UtcNow - m_epoch).TotalDays;

			return now - lastRetrieval;
		}
	}

	// Current exchange rate for GBP to our store currency
	public float CurrencyGBPExchangeRate
	{
		get {
			return ZalnoviaPlayerPrefs.GetFloat("ExchangeRate" + CurrencyCode + k_sEditorCurrencyCode, -1f);
		}
		set {
			ZalnoviaPlayerPrefs.SetFloat("ExchangeRate" + CurrencyCode + k_sEditorCurrencyCode, value);
			
			// Record the time of this retrieve so we can fetch the rates daily
			int since = (int)(System.DateTime.UtcNow - m_epoch).TotalDays;
			ZalnoviaPlayerPrefs.SetInt("ExchangeRate" + CurrencyCode + "GBPDate", since);
		}
	}

	public int DaysSinceLastCurrencyGBPExchangeRate
	{
		get
		{
			// Same rule as the USD date, using the GBP key.
			int lastRetrieval = ZalnoviaPlayerPrefs.GetInt("ExchangeRate" + CurrencyCode + "GBPDate", 0);
			int now = (int)(System.DateTime.UtcNow - m_epoch).TotalDays;

			return now - lastRetrieval;
		}
	}

	/// <summary>
	/// Worked example for GB with price 1.20: tax rate 0.2, 1.20 / 1.2 = 1.00, times 0.7 = 0.70,
	/// rounded to two places and formatted with the current culture's currency format. Returns null
	/// for an empty or unparsable price; the parse uses the current culture.
	/// </summary>
	public string CalculateIAPNetRevenue(string sPrice)
	{
		string sNetRevenueCurrency = null;
		if (string.IsNullOrEmpty(sPrice))
		{
			return null;
		}

		float fGross = 0f;
		float fNetRevenue = 0f;
		// Same lookup as SalesTaxRate.
		float fSalesTaxRate = GoogleCountryTaxRate.ContainsKey(CountryCode) ? GoogleCountryTaxRate[CountryCode] / 100f : 0f;

		if (string.IsNullOrEmpty(sPrice) || !float.TryParse(sPrice, out fGross))
		{
			return null;
		}
		
		// Treats the price as tax-inclusive, so dividing by 1 plus the rate strips the tax.
		fNetRevenue = fGross /(1.0f+fSalesTaxRate);
		fNetRevenue *= (1.0f - k_fGoogleTaxRate);
		fNetRevenue = (float)System.Math.Round(fNetRevenue, 2);

		sNetRevenueCurrency = string.Format("{0:C}", fNetRevenue);
		return sNetRevenueCurrency;
	}

	/// <summary>
	/// Both wrappers pass one of the two targets CalculateIAPNetRevenueInCurrency accepts.
	/// </summary>
	public string CalculateIAPNetRevenueUSD(string sPrice)
	{
		return CalculateIAPNetRevenueInCurrency(sPrice, "USD");
	}

	public string CalculateIAPNetRevenueGBP(string sPrice)
	{
		return CalculateIAPNetRevenueInCurrency(sPrice, k_sEditorCurrencyCode);
	}

	/// <summary>
	/// Hooks the exchange-rate check to StoreSetup, which OnInitialized raises after product data
	/// arrives.
	/// </summary>
	private void Awake_Tax()
    {
    	StoreSetup += TaxStoreSetup;
    }

	private void OnDestroy_Tax()
    {
    	StoreSetup -= TaxStoreSetup;
    }

	private void TaxStoreSetup()
	{
		if (m_supportCurrencyConversion)
		{
			// Refreshes when either cached rate is a day old or more; one request fetches both.
			if (DaysSinceLastCurrencyUSDExchangeRate >= 1 ||
				DaysSinceLastCurrencyGBPExchangeRate >= 1)
			{
				// We've cached a rate but it's getting old so get a new one
				TaxRequestExchangeRates(CurrencyCode);
			}
		}
	}

	/// <summary>
	/// Requests rates for the store currency with USD and GBP as targets. On a usable response, the
	/// setters store each rate and stamp today's day count. On any error or missing field, the
	/// cached values stay as they were.
	/// </summary>
	private void TaxRequestExchangeRates(string sCurrencyCode)
	{
		// Longterm Export Rates (ECB): https://exchangeratesapi.io/documentation/ 

	
		// Send request
		string requestString = "https://api.exchangeratesapi.io/latest?base=" + sCurrencyCode + "&symbols=" + "USD,GBP";
		

	    StartCoroutine(SimpleRequestCoroutine(requestString, (string error, object response) => {
			if (error == null && response != null)
			    {
			        System.Collections.Generic.Dictionary<string, object> jsonResponse = response as Dictionary<string, object>;
			        if (jsonResponse != null && jsonResponse.ContainsKey("rates"))
			        {                       
			            System.Collections.Generic.Dictionary<string, object> jsonRates = jsonResponse["rates"] as Dictionary<string, object>;
			            if (jsonRates != null)
			            {
			                if (jsonRates.ContainsKey("USD"))
			                {
			                    float fUSDValue = 0;
			                    // The value is parsed from its string form with the current
			                    // culture; a failed parse leaves the cached USD rate untouched.
			                    if (float.TryParse(jsonRates["USD"].ToString(), out fUSDValue))
			                    {
			                        CurrencyUSDExchangeRate = fUSDValue;
			                    }
			                }
			                if (jsonRates.ContainsKey(k_sEditorCurrencyCode))
			                {
			                    float fGBPValue = 0;
			                    if (float.TryParse(jsonRates[k_sEditorCurrencyCode].ToString(), out fGBPValue))
			                    {
			                        CurrencyGBPExchangeRate = fGBPValue;
			                    }
			                }
			            }
			        }
			    }
	    }));
	}

	/// <summary>
	/// Waits for the WWW request, then decodes the body as a JSON object when it starts with { or
	/// as a list of strings when it starts with [. It always calls the handler with the error and
	/// the decoded response, which is null for anything else.
	/// </summary>
	private System.Collections.IEnumerator SimpleRequestCoroutine(string url, System.Action<string, object> responseHandler)
	{
		using (WWW www = new WWW(url))
		{
			yield return www;

			object response = null;
			if (www.error == null && www.bytes != null)
			{
				string rawResponse = System.Text.Encoding.UTF8.GetString(www.bytes);
				if (rawResponse != null && rawResponse.Length > 0)
				{
					if (rawResponse[0] == '{')
					{
						response = Prime31.Json.jsonDecode(rawResponse);
					}
					else if (rawResponse[0] == '[')
					{
						response = Prime31.Json.decode<List<string>>(rawResponse);
					}
				}
			}

			// Process
			responseHandler(www.error, response);
		}
	}

    /// <summary>
    /// Looks up the country name for CountryCode and finds the header column in row 0 that starts
    /// with it. Every second column from 1 is checked, as prices and proceeds sit in pairs, and
    /// price and proceeds are read from row 2 downwards. An unknown country returns before any
    /// column is read, leaving the proceeds map empty.
    /// </summary>
    private void TaxReadApplePricingMatrix(string sApplePricingMatrix)
    {
        if (sApplePricingMatrix == null)
        {
            return;
        }

        m_csvApplePricingMatrix = new CSVParser(sApplePricingMatrix);
        m_applePriceProceeds = new Dictionary<string, string>();

        // Holds the country name used in the CSV header, not a code.
        string countryCode = AppleCountryCodeName.ContainsKey(CountryCode) ? AppleCountryCodeName[CountryCode] : null;
        if (string.IsNullOrEmpty(countryCode))
        {
			return;
        }

        for (int j=1; j<m_csvApplePricingMatrix.Cols; j+=2)
        {
            if (m_csvApplePricingMatrix.Cell(0, j).StartsWith(countryCode))
            {
                for (int i=2; i<m_csvApplePricingMatrix.Rows; ++i)
                {
					string price		= m_csvApplePricingMatrix.Cell(i, j);
					string proceeds	= m_csvApplePricingMatrix.Cell(i, j+1);

					if (!m_applePriceProceeds.ContainsKey(price))
					{
						m_applePriceProceeds.Add(price, proceeds);

						// Work out the sales tax directly from the price matrix
						if (m_appleSalesTaxRate < 0f && m_applePriceProceeds.Count >= 60)
						{
							// We need about 60 entries of price proceeds to be certain of getting the non
							// tiered pricing value.
							float fPrice = 0;
							float fProceeds = 0;
							if (!string.IsNullOrEmpty(price) && float.TryParse(price, out fPrice) &&
								!string.IsNullOrEmpty(proceeds) && float.TryParse(proceeds, out fProceeds))
							{
								// Worked example: price 1.19 with proceeds 0.70 gives 0.70 / 0.7 =
								// 1.00 before tax, so the rate is 1.19 / 1.00 - 1 = 0.19. This is
								// computed once, at the first distinct price from the 60th on
								// whose values parse.
								float fPriceMinusTax = fProceeds / (1.0f - k_fAppleTaxRate);
								m_appleSalesTaxRate = (fPrice / fPriceMinusTax) - 1.0f;
								m_appleSalesTaxRate = (float)System.Math.Round(m_appleSalesTaxRate, 2);
							}
						}
					}
                }
                // Only the first matching column pair is used.
                break;
            }
        }

        // Free up the memory from this CSV table we no longer need
        m_csvApplePricingMatrix = null;
    }

	/// <summary>
	/// Converts the culture-formatted net revenue back to a number, multiplies it by the cached
	/// rate and formats the result in en-US or en-GB. Example: net 0.70 in the store currency with
	/// a rate of 1.10 gives 0.77, shown as $0.77 for USD. Returns null when conversion is off, the
	/// target is neither USD nor GBP, or no rate is cached.
	/// </summary>
	private string CalculateIAPNetRevenueInCurrency(string sPrice, string sTargetCurrencyCode)
	{
		if (!m_supportCurrencyConversion)
		{
			return null;
		}
		
		if (sTargetCurrencyCode != "USD" && sTargetCurrencyCode != k_sEditorCurrencyCode)
		{
			return null;
		}

		string fNetRevenue = CalculateIAPNetRevenue(sPrice);
		if (fNetRevenue == null)
		{
			return null;
		}

		float fGrossCurrency = 0f;
		// Parsing uses NumberStyles.Currency with the same current culture that formatted the
		// string, so the currency symbol is accepted.
		if (string.IsNullOrEmpty(fNetRevenue) || !float.TryParse(fNetRevenue, NumberStyles.Currency, CultureInfo.CurrentCulture, out fGrossCurrency))
		{
			return null;
		}

		float fCurrencyExchangeRate = (sTargetCurrencyCode == "USD") ? CurrencyUSDExchangeRate : CurrencyGBPExchangeRate;
		// The -1 default from prefs, meaning no rate has been fetched yet, ends here.
		if (fCurrencyExchangeRate <= 0f)
		{
			return null;
		}

		float fGrossUSD = fGrossCurrency * fCurrencyExchangeRate;
		fGrossUSD = (float)System.Math.Round(fGrossUSD, 2);
		string NetRevenueConvertedValue = string.Format((sTargetCurrencyCode == "USD") ? new CultureInfo("en-US") : new CultureInfo("en-GB"), "{0:C}", fGrossUSD);
		return NetRevenueConvertedValue;
	}

    /// <summary>
    /// Calls are compiled only when the DEVELOPMENT symbol is defined; otherwise the arguments are
    /// not evaluated either.
    /// </summary>
    [System.Diagnostics.Conditional("DEVELOPMENT")]
    public static void TaxLog(string format, params object[] parameters)
    {
        if (ZalnoviaSingleton<ZalnoviaStore>.Get.m_taxLogging)
        {
            ZalnoviaCore.Log("ZalnoviaStore_Tax: " + string.Format(format, parameters));
        }
    }
}
