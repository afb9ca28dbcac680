///
/// Generic backend game service that forwards all calls to an IBackend implementation and relays its callbacks.
/// The purpose is to abstract the underlying implementation as much as possible so that the user can just use the result of the api call as needed; Abstraction is meant to mitigate the downstream effects of change.
///
public class ZalnoviaBackend : ZalnoviaSingleton<ZalnoviaBackend>
{
	/// <summary>
	/// Public Inspector field that none of the members below read.
	/// </summary>
	public		bool			m_bServerLogging		= false;
	///
	/// Abstract interface class common to all backends.
	///
	public interface IBackend
	{
		//event (callback) definitions
		event System.Action<bool, System.Collections.Generic.IDictionary<string, object>> LogInSuccess;
		/// <summary>
		/// Carries the error kind, the public data of the account involved and the raw response
		/// data; Init relays it as ServerLogInFail with the same arguments.
		/// </summary>
		event System.Action<ZalnoviaBackend.AuthenticationError, ZalnoviaBackend.PublicPlayerData, System.Collections.Generic.IDictionary<string, object>> LogInFailure;

		/// <summary>
		/// Relayed as this class's AssociateSuccess event, naming the social provider and the raw
		/// response.
		/// </summary>
		event System.Action<ZalnoviaSocial.ESocialProvider, System.Collections.Generic.IDictionary<string, object>> AssociateSuccess;
		event System.Action<ZalnoviaSocial.ESocialProvider, ZalnoviaBackend.AssociationError> AssociateFailure;

		/// <summary>
		/// Each backend event here has a matching public event on the wrapper, and Init hooks each
		/// one to a private handler that forwards it.
		/// </summary>
		event System.Action<bool> ConnectionStateChanged;
		event System.Action<string> UserChanged;
		event System.Action UpgradeRequired;
		event System.Action<string> ServerTimeChanged;

		event System.Action<string> LogWritten;
		event System.Action<string> LogErrorWritten;
		event System.Action<string> LogWarningWritten;

		//api methods
		void Init(ZalnoviaBackend owner);
		/// <summary>
		/// Connect, Disconnect and Reconnect have no wrapper methods in this class, so callers
		/// outside the implementation cannot reach them through ZalnoviaBackend.
		/// </summary>
		void Connect();
		void SetDefaultHeader(string header, string value);
		void LogInWithDeviceId(string deviceId = null, string displayName = null);
		/// <summary>
		/// allowSwitch defaults to true here and in the matching wrapper method; SwitchDisallowed
		/// is one of the AuthenticationError values a LogInFailure can carry.
		/// </summary>
		void LogInWithFacebook(string accessToken, bool allowSwitch = true);
		void LogInWithGameCenter(string playerId, string playerName, string publicKeyUrl, string signature, long timestamp, string salt, bool allowSwitch = true);
		void LogInWithPlayGameServices(string accessToken, bool allowSwitch = true);
		void LogInWithCredentials(string username, string password);
		/// <summary>
		/// The interface gives relogin no default; the wrapper's Associate methods supply true when
		/// the caller leaves it out.
		/// </summary>
		void AssociateFacebook(string accessToken, bool relogin);
		void AssociateGameCenter(string playerId, string playerName, string publicKeyUrl, string signature, long timestamp, string salt, bool relogin);
		void AssociatePlayGameServices(string accessToken, bool relogin);
		/// <summary>
		/// RegisterAccount and the push-notification methods are declared only on the interface;
		/// the wrapper does not forward them.
		/// </summary>
		void RegisterAccount(string username, string password, string displayName = null, System.Action<bool> callback = null);
		void RegisterForPushNotifications(string deviceToken, System.Action<bool> callback = null);
		void UnregisterForPushNotifications(System.Action<bool> callback = null);
		void GetSecurePlayerData(System.Action<ZalnoviaBackend.SecurePlayerData> callback);
		/// <summary>
		/// These two overloads differ only in the success callback type, and every parameter is
		/// optional, so a call with no arguments cannot be resolved; callers must pass a typed
		/// callback.
		/// </summary>
		void GetPlayerData(System.Action<System.Collections.Generic.IDictionary<string, object>> successCallback = null, System.Action<int, string> failureCallback = null);
		void GetPlayerData(System.Action<string> successCallback = null, System.Action<int, string> failureCallback = null);
		void SetPlayerData(System.Collections.Generic.IDictionary<string, object> data, System.Action<System.Collections.Generic.IDictionary<string, object>> successCallback = null, System.Action<int, string> failureCallback = null);
		void SetPlayerData(string serializedData, System.Action<System.Collections.Generic.IDictionary<string, object>> successCallback = null, System.Action<int, string> failureCallback = null);
		void UpdatePlayerData(System.Collections.Generic.IDictionary<string, object> upsert, System.Collections.Generic.IList<string> delete, System.Action<bool> callback = null);
		/// <summary>
		/// maxRetries defaults to 10 here and in every wrapper overload, so the wrapper passes its
		/// own default straight through.
		/// </summary>
		void Execute(string name, System.Collections.Generic.IDictionary<string, object> data, System.Action<System.Collections.Generic.IDictionary<string, object>> successCallback = null, System.Action<int, string> failureCallback = null, int maxRetries = 10);
		void Execute(string name, string hash, System.Collections.Generic.IDictionary<string, object> data, System.Action<System.Collections.Generic.IDictionary<string, object>> successCallback = null, System.Action<int, string> failureCallback = null, int maxRetries = 10);
		/// <summary>
		/// Sends raw bytes next to a metadata dictionary and still expects a dictionary response.
		/// </summary>
		void Execute(string name, System.Collections.Generic.IDictionary<string, object> metadata, byte[] rawdata, System.Action<System.Collections.Generic.IDictionary<string, object>> successCallback = null, System.Action<int, string> failureCallback = null, int maxRetries = 10);
		/// <summary>
		/// Takes no input data and hands the response back as raw bytes.
		/// </summary>
		void Execute(string name, System.Action<byte[]> successCallback = null, System.Action<int, string> failureCallback = null, int maxRetries = 10);

