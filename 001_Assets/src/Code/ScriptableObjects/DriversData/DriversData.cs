/*
 * One driver row: name, tag name, guid, level, six integer driving stats, an upgrade cost in cards
 * and coins, series, Rarity and an icon name. Each value is a private field that Unity saves
 * through [SerializeField], and a public property returns or replaces it without any checks.
 * Drivers holds an array of these rows and passes it to Export. So what gets written depends only
 * on what was stored here, with no defaults or range limits applied.
 */
using UnityEngine;


[System.Serializable]
public class DriversData
{
    [SerializeField]
    private string name;
    /// <summary>
    /// The tag name is a separate string from name, and nothing keeps the two in step.
    /// </summary>
    [SerializeField]
	private string tagname;
    [SerializeField]
	private string guid;
    [SerializeField]
	private int level;
    /// <summary>
    /// These six stats are plain ints with no bounds. Zero or negative values pass through
    /// unchanged.
    /// </summary>
    [SerializeField]
	private int overtaking;
    [SerializeField]
	private int blocking;
    [SerializeField]
	private int smoothness;
    [SerializeField]
	private int fueluse;
    [SerializeField]
	private int tyreuse;
    [SerializeField]
	private int wetweatherability;
    /// <summary>
    /// The card and coin upgrade costs are kept in separate fields with the series and rarity
    /// stored between them. Field order does not affect how Unity loads these values, because it
    /// matches them by field name.
    /// </summary>
    [SerializeField]
	private int cardstoupgrade;
    [SerializeField]
	private int series;
    /// <summary>
    /// Rarity is saved by its numeric value, so reordering the enum shifts what existing rows load
    /// back as.
    /// </summary>
    [SerializeField]
	private Rarity rarity;
    [SerializeField]
	private int coinstoupgrade;
    /// <summary>
    /// This only stores the icon's name as a string. No image is loaded or checked here.
    /// </summary>
    [SerializeField]
	private string icon;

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
    public string Tagname
    {
        get
        {
            return tagname;
        }
        set
        {
            tagname = value;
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
    public int Overtaking
    {
        get
        {
            return overtaking;
        }
        set
        {
            overtaking = value;
        }
    }
    public int Blocking
    {
        get
        {
            return blocking;
        }
        set
        {
            blocking = value;
        }
    }
    public int Smoothness
    {
        get
        {
            return smoothness;
        }
        set
        {
            smoothness = value;
        }
    }
    public int Fueluse
    {
        get
        {
            return fueluse;
        }
        set
        {
            fueluse = value;
        }
    }
    public int Tyreuse
    {
        get
        {
            return tyreuse;
        }
        set
        {
            tyreuse = value;
        }
    }
    public int Wetweatherability
    {
        get
        {
            return wetweatherability;
        }
        set
        {
            wetweatherability = value;
        }
    }
    public int Cardstoupgrade
    {
        get
        {
            return cardstoupgrade;
        }
        set
        {
            cardstoupgrade = value;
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
    public int Coinstoupgrade
    {
        get
        {
            return coinstoupgrade;
        }
        set
        {
            coinstoupgrade = value;
        }
    }
    public string Icon
    {
        get
        {
            return icon;
        }
        set
        {
            icon = value;
        }
    }
}
