/*
 * One boost row made of five strings and eight integer tier values. Each value is kept in a
 * private field that Unity saves because of [SerializeField], and a public property reads and
 * writes that field with no checks. Boosts holds an array of these rows and hands it to Export. No
 * range is enforced on the tiers, so any int, including a negative one, is stored exactly as
 * given.
 */
using UnityEngine;


/// <summary>
/// [System.Serializable] lets Unity store instances inside the Boosts asset's dataArray.
/// </summary>
[System.Serializable]
public class BoostsData
{
    /// <summary>
    /// Unity saves data under the field name and not the property name, so renaming a field drops
    /// the values already saved in existing assets.
    /// </summary>
    [SerializeField]
    private string internalname;
    [SerializeField]
	private string guid;
    [SerializeField]
	private string namelocalisationkey;
    [SerializeField]
	private string description;
    [SerializeField]
	private string icon;
    /// <summary>
    /// The eight tier fields from here down are independent ints. Nothing here links them to
    /// BoostStat.tier or checks them against a minimum or maximum tier.
    /// </summary>
    [SerializeField]
	private int overtaketier;
    [SerializeField]
	private int blocktier;
    [SerializeField]
	private int griptier;
    [SerializeField]
	private int speedtier;
    [SerializeField]
	private int cornerstier;
    [SerializeField]
	private int wetnesstier;
    [SerializeField]
	private int tyreusetier;
    [SerializeField]
	private int fuelusetier;

    /// <summary>
    /// These are plain pass-through properties. If Json.NET serializes a row, it writes these
    /// public properties and skips the private fields, so the JSON keys use these capitalised
    /// names.
    /// </summary>
    public string Internalname
    {
        get
        {
            return internalname;
        }
        set
        {
            internalname = value;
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
    public string Namelocalisationkey
    {
        get
        {
            return namelocalisationkey;
        }
        set
        {
            namelocalisationkey = value;
        }
    }
    public string Description
    {
        get
        {
            return description;
        }
        set
        {
            description = value;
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
    public int Overtaketier
    {
        get
        {
            return overtaketier;
        }
        set
        {
            overtaketier = value;
        }
    }
    public int Blocktier
    {
        get
        {
            return blocktier;
        }
        set
        {
            blocktier = value;
        }
    }
    public int Griptier
    {
        get
        {
            return griptier;
        }
        set
        {
            griptier = value;
        }
    }
    public int Speedtier
    {
        get
        {
            return speedtier;
        }
        set
        {
            speedtier = value;
        }
    }
    public int Cornerstier
    {
        get
        {
            return cornerstier;
        }
        set
        {
            cornerstier = value;
        }
    }
    public int Wetnesstier
    {
        get
        {
            return wetnesstier;
        }
        set
        {
            wetnesstier = value;
        }
    }
    public int Tyreusetier
    {
        get
        {
            return tyreusetier;
        }
        set
        {
            tyreusetier = value;
        }
    }
    public int Fuelusetier
    {
        get
        {
            return fuelusetier;
        }
        set
        {
            fuelusetier = value;
        }
    }
}
