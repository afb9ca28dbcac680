using System;

/// <summary>
/// A collectable card at one level: a car part, a driver or a boost.
/// </summary>
public class Card
{
    public enum Type
    {
        CarPart = 0,
        Driver = 1,
        Boost = 2,
    }

    public Card(string guid, string name, string tagName, Type type, int level, int cardsToUpgrade, Rarity rarity, int coinsToUpgrade, int series)
    {
        GUID = guid;
        Name = name;
        TagName = tagName;
        CardType = type;
        Level = level;
        CardsToUpgrade = cardsToUpgrade;
        Rarity = rarity;
        CoinsToUpgrade = coinsToUpgrade;
        Series = series;
    }

    public string GUID { get; private set; }
    public string Name { get; private set; }
    public string TagName { get; private set; }
    public Type CardType { get; private set; }
    public int Level { get; private set; }
    public int CardsToUpgrade { get; private set; }
    public Rarity Rarity { get; private set; }
    public int CoinsToUpgrade { get; private set; }
    public int Series { get; private set; }

    public bool IsStock { get { return Rarity == Rarity.Starter; } }
    public bool IsStarterCard { get { return IsStock; } }

    /// <summary>
    /// The name split at its first space: first name and the rest.
    /// </summary>
    public string[] FirstLastNames()
    {
        string name = Name ?? string.Empty;
        int space = name.IndexOf(' ');

        if (space < 0)
        {
            return new string[] { name, string.Empty };
        }

        return new string[] { name.Substring(0, space), name.Substring(space + 1) };
    }

    public virtual string GetTypeName()
    {
        switch (CardType)
        {
            case Type.Driver:
                return Game.Localise(LocalisationKeys.CAR_UPGRADE_DRIVER);
            case Type.Boost:
                return Game.Localise(LocalisationKeys.CAR_UPGRADE_BOOST);
            default:
                return CardType.ToString();
        }
    }
}
