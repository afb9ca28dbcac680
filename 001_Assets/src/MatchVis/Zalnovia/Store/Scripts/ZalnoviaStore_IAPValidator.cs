/*
 * Validates Google and Amazon purchase receipts and turns each result into the static validation
 * events plus purchase analytics. Local validation only checks that the receipt data decodes to a
 * JSON object. REST validation first writes the receipt into prefs and calls the backend; on
 * either callback it reads the receipt back, deletes it and reports through the Google success or
 * failure path. Because the receipt stays in prefs until a callback arrives, CheckSavedReceipts
 * can resend one left over from an earlier run. The events reach TransactionValidationSucceeded
 * and TransactionValidationFailed, which act only when purchases wait for validation.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Security.Cryptography;
using Prime31;

#region ZalnoviaStore_IAPValidator

public partial class ZalnoviaStore
{	
    public enum IOSReceiptType
    {
        k_iOSTransactionReceipt = 0,
        k_iOSAppReceipt = 1,
    }

    private System.Collections.Generic.Dictionary<string, string> m_transactionReceiptDict;

    /// <summary>
    /// Creates the dictionary only when it is absent, so an existing one is kept;
    /// OnDestroy_TransactionValidation clears it and sets it back to null.
    /// </summary>
    private void Awake_TransactionValidation()
    {
        if (m_transactionReceiptDict == null)
        {
            m_transactionReceiptDict = new System.Collections.Generic.Dictionary<string, string>();
        }
    }

    //------------------------------------------------------------
    /// <takes>None</takes>
    /// <gives>None</gives>
    /// <summary>
    /// Cleanup all signatures. 
    /// </summary>
    private void OnDestroy_TransactionValidation()
    {
        if (m_transactionReceiptDict != null)
        {
            m_transactionReceiptDict.Clear();
            m_transactionReceiptDict = null;
        }
    }

    /// <summary>
    /// Raises the failed event before logging, so subscribers such as TransactionValidationFailed
    /// fire PurchaseHasFailed first. The analytics call then logs the attempt as unsuccessful
    /// unless a restore is in progress.
    /// </summary>
    private void GoogleValidationFail(string sProductId, string sTransactionId, string sGoogleIAPData, string sGoogleSignature, bool bIsActualSale, object serverResponse = null)
    {
        if (g_validationFailedEvent != null)
        {
            g_validationFailedEvent(sProductId, bIsActualSale, serverResponse);
        }

        GoogleLogPurchaseAnalytics(sProductId, sTransactionId, sGoogleIAPData, sGoogleSignature, bIsActualSale, false);
    }


    /// <summary>
    /// Same order as the failure path, with the success flag set; serverResponse is whatever the
    /// REST backend returned, or null for local validation.
    /// </summary>
    private void GoogleValidationSuccess(string sProductId, string sTransactionId, string sGoogleIAPData, string sGoogleSignature, bool bIsActualSale, object serverResponse = null)
    {
        if (g_validationSucceededEvent != null)
        {
            g_validationSucceededEvent(sProductId, bIsActualSale, serverResponse);
        }

        GoogleLogPurchaseAnalytics(sProductId, sTransactionId, sGoogleIAPData, sGoogleSignature, bIsActualSale, true);
    }

    /// <summary>
    /// Amazon failure path: raises the failed event, then logs analytics with no signature, which
    /// AmazonLogPurchaseAnalytics skips when analytics are off or a restore is running.
    /// </summary>
    private void AmazonValidationFail(string sProductId, string sTransactionId, string sAmazonIAPData, bool bIsActualSale, object serverResponse = null)
    {
        if (g_validationFailedEvent != null)
        {
            g_validationFailedEvent(sProductId, bIsActualSale, serverResponse);
        }

        AmazonLogPurchaseAnalytics(sProductId, sTransactionId, sAmazonIAPData, bIsActualSale, false);
    }


    /// <summary>
    /// Amazon success path, mirroring AmazonValidationFail with the success flag set.
    /// </summary>
    private void AmazonValidationSuccess(string sProductId, string sTransactionId, string sAmazonIAPData, bool bIsActualSale, object serverResponse = null)
    {
        if (g_validationSucceededEvent != null)
        {
            g_validationSucceededEvent(sProductId, bIsActualSale, serverResponse);
        }

        AmazonLogPurchaseAnalytics(sProductId, sTransactionId, sAmazonIAPData, bIsActualSale, true);
    }

    //------------------------------------------------------------
    /// <summary>
    /// Google validate receipt
    /// </summary>
    public bool LocalGoogleValidateReceipt(string sProductId, string sTransactionId, string sGoogleIAPData, string sGoogleSignature)
    {
        // Only the shape of the data is checked: anything that does not come back as a JSON object
        // makes the cast give null and fails validation. The signature is only passed on to the
        // events and analytics.
        Dictionary<string, object> jsonReceipt = Prime31.Json.jsonDecode(sGoogleIAPData) as Dictionary<string, object>;

        if (jsonReceipt == null)
        {
            ZalnoviaCore.Log("ZalnoviaStore[Google]: Local receipt validation failed: Invalid purchase data.");
            // Failure is reported with bIsActualSale true, as no purchase state is available to
            // say otherwise.
            GoogleValidationFail(sProductId, sTransactionId, sGoogleIAPData, sGoogleSignature, true);
            return false;
        }
        else
        {
            // A missing purchaseState gives null, which counts as an actual sale; the value is
            // compared by its string form.
            string purchaseState = jsonReceipt.ContainsKey("purchaseState") ? jsonReceipt["purchaseState"].ToString() : null;

            bool   bIsActualSale = true;
            if (purchaseState == "2")  // 2 = RETURNED (return or pending)
                bIsActualSale = false;

            // A returned purchase still passes validation. Only bIsActualSale becomes false, and
            // that flag reaches PurchaseComplete when purchases wait for validation.
            GoogleValidationSuccess(sProductId, sTransactionId, sGoogleIAPData, sGoogleSignature, bIsActualSale);

            return true;
        }
    }

    //------------------------------------------------------------
    /// <summary>
    /// Amazon validate receipt
    /// </summary>
    /// <param name="isSandbox">True if the purchase was made in sandbox mode</param>
    public bool LocalAmazonValidateReceipt(string sProductId, string sTransactionId, bool isSandbox, string sAmazonIAPData)
    {
        // Need to check the receipt
        Dictionary<string, object> jsonReceipt = Prime31.Json.jsonDecode(sAmazonIAPData) as Dictionary<string, object>;

        // Any JSON object passes, and the sale flag is true on both paths.
        if (jsonReceipt == null)
        {
            ZalnoviaCore.Log("ZalnoviaStore[Amazon]: Local receipt validation failed: Invalid purchase data.");
            AmazonValidationFail(sProductId, sTransactionId, sAmazonIAPData, true);
            return false;
        }
        else
        {
            AmazonValidationSuccess(sProductId, sTransactionId, sAmazonIAPData, true);
            return true;
        }
    }

    //------------------------------------------------------------
    /// <takes>None</takes>
    /// <gives>None</gives>
    /// <summary>
    /// Check and re-transmit savedd receipts 
    /// </summary>
    public void CheckSavedReceipts()
    {
		// Only these two keys are required; the transaction id, signature and receipt type are
		// read without a presence check.
		if (ZalnoviaPlayerPrefs.HasKey(k_iapProductIdKey) && 
			ZalnoviaPlayerPrefs.HasKey(k_iapReceiptKey))
        {
            string sSavedProductId     = ZalnoviaPlayerPrefs.GetString(k_iapProductIdKey);
            string sSavedTransactionId = ZalnoviaPlayerPrefs.GetString(k_iapTransactionIdKey);
            string sSavedReceipt       = ZalnoviaPlayerPrefs.GetString(k_iapReceiptKey);
            string sSavedGoogleSig     = ZalnoviaPlayerPrefs.GetString(k_iapGoogleSigKey);
            // A missing receipt type falls back to k_iOSTransactionReceipt.
            IOSReceiptType saveIOSReceiptType = (IOSReceiptType)ZalnoviaPlayerPrefs.GetInt(k_iapIOSReceiptTypeKey, (int)IOSReceiptType.k_iOSTransactionReceipt);

            // Resending also needs both values to be non-empty; RestAPIValidateReceipt writes them
            // back to prefs before calling the backend.
            if (!string.IsNullOrEmpty(sSavedProductId) && !string.IsNullOrEmpty(sSavedReceipt))
            {
				RestAPIValidateReceipt(sSavedProductId, sSavedTransactionId, sSavedReceipt, sSavedGoogleSig, saveIOSReceiptType);
            }
        }
    }

	/// <summary>
	/// Writes all five values to prefs before the request, so a receipt survives a restart until a
	/// callback deletes it. There is only one slot: a second call before a callback overwrites the
	/// first receipt, and the callbacks then report on the later one.
	/// </summary>
	private void RestAPIValidateReceipt(string sProductId, string sTransactionId, string receiptData, string sGoogleSignature = null, IOSReceiptType receiptType = IOSReceiptType.k_iOSAppReceipt, bool isAmazonSandbox = false)
	{
		ZalnoviaPlayerPrefs.SetString(k_iapProductIdKey, sProductId);
		ZalnoviaPlayerPrefs.SetString(k_iapTransactionIdKey, sTransactionId);
		ZalnoviaPlayerPrefs.SetString(k_iapReceiptKey, receiptData);
		// A null signature is stored as an empty string.
		ZalnoviaPlayerPrefs.SetString(k_iapGoogleSigKey, sGoogleSignature == null ? string.Empty : sGoogleSignature);
		ZalnoviaPlayerPrefs.SetInt(k_iapIOSReceiptTypeKey, (int)receiptType);
		
        Dictionary<string, object> data = new Dictionary<string, object>();

        string sReceiptType = string.Empty;

		// The backend receipt type is set to googleplay for every call; receiptType is only stored
		// in prefs.
		sReceiptType = "googleplay";
        
        data.Add("receiptType", sReceiptType);
        data.Add("receiptData", receiptData);
        // The backend answers through RestAPIValidateSuccess or RestAPIValidateFailed, which take
        // the receipt details from prefs rather than from this call.
        BackendAPI.ValidateIAPReceipt(sProductId, sReceiptType, receiptData,
			 RestAPIValidateSuccess,
             RestAPIValidateFailed);
	}

    /// <summary>
    /// Reads the saved receipt back and deletes all five keys so CheckSavedReceipts has nothing to
    /// resend. It then reports success as an actual sale with the server response attached.
    /// </summary>
    private void RestAPIValidateSuccess(System.Collections.Generic.IDictionary<string, object> serverResponse)
    {
        string sSavedProductId = ZalnoviaPlayerPrefs.GetString(k_iapProductIdKey);
        string sSavedTransactionId = ZalnoviaPlayerPrefs.GetString(k_iapTransactionIdKey);
        string sSavedReceipt = ZalnoviaPlayerPrefs.GetString(k_iapReceiptKey);
        string sSavedGoogleSig = ZalnoviaPlayerPrefs.GetString(k_iapGoogleSigKey);
        IOSReceiptType saveIOSReceiptType = (IOSReceiptType)ZalnoviaPlayerPrefs.GetInt(k_iapIOSReceiptTypeKey, (int)IOSReceiptType.k_iOSTransactionReceipt);
        
        // Delete these now we've done with them
        ZalnoviaPlayerPrefs.DeleteKey(k_iapProductIdKey);
        ZalnoviaPlayerPrefs.DeleteKey(k_iapTransactionIdKey);
        ZalnoviaPlayerPrefs.DeleteKey(k_iapReceiptKey);
        ZalnoviaPlayerPrefs.DeleteKey(k_iapGoogleSigKey);
        ZalnoviaPlayerPrefs.DeleteKey(k_iapIOSReceiptTypeKey);
        
        // Process the response just as if we did the local validation
        GoogleValidationSuccess(sSavedProductId, sSavedTransactionId, sSavedReceipt, sSavedGoogleSig, true, serverResponse);
    }

    /// <summary>
    /// Handles a backend failure the same way as success: the saved receipt is removed, so it will
    /// not be resent. The Google failure path then raises g_validationFailedEvent and logs an
    /// unsuccessful attempt.
    /// </summary>
    private void RestAPIValidateFailed(int index, string message)
    {
        string sSavedProductId = ZalnoviaPlayerPrefs.GetString(k_iapProductIdKey);
        string sSavedTransactionId = ZalnoviaPlayerPrefs.GetString(k_iapTransactionIdKey);
        string sSavedReceipt = ZalnoviaPlayerPrefs.GetString(k_iapReceiptKey);
        string sSavedGoogleSig = ZalnoviaPlayerPrefs.GetString(k_iapGoogleSigKey);
        IOSReceiptType saveIOSReceiptType = (IOSReceiptType)ZalnoviaPlayerPrefs.GetInt(k_iapIOSReceiptTypeKey, (int)IOSReceiptType.k_iOSTransactionReceipt);
        
        // Delete these now we've done with them
        ZalnoviaPlayerPrefs.DeleteKey(k_iapProductIdKey);
        ZalnoviaPlayerPrefs.DeleteKey(k_iapTransactionIdKey);
        ZalnoviaPlayerPrefs.DeleteKey(k_iapReceiptKey);
        ZalnoviaPlayerPrefs.DeleteKey(k_iapGoogleSigKey);
        ZalnoviaPlayerPrefs.DeleteKey(k_iapIOSReceiptTypeKey);
        
        // Process the response just as if we did the local validation
        GoogleValidationFail(sSavedProductId, sSavedTransactionId, sSavedReceipt, sSavedGoogleSig, true);
    
    }
}

#endregion
