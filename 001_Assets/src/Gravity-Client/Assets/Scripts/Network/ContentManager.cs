/*
 * Caches the content the server sends as JSON text, together with its global hash, inside the
 * player's save, and applies it to the card manager, series list and crate manager. Awake creates
 * the REST network interface and marks the content as needing a sync. Initialise then binds m_save
 * to the save's content section and only then can the hash, the cache check, SetStateFromCache and
 * a successful retrieval be used. RetrieveLatestContent runs a coroutine that fills a dictionary
 * through the interface and caches the result on success, but it does not apply it.
 * SetStateFromCache decodes the cached JSON and applies it, which is what clears RequiresSync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used for setting up all the server side content.
/// </summary>
public class ContentManager : MonoBehaviour
{
    private IContentManagerNetworkInterface m_networkInterface;

    /// <summary>
    /// Refers to the save's content section and stays null until Initialise_User runs while a Save
    /// instance exists.
    /// </summary>
    private SaveData m_save;

    /// <summary>
    /// Stored as part of the save so that content can be restored without a network request.
    /// </summary>
    [Serializable]
    public class SaveData : EllaRia
    {
        public string m_globalHash = string.Empty;
        public string m_contentResponse = string.Empty;

        /// <summary>
        /// Convert the string response into a usable dictionary.
        /// </summary>
        /// <returns></returns>
        public IDictionary<string, object> GetCachedResponse()
        {
            // Returns null when the stored text is not a JSON object, because of the as cast.
            return MiniJSON.Decode(m_contentResponse) as IDictionary<string, object>;
        }

        /// <summary>
        /// Verify that our save has a valid hash and response.
        /// </summary>
        /// <returns></returns>
        public bool IsContentCached()
        {
            // Initialise_User fills in a default hash, so in practice this turns true only once a
            // response has been stored as well.
            return !string.IsNullOrEmpty(m_globalHash) && !string.IsNullOrEmpty(m_contentResponse);
        }

        /// <summary>
        /// Cache the latest content for the current content hash.
        /// </summary>
        /// <param name="response"></param>
        public void CacheContent(IDictionary<string, object> response)
        {
            // The hash comes from the "globalhash" key, or is empty if that key is absent. The
            // whole response is re-encoded, and SaveManager.Save writes it out at once.
            ResponseHelper responseData = new ResponseHelper(response);
            m_globalHash = responseData.GetString("globalhash", string.Empty);
            m_contentResponse = MiniJSON.Encode(response);
            SaveManager.Save();
            Debug.Log("[ContentManager] Got new content - cache with: " + m_globalHash);
        }
    }

    /// <summary>
    /// Fallback hash for saves that do not yet have one.
    /// </summary>
    [SerializeField]
    private string m_defaultGlobalHash = string.Empty;

    private void Awake()
    {
        Awake_Server();
    }

    public void Initialise()
    {
        // Data is set up first, then the user save binding.
        Initialise_Data();
        Initialise_User();
    }

    public void SetupContent() { }


    #region ContentAbstraction

    public void Initialise_Data()
    {

    }

    public void ClearData()
    {

    }

    protected void Initiaiise_LocalUser()
    {
        if (EllaRiaManager<Save>.HasInstance)
        {

        }
    }

    protected void SetCrateRecord_LocalUser(CrateRecord crateRecord)
    {

    }

    protected void ResetCrateRecords_LocalUser()
    {
        if (EllaRiaManager<Save>.HasInstance)
        {

        }
    }

    #endregion

    #region ServerFunctions

    private void Awake_Server()
    {
        // Stays true until SetState completes.
        RequiresSync = true;
        m_networkInterface = new ContentManagerRestNetworkInterface();
    }

    public bool RequiresSync { get; protected set; }

    /// <summary>
    /// Actually write all the data we received from the server.
    /// </summary>
    /// <param name="data"></param>
    private void SetState(ResponseHelper data)
    {
        // Applies the content in order: cards, then series, then crates. If any call throws,
        // RequiresSync stays true.
        ClearData();

        var cardManager = Game.CardManager;
        cardManager.SetCardDataFromServer(data);
        Game.SeriesList.SetDataFromServer(data);
        ZalnoviaSingleton<CrateManager>.Get.SetDataFromServer(data);
        RequiresSync = false;
    }

    /// <summary>
    /// Grab the data from our cache and set the state.
    /// </summary>
    public void SetStateFromCache()
    {
        // Does nothing when there is no cache, leaving RequiresSync unchanged.
        if (IsContentCached)
        {
            var response = m_save.GetCachedResponse();
            ResponseHelper data = new ResponseHelper(response);
            SetState(data);
        }
    }

    /// <summary>
    /// Get new content from the server - will cache it too.
    /// </summary>
    /// <param name="OnSuccess"></param>
    /// <param name="OnFailure"></param>
    public void RetrieveLatestContent(Action OnSuccess, Action OnFailure)
    {
        // The coroutine runs on this component, so the callbacks fire only after the request has
        // finished.
        StartCoroutine(OnLatestContentRetrieved(OnSuccess, OnFailure));
    }

    private IEnumerator OnLatestContentRetrieved(Action OnSuccess, Action OnFailure)
    {
        var response = new Dictionary<string, object>();

        Debug.Log("[ContentManager] - Get latest content - using server");
        // The interface writes into this dictionary in place; the yield waits until its coroutine
        // ends.
        yield return StartCoroutine(m_networkInterface.getLatestContent(null, response));

        ResponseHelper responseData = new ResponseHelper(response);
        // An empty response counts as failure. For example, the REST interface adds nothing when
        // the player is not logged in, so the count stays 0 and OnFailure runs.
        bool hasError = responseData.ContainsKey("errorCode") || response.Count == 0;
        if(hasError)
        {
            OnFailure?.Invoke();
        }
        else
        {
            // Success only caches the response; the caller must call SetStateFromCache to apply
            // it.
            m_save.CacheContent(response);
            OnSuccess?.Invoke();
        }
    }

    #endregion

    #region UserFunctions
    public void Initialise_User()
    {
        if(EllaRiaManager<Save>.HasInstance)
        {
            m_save = EllaRiaManager<Save>.Current.m_contentSave;

            // A hash already in the save is kept; only a missing one is replaced by the default.
            if (string.IsNullOrEmpty(m_save.m_globalHash))
            {
                m_save.m_globalHash = m_defaultGlobalHash;
            }
        }
    }

    public string GlobalHash
    {
        get { return m_save.m_globalHash; }
    }

    public bool IsContentCached
    {
        get { return m_save.IsContentCached(); }
    }
    #endregion
}

/// <summary>
/// Adds only a globalhash key and no errorCode, so the retrieval treats it as a success and caches
/// that hash with no other content.
/// </summary>
public class ContentManagerMockNetworkInterface : IContentManagerNetworkInterface
{
    public IEnumerator getLatestContent(IDictionary<string, object> args, IDictionary<string, object> response)
    {
        response.Add("globalhash", "abc291fb2449e65220bdee62e6513a01367ce2fc");
        yield return null;
    }
}

public class ContentManagerRestNetworkInterface : IContentManagerNetworkInterface
{
    public IEnumerator getLatestContent(IDictionary<string, object> args, IDictionary<string, object> response)
    {
        // When not logged in, the response stays empty and the caller reports failure.
        if(ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn)
        {
            // Polled once per frame below until one of the callbacks clears it.
            bool submitting = true;

            Action<IDictionary<string, object>> onSuccess = (executeResponse) =>
            {
                // Copies every key into the caller's dictionary, so the server's reply is what
                // gets cached.
                foreach (KeyValuePair<string, object> data in executeResponse)
                {
                    response.Add(data.Key, data.Value);
                }

                submitting = false;
            };

            Action<int, string> onFailure = (error, errorResponse) =>
            {
                Debug.LogError("Error getting the latest content: " + error + ": " + response);
                // Adds the errorCode key that OnLatestContentRetrieved checks to detect failure.
                response.Add("errorCode", error);
                response.Add("errormessage", errorResponse);
                submitting = false;
            };

            Game.NetworkRequest("api/content/latest", args, onSuccess, onFailure, false, 3);

            while (submitting)
            {
                yield return null;
            }
        }

        yield return null;
    }
}
