/*
 * Boots the game client and then serves as the shared access point for managers, prefabs, data
 * assets and network calls. Awake gathers child managers, creates supporting singletons and
 * subscribes to boot events. Start sets the frame rate, subscribes to request-failure and
 * match-disconnection events, and runs the BootSequence coroutine, which initialises the platform,
 * save, backend, content and localisation, steps from the splash screen to the loading screen to
 * the post-load screen, and finally sets IsLoaded. Update polls network reachability to raise
 * offline and online events and popups. NetworkRequest wraps backend calls so each successful
 * response also refreshes server time, profile, card, store and crate state. The static accessors
 * read through ZalnoviaSingleton<Game>.Get, so they depend on the singleton being present.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Zalnovia.Core.UDP;
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine.Audio;
using System;
using QuaroLia;

/// <summary>
/// Restart destroys this singleton before reloading scene 0, so every static accessor below
/// resolves to whichever Game instance currently exists.
/// </summary>
public class Game : ZalnoviaSingleton<Game>
{
    /// <summary>
    /// Slot name for the local save: Create_SaveSystem loads it or resets it, and the -reset
    /// argument resets it.
    /// </summary>
    public const string k_saveName = "save";
    public const string k_socialRefused = "SocialRefused";

    private const string k_hasLoggedIntoFB = "HasLoggedIntoFB";
    private const int k_numSessionsBetweenFacebookPrompts = 10;

    public static System.Action<bool> OnLevelLoaded;

    public static bool m_verbose;

    /// <summary>
    /// Current race. RaceMode reads it and yields -1 cast to RaceMode while it is null.
    /// </summary>
    public static QuaroLia.ClientRace Race;

    /// <summary>
    /// Flags value that is exposed read-only through the static State property.
    /// </summary>
    [SerializeField]
    GameState m_gameState = GameState.Beta;
    /// <summary>
    /// Only Start reads this; once boot finishes, BootSequence sets Application.targetFrameRate to
    /// 30 whatever was chosen here.
    /// </summary>
    [SerializeField]
    TargetFrameRate m_targetFrameRate;
    /// <summary>
    /// Seconds of scaled time the splash screen stays up after all screens report ready, before the
    /// loading screen replaces it.
    /// </summary>
    [SerializeField]
    float m_splashScreenDuration = 0.5f;
    /// <summary>
    /// Lower bound in seconds from the loading screen appearing to the post-load screen. With 1.5
    /// and 0.4 s of boot work, BootSequence waits another 1.1 s.
    /// </summary>
    [SerializeField]
    float m_minBootDuration = 1.5f;
    /// <summary>
    /// Reset at the start of boot, then advanced by NextStep eight times as BootSequence passes its
    /// stages.
    /// </summary>
    [SerializeField]
    ProgressAsset m_bootProgress;
    [SerializeField]
    FTUEManager m_ftue;
    [SerializeField]
    bool m_fakeOffline;

    [Header("UI")]
    [SerializeField]
    GameObject m_zalnoviaUI;

    [Header("Popups")]
    [SerializeField]
    UIPopupSettings m_offlinePopup;
    [SerializeField]
    UIPopupSettings m_offlineBootPopup;
    [SerializeField]
    UIPopupSettings m_serverErrorPopup;
    [SerializeField]
    UIPopupSettings m_serverErrorBootPopup;
    [SerializeField]
    UIPopupSettings m_upgradeRequiredPopup;
    /// <summary>
    /// Shown by OnDisconnectedFromMatch after it has sent the UI to the home screen.
    /// </summary>
    [SerializeField]
    UIPopupSettings m_matchDisconnectionPopup;

    [Header("Audio")]
    [SerializeField]
    ZalnoviaAudioManager m_audioManager;
    [SerializeField]
    AudioMixer m_masterAudioMixer;
    /// <summary>
    /// Pause switches to the menu snapshot instantly, and Unpause switches to the in-game snapshot
    /// over 0.1 s.
    /// </summary>
    [SerializeField]
    AudioMixerSnapshot m_menuAudioSnapshot;
    [SerializeField]
    AudioMixerSnapshot m_inGameAudioSnapshot;

    // Data Objects
    [Header("Loadouts")]
    [SerializeField]
    private TeamLoadout m_defaultLoadout;
    /// <summary>
    /// Loaded during boot and exposed as PlayeLoadout. The default loadout above is saved only on
    /// first-time setup.
    /// </summary>
    [SerializeField]
    TeamLoadout m_playerTeamLoadout;
    /// <summary>
    /// Created from the first division entry on first-time setup; on later boots it is loaded and
    /// its scores updated.
    /// </summary>
    [SerializeField]
    Leaderboard m_localLeaderboard;

    [Header("Data Libraries")]
    [SerializeField]
    Divisions m_divisionsData;
    [SerializeField]
    CardManager m_cardManager;

    [Header("Race Weekend Test")]
    [SerializeField]
    RaceWeekendData m_raceWeekend;

    [Header("In-World Cars")]
    [SerializeField]
    ClientCar m_carPrefab;
    [SerializeField]
    ClientCar m_safteyCarPrefab;

    [Header("Instanced Scriptable Objects")]
    [SerializeField]
    Palette m_palette;
    /// <summary>
    /// Awake replaces this reference with an Instantiate copy, so runtime changes go to the copy
    /// and not to the asset.
    /// </summary>
    [SerializeField]
    SeriesList m_seriesList;

    [Header("Unused Zalnovia Platform")]
    [SerializeField]
    Sprite m_defaultAvatarSprite;
    [SerializeField]
    Sprite[] m_avatarSprites;
    [SerializeField]
    int m_fbLoginIncentive;
    /// <summary>
    /// Awake forces this to false outside the editor, so TrailerCaptureMode can only be true in the
    /// editor.
    /// </summary>
    [SerializeField]
    bool m_trailerCaptureMode = false;

    [Header("Showroom")]
    [SerializeField]
    Showroom m_showroom;

    [Header("Local Fake Race")]
    [SerializeField]
    FakeServer m_fakeServer;

    /// <summary>
    /// Awake always sets this to a RestBackend. BootSequence skips every backend wait while it is
    /// null.
    /// </summary>
    private Game.Backend m_backend;
    private GameLoginManager m_loginManager;
    private ZalnoviaScreenManager m_screenManager;
    private PoolManager m_poolManager;
    private NotificationManager m_notificationManager;
    private MatchMakingManager m_matchMakingManager;
    private ContentManager m_contentManager;
    [SerializeField]
    private ScreenNamesClass m_splashScreen = new ScreenNamesClass(ScreenNames.SplashScreen);
    [SerializeField]
    private ScreenNamesClass m_loadingScreen = new ScreenNamesClass(ScreenNames.BootScreen);
    [SerializeField]
    private ScreenNamesClass m_postLoadScreen = new ScreenNamesClass(ScreenNames.HomeScreen);
    private bool m_validClientVersion = true;

    /// <summary>
    /// Cleared at the start of BootSequence. It is passed to the backend and decides whether
    /// Create_ZalnoviaAnalytics starts attribution.
    /// </summary>
    private bool m_doesRequireCoppaCompliance = false;
    /// <summary>
    /// Set by the -skiptutorial argument; BootSequence applies it only after the backend login, if
    /// the FTUE is still running.
    /// </summary>
    private bool m_skipTutorial;

    private int m_numSessionsBeforeFirstInterstitial = 3;

    private int m_numInterstitialsPerMessage = 10;

    private int m_goldBonus = 0;

    private readonly DateTime k_bonusEndDate = new DateTime(2016, 12, 23, 0, 0, 0, DateTimeKind.Local);

    /// <summary>
    /// Server time as last parsed from a response. CalculateServerTime adds the real time elapsed
    /// since m_serverDateTimeReceived to it.
    /// </summary>
    private DateTime m_latestServerDateTime = DateTime.MinValue;
    /// <summary>
    /// Time.realtimeSinceStartup when the server time was parsed. It stays -1 until the first
    /// response, and CalculateServerTime falls back to device UTC until then.
    /// </summary>
    private double m_serverDateTimeReceived = -1;
    /// <summary>
    /// Throttles the time sync sent on resume to one attempt every 30 seconds. It starts at
    /// MinValue so the first resume always qualifies.
    /// </summary>
    private DateTime m_lastTimeServerTriedSync = DateTime.MinValue;

    /// <summary>
    /// Set by ApplyLatestABTestData from an A/B attribute combined with a local preference.
    /// </summary>
    private bool m_bonusEnabled = true;

    /// <summary>
    /// Each static accessor below goes through ZalnoviaSingleton&lt;Game&gt;.Get on every call, and
    /// none of them caches the instance.
    /// </summary>
    public static GameState State { get { return ZalnoviaSingleton<Game>.Get.m_gameState; } }
    public static AudioMixer MasterAudioMixer { get { return ZalnoviaSingleton<Game>.Get.m_masterAudioMixer; } }
    public static AudioMixerSnapshot MenuAudioSnapshot { get { return ZalnoviaSingleton<Game>.Get.m_menuAudioSnapshot; } }
    public static AudioMixerSnapshot InGameAudioSnapshot { get { return ZalnoviaSingleton<Game>.Get.m_inGameAudioSnapshot; } }

    public static Sprite DefaultAvatarSprite { get { return ZalnoviaSingleton<Game>.Get.m_defaultAvatarSprite; } }
    public static Sprite[] AvatarSprites { get { return ZalnoviaSingleton<Game>.Get.m_avatarSprites; } }

    public static int FbLoginIncentive { get { return ZalnoviaSingleton<Game>.Get.m_fbLoginIncentive; } }

    public static bool ValidClientVersion { get { return ZalnoviaSingleton<Game>.Get.m_validClientVersion; } }

    public static PoolManager PoolManager { get { return ZalnoviaSingleton<Game>.Get.m_poolManager; } }
    public static GameLoginManager LoginManager { get { return ZalnoviaSingleton<Game>.Get.m_loginManager; } }

    public static bool TrailerCaptureMode { get { return ZalnoviaSingleton<Game>.Get.m_trailerCaptureMode; } }

    public static ClientCar CarPrefab { get { return ZalnoviaSingleton<Game>.Get.m_carPrefab; } }
    public static ClientCar SafetyCarPrefab { get { return ZalnoviaSingleton<Game>.Get.m_safteyCarPrefab; } }
    /// <summary>
    /// Transform of the "Cars" GameObject that Awake creates at the scene root.
    /// </summary>
    public static Transform CarsSpawnParent { get { return ZalnoviaSingleton<Game>.Get.m_carsSpawnParent; } }

    public static Showroom Showroom { get { return ZalnoviaSingleton<Game>.Get.m_showroom; } }

    /// <summary>
    /// Set true at the very end of BootSequence. The popup handlers use it to choose between the
    /// boot and in-game variants.
    /// </summary>
    public static bool IsLoaded { get; protected set; }

    public static string DataPath { get { return Application.persistentDataPath + "/"; } }

    public static bool ShouldShowInterstitials { get { return false; } }
    public static int InterstitialsPerMessage { get { return ZalnoviaSingleton<Game>.Get.m_numInterstitialsPerMessage; } }
    /// <summary>
    /// Computed on each read by extrapolating from the last server timestamp; see
    /// CalculateServerTime.
    /// </summary>
    public static DateTime ServerTime { get { return ZalnoviaSingleton<Game>.Get.CalculateServerTime(); } }
    public static ZalnoviaScreenManager ScreenManager { get { return ZalnoviaSingleton<Game>.Get.m_screenManager; } }

    /// <summary>
    /// Refreshed every frame by CheckOnlineStatus from Application.internetReachability.
    /// BootSequence waits for it before starting the backend session.
    /// </summary>
    public static bool IsOnline { get; protected set; }
    /// <summary>
    /// Counts the connection as good when no matchmaking manager was found.
    /// </summary>
    public static bool IsGoodConnection { get { return MatchMaking != null ? MatchMaking.IsGoodConnection : true; } }

    public static Commentary Commentary { get { return ZalnoviaSingleton<Game>.Get.m_commentary; } }
    public static SeriesList SeriesList { get { return ZalnoviaSingleton<Game>.Get.m_seriesList; } }

    public static Palette Palette { get { return ZalnoviaSingleton<Game>.Get.m_palette; } }
    
    public static FTUEManager FTUE { get { return ZalnoviaSingleton<Game>.Get.m_ftue; } }

    // Data Library accessors
    public static CardManager CardManager { get { return ZalnoviaSingleton<Game>.Get.m_cardManager; } }
    public static RaceWeekendData RaceWeekend { get { return ZalnoviaSingleton<Game>.Get.m_raceWeekend; } }

    // Manager accessors

    public static MatchMakingManager MatchMaking { get { return ZalnoviaSingleton<Game>.Get.m_matchMakingManager; } }

    public static FakeServer FakeServer { get { return ZalnoviaSingleton<Game>.Get.m_fakeServer; } }

    // Loadouts
    public static TeamLoadout PlayeLoadout { get { return ZalnoviaSingleton<Game>.Get.m_playerTeamLoadout; } }

    // Other managers accessor
    public static ContentManager ContentManager { get { return ZalnoviaSingleton<Game>.Get.m_contentManager; } }
    public PlayerProfile PlayerProfile;
    public PlayerProfile RivalProfile;

    public static ZalnoviaAudioManager AudioManager { get { return ZalnoviaSingleton<Game>.Get.m_audioManager; } }

    /// <summary>
    /// Read from the current save, so it needs the save system that Platform_Initialise creates.
    /// </summary>
    public static string PlayerName { get { return EllaRiaManager<Save>.Current.m_playerName; } }

    public static string RivalName
    {
        get
        {
            var profile = ZalnoviaSingleton<Game>.Get.RivalProfile;
            // Returns placeholder text while no rival profile is assigned.
            return profile == null ? "No Opponent" : profile.Current.UserName;
        }
    }

    public static QuaroLia.RaceMode RaceMode {  get { return (Race == null) ? (QuaroLia.RaceMode)(-1) : Race.RaceMode; } }

    /// <summary>
    /// Set after the analytics session starts. It is cleared either by ApplyLatestABTestData or by
    /// the timeout loop in BootSequence.
    /// </summary>
    private bool m_isWaitingOnAnalytics = false;

    private Transform m_carsSpawnParent;

    /// <summary>
    /// Switches audio before freezing time, and the transition length of 0 makes the change
    /// immediate. The Unity object bool check skips a missing snapshot.
    /// </summary>
    public static void Pause()
    {
        if (MenuAudioSnapshot)
        {
            MenuAudioSnapshot.TransitionTo(0f);
        }

        Time.timeScale = 0;
    }

    /// <summary>
    /// Restores time first so the 0.1 s snapshot transition can progress, which it cannot do while
    /// timeScale is 0.
    /// </summary>
    public static void Unpause()
    {
        Time.timeScale = 1;

        if (InGameAudioSnapshot)
        {
            InGameAudioSnapshot.TransitionTo(0.1f);
        }
    }

    public static void FacebookLoginAndAssociate()
    {
    }

    void OnDebugPanelInitialized()
    {
        if (ZalnoviaSingleton<DebugPanel>.Exists)
        {
        }
    }

    /// <summary>
    /// Runs on BOOT_PlatformInitialized, which Platform_Initialise routes after creating the
    /// analytics singleton, so A/B results arriving later reach ApplyLatestABTestData.
    /// </summary>
    void OnPlatformInitialized()
    {
        ZalnoviaSingleton<ZalnoviaAnalytics>.Get.ABTestDataReceived += ApplyLatestABTestData;
    }

    void OnGameInitialized()
    {
    }

    void OnGameStarted()
    {
    }

    /// <summary>
    /// Holds every router subscription made by Awake, Start and BootSequence.
    /// </summary>
    private List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

    /// <summary>
    /// Runs before Start. It caches managers from this object's children, creates store, IAP, ads
    /// and diagnostics singletons, and subscribes to the four boot codes before BootSequence routes
    /// them.
    /// </summary>
    void Awake()
    {
        m_loginManager = GetComponentInChildren<GameLoginManager>();
        // The screen manager is looked up under the UI root, not under this object.
        m_screenManager = m_zalnoviaUI.GetComponentInChildren<ZalnoviaScreenManager>();
        m_poolManager = GetComponentInChildren<PoolManager>();
        // The true argument also finds an inactive component; BootSequence activates its
        // GameObject partway through boot.
        m_notificationManager = GetComponentInChildren<NotificationManager>(true);
        m_matchMakingManager = GetComponentInChildren<MatchMakingManager>();
        m_commentary = GetComponentInChildren<Commentary>();
        m_contentManager = GetComponentInChildren<ContentManager>();

        m_carsSpawnParent = new GameObject("Cars").GetComponent<Transform>();

        ZalnoviaSingleton<ZalnoviaStore>.Create();
        ZalnoviaSingleton<IAPManager>.Create();
        ZalnoviaSingleton<StoreManager>.Create();
        ZalnoviaSingleton<RewardedAdsManager>.Create();
        ZalnoviaSingleton<Diagnostics>.Create();
        ShaderLods.Create();

        // Build the series list
        m_seriesList = Instantiate(m_seriesList);

        // Wait for debug panel and platform init to hit

        m_subscriptions.Add(EventRouter.Global.Subscribe(OnDebugPanelInitialized, BootCodes.BOOT_DebugPanelInitialized));
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnPlatformInitialized, BootCodes.BOOT_PlatformInitialized));
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnGameInitialized, BootCodes.BOOT_GameInitialized));
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnGameStarted, BootCodes.BOOT_GameStarted));

        // Both login callbacks feed ParseResponseForUserAndServerTime, so login responses set
        // server time and profile data just as NetworkRequest responses do.
        if (LoginManager != null)
        {
            LoginManager.AssociateSuccess += OnAssociateSuccess;
            LoginManager.ServerLoginSuccess += OnServerLoginSuccess;
        }

        ZalnoviaSingleton<ZalnoviaBackend>.Get.UpgradeRequired += OnUpgradeRequired;       

        if (!Application.isEditor)
        {
            m_trailerCaptureMode = false;
        }

        // Created last. BootSequence calls Initialise and later StartSession on it.
        m_backend = new Game.RestBackend();
    }

    /// <summary>
    /// DontDestroyOnLoad keeps this object across scene loads, which is why Restart destroys the
    /// singleton explicitly before reloading.
    /// </summary>
    private void Start()
    {
        DontDestroyOnLoad(this);

        if (m_targetFrameRate == TargetFrameRate.ThirtyFramesPerSecond)
        {
            Application.targetFrameRate = 30;
        }
        else if (m_targetFrameRate == TargetFrameRate.SixtyFramesPerSecond)
        {
            Application.targetFrameRate = 60;
        }

        m_subscriptions.Add(EventRouter.Global.Subscribe(OnServerRequestFailed, GameEventCode.Network_RequestFailed));
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnDisconnectedFromMatch, MultiplayerEventCode.DisconnectedFromMatch));

        // Stops any running coroutine on this component so only one BootSequence runs at a time.
        StopAllCoroutines();
        StartCoroutine(BootSequence());
    }

    /// <summary>
    /// Expects param to be the object[] { int statusCode, string message } that NetworkRequest
    /// routes; the casts depend on that shape. Confirming the popup calls Restart.
    /// </summary>
    private void OnServerRequestFailed(System.Enum enumValue, object param)
    {
        var errorParams = (object[])param;
        var statusCode = (int)errorParams[0];
        var message = (string)errorParams[1];

        Debug.LogErrorFormat("Error {0}: {1}", statusCode, message);

        UIPopupSettings popupSettings = IsLoaded ? m_serverErrorPopup : m_serverErrorBootPopup;
        popupSettings = popupSettings.FormatContent(statusCode.ToString(), message);
        UIYesNoPopup.Show(popupSettings, Restart);
    }

    /// <summary>
    /// Sends the UI to the home screen first, so the popup appears over it.
    /// </summary>
    void OnDisconnectedFromMatch(System.Enum enumValue, object param)
    {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.HomeScreen);
        var popupSettings = m_matchDisconnectionPopup;
        UIYesNoPopup.Show(popupSettings);
    }

    /// <summary>
    /// Coroutine that drives the whole boot. Its stages are ordered so that save, FTUE and card
    /// data are ready before the backend login, and the login is ready before the store and ads
    /// initialise.
    /// </summary>
    IEnumerator BootSequence()
    {
        ZalnoviaSingleton<AnalyticsCollector>.Get.StartBootTracking();

        // Low priority for background loading while boot runs; it is set back to Normal just
        // before the minimum-duration wait.
        Application.backgroundLoadingPriority = ThreadPriority.Low;

        m_doesRequireCoppaCompliance = false;

        Platform_Initialise();
        if (m_backend != null)
        {
            m_backend.Initialise(m_doesRequireCoppaCompliance);
        }
        m_contentManager.Initialise();
        m_contentManager.SetupContent();

        ZalnoviaText.LocalizationSystem localizationFunction = Localise;

        ZalnoviaText.SetLocalisationSystem(localizationFunction, LocaliseKeyExists);

        // We initially set the region to the GB, and then apply the (possibly) new region from the server once received
        LocalisationUtils.SetRegion("GB");

        // Maps the device power index to quality levels 0 to 2. Index 0 gives 0, 2 gives 1, and 5
        // is clamped to 2.
        QualitySettings.SetQualityLevel(Mathf.Clamp(ZalnoviaCore.GetDevicePowerIndex() - 1, 0, 2));

        // Game initialised
        EventRouter.Global.RoutePersistentEvent(BootCodes.BOOT_GameInitialized);

        // Analytics init
        ZalnoviaAnalytics.StartSession();
        // Holds the analytics wait loop below until A/B data arrives or the timeout runs out.
        m_isWaitingOnAnalytics = true;

        // Notification display through analytics is skipped on TV devices.
        if (!ZalnoviaCore.IsDeviceTV())
        {
            ZalnoviaAnalytics.DisplayNotifications(ZalnoviaAnalytics.EAnalyticsProvider.k_eAll);
        }

        m_bootProgress.Reset();
        m_zalnoviaUI.SetActive(true);

        // The splash screen is requested first. The following WaitUntil makes sure every screen
        // has initialised, so it is the splash that appears.
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, m_splashScreen.Value);

        // Wait for all screens to initialise, so that the first one shows instead of determking by initialisation order
        yield return new WaitUntil(() => { return !GestureController.WaitingForScreens; });
        yield return new WaitForSeconds(m_splashScreenDuration);

        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, m_loadingScreen.Value);

        // Wait for all screens to initialise, so that the first one shows instead of determking by initialisation order
        yield return new WaitUntil(() => { return !GestureController.WaitingForScreens; });
       

        // The minimum boot duration is measured from here, after the loading screen is showing.
        var startupTime = Time.time;

        // Then load settings, progress, etc.
        var save = EllaRiaManager<Save>.Current;

        // First run of this save: stores default loadouts, builds the leaderboard from the first
        // division, records the install time, and clears the flag so this block runs once per
        // save.
        if (save.m_firstTimeSetup)
        {
            m_defaultLoadout.Save();
            m_localLeaderboard.CreateLeaderboard(m_divisionsData.dataArray[0]);
            save.m_installDate = DateTime.Now;

            save.m_firstTimeSetup = false;
        }
        else
        {
            // Load the leaderboard each time, to be safe
            m_localLeaderboard.LoadLeaderboard();
            m_localLeaderboard.UpdateScores();
        }

        // Outside the editor this polls every 0.1 s of real time and takes 0.1 off the timeout on
        // each pass. With the default 5 s, boot continues after about 50 passes if A/B data never
        // arrives.
        if (!Application.isEditor)
        {
            while (m_isWaitingOnAnalytics)
            {
                yield return new WaitForSecondsRealtime(0.1f);

                m_analyticsLoadTimeout -= 0.1f;
                if (m_analyticsLoadTimeout <= 0f)
                {
                    Debug.LogWarning("Analytics loading timeout expired, continue boot flow");
                    m_isWaitingOnAnalytics = false;
                }
            }
        }

        m_bootProgress.NextStep();

        // Load the player's loadout used to represent their car during their time trial
        m_playerTeamLoadout.Load();

        m_bootProgress.NextStep();

        // Init the FTUE early on so that we have all the information about the player from local save files before
        // anything else tries to use it.
        FTUE.Init();
        // Subscribes to cloud-prefs instance requests once the FTUE has loaded the local player
        // state.
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnRequestCloudPrefsInstance, GameEventCode.Game_CloudPrefsRequestInstance));

        m_bootProgress.NextStep();

        m_bootProgress.NextStep();

        // The card manager is initialised here, and only later are cards set up and default items
        // unlocked, with progress steps in between.
        m_cardManager.Initialise();

        m_bootProgress.NextStep();
        // Activates the notification manager that Awake found while it was inactive.
        m_notificationManager.gameObject.SetActive(true);

        m_bootProgress.NextStep();

        m_cardManager.SetupCards();
        m_cardManager.UnlockDefaultItems();
        m_bootProgress.NextStep();

        ZalnoviaSingleton<AnalyticsCollector>.Get.UserUpdateEvent();

        // These waits have no timeout. The loading screen stays until the device is online, the
        // backend is connected and logged in, the login manager is ready, and then the store and
        // ads each report ready.
        if (m_backend != null)
        {
            Debug.Log ("[Boot] Wait for Online...");
            yield return new WaitUntil(() => { return IsOnline; });

            // Starts the backend session only after connectivity. For RestBackend this calls
            // StartLogin on the GameLoginManager it found.
            m_backend.StartSession();

            Debug.Log("[Boot] Wait for Backend to be connected and logged in...");
            var zalnoviaBackend = ZalnoviaSingleton<ZalnoviaBackend>.Get;

            yield return new WaitUntil(() =>
            {
                return zalnoviaBackend.IsConnected && zalnoviaBackend.IsLoggedIn;
            });

            Debug.Log("[Boot] Wait for Login Manager and Content to be ready...");

            yield return new WaitUntil(() => {

                return m_loginManager.IsReady;
            });

            Debug.Log("[Boot] Wait for Store to be ready...");

            // The store is initialised only after login is ready, and ads only after the store.
            ZalnoviaSingleton<StoreManager>.Get.InitialiseStore();
            yield return new WaitUntil(() => { return ZalnoviaSingleton<StoreManager>.Get.IsReady; });

            Debug.Log("[Boot] Wait for Ads to be ready...");

            ZalnoviaSingleton<RewardedAdsManager>.Get.Init();
            yield return new WaitUntil(() => { return ZalnoviaSingleton<RewardedAdsManager>.Get.IsReady; });
        }

        m_bootProgress.NextStep();

        // -skiptutorial: skipped once the player is logged in, so that the backend records the skipped races too
        if (m_skipTutorial && FTUE.IsFTUEInProgress)
        {
            // Skipping here, after login, rather than when the argument is parsed lets the backend
            // record the skipped races.
            FTUE.Skip();
        }

        Application.backgroundLoadingPriority = ThreadPriority.Normal;
        
        // Elapsed scaled time since the loading screen appeared. Any shortfall against
        // m_minBootDuration is waited out.
        var numSeconds = Time.time - startupTime;
        if (numSeconds < m_minBootDuration)
        {
            yield return new WaitForSeconds(m_minBootDuration - numSeconds);
        }

        // Equivalent to not (FTUE in progress and first-time user). In that one case this
        // coroutine does not change screens.
        if (!FTUE.IsFTUEInProgress ||
            (FTUE.IsFTUEInProgress && !FTUE.IsFirstTimeUser))
        {
            ZalnoviaScreenManager.GoToScreen(m_postLoadScreen.Value);
        }
        yield return new WaitUntil(() => { return !GestureController.WaitingForScreens; });

        // After boot the frame rate is fixed at 30. When vsync is already on, it is set to every
        // second vertical blank.
        Application.targetFrameRate = 30;
        if (QualitySettings.vSyncCount != 0)
        {
            QualitySettings.vSyncCount = 2;
        }

        // Set before BOOT_GameStarted is routed, so handlers of that event see IsLoaded as true.
        IsLoaded = true;

        // Game started
        EventRouter.Global.RoutePersistentEvent(BootCodes.BOOT_GameStarted);

        ZalnoviaSingleton<AnalyticsCollector>.Get.FinishBootTracking();
    }

    void Update()
    {
        // Polls reachability every frame, including during boot, which is what lets the online
        // wait in BootSequence finish.
        CheckOnlineStatus();
    }

    private bool m_isOfflinePopupOpen;

    /// <summary>
    /// Edge-triggered through m_isOfflinePopupOpen, so each online or offline transition routes one
    /// event and opens or closes one popup instead of repeating every frame.
    /// </summary>
    private void CheckOnlineStatus()
    {
        IsOnline = Application.internetReachability != NetworkReachability.NotReachable;

        if (IsOnline && m_isOfflinePopupOpen)
        {

            EventRouter.Global.RouteEvent(MultiplayerEventCode.NetworkOnline);

            m_isOfflinePopupOpen = false;

            // Only do the close if we know we have a popup open - will be removed if we restore internet etc
            if (m_offlinePopup != null)
            {
                // Closes the popup by the generic YesNoPopup name rather than by a specific popup
                // instance.
                ZalnoviaScreenManager.ClosePopup(PopupNames.YesNoPopup);
            }

            // On reconnecting, a matchmaking session that is no longer connected is ended and the
            // UI returns home.
            SessionInfo sessionInfo = MatchMaking.GetSessionInfo();

            // Cancel in progress multiplayer games, if they drop out of the session
            if (sessionInfo != null && sessionInfo.GetState() != SessionInfo.SessionConnectionState.Connected)
            {
                MatchMaking.EndMatch();
                ZalnoviaScreenManager.GoToScreen(ScreenNames.HomeScreen);
            }
        }
        else if (!IsOnline && !m_isOfflinePopupOpen)
        {
            EventRouter.Global.RouteEvent(MultiplayerEventCode.NetworkOffline);

            m_isOfflinePopupOpen = true;

            if (m_offlinePopup != null)
            {
                UIYesNoPopup.Show(IsLoaded ? m_offlinePopup : m_offlineBootPopup);
            }
        }
    }

    private void OnUpgradeRequired()
    {
        // Confirming the upgrade popup calls GoToPlatformPage.
        UIYesNoPopup.Show(m_upgradeRequiredPopup, GoToPlatformPage);
    }

    public void GoToPlatformPage()
    {
        // Opens the store listing through a market URL built from Application.identifier.
        Application.OpenURL("market://details?id=" + Application.identifier);
    }

    // Zalnovia social events

    void OnAssociateSuccess(ZalnoviaSocial.ESocialProvider provider, IDictionary<string, object> response)
    {
        ParseResponseForUserAndServerTime(response);
        ZalnoviaSingleton<ZalnoviaAnalytics>.Get.SetCrashlyticUserDetails(ZalnoviaSingleton<ZalnoviaBackend>.Get.UserId, string.Empty, string.Empty);
    }

    void OnServerLoginSuccess(IDictionary<string, object> response)
    {
        ParseResponseForUserAndServerTime(response);
        ZalnoviaSingleton<ZalnoviaAnalytics>.Get.SetCrashlyticUserDetails(ZalnoviaSingleton<ZalnoviaBackend>.Get.UserId, string.Empty, string.Empty);
    }

    /// <summary>
    /// Each key is optional and is applied only when present. A serverTime entry records both the
    /// parsed time and the local real-time anchor that CalculateServerTime uses.
    /// </summary>
    void ParseResponseForUserAndServerTime(IDictionary<string, object> response)
    {
        if (response.ContainsKey("serverTime"))
        {
            m_serverDateTimeReceived = Time.realtimeSinceStartup;
            m_latestServerDateTime = TimeUtils.ParseJavaScriptISODateTimeString(response["serverTime"] as string);
        }

        if (response.ContainsKey("user"))
        {
            EllaRiaManager<Save>.Current.UpdateProfileFromServer(response["user"]);
        }

        if (response.ContainsKey("cardRecords"))
        {
            CardManager.UpdateCardRecordsFromServer(response["cardRecords"]);
        }

        if (response.ContainsKey("storeEntry"))
        {
            ZalnoviaSingleton<StoreManager>.Get.UpdateStoreItemFromServer(response["storeEntry"]);
        }
        if (response.ContainsKey("freeCrateClaimTime"))
        {
            ZalnoviaSingleton<CrateManager>.Get.UpdateFreeCrateTimeFromServer(response["freeCrateClaimTime"] as string);
        }
    }

    /// <summary>
    /// Destroys the singleton before loading scene 0, so the reloaded scene builds a fresh Game and
    /// reruns boot.
    /// </summary>
    private void Restart()
    {
        // Destroy Game singleton to make sure all objects are deleted
        ZalnoviaSingleton<Game>.Destroy();
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Returns false without calling either callback when not logged in. True means only that the
    /// request went to the backend, not that it succeeded.
    /// </summary>
    public static bool NetworkRequest(string endPoint, IDictionary<string, object> payload, Action<IDictionary<string, object>> successAction = null, Action<int, string> failureAction = null, bool isQuietRequest = false, int maxRetries = 10)
    {
        if (!ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn)
        {
            Debug.LogError("Game:NetworkRequest - User is not currently logged in!");
            return false;
        }
        else
        {
            // Quiet requests route no started, succeeded or failed events, so
            // OnServerRequestFailed shows no error popup for them.
            if (!isQuietRequest)
            {
                EventRouter.Global.RouteEvent(GameEventCode.Network_RequestStarted, endPoint);
            }

            // Strips one leading slash, so "/api/x" becomes "api/x".
            if (endPoint[0] == '/')
            {
                endPoint = endPoint.Substring(1);
            }

            ZalnoviaSingleton<ZalnoviaBackend>.Get.Execute(endPoint, ContentManager.GlobalHash, payload,
                response =>
                {
                    // The response is parsed before successAction runs, so the caller already sees
                    // updated server time, profile, cards, store and crate state.
                    ZalnoviaSingleton<Game>.Get.ParseResponseForUserAndServerTime(response);
                    if (successAction != null)
                    {
                        successAction(response);
                    }
                    if (!isQuietRequest)
                    {
                        EventRouter.Global.RouteEvent(GameEventCode.Network_RequestSucceeded);
                    }
                },
                (statusCode, message) =>
                {
                    if (failureAction != null)
                    {
                        failureAction(statusCode, message);
                    }
                    if (!isQuietRequest)
                    {
                        EventRouter.Global.RouteEvent(GameEventCode.Network_RequestFailed, new object[] { statusCode, message });
                    }
                },
                maxRetries);

            return true;
        }
    }

    /// <summary>
    /// Extrapolates from the last server timestamp. If server time T was received at real time 100
    /// s and it is now 160 s, the result is T + 60 s. Before any server time has arrived it returns
    /// device UTC.
    /// </summary>
    DateTime CalculateServerTime()
    {
        if (m_serverDateTimeReceived > -1)
        {
            return m_latestServerDateTime + TimeSpan.FromSeconds(Time.realtimeSinceStartup - m_serverDateTimeReceived);
        }
        else
        {
            return DateTime.UtcNow;
        }
    }

    /// <summary>
    /// On resume, once the login manager has synced, sends at most one quiet time-sync request per
    /// 30 s. The timestamp is updated before sending, so failed attempts are throttled too.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            if (m_loginManager != null && m_loginManager.HasSynced)
            {
                if (m_lastTimeServerTriedSync.AddSeconds(30.0) < DateTime.UtcNow)
                {
                    m_lastTimeServerTriedSync = DateTime.UtcNow;

                    var endpoint = "api/user/timesync";

                    // The payload is null. Any serverTime in the reply updates the clock through
                    // NetworkRequest's response parsing.
                    NetworkRequest(endpoint,
                                   null,
                                   null,
                                   (error, errorResponse) =>
                                   {
                                       Debug.LogError("Error syncing time from server " + error + ": " + errorResponse);
                                   },
                                   true);

                }
            }
        }
    }

    void OnRequestCloudPrefsInstance()
    {
    }

    void OnFacebookLoginCancelled()
    {
    }

    void Create_ZalnoviaCore()
    {
        ZalnoviaSingleton<ZalnoviaCore>.Create();
    }

    void Create_ZalnoviaPlayerPrefs()
    {
        ZalnoviaSingleton<ZalnoviaPlayerPrefs>.Create();
    }

    void Create_ZalnoviaNotifications()
    {
        ZalnoviaSingleton<ZalnoviaNotifications>.Create();
    }

    void Create_ZalnoviaStore()
    {
        ZalnoviaSingleton<ZalnoviaStore>.Create();
        ZalnoviaSingleton<ZalnoviaBackend>.Create();
    }

    /// <summary>
    /// On TV devices ads are not created, and LazyCreate is turned off for the ads singleton.
    /// </summary>
    void Create_ZalnoviaAds()
    {
        if (!ZalnoviaCore.IsDeviceTV())
        {
            ZalnoviaSingleton<ZalnoviaAds>.Create();
        }
        else
        {
            // Disable Ads
            ZalnoviaSingleton<ZalnoviaAds>.LazyCreate = false;
        }
    }

    void Create_ZalnoviaAnalytics()
    {
        ZalnoviaSingleton<ZalnoviaAnalytics>.Create();
        // Attribution starts only when COPPA compliance is not required.
        if (!m_doesRequireCoppaCompliance)
        {
            ZalnoviaSingleton<ZalnoviaAnalytics>.Get.InitAttribution();
        }
    }

    void Create_ZalnoviaSupport()
    {
    }

    void Create_ZalnoviaSocial()
    {
    }

    void Create_ZalnoviaAppium()
    {
    }

    /// <summary>
    /// Creates the save manager if needed, then loads the local save. If the save is missing or
    /// fails to load, it is reset to a fresh one.
    /// </summary>
    void Create_SaveSystem()
    {
        if (!EllaRiaManager<Save>.HasInstance)
        {
            EllaRiaManager<Save>.Create<SaveManager>();
        }

        // Load/Save local
        if (!EllaRiaManager<Save>.HasSave(k_saveName) || !EllaRiaManager<Save>.LoadlLocal(k_saveName))
        {
            EllaRiaManager<Save>.ResetLocal(k_saveName);
        }
    }

    void Create_ZalnoviaPromo()
    {
    }

    /// <summary>
    /// Runs after Create_SaveSystem in Platform_Initialise, so -reset and -skiptutorial operate on
    /// an already loaded save.
    /// </summary>
    void ProcessCommandLineArgs()
    {
        string[] args = ZalnoviaCore.GetCommandLineArgs();

        // handle command line params for appium testing here
        ZalnoviaCore.Log("[Game_Platform] - " + (args != null ? args.Length : 0) + " args passed in.");

        if (args == null)
        {
            return;
        }

        for (int i = 0; i < args.Length; i++)
        {
            string argument = args[i];

            ZalnoviaCore.Log("[Game_Platform] - arg = " + argument);

            if (argument == "-reset")
            {
                // reset everything

                EllaRiaManager<Save>.ResetLocal(k_saveName);

                ZalnoviaPlayerPrefs.DeleteAll(true);
                PlayerPrefs.DeleteAll();
            }

            if (argument == "-skiptutorial")
            {
                // The flag is set only when a save exists; it takes effect later in BootSequence.
                var save = EllaRiaManager<Save>.Current;
                if (save != null)
                {
                    m_skipTutorial = true;
                    ZalnoviaCore.Log("[Game_Platform] - Tutorial skipped.");
                }
            }

            if (argument == "-language")
            {
                // move to next argument (the actual language)

                i++;

                string language = args[i];

                Language.SwitchLanguage(language);

                ZalnoviaCore.Log("[Game_Platform] - Language set to '" + language + "'.");
            }

            // Only logs; nothing is unlocked.
            if (argument == "-unlockAll")
            {
                ZalnoviaCore.Log("[Game_Platform] - Unlocked all items.");
            }
        }
    }

    /// <summary>
    /// Creates the core and prefs singletons first, then notifications, store and backend, ads,
    /// analytics and save. Command-line handling and the BOOT_PlatformInitialized event come last,
    /// so subscribers see every platform singleton created.
    /// </summary>
    public void Platform_Initialise()
    {
        Create_ZalnoviaCore();
        Create_ZalnoviaPlayerPrefs();
        Create_ZalnoviaNotifications();
        Create_ZalnoviaStore();
        Create_ZalnoviaAds();
        Create_ZalnoviaAnalytics();
        Create_SaveSystem();
        ProcessCommandLineArgs();

        // Platform zalnovia initialised
        EventRouter.Global.RoutePersistentEvent(BootCodes.BOOT_PlatformInitialized);
    }

    public void AddXPromoEvent(string eventName)
    {
    }

    public void RemoveXPromoEvent(string eventName)
    {
    }

    public bool HasXPromoEvent(string eventName)
    {
        return false;
    }

    /// <summary>
    /// The cohort comes from the PlayerCohort attribute, defaulting to 0, and a locally stored
    /// UIABTestGroup overrides it. Clearing m_isWaitingOnAnalytics lets BootSequence continue.
    /// </summary>
    public void ApplyLatestABTestData()
    {
        ZalnoviaCore.Log("Game: applying latest AB test data");
        var group = ZalnoviaAnalytics.GetABTestAttributeInt("PlayerCohort", 0, ZalnoviaAnalytics.EAnalyticsProvider.k_eFuse);
        ZalnoviaScreenManager.ABTestingGroup = (ScreenResource.ABGroup)group;

        if (PlayerPrefs.HasKey("UIABTestGroup"))
        {
            ZalnoviaScreenManager.ABTestingGroup = (ScreenResource.ABGroup)PlayerPrefs.GetInt("UIABTestGroup", 1);
        }

        m_isWaitingOnAnalytics = false;

        m_bonusEnabled = ZalnoviaAnalytics.GetABTestAttributeBool("StoreEnabled", true, ZalnoviaAnalytics.EAnalyticsProvider.k_eNone);
        // The bonus stays enabled only if the A/B attribute, which defaults to true, and the local
        // StoreEnabled preference, which defaults to 1, both allow it.
        m_bonusEnabled = m_bonusEnabled && ZalnoviaPlayerPrefs.GetInt("StoreEnabled", 1, true) == 1;
    }
    /// <summary>
    /// Looks up the localised template by the key's enum name and fills its placeholders with args
    /// through string.Format.
    /// </summary>
    public static string Localise(LocalisationKeys key, params object[] args)
    {
        return string.Format(ZalnoviaCore.Localise(key.ToString()), args);
    }
    public static string Localise(LocalisationKeys key)
    {
        string loc = ZalnoviaCore.Localise(key.ToString());
        return loc;
    }
    public static string Localise(string key)
    {
        string loc = ZalnoviaCore.Localise(key);
        return loc;
    }
    public static bool LocaliseKeyExists(string key)
    {
        return ZalnoviaCore.LocaliseKeyExists(key);
    }

    private Commentary m_commentary;


    /// <summary>
    /// Small template for backends. Initialise stores the COPPA flag and calls the create hook, and
    /// StartSession calls the start hook; subclasses override only the hooks.
    /// </summary>
    [Serializable]
    abstract class Backend
    {
        protected bool m_doesRequireCoppaCompliance = false;

        protected Backend()
        {
        }

        protected virtual void Create_ZalnoviaBackend()
        {
        }

        protected virtual void Start_ZalnoviaBackend()
        {
        }

        public void Initialise(bool doesRequireCoppaCompliance)
        {
            m_doesRequireCoppaCompliance = doesRequireCoppaCompliance;
            Create_ZalnoviaBackend();
        }

        public void StartSession()
        {
            Start_ZalnoviaBackend();
        }
    }

    [Serializable]
    sealed class GameSparksBackend : Backend
    {
    }

    /// <summary>
    /// During Initialise it finds the scene's GameLoginManager and starts its login in
    /// StartSession. If none was found, StartSession does nothing.
    /// </summary>
    [Serializable]
    sealed class RestBackend : Backend
    {
        private LoginManager m_loginManager;

        public RestBackend()
        {
        }

        protected override void Create_ZalnoviaBackend()
        {
            m_loginManager = UnityEngine.Object.FindObjectOfType<GameLoginManager>();
        }

        protected override void Start_ZalnoviaBackend()
        {
            if (m_loginManager != null)
            {
                m_loginManager.StartLogin();
            }
        }
    }

    enum LoginMethod
    {
        None,
        DeviceID,
        Facebook,
        GameCenter,
        Google,
        Credentials,
    }
    public enum InboxMessageType
    {
        CrossPromo,
        Helpshift,
    }

    /// <summary>
    /// The values are distinct powers of two, so states can be combined and tested bitwise.
    /// </summary>
    [System.Flags]
    public enum GameState
    {
        None = 0x00,
        Prototype = 0x01,
        Alpha = 0x02,
        Beta = 0x04,
        Soft = 0x08,
        Global = 0x10,
        PL1 = 0x20,
        PL2 = 0x40,
    }

    /// <summary>
    /// Start maps these to 30 or 60 frames per second.
    /// </summary>
    public enum TargetFrameRate
    {
        ThirtyFramesPerSecond = 0,
        SixtyFramesPerSecond = 1,
    }

    /// <summary>
    /// Seconds the analytics wait in BootSequence may take. Each 0.1 s poll subtracts 0.1 and
    /// nothing resets it.
    /// </summary>
    private float m_analyticsLoadTimeout = 5.0f;

    
}