		void LogOut();
		void Disconnect();
		void Reconnect();

		//properties
		string					UserId { get; }
		string 					DeviceId { get; }

		bool 					IsAssociated { get; }
		/// <summary>
		/// The wrapper returns false for this and for IsAssociated when no backend is set.
		/// </summary>
		bool					CheckAssociation(ZalnoviaSocial.ESocialProvider provider);
		string					UserToken { get; }

		bool					IsConnected { get; }
		bool					IsLoggedIn { get; }

		/// <summary>
		/// HostType and Host are read and written through the wrapper's Type and Host properties
		/// with no null check.
		/// </summary>
		ZalnoviaBackend.HostType	HostType { get; set; }
		string					Host { get; set; }

		/// <summary>
		/// The wrapper reports 0 for these counters, and 0.0 for RPS, when no backend is set.
		/// </summary>
		int						NumRequests { get; }
		int						NumSuccessfulRequests { get; }
		int						NumFailedRequests { get; }
		double					RPS { get; }

		/// <summary>
		/// The wrapper's setter ignores a write made before Init, and its getter returns false in
		/// that case.
		/// </summary>
		bool					AllowRequestRequeue { get; set; }
	}

	//enums
	public enum HostType
	{
		/// <summary>
		/// Selects the kind of server the backend targets, through the Type property.
		/// </summary>
		Dev,
		Test,
		Prod,
		Local,
	}

	public enum AuthenticationError
	{
		Unknown,
		NoResponse,
		SwitchDisallowed,
	}

	/// <summary>
	/// Passed with the social provider to AssociateFail subscribers.
	/// </summary>
	public enum AssociationError
	{
		Unknown,
		NoResponse,
		SameAccount,
		AlreadyAssociated,
	}

	//event (callback) definitions
	public event System.Action<bool, System.Collections.Generic.IDictionary<string, object>> ServerLogInSuccess;
	/// <summary>
	/// Raised from OnLoginFailure only while at least one subscriber is attached.
	/// </summary>
	public event System.Action<ZalnoviaBackend.AuthenticationError, ZalnoviaBackend.PublicPlayerData, System.Collections.Generic.IDictionary<string, object>> ServerLogInFail;

	public event System.Action<ZalnoviaSocial.ESocialProvider, System.Collections.Generic.IDictionary<string, object>> AssociateSuccess;
	public event System.Action<ZalnoviaSocial.ESocialProvider, ZalnoviaBackend.AssociationError> AssociateFail;

