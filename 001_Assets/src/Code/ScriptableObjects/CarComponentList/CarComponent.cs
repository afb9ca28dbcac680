/*
 * One car component row: a name, a guid, a level, an upgrade cost in cards and coins, a series, a
 * Rarity, four integer stats and a float pit stop time. Each value is a private field that Unity
 * saves through [SerializeField], and a public property reads and writes it unchecked.
 * CarComponentList keeps an array of these rows for export.
 */
using UnityEngine;


[System.Serializable]
public class CarComponent
{
    [SerializeField]
    private string name;
    [SerializeField]
	private string guid;
    /// <summary>
    /// Level is stored as given. Zero, negative or duplicate levels across rows are not rejected
    /// here.
    /// </summary>
    [SerializeField]
	private int level;
    [SerializeField]
	private int cardsToUpgrade;
    [SerializeField]
	private int coinsToUpgrade;
    [SerializeField]
	private int series;
    /// <summary>
    /// Unity saves enum fields by their numeric value, so reordering Rarity's members would change
    /// what saved assets load back as.
    /// </summary>
    [SerializeField]
	private Rarity rarity;
    [SerializeField]
	private int reliability;
    [SerializeField]
	private int power;
    [SerializeField]
	private int aero;
    [SerializeField]
	private int grip;
    /// <summary>
    /// This is the only non-integer stat, so it keeps fractions such as 2.5.
    /// </summary>
    [SerializeField]
	private float pitStopTime;

    public string Name
    {
        get
        {
            return name;
        }
        set
        {
            name = value;
        }
    }
    public string Guid
    {
        get
        {
            return guid;
        }
        set
        {
            guid = value;
        }
    }
    public int Level
    {
        get
        {
            return level;
        }
        set
        {
            level = value;
        }
    }
    public int CardsToUpgrade
    {
        get
        {
            return cardsToUpgrade;
        }
        set
        {
            cardsToUpgrade = value;
        }
    }
    public int CoinsToUpgrade
    {
        get
        {
            return coinsToUpgrade;
        }
        set
        {
            coinsToUpgrade = value;
        }
    }
    public int Series
    {
        get
        {
            return series;
        }
        set
        {
            series = value;
        }
    }
    /// <summary>
    /// The property is named RARITY because the lowercase name is already taken by the backing
    /// field.
    /// </summary>
    public Rarity RARITY
    {
        get
        {
            return rarity;
        }
        set
        {
            rarity = value;
        }
    }
    public int Reliability
    {
        get
        {
            return reliability;
        }
        set
        {
            reliability = value;
        }
    }
    public int Power
    {
        get
        {
            return power;
        }
        set
        {
            power = value;
        }
    }
    public int Aero
    {
        get
        {
            return aero;
        }
        set
        {
            aero = value;
        }
    }
    public int Grip
    {
        get
        {
            return grip;
        }
        set
        {
            grip = value;
        }
    }
    public float PitStopTime
    {
        get
        {
            return pitStopTime;
        }
        set
        {
            pitStopTime = value;
        }
    }
}
