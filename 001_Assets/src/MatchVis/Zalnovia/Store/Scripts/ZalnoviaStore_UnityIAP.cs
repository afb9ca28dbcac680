/*
 * Connects the store to Unity IAP. RequestProductList_UnityIAP registers every known product and
 * initialises purchasing; OnInitialized copies localized titles and prices into those products and
 * raises StoreSetup. ProcessPurchase turns each completed transaction into analytics, optional
 * receipt validation and PurchaseComplete. Purchases go through the controller saved in
 * OnInitialized, and products only become available there, so initialisation must finish before
 * StartPurchaseStoreProduct can succeed. Every ProcessPurchase path returns Complete, so Unity IAP
 * keeps no transaction pending.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.Purchasing;
using Prime31;

#region ZalnoviaStore_UnityIAP

public partial class ZalnoviaStore
{
    private IStoreController m_controller;                          // The Unity Purchasing system.
    private IExtensionProvider m_extensions;                        // The store-specific Purchasing subsystems.

    /// <summary>
    /// Product type comes from m_bIsConsumable; Initialize answers later through OnInitialized or
    /// OnInitializeFailed on this object.
    /// </summary>
    private void RequestProductList_UnityIAP()
    {
        // Create a builder, first passing in a suite of Unity provided stores.
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        
        foreach (KeyValuePair<string, Product> eachProduct in m_storeProducts)
        {
			builder.AddProduct(eachProduct.Value.m_sProductIdentifier, eachProduct.Value.m_bIsConsumable? ProductType.Consumable : ProductType.NonConsumable);
        }
        UnityPurchasing.Initialize(this, builder);
    }
    
    private void StartPurchaseStoreProduct_UnityIAP(string sProductId)
    {
        m_controller.InitiatePurchase(sProductId);
    }

    private void RestorePurchases_UnityIAP()
    {
    }

	//------------------------------------------------------------
	/// <takes>None</takes>
	/// <gives>None</gives>
	/// <summary>
	/// Complete any incomplete transactions (non-consumable, half-finished purchases, or failed 
	/// grant attempts
	/// </summary>
	private void FinishPendingTransactions_UnityIAP()
	{
        // query all products again, this will trigger ProcessPurchase
        // for any non-finished transactions so the game can grant the unlocked item has hadn't been granted yet.

        if (m_storeProducts == null || m_storeProducts.Count == 0)
        {
            // With no products, nothing is requested and the waiting flags are left unchanged.
            return;
        }

		// Force the product list to be re-requested
		m_bWaitingForProductList = true;
		// Setting the flags here keeps RequestProductList from issuing a second request until
		// OnInitialized or ProductListRequestFailed clears them.
		m_bReceivedProductList = false;

		// This triggers ProcessPurchase for pending transactions
		RequestProductList_UnityIAP();
	}
	
	private void FinalisePendingPurchase_UnityIAP(string sProductId)
	{
	}
	
	#region IStoreListener
	
	/// <summary>
	/// A null controller or extension provider is handled as a failed product list request.
	/// </summary>
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		m_controller = controller;
		m_extensions = extensions;
		
		// Checks the product list after the stores have processed their product queries
		if (m_controller == null || m_extensions == null)
		{
			ProductListRequestFailed();
			return;
		}
		
		ZalnoviaCore.Log("ZalnoviaStore[UnityIAP]: Product List Received (" + controller.products.all.Length + " products)");
		
		foreach (var product in controller.products.all)
		{
			// Store products with no matching entry in m_storeProducts are skipped.
			Product newStoreProduct = GetProduct(product.definition.id);

			if (newStoreProduct != null)
			{
				// A product without a localized title or price string is marked unavailable rather
				// than filled in.
				if (product.metadata != null && !String.IsNullOrEmpty(product.metadata.localizedTitle) && !String.IsNullOrEmpty(product.metadata.localizedPriceString))
				{
					newStoreProduct.m_available = product.availableToPurchase ? Product.Availability.k_eAvailable : Product.Availability.k_eUnavailable;
					newStoreProduct.m_sTitle = product.metadata.localizedTitle;
					newStoreProduct.m_sDescription = product.metadata.localizedDescription;
					// Invariant culture keeps a dot as the decimal separator, such as 0.99 rather
					// than 0,99.
					newStoreProduct.m_sPrice = product.metadata.localizedPrice.ToString(CultureInfo.InvariantCulture);
					// Starts as the ISO code and is replaced below when the formatted price has a
					// symbol before or after its digits.
					newStoreProduct.m_sCurrencySymbol = product.metadata.isoCurrencyCode;
					newStoreProduct.m_sCurrencyCode = product.metadata.isoCurrencyCode;
					newStoreProduct.m_sFormattedPrice = product.metadata.localizedPriceString;

					if (!String.IsNullOrEmpty(newStoreProduct.m_sFormattedPrice))
					{
						// Example: £0.99 gives £ from the leading non-digits, while 0,99 € gives "
						// €", including the space, taken after the last digit. A formatted price
						// with no digits keeps the ISO code.
						if (!Char.IsDigit(newStoreProduct.m_sFormattedPrice[0]))
						{
							for (int i = 0; i < newStoreProduct.m_sFormattedPrice.Length; ++i)
							{
								if (Char.IsDigit(newStoreProduct.m_sFormattedPrice[i]))
								{
									newStoreProduct.m_sCurrencySymbol = newStoreProduct.m_sFormattedPrice.Substring(0, i);
									break;
								}
							}
						}
						else if (!Char.IsDigit(newStoreProduct.m_sFormattedPrice[newStoreProduct.m_sFormattedPrice.Length - 1]))
						{
							for (int i = newStoreProduct.m_sFormattedPrice.Length - 1; i >= 0; --i)
							{
								if (Char.IsDigit(newStoreProduct.m_sFormattedPrice[i]))
								{
									newStoreProduct.m_sCurrencySymbol = newStoreProduct.m_sFormattedPrice.Substring(i + 1);
									break;
								}
							}
						}
					}			
							
					if (m_bProductLogging)
					{
						ZalnoviaCore.Log("ZalnoviaStore[UnityIAP]: Product received: " + newStoreProduct.m_sProductIdentifier + " title: '" + newStoreProduct.m_sTitle + "' price: " + newStoreProduct.m_sFormattedPrice + " status: " + newStoreProduct.m_available);
					}
					
					if (ProductSetup != null)
					{
						ProductSetup(newStoreProduct.m_sProductIdentifier);
					}
				}
				else
				{
					newStoreProduct.m_available = Product.Availability.k_eUnavailable;

					if (m_bProductLogging)
					{
						ZalnoviaCore.Log("ZalnoviaStore[UnityIAP]: Product not received: " + newStoreProduct.m_sProductIdentifier);
					}
				}
			}
		}

		// Deferred purchases are reported through PurchaseDeferred with the product id.
		extensions.GetExtension<IAppleExtensions>().RegisterPurchaseDeferredListener(product => {
            ZalnoviaCore.Log("ZalnoviaStore[UnityIAP]: Purchase deferred to parent for " + product.definition.id);
			if (PurchaseDeferred != null)
			{
				PurchaseDeferred(product.definition.id);
			}
        });

		// StoreSetup fires before the flags below change, so inside its handlers, including
		// TaxStoreSetup, IsStoreSetup still reports false on a first setup.
		if (StoreSetup != null)
		{
			StoreSetup();
		}
		
		// Log product list to analytics
		if (m_bLogAnalytics)
		{
			ZalnoviaAnalytics.LogProductList(m_storeProducts, ZalnoviaAnalytics.EAnalyticsProvider.k_eNone);
		}
		
		// From here RequestProductList returns early until a forced request, RemoveAllProducts or
		// FinishPendingTransactions resets these flags.
		m_bWaitingForProductList = false;
		m_bReceivedProductList = true;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		ProductListRequestFailed();
	}
	
	/// <summary>
	/// User cancellation goes to PurchaseCancelled and every other reason counts as a failure; both
	/// clear m_bWaitingForPurchase.
	/// </summary>
	public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, PurchaseFailureReason error)
	{
		ZalnoviaCore.Log("ZalnoviaStore[UnityIAP]: Purchase Failed error = " + error);
		if (error == PurchaseFailureReason.UserCancelled) {
			PurchaseCancelled(error.ToString());
		} else {
			PurchaseFailed(error.ToString());
		}
	}
	
	/// <summary>
	/// For a Google Play receipt, analytics are logged at once unless the purchase waits for a
	/// validation provider. With local or REST validation and waiting enabled, the method returns
	/// before PurchaseComplete, leaving it to TransactionValidationSucceeded. Local validation runs
	/// synchronously, so in that case PurchaseComplete has already fired when this returns.
	/// Receipts from other stores, and Google receipts with validation off or not waited for, fall
	/// through to PurchaseComplete below.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		string sProductId = args.purchasedProduct.definition.id;
		string sTransactionId = args.purchasedProduct.transactionID;
		ZalnoviaCore.Log("ZalnoviaStore[UnityIAP]: PurchaseSuccessful for product: " + sProductId);
		if (args.purchasedProduct.hasReceipt)
		{
			if (m_bProductLogging)
			{
				ZalnoviaCore.Log("ZalnoviaStore[UnityIAP]: ProcessPurchase raw receipt = " + args.purchasedProduct.receipt);
			}

			try
			{
				Dictionary<string, object> receiptJSON = Prime31.Json.jsonDecode(args.purchasedProduct.receipt) as Dictionary<string, object>;
				if (receiptJSON != null)
				{
					// The dictionary indexer throws when a key is missing, which lands in the
					// catch below and fails the purchase.
					string sStore = receiptJSON["Store"] as string;

					if (sStore == "GooglePlay")
					{
						string payload = receiptJSON["Payload"] as string;
						
						Dictionary<string, object> payloadJSON = Prime31.Json.jsonDecode(payload) as Dictionary<string, object>;
						if (payloadJSON != null)
						{   
							string sGoogleIAPData = payloadJSON["json"] as string;
							string googleSignature = payloadJSON["signature"] as string;

							// When purchases wait for a validation provider, analytics come from
							// the validation callbacks instead of here.
							if (!m_bPurchaseWaitsForValidation || m_eReceiptValidation == EValidationProvider.k_none)
							{
								// Log the analytics as success (only doing this if not waiting for validation)
								GoogleLogPurchaseAnalytics(sProductId, sTransactionId, sGoogleIAPData, googleSignature, true, true);
							}

							if (m_eReceiptValidation == EValidationProvider.k_local)
							{
								// No purchase receipt validation server used, so we'll use this device to check
								// the data in the purchase
								LocalGoogleValidateReceipt(sProductId, sTransactionId, sGoogleIAPData, googleSignature);
								if (m_bPurchaseWaitsForValidation)
								{
									// Leave sending PurchaseComplete event until the validation is complete
									return PurchaseProcessingResult.Complete;	
								}
							}
							else if (m_eReceiptValidation == EValidationProvider.k_restApi)
							{
								// REST validation is asynchronous; with waiting enabled the
								// purchase is acknowledged now and granted later through the
								// success event.
								RestAPIValidateReceipt(sProductId, sTransactionId, sGoogleIAPData, googleSignature);
								if (m_bPurchaseWaitsForValidation)
								{
									// Leave sending PurchaseComplete event until the validation is complete
									return PurchaseProcessingResult.Complete;	
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				ZalnoviaCore.LogException(e);

				// Validation failed.
				PurchaseFailed("Invalid receipt");

				// The transaction is still reported complete to Unity IAP, but PurchaseComplete is
				// not raised, so currencies and bundles are not credited.
				return PurchaseProcessingResult.Complete;
			}
		}
		else
		{
			if (m_bProductLogging)
			{
				ZalnoviaCore.Log("ZalnoviaStore[UnityIAP]: ProcessPurchase has no receipt.");
			}

			// Log a PurchaseComplete anyway so the product(s) are still granted
			GoogleLogPurchaseAnalytics(sProductId, sTransactionId, null, null, true, true);
		}
		
		// Acknowledge the newly purchased item
		if (PurchaseComplete != null)
		{
			PurchaseComplete(sProductId, true);
		}
		
		// Cleared after the PurchaseComplete handlers run, so they still see IsWaitingForPurchase
		// as true.
		m_bWaitingForPurchase = false;

		return PurchaseProcessingResult.Complete;
	}
	
	#endregion // IStoreListener	
}

#endregion
