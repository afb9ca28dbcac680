using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Export shape of a driver card. The constructor fills everything, so nothing serializes as null.
/// </summary>
[Serializable]
public class DriverExportData
{
    public DriverExportData()
    {
        dataVersion = "0";
        id = string.Empty;
        name = string.Empty;
        rarity = 0;
        series = 0;
        // 1 marks a driver card. CarComponentExportData uses 0 for car components.
        cardType = 1;
        icon = string.Empty;
        driverStatsPerLevel = new List<DriverStats>();
        country = string.Empty;
        // Birthday is free text, so no date format is enforced.
        birthday = string.Empty;
        team = string.Empty;
        // Career counts start at 0. A 0 in highestRaceFinish or highestGridPosition therefore
        // means unset, since real positions start at 1.
        numPodiums = 0;
        numChampionships = 0;
        highestRaceFinish = 0;
        highestGridPosition = 0;
        bio = string.Empty;
    }

    // String representing the version of this data object
    [SerializeField]
    public string dataVersion { get; set; }
    // ID of the driver
    [SerializeField]
    public string id { get; set; }
    // Name of the driver
    [SerializeField]
    public string name { get; set; }
    // The rarity of the driver
    [SerializeField]
    public int rarity { get; set; }
    // The collectable series this card belongs to
    [SerializeField]
    public int series { get; set; }
    // The type of collectable card this is (eg CarComponent is 0)
    [SerializeField]
    public int cardType { get; set; }
    // Name of the image file for an avatar icon of the driver
    [SerializeField]
    public string icon { get; set; }
    // The driver's stats per level
    [SerializeField]
    public List<DriverStats> driverStatsPerLevel { get; set; }
    // The driver's country
    [SerializeField]
    public string country { get; set; }
    // The driver's birth date
    [SerializeField]
    public string birthday { get; set; }
    // The driver's current team
    [SerializeField]
    public string team { get; set; }
    // The driver's number of race podiums
    [SerializeField]
    public int numPodiums { get; set; }
    // The driver's number of Championship wins
    [SerializeField]
    public int numChampionships { get; set; }
    // The driver's highest race finish
    [SerializeField]
    public int highestRaceFinish { get; set; }
    // The driver's highest grid position
    [SerializeField]
    public int highestGridPosition { get; set; }
    // A blurb about the driver
    [SerializeField]
    public string bio { get; set; }
}

[Serializable]
public class Drivers : ExportableScriptableObject<DriversData[]>
{
    public DriversData[] dataArray;

    [HideInInspector]
    [SerializeField]
    public string SheetName = string.Empty;
    [HideInInspector]
    [SerializeField]
    public string WorksheetName = string.Empty;

    /// <summary>
    /// Keeps dataArray non-null so Export writes [] for an empty sheet.
    /// </summary>
    void OnEnable()
    {
        if (dataArray == null)
        {
            dataArray = new DriversData[0];
        }
    }

    /// <summary>
    /// Writes JSON/Drivers/&lt;asset name&gt;.json and overwrites any earlier export with the same
    /// name.
    /// </summary>
    public override void Export()
    {
        fn<string, DriversData[]> exportObj = new fn<string, DriversData[]>(name, dataArray);
        string serializedData = JsonConvert.SerializeObject(exportObj);
        Directory.CreateDirectory(string.Format("JSON/{0}", GetType()));
        File.WriteAllText(string.Format("JSON/{0}/{1}.json", GetType(), name), serializedData);
    }
}
