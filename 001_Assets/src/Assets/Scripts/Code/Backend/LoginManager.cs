/*
 * Drives player sign-in to the game backend and links social accounts to it. After the boot router
 * reports that the platform is initialized, it hooks backend and social events, points the backend
 * at the production host and sets version headers. StartLogin then waits for a connection and
 * tries the persisted login method. It steps down from Facebook to Google Play Games to device ID
 * whenever a social or server login fails. Login and association results update values stored
 * through ZalnoviaPlayerPrefs and are raised again as this component's own events. Defining
 * VERBOSE here keeps the Log calls below compiled in.
 */
#define VERBOSE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;

public class LoginManager : MonoBehaviour
{
    /// <summary>
    /// The numeric order matters: OnServerLoginFail falls back by decrementing the value, so
    /// DeviceId must stay lowest and Facebook highest.
    /// </summary>
    public enum LoginMethod
    {
        DeviceId,
        GooglePlay,
        Facebook,
    };

    /// <summary>
    /// Pixel width and height requested from the social layer for each Facebook profile picture
    /// fetch.
    /// </summary>
    private const int kProfilePictureSizeHD = 128;
    private const int kProfilePictureSizeSD = 64;

    /// <summary>
    /// Raised after the backend accepts a login, with the server response, once any follow-up
    /// Facebook login or Google Play association has been started.
    /// </summary>
    public event Action<IDictionary<string, object>> ServerLoginSuccess;
    /// <summary>
    /// Raised only when a device ID login, the last fallback, has failed.
    /// </summary>
    public event Action ServerLoginFail;
    public event Action<ZalnoviaSocial.ESocialProvider, IDictionary<string, object>> AssociateSuccess;
    public event Action<ZalnoviaSocial.ESocialProvider, ZalnoviaBackend.AssociationError> AssociateFail;

    [SerializeField, MaskEnumAttribute(typeof(ZalnoviaSocial.ESocialProvider), MaskEnumAttribute.DisplayFormat.ShowAsBoolList)]
    private ZalnoviaSocial.ESocialProvider m_socialLoginProviders;
    /// <summary>
    /// Whatever is chosen in the inspector is replaced with Prod in OnPlatformInitialized, and only
    /// m_prodHost is passed to the backend.
    /// </summary>
    [SerializeField] private ZalnoviaBackend.HostType m_hostType;
    [SerializeField] private string m_devHost;
    [SerializeField] private string m_testHost;
    [SerializeField] private string m_prodHost;
    [SerializeField] private string m_localHost;
    /// <summary>
    /// Sent to the backend as the Zalnovia-Data-Version default header.
    /// </summary>
    [SerializeField] private int m_dataVersion = 0;
    
    /// <summary>
    /// Outcome flags exposed through LoginSucceeded, LoginFailed and UpgradeRequired; DoLogin
    /// clears all three before each attempt.
    /// </summary>
    private bool m_loginFailed = false;
    private bool m_loginSucceeded = false;
    private bool m_upgradeRequired = false;
    /// <summary>
    /// True while SocialLogin waits for a social success or fail callback; DoLogin will not begin
    /// while it is set.
    /// </summary>
    private bool m_waitingForSocialLogin = false;
    /// <summary>
    /// Holds at most 10 Facebook profile pictures keyed by Facebook ID.
    /// </summary>
    private LruCache<string, Texture2D> m_profilePicCache = new LruCache<string, Texture2D>(10);

    /// <summary>
    /// Boot-router subscriptions, disposed in both Awake and OnDestroy.
    /// </summary>
    private List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

    // Accessors
    public ZalnoviaBackend.HostType CurrentHostType
    {
        get { return m_hostType; }
    }

    //---------------------------------------------------------------------------------------------
    [Conditional("VERBOSE")]
    private void Log(string s)
    {
        // Calls to this method are removed at compile time unless VERBOSE is defined, which it is
        // at the top of this file.
        ZalnoviaCore.Log("LoginManager: " + s);
    }