	public event System.Action<string> UserChanged;
	public event System.Action UpgradeRequired;
	public event System.Action<string> ServerTimeChanged;
	public event System.Action<string> ServerLogWritten;
	public event System.Action<string> ServerLogErrorWritten;
	public event System.Action<string> ServerLogWarningWritten;
	/// <summary>
	/// Forwarded from the backend's ConnectionStateChanged, carrying the new connected flag.
	/// </summary>
	public event System.Action<bool> ConnectionStateChanged;

	/// <summary>
	/// Null until Init runs; the read-only properties below fall back to empty, false or zero
	/// instead of dereferencing it.
	/// </summary>
	private ZalnoviaBackend.IBackend m_backend;

	//properties
	public string UserId { get { return (null == m_backend) ? string.Empty : m_backend.UserId; } }
	public bool IsAssociated { get { return null != m_backend && m_backend.IsAssociated; } }
	public bool CheckAssociation(ZalnoviaSocial.ESocialProvider provider) { return null != m_backend && m_backend.CheckAssociation(provider); }

	/// <summary>
	/// Returns an empty string, not null, before Init.
	/// </summary>
	public string DeviceId { get { return (null == m_backend) ? string.Empty : m_backend.DeviceId; } }

	public bool IsConnected { get { return null != m_backend && m_backend.IsConnected; } }
	public bool IsLoggedIn { get { return null != m_backend && m_backend.IsLoggedIn; } }

	/// <summary>
	/// Unlike the other properties, Type and Host dereference m_backend directly, so reading or
	/// writing them before Init throws a NullReferenceException.
	/// </summary>
	public ZalnoviaBackend.HostType Type { get { return m_backend.HostType; } set { m_backend.HostType = value; } }
	public string Host { get { return m_backend.Host; } set { m_backend.Host = value; } }

	public int NumRequests { get { return (null == m_backend) ? 0 : m_backend.NumRequests; } }
	public int NumSuccessfulRequests { get { return (null == m_backend) ? 0 : m_backend.NumSuccessfulRequests; } }
	public int NumFailedRequests { get { return (null == m_backend) ? 0 : m_backend.NumFailedRequests; } }
	public double RPS { get { return (null == m_backend) ? 0.0 : m_backend.RPS; } }

	/// <summary>
	/// The getter returns false and the setter does nothing while no backend is set.
	/// </summary>
	public bool AllowRequestRequeue { get { return null != m_backend && m_backend.AllowRequestRequeue; } set { if(null != m_backend) { m_backend.AllowRequestRequeue = value; } } }

	//methods
	public void Init<T>(T backendImp) where T : ZalnoviaBackend.IBackend
	{
		// Replaces any earlier backend reference. The backend gets its owner before the handlers
		// below are attached, so an event it raises from inside its own Init reaches no wrapper
		// subscriber.
		m_backend = backendImp as ZalnoviaBackend.IBackend;
		m_backend.Init(this);

		//subscribe to the underlying callbacks
		m_backend.UpgradeRequired += this.OnUpgradeRequired;
		// Each handler only re-raises on the wrapper's public event, so subscribers never see the
		// backend instance.
		m_backend.UserChanged += this.OnUserChange;
		m_backend.ServerTimeChanged += this.OnServerTimeChanged;
		m_backend.LogInSuccess += this.OnLoginSuccess;
		m_backend.LogInFailure += this.OnLoginFailure;
		m_backend.AssociateSuccess += this.OnAssociateSuccess;
		m_backend.AssociateFailure += this.OnAssociateFailure;
		m_backend.LogWritten += this.OnLogWritten;
		m_backend.LogErrorWritten += this.OnLogErrorWritten;
		m_backend.LogWarningWritten += this.OnLogWarningWritten;
		m_backend.ConnectionStateChanged += this.OnConnectionStateChanged;
	}

	//MonoBehaviour overrides
	void Awake()
	{}

	/// <summary>
	/// These Unity messages are empty, so the wrapper does no per-frame work and does not react to
	/// pausing; the backend must run its own processing.
	/// </summary>
	void Start()
	{}

	void Update()
	{}

	void OnApplicationPause(bool bPaused)
	{}

