using Newtonsoft.Json;
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// One level's stats within driverStatsPerLevel. All values default to 0.
/// </summary>
[Serializable]
public class DriverStats
{
    public DriverStats() { }

    // How good they are at overtaking / more likely to stay in front when being overtaken
    [SerializeField]
    public int overtaking { get; set; }
    // How good they are at blocking the driver behind
    [SerializeField]
    public int blocking { get; set; }
    // Smooth drivers wont block their own side of the car up and take less damage
    [SerializeField]
    public int smoothness { get; set; }
    // The amount of fuel this driver uses go per lap compared to fuel tank usage of 100%
    [SerializeField]
    public int fuelUse { get; set; }
    // Durability of tyres affects how long before they need replacing. 120% will wear out 20% faster than an average driver tyre life
    [SerializeField]
    public int tyreUse { get; set; }
    // How well they perform in the rain
    [SerializeField]
    public int wetWeatherability { get; set; }
    // How many cards of this item are needed to upgrade it to the next level
    [SerializeField]
    public int cardsToUpgrade { get; set; }
    // How much soft currency is needed to upgrade it
    [SerializeField]
    public int softCurrencyToUpgrade { get; set; }
}
