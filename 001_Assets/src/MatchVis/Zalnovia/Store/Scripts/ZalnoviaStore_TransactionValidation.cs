public partial class ZalnoviaStore
{
    /// <summary>
    /// Prefs keys that hold one pending REST receipt between RestAPIValidateReceipt and its
    /// callback.
    /// </summary>
    public const string k_iapProductIdKey              = "IAPProductId";
    public const string k_iapTransactionIdKey          = "IAPTransactionId";
    public const string k_iapReceiptKey                = "IAPReceipt";
    public const string k_iapGoogleSigKey              = "IAPGoogleSig";
    public const string k_iapIOSReceiptTypeKey         = "IAPIOSReceiptType";

    /// <summary>
    /// Static events raised by the validation success and failure paths with the product id,
    /// actual-sale flag and server response.
    /// </summary>
    public static event System.Action<string, bool, object> g_validationSucceededEvent;

    public static event System.Action<string, bool, object> g_validationFailedEvent;
}