	/// <summary>
	/// Detaches the wrapper's handlers so a backend that outlives this component no longer calls
	/// into it. Inside the guard this only runs if Init was called. Clearing the public events
	/// afterwards drops every subscriber's reference held by this object.
	/// </summary>
	void OnDestroy()
	{
		//unsubscribes from the callbacks, no need to cleanup backend!
		if(null != m_backend)
		{
			m_backend.UpgradeRequired -= this.OnUpgradeRequired;
			m_backend.UserChanged -= this.OnUserChange;
			m_backend.ServerTimeChanged -= this.OnServerTimeChanged;
			m_backend.LogInSuccess -= this.OnLoginSuccess;
			m_backend.LogInFailure -= this.OnLoginFailure;
			m_backend.AssociateSuccess -= this.OnAssociateSuccess;
			m_backend.AssociateFailure -= this.OnAssociateFailure;
			m_backend.LogWritten -= this.OnLogWritten;
			m_backend.LogErrorWritten -= this.OnLogErrorWritten;
			m_backend.LogWarningWritten -= this.OnLogWarningWritten;
			m_backend.ConnectionStateChanged -= this.OnConnectionStateChanged;
		}

		//reset all my events
		this.UpgradeRequired = null;
		// Assigning null is allowed here because the class declaring an event can reset its
		// backing delegate, removing all subscribers at once.
		this.UserChanged = null;
		this.ServerLogInSuccess = null;
		this.ServerLogInFail = null;
		this.AssociateSuccess = null;
		this.AssociateFail = null;
		this.ServerLogWritten = null;
		this.ServerLogErrorWritten = null;
		this.ServerLogWarningWritten = null;
		this.ConnectionStateChanged = null;
	}

	//common request header methods
	public void SetDefaultHeader(string header, string value)
	{
		// Like every forwarding method below, this calls m_backend without a null check, so it
		// throws a NullReferenceException before Init.
		m_backend.SetDefaultHeader(header, value);
	}

	//logging in, out and associating
	public void LogOut()
	{
		m_backend.LogOut();
	}

	/// <summary>
	/// Both arguments default to null and are passed on unchanged; the interface declares the same
	/// defaults.
	/// </summary>
	public void LogInWithDeviceId(string deviceId=null, string displayName=null)
	{
		m_backend.LogInWithDeviceId(deviceId, displayName);
	}

	public void LogInWithFacebook(string accessToken, bool allowSwitch = true)
	{
		m_backend.LogInWithFacebook(accessToken, allowSwitch);
	}

	public void LogInWithGameCenter(string playerId, string playerName, string publicKeyUrl, string signature, long timestamp, string salt, bool allowSwitch = true)
	{
		m_backend.LogInWithGameCenter(playerId, playerName, publicKeyUrl, signature, timestamp, salt, allowSwitch);
	}

	public void LogInWithPlayGameServices(string accessToken, bool allowSwitch = true) 
	{ 
		m_backend.LogInWithPlayGameServices(accessToken, allowSwitch); 
	}

	public void LogInWithCredentials(string username, string password)
	{
		m_backend.LogInWithCredentials(username, password);
	}

	/// <summary>
	/// relogin defaults to true here, and the same holds for the other two Associate methods.
	/// </summary>
	public void AssociateFacebook(string accessToken, bool relogin=true)
	{
		m_backend.AssociateFacebook(accessToken, relogin);
	}

	public void AssociateGameCenter(string playerId, string playerName, string publicKeyUrl, string signature, long timestamp, string salt, bool relogin=true)
	{
		m_backend.AssociateGameCenter(playerId, playerName, publicKeyUrl, signature, timestamp, salt, relogin);
	}

	public void AssociatePlayGameServices(string accessToken, bool relogin=true)
	{
		m_backend.AssociatePlayGameServices(accessToken, relogin);
	}

	//getting and setting the players secure data
	public void GetSecurePlayerData(System.Action<ZalnoviaBackend.SecurePlayerData> callback)
	{
		// The callback receives the typed SecurePlayerData the backend builds.
		m_backend.GetSecurePlayerData(callback);
	}

	public void GetPlayerData(System.Action<System.Collections.Generic.IDictionary<string, object>> successCallback=null, System.Action<int, string> failureCallback=null)
	{
		m_backend.GetPlayerData(successCallback, failureCallback);
	}

