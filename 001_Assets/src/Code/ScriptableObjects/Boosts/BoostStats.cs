using Newtonsoft.Json;
using System;
using TMPro;
using UnityEngine;


/// <summary>
/// One buff inside BoostExportData.buffs. A new instance has null name and modifier and tier 0.
/// </summary>
[Serializable]
public class BoostStat
{
    public BoostStat() { }

    // Name of the buff
    [SerializeField]
    public string name { get; set; }
    // Multipler Modifier (as decimal percentage, eg 10% becomes 0.1)
    [SerializeField]
    public string modifier { get; set; }
    // The Boost tier - Stats are either min tier, max tier or some number between the two
    [SerializeField]
    public int tier { get; set; }
}
