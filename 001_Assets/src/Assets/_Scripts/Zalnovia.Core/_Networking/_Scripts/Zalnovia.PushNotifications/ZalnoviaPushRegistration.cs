/*
 * Handles push-notification device registration and reports each outcome to subscribers through
 * events. Awake binds the nested Platform class to this instance, then registers at once when
 * auto-registration is on. Platform's static callbacks route results back into the private
 * handlers, which log, keep the token and raise the matching event. The shown Register succeeds
 * synchronously with a fixed identifier and its UTF-8 bytes. An auto-registration therefore
 * completes inside Awake, and handlers attached afterwards never see it.
 */
using System;
using UnityEngine;

public class ZalnoviaPushRegistration : ZalnoviaSingleton<ZalnoviaPushRegistration>
{
	// The behaviour of the ZalnoviaPushRegistration can differ based on the platform
	// integration with which we're dealing.

	// Data, which we need for either platform.
	public string m_gcmSenderId;
	public bool m_autoRegister = true;

	private string m_deviceToken;
	private byte[] m_deviceTokenBytes;

	//-------------------------------------------------------------------------
	// Events, which a user of this class can register for.

	public event Action<string, byte[]> DeviceRegistrationSucceeded;
	public event Action DeviceRegistrationFailed;
	public event Action DeviceUnregistrationSucceeded;
	public event Action DeviceUnregistrationFailed;

	//-------------------------------------------------------------------------

	void Awake()
	{
		// Init must run before Register or Unregister, because Platform's callbacks reach this
		// object only through the static ms_mgr.
		Platform.Init( this );

		if ( m_autoRegister )
		{
			RegisterDevice();
		}
	}

	public void RegisterDevice()
	{
		Platform.Register();
	}

	public void UnregisterDevice()
	{
		Platform.Unregister();
	}

	void RegisterForSupportNotifications()
	{
	}

	void OnDeviceRegistered( string deviceToken, byte[] deviceTokenBytes )
	{
		ZalnoviaCore.Log( "ZalnoviaPushRegistration: Device registered token=" + deviceToken );

		m_deviceToken       = deviceToken;
		m_deviceTokenBytes  = deviceTokenBytes;

		// Invoke all subscribed callbacks.
		if ( DeviceRegistrationSucceeded != null )
		{
			DeviceRegistrationSucceeded( deviceToken, deviceTokenBytes );
		}

		RegisterForSupportNotifications();
	}

	void OnDeviceRegistrationFail()
	{
		ZalnoviaCore.Log( "ZalnoviaPushRegistration: Device registration fail" );

		// On failure only the string token is cleared; token bytes from an earlier success are
		// kept.
		m_deviceToken = null;

		// Invoke all subscribed callbacks.
		if ( DeviceRegistrationFailed != null )
		{
			DeviceRegistrationFailed();
		}
	}

	void OnDeviceUnregistered()
	{
		ZalnoviaCore.Log( "ZalnoviaPushRegistration: Device unregistered" );

		// Invoke all subscribed callbacks.
		if ( DeviceUnregistrationSucceeded != null )
		{
			DeviceUnregistrationSucceeded();
		}
	}

	void OnDeviceUnregistrationFail()
	{
		ZalnoviaCore.Log( "ZalnoviaPushRegistration: Device unregistration fail" );
			
		// Invoke all subscribed callbacks.
		if ( DeviceUnregistrationFailed != null )
		{
			DeviceUnregistrationFailed();
		}
	}

	//-------------------------------------------------------------------------

	// Platform-specific behaviours.

	class Platform
	{
		/// <summary>
		/// This field is static, so one manager is bound at a time and a later Init replaces it.
		/// </summary>
		public static ZalnoviaPushRegistration ms_mgr;

		public Platform() { }

		public static void Init(ZalnoviaPushRegistration mgr)
		{
			ms_mgr = mgr;
		}

		public static void Register()
		{
			OnRegistered( "abcdefghijklmnopqrstuvwxyz" );
		}

		public static void Unregister()
		{
			OnUnregistered();
		}

		// ---------------------------------------------------------------------

		static void OnRegistered(string registrationId)
		{
			// The byte form is the UTF-8 encoding of the id, so an ASCII id of n characters gives
			// n bytes.
			ms_mgr.OnDeviceRegistered(registrationId, System.Text.Encoding.UTF8.GetBytes(registrationId));
		}

		static void OnRegisterFailed(string err)
		{
			ms_mgr.OnDeviceRegistrationFail();
		}

		static void OnUnregistered()
		{
			ms_mgr.OnDeviceUnregistered();
		}

		static void OnUnregisterFailed(string err)
		{
			ms_mgr.OnDeviceUnregistrationFail();
		}
	}
}
