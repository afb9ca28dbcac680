using Newtonsoft.Json;
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// One level's stats within carPartStatsPerLevel. A new instance has every value at zero.
/// </summary>
[Serializable]
public class CarComponentStats
{
    public CarComponentStats() { }

    // Reliability rating - higher means more likely not to break
    [SerializeField]
    public int reliability { get; set; }
    // The extra power available on the straight
    [SerializeField]
    public int power { get; set; }
    // How much time the car loses if it gets behind another car
    [SerializeField]
    public int aero { get; set; }
    // Cornering - time gained per corner
    [SerializeField]
    public int grip { get; set; }
    // The time taken in the pit lane for the mechanics to change the component
    [SerializeField]
    public float pitStopTime { get; set; }
    // How many cards of this item are needed to upgrade it to the next level
    [SerializeField]
    public int cardsToUpgrade { get; set; }
    // How much soft currency is needed to upgrade it
    [SerializeField]
    public int softCurrencyToUpgrade { get; set; }
}
