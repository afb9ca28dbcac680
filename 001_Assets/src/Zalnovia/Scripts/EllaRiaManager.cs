using UnityEngine;
using System.IO;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Security.Cryptography;
using Newtonsoft.Json;
using FullSerializer;

/// <summary>
/// Subclass the manager, applying the generic type to your main
/// save class.
/// </summary>
public class EllaRiaManager<T> : MonoBehaviour where T : EllaRiaRoot, new()
{
    private EllaRiaManager<T>.SaveTypeData m_typeData;
    protected static EllaRiaManager<T> ms_instance;
    /// <summary>
    /// Like every static accessor here, this dereferences ms_instance and throws until Create has
    /// run.
    /// </summary>
    public static EllaRiaManager<T>.SerializerType SerializerFormat
    {
        get { return ms_instance.m_serializerType; }
        set { ms_instance.m_serializerType = value; }
    }

    /// <summary>
    /// Event that gets fired when we've finished loading from a set of possible save
    /// paths. Arguments to the event are success status and type of data loaded (local/cloud)
    /// </summary>
    public static event Action<Boolean> AsyncLoadComplete;
    public static event Action<Boolean> AsyncSaveComplete;
    public static event Action<Boolean, Boolean> CloudLoadComplete;
    public static event Action<Boolean> CloudSaveComplete;

    /// <summary>
    /// Use this to specify how we would like conflicts to be resolved. They are
    /// as follows:
    /// 
    /// Prompt = alert the delegate, and ask how to resolve
    /// TakeServer = take the server version as primary
    /// TakeLocal = take the local version as primary
    /// Auto = use the dominant timestamps to the most recently saved
    /// </summary>
    public enum ConflictResolution
    {
        Prompt,
        TakeServer,
        TakeLocal,
        Auto
    };

    /// <summary>
    /// Note that a conflict event will return both server and local
    /// state when they're in conflict, and is expected to resolve nothing.
    /// </summary>
    public static event Action<T, T> CloudConflict;

    /// <summary>
    /// Use this to specify whether or not we're using encrypted serialization
    /// leading to encrypted local save.
    /// 
    /// Set to false to disable encryption
    /// set to true to enable encryption
    /// </summary>
    public static bool UseSecureData = false;

    /// <summary>
    /// Use this to specify whether or not we're using obfuscated serialization
    /// leading to obfuscated local save.
    /// 
    /// Set to false to disable hashing. Remote saves will NOT be hashed
    /// set to true to enable hashing
    /// </summary>
    public static bool UseHashing = false;

    /// <summary>
    /// Contact point for safe accessing the currently loaded save
    /// </summary>
	public static T Current 
	{ 
		get { return ms_instance.m_current; }
	}

    /// <summary>
    /// Use this to query the save manager on whether its instance
    /// has been created or has been destroyed prior to application closing.
    /// </summary>
    public static bool HasInstance
    {
        get { return ms_instance != null; }
    }

    /// <summary>
    /// Clients must create their own instance of the save manager in order to use it.
    /// 
    /// Create<SaveManager>();
    /// </summary>
    public static void Create<U>()
        where U : EllaRiaManager<T>
    {
        GameObject go = new GameObject ("SaveManager");
        // Keeps the manager alive across scene loads, so OnDestroy and its save run only when the
        // object is really torn down.
        DontDestroyOnLoad (go);
        U inst = go.AddComponent<U>();
        // Init sets ms_instance, so no static member is usable before this returns.
        inst.Init ();
    }

    /// <summary>
    /// Use this facility to set the serializer's binary encryption IV (Initialization Vector)
    /// </summary>
    public static byte[] EncryptionIV
    {
        get { return ms_instance.m_enc.IV; }
        set { ms_instance.m_enc.IV = value; }
    }

    /// <summary>
    /// Use this facility to set the serializer's binary encryption Key
    /// </summary>
    public static byte[] EncryptionKey
    {
        get { return ms_instance.m_encKey; }
        // Copies into the buffer sized at Init. For example, a 256-bit cipher gives 32 bytes. A
        // shorter value throws; bytes past that length are ignored.
        set { Array.Copy(value, ms_instance.m_encKey, ms_instance.m_encKey.Length); }
    }

