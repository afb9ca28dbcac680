using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Text;
using UnityEngine;
using ExtensionMethods;
using System.Security.Cryptography;

/// <summary>
/// Init must be called with an owner before anything is sent, because the queue is only drained by
/// the coroutine that Init starts on that owner.
/// </summary>
public class ZalnoviaBackend_RESTAPI : ZalnoviaBackend.IBackend
{
	#region Variables

	#region Constants

	/// <summary>
	/// Name of the prefs file the tokens are saved in; DeleteTokens overwrites this same file.
	/// </summary>
	public const string PrefsName = "backend";
	/// <summary>
	/// string.Format writes the host type's enum name into {0}, so each host keeps its own token; a
	/// host type named Prod maps to RESTAPITokenProd.
	/// </summary>
	public const string PrefsTokenKey = "RESTAPIToken{0}";
	public const string PrefsTokenTypeKey = "RESTAPITokenType{0}";
	/// <summary>
	/// Unsuffixed keys, read only by TryMigrateTokens as a fallback for the Prod host type.
	/// </summary>
	public const string PrefsLegacyTokenKey = "RESTAPIToken";
	public const string PrefsLegacyTokenTypeKey = "RESTAPITokenType";

	/// <summary>
	/// A stored token equal to this text counts as no token, the same as an empty one.
	/// </summary>
	public const string EmptyKeychainString = "Empty";
	/// <summary>
	/// Upper-case key matched against WWW response headers when checking whether a body is
	/// gzip-compressed.
	/// </summary>
	public const string ContentEncodingKey = "CONTENT-ENCODING";

	/// <summary>
	/// Seconds of unscaled time a request may run before ProcessRequests abandons it and handles it
	/// as status 0.
	/// </summary>
	public const float Timeout = 31f;

	#endregion

	private ZalnoviaBackend m_owner;

	/// <summary>
	/// Current step of the login state machine that ProcessRequests acts on each pass; Access means
	/// logged in.
	/// </summary>
	private RESTAPIConnectionState state;
	private bool connected = false;
	/// <summary>
	/// Holds the value last reported through ConnectionStateChanged, so the event fires only when
	/// reachability changes.
	/// </summary>
	private bool previouslyConnected = false;
	/// <summary>
	/// Seconds the network has been reachable without a break; requests wait until this reaches 5.
	/// </summary>
	private float timeConnected = 0;

	private ZalnoviaBackend.HostType hostType;
	private string hostPath;
	/// <summary>
	/// Raw token string, sent as the bearer credential and saved by WriteToken.
	/// </summary>
	private string token;
	private string tokenBody;
	/// <summary>
	/// Kind of token held; it gates UserId and the Register and Login steps, and is saved next to
	/// the token as an int.
	/// </summary>
	private RESTAPIConnectionState tokenType = RESTAPIConnectionState.Unknown;
	/// <summary>
	/// Claims decoded from the token body; every successful ParseToken clears and refills it.
	/// </summary>
	private IDictionary<string, object> tokenProperties = new Dictionary<string, object>();
	/// <summary>
	/// Opened by ReadToken, which the constructor calls, so WriteToken can rely on it being set.
	/// </summary>
	private Prefs tokenPrefs;

	/// <summary>
	/// Request in flight; the next queued request is taken only while this is null.
	/// </summary>
	private RESTAPIRequest activeRequest;
	/// <summary>
	/// When false, statuses that would be retried go straight to the request's failure callback
	/// instead.
	/// </summary>
	private bool allowRequestRequeue = true;
	/// <summary>
	/// Pending requests; retries and login-chain requests go to the front, ordinary calls and
	/// associate requests to the back.
	/// </summary>
	private LinkedList<RESTAPIRequest> requests = new LinkedList<RESTAPIRequest>();

	/// <summary>
	/// Set by a 426 response; blocks the automatic Register and Login requests until one of the
	/// LogIn methods clears it.
	/// </summary>
	private bool upgradeRequired = false;
	/// <summary>
	/// Social credentials kept for the login_v2 step that the loop sends once the chain reaches
	/// Login; null for device-id login.
	/// </summary>
	private IDictionary<string, object> socialLoginPayload;

	/// <summary>
	/// Seconds to pause after each sent request, indexed by backOffStrategyIndex; a success resets
	/// to the first entry and errors step toward the last.
	/// </summary>
	private float[] backoffStrategy = { 0.2f, 1f, 2f, 3f, 5f, 10f, 30f };

	/// <summary>
	/// True until the first successful login and passed to LogInSuccess; a saved token makes it
	/// false at construction.
	/// </summary>
	private bool newPlayer = true;
	/// <summary>
	/// User id last announced through UserChanged, so the event fires only when the id differs.
	/// </summary>
	private string previousUserId = null;
	private int backOffStrategyIndex = 0;

	private DateTime sessionStart;
	private int numRequests = 0;
	private int numSuccessfulRequests = 0;
	private int numFailedRequests = 0;

	/// <summary>
	/// Checked in order by AddRequestToQueue; the first cache that recognises a request owns it.
	/// </summary>
	private IList<IOfflineRequestCache> offlineRequestCaches;

	/// <summary>
	/// Applied to every request at send time after all other headers, so they override headers with
	/// the same name.
	/// </summary>
	private Dictionary<string, string> m_defaultHeaders = new Dictionary<string, string>();

	/// <summary>
	/// Endpoint that SetPlayerData posts to; loading always uses the fixed mainsave load path.
	/// </summary>
	private string saveGameEndpoint;

	#endregion

	#region Event functions

	public ZalnoviaBackend_RESTAPI(ZalnoviaBackend.HostType type, string host, IList<IOfflineRequestCache> offlineRequestCaches, string saveGameEndpoint)
	{
		newPlayer = true;
		previouslyConnected = false;
		timeConnected = 0;
		state = RESTAPIConnectionState.Unknown;
		tokenType = RESTAPIConnectionState.Unknown;
		tokenProperties = new Dictionary<string, object>();
		requests = new LinkedList<RESTAPIRequest>();
		hostType = type;
		hostPath = host;
		this.offlineRequestCaches = offlineRequestCaches;
		// A null or empty endpoint falls back to the default cloud-save path.
		if (string.IsNullOrEmpty(saveGameEndpoint))
		{
			this.saveGameEndpoint = "api/cloudsave/save/savegame/mainsave";
		}
		else
		{
			this.saveGameEndpoint = saveGameEndpoint;
		}

		// A valid saved token resumes straight into Access, skipping registration, and records the
		// user so a later login raises UserChanged only for a different id.
		if (ReadToken())
		{
			newPlayer = false;
			previousUserId = UserId;
			state = RESTAPIConnectionState.Access;
		}

		// Resets the request counters and the RPS clock.
		SessionStarted();
	}

	public void Init(ZalnoviaBackend owner)
	{
		// The owner must be set before Start, which runs the request coroutine on it.
		m_owner = owner;
		Start();
	}

	#endregion

	#region Events

