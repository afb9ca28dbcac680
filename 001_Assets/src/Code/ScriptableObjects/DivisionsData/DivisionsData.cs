/*
 * One division row: a Division value, a float card drop multiplier and three integer slot counts.
 * Each value is a private field that Unity saves through [SerializeField] and exposes through an
 * unchecked property.
 */
using UnityEngine;


[System.Serializable]
public class DivisionsData
{
    /// <summary>
    /// This Division value is saved by its number, so reordering the enum's members changes what it
    /// means.
    /// </summary>
    [SerializeField]
    private Division division;
    /// <summary>
    /// This is a float, so it can hold fractional multipliers like 1.5. Zero or negative values are
    /// not rejected.
    /// </summary>
    [SerializeField]
	private float carddropmultiplier;
	[SerializeField]
	private int promotionslots;
    [SerializeField]
	private int relegationslots;
    [SerializeField]
	private int rewardslots;

    public Division DIVISION
    {
        get
        {
            return division;
        }
        set
        {
            division = value;
        }
    }
    public float Carddropmultiplier
    {
        get
        {
            return carddropmultiplier;
        }
        set
        {
            carddropmultiplier = value;
        }
    }
    public int Promotionslots
    {
        get
        {
            return promotionslots;
        }
        set
        {
            promotionslots = value;
        }
    }
    public int Relegationslots
    {
        get
        {
            return relegationslots;
        }
        set
        {
            relegationslots = value;
        }
    }
    public int Rewardslots
    {
        get
        {
            return rewardslots;
        }
        set
        {
            rewardslots = value;
        }
    }
}
