/*
 * Exposes fixed bundle identity strings and a singleton that puts recording and broadcasting
 * providers behind one interface. Awake scans this component's instance fields by reflection and
 * registers every non-null IBroadcastProvider whose IsActive is true in a dictionary keyed by Id.
 * It then calls Awake on each registered provider. Every public query or action takes an
 * EBroadcastProvider bit mask, visits the registered providers whose Id shares a bit with it, and
 * either forwards the call or ORs their answers. With ReplayKitProvider as shown, IsActive is
 * false, so nothing is registered, queries return false and actions do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// These are static readonly rather than const, so they are read at run time instead of being
/// copied into calling assemblies.
/// </summary>
public static class ZalnoviaBundleInfo
{
	public static readonly string productName = "ZalnoviaPlatformDistribution";
	public static readonly string identifier = "com.hutchgames.hpd";
	public static readonly string version = "0.1";
}

/// <summary>
/// Reached through Get from ZalnoviaSingleton, as ReplayKitProvider.Settings does.
/// </summary>
public class ZalnoviaBroadcast : ZalnoviaSingleton<ZalnoviaBroadcast>
{
	#region Static
	/// <summary>
	/// A delegate for when the recording process succeeded or failed.
	/// </summary>
	[NonSerialized]
	public static System.Action <bool, RecordError> OnRecordingStarted;
	/// <summary>
	/// Each callback is a static field, so a subscriber stays attached across singleton instances
	/// until it is removed. Raising one with no subscribers needs a null check, as PreviewRecording
	/// does.
	/// </summary>
	[NonSerialized]
	public static System.Action <bool, RecordError> OnRecordingStopped;
	[NonSerialized]
	public static System.Action <bool> OnShowPreview;
	[NonSerialized]
	public static System.Action <List <string>> OnPreviewFinished;

	[NonSerialized]
	public static System.Action OnBroadcastStartRequested;
	[NonSerialized]
	public static System.Action <bool, RecordError> OnBroadcastUIComplete;
	[NonSerialized]
	public static System.Action <bool, RecordError> OnBroadcastStarted;
	[NonSerialized]
	public static System.Action <bool, RecordError> OnBroadcastStopped;

	/// <summary>
	/// Error codes carried as the second argument of the recording and broadcast callbacks. None is
	/// zero and every other value is negative.
	/// </summary>
	public enum RecordError
	{
		None = 0,
		Unknown = -5800,

		UserDeclined = -5801,
		/// <summary>
		/// Recording is disabled on this platform. Probably due to parental controls.
		/// </summary>
		Disabled = -5802,
		/// <summary>
		/// Failed to record because the microphone was enabled and broadcasting was not resumed before trying to stop.
		/// </summary>
		FailedToStart = -5803,

		/// <summary>
		/// Failed to record for any reason unknown at this time.
		/// </summary>
		Failed = -5804,
		/// <summary>
		/// Failed to record because the device doesn’t have enough storage space.
		/// </summary>
		InsufficientStorage = -5805,
		/// <summary>
		/// Failed to record because an OS event interrupted recording. For example, an incoming phone call interrupted recording.
		/// </summary>
		Interrupted = -5806,
		/// <summary>
		/// Failed to record because of a rotation event, API session, or broadcast failed to shut down properly.
		/// </summary>
		ContentResize = -5807,
		/// <summary>
		/// Failed to record or broadcast because an API session is no longer valid.
		/// </summary>
		BroadcastInvalidSession = -5808,
		/// <summary>
		/// Failed to record because the device used too much energy and went into a low power state.
		/// </summary>
		SystemDormancy = -5809
	}

	/// <summary>
	/// Bit flags: each provider owns one bit, so masks combine with |, and a registered Id matches
	/// a mask when (Id &amp; mask) != 0. k_eAll sets bits 0 to 27, which covers both named
	/// providers. k_eNone matches nothing, so passing it makes queries return false and actions do
	/// nothing.
	/// </summary>
	public enum EBroadcastProvider
	{
		k_eNone			= 0,
		k_eReplayKit	= 1 << 0,
		k_eEveryPlay	= 1 << 1,
		k_eAll			= 0x0FFFFFFF
	}
	#endregion


	/// <summary>
	/// Contract for every provider. ZalnoviaBroadcast forwards its own Awake, OnDestroy and
	/// OnApplicationFocus to registered providers, and its public methods call the remaining
	/// members after filtering by Id.
	/// </summary>
	public interface IBroadcastProvider
	{
		EBroadcastProvider	Id
		{get;}

		/// <summary>
		/// Checked once, in AddProvider. A provider reporting false is never registered, so
		/// ZalnoviaBroadcast never reaches its other members.
		/// </summary>
		bool IsActive 
		{
			get;
		}

		void Awake();
		void OnDestroy();
		void OnApplicationFocus(bool bIsFocused);

		bool IsAvailable();
		bool IsMicrophoneEnabled();

		bool IsRecording();

		bool IsBroadcastingAvailable();
		bool IsBroadcasting();
		bool IsPaused();

		void StartRecording(bool bEnableMic);
		void StopRecording(bool bPreviewImmediately = false);
		void DiscardRecording();
		void PreviewRecording();
		void ShowBroadcastUI(bool bAutoStart = true);
		void StartBroadcast();
		void StopBroadcast();
		void PauseBroadcast();
		void ResumeBroadcast();
	}

	/// <summary>
	/// Each status query here returns a fixed false and logs that answer when m_replayKitLogging is
	/// set. The action methods test those queries before doing anything, so their guarded log lines
	/// are not reached.
	/// </summary>
	[Serializable]
	public class ReplayKitProvider : IBroadcastProvider
	{
		#region Fields
		[Header("ReplayKit")]
		public bool m_replayKitActive = false;
		public bool m_replayKitLogging = false;
		#endregion //Field

		#region Properties
		private ZalnoviaBroadcast Settings
		{
			get {return ZalnoviaBroadcast.Get;}
		}

		public EBroadcastProvider Id
		{
			get{return EBroadcastProvider.k_eReplayKit; }
		}
		/// <summary>
		/// Always false, so AddProvider skips this provider and ZalnoviaBroadcast's dictionary
		/// never holds it.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return false;
			}
		}
		#endregion //Properties

		public void Awake()
		{
			if(m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: ReplayKit enabled.");
			}
		}


		public void OnDestroy()
		{
		}

		/// <summary>
		/// Acts only on focus loss: a recording that is not also a broadcast is stopped without
		/// preview, then any live broadcast is stopped. Gaining focus does nothing.
		/// </summary>
		public void OnApplicationFocus(bool focused)
		{
			if(!focused)
			{
				if(IsAvailable())
				{
					// Recording is left alone while broadcasting; the broadcast block below
					// handles that case.
					if(IsRecording() && IsBroadcasting() == false)
					{
						StopRecording(false);
						if(m_replayKitLogging)
						{
							ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Stopped recording as application has lost focus.");
						}
					}
				}
				if(IsBroadcastingAvailable())
				{
					if(IsBroadcasting())
					{
						StopBroadcast();
						if(m_replayKitLogging)
						{
							ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Stop broadcasting as application has paused.");
						}
					}
				}
			}
		}

		/// <summary>
		/// Same shutdown as on focus loss, except recording is stopped even during a broadcast. It
		/// is not an IBroadcastProvider member and ZalnoviaBroadcast has no matching handler, so it
		/// runs only when called on this object directly.
		/// </summary>
		public void OnApplicationQuit()
		{
			if(IsAvailable())
			{
				if(IsRecording())
				{
					StopRecording(false);
					if(m_replayKitLogging)
					{
						ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Stopped recording as application has quit.");
					}
				}
			}
			if(IsBroadcastingAvailable())
			{
				if(IsBroadcasting())
				{
					StopBroadcast();
					if(m_replayKitLogging)
					{
						ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Stop broadcasting as application has quit.");
					}
				}
			}
		}

		#region Recording

		/// <summary>
		/// Logs on every call when logging is on. The action methods below chain several of these
		/// queries, so they write one log line per query they evaluate.
		/// </summary>
		public bool IsAvailable()
		{
			bool bRes = false;
			
			if(m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is ReplayKit Available = '" + bRes + "'.");
			}
			
			return bRes;
		}
		
		public bool IsMicrophoneEnabled()
		{
			bool bRes = false;

			if(m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is Microphone Enabled = '" + bRes + "'.");
			}

			return bRes;
		}

		public bool IsRecording()
		{
			bool bRes = false;
			if(m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is Recording = '" + bRes + "'.");
			}
			
			return bRes;
		}

		/// <summary>
		/// Starts the recording.
		/// </summary>
		/// <param name="bEnableMic">Enables the broadcast microphone.</param>
		public void StartRecording(bool bEnableMic)
		{
			// Proceeds only when available and not already recording. Given the fixed answers
			// above, it does nothing beyond the query logging.
			if(IsAvailable() && IsRecording() == false)
			{
				if(m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Start Recording.");
				}
			}
		}

		/// <summary>
		/// Stops the recording.
		/// </summary>
		/// <param name="bPreviewImmediately">Shows the preview UI as soon as recording is stopped.</param>
		public void StopRecording(bool bPreviewImmediately = false)
		{
			if(IsAvailable() && IsRecording())
			{
				if(m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Stop Recording.");
				}
			}
		}

		/// <summary>
		/// Discards the recording.
		/// </summary>
		public void DiscardRecording()
		{
			// Discard, like preview, requires that recording has already stopped.
			if(IsAvailable() && IsRecording() == false)
			{
				if(m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Discard Recording.");
				}
			}
		}

		/// <summary>
		/// Shows the preview.
		/// </summary>
		public void PreviewRecording()
		{
			// Stays false, so listeners always receive a failed preview.
			bool bSuccess = false;

			if(IsAvailable() && IsRecording() == false)
			{
				if(m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Preview Recording.");
				}
			}

			// The callback fires whether or not the guard passed. The null check avoids a
			// NullReferenceException when nobody has subscribed.
			if(OnShowPreview != null)
			{
				OnShowPreview(bSuccess);
			}
		}

		/// <summary>
		/// Determines whether this instance is camera enabled.
		/// </summary>
		/// <returns><c>true</c> if this instance is camera enabled; otherwise, <c>false</c>.</returns>
		public bool IsCameraEnabled()
		{
			// IsCameraEnabled, SetCameraEnabled and SetCameraRect are not IBroadcastProvider
			// members. They can only be reached through the public m_replayKitProvider field, not
			// through ZalnoviaBroadcast's mask methods.
			bool bRes = false;
			if(m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is ReplayKit camera enabled = '" + bRes + "'.");
			}
			
			return bRes;
		}

		/// <summary>
		/// Sets the camera enabled.
		/// </summary>
		/// <param name="bEnableCamera">Hides the camera preview when set to false.</param>
		public void SetCameraEnabled(bool bEnableCamera)
		{
			if(IsAvailable())
			{
				if(m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Camera preview " + (bEnableCamera == false ? "disabled" : "enabled"));
				}
			}
		}

		/// <summary>
		/// Sets the camera rect.
		/// </summary>
		/// <param name="left">Left.</param>
		/// <param name="top">Top.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public void SetCameraRect(int left, int top, int width, int height)
		{
			if (IsAvailable())
			{
				if(m_replayKitLogging)
				{
					// Logged as left,top:widthxheight, e.g. 10,20:320x240.
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Setting rect of camera preview to " + left + "," + top + ":" + width + "x" + height);
				}
			}
		}
		#endregion //Recording

		#region Broadcasting
		public bool IsBroadcastingAvailable()
		{
			bool bRes = false;
			if(m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is ReplayKit broadcasting available = '" + bRes + "'.");
			}
			return bRes;
		}

		public void ShowBroadcastUI(bool bAutoStart = true)
		{
			// Showing the UI and starting a broadcast both require that no recording and no
			// broadcast are in progress. bAutoStart is only logged here.
			if(IsAvailable() && IsRecording() == false && IsBroadcasting() == false)
			{
				if(m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Showing native broadcast UI. AutoStart= " + bAutoStart);
				}
			}
		}

		public void StartBroadcast()
		{
			if(IsAvailable() && IsRecording() == false && IsBroadcasting() == false)
			{
				if(m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Starting broadcast");
				}
			}
		}
		
		public void StopBroadcast()
		{
			// Stopping checks only that a broadcast is live, not whether it is paused.
			if(IsAvailable() && IsBroadcasting())
			{
				if(m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Stopping broadcast");
				}
			}
		}

		public bool IsBroadcasting()
		{
			bool bRes = false;
			if(m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is Broadcasting = '" + bRes + "'.");
			}

			return bRes;
		}

		public void PauseBroadcast()
		{
			// Pause requires a live, unpaused broadcast and resume requires a live, paused one, so
			// repeated calls of either are ignored.
			if(IsAvailable() && IsBroadcasting() && IsPaused() == false)
			{
				if(m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Pausing broadcast");
				}
			}
		}

		public void ResumeBroadcast()
		{
			if(IsAvailable() && IsBroadcasting() && IsPaused())
			{
				if(m_replayKitLogging)
				{
					ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Resuming broadcast");
				}
			}
		}

		public bool IsPaused()
		{
			bool bRes = false;

			if(m_replayKitLogging)
			{
				ZalnoviaCore.Log("ZalnoviaBroadcast[ReplayKit]: Is Paused = '" + bRes + "'.");
			}

			return bRes;
		}
		#endregion //Broadcasting
	}

	#region Fields
	/// <summary>
	/// Union of the Ids of every registered provider, built by AddProvider; e.g. registering Ids 1
	/// and 2 gives 3.
	/// </summary>
	private EBroadcastProvider m_eProvidersActive;

	/// <summary>
	/// Registered providers keyed by Id. It is null until Awake runs, so calling any public method
	/// before then throws NullReferenceException in its foreach.
	/// </summary>
	private Dictionary < EBroadcastProvider, IBroadcastProvider > m_broadcastProviders;

	/// <summary>
	/// Found by the reflection scan in Awake rather than referenced by name. If it holds null, the
	/// scan skips it.
	/// </summary>
	public ReplayKitProvider	m_replayKitProvider;
	#endregion //Fields

	#region Init
	/// <summary>
	/// All providers are registered first and only then woken, so each provider's Awake runs after
	/// m_broadcastProviders is complete.
	/// </summary>
	void Awake()
	{
		m_broadcastProviders = new Dictionary < EBroadcastProvider, IBroadcastProvider > ();

		// Scans public and non-public instance fields of the runtime type. Type.GetFields does not
		// return private fields declared on base classes, so a provider there must be non-private
		// to be found.
		System.Reflection.FieldInfo [] fields = this.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		foreach(var field in fields)
		{
			// Tests the declared field type, not the value. A field typed as object that holds a
			// provider is skipped, and the dictionary field itself does not match.
			if(typeof(IBroadcastProvider).IsAssignableFrom(field.FieldType))
			{
				// An unassigned field yields null, which AddProvider ignores.
				AddProvider(field.GetValue(this) as IBroadcastProvider);
			}
		}

		foreach(var provider in m_broadcastProviders)
		{
			provider.Value.Awake();
		}
	}

	private void AddProvider(IBroadcastProvider provider)
	{
		// Null and inactive providers are dropped before the mask or the dictionary is touched.
		if(provider == null || provider.IsActive == false)
		{
			return;
		}

		m_eProvidersActive |= provider.Id;
		// Dictionary.Add throws ArgumentException if two active providers report the same Id,
		// which aborts the rest of Awake.
		m_broadcastProviders.Add(provider.Id, provider);
	}
	#endregion //Init

	#region Lifecycle
	void OnDestroy()
	{
		foreach(var provider in m_broadcastProviders)
		{
			provider.Value.OnDestroy();
		}
	}

	/// <summary>
	/// Both focus gain and focus loss are passed on, in dictionary order; each provider decides
	/// what to do with the flag.
	/// </summary>
	void OnApplicationFocus(bool bIsFocused)
	{
		foreach(var provider in m_broadcastProviders)
		{
			provider.Value.OnApplicationFocus(bIsFocused);
		}
	}
	#endregion //Lifecycle

	#region Public
	/// <summary>
	/// Shared by all Is* methods: visit providers whose Id shares a bit with eProviders and OR
	/// their answers. The result is true if any matching provider says true, and false when none
	/// match. Example: eProviders = k_eReplayKit (1) matches key 1 since 1 &amp; 1 = 1, but would
	/// skip a k_eEveryPlay key (2) since 2 &amp; 1 = 0.
	/// </summary>
	public bool IsAvailable(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		bool bRes = false;
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				// |= does not short-circuit, so every matching provider is still queried (and
				// logs) after one has answered true.
				bRes |= provider.Value.IsAvailable();
			}
		}

		return bRes;
	}

	public bool IsMicrophoneEnabled(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		bool bRes = false;
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				bRes |= provider.Value.IsMicrophoneEnabled();
			}
		}
		
		return bRes;
	}

	#region Recording
	public bool IsRecording(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		bool bRes = false;
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				bRes |= provider.Value.IsRecording();
			}
		}
		
		return bRes;
	}

	/// <summary>
	/// Shared by the action methods: the call is forwarded to each matching provider, which applies
	/// its own guards. Nothing reports back whether any provider acted.
	/// </summary>
	public void StartRecording(bool bEnableMic, EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				provider.Value.StartRecording(bEnableMic);
			}
		}
	}

	/// <summary>
	/// bPreviewImmediately is passed unchanged to each matching provider.
	/// </summary>
	public void StopRecording(bool bPreviewImmediately = false, EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				provider.Value.StopRecording(bPreviewImmediately);
			}
		}
	}

	public void DiscardRecording(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				provider.Value.DiscardRecording();
			}
		}
	}

	public void PreviewRecording(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				provider.Value.PreviewRecording();
			}
		}
	}
	#endregion //Recording

	#region Broadcasting
	public bool IsBroadcastingAvailable(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		bool bRes = false;

		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				bRes |= provider.Value.IsBroadcastingAvailable();
			}
		}

		return bRes;
	}

	/// <summary>
	/// bAutoStart is passed unchanged to each matching provider.
	/// </summary>
	public void ShowBroadcastUI(bool bAutoStart = true, EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				provider.Value.ShowBroadcastUI(bAutoStart);
			}
		}
	}

	public void StartBroadcast(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				provider.Value.StartBroadcast();
			}
		}
	}

	public void StopBroadcast(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				provider.Value.StopBroadcast();
			}
		}
	}

	public bool IsBroadcasting(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		bool bRes = false;
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				bRes |= provider.Value.IsBroadcasting();
			}
		}

		return bRes;
	}

	public void PauseBroadcast(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				provider.Value.PauseBroadcast();
			}
		}
	}

	public void ResumeBroadcast(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				provider.Value.ResumeBroadcast();
			}
		}
	}

	/// <summary>
	/// True if any matching provider is paused, even when others are not.
	/// </summary>
	public bool IsPaused(EBroadcastProvider eProviders = EBroadcastProvider.k_eAll)
	{
		bool bRes = false;
		foreach(var provider in m_broadcastProviders)
		{
			if((provider.Key & eProviders) != 0)
			{
				bRes |= provider.Value.IsPaused();
			}
		}

		return bRes;
	}
	#endregion //Broadcasting
	#endregion //Public
}