	/// <summary>
	/// LogInSuccess gets newPlayer and the raw login response; it is raised only for login
	/// endpoints, not for the factory, register or refresh steps.
	/// </summary>
	public event Action<bool, IDictionary<string, object>> LogInSuccess;
	public event Action<ZalnoviaBackend.AuthenticationError, ZalnoviaBackend.PublicPlayerData, IDictionary<string, object>> LogInFailure;
	public event Action<ZalnoviaSocial.ESocialProvider, IDictionary<string, object>> AssociateSuccess;
	public event Action<ZalnoviaSocial.ESocialProvider, ZalnoviaBackend.AssociationError> AssociateFailure;
	public event Action<bool> ConnectionStateChanged;
	public event Action<string> UserChanged;
	public event Action UpgradeRequired;
	public event Action<string> ServerTimeChanged;
	public event Action<string> LogWritten;
	public event Action<string> LogErrorWritten;
	public event Action<string> LogWarningWritten;

	#endregion

	#region IBackend implementation

	// IBackend - Functions

	public void SetDefaultHeader(string header, string value)
	{
		// A null value removes the header; any other value adds or replaces it for all later
		// sends, including requests already waiting in the queue.
		if (value == null)
		{
			m_defaultHeaders.Remove(header);
		}
		else
		{
			m_defaultHeaders[header] = value;
		}
	}

	public void LogInWithDeviceId(string deviceId = null, string displayName = null)
	{
		// A new login attempt lifts any upgrade block so the automatic login steps can run again.
		upgradeRequired = false;
		// Without an access token, switching to Factory makes the loop run the whole chain from
		// registration; with one, a single login_v2 request goes to the head of the queue and uses
		// the stored token as bearer.
		if (state != RESTAPIConnectionState.Access)
		{
			state = RESTAPIConnectionState.Factory;
			socialLoginPayload = null;
		}
		else
		{
			CreateLoginFlowRequest(RESTAPIConnectionState.Login, "api/game/login_v2", RESTAPIConnectionState.Access, "accessToken", token, new Dictionary<string, object>());
		}
	}

	public void LogInWithFacebook(string accessToken, bool allowSwitch = true)
	{
		upgradeRequired = false;
		// Same branching as device login, but the Facebook payload is kept so that the Login step
		// of the chain sends it.
		if (state != RESTAPIConnectionState.Access)
		{
			state = RESTAPIConnectionState.Factory;
			socialLoginPayload = CreateSocialLoginPayload("facebook", accessToken);
		}
		else
		{
			CreateLoginFlowRequest(RESTAPIConnectionState.Login, "api/game/login_v2", RESTAPIConnectionState.Access, "accessToken", token, CreateSocialLoginPayload("facebook", accessToken));
		}
	}

	public void LogInWithPlayGameServices(string accessToken, bool allowSwitch = true)
	{
		upgradeRequired = false;
		// Same branching, with a googleplay payload.
		if (state != RESTAPIConnectionState.Access)
		{
			state = RESTAPIConnectionState.Factory;
			socialLoginPayload = CreateSocialLoginPayload("googleplay", accessToken);
		}
		else
		{
			CreateLoginFlowRequest(RESTAPIConnectionState.Login, "api/game/login_v2", RESTAPIConnectionState.Access, "accessToken", token, CreateSocialLoginPayload("googleplay", accessToken));
		}
	}

	public void AssociateFacebook(string accessToken, bool relogin)
	{
		// The associate request joins the back of the queue, behind calls already waiting.
		CreateAssociateRequest(ZalnoviaSocial.ESocialProvider.k_eFacebook, CreateSocialLoginPayload("facebook", accessToken), relogin);
	}

	public void AssociatePlayGameServices(string accessToken, bool relogin)
	{
		CreateAssociateRequest(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices, CreateSocialLoginPayload("googleplay", accessToken), relogin);
	}

	public void GetPlayerData(Action<IDictionary<string, object>> successCallback = null, Action<int, string> failureCallback = null)
	{
		// No body and no Content-Type header, so ProcessRequests sends this as a GET.
		Execute("api/cloudsave/load/savegame/mainsave", (IDictionary<string, object>)null, successCallback, failureCallback, 10);
	}

	public void GetPlayerData(Action<string> successCallback = null, Action<int, string> failureCallback = null)
	{
		Execute("api/cloudsave/load/savegame/mainsave", (IDictionary<string, object>)null, (response) =>
		{
			// A response without a data key calls neither callback.
			if (successCallback != null && response.ContainsKey("data"))
			{
				successCallback(response["data"] as string);
			}
		}, failureCallback, 10);
	}

	public void SetPlayerData(IDictionary<string, object> data, Action<IDictionary<string, object>> successCallback = null, Action<int, string> failureCallback = null)
	{
		// Saves go to the endpoint chosen at construction.
		Execute(saveGameEndpoint, data, successCallback, failureCallback, 10);
	}

	public void SetPlayerData(string serializedData, Action<IDictionary<string, object>> successCallback = null, Action<int, string> failureCallback = null)
	{
		Execute(saveGameEndpoint, serializedData, successCallback, failureCallback, 10);
	}

