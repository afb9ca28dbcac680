/*
 * Holds boost data in two shapes: BoostExportData, a flat record of version, id, name, description
 * and BoostStat buffs, and Boosts, an asset holding BoostsData rows. Export passes the asset's
 * name and row array to fn, serializes the result with Json.NET and writes it to JSON/<type
 * name>/<asset name>.json.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class BoostExportData
{
    /// <summary>
    /// Every property starts non-null, with dataVersion set to "0".
    /// </summary>
    public BoostExportData()
    {
        dataVersion = "0";
        id = string.Empty;
        name = string.Empty;
        description = string.Empty;
        buffs = new List<BoostStat>();
    }

    // String representing the version of this data object
    [SerializeField]
    public string dataVersion { get; set; }
    // ID of the boost
    [SerializeField]
    public string id { get; set; }
    // Name of the boost
    [SerializeField]
    public string name { get; set; }
    // Description of what it does
    [SerializeField]
    public string description { get; set; }
    // List of the buffs this boost provides
    [SerializeField]
    public List<BoostStat> buffs { get; set; }
}

[Serializable]
public class Boosts : ExportableScriptableObject<BoostsData[]>
{
    public BoostsData[] dataArray;

    [HideInInspector]
    [SerializeField]
    public string SheetName = string.Empty;
    [HideInInspector]
    [SerializeField]
    public string WorksheetName = string.Empty;

    void OnEnable()
    {
        // After enabling, dataArray is never null, even for a new or empty asset.
        if (dataArray == null)
        {
            dataArray = new BoostsData[0];
        }
    }

    public override void Export()
    {
        fn<string, BoostsData[]> exportObj = new fn<string, BoostsData[]>(name, dataArray);
        string serializedData = JsonConvert.SerializeObject(exportObj);
        // CreateDirectory does nothing if the folder exists, but WriteAllText needs it first; an
        // earlier file is overwritten.
        Directory.CreateDirectory(string.Format("JSON/{0}", GetType()));
        File.WriteAllText(string.Format("JSON/{0}/{1}.json", GetType(), name), serializedData);
    }
}
