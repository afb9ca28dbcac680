/// <summary>
/// A driver card at one level, with the driver's stats at that level.
/// </summary>
public class DriverCard : Card
{
    public DriverCard(string guid, string name, string tagName, int level, int cardsToUpgrade, Rarity rarity, int coinsToUpgrade, string icon,
        int overtaking, int blocking, int smoothness, int fuelUse, int tyreUse, int wetnessAbility, int series)
        : base(guid, name, tagName, Type.Driver, level, cardsToUpgrade, rarity, coinsToUpgrade, series)
    {
        Icon = icon;
        Overtaking = overtaking;
        Blocking = blocking;
        Smoothness = smoothness;
        FuelUse = fuelUse;
        TyreUse = tyreUse;
        WetnessAbility = wetnessAbility;
    }

    public string Icon { get; private set; }
    public int Overtaking { get; private set; }
    public int Blocking { get; private set; }
    public int Smoothness { get; private set; }
    public int FuelUse { get; private set; }
    public int TyreUse { get; private set; }
    public int WetnessAbility { get; private set; }

    /// <summary>
    /// Test drivers are the ones the tutorial lends the player.
    /// </summary>
    public bool IsTestDriver
    {
        get
        {
            TeamLoadout ftueLoadout = Game.SeriesList != null ? Game.SeriesList.FTUEPlayerLoadout : null;
            return ftueLoadout != null && ftueLoadout.IsEquipped(this);
        }
    }

    public QuaroLia.DriverStats ToStats()
    {
        return new QuaroLia.DriverStats
        {
            GUID = GUID,
            Overtaking = Overtaking,
            Blocking = Blocking,
            Smoothness = Smoothness,
            FuelUse = FuelUse,
            TyreUse = TyreUse,
            WetnessAbility = WetnessAbility,
        };
    }
}