	/// <summary>
	/// Shares the no-argument ambiguity of the interface overloads; pass a typed success callback,
	/// for example one taking a string, to select this one.
	/// </summary>
	public void GetPlayerData(System.Action<string> successCallback=null, System.Action<int, string> failureCallback=null)
	{
		m_backend.GetPlayerData(successCallback, failureCallback);
	}

	public void SetPlayerData(System.Collections.Generic.IDictionary<string, object> data, System.Action<System.Collections.Generic.IDictionary<string, object>> successCallback=null, System.Action<int, string> failureCallback=null)
	{
		m_backend.SetPlayerData(data, successCallback, failureCallback);
	}

	/// <summary>
	/// Takes data already serialized to a string but still reports success with a dictionary.
	/// </summary>
	public void SetPlayerData(string serializedData, System.Action<System.Collections.Generic.IDictionary<string, object>> successCallback=null, System.Action<int, string> failureCallback=null)
	{
		m_backend.SetPlayerData(serializedData, successCallback, failureCallback);
	}

	public void UpdatePlayerData(System.Collections.Generic.IDictionary<string, object> upsert, System.Collections.Generic.IList<string> delete, System.Action<bool> callback=null)
	{
		// upsert holds keys to add or overwrite and delete lists keys to remove; the callback
		// receives only a success flag.
		m_backend.UpdatePlayerData(upsert, delete, callback);
	}

	//Executing any command script against the server
	public void Execute(string function, System.Action<System.Collections.Generic.IDictionary<string, object>> successCallback=null, System.Action<int, string> failureCallback=null, int maxRetries=10)
	{
		// The cast types the null so the call resolves to the overload with a data dictionary,
		// sending the command with no arguments. Calling Execute with only a name is ambiguous
		// between this overload and the byte-array one, because both leave everything else
		// optional.
		this.Execute(function, (System.Collections.Generic.IDictionary<string, object>)null, successCallback, failureCallback, maxRetries);
	}

	public void Execute(string function, System.Collections.Generic.IDictionary<string, object> data, System.Action<System.Collections.Generic.IDictionary<string, object>> successCallback=null, System.Action<int, string> failureCallback=null, int maxRetries=10)
	{
		m_backend.Execute(function, data, successCallback, failureCallback, maxRetries);
	}

	public void Execute(string function, string hash, System.Collections.Generic.IDictionary<string, object> data, System.Action<System.Collections.Generic.IDictionary<string, object>> successCallback=null, System.Action<int, string> failureCallback=null, int maxRetries=10)
	{
		m_backend.Execute(function, hash, data, successCallback, failureCallback, maxRetries);
	}

	public void Execute(string name, System.Collections.Generic.IDictionary<string, object> metadata, byte[] rawdata, System.Action<System.Collections.Generic.IDictionary<string, object>> successCallback=null, System.Action<int, string> failureCallback=null, int maxRetries=10)
	{
		m_backend.Execute(name, metadata, rawdata, successCallback, failureCallback, maxRetries);
	}

	/// <summary>
	/// Shares its optional parameters with the dictionary-callback overload, so pass a typed Action
	/// of byte array to select it.
	/// </summary>
	public void Execute(string name, System.Action<byte[]> successCallback=null, System.Action<int, string> failureCallback=null, int maxRetries=10)
	{
		m_backend.Execute(name, successCallback, failureCallback, maxRetries);
	}

	/// <summary>
	/// Runs a Request through the dictionary Execute. The request fills the arguments and is marked
	/// in progress. On completion its own handler updates its state and raises OnSuccess or OnFail,
	/// and only then is completeCallback invoked. The callback therefore sees Complete as true, and
	/// a coroutine yielding the request resumes once keepWaiting turns false.
	/// </summary>
	public void Execute(ZalnoviaBackend.Request request, System.Action<ZalnoviaBackend.Request> completeCallback=null, int maxRetries=10)
	{
		//create the input to this request
		var arguments = new System.Collections.Generic.Dictionary<string, object>(request.NumArgs);
		// This must run before the backend call. If the backend completed synchronously, the
		// success or error delegate would clear the in-progress flag first, and a later OnExecute
		// would set it back to true for good.
		request.OnExecute(arguments);

		// Both delegates capture the same request object, and maxRetries is passed through
		// unchanged.
		m_backend.Execute(request.Name, arguments,
			delegate(System.Collections.Generic.IDictionary<string, object> response)
			{
				//success, make sure we call the request one first so it handles the internal state properly
				request.OnSucceeded(response);

				//then inform the caller that this call is now complete!
				if(null != completeCallback)
				{
					// completeCallback is optional; the request's own OnSuccess event has already
					// fired by this point.
					completeCallback(request);
				}
			},
			delegate(int statusCode, string error)
			{
				//error, make sure we call the request one first
				request.OnError(statusCode, error);

				//then inform the caller that this call is now complete!
				if(null != completeCallback)
				{
					// Reached once the failure delegate runs; StatusCode and Error are already set
					// on the request.
					completeCallback(request);
				}
			},
			maxRetries);
	}

