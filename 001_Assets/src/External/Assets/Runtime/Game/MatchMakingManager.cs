/*
 * Sets up races either against a locally simulated server or through a remote matchmaking service,
 * then keeps them running until they end. FindMatch stores a fresh MatchRequest in m_matchRequest
 * and either builds a fake server race or posts to the matchmaking endpoint; a successful result
 * reaches handleMatchResponse, which attaches a MatchmakingAwaiter to a networking client and
 * starts the waitForMatchMake coroutine. Once the awaiter leaves its Waiting state,
 * onReceivedRaceReady resolves the track, creates Game.Race and reports through the stored
 * callback. Update ticks the race and watches the session, and EndMatch tears down the race,
 * networking and request; the CreateXMatch methods skip matchmaking and start a local race at
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using Zalnovia.Core.UDP;
using UnityEngine;

using QuaroLia;
using QuaroLia.Messages;


/// <summary>
/// Manages the matchmaking system, including using the matchmaking data to
/// spawn races locally or on the server, connecting to servers, disconnecting
/// etc
/// </summary>
public class MatchMakingManager : MonoBehaviour
{
    // matchmake api call
    const string kMatchmakingEndPoint = "api/game/matchmake";
    /// <summary>
    /// Queried by GetWinnings with no post data.
    /// </summary>
    const string kMatchWinningsEndPoint = "api/game/raceroundup";

    /// <summary>
    /// A packet-loss fraction at or above 0.5, or an average round trip at or above 1 second, marks
    /// the connection as poor in monitorConnectionQuality.
    /// </summary>
    private const float kPoorConnectionMinPacketLoss = 0.5f;
    private const float kPoorConnectionMinLatency = 1f;

    /// <summary>
    /// NON SERIALIZED memebers
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public bool LocalMatch = true;

    [SerializeField]
    string m_devHost;
    [SerializeField]
    string m_testHost;
    [SerializeField]
    string m_prodHost;
    /// <summary>
    /// Combined with the resolved address to form the UDP endpoint of the remote session.
    /// </summary>
    [SerializeField]
    int m_port = 10500;
    /// <summary>
    /// Resolved in OnPlatformInitialized; if resolution fails it keeps the raw host name, which
    /// makeMatchRequest detects with IPAddress.TryParse and resolves again.
    /// </summary>
    string m_remoteAddress;

    /// <summary>
    /// Holds the router subscription made in Awake.
    /// </summary>
    List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

    /// <summary>
    /// State of the current matchmaking attempt; null when none is running, and handleMatchResponse
    /// relies on that to drop responses that arrive after EndMatch.
    /// </summary>
    MatchRequest m_matchRequest;
    /// <summary>
    /// Last RaceReady taken from the awaiter; EndMatch does not clear it.
    /// </summary>
    RaceReady m_raceReadyMessage;

    /// <summary>
    /// Starts true and is changed only by monitorConnectionQuality, which raises
    /// ConnectionQualityChange on each flip.
    /// </summary>
    public bool IsGoodConnection { get; private set; } = true;
    public RaceReady RaceReadyMessage
    {
        get { return m_raceReadyMessage; }
    }

    // Misc objects
    class MatchRequest
    {
        public Dictionary<string, object> Request;
        public Dictionary<string, object> Response;
        /// <summary>
        /// Stored by handleMatchResponse and invoked by onReceivedRaceReady, with true once
        /// Game.Race is connected or false when the track cannot be found.
        /// </summary>
        public Action<bool> OnComplete;
        public string address;
        public bool useLocal;
        /// <summary>
        /// Chosen by makeFakeMatchRequest in local mode, then overwritten from the RaceReady track
        /// id in onReceivedRaceReady.
        /// </summary>
        public F1TrackData TrackData;
        /// <summary>
        /// A ClientToLocalServerNetworking in local mode or a ClientToServerNetworking in server
        /// mode; EndMatch stops it.
        /// </summary>
        public INetworkingClient m_networkingClient;
        public MatchmakingAwaiter m_matchmakingAwaiter;
    }

    private void Awake()
    {
        // Address resolution waits for the platform boot event rather than running in Awake.
        m_subscriptions.Add(EventRouter.Global.Subscribe(OnPlatformInitialized, BootCodes.BOOT_PlatformInitialized));
    }

    private void OnPlatformInitialized()
    {
        m_remoteAddress = m_prodHost;
        try
        {
            // Takes the first resolved address; on failure only a warning is logged and
            // m_remoteAddress stays as the host name.
            m_remoteAddress = Dns.GetHostAddresses(m_remoteAddress)[0].ToString();
        }
        catch (Exception e)
        {
            Debug.LogWarning(e);
        }
    }

    public void CreateFTUEMatch(LocalRaceConfig raceConfig)
    {
        // Lap count comes from the FTUE practice setting; the flag is set on the fake race after
        // createLocalMatch has already started it.
        createLocalMatch(raceConfig, Game.FTUE.FTUEPracticeRaceLaps);
        FakeServer.Race.IsFtue = true;
    }

    public void CreateEasyMatch(LocalRaceConfig raceConfig)
    {
        createLocalMatch(raceConfig);
        FakeServer.Race.IsEasyRace = true;
    }

    /// <summary>
    /// Creates a race using a localy generated RaceReady message from the
    /// FakeServer, marks the races as active and starts the race
    /// </summary>
    public void CreateTrackTestingMatch(TrackLayout layout, GameRules rules, Weather weather, CarStats[] stats, F1TrackData trackData, bool hasRival)
    {
        RaceReady raceReady = Game.FakeServer.CreateRace(rules, trackData, layout, weather, stats, hasRival);

        ZalnoviaSingleton<Game>.Get.RivalProfile.SetUser(raceReady.OpponentName, raceReady.OpponentSocialID);

        // Game.Race must exist before setupFakeNetworking, which adds it as the local server's
        // client, and both are wired before StartRace.
        Game.Race = new ClientRace(rules, raceReady, trackData);
        setupFakeNetworking();

        Game.FakeServer.StartRace();
    }

    void createLocalMatch(LocalRaceConfig raceConfig, int? numberOfLaps = null)
    {
        List<CarStats> racing_cars = new List<CarStats>();
        // Index 0 gets the player modifiers, index 1 the rival modifiers only when HasRival, and
        // every other index the AI modifiers; with four loadouts and no rival, indices 1 to 3 all
        // use the AI values.
        for (int loadout_index = 0; loadout_index < raceConfig.m_loadouts.Length; loadout_index++)
        {
            TeamLoadout loadout = raceConfig.m_loadouts[loadout_index];
            CarStats cardStats = Game.CardManager.GetLoadout(loadout.Data);
            float driverStatsModifier = 1.0f;
            float componentStatsModifier = 1.0f;

            if (loadout_index == 0)
            {
                driverStatsModifier = raceConfig.m_playerDriverStatsModifier;
                componentStatsModifier = raceConfig.m_playerComponentsStatsModifier;
            }
            else if (loadout_index == 1 && raceConfig.HasRival)
            {
                driverStatsModifier = raceConfig.m_rivalDriverStatsModifier;
                componentStatsModifier = raceConfig.m_rivalComponentsStatsModifier;
            }
            else
            {
                driverStatsModifier = raceConfig.m_aiDriverStatsModifier;
                componentStatsModifier = raceConfig.m_aiComponentsStatsModifier;
            }

            // The 1.0 defaults are overwritten in every branch, so each car gets exactly one pair
            // of modifiers.
            cardStats.ApplyDriversModifier(driverStatsModifier);
            cardStats.ApplyComponentsModifier(componentStatsModifier);
            racing_cars.Add(cardStats);
        }

        GameRules rules = raceConfig.CustomRules.Data;
        F1TrackData trackData = raceConfig.GetRandomTrack();
        RaceReady raceReady = Game.FakeServer.CreateRace(rules, trackData, null, trackData.Weather, racing_cars.ToArray(), raceConfig.HasRival);

        if (numberOfLaps != null)
        {
            // LapCount is a byte, so the override is expected to lie in 0 to 255.
            raceReady.LapCount = (byte)numberOfLaps;
        }

        ZalnoviaSingleton<Game>.Get.RivalProfile.SetUser(raceReady.OpponentName, raceReady.OpponentSocialID);

        Game.Race = new ClientRace(rules, raceReady, trackData);
        setupFakeNetworking();

        // Copies the possibly overridden lap count onto the fake server race so client and server
        // agree.
        FakeServer.Race.LapCount = raceReady.LapCount;
        Game.FakeServer.StartRace();
    }

    /// <summary>
    /// Builds a fake server race and hands a synthetic response to handleMatchResponse, which
    /// ignores the payload in local mode.
    /// </summary>
    void makeFakeMatchRequest( Action<bool> OnComplete )
    {
        // make a fake race setup instead
        var response = new Dictionary<string,object>();
        var series      = Game.SeriesList.CurrentSeries;
        if ( series == null )
        {
            Debug.LogWarning("Trying to create a fake server without a series - using first series instead");
            series = Game.SeriesList.m_series[ 1 ];
        }

        // The preset PlayTrack is used only for local requests; otherwise a random track of the
        // series is picked, and Random.Range with ints excludes the upper bound so the index stays
        // in range.
        if ( FakeServer.PlayTrack != null && m_matchRequest.useLocal )
            m_matchRequest.TrackData = FakeServer.PlayTrack;
        else
            m_matchRequest.TrackData = series.m_trackDatas[ UnityEngine.Random.Range( 0, series.m_trackDatas.Length ) ];

        TrackLayout layout = null;

        Weather weather = m_matchRequest.TrackData.Weather;

        TeamLoadoutData[] loadouts = series.GetLoadoutData();

        List<CarStats> racing_cars = new List<CarStats>();
        Debug.Log("Using Loadouts: " + FakeServer.ForceLoadout);
        // add the rest of the opponents
        foreach ( var team in loadouts )
        {
            // Return the loadout stats based on the chosen loadout type
            switch (FakeServer.ForceLoadout)
            {
            // ForceLoadout decides whether each team gets its card loadout or fixed minimum or
            // maximum stats; any other value throws, which FindMatch catches and reports as
            // failure.
            case FakeServer.LoadoutOverride.Normal:
                racing_cars.Add(Game.CardManager.GetLoadout(team));
                break;
            case FakeServer.LoadoutOverride.Min:
                racing_cars.Add(CarStats.MinLoadout());
                break;
            case FakeServer.LoadoutOverride.Max:
                racing_cars.Add(CarStats.MaxLoadout());
                break;
            default:
                throw new ArgumentOutOfRangeException();
            }
        }

        // The race is created here but started later by handleMatchResponse, after the awaiter is
        // attached as its client.
        Game.FakeServer.CreateRace(F1GameRules.Rules, m_matchRequest.TrackData, layout, weather, racing_cars.ToArray(), true);

        response[ "instanceId" ] = "0";

        handleMatchResponse( response, OnComplete );
    }

    void setupFakeNetworking()
    {
        // Connects Game.Race straight to the fake server race, with no awaiter step as in the
        // matchmaking path.
        var networking = new ClientToLocalServerNetworking(FakeServer.Race);
        networking.AddClient(Game.Race);

        FakeServer.Race.ReplaceNetworking(networking);
        Game.Race.Connect(networking);
    }

    /// <summary>
    /// Starts make the matchmake request
    /// </summary>
    /// <param name="OnComplete"></param>
    public void FindMatch( Action<bool> OnComplete )
    {
        m_matchRequest = new MatchRequest();
        m_matchRequest.useLocal = LocalMatch;
        Debug.Log( LocalMatch ? "Local Match" : "Server Match" );

        // Clears any earlier fake server race before a new request starts.
        Game.FakeServer.DestroyRace();

        // Only exceptions thrown synchronously, such as DNS failure or a bad ForceLoadout, become
        // OnComplete(false) here; request errors arrive through the error callback.
        try
        {
            if ( m_matchRequest.useLocal )
            {
                makeFakeMatchRequest( OnComplete );
            }
            else
            {
                makeMatchRequest( OnComplete );
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            OnComplete.Invoke(false);
        }
    }

    void makeMatchRequest( Action<bool> OnComplete )
    {
        IPAddress parsedAddress;
        // A DNS failure in this re-resolution throws into FindMatch's catch.
        if (!IPAddress.TryParse(m_remoteAddress, out parsedAddress))
            m_remoteAddress = Dns.GetHostAddresses(m_prodHost)[0].ToString();

        var postData = new Dictionary<string,object>();
        postData.Add("seriesIndex", Game.SeriesList.CurrentSeriesIndex);
        postData.Add("name", Game.PlayerName);

        TeamLoadout loadout = Game.SeriesList.GetPlayerLoadout();
        Dictionary<string,object> loadoutData = loadout.ToGUIDDictionary();
        postData.Add("loadout", loadoutData);

        // Success forwards the response to handleMatchResponse; an error logs its code and reports
        // false.
        Game.NetworkRequest(kMatchmakingEndPoint, postData, (IDictionary<string, object> response) => handleMatchResponse(response, OnComplete),
            (int errorcode, string message) =>
            {
                Debug.LogErrorFormat("Matchmaking Error {0}: {1}", errorcode, message);
                OnComplete.Invoke(false);
            });
    }


    public SessionInfo GetSessionInfo()
    {
        // Null when no request exists or its networking client has not been created yet.
        return m_matchRequest != null ? m_matchRequest.m_networkingClient?.GetSessionInfo() : null;
    }

    /// <summary>
    /// Polls the awaiter once per frame; it is started by name so CancelMatchmake and
    /// HandleDisconnection can stop it with StopCoroutine by the same name.
    /// </summary>
    IEnumerator waitForMatchMake()
    {
        m_matchRequest.m_networkingClient.Start();

        while (m_matchRequest.m_matchmakingAwaiter.m_state == MatchmakingAwaiter.MatchmakingState.Waiting)
        {
            m_matchRequest.m_matchmakingAwaiter.Update();
            yield return null;
        }

        // Reached for any state other than Waiting.
        onReceivedRaceReady(m_matchRequest.m_matchmakingAwaiter);
    }

    public void CancelMatchmake()
    {
        Debug.Log("Cancelled matchmaking");
        // OnComplete is not invoked on cancellation.
        StopCoroutine("waitForMatchMake");
        EndMatch();
    }

    public void HandleDisconnection()
    {
        Debug.LogError("Disconnected from Match");
        StopCoroutine("waitForMatchMake");
        EndMatch();

        // Raised after EndMatch, so listeners see the race already torn down.
        EventRouter.Global.RouteEvent(MultiplayerEventCode.DisconnectedFromMatch);

        // Requests the round-up from the server; the callback only logs.
        GetWinnings((CrateRecord[] crate) =>
        {
            Debug.Log("Updated stats based on loss");
        });
    }

    void handleMatchResponse(IDictionary<string, object> payload, Action<bool> onComplete)
    {
        // Late responses after a cancel or EndMatch are dropped here.
        if (m_matchRequest == null)
        {
            Debug.Log("Ignoring matchmaking response, the matchmaking request has already been destroyed.");
            return;
        }

        m_matchRequest.m_matchmakingAwaiter = new MatchmakingAwaiter();
        m_matchRequest.OnComplete = onComplete;

        if (m_matchRequest.useLocal)
        {
            ZalnoviaSingleton<AnalyticsCollector>.Get.MatchmakingFoundOpponent();

            // The awaiter, not the race, is the first client, so the RaceReady from the fake race
            // started on the next lines is caught by the awaiter.
            var networking = new ClientToLocalServerNetworking(FakeServer.Race);
            networking.AddClient(m_matchRequest.m_matchmakingAwaiter);

            FakeServer.Race.ReplaceNetworking(networking);
            Game.FakeServer.StartRace();

            m_matchRequest.m_networkingClient = networking;

            m_matchRequest.m_matchmakingAwaiter.SetNetworkingClient(m_matchRequest.m_networkingClient);
        }
        else
        {
            object userObj                      = payload["user"];
            string matchmakingKey               = (string)payload["key"];
            // Numeric fields arrive as long and are narrowed to the session types.
            ushort playerId                     = (ushort)(long)payload["playerId"];
            byte sessionId                      = (byte)(long)payload["sessionId"];
            string serverId                     = (string)payload["serviceId"];

            // A missing key is only logged; the session is still built with it.
            if (String.IsNullOrEmpty(matchmakingKey))
            {
                Debug.LogError("No key received in matchmaking response");
            }
            else
            {
                Debug.Log("Got multiplayer key");
            }

            SessionInfo info = new SessionInfo(ProtocolIds.PID_USER_PACKET_ENUM, 1, sessionId, playerId, true);
            info.updateRequestPerSecond = 5;
            info.SetSecret(matchmakingKey);
            // IPAddress.Parse relies on makeMatchRequest having left a parseable address in
            // m_remoteAddress.
            info.remoteAddress = new IPEndPoint(IPAddress.Parse(m_remoteAddress), m_port);
            // serverId is set on SessionInfo itself, not on this instance.
            SessionInfo.serverId = serverId.ToCharArray();

            m_matchRequest.m_networkingClient = new ClientToServerNetworking( m_matchRequest.m_matchmakingAwaiter, info );
            m_matchRequest.m_matchmakingAwaiter.SetNetworkingClient(m_matchRequest.m_networkingClient);
        }

        StartCoroutine("waitForMatchMake");
    }

    void onReceivedRaceReady(MatchmakingAwaiter awaiter)
    {
        m_raceReadyMessage = awaiter.GetRaceReady();

        // The same string is tried first as a GUID, then as a track name.
        m_matchRequest.TrackData = Game.SeriesList.GetTrackByGUID(m_raceReadyMessage.TrackGUID);
        if (m_matchRequest.TrackData == null)
        {
            // If we can't get the track data through the GUID, get it through the name instead
            Debug.LogFormat("Server requested race with GUID: {0}, there is no matching racedata on the client so looking up race by name", m_raceReadyMessage.TrackGUID);
            m_matchRequest.TrackData = Game.SeriesList.GetTrackByName(m_raceReadyMessage.TrackGUID);
            if (m_matchRequest.TrackData == null)
            {
                Debug.LogErrorFormat("Couldn't find track prefab with the GUID or name: {0}", m_raceReadyMessage.TrackGUID);
                // The callback is captured first because EndMatch sets m_matchRequest to null.
                Action<bool> onComplete = m_matchRequest.OnComplete;
                EndMatch();
                onComplete(false);
                return;
            }
        }

        // Both branches make Game.Race the networking client and detach the awaiter; local mode
        // sets the client before connecting, server mode connects first.
        if (m_matchRequest.useLocal)
        {
            ZalnoviaSingleton<Game>.Get.RivalProfile.SetUser(m_raceReadyMessage.OpponentName, m_raceReadyMessage.OpponentSocialID);

            Game.Race = new ClientRace(F1GameRules.Rules, m_raceReadyMessage, m_matchRequest.TrackData);
            m_matchRequest.m_networkingClient.SetClient(Game.Race);
            Game.Race.Connect(m_matchRequest.m_networkingClient);

            m_matchRequest.m_matchmakingAwaiter.SetNetworkingClient(null);

            m_matchRequest.OnComplete(true);
        }
        else
        {
            ZalnoviaSingleton<Game>.Get.RivalProfile.SetUser(m_raceReadyMessage.OpponentName, m_raceReadyMessage.OpponentSocialID);

            Game.Race = new ClientRace(F1GameRules.Rules, m_raceReadyMessage, m_matchRequest.TrackData);
            Game.Race.Connect(m_matchRequest.m_networkingClient);

            m_matchRequest.m_networkingClient.SetClient(Game.Race);
            m_matchRequest.m_matchmakingAwaiter.SetNetworkingClient(null);

            // fire async & let it do its thing
            m_matchRequest.OnComplete(true);
        }
    }

    public void Update()
    {
        // Game.Race is null outside a match, as EndMatch clears it.
        if (Game.Race != null)
        {
            Game.Race.Update();
        }

        var connection = GetSessionInfo();
        if (connection != null)
        {
            if (connection.GetState() == SessionInfo.SessionConnectionState.Disconnected)
            {
                // if we were connected to a UDP server and now we're not detect it and manually end the match so 
                // all the data gets cleared up
                if (connection.timeLastReceived > 0 && Game.RaceMode != RaceMode.None && Game.RaceMode != RaceMode.Finished)
                {
                    // connection died
                    HandleDisconnection();
                }
            }
            else
            {
                monitorConnectionQuality(connection);
            }
        }
    }

    private void monitorConnectionQuality(SessionInfo sessionInfo)
    {
        // Quality is judged only when debug stats are present.
        NetworkStats debugStats = sessionInfo.debugStats;
        if (debugStats != null)
        {
            // Example: 20 lost of sequence 100 gives 0.2 loss and an RTT of 250 gives 0.25 s, a
            // good connection; 60 lost of 100 gives 0.6, a poor one.
            float averagePacketLoss = sessionInfo.remoteSequenceNumber > 0 ? debugStats.totalPacketsLost / (float)sessionInfo.remoteSequenceNumber : 0;
            float averageLatency = debugStats.runningExponentialRTT / 1000f;

            bool isGoodConnection = averagePacketLoss < kPoorConnectionMinPacketLoss
                                    && averageLatency < kPoorConnectionMinLatency;

            // The event fires only when the quality changes, not every frame.
            if (isGoodConnection != IsGoodConnection)
            {
                IsGoodConnection = isGoodConnection;
                EventRouter.Global.RouteEvent(MultiplayerEventCode.ConnectionQualityChange, IsGoodConnection);
            }
        }
    }

    public void GetWinnings(Action<CrateRecord[]> callback)
    {
        Game.NetworkRequest(kMatchWinningsEndPoint, null,
            (IDictionary<string, object> response) =>
        {
            // ResponseHelper wraps the response so the boosts dictionary can be read from it.
            var win = new ResponseHelper(response);

            // get the new crates before the records are updated
            CrateRecord[] newCrates = ZalnoviaSingleton<CrateManager>.Get.GetDiffCratesFromResponse(response);

            // set the create record to be the response
            ZalnoviaSingleton<CrateManager>.Get.SetRecordsFromServer(response);

            // ftue - verify crate and ask for name if diamond
            if (FakeServer.Race != null && FakeServer.Race.IsFtue)
            {
                Game.FTUE.VerifyPlayerProfileBeforeOpeningCrate();
            }

            // Owned boosts are refreshed from the boosts section of the round-up.
            var boosts = win.GetDictionary("boosts");
            var boostsResponse = new ResponseHelper(boosts);
            if (boostsResponse != null)
                Game.CardManager.UpdateOwnedBoosts(boostsResponse, "boosts");

            // call the callback and pass over the new crate information
            callback(newCrates);
        },
            (int errorcode, string message) =>
        {
            // On error the callback is never called.
            Debug.LogError("Error (" + errorcode + ") getting match winnings: " + message);
        });
    }

    public void EndMatch()
    {
        // Null checks let EndMatch run when no fake race, client race or request exists.
        if (FakeServer.Race != null)
        {
            FakeServer.Race.Abort();
        }

        if (Game.Race?.Track != null)
        {
            Game.Race.Track.DestroyCars();
        }

        Game.Race?.Dispose();
        Game.Race?.TrackData.UnloadRace();
        Game.Race?.TrackData.UnloadQualifying();
        // Cleared after unloading so Update stops ticking the race.
        Game.Race = null;

        // Stopping the client and dropping the request makes GetSessionInfo return null, which
        // ends connection monitoring.
        m_matchRequest?.m_networkingClient?.Stop();
        m_matchRequest = null;
        Game.SeriesList.SetAsRaceWeekend(false);
    }
}
