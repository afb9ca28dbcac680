using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A data asset that can write its content out as JSON (JSON/&lt;type&gt;/&lt;name&gt;.json).
/// </summary>
public class ExportableScriptableObject : ScriptableObject
{
    public virtual void Export()
    {
    }
}

public class ExportableScriptableObject<T> : ExportableScriptableObject
{
    [SerializeField]
    private T m_data;

    public T Data
    {
        get { return m_data; }
    }

    public override void Export()
    {
        Directory.CreateDirectory(string.Format("JSON/{0}", GetType()));
        File.WriteAllText(string.Format("JSON/{0}/{1}.json", GetType(), name), JsonConvert.SerializeObject(m_data));
    }
}

public class fn<T1, T2>
{
    public T1 name;
    public T2 data;

    public fn(T1 name, T2 data)
    {
        this.name = name;
        this.data = data;
    }
}