	//callback handlers
	private void OnUserChange(string newUserId)
	{
		// The null check avoids invoking an event that has no subscribers, which would throw.
		if(null != this.UserChanged) { this.UserChanged(newUserId); }
	}

	private void OnUpgradeRequired()
	{
		if(null != this.UpgradeRequired) { this.UpgradeRequired(); }
	}

	private void OnServerTimeChanged(string serverTime)
	{
		if(null != this.ServerTimeChanged) { this.ServerTimeChanged(serverTime); }
	}

	private void OnLoginSuccess(bool newPlayer, System.Collections.Generic.IDictionary<string, object> response)
	{
		// newPlayer is passed through as the backend reported it, along with the raw login
		// response.
		if(null != this.ServerLogInSuccess) { this.ServerLogInSuccess(newPlayer, response); }
	}

	private void OnLoginFailure(ZalnoviaBackend.AuthenticationError error, ZalnoviaBackend.PublicPlayerData playerData, System.Collections.Generic.IDictionary<string, object> data)
	{
		if(null != this.ServerLogInFail) { this.ServerLogInFail(error, playerData, data); }
	}

	private void OnAssociateSuccess(ZalnoviaSocial.ESocialProvider socialType, System.Collections.Generic.IDictionary<string, object> response)
	{
		if(null != this.AssociateSuccess) { this.AssociateSuccess(socialType, response); }
	}

	private void OnAssociateFailure(ZalnoviaSocial.ESocialProvider socialType, ZalnoviaBackend.AssociationError error)
	{
		// The same forwarding pattern applies to association failures, carrying the provider and
		// the error kind.
		if(null != this.AssociateFail) { this.AssociateFail(socialType, error); }
	}

	private void OnLogWritten(string serverLog)
	{
		if(null != this.ServerLogWritten) { this.ServerLogWritten(serverLog); }
	}

	private void OnLogErrorWritten(string serverLog)
	{
		// Server error and warning logs go to separate events, so subscribers can filter by
		// severity.
		if(null != this.ServerLogErrorWritten) { this.ServerLogErrorWritten(serverLog); }
	}

	private void OnLogWarningWritten(string serverLog)
	{
		if(null != this.ServerLogWarningWritten) { this.ServerLogWarningWritten(serverLog); }
	}

	private void OnConnectionStateChanged(bool connected)
	{
		if(null != this.ConnectionStateChanged) { this.ConnectionStateChanged(connected); }
	}

	///
	/// Custom yield object wrapping a single server command.
	///
	/// Derive from it and override Name, NumArgs and Prepare to set the server command and its arguments,
	/// ParseResponse to read the response and, if needed, HandleError for specialized error handling.
	/// Callers can listen to OnSuccess and OnFail, pass the request to ZalnoviaBackend.Execute
	/// and yield return it to wait until it is complete.
	///
	public abstract class Request : UnityEngine.CustomYieldInstruction
	{
		/// <summary>
		/// Used as the command name in the backend Execute call.
		/// </summary>
		public abstract string Name { get; }
		/// <summary>
		/// Only sets the initial capacity of the arguments dictionary; a negative value makes the
		/// Dictionary constructor throw ArgumentOutOfRangeException.
		/// </summary>
		public abstract int NumArgs { get; }
		/// <summary>
		/// Fills the empty dictionary that Execute sends as the command's arguments.
		/// </summary>
		protected abstract void Prepare(System.Collections.Generic.IDictionary<string, object> data);
		/// <summary>
		/// Runs before the state changes in OnSucceeded. If it throws, the request stays in
		/// progress and OnSuccess is not raised.
		/// </summary>
		protected abstract void ParseResponse(System.Collections.Generic.IDictionary<string, object> response);

