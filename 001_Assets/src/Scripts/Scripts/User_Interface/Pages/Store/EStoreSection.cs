/// <summary> The sections of the store screen, in the order they are laid out. </summary>
public enum EStoreSection
{
    NONE,
    SpecialOffer,
    Cards,
    Crates,
    Boosts,
    SoftCurrency,
    PremiumCurrency,
}
