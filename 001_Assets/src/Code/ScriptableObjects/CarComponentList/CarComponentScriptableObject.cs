using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The constructor sets every field, so a new card serializes with version "0", empty strings, zero
/// ints and an empty stats list.
/// </summary>
[Serializable]
public class CarComponentExportData
{
    public CarComponentExportData()
    {
        dataVersion = "0";
        id = string.Empty;
        name = string.Empty;
        rarity = 0;
        series = 0;
        // 0 marks a car component card. DriverExportData uses 1.
        cardType = 0;
        carPartType = 0;
        carPartStatsPerLevel = new List<CarComponentStats>();
    }

    // String representing the version of this data object
    [SerializeField]
    public string dataVersion { get; set; }
    // ID of the car component
    [SerializeField]
    public string id { get; set; }
    // Name of the car component
    [SerializeField]
    public string name { get; set; }
    // Representation of the collectable rarity/grade of the card
    [SerializeField]
    public int rarity { get; set; }
    // The collectable series this card belongs to
    [SerializeField]
    public int series { get; set; }
    // The type of collectable card this is (eg CarComponent is 0)
    [SerializeField]
    public int cardType { get; set; }
    // The type of car part in CarComponentType
    [SerializeField]
    public int carPartType { get; set; }
    // The individual stat values of each car part per level
    [SerializeField]
    public List<CarComponentStats> carPartStatsPerLevel { get; set; }
}

[Serializable]
public class CarComponentList : ExportableScriptableObject<CarComponent[]>
{
    public CarComponent[] dataArray;

    [HideInInspector]
    [SerializeField]
    public string SheetName = string.Empty;
    [HideInInspector]
    [SerializeField]
    public string WorksheetName = string.Empty;

    /// <summary>
    /// Guarantees a non-null array before Export or any reader uses it.
    /// </summary>
    void OnEnable()
    {
        if (dataArray == null)
        {
            dataArray = new CarComponent[0];
        }
    }

    /// <summary>
    /// Writes JSON/CarComponentList/&lt;asset name&gt;.json. The folder is created first because
    /// WriteAllText will not create it.
    /// </summary>
    public override void Export()
    {
        fn<string, CarComponent[]> exportObj = new fn<string, CarComponent[]>(name, dataArray);
        string serializedData = JsonConvert.SerializeObject(exportObj);
        Directory.CreateDirectory(string.Format("JSON/{0}", GetType()));
        File.WriteAllText(string.Format("JSON/{0}/{1}.json", GetType(), name), serializedData);
    }
}