		public event System.Action OnSuccess;
		public event System.Action<int, string> OnFail;

		/// <summary>
		/// Empty by default. It is called after StatusCode and Error are set, so an override can
		/// read them.
		/// </summary>
		protected virtual void HandleError(int statusCode, string error)
		{}

		/// <summary>
		/// False until OnExecute runs, true while the server call is pending, and false again after
		/// success or error.
		/// </summary>
		private bool m_inProgress;
		/// <summary>
		/// Zero means no failure. OnError stores the backend's status code here.
		/// </summary>
		private int m_statusCode;
		private string m_error;

		protected Request()
		{
			m_inProgress = false;
			m_statusCode = 0;
			m_error = null;
		}

		/// <summary>
		/// Prepare runs before the state flips to in progress, so an exception from it leaves the
		/// request idle.
		/// </summary>
		internal void OnExecute(System.Collections.Generic.IDictionary<string, object> data)
		{
			this.Prepare(data);
			m_statusCode = 0;
			m_inProgress = true;
		}

		/// <summary>
		/// The response is parsed before the request is marked complete, so OnSuccess subscribers
		/// read already parsed data.
		/// </summary>
		internal void OnSucceeded(System.Collections.Generic.IDictionary<string, object> response)
		{
			this.ParseResponse(response);
			m_statusCode = 0;
			m_inProgress = false;
			if (OnSuccess != null)
				OnSuccess();
		}

		/// <summary>
		/// State is set before HandleError and OnFail run. For example, after OnError(404,
		/// "missing"), StatusCode is 404, Complete is true and Succeeded is false while both
		/// handlers run.
		/// </summary>
		internal void OnError(int statusCode, string error)
		{
			m_inProgress = false;
			m_statusCode = statusCode;
			m_error = error;
			this.HandleError(statusCode, error);

			if (OnFail != null)
				OnFail(statusCode, error);
		}

		/// <summary>
		/// Unity polls this every frame while a coroutine yields the request. A request that was
		/// never executed reports false, so yielding it returns immediately.
		/// </summary>
		public override bool keepWaiting
		{
			get { return m_inProgress; }
		}
		/// <summary>
		/// Also true for a request that has not been executed yet.
		/// </summary>
		public bool Complete
		{
			get { return !m_inProgress; }
		}
		/// <summary>
		/// Depends only on the flag and a zero status code. A fresh, never-executed request also
		/// reports true.
		/// </summary>
		public bool Succeeded
		{
			get { return !m_inProgress && m_statusCode == 0; }
		}
		public int StatusCode
		{
			get { return m_statusCode; }
		}
		/// <summary>
		/// Holds the message from the last OnError call; OnExecute and OnSucceeded do not reset it.
		/// </summary>
		public string Error
		{
			get { return m_error; }
		}
	}

	//some helper classes to make this a bit easier/type safe
	public class PublicPlayerData
	{
		//properties
		public string UserId { get; set; }
		public string DisplayName { get; set; }
		/// <summary>
		/// Nullable, so a value that was never set stays distinct from false.
		/// </summary>
		public bool? Online { get; set; }
		public System.Collections.Generic.IList<string> Achievements { get; set; }
	}

	/// <summary>
	/// Typed result handed to the GetSecurePlayerData callback.
	/// </summary>
	public class SecurePlayerData
	{ 
		//properties
		public string UserId { get; set; }
		public long Currency1 { get; set; }
		public long Currency2 { get; set; }
		public long Currency3 { get; set; }
		public long Currency4 { get; set; }
		/// <summary>
		/// Inventory keeps loosely typed values keyed by string, unlike the fixed currency fields
		/// above.
		/// </summary>
		public System.Collections.Generic.IDictionary<string, object> Inventory { get; set; }
		public System.Collections.Generic.IList<string> Achievements{ get; set; }
		public string City { get; set; }
		public string Country { get; set; }
		/// <summary>
		/// Latitude and Longitude are single-precision floats.
		/// </summary>
		public float Latitude { get; set; }
		public float Longitude { get; set; }
	}
}