    /// <summary>
    /// Clients can tap into this to access literal local save paths on supported platforms.
    /// If you're creating an instance of the EllaRiaManager under an alternate gameObject
    /// name you can use this member to provide that name prior to creating the manager instance.
    /// 
    /// Example(s) of local save path generation (you don't use these, just showing the utility
    /// of having created this variable).
    /// 
    /// string mp3File = Save.LocalSavePath + "/music.mp3";
    /// 
    /// string textFile = Save.LocalSavePath + "readme.txt";
    /// 
    /// You can use it to access a web streaming cache used by Unity, or simply as a default
    /// place to save game data.
    /// 
    /// Do not assume a value until you've created and initialized the instance. The value
    /// will then have been set for you.
    /// </summary>
    public static string LocalSavePath;

    /// <summary>
    /// Serialization format to use. Use JSON, as Binary is currently broken.
    /// </summary>
    public enum SerializerType { Json, Binary, EncryptedBinary };

    /// <summary>
    /// Calls are removed, along with their argument expressions, unless ELLARIA_LOGGING is defined.
    /// </summary>
    [System.Diagnostics.Conditional("ELLARIA_LOGGING")]
    private static void Log(string message)
    {
        Debug.Log("EllaRia: " + message);
    }

    /// <summary>
    /// The save manager would like to know about its own destruction, which would
    /// provide an opportunity to invoke a save if any are outstanding prior to closing.
    /// </summary>
    private void OnDestroy()
    {
        // A synchronous save; it does nothing when no save is loaded.
        SaveLocal ();
    }

