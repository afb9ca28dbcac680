using System;
using System.Collections.Generic;

/// <summary>
/// Classes to which EllaRia will be applied must extend EllaRia. 
/// It is from here that the serialization/deserialization procedures
/// will recognize what has been applied, and how.
/// </summary>
[Serializable]
public class EllaRia
{
    /// <summary>
    /// Loaded keys that match no member are kept here when the dictionary exists. They are written
    /// back on the next dictionary save, so unknown data survives a round trip.
    /// </summary>
    internal Dictionary<string, object> m_extras;
    internal byte[] m_hash;

    /// <summary>
    /// Override where, prior to serialization, it is necessary to scrub out
    /// certain variables, such as converting an actual struct to an array
    /// for storage.
    ///
    /// NOTE: The optional call to this will be made by EllaRiaManager while saving and
    /// for cloud serialization, as this will not automatically become an option within client
    /// code.
    /// </summary>
    virtual internal void PreSave()
    {
    }

    /// <summary>
    /// Override where after having deserialized, it is necessary restore any state that may
    /// have been serilaized differently (e.g. an actual struct being serialized as an array)
    /// 
    /// NOTE: The optional call to this will be made by EllaRiaManager when 
    /// cloud serialization occurs, as this will not automatically become an option within client
    /// code.
    /// </summary>
    virtual internal void PostLoad()
    {
    }
}

/// <summary>
/// Your main save class will want to extend EllaRiaRoot. This will be applied by the 
/// EllaRiaManager as the root save which will potentially have to be merged with 
/// versions saved to the cloud.
/// 
/// If the schema changes adjust the minimum registered version in the Zalnovia setup to avoid
/// merge issues across the schema boundaries. 
/// 
/// You will want to increment the version to match the incoming version.
/// </summary>
[Serializable]
public class EllaRiaRoot : EllaRia 
{
	/// <summary>
	/// These are ordinary public fields. _deviceId is replaced with the vendor identifier on every
	/// synchronous local save where it differs.
	/// </summary>
	public uint _version;
    public bool _force;
    public bool _resolved;
    public string _deviceId;
}