	public void Execute(string name, IDictionary<string, object> data, Action<IDictionary<string, object>> successCallback = null, Action<int, string> failureCallback = null, int maxRetries = 10)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		// Content-Type is set only when there is a body; without one, ProcessRequests skips body
		// handling and sends a GET.
		if (data != null)
		{
			headers["Content-Type"] = "application/json";
		}
		// The wrappers log every failure before passing it on, and either callback may be null.
		RESTAPIRequest request = new RESTAPIRequest(
			hostPath + name,
			data != null ? MiniJSON.Encode(data) : null,
			headers,
			(response) =>
			{
				if (successCallback != null)
				{
					successCallback(response);
				}
			},
			(statusCode, errorMessage) =>
			{
				Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));
				if (failureCallback != null)
				{
					failureCallback(statusCode, errorMessage);
				}
			}, maxRetries);
		// An offline cache may claim the request and decide not to queue it now.
		AddRequestToQueue(request);
	}

	public void Execute(string name, string hash, IDictionary<string, object> data, Action<IDictionary<string, object>> successCallback = null, Action<int, string> failureCallback = null, int maxRetries = 10)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		if (data != null)
		{
			headers["Content-Type"] = "application/json";
		}
		// A null or empty hash sends no version header.
		if (!string.IsNullOrEmpty(hash))
		{
			headers["Zalnovia-Hash-Version"] = hash;
		}
		RESTAPIRequest request = new RESTAPIRequest(
			hostPath + name,
			data != null ? MiniJSON.Encode(data) : null,
			headers,
			(response) =>
			{
				if (successCallback != null)
				{
					successCallback(response);
				}
			},
			(statusCode, errorMessage) =>
			{
				Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));
				if (failureCallback != null)
				{
					failureCallback(statusCode, errorMessage);
				}
			}, maxRetries);
		AddRequestToQueue(request);
	}

	public void Execute(string name, IDictionary<string, object> metadata, byte[] rawdata, Action<IDictionary<string, object>> successCallback = null, Action<int, string> failureCallback = null, int maxRetries = 10)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		if (metadata != null)
		{
			// With metadata, the body becomes a multipart form built at send time. The SHA-1 of
			// the raw bytes is added to the caller's metadata dictionary as hyphenated upper-case
			// hex, and Add throws if that dictionary already holds a hash key.
			headers["Content-Type"] = "multipart/form-data";
			SHA1 sha = SHA1.Create();
			byte[] hashBytes = sha.ComputeHash(rawdata);
			string hash = BitConverter.ToString(hashBytes);
			metadata.Add("hash", hash);
			BackendDebugLog(hash);
		}
		else
		{
			// Without metadata, the raw bytes are posted unchanged.
			headers["Content-Type"] = "application/octet-stream";
		}
		RESTAPIRequest request = new RESTAPIRequest(
			hostPath + name,
			metadata,
			rawdata,
			headers,
			(response) =>
			{
				if (successCallback != null)
				{
					successCallback(response);
				}
			},
			(statusCode, errorMessage) =>
			{
				Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));
				if (failureCallback != null)
				{
					failureCallback(statusCode, errorMessage);
				}
			}, maxRetries);
		AddRequestToQueue(request);
	}

	public void Execute(string name, Action<byte[]> successCallback = null, Action<int, string> failureCallback = null, int maxRetries = 10)
	{
		// No Content-Type and no body, so this is a GET; the byte callback is reached only by a
		// 200 response marked application/octet-stream.
		RESTAPIRequest request = new RESTAPIRequest(
			hostPath + name,
			new Dictionary<string, string>(),
			(byte[] response) =>
			{
				if (successCallback != null)
				{
					successCallback(response);
				}
			},
			(statusCode, errorMessage) =>
			{
				Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));
				if (failureCallback != null)
				{
					failureCallback(statusCode, errorMessage);
				}
			}, maxRetries);
		AddRequestToQueue(request);
	}

	public void Execute(string name, string serializedData, Action<IDictionary<string, object>> successCallback = null, Action<int, string> failureCallback = null, int maxRetries = 10)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		// Content-Type is always JSON here; a null or empty string then travels with no body.
		headers["Content-Type"] = "application/json";
		RESTAPIRequest request = new RESTAPIRequest(
			hostPath + name,
			serializedData,
			headers,
			(response) =>
			{
				if (successCallback != null)
				{
					successCallback(response);
				}
			},
			(statusCode, errorMessage) =>
			{
				Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));
				if (failureCallback != null)
				{
					failureCallback(statusCode, errorMessage);
				}
			}, maxRetries);
		AddRequestToQueue(request);
	}

	public void LogOut()
	{
	}

	// The REST API keeps no connection open: IsConnected follows the network's reachability (ProcessRequests)
	public void Connect()
	{
	}

	public void Disconnect()
	{
	}

	public void Reconnect()
	{
	}

	// The game server signs players in by device id, Facebook or Google Play only
	public void LogInWithGameCenter(string playerId, string playerName, string publicKeyUrl, string signature, long timestamp, string salt, bool allowSwitch = true)
	{
		// Goes through the same path as a failed login, so LogInFailure fires and the back-off
		// index steps up.
		OnSocialLoginFailed(0, "Game Center login is not supported by the REST API");
	}

	public void LogInWithCredentials(string username, string password)
	{
		OnSocialLoginFailed(0, "Credentials login is not supported by the REST API");
	}

	public void AssociateGameCenter(string playerId, string playerName, string publicKeyUrl, string signature, long timestamp, string salt, bool relogin)
	{
		BackendDebugLogError("[RESTAPI]: Game Center association is not supported by the REST API");
	}

	public void RegisterAccount(string username, string password, string displayName = null, Action<bool> callback = null)
	{
		BackendDebugLogError("[RESTAPI]: Account registration is not supported by the REST API");
		// The callback, if given, always receives false.
		callback?.Invoke(false);
	}

	public void RegisterForPushNotifications(string deviceToken, Action<bool> callback = null)
	{
		BackendDebugLogError("[RESTAPI]: Push notifications are not supported by the REST API");
		callback?.Invoke(false);
	}

	public void UnregisterForPushNotifications(Action<bool> callback = null)
	{
		BackendDebugLogError("[RESTAPI]: Push notifications are not supported by the REST API");
		callback?.Invoke(false);
	}

	// All the secure data the client holds is in its access token
	public void GetSecurePlayerData(Action<ZalnoviaBackend.SecurePlayerData> callback)
	{
		// Only UserId is filled, and it stays null until a token of a logged-in type has been
		// parsed.
		callback(new ZalnoviaBackend.SecurePlayerData { UserId = UserId });
	}

	// Read-modify-write of the cloud save
	public void UpdatePlayerData(IDictionary<string, object> upsert, IList<string> delete, Action<bool> callback = null)
	{
		// Loads the save and decodes its data string as JSON; missing or empty data starts from an
		// empty map. It applies upserts, then deletions, so a key in both lists ends up removed,
		// and writes the whole map back. callback gets true only after the save succeeds and false
		// if either the load or the save fails; either list may be null.
		GetPlayerData((IDictionary<string, object> saved) =>
		{
			string serializedData = saved.ContainsKey("data") ? saved["data"] as string : null;
			IDictionary<string, object> data = (string.IsNullOrEmpty(serializedData) ? null : MiniJSON.Decode(serializedData) as IDictionary<string, object>) ?? new Dictionary<string, object>();
			foreach (KeyValuePair<string, object> pair in upsert ?? new Dictionary<string, object>())
			{
				data[pair.Key] = pair.Value;
			}
			foreach (string key in delete ?? new List<string>())
			{
				data.Remove(key);
			}
			SetPlayerData(MiniJSON.Encode(data), (response) => callback?.Invoke(true), (statusCode, errorMessage) => callback?.Invoke(false));
		}, (statusCode, errorMessage) => callback?.Invoke(false));
	}

	// IBackend - Properties

	public string Host
	{
		// Changes the prefix of URLs built afterwards; queued requests keep the URL they were
		// built with.
		get { return hostPath; }
		set { hostPath = value; }
	}

	public ZalnoviaBackend.HostType HostType
	{
		get { return hostType; }
		set
		{
			Debug.Log("JML SetHostType " + value);
			// Changing this does not re-read the token; it only changes the keys used by later
			// WriteToken calls.
			hostType = value;
		}
	}

	public string UserId
	{
		get
		{
			// Factory and Unknown tokens carry no user, so this is null until another token type
			// is held; a missing or non-string userId claim also gives null.
			if (tokenType != RESTAPIConnectionState.Factory && tokenType != RESTAPIConnectionState.Unknown && tokenProperties.ContainsKey("userId"))
			{
				return tokenProperties["userId"] as string;
			}
			return null;
		}
	}

	public bool IsAssociated
	{
		get
		{
			// True when the token's tokenType claim is the string associate.
			return (tokenProperties != null && tokenProperties.ContainsKey("tokenType") && "associate".Equals(tokenProperties["tokenType"] as string));
		}
	}

	public bool CheckAssociation(ZalnoviaSocial.ESocialProvider provider)
	{
		// Needs an associate token whose socialTypes claim is a list; any provider other than
		// Facebook and Google Play returns false.
		if (tokenProperties != null && tokenProperties.ContainsKey("tokenType") && "associate".Equals(tokenProperties["tokenType"] as string) && tokenProperties.ContainsKey("socialTypes") && tokenProperties["socialTypes"] is IList<object>)
		{
			switch (provider)
			{
				case ZalnoviaSocial.ESocialProvider.k_eFacebook:
					return (tokenProperties["socialTypes"] as IList<object>).Contains("facebook");
				case ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices:
					return (tokenProperties["socialTypes"] as IList<object>).Contains("googleplay");
			}
		}

		return false;
	}

	public string DeviceId
	{
		get
		{
			if (tokenProperties != null && tokenProperties.ContainsKey("deviceId"))
			{
				return tokenProperties["deviceId"] as string;
			}

			return null;
		}
	}

	public string UserToken
	{
		get
		{
			return token;
		}
	}

	public bool IsConnected
	{
		get
		{
			// Reachability as last sampled at the top of a ProcessRequests pass; the loop does not
			// sample while it waits on a request.
			return connected;
		}
	}

	public bool IsLoggedIn
	{
		get
		{
			// Depends only on the state machine, so a session resumed from a saved token counts as
			// logged in.
			return state == RESTAPIConnectionState.Access;
		}
	}

	public int NumRequests
	{
		get
		{
			return numRequests;
		}
	}

	public int NumSuccessfulRequests
	{
		get
		{
			return numSuccessfulRequests;
		}
	}

	public int NumFailedRequests
	{
		get
		{
			return numFailedRequests;
		}
	}

	public double RPS
	{
		get
		{
			// Requests completed since the session started, divided by the seconds elapsed; for
			// example, 30 requests in 60 s gives 0.5.
			return (double)numRequests / (DateTime.UtcNow - sessionStart).TotalSeconds;
		}
	}

	public bool AllowRequestRequeue
	{
		get
		{
			return allowRequestRequeue;
		}
		set
		{
			allowRequestRequeue = value;
		}
	}

	public void Start()
	{
		// Starting at the 5-second threshold lets the first pass with a network skip the settle
		// wait and report connected at once.
		timeConnected = 5; //instantly say we are connected
		// The coroutine loops forever on the owner; stopping the owner's coroutines stops all
		// request processing.
		m_owner.StartCoroutine(ProcessRequests());
	}

	public IEnumerator ProcessRequests()
	{
		while (true)
		{
			connected = Application.internetReachability != NetworkReachability.NotReachable;

			// While unreachable nothing is sent: a drop is reported once, the settle timer resets
			// and the pass ends at the end of the frame.
			if (!connected)
			{
				if (previouslyConnected)
				{
					if (ConnectionStateChanged != null)
					{
						ConnectionStateChanged(connected);
					}
					previouslyConnected = connected;
				}

				timeConnected = 0;
				yield return new WaitForEndOfFrame();
				continue;
			}

			// The network must stay reachable for 5 seconds of unscaled time after any drop before
			// requests resume and true is reported.
			timeConnected += Time.unscaledDeltaTime;
			if (connected)
			{
				if (timeConnected < 5f)
				{
					yield return new WaitForEndOfFrame();
					continue;
				}
				else if (!previouslyConnected)
				{
					if (ConnectionStateChanged != null)
					{
						ConnectionStateChanged(connected);
					}
					previouslyConnected = connected;
				}
			}


			// These cases only put a request at the head of the queue; the state changes in that
			// request's callbacks, so a pass that finds the state unchanged queues another.
			switch (state)
			{
				case RESTAPIConnectionState.Factory:
					// Factory asks for a registration token with the app id, app version and
					// device id; on success the token is held in memory and both state and
					// tokenType move to Login.
					CreateLoginFlowRequest(RESTAPIConnectionState.Register, "reg/factory", RESTAPIConnectionState.Login, "registrationToken", token, new Dictionary<string, object>()
					{
						{ "appId", ZalnoviaCore.GetBundleIdentifier() },
						{ "appVersion", ZalnoviaBackend_RESTAPI_Helpers.GetSafeAppVersion() },
						{ "deviceId", ZalnoviaCore.DeviceIdentifier() }
					});
					break;
				case RESTAPIConnectionState.Register:
					// Register needs a token of the same type; otherwise the chain restarts at
					// Factory.
					if (tokenType != RESTAPIConnectionState.Register)
					{
						state = RESTAPIConnectionState.Factory;
						break;
					}

					if (!upgradeRequired)
					{
						// gmtOffset is the Hours part of the local zone's base offset, so +5:30 is
						// sent as 5; success stores the loginToken and moves to Access.
						CreateLoginFlowRequest(RESTAPIConnectionState.Login, "api/game/register", RESTAPIConnectionState.Access, "loginToken", token, new Dictionary<string, object>()
						{
							{ "gmtOffset", TimeZoneInfo.Local.BaseUtcOffset.Hours }
						});
					}
					break;
				case RESTAPIConnectionState.Login:
					// Login accepts a Login or Access token and sends login_v2 with any stored
					// social payload; success stores and saves the access token and raises
					// LogInSuccess.
					if (tokenType != RESTAPIConnectionState.Login && tokenType != RESTAPIConnectionState.Access)
					{
						state = RESTAPIConnectionState.Factory;
						break;
					}

					if (!upgradeRequired)
					{
						CreateLoginFlowRequest(RESTAPIConnectionState.Login, "api/game/login_v2", RESTAPIConnectionState.Access, "accessToken", token, socialLoginPayload ?? new Dictionary<string, object>());
					}
					break;
				case RESTAPIConnectionState.Unknown:
				case RESTAPIConnectionState.Refresh:
				case RESTAPIConnectionState.Access:
					break;
			}

			// Only one request is in flight at a time; the queue stays idle until activeRequest is
			// null again.
			if (activeRequest == null && requests.Count > 0)
			{
				activeRequest = requests.First.Value;
				requests.RemoveFirst();

				// Attempt number before any cache swap, compared at the end to tell whether the
				// request was requeued.
				int currentAttemptNumber = activeRequest.AttemptNumber;
				if (activeRequest.OfflineRequestCache != null)
				{
					// An owning offline cache may substitute the request it wants sent now.
					activeRequest = activeRequest.OfflineRequestCache.GetCurrentRequest(activeRequest);
				}

				// A request past its retry budget is not sent and fails with status 0 instead.
				if (activeRequest.AttemptNumber <= activeRequest.MaxRetries + 1)
				{
					byte[] postData = null;
					WWWForm formData = null;
					IDictionary<string, string> headers = activeRequest.Headers;

					// The body is built according to Content-Type; a request with neither payload
					// nor raw data goes out with no body.
					if (!string.IsNullOrEmpty(activeRequest.Payload) || activeRequest.RawData != null)
					{
						if (string.Equals(headers["Content-Type"], "application/json"))
						{
							if (!string.IsNullOrEmpty(activeRequest.Payload))
							{
								postData = Encoding.UTF8.GetBytes(activeRequest.Payload);
								BackendDebugLog(string.Format("[RESTAPI][{0}]: Posting {1}...", activeRequest.Url, activeRequest.Payload));
							}
							else
							{
								BackendDebugLog(string.Format("[RESTAPI][{0}]: Getting...", activeRequest.Url));
							}
						}
						else if (string.Equals(headers["Content-Type"], "application/octet-stream"))
						{
							postData = activeRequest.RawData;
						}
						else if (headers["Content-Type"].StartsWith("multipart/form-data"))
						{
							// Metadata ints use WWWForm's int overload and other values their
							// ToString; the raw bytes go in a field named file.
							formData = new WWWForm();
							foreach (KeyValuePair<string, object> pair in activeRequest.Metadata)
							{
								if (pair.Value.GetType() == typeof(int))
								{
									formData.AddField(pair.Key, (int)pair.Value);
								}
								else
								{
									formData.AddField(pair.Key, pair.Value.ToString());
								}
							}
							formData.AddBinaryData("file", activeRequest.RawData);
							postData = formData.data;
							// WWWForm's own Content-Type carries the multipart boundary, so it
							// replaces the plain value that Execute set.
							headers["Content-Type"] = formData.headers["Content-Type"];

							// Logs the whole raw payload as hex without separators, not its hash.
							string hashAsString = BitConverter.ToString(activeRequest.RawData);
							hashAsString = hashAsString.Replace("-", string.Empty);

							BackendDebugLog("RawData " + hashAsString);
							BackendDebugLog("RawData length: " + activeRequest.RawData.Length);
						}
					}

					// Authorization is rewritten from the current token on every send, so a
					// request requeued behind a token refresh goes out with the new token; Factory
					// requests carry none.
					if (state != RESTAPIConnectionState.Factory)
					{
						headers["Authorization"] = "Bearer " + token;
					}

					headers["Accept-Encoding"] = "gzip";

					// The nonce is created once and kept across requeues unless
					// RequeueRequestWithBackoff clears it, so retries after 0, 408 and 504 resend
					// the same nonce while retries after 429, other 5xx and a refresh get a new
					// one.
					if (!headers.ContainsKey("Zalnovia-Nonce"))
					{
						headers["Zalnovia-Nonce"] = Guid.NewGuid().ToString();
					}

					// Default headers go last and override any with the same name, including
					// Authorization and Content-Type.
					foreach (KeyValuePair<string, string> header in m_defaultHeaders)
					{
						headers[header.Key] = header.Value;
					}

					// A copy without Authorization, so the bearer token is left out of this log
					// line.
					Dictionary<string, string> loggedHeaders = new Dictionary<string, string>(headers);
					loggedHeaders.Remove("Authorization");
					BackendDebugLog(string.Format("[RESTAPI][{0}]: Sending request headers {1}", activeRequest.Url, MiniJSON.Encode(loggedHeaders)));

					// The request is polled once per frame; after Timeout seconds of unscaled time
					// it is abandoned with statusCode still 0.
					using (WWW request = new WWW(activeRequest.Url, postData, headers as Dictionary<string, string>))
					{
						float timer = 0f;
						bool failed = false;
						while (!request.isDone)
						{
							if (timer > Timeout)
							{
								failed = true;
								break;
							}
							timer += Time.unscaledDeltaTime;
							yield return null;
						}

						int statusCode = 0;
						string error = null;
						string data = null;
						byte[] recv = null;
						IDictionary<string, object> decoded = null;

						try
						{
							// A timed-out request keeps status 0 and takes the no-internet path
							// below.
							if (failed)
							{
								data = "Aborted request - client site timeout";
								if (!string.IsNullOrEmpty(request.error))
								{
									error = request.error;
									BackendDebugLogError(string.Format("[RESTAPI][{0}]: Raw error from Unity WWW object: {1}", activeRequest.Url, error));
								}
							}
							else
							{
								IDictionary<string, string> responseHeaders = null;
								responseHeaders = request.responseHeaders;

								BackendDebugLog(string.Format("[RESTAPI][{0}]: Received response headers {1}", activeRequest.Url, MiniJSON.Encode(responseHeaders)));

								// The status comes from the STATUS response header and is 0 when
								// that header is missing or malformed.
								statusCode = GetResponseCode(request);
								// Only a 200 marked application/octet-stream is kept as bytes;
								// every other response is read as text and decoded as JSON.
								if (responseHeaders != null && responseHeaders.ContainsKey("Content-Type") && responseHeaders["Content-Type"].Contains("application/octet-stream") && statusCode == 200)
								{
									recv = request.bytes;

									// A gzip body is unpacked with the GunZip extension methods;
									// the header value must be exactly gzip.
									if (responseHeaders.ContainsKey(ContentEncodingKey) && responseHeaders[ContentEncodingKey] == "gzip")
									{
										recv = request.bytes.GunZipBytes();
									}

									string rawData = BitConverter.ToString(recv);
									rawData = rawData.Replace("-", string.Empty);
									BackendDebugLog(string.Format("[RESTAPI][{0}]: Received raw response {1} (Length: {2})", request.url, rawData, recv.Length));
								}
								else
								{
									data = request.text;

									if (responseHeaders.ContainsKey(ContentEncodingKey) && responseHeaders[ContentEncodingKey] == "gzip")
									{
										data = request.bytes.GunZip();
									}

									BackendDebugLog(string.Format("[RESTAPI][{0}]: Received raw response {1}", activeRequest.Url, data));
									try
									{
										// A body that is not a JSON object leaves decoded null,
										// which later sends a 200 to the empty-map callback.
										decoded = MiniJSON.Decode(data) as IDictionary<string, object>;
									}
									catch
									{
										BackendDebugLogError(string.Format("[RESTAPI][{0}]: Failed to deserialize raw response {1}", activeRequest.Url, data));
									}
								}

								if (!string.IsNullOrEmpty(request.error))
								{
									error = request.error;

									// An expired-token 401 is logged only as a warning, because
									// the switch below handles it with a token refresh.
									if (statusCode == 401)
									{
										if (decoded != null)
										{
											try
											{
												string message = decoded["message"] as string;
												if (string.Equals(message, "Expired token"))
												{
													BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Raw error from Unity WWW object: {1}", activeRequest.Url, error));
												}
											}
											catch
											{
												BackendDebugLogError(string.Format("[RESTAPI][{0}]: Raw error from Unity WWW object: {1}", activeRequest.Url, error));
											}
										}
										else
										{
											BackendDebugLogError(string.Format("[RESTAPI][{0}]: Raw error from Unity WWW object: {1}", activeRequest.Url, error));
										}
									}
									else
									{
										BackendDebugLogError(string.Format("[RESTAPI][{0}]: Raw error from Unity WWW object: {1}", activeRequest.Url, error));
									}
								}
							}
						}
						catch (Exception ex)
						{
							// Any exception while reading the response leaves its text in data;
							// the status read so far still decides what happens next.
							data = string.Format("Caught exception making request: " + ex.ToString());
						}

						// Any decoded response with a serverTime string raises ServerTimeChanged,
						// whatever its status.
						if (decoded != null && decoded.ContainsKey("serverTime"))
						{
							string serverTime = decoded["serverTime"] as string;
							if (serverTime != null && ServerTimeChanged != null)
							{
								ServerTimeChanged(serverTime);
							}
						}

						switch (statusCode)
						{
							// Status 0 also covers client timeouts and missing status lines; the
							// requeue sets the pause to 1 s.
							case 0:
								{
									// no internet, back off!
									BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Internet is unreachable - backing off...", activeRequest.Url));
									if (allowRequestRequeue)
									{
										RequeueRequestWithBackoff(statusCode, error == null ? "Internet is unreachable - backing off..." : error, false);
									}
									else
									{
										activeRequest.FailureCallback(statusCode, error == null ? data : error);
									}
									break;
								}
							// 408, 429 and 504 are retried with a stepped back-off when requeueing
							// is allowed; of these, only 429 also clears the nonce.
							case 408:
								{
									// Timeout also indicates backend under pressure, back off!
									BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Received raw response {1} - backing off...", activeRequest.Url, data));
									if (allowRequestRequeue)
									{
										RequeueRequestWithBackoff(statusCode, error == null ? string.Format("Received raw response {0} - backing off...", data) : error, false);
									}
									else
									{
										activeRequest.FailureCallback(statusCode, error == null ? data : error);
									}
									break;
								}
							case 429:
								{
									// too many requests, back off!
									BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Received raw response {1} - backing off...", activeRequest.Url, data));
									if (allowRequestRequeue)
									{
										RequeueRequestWithBackoff(statusCode, error == null ? string.Format("Received raw response {0} - backing off...", data) : error, true);
									}
									else
									{
										activeRequest.FailureCallback(statusCode, data);
									}
									break;
								}
							// Conflicts are never retried; the failure callback gets the conflict
							// string, or empty text when the key is absent.
							case 409:
								{
									// Conflict error
									string conflictData = string.Empty;
									if (decoded != null && decoded.ContainsKey("conflict"))
									{
										conflictData = decoded["conflict"] as string;
									}
									BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Received conflict response! Conflict data: {1}", activeRequest.Url, conflictData));
									activeRequest.FailureCallback(statusCode, conflictData);
									break;
								}
							// The request is dropped with no callback; upgradeRequired stops the
							// automatic Register and Login requests while ordinary queued calls
							// keep flowing.
							case 426:
								{
									// upgrade, pause requests until user taken to app store and updates app successfully
									BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Received raw response {1} - upgrade required...", activeRequest.Url, data));
									upgradeRequired = true;

									if (UpgradeRequired != null)
									{
										UpgradeRequired();
									}
									break;
								}
							case 504:
								{
									// Gateway timeout indicates backend under pressure, back off!
									BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Received 504 response - backing off and retrying...", activeRequest.Url, data));
									if (allowRequestRequeue)
									{
										RequeueRequestWithBackoff(statusCode, error == null ? "Received 504 response {0} - backing off and retrying..." : error, false);
									}
									else
									{
										activeRequest.FailureCallback(statusCode, error == null ? data : error);
									}
									break;
								}
							// Success resets the back-off; binary bodies go to the byte callback,
							// otherwise the dictionary callback gets the decoded map or an empty
							// one.
							case 200:
								{
									backOffStrategyIndex = 0;
									if (recv != null && activeRequest.RawDataSuccessCallback != null)
									{
										activeRequest.RawDataSuccessCallback(recv);
									}
									else if (decoded != null && activeRequest.SuccessCallback != null)
									{
										activeRequest.SuccessCallback(decoded);
									}
									else if (activeRequest.SuccessCallback != null)
									{
										activeRequest.SuccessCallback(new Dictionary<string, object>());
									}
									break;
								}
							// An expired token during Register or Login drops the request without
							// calling its failure callback and restarts the chain at Factory. In
							// any other state the request goes back to the head and a refresh
							// request is then put ahead of it, so the refresh runs first and the
							// retry carries the new token.
							case 401:
								{
									// expired token, we should update our local token and continue with our requests
									bool expiredToken = decoded != null &&
										decoded.ContainsKey("message") &&
										string.Equals(decoded["message"] as string, "Expired token");
									if (expiredToken)
									{
										if (state == RESTAPIConnectionState.Register)
										{
											state = RESTAPIConnectionState.Factory;
										}
										else if (state == RESTAPIConnectionState.Login)
										{
											state = RESTAPIConnectionState.Factory;
										}
										else
										{
											BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Received raw response {1} - will refresh token...", activeRequest.Url, data));
											// Passing 200 here only picks the stepped back-off
											// rather than the fixed 1 s used for status 0.
											RequeueRequestWithBackoff(200, "Refreshing access token...", true);
											CreateLoginFlowRequest(RESTAPIConnectionState.Refresh, "api/refresh", RESTAPIConnectionState.Access, "accessToken", token, new Dictionary<string, object>());
										}
									}
									else
									{
										BackendDebugLogError(string.Format("[RESTAPI][{0}]: Received raw response {1}", activeRequest.Url, data));
										activeRequest.FailureCallback(statusCode, data);
									}
									break;
								}
							default:
								{
									BackendDebugLogError(string.Format("[RESTAPI][{0}]: Received status code {1}", activeRequest.Url, statusCode));
									BackendDebugLogError(string.Format("[RESTAPI][{0}]: Received raw response {1}", activeRequest.Url, data));
									// Other 5xx codes retry while the attempt is below MaxRetries
									// + 1 and requeueing is allowed; codes under 500 fail at once
									// with the raw body.
									if (statusCode >= 500)
									{
										BackendDebugLogError(string.Format("[RESTAPI][{0}]: Retrying server request...", activeRequest.Url));
										if (allowRequestRequeue && activeRequest.AttemptNumber < activeRequest.MaxRetries + 1)
										{
											RequeueRequestWithBackoff(statusCode, error == null ? "Retrying server request..." : error, true);
										}
										else
										{
											activeRequest.FailureCallback(statusCode, error == null ? data : error);
										}
									}
									else
									{
										activeRequest.FailureCallback(statusCode, data);
									}
									break;
								}
						}

						// The check compares against the attempt number read before any cache
						// swap; a requeue raises that number, so the entry stays cached.
						if (activeRequest.OfflineRequestCache != null)
						{
							// don't remove the request when we go offline
							if (activeRequest.AttemptNumber == currentAttemptNumber)
							{
								activeRequest.OfflineRequestCache.RemoveFromCache(activeRequest);
							}
						}
						activeRequest = null;

						// Any status from 1 to 399 counts as success; status 0 counts as a
						// failure.
						++numRequests;
						if (statusCode > 0 && statusCode < 400)
						{
							++numSuccessfulRequests;
						}
						else
						{
							++numFailedRequests;
						}
					}

					// Every sent request, successful or not, is followed by this pause: 0.2 s
					// after a success, or 3 s after three 429s in a row starting from index 0.
					float sleepTime = backoffStrategy[backOffStrategyIndex];
					while (sleepTime > 0)
					{
						sleepTime -= Time.unscaledDeltaTime;
						yield return null;
					}
				}
				else
				{
					// Too many retries, remove request
					activeRequest.FailureCallback(0, "Too many retries");
					activeRequest = null;
				}
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}
	}

	void IncrementBackoffIndex()
	{
		// Stops at the last entry, 30 s.
		if (backOffStrategyIndex < backoffStrategy.Length - 1)
		{
			backOffStrategyIndex++;
		}
	}

	void RequeueRequestWithBackoff(int status, string message, bool clearNonce)
	{
		// Routes a retry event with the attempt, status, URL, message, the nonce in use and
		// whether it will be cleared.
		EventRouter.Global.RouteEvent(GameEventCode.Network_RequestRetried, activeRequest.AttemptNumber, status, activeRequest.Url, message, activeRequest.Headers.ContainsKey("Zalnovia-Nonce") ? activeRequest.Headers["Zalnovia-Nonce"] : Guid.Empty.ToString(), clearNonce);
		if (clearNonce && activeRequest.Headers.ContainsKey("Zalnovia-Nonce"))
		{
			activeRequest.Headers.Remove("Zalnovia-Nonce");
		}
		activeRequest.AttemptNumber++;
		// Requeued at the head so the retry goes before other waiting calls, though login-chain
		// requests added later still go ahead of it.
		requests.AddFirst(activeRequest);

		// Status 0 sets the pause to the second entry, 1 s, instead of stepping up.
		if (status == 0)
		{
			backOffStrategyIndex = 1;
		}
		else
		{
			IncrementBackoffIndex();
		}
	}

	/// <summary>
	/// Builds a login-chain request and puts it at the head of the queue. On success it parses the
	/// token under tokenKey, sets both tokenType and state to nextState, raises UserChanged for a
	/// different logged-in user, raises LogInSuccess for login endpoints, and saves the token only
	/// once Access is reached.
	/// </summary>
	private void CreateLoginFlowRequest(RESTAPIConnectionState currentState, string endpoint, RESTAPIConnectionState nextState, string tokenKey, string currentToken, IDictionary<string, object> payload)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Content-Type"] = "application/json";
		RESTAPIRequest request = new RESTAPIRequest(
			hostPath + endpoint,
			payload != null ? MiniJSON.Encode(payload) : null,
			headers,
			(response) =>
			{
				// Held in memory only; WriteToken below saves only Access tokens, so registration
				// tokens are never written to the prefs file.
				SetToken(response[tokenKey] as string, false);
				tokenType = nextState;
				state = nextState;
				if (IsLoggedIn && !string.Equals(previousUserId, UserId))
				{
					if (UserChanged != null)
					{
						UserChanged(UserId);
					}
					previousUserId = UserId;
				}

				if (endpoint.Contains("api/game/login"))
				{
					if (LogInSuccess != null)
					{
						LogInSuccess(newPlayer, response);
					}
					newPlayer = false;
				}
				if (state == RESTAPIConnectionState.Access)
				{
					WriteToken();
				}
			},
			(statusCode, errorMessage) =>
			{
				Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));

				// A 401 whose JSON message mentions Incorrect scope falls back to the saved token:
				// Access if it reads back valid, otherwise a full restart at Factory. An
				// unreadable body is only logged.
				if (statusCode == 401) {
					try {
						IDictionary<string, object> responseDictionary = MiniJSON.Decode(errorMessage) as IDictionary<string, object>;
						if((responseDictionary["message"] as string).Contains("Incorrect scope"))
						{
							if(ReadToken())
							{
								state = RESTAPIConnectionState.Access;
							}
							else
							{
								state = RESTAPIConnectionState.Factory;
								tokenType = RESTAPIConnectionState.Factory;
							}
						}
					}
					catch(Exception e){
						Debug.LogError(e.ToString());
					}
				}

				// Each failed login step lengthens the pause after the next sent request.
				IncrementBackoffIndex();
				if (LogInFailure != null)
				{
					LogInFailure(ZalnoviaBackend.AuthenticationError.Unknown, null, null);
				}

				EventRouter.Global.RouteEvent(GameEventCode.Network_RequestFailed, statusCode, errorMessage);
			}, 10);
		requests.AddFirst(request);
	}

	private void CreateAssociateRequest(ZalnoviaSocial.ESocialProvider provider, IDictionary<string, object> payload, bool relogin)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers["Content-Type"] = "application/json";
		RESTAPIRequest request = new RESTAPIRequest(
			hostPath + "api/game/associate",
			payload != null ? MiniJSON.Encode(payload) : null,
			headers,
			(response) =>
			{
				// The associate response's access token replaces the current one and is saved.
				SetToken(response["accessToken"] as string);

				if (AssociateSuccess != null)
				{
					AssociateSuccess(provider, response);
				}

				// relogin sends login_v2 at the head of the queue with the same social payload.
				if (relogin)
				{
					upgradeRequired = false;
					CreateLoginFlowRequest(RESTAPIConnectionState.Login, "api/game/login_v2", RESTAPIConnectionState.Access, "accessToken", token, payload);
				}
			},
			(statusCode, errorMessage) =>
			{
				if (AssociateFailure != null)
				{
					ZalnoviaBackend.AssociationError errorType = ZalnoviaBackend.AssociationError.Unknown;
					// A 400 saying the social mapping already exists is reported as SameAccount;
					// everything else is reported as Unknown.
					if (statusCode == 400 && errorMessage.Contains("Social mapping already exists"))
					{
						errorType = ZalnoviaBackend.AssociationError.SameAccount;
					}
					AssociateFailure(provider, errorType);
				}
			}, 10);
		requests.AddLast(request);
	}

	private Dictionary<string, object> CreateSocialLoginPayload(string type, string accessToken)
	{
		Dictionary<string, object> payload = new Dictionary<string, object>();
		payload.Add("socialType", type);
		payload.Add("socialAccessToken", accessToken);
		return payload;
	}

	private void OnSocialLoginSuccess(IDictionary<string, object> response)
	{
		SetToken(response["accessToken"] as string);

		if (!string.Equals(previousUserId, UserId))
		{
			if (UserChanged != null)
			{
				UserChanged(UserId);
			}
			previousUserId = UserId;
		}
		if (LogInSuccess != null)
		{
			LogInSuccess(newPlayer, response);
		}
		newPlayer = false;
	}

	private void OnSocialLoginFailed(int statusCode, string errorMessage)
	{
		Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));

		// Unlike login-chain failures, this routes no network-failure event.
		IncrementBackoffIndex();
		if (LogInFailure != null)
		{
			LogInFailure(ZalnoviaBackend.AuthenticationError.Unknown, null, null);
		}
	}

	private int GetResponseCode(WWW request)
	{
		int code = 0;
		// Returns 0 when there are no response headers or no STATUS entry, which the caller treats
		// as no connection.
		if (request.responseHeaders == null)
		{
			Debug.LogError("no response headers.");
		}
		else
		{
			if (!request.responseHeaders.ContainsKey("STATUS"))
			{
				Debug.LogError("response headers has no STATUS.");
			}
			else
			{
				code = ParseResponseCode(request.responseHeaders["STATUS"]);
			}
		}
		return code;
	}

	private int ParseResponseCode(string statusLine)
	{
		int code = 0;

		// HTTP/1.1 200 OK splits into three parts and gives 200; a status line with no reason
		// phrase has only two parts and gives 0.
		string[] components = statusLine.Split(' ');
		if (components.Length < 3)
		{
			Debug.LogError("invalid response status: " + statusLine);
		}
		else
		{
			if (!Int32.TryParse(components[1], out code))
			{
				Debug.LogError("invalid response code: " + components[1]);
			}
		}

		return code;
	}

	#endregion

	// Tries to read a token from disk, updates the token internal vars and returns whether the token was valid.
	private bool ReadToken()
	{
		// Opening the prefs here means every later WriteToken writes to this store.
		tokenPrefs = new Prefs(PrefsName, true);

		// Migration runs only while the store is empty, so it cannot overwrite tokens that were
		// already moved.
		if (tokenPrefs.Count == 0)
		{
			TryMigrateTokens();
		}

		string connectionKey = string.Format(PrefsTokenKey, hostType);

		string readToken = ReadTokenForKey(connectionKey);

		ZalnoviaCore.Log("JML readtoken=" + connectionKey + " hosttype=" + hostType);

		// A token must be non-empty, not the Empty marker, and parse as three parts; its saved
		// int, 0 when absent, is cast to tokenType.
		if (!string.IsNullOrEmpty(readToken) && readToken != EmptyKeychainString)
		{
			if (ParseToken(readToken))
			{
				token = readToken;
				ZalnoviaCore.Log("Read token from " + connectionKey);
				string typeConnectionKey = string.Format(PrefsTokenTypeKey, hostType);
				int readTokenType = ReadTokenTypeForKey(typeConnectionKey);
				tokenType = (RESTAPIConnectionState)readTokenType;
				return true;
			}
			else
			{
				ZalnoviaCore.Log("JML parsetoken FALSE");
			}
		}

		ZalnoviaCore.Log("No token read.");
		return false;
	}

	// One off legacy migration of players to the new token keys
	private void TryMigrateTokens()
	{
		// Copies each host type's token from the shared player prefs into the backend store; when
		// Prod has none, it falls back to the unsuffixed legacy keys.
		if (ZalnoviaPlayerPrefs.LocalPrefs.Count > 0)
		{
			string[] hostTypeNames = System.Enum.GetNames(typeof(ZalnoviaBackend.HostType));
			for (int i = 0, cnt = hostTypeNames.Length; i < cnt; ++i)
			{
				string tokenKey = string.Format(PrefsTokenKey, hostTypeNames[i]);
				string tokenTypeKey = string.Format(PrefsTokenTypeKey, hostTypeNames[i]);
				string token = ZalnoviaPlayerPrefs.GetString(tokenKey, string.Empty, true);
				if (!string.IsNullOrEmpty(token) && token != EmptyKeychainString)
				{
					int tokenType = ZalnoviaPlayerPrefs.GetInt(tokenTypeKey, 0, true);
					tokenPrefs.SetString(tokenKey, token);
					tokenPrefs.SetInt(tokenTypeKey, tokenType);
				}
				else
				{
					if (hostTypeNames[i] == "Prod")
					{
						token = ZalnoviaPlayerPrefs.GetString(PrefsLegacyTokenKey, string.Empty, true);
						if (!string.IsNullOrEmpty(token) && token != EmptyKeychainString)
						{
							int tokenType = ZalnoviaPlayerPrefs.GetInt(PrefsLegacyTokenTypeKey, 0, true);
							tokenPrefs.SetString(tokenKey, token);
							tokenPrefs.SetInt(tokenTypeKey, tokenType);
						}
					}
				}
			}
		}
	}

	private string ReadTokenForKey(string tokenKey)
	{
		// Returns an empty string when the key is absent, which ReadToken treats as no token.
		return tokenPrefs.GetString(tokenKey, string.Empty);
	}

	private int ReadTokenTypeForKey(string tokenTypeKey)
	{
		return tokenPrefs.GetInt(tokenTypeKey, 0);
	}

	private void WriteToken()
	{
		// The state enum is stored as its int value so that ReadToken can cast it back.
		int tokenTypeAsInt = Convert.ToInt32(tokenType);
		string tokenKey = string.Format(PrefsTokenKey, hostType);
		string tokenTypeKey = string.Format(PrefsTokenTypeKey, hostType);
		tokenPrefs.SetString(tokenKey, token);
		tokenPrefs.SetInt(tokenTypeKey, tokenTypeAsInt);
		ZalnoviaCore.Log("Wrote token to " + tokenKey);
	}

	private void SetToken(string tokenString, bool writeToken = true)
	{
		ZalnoviaCore.Log("Set token");

		// A token that fails to parse leaves the previous token and its claims in place.
		if (ParseToken(tokenString))
		{
			token = tokenString;
			if (writeToken)
			{
				WriteToken();
			}
		}
		else
		{
			ZalnoviaCore.LogError("Unable to parse token");
		}
	}

	private bool ParseToken(string tokenString)
	{
		// RemoveEmptyEntries drops empty pieces, so consecutive dots lower the count and the token
		// is rejected.
		string[] parts = tokenString.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

		if (parts.Length != 3)
		{
			Debug.LogError(string.Format("Invalid token! Incorrect number of parts detected: {0} - expected 3", parts.Length));
			return false;
		}

		for (var i = 0; i < 3; ++i)
		{
			// Pads each part to a multiple of four for base64: a 10-character part gets two =
			// signs, an 11-character part gets one, and a multiple of four gets none.
			for (var pl = parts[i].Length % 4; pl > 0 && pl < 4; ++pl)
			{
				parts[i] += '=';
			}
		}

		tokenBody = parts[1];
		// Turns base64url back into base64 by mapping - to + and _ to /; the decoded body is JSON
		// whose entries become tokenProperties.
		var p1 = System.Convert.FromBase64String(tokenBody.Replace('-', '+').Replace('_', '/'));
		var p2 = System.Text.Encoding.UTF8.GetString(p1);

		ZalnoviaCore.Log("Parsed token body " + p2);

		var t2 = MiniJSON.Decode(p2);
		var tokenBodyMap = t2 as IDictionary<string, object>;

		// Claims from the previous token are discarded first, so none of them carry over to the
		// new token.
		tokenProperties.Clear();
		foreach (var pair in tokenBodyMap)
		{
			tokenProperties.Add(pair.Key, pair.Value);
		}

		return true;
	}

	public static void DeleteTokens()
	{
		// Overwrites the backend prefs file with a single 0 line; tokens already loaded in a
		// running instance stay in memory.
		string path = Prefs.BuildPath(PrefsName);
		try
		{
			using (System.IO.StreamWriter sw = new System.IO.StreamWriter(path))
			{
				sw.WriteLine(0);
				sw.Close();
			}
		}
		catch (System.Exception ex)
		{
			ZalnoviaCore.Log("Unable to delete backend prefs tokens, " + ex.Message);
		}
	}

	void BackendDebugLog(string message)
	{
		// Wraps the tag in rich-text bold and colour for the Unity console, then logs the message
		// and passes it to LogWritten subscribers.
		message = message.Replace("[RESTAPI]", "<b><color=#0074D9>[RESTAPI]</color></b>");
		ZalnoviaCore.Log(message);
		if (LogWritten != null)
		{
			LogWritten(message);
		}
	}

	void BackendDebugLogError(string message)
	{
		message = message.Replace("[RESTAPI]", "<b><color=#0074D9>[RESTAPI]</color></b>");
		ZalnoviaCore.LogError(message);
		if (LogErrorWritten != null)
		{
			LogErrorWritten(message);
		}
	}

	void BackendDebugLogWarning(string message)
	{
		message = message.Replace("[RESTAPI]", "<b><color=#0074D9>[RESTAPI]</color></b>");
		ZalnoviaCore.LogWarning(message);
		if (LogWarningWritten != null)
		{
			LogWarningWritten(message);
		}
	}

	void SessionStarted()
	{
		// Restarts the RPS window and counters and sets the stored ClientRPS value to 0.
		sessionStart = DateTime.UtcNow;
		numRequests = 0;
		numSuccessfulRequests = 0;
		numFailedRequests = 0;
		ZalnoviaPlayerPrefs.SetFloat("ClientRPS", 0, true);
	}

	void OnApplicationPause(bool pauseStatus)
	{
		// Pausing sets the stored ClientRPS to 0 if the player prefs singleton exists; resuming
		// starts a fresh session window.
		if (pauseStatus)
		{
			if (ZalnoviaSingleton<ZalnoviaPlayerPrefs>.Exists)
			{
				ZalnoviaPlayerPrefs.SetFloat("ClientRPS", 0, true);
			}
		}
		else
		{
			SessionStarted();
		}
	}

	void AddRequestToQueue(RESTAPIRequest request)
	{
		bool shouldQueue = true;

		// Only the first cache that recognises the request is asked, and its ShouldQueue answer
		// decides whether the request is queued now; requests no cache claims always go to the
		// back of the queue.
		foreach (var cache in offlineRequestCaches)
		{
			if (cache.IsOfflineRequest(request))
			{
				request.OfflineRequestCache = cache;
				shouldQueue = cache.ShouldQueue(request);
				break;
			}
		}

		if (shouldQueue)
		{
			requests.AddLast(request);
		}
	}
}