    //---------------------------------------------------------------------------------------------
    private void Awake()
    {
        // Disposing anything already held keeps a repeated Awake from leaving duplicate router
        // subscriptions.
        foreach (RouterSubscription sub in m_subscriptions)
        {
            sub.Dispose();
        }
        m_subscriptions.Clear();
        // Debug sections wait for the debug panel's boot event, and backend setup waits for the
        // platform's.
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnDebugPanelInitialized, BootCodes.BOOT_DebugPanelInitialized));
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnPlatformInitialized, BootCodes.BOOT_PlatformInitialized));
    }


    //---------------------------------------------------------------------------------------------
    private void OnPlatformInitialized()
    {
        // Backend and social handlers are attached here, after the platform is ready; OnDestroy
        // detaches the same set.
        ZalnoviaSingleton<ZalnoviaBackend>.Get.ServerLogInSuccess += OnServerLoginSuccess;
        ZalnoviaSingleton<ZalnoviaBackend>.Get.ServerLogInFail += OnServerLoginFail;
        ZalnoviaSingleton<ZalnoviaBackend>.Get.UpgradeRequired += OnUpgradeRequired;
        ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateSuccess += OnAssociateSuccess;
        ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateFail += OnAssociateFail;
        
        ZalnoviaSocial.NetworkLogInSuccess += OnSocialLoginSuccess;
        ZalnoviaSocial.NetworkLogInFail += OnSocialLoginFail;
        ZalnoviaSocial.NetworkLogOut += OnSocialLogout;

        // Registers the debug sections from here too; the remove-then-add step inside keeps this
        // second call from adding duplicates.
        OnDebugPanelInitialized();

        string host = null;
        // The host type is forced to Prod whatever was configured, so the backend is always
        // created with m_prodHost.
        if (m_hostType != ZalnoviaBackend.HostType.Prod)
        {
            Log("Forcing host type to Prod");
            m_hostType = ZalnoviaBackend.HostType.Prod;
        }
        host = m_prodHost;

        ZalnoviaSingleton<ZalnoviaBackend>.Get.Init(CreateZalnoviaBackend(host));
        // GetSafeAppVersion reduces the version to major.minor.00 and throws if the bundle version
        // has fewer than two parts.
        ZalnoviaSingleton<ZalnoviaBackend>.Get.SetDefaultHeader("Zalnovia-App-Version", ZalnoviaBackend_RESTAPI_Helpers.GetSafeAppVersion());
        ZalnoviaSingleton<ZalnoviaBackend>.Get.SetDefaultHeader("Zalnovia-Data-Version", m_dataVersion.ToString());        
    }

    //---------------------------------------------------------------------------------------------
    private void OnDebugPanelInitialized()
    {
        // Sections are removed before they are added, so calling this method twice leaves one copy
        // of each.
        if (ZalnoviaSingleton<DebugPanel>.Exists)
        {
            DebugPanel.UnregisterSection("Network Manager");
            DebugPanel.UnregisterSection("Social Manager");
            DebugPanel.RegisterSection("Network Manager", 90, RenderDebugPanel);
            DebugPanel.RegisterSection("Social Manager", 90, RenderDebugPanelSocial);
        }
    }

    //---------------------------------------------------------------------------------------------
    private void OnDestroy()
    {
        // Each singleton is touched only if it still exists during teardown.
        if (ZalnoviaSingleton<DebugPanel>.Exists)
        {
            DebugPanel.UnregisterSection("Network Manager");
            DebugPanel.UnregisterSection("Social Manager");
        }

        if (ZalnoviaSingleton<ZalnoviaBackend>.Exists)
        {
            ZalnoviaSingleton<ZalnoviaBackend>.Get.ServerLogInFail -= OnServerLoginFail;
            ZalnoviaSingleton<ZalnoviaBackend>.Get.ServerLogInSuccess -= OnServerLoginSuccess;
            ZalnoviaSingleton<ZalnoviaBackend>.Get.UpgradeRequired -= OnUpgradeRequired;
            ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateSuccess -= OnAssociateSuccess;
            ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateFail -= OnAssociateFail;
        }

        ZalnoviaSocial.NetworkLogInSuccess -= OnSocialLoginSuccess;
        ZalnoviaSocial.NetworkLogInFail -= OnSocialLoginFail;
        ZalnoviaSocial.NetworkLogOut -= OnSocialLogout;

        foreach(RouterSubscription sub in m_subscriptions)
        {
            sub.Dispose();
        }
        m_subscriptions.Clear();
    }

    //---------------------------------------------------------------------------------------------
    protected virtual void OnSocialLoginSuccess(ZalnoviaSocial.ESocialProvider provider)
    {
        // Clears the wait flag that SocialLogin polls. Facebook results never touch the stored
        // social-enabled flag, so only other providers such as Google Play Games set it.
        m_waitingForSocialLogin = false;
        if (provider != ZalnoviaSocial.ESocialProvider.k_eFacebook)
        {
            IsSocialEnabled = true;
        }
    }

    //---------------------------------------------------------------------------------------------
    protected virtual void OnSocialLoginFail(ZalnoviaSocial.ESocialProvider provider)
    {
        m_waitingForSocialLogin = false;
        if (provider != ZalnoviaSocial.ESocialProvider.k_eFacebook)
        {
            // A failure writes false only when no outcome is stored yet, so an earlier success (1)
            // or logout (-1) is kept.
            if (IsSocialEnabled == null)
            {
                IsSocialEnabled = false;
            }
        }
    }

    //---------------------------------------------------------------------------------------------
    protected virtual void OnSocialLogout(ZalnoviaSocial.ESocialProvider provider)
    {
        // A logout stores false, which makes DoLogin skip the Google Play social login and fall
        // back to device ID unless that provider is already logged in.
        if (provider != ZalnoviaSocial.ESocialProvider.k_eFacebook)
        {
            IsSocialEnabled = false;
        }
    }


    //---------------------------------------------------------------------------------------------
    protected virtual void OnServerLoginSuccess(bool isNewUser, IDictionary<string, object> response)
    {
        Log("OnServerLoginSuccess, newUser=" + isNewUser);
        m_loginSucceeded = true;
        m_loginFailed = false;
        m_upgradeRequired = false;
            
        // A device-ID session whose account the backend reports as linked to Facebook gets a
        // Facebook login started, with the same false argument SocialLogin passes.
        if (ServerLoginMethod == LoginMethod.DeviceId && ZalnoviaSingleton<ZalnoviaBackend>.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eFacebook))
        {
            ZalnoviaSingleton<ZalnoviaSocial>.Get.LogIn(ZalnoviaSocial.ESocialProvider.k_eFacebook, false);
        }
        
        // A Google Play Games session that is active locally but not yet recorded as associated is
        // linked to this account now.
        if(ZalnoviaSingleton<ZalnoviaSocial>.Get.IsLoggedIn(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices) &&
           !IsAssociated(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices))
        {
            Associate(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices);
        }

        if (ServerLoginSuccess != null)
        {
            ServerLoginSuccess(response);
        }
    }

    //---------------------------------------------------------------------------------------------
    protected virtual void OnServerLoginFail(ZalnoviaBackend.AuthenticationError error,
                                             ZalnoviaBackend.PublicPlayerData playerData,
                                             IDictionary<string, object> data)
    {
        ZalnoviaCore.LogWarning("LoginManager: Server login fail, error=" + error);
        
        // Steps one method down the enum and retries. For example, Facebook (2) becomes GooglePlay
        // (1), and off Android it drops again to DeviceId (0); GooglePlay (1) becomes DeviceId
        // (0). The new method is stored before StartLogin, so DoLogin reads it.
        if (ServerLoginMethod > LoginMethod.DeviceId)
        {
            int method = (int) ServerLoginMethod;
            method--;
            if (method == (int)LoginMethod.GooglePlay &&
               Application.platform != RuntimePlatform.Android)
            {
                method--;
            }
            ServerLoginMethod = (LoginMethod)method;
            StartLogin();
        }
        else
        {
            // Only a failure at DeviceId, the last fallback, is reported as a final failure.
            m_loginSucceeded = false;
            m_loginFailed = true;
            if (ServerLoginFail != null)
            {
                ServerLoginFail();
            }
        }
    }

    //---------------------------------------------------------------------------------------------
    protected virtual void OnUpgradeRequired()
    {
        // Pressing OK opens the store page and then calls this method again, so the dialog
        // reappears after each press. m_upgradeRequired is set as soon as the dialog is shown,
        // before any choice.
        string okLabel = ZalnoviaCore.Localise(@"BUTTON_GO_TO_PLAY_STORE");
        ZalnoviaCore.ShowSystemDialog(ZalnoviaCore.Localise(@"SYSTEM_APP_UPGRADE_REQUIRED_TITLE"),
            ZalnoviaCore.Localise(@"SYSTEM_APP_UPGRADE_REQUIRED_MESSAGE"),
            okLabel, null, (bOK) =>
            {
                Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.game");
                OnUpgradeRequired();
            });
        m_upgradeRequired = true;
    }


    //---------------------------------------------------------------------------------------------
    public void Associate(ZalnoviaSocial.ESocialProvider provider, string accessToken = null)
    {
        // Runs as a coroutine because a social login may have to finish first; results arrive
        // through OnAssociateSuccess or OnAssociateFail.
        StartCoroutine(DoAssociate(provider, accessToken));
    }


    //---------------------------------------------------------------------------------------------
    private IEnumerator DoAssociate(ZalnoviaSocial.ESocialProvider provider, string accessToken)
    {
        // With no token supplied, the player must be logged into the provider, so SocialLogin is
        // awaited if they are not.
        if (accessToken == null && ZalnoviaSingleton<ZalnoviaSocial>.Get.IsLoggedIn(provider) == false)
        {
            yield return StartCoroutine(SocialLogin(provider));
        }

        // Checked again because the social login can fail; in that case nothing is sent and no
        // associate event is raised.
        if (accessToken != null || ZalnoviaSingleton<ZalnoviaSocial>.Get.IsLoggedIn(provider))
        {
            Log("Associating " + provider);
            // Removing before adding keeps one subscription per handler, even though
            // OnPlatformInitialized already attached these.
            ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateSuccess -= OnAssociateSuccess;
            ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateFail -= OnAssociateFail;
            ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateSuccess += OnAssociateSuccess;
            ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateFail += OnAssociateFail;

            if (accessToken == null)
            {
                accessToken = ZalnoviaSingleton<ZalnoviaSocial>.Get.AccessToken(provider);
            }

            // Only Facebook and Google Play Games are linked; any other provider gets no backend
            // call.
            if (provider == ZalnoviaSocial.ESocialProvider.k_eFacebook)
            {
                ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociateFacebook(accessToken, true);
            }
            else if (provider == ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices)
            {
                ZalnoviaSingleton<ZalnoviaBackend>.Get.AssociatePlayGameServices(accessToken, true);
            }
        }
    }

    //---------------------------------------------------------------------------------------------
    protected virtual void OnAssociateSuccess(ZalnoviaSocial.ESocialProvider provider, IDictionary<string, object> response)
    {
        Log("Associate succeeded");
        // Records the provider's social ID in prefs, which IsAssociated later requires.
        StoreAssociation(provider);

        LoginMethod oldMethod = ServerLoginMethod;
        // Facebook always becomes the login method, while Google Play Games replaces only
        // DeviceId, so a Facebook login method is never lowered here.
        if (provider == ZalnoviaSocial.ESocialProvider.k_eFacebook)
        {
            ServerLoginMethod = LoginMethod.Facebook;
        }
        else if (provider == ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices && oldMethod == LoginMethod.DeviceId)
        {
            ServerLoginMethod = LoginMethod.GooglePlay;
        }

        if (AssociateSuccess != null)
        {
            AssociateSuccess(provider, response);
        }
    }

    //---------------------------------------------------------------------------------------------
    protected virtual void OnAssociateFail(ZalnoviaSocial.ESocialProvider provider, ZalnoviaBackend.AssociationError error)
    {
        Log("Associate failed: " + error);

        if (AssociateFail != null)
        {
            AssociateFail(provider, error);
        }
    }

    //---------------------------------------------------------------------------------------------
    private void StoreAssociation(ZalnoviaSocial.ESocialProvider provider)
    {
        // The key is the provider value's name plus "Id"; a null or empty social ID writes
        // nothing, so the provider stays unassociated.
        string socialId = ZalnoviaSingleton<ZalnoviaSocial>.Get.PlayerUser.SocialId(provider);
        if (!string.IsNullOrEmpty(socialId))
        {
            ZalnoviaPlayerPrefs.SetString(provider + "Id", socialId);
        }
    }


    //---------------------------------------------------------------------------------------------
    public void StartLogin()
    {
        StartCoroutine(DoLogin());
    }

    //---------------------------------------------------------------------------------------------
    private IEnumerator DoLogin()
    {
        Log("DoLogin...");
        ZalnoviaBackend backend = ZalnoviaSingleton<ZalnoviaBackend>.Get;
        // Checks once per frame until the backend reports a connection and no social login is
        // pending.
        while(backend.IsConnected == false || m_waitingForSocialLogin)
        {
            yield return null;
        }

        // The flags are reset so callers see only this attempt's result.
        m_loginSucceeded = false;
        m_loginFailed = false;
        m_upgradeRequired = false;

        ZalnoviaSocial social = ZalnoviaSingleton<ZalnoviaSocial>.Get;
        
        Log("Starting login...");
        bool loginTriggered = false;
        // Each pass reads the stored method and either triggers a backend login or lowers the
        // method and loops. The device ID branch always triggers a login, so the loop ends after
        // at most three passes (Facebook, GooglePlay, DeviceId on Android).
        while (!loginTriggered)
        {
            LoginMethod method = ServerLoginMethod;
            Log("Attempting login via " + method);
            switch (method)
            {
                case LoginMethod.Facebook:
                    yield return StartCoroutine(SocialLogin(ZalnoviaSocial.ESocialProvider.k_eFacebook));
                    if (social.IsLoggedIn(ZalnoviaSocial.ESocialProvider.k_eFacebook))
                    {
                        Log("Logged into FB, attempting backend FB login");
                        backend.LogInWithFacebook(ZalnoviaSingleton<ZalnoviaSocial>.Get.AccessToken(ZalnoviaSocial.ESocialProvider.k_eFacebook), true);
                        loginTriggered = true;
                    }
                    else
                    {
                        Log("Failed FB login, retrying with new method");
                        ServerLoginMethod = (Application.platform == RuntimePlatform.Android) ? LoginMethod.GooglePlay : LoginMethod.DeviceId;
                    }
                    break;
                case LoginMethod.GooglePlay:
                    // The social login is tried unless the flag is stored as false; an existing
                    // Google Play session still leads to a backend login.
                    if (IsSocialEnabled != false)
                    {
                        yield return StartCoroutine(SocialLogin(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices));
                    }
                    
                    if (social.IsLoggedIn(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices))
                    {
                        Log("Logged into GPGS, attempting backend login");
                        backend.LogInWithPlayGameServices(ZalnoviaSingleton<ZalnoviaSocial>.Get.AccessToken(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices), true);
                        loginTriggered = true;
                    }
                    else
                    {
                        Log("Failed GPGS login, retrying with device ID");
                        ServerLoginMethod = LoginMethod.DeviceId;
                    }
                    break;
                default:
                    Log("Logging in with device ID");
                    backend.LogInWithDeviceId();
                    loginTriggered = true;
                    break;
            }
        }
    }

    //---------------------------------------------------------------------------------------------
    private IEnumerator SocialLogin(ZalnoviaSocial.ESocialProvider provider)
    {
        // A provider that is already logged in returns at once, without waiting.
        if (!ZalnoviaSingleton<ZalnoviaSocial>.Get.IsLoggedIn(provider))
        {
            // The success and fail handlers, which clear m_waitingForSocialLogin, are attached
            // here before the login call.
            ZalnoviaSocial.NetworkLogInSuccess += OnSocialLoginSuccess;
            ZalnoviaSocial.NetworkLogInFail += OnSocialLoginFail;
            m_waitingForSocialLogin = true;

            Log("Logging into social provider " + provider);
            ZalnoviaSingleton<ZalnoviaSocial>.Get.LogIn(provider, false);
            // Yields each frame until one of those social callbacks clears the flag.
            while (m_waitingForSocialLogin)
            {
                yield return null;
            }
        }
    }


    //---------------------------------------------------------------------------------------------
    public void FetchFacebookProfilePicture(string facebookID, Action<Texture2D> completedAction)
    {
        if (!string.IsNullOrEmpty(facebookID))
        {
            Texture2D cachedPic = null;
            // A cached null counts as a miss, so an ID that returned no picture is fetched again.
            if (m_profilePicCache.TryGetValue(facebookID, out cachedPic) && cachedPic != null)
            {
                if (completedAction != null)
                {
                    completedAction(cachedPic);
                }
            }
            else
            {
                ZalnoviaSingleton<ZalnoviaSocial>.Get.m_sFacebookUserPictureWidth = kProfilePictureSizeHD;
                ZalnoviaSingleton<ZalnoviaSocial>.Get.m_sFacebookUserPictureHeight = kProfilePictureSizeHD;

                ZalnoviaSingleton<ZalnoviaSocial>.Get.FetchFacebookProfilePic(facebookID, (texture) =>
                {
                    if (texture == null)
                    {
                        Log("Facebook return a null Texture2D for ID: " + facebookID);
                    }

                    if (completedAction != null)
                    {
                        completedAction(texture);
                    }
                    // The texture is cached after the caller is notified, even when it is null.
                    m_profilePicCache.Add(facebookID, texture);
                });
            }
        }
        else if (completedAction != null)
        {
            // A null or empty ID gets a null texture at once, with no fetch.
            completedAction(null);
        }
    }

    //---------------------------------------------------------------------------------------------
    public void ClearFacebookProfilePicCache()
    {
        m_profilePicCache.Clear();
    }

    //---------------------------------------------------------------------------------------------
    public string GetUserIdString()
    {
        // Builds a line such as "<user id> (<host>) (FB: N/A)": "N/A" replaces a missing user ID
        // or social ID, and providers that are not associated add nothing.
        StringBuilder info = new StringBuilder();
        if (!string.IsNullOrEmpty(ZalnoviaSingleton<ZalnoviaBackend>.Get.UserId))
        {
            info.Append(ZalnoviaSingleton<ZalnoviaBackend>.Get.UserId);
        }
        else
        {
            info.Append("N/A");
        }
        info.AppendFormat(" ({0})", ZalnoviaSingleton<ZalnoviaBackend>.Get.Host);

        if (IsAssociated(ZalnoviaSocial.ESocialProvider.k_eFacebook))
        {
            string socialId = ZalnoviaSingleton<ZalnoviaSocial>.Get.PlayerUser.SocialId(ZalnoviaSocial.ESocialProvider.k_eFacebook);
            if (!string.IsNullOrEmpty(socialId))
            {
                info.Append(" (FB: " + socialId + ")");
            }
            else
            {
                info.Append(" (FB: N/A)");
            }
        }

        if (IsAssociated(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices))
        {
            string socialId = ZalnoviaSingleton<ZalnoviaSocial>.Get.PlayerUser.SocialId(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices);
            if (!string.IsNullOrEmpty(socialId))
            {
                info.Append(" (GP: " + socialId + ")");
            }
            else
            {
                info.Append(" (GP: N/A)");
            }
        }

        return info.ToString();
    }

    /// <summary>
    /// True only when the backend reports the account as associated and StoreAssociation has saved
    /// a social ID for this provider.
    /// </summary>
    public bool IsAssociated(ZalnoviaSocial.ESocialProvider provider)
    {
        return ZalnoviaSingleton<ZalnoviaBackend>.Get.IsAssociated &&
               !string.IsNullOrEmpty(ZalnoviaPlayerPrefs.GetString(provider + "Id", string.Empty));
    }

    private void RenderDebugPanel() 
    { 
        
    }

    private void RenderDebugPanelSocial() 
    {    
    }

    public bool LoginSucceeded
    {
        get { return m_loginSucceeded; }
    }

    public bool LoginFailed
    {
        get { return m_loginFailed; }
    }

    public bool UpgradeRequired
    {
        get { return m_upgradeRequired; }
    }

    /// <summary>
    /// A three-state value stored as an int: 0 or a missing key reads as null, 1 as true, and any
    /// other value as false. For example, a stored -1 reads back as false.
    /// </summary>
    private bool? IsSocialEnabled
    {
        get
        {
            int value = ZalnoviaPlayerPrefs.GetInt("SocialEnabled", 0);
            if (value == 0)
            {
                return null;
            }
            return (value == 1);
        }
        set
        {
            ZalnoviaPlayerPrefs.SetInt("SocialEnabled", (value == null) ? 0 : ((value == true) ? 1 : -1));
        }
    }

    /// <summary>
    /// Persisted across sessions, with DeviceId when no value is stored; login fallbacks lower it
    /// and successful associations raise it.
    /// </summary>
    public LoginMethod ServerLoginMethod
    {
        get { return (LoginMethod)ZalnoviaPlayerPrefs.GetInt("LoginMethod", (int)LoginMethod.DeviceId); }
        set
        {
            Log("Setting login method to " + value);
            ZalnoviaPlayerPrefs.SetInt("LoginMethod", (int)value);
        }
    }

    public string UserId
    {
        get { return ZalnoviaSingleton<ZalnoviaBackend>.Get.UserId; }
    }

    public string Host
    {
        get { return ZalnoviaSingleton<ZalnoviaBackend>.Get.Host; }
    }

    public int DataVersion
    {
        get { return m_dataVersion; }
    }

    public ZalnoviaBackend.HostType HostType
    {
        get { return m_hostType; }
    }

    /// <summary>
    /// Overridable factory. It receives m_hostType, which is already Prod when called from
    /// OnPlatformInitialized, plus an empty list of offline request caches.
    /// </summary>
    protected virtual ZalnoviaBackend_RESTAPI CreateZalnoviaBackend(string hostUrl)
    {
        return new ZalnoviaBackend_RESTAPI(m_hostType, hostUrl, new List<IOfflineRequestCache>(), null);
    }
}
