/// <summary>
/// A boost card: a one-race item whose effects are given as tiers.
/// </summary>
public class BoostCard : Card
{
    private const int k_boostLevel = 1;

    public BoostCard(string guid, string boostName, string nameLocalisationKey, string icon, int overtakeTier, int blockTier, int gripTier, int speedTier,
        int cornersTier, int wetnessTier, int tyreUseTier, int fuelUseTier)
        : base(guid, boostName, string.Empty, Type.Boost, k_boostLevel, 0, Rarity.Common, 0, 0)
    {
        NameLocalisationKey = nameLocalisationKey;
        Icon = icon;
        OvertakeTier = overtakeTier;
        BlockTier = blockTier;
        GripTier = gripTier;
        SpeedTier = speedTier;
        CornersTier = cornersTier;
        WetnessTier = wetnessTier;
        TyreUseTier = tyreUseTier;
        FuelUseTier = fuelUseTier;
    }

    public string NameLocalisationKey { get; private set; }
    public string Icon { get; private set; }
    public int OvertakeTier { get; private set; }
    public int BlockTier { get; private set; }
    public int GripTier { get; private set; }
    public int SpeedTier { get; private set; }
    public int CornersTier { get; private set; }
    public int WetnessTier { get; private set; }
    public int TyreUseTier { get; private set; }
    public int FuelUseTier { get; private set; }

    public string LocalisedName
    {
        get
        {
            if (!string.IsNullOrEmpty(NameLocalisationKey) && Game.LocaliseKeyExists(NameLocalisationKey))
            {
                return Game.Localise(NameLocalisationKey);
            }
            return Name;
        }
    }
}
