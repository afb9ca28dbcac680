using System.Collections.Generic;
using UnityEngine;

public class GameLoginManager : LoginManager
{
    /// <summary>
    /// Never cleared here. HasSynced stays true after a later failed sync, while IsReady goes
    /// false.
    /// </summary>
    private bool m_hasSyncedThisSession;
    private bool m_isSyncing;

    // Public Properties
    /// <summary> True if the player has logged in and synced with the server. False if we're still establishing the session. </summary>
    public bool IsReady { get; protected set; }
    /// <summary> True if the player has finished authenticating with the server. False if we're untested or there was an error. </summary>
    public bool HasSynced { get { return m_hasSyncedThisSession; } }

    // Overrides
    protected override ZalnoviaBackend_RESTAPI CreateZalnoviaBackend(string hostUrl)
    {
        return new ZalnoviaBackend_RESTAPI(HostType, hostUrl, new List<IOfflineRequestCache>(), string.Empty);
    }
    protected override void OnServerLoginSuccess(bool isNewUser, IDictionary<string, object> loginResponse)
    {
        // The base login handling runs first, and the sync then completes the login.
        base.OnServerLoginSuccess(isNewUser, loginResponse);

        //Finish the login process with a sync against the F1Server
        SyncServer();
    }

    /// <summary> Re-authenticate with the F1Server </summary>
    public void SyncServer()
    {
        //If we're already syncing, ignore further requests
        if (m_isSyncing)
            return;

        //Set state to not ready if we are starting a login attempt
        IsReady = false;
        Debug.Log("[GameLoginManager] - Sync Server");

        //Retrieve latest content. Queue a real refresh if stale, otherwise is a NOP
        if (Game.ContentManager.IsContentCached)
            Game.ContentManager.SetStateFromCache();
        else
        {
            // m_isSyncing is not set yet. The callback re-enters this method, which takes the
            // cached branch once content is cached.
            Game.ContentManager.RetrieveLatestContent(() => SyncServer(), null);
            return; //Wait for refresh to resolve
        }

        // Set before the request so that re-entry is ignored until a success or failure callback
        // clears it.
        m_isSyncing = true;
        Game.NetworkRequest("api/game/sync", null, OnSyncSuccess, OnSyncFailure, true, 10);
    }

    void OnSyncSuccess(IDictionary<string, object> response)
    {
        ResponseHelper responseHelper = new ResponseHelper(response);

        m_isSyncing = false;
        m_hasSyncedThisSession = true;

        //Update client with current status
        Game.CardManager.SetDeckFromServer(response);
        CrateManager.Get.SetRecordsFromServer(response);
        Game.FTUE.SetFlagsFromServer(responseHelper, true);

        EventRouter.Global.RouteEvent(GameEventCode.Network_BootSyncComplete, Time.realtimeSinceStartup);
        // Set after the event is routed, so listeners of the boot event still read IsReady as
        // false.
        IsReady = true;
    }

    void OnSyncFailure(int status, string message)
    {
        m_isSyncing = false;

        // If the content manager or server detect that our assets are stale, request a content refresh.
        //  If the refresh succeeds, we'll re-sync with the server and try booting again.
        //  If the refresh fails (no network, etc), the retrieve latest content function will automatically
        //   reset the content manager's state to cached.
        if(status == 406)
        {
            Game.ContentManager.RetrieveLatestContent(() => SyncServer(), null);
        }
        else
        {
            // IsReady stays false and no retry is queued here.
            EventRouter.Global.RouteEvent(GameEventCode.Network_BootSyncFailed);
        }
    }
}
