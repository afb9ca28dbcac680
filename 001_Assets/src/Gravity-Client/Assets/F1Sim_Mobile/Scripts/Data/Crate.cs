/*
 * Holds one crate definition: identity, type, series, the chance and amount expression for soft
 * currency, hard currency and boosts, card counts with guaranteed and bonus rarities, fixed prizes
 * and opening duration. The constructor sets every field once, and nothing in the class writes
 * them afterwards; each is exposed through a get-only property. The array properties return the
 * stored array references, so anyone holding the array shares it with the crate. The static
 * helpers turn a crate type into a localisation key and then, through Game.Localise, into a
 * display name; LocalisedName applies the same mapping to this crate's own type.
 */
using System;

public class Crate
{
    /// <summary>
    /// None is -1 so that a crate whose type was never set sits outside the 0-based range of real
    /// types, and the field below defaults to it.
    /// </summary>
    public enum Type
    {
        None = -1,
        Free = 0,
        Standard,
        Gold,
        Epic,
        Legendary,
        Race,
        FTUE
    }

    private int m_series;
    private int m_numberOfPrizes;       // the total number of rewards inside the Crate.

    private float m_softCurrencyChance;
    /// <summary>
    /// Amount expressions are kept as raw strings; nothing in this class evaluates them.
    /// </summary>
    private string m_softCurrencyAmountExpression = string.Empty;

    private float m_hardCurrencyChance;
    private string m_hardCurrencyAmountExpression = string.Empty;

    private float m_boostChance;
    private string m_boostAmountExpression = string.Empty;
    /// <summary>
    /// Held as given; this class never checks it against the boost chance or amount expression.
    /// </summary>
    private string[] m_possibleBoosts;  // different types of boosts that can drop from the crate

    private int m_totalCards;
    private int m_guaranteedRares;          // this is the number of guaranteed rare cards
    private int m_guaranteedEpics;          // this is the number of guaranteed epic cards
    private float m_bonusRareChance;          // the odds of generating a bonus rare card on top of the crate contents.
    private float m_bonusEpicChance;          // the odds of generating a bonus epic card on top of the crate contents.
    /// <summary>
    /// Fixed rewards, stored and returned by the same array reference.
    /// </summary>
    private CrateReward[] m_guaranteedPrizes;

    /// <summary>
    /// Only stored and returned here; the unit is not set by this class.
    /// </summary>
    private int m_openingDuration;

    private string m_guid = string.Empty;
    private string m_name = string.Empty;
    private Type m_type = Type.None;

    private bool m_usePlayerSeriesToGenerate = true; // should we base the Crate on the player's current Series or another Series

    /// <summary>
    /// Takes every value positionally and assigns it without checks, so null strings or arrays and
    /// out-of-range chances pass straight through to the getters.
    /// </summary>
    public Crate(string guid, 
        string name, 
        Type type, 
        int series, 
        int numberOfPrizes,
        float softCurrencyChance,
        string softCurrencyAmountExpression,
        float hardCurrencyChance,
        string hardCurrencyAmountExpression,
        float boostChance,
        string boostAmountExpression,
        string[] possibleBoosts,
        int totalCards, 
        int guaranteedRares, 
        int guaranteedEpics, 
        float bonusRareChance, 
        float bonusEpicChance, 
        CrateReward[] guaranteedPrizes,
        int openingDuration,
        bool usePlayerSeriesToGenerate)
    {
        m_guid = guid;
        m_name = name;
        m_type = type;
        m_series = series;
        m_numberOfPrizes = numberOfPrizes;
        m_softCurrencyChance = softCurrencyChance;
        m_softCurrencyAmountExpression = softCurrencyAmountExpression;
        m_hardCurrencyChance = hardCurrencyChance;
        m_hardCurrencyAmountExpression = hardCurrencyAmountExpression;
        m_boostChance = boostChance;
        m_boostAmountExpression = boostAmountExpression;
        m_possibleBoosts = possibleBoosts;
        m_totalCards = totalCards;
        m_guaranteedRares = guaranteedRares;
        m_guaranteedEpics = guaranteedEpics;
        m_bonusRareChance = bonusRareChance;
        m_bonusEpicChance = bonusEpicChance;
        m_guaranteedPrizes = guaranteedPrizes;
        m_openingDuration = openingDuration;
        m_usePlayerSeriesToGenerate = usePlayerSeriesToGenerate;
    }

    public string GUID
    {
        get { return m_guid; }
    }

    public string Name
    {
        get { return m_name; }
    }

    public Type CrateType
    {
        get { return m_type; }
    }

    public int Series
    {
        get { return m_series; }
    }

    public int NumberOfPrizes
    {
        get { return m_numberOfPrizes; }
    }

    public float SoftCurrencyChance
    {
        get { return m_softCurrencyChance; }
    }

    public string SoftCurrencyAmountExpression
    {
        get { return m_softCurrencyAmountExpression; }
    }

    public float HardCurrencyChance
    {
        get { return m_hardCurrencyChance; }
    }

    public string HardCurrencyAmountExpression
    {
        get { return m_hardCurrencyAmountExpression; }
    }

    public float BoostChance
    {
        get { return m_boostChance; }
    }

    public string BoostAmountExpression
    {
        get { return m_boostAmountExpression; }
    }

    public string[] PossibleBoosts
    {
        get { return m_possibleBoosts; }
    }

    public int TotalCards
    {
        get { return m_totalCards; }
    }

    public int GuaranteedRares
    {
        get { return m_guaranteedRares; }
    }

    public int GuaranteedEpics
    {
        get { return m_guaranteedEpics; }
    }

    public float BonusRareChance
    {
        get { return m_bonusRareChance; }
    }

    public float BonusEpicChance
    {
        get { return m_bonusEpicChance; }
    }

    public CrateReward[] GuaranteedPrizes
    {
        get { return m_guaranteedPrizes; }
    }

    public int OpeningDuration
    {
        get { return m_openingDuration; }
    }

    public bool UsePlayerSeriesToGenerate
    {
        get { return m_usePlayerSeriesToGenerate; }
    }

    /// <summary>
    /// Several types share one key. Gold maps to CRATE_RARE rather than a key of its own name, and
    /// FTUE reuses CRATE_STANDARD, so an FTUE crate is labelled as a standard one. None, or any
    /// value outside the listed cases, falls to LocalisationKeys.None.
    /// </summary>
    public static LocalisationKeys GetTypeLocalisationKey(Type type)
    {
        switch (type)
        {
            case Type.Free: return LocalisationKeys.CRATE_FREE;
            case Type.Standard: return LocalisationKeys.CRATE_STANDARD;
            case Type.Gold: return LocalisationKeys.CRATE_RARE;
            case Type.Epic: return LocalisationKeys.CRATE_EPIC;
            case Type.Legendary: return LocalisationKeys.CRATE_LEGENDARY;
            case Type.Race: return LocalisationKeys.CRATE_RACE;
            case Type.FTUE: return LocalisationKeys.CRATE_STANDARD;
            default:        return LocalisationKeys.None;
        }

    }

    /// <summary>
    /// Lets callers name a type, for example in a shop list, without having a Crate instance.
    /// </summary>
    public static string GetTypeLocalisedName(Type type)
    {
        return Game.Localise(GetTypeLocalisationKey(type));
    }

    /// <summary>
    /// Computed on every read, so it follows the current localisation rather than a cached string.
    /// </summary>
    public string LocalisedName
    {
        get { return Game.Localise(GetTypeLocalisationKey(CrateType)); }
    }
}