    /// <summary>
    /// The save manager would like to know about application status changes, which would
    /// provide an opportunity to invoke a save if any are outstanding prior to pause
    /// or closing.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        // Saves only when pausing, not on resume.
        if (!pauseStatus)
            return;
        SaveLocal ();
    }

    /// <summary>
    /// This method will process type data for the given type and will walk through the type
    /// and any encapsulated types to gather information about what reflection members can or
    /// cannot be saved via the process.
    /// </summary>
    private static SaveTypeData CacheTypeData(Type type)
    {
        SaveTypeData typeData = new SaveTypeData ();

        typeData.m_type = type;

        // DeclaredOnly excludes inherited members, so EllaRiaRoot's fields are not cached. The
        // dictionary path neither writes nor restores them.
        PropertyInfo[] properties = type.GetProperties (BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        FieldInfo[] fields = type.GetFields (BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        Dictionary<String, SaveMemberData> members = new Dictionary<String, SaveMemberData>(properties.Length + fields.Length);

        for (int i = 0; i < properties.Length; ++i)
        {
            ProcessMember(properties[i], members);
        }

        for (int i = 0; i < fields.Length; ++i)
        {
            ProcessMember(fields[i], members);
        }

        typeData.m_members = members;

        return typeData;
    }

    /// <summary>
    /// This method will process a reflection member to identify whether or not it can be saved and
    /// whether or not it may represent and encapsulated EllaRia type
    /// </summary>
    private static void ProcessMember(MemberInfo member, Dictionary<String, SaveMemberData> members)
    {
        object[] attrs = member.GetCustomAttributes(false);

        String previousName = null;
        int memberFlags = 0;
        SaveTypeData memberType = null;

        for (int i = 0; i < attrs.Length; ++i)
        {
            Type attrType = attrs[i].GetType();

            if (attrType == typeof(DeletedAttribute))
            {
                memberFlags |= (int)SaveMemberData.Flags.Deleted;
            }
            else if (attrType == typeof(RenamedAttribute))
            {
                previousName = ((RenamedAttribute)attrs[i]).OldName;
            }
            else if (attrType == typeof(NonSerializedAttribute))
            {
                memberFlags |= (int)SaveMemberData.Flags.NonSerialized;
            }
        }

        Type type = member.GetMemberType();

        // Nested EllaRia types are cached recursively. A type that contains itself, directly or
        // indirectly, would recurse without end.
        if (typeof(EllaRia).IsAssignableFrom(type))
        {
            memberType = CacheTypeData(type);
        }

        SaveMemberData saveMember = new SaveMemberData(member, previousName, memberFlags, memberType);
        // Add throws on a name already present, including a renamed member's old name.
        members.Add(member.Name, saveMember);
        if (previousName != null)
        {
            members.Add(previousName, saveMember);
        }
    }

    void Init() 
    {
		ms_instance = this;
		m_current = null;
		m_typeData = CacheTypeData(typeof(T));
		m_currentDict = new Dictionary<string, object> (m_typeData.m_members.Count);
		m_localBinary = new MemoryStream();
		m_localName = string.Empty;
		// KeySize is in bits, so the key buffer holds KeySize/8 bytes.
		m_encKey = new byte[m_enc.KeySize/8];

		// Starts unsignaled, so the save thread waits for the first async save. Each Set releases
		// exactly one pass.
		m_event = new AutoResetEvent(false);
		m_asyncInProgress = false;

		m_saveThread = new Thread(SaveThread);
		// A background thread does not keep the process alive at exit.
		m_saveThread.IsBackground = true;
		m_saveThread.Start();

		// HasSave, SaveExists and the load/save paths all combine with this path.
		LocalSavePath = Application.persistentDataPath;
    }

    /// <summary>
    /// Update is invoked once a frame and is our opportunity to invoke any
    /// pending actions that may have been requested by our worker threads.
    /// </summary>
    private void Update()
    {
        // Actions are moved out under the lock and run outside it. An action that queues another
        // therefore cannot deadlock, and the new one runs next frame.
        lock (m_actions)
        {
            m_actionsToProcess.AddRange(m_actions);
            m_actions.Clear();
        }

        foreach (Action action in m_actionsToProcess)
        {
            if (action != null)
                action.Invoke();
        }
        m_actionsToProcess.Clear();
    }

    /// <summary>
    /// This method performs the process of serializing the "current" save instance
    /// into a Dictionary.
    /// </summary>
    private static IDictionary<String, object> SerializeToDictionary(IDictionary<String, object> d, object obj, SaveTypeData typeData)
    {
        foreach (KeyValuePair<String, SaveMemberData> kvp in typeData.m_members)
        {
            SaveMemberData saveData = kvp.Value;

            // Deleted and NonSerialized members are never written.
            if (saveData.IsDeleted)
            {
                continue;
            }

            if (saveData.IsNonSerialized)
            {
                continue;
            }

            if (saveData.IsRenamed)
            {
                // Skips the alias entry, so a renamed member is written once, under its current
                // name.
                if (saveData.m_prevName == kvp.Key)
                    continue;
            }

            object value = null;

            if (saveData.m_member.MemberType == MemberTypes.Property)
            {
                value = ((PropertyInfo)saveData.m_member).GetValue(obj, null);
            }
            else
            {
                value = ((FieldInfo)saveData.m_member).GetValue(obj);
            }

            if (saveData.IsSaveType)
            {
				// Reuses the nested dictionary from the previous pass, so keys in it persist
				// across saves.
				Dictionary<String, object> memberDict = null;
                object o1 = null;
				if (d.TryGetValue(kvp.Key, out o1))
				{
					memberDict = (Dictionary<String, object>)o1;
				}
				else
				{
					d [kvp.Key] = memberDict = new Dictionary<String, object>();
				}
                value = SerializeToDictionary(memberDict, value, saveData.m_memberType);
            }

            d[kvp.Key] = value;
        }

        // Extras are written after members, so an extra whose key matches a member's name replaces
        // the member's value.
        if (typeof(EllaRia).IsAssignableFrom(obj.GetType()))
        {
            EllaRia save = obj as EllaRia;
            if (save.m_extras != null)
            {
                foreach (KeyValuePair<String, object> kvp in save.m_extras)
                {
                    d[kvp.Key] = kvp.Value;
                }
            }
        }

        return d;
    }

    /// <summary>
    /// This method performs the process of deserializing the a save instance
    /// from a Dictionary.
    /// </summary>
    private static object DeserializeFromDictionary(IDictionary<String, object> d, object obj, SaveTypeData typeData)
    {
        IEnumerator<KeyValuePair<String, object>> members = d.GetEnumerator();

        SaveMemberData memberData = null;
        while(members.MoveNext())
        {
            // An old name finds its member through the alias key added at caching.
            if (typeData.m_members.TryGetValue(members.Current.Key, out memberData))
            {
                object value = members.Current.Value;
                if (memberData.IsSaveType)
                {
                    // Each nested object is built fresh with a parameterless constructor and
                    // replaces the existing instance. The value must be a Dictionary<String,
                    // object>, or the cast throws.
                    object subObj = System.Activator.CreateInstance(memberData.m_memberType.m_type);
                    value = DeserializeFromDictionary((Dictionary<String, object>)value, subObj, memberData.m_memberType);
                }
                if (memberData.m_member.MemberType == MemberTypes.Property)
                {
                    ((PropertyInfo)memberData.m_member).SetValue(obj, value, null);
                }
                else
                {
                    ((FieldInfo)memberData.m_member).SetValue(obj, value);
                }
            }
            else
            {
                // An unmatched key is dropped when m_extras is null. The cast requires obj to be
                // an EllaRia.
                EllaRia save = (EllaRia)obj;
                if (save.m_extras != null)
                {
                    save.m_extras[members.Current.Key] = members.Current.Value;
                }
            }
        }

        return obj;
    }

    /// <summary>
    /// Serializes the 'current' save type into a Dictionary.
    /// </summary>
    private void Serialize() 
    {
        SerializeToDictionary(m_currentDict, m_current, m_typeData);
    }

    /// <summary>
    /// Handles saving the encrypted save type with the given salt.
    /// </summary>
    private void SaveEncrypted(FileStream file, byte[] salt) 
    {
        // The key is derived from m_encKey and the salt with 1000 iterations, and has the same
        // length as m_encKey.
        Rfc2898DeriveBytes passKey = new Rfc2898DeriveBytes (m_encKey, salt, k_saltIterations);
        m_enc.Key = passKey.GetBytes (m_encKey.Length);
        // The file layout is the plain salt followed by the ciphertext. LoadEncrypted reads
        // k_saltSize bytes of salt, so the salt passed in must be that long.
        file.Write (salt, 0, salt.Length);
        ICryptoTransform encryptor = m_enc.CreateEncryptor();
        using (CryptoStream cryptoStream = new CryptoStream(file, encryptor, CryptoStreamMode.Write))
        {
            m_localBinary.WriteTo (cryptoStream);
            // Writes the final padded block while the file is still open.
            cryptoStream.FlushFinalBlock ();
        }
    }

    /// <summary>
    /// Handles loading of the encrypted save type
    /// </summary>
    private void LoadEncrypted(FileStream file) 
    {
        // The length is cast to int, so files of 2 GB or more overflow.
        int numBytes = (int)file.Length;
        byte[] salt = new byte[k_saltSize];

        file.Read (salt, 0, k_saltSize);
        Rfc2898DeriveBytes passKey = new Rfc2898DeriveBytes (m_encKey, salt, k_saltIterations);
        m_enc.Key = passKey.GetBytes (m_encKey.Length);

        //ensure we have sufficient capacity
        if (m_localBinary.Capacity < numBytes)
        {
            // Capacity only grows; it is never shrunk.
            m_localBinary.Capacity = numBytes;
        }

        //always reset the stream position from prior read.
        m_localBinary.Seek(0, SeekOrigin.Begin);

        ICryptoTransform decryptor = m_enc.CreateDecryptor();
        using (CryptoStream cryptoStream = new CryptoStream(file, decryptor, CryptoStreamMode.Read))
        {
            byte[] dec = new byte[numBytes];
            // A single Read may return fewer bytes than requested, so only readBytes are copied.
            // The plaintext is never longer than the file, so numBytes always suffices.
            int readBytes = cryptoStream.Read (dec, 0, numBytes);
            m_localBinary.Write(dec, 0, readBytes);
        }

        //reset the stream position again
        m_localBinary.Seek(0, SeekOrigin.Begin);
    }

    /// <summary>
    /// Invoke this method to create a new save under the given name.
    /// </summary>
    public static void ResetLocal(string name = "user")
    {
        ms_instance.ResetLocalInternal(name);
    }

    /// <summary>
    /// Creates a new instance of the save type and updates the local file name.
    /// </summary>
    private void ResetLocalInternal(String name)
    {
        // Replaces the current save without writing it.
        m_current = new T();
		m_localName = name;
    }

    /// <summary>
    /// Use this method to reset the Current member to null, in cases where you wish to
    /// simply destruct the currently loaded save.
    /// 
    /// Consider using this before loading from the cloud, should you want to ensure there is
    /// no local context. If you opt not to call this you will be signing up to resolving conflicts
    /// with your locally loaded save.
    /// </summary>
    public static void ClearLocal()
    {
        ms_instance.ClearLocalInternal();
    }

    /// <summary>
    /// Clears current.
    /// </summary>
    private void ClearLocalInternal()
    {
        m_current = null;
    }

	/// <summary>
	/// Use this to check the manager for file existence against the local files
	/// system for the specified user name.
	/// </summary>
	public static bool HasSave(string name = "user")
	{
        // LocalSavePath stays null until Init. Path.Combine throws on null, so this requires a
        // created manager.
        var path = Path.Combine(LocalSavePath, name + ".dat");
        return File.Exists(path);
	}

	/// <summary>
	/// Synchronously loads the local save, which will/should
	/// set the current reference if successful.
	/// Use the Current member to access
	/// the save.
	/// </summary>
	public static bool LoadlLocal(string name = "user")
	{
		return ms_instance.LoadLocalInternal (name);
	}
	
	/// <summary>
	/// Performs the actual local save instance
	/// </summary>
	private bool LoadLocalInternal(string name)
	{
		try
		{
			string path = Path.Combine (LocalSavePath, name + ".dat");
            // Only Json is read. For other formats nothing loads, and the result depends on
            // whether Current was already set.
            if (m_serializerType == SerializerType.Json)
            {
                try
                {
                    // Replaces m_current entirely. Any parse error falls through to the older
                    // format below.
                    m_current = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                }
                catch
                {
                    // try the old serialization format
                    string[] data = File.ReadAllLines(path);
                    fsData data2 = fsJsonParser.Parse(data[1]);
                    object obj2 = null;
                    fsSerializer _serializer = new fsSerializer();
                    _serializer.TryDeserialize(data2, m_currentDict.GetType(), ref obj2).AssertSuccessWithoutWarnings();
                    m_currentDict = (Dictionary<String,object>)(obj2);
                    // An existing save is kept and overlaid, so members absent from the file keep
                    // their values.
                    if (m_current == null)
                    {
                        m_current = new T();
                    }
                    DeserializeFromDictionary(m_currentDict, m_current, m_typeData);
                }
            }
        }
		catch(Exception ex) 
		{
			Debug.LogError("EllaRia: exception loading local save '" + name + "': " + ex.Message);
			return false;
		}
        // A file holding JSON null yields no save and fails the load.
        if (m_current == null)
            return false;
        // On the async path, PostLoad runs again on the main thread, so overrides must tolerate a
        // second call.
        m_current.PostLoad();
        m_localName = name;
		return true;
	}

	/// <summary>
	/// Asynchronously loads the local save, invoking the callback
	/// provided.
	/// </summary>
	public static bool LoadLocalAsync(string name = "user")
	{
		return ms_instance.LoadLocalAsyncInternal (name);
	}

	/// <summary>
	/// Actually performs the load operation. Being an async operation
	/// this method will return immediately if there is an operation in
	/// progress at the time of invocation.
	/// </summary>
	private bool LoadLocalAsyncInternal(string name)
	{
        // Refused while a save is loaded; ClearLocal must come first.
        if (Current != null)
            return false;
		// This flag is shared with async saving, so only one async load or save runs at a time.
		if (m_asyncInProgress)
			return false;
		m_asyncInProgress = true;

		Thread nt = new Thread (LoadThread);
		nt.Start (name);
		return true;
	}

	/// <summary>
	/// Worker method invoked on a separate thread to perform the local save
	/// load.
	/// </summary>
	private void LoadThread(System.Object args)
	{
		String name = (String)args;

        bool success = LoadLocalInternal(name);

        // The callback is queued only if a handler is attached when the load finishes. It runs on
        // the next Update.
        if (AsyncLoadComplete != null)
        {
            ExecuteOnMainThread(() => { if (success) { m_current.PostLoad(); } AsyncLoadComplete(success); });
        }

		// Cleared before the queued callback runs, so the callback can start another async
		// operation.
		m_asyncInProgress = false;
	}

    /// <summary>
    /// Using the currently existing interface, executes the supplied action on the main Unity thread
    /// on the next frame.
    /// </summary>
    private void ExecuteOnMainThread(Action action)
    {
        lock (m_actions)
        {
            m_actions.Add(action);
        }
    }

	/// <summary>
	/// Tests for save existence 
	/// </summary>
	public static bool SaveExists(string name)
	{
		return ms_instance.SaveExistsInternal (name);
	}

	/// <summary>
	/// Internal method to test for existence of a save on the platforms filesystem.
	/// </summary>
	private bool SaveExistsInternal(string name)
	{
	    var path = Path.Combine(LocalSavePath, name + ".dat");
        return File.Exists(path);
	}

	/// <summary>
	/// This method will perform a save of the save root to local storage. The save
	/// will be performed into a filename that was determined either by a previous
	/// save/load, or the optional name argument.
	/// </summary>
	public static void SaveLocal(string name = null)
	{
		ms_instance.SaveLocalInternal (name);
	}

	/// <summary>
	/// Internal method that actually handles the serialization/saving operation.
	/// The name parameter is optional and will otherwise take the value of the 
	/// last save operation.
	/// 
	/// This method gets invoked directly when a client invokes a Save() and then
	/// the serializer handles saving the file to the filesystem.
	/// 
	/// The destroy and application pause callbacks will also hit this method
	/// once more. The intention here is to have the interactor only have to depend
	/// upon local save invocations if they're using this particular interface.
	/// </summary>
	private bool SaveLocalInternal(String name)
    {
		// Returns false and writes nothing when no save is loaded.
		if (m_current == null)
			return false;

		if (name != null)
			m_localName = name;

		m_current.PreSave();

        if (string.IsNullOrEmpty(m_current._deviceId) || !string.Equals(ZalnoviaCore.VendorIdentifier(),m_current._deviceId))
        {
            m_current._deviceId = ZalnoviaCore.VendorIdentifier();
        }

		Serialize ();
		SaveToDisk ();

		// ms_lastSaveFailed is per thread. This reads the value SaveToDisk just set on the calling
		// thread, unaffected by the save thread.
		return !ms_lastSaveFailed;
	}

	/// <summary>
	/// Asynchronously saves to local file, via file name previously established
	/// or by the provided optional argument.
	/// 
	/// See that method's documentation for semantics.
	/// </summary>
	public static void SaveLocalAsync(string name = null)
	{
		ms_instance.SaveLocalAsyncInternal (name);
	}

	/// <summary>
	/// Asynchronously executed serialization and saving. If there are no operations
	/// in progress at the time of invocation, the serialization system will proceed
	/// with the save operation.
	/// 
	/// Returns false in the event that the asynchronous method is in progress
	/// at the time of invocation.
	/// </summary>
	public bool SaveLocalAsyncInternal(String name) 
    {
		// Returns false while any async load or save is in progress. The static wrapper discards
		// the result.
		if (m_asyncInProgress)
			return false;

		if (m_current == null)
			return false;

		if (name != null)
			m_localName = name;
		
		m_asyncInProgress = true;

		// PreSave, Serialize and the JSON snapshot all run on the calling thread. The worker then
		// writes a fixed string and never reads m_current.
		m_current.PreSave ();

		Serialize ();
		m_pendingJson = SnapshotJson ();
		// A Set while the worker is busy stays signaled and triggers one more pass.
		m_event.Set ();

		return true;
	}

	/// <summary>
	/// This method effectively writes/flushes the serialized save to the storage system that supports 
	/// each platform. 
	/// </summary>
	void SaveToDisk()
	{
		var filename = m_localName + ".dat";
		var path = Path.Combine (LocalSavePath, filename);
		// Reset on every call, on the calling thread's own copy of the flag.
		ms_lastSaveFailed = false;

        if (m_serializerType == SerializerType.Json)
        {
			SaveJson (path);
        }
	}

	void SaveJson(string path)
	{
		JsonSerializer serializer = new JsonSerializer();

		try
		{	
			using(StreamWriter sw = new StreamWriter(path))
			using(JsonTextWriter writer = new JsonTextWriter(sw))
			{
				// The save thread writes the snapshot from SaveLocalAsyncInternal. Any other
				// thread serializes the live m_current.
				if (Thread.CurrentThread == m_saveThread)
					writer.WriteRaw(m_pendingJson);
				else
					serializer.Serialize(writer, m_current);
			}
		}
		catch (Exception ex)
		{
			// Failures are recorded, not rethrown. Callers learn of them only through this flag.
			ms_lastSaveFailed = true;
			ZalnoviaCore.Log("EllaRia: ERROR unable to open/create JSON file " + path + " message=" + ex.Message);
		}
	}

	private string SnapshotJson()
	{
		using (StringWriter sw = new StringWriter())
		{
			new JsonSerializer().Serialize(sw, m_current);
			return sw.ToString();
		}
	}

	/// <summary>
	/// This is the core async worker method, allowing us to save without 
	/// worrying about a lockup on the game's thread.
	/// </summary>
	void SaveThread()
    {
		while(true) 
        {
			m_event.WaitOne();
			SaveToDisk();
			bool saved = !ms_lastSaveFailed;

			// Cleared before the completion callback is queued, so a new async save can be
			// requested from it.
			m_asyncInProgress = false;
            if (AsyncSaveComplete != null)
            {
                ExecuteOnMainThread(() => AsyncSaveComplete(saved));
            }
		}
	}

    #region === Local Member Variables ===

	private class SaveMemberData
	{
		/// <summary>
		/// Bit values combined with OR in a member's flags.
		/// </summary>
		public enum Flags 
		{ 
			Deleted = 0x01, 
			NonSerialized = 0x02
		};

		public MemberInfo m_member;
		public String m_prevName;
		public int m_flags;
		public SaveTypeData m_memberType;

		public bool IsNonSerialized { get { return (m_flags & (int)SaveMemberData.Flags.NonSerialized) != 0; } }

		public bool IsDeleted { 
			get { return (m_flags & (int)SaveMemberData.Flags.Deleted) != 0; }
		}

		public bool IsRenamed { get { return m_prevName != null; } }

		public bool IsSaveType { get { return m_memberType != null; } }

		public SaveMemberData(MemberInfo member, String prevName = null, int flags = 0, SaveTypeData memberType = null)
		{
			m_member = member;
			m_prevName = prevName;
			m_flags = flags;
			m_memberType = memberType;
		}
	}

	/// <summary>
	/// m_type must have a parameterless constructor for nested deserialization.
	/// </summary>
	private class SaveTypeData
    {
		public Type m_type;
		public Dictionary<String, SaveMemberData> m_members;
    }


    private T m_current;
	private Dictionary<string, object> m_currentDict;
    private SerializerType m_serializerType;

    private RijndaelManaged m_enc = new RijndaelManaged();
    /// <summary>
    /// Must equal the salt length SaveEncrypted writes.
    /// </summary>
    private const int k_saltSize = 8;
    private const int k_saltIterations = 1000;

    private byte[] m_encKey;

    private MemoryStream m_localBinary;

    private List<Action> m_actions = new List<Action>();
    private List<Action> m_actionsToProcess = new List<Action>();

    private String m_localName;
    private byte[] m_saveHash;

    private static Thread m_saveThread;
    private string m_pendingJson;
    /// <summary>
    /// Each thread has its own copy, starting false.
    /// </summary>
    [ThreadStatic] private static bool ms_lastSaveFailed;
    /// <summary>
    /// Static, so the flag is shared by every manager with the same T.
    /// </summary>
    private static volatile bool m_asyncInProgress;
    private static AutoResetEvent m_event;

    #endregion

}
