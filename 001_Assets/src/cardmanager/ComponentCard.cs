/// <summary>
/// A car part card at one level, with the part's stats at that level.
/// </summary>
public class ComponentCard : Card
{
    public enum CarpartType
    {
        FrontWing,
        RearWing,
        Suspension,
        Brakes,
        Engine,
        Gearbox,
        Max
    }

    public ComponentCard(string guid, string name, string tagName, int level, int cardsToUpgrade, Rarity rarity, int coinsToUpgrade, CarpartType componentType,
        int reliability, int power, int aero, int grip, float pitStopTime, int series)
        : base(guid, name, tagName, Type.CarPart, level, cardsToUpgrade, rarity, coinsToUpgrade, series)
    {
        ComponentType = componentType;
        Reliability = reliability;
        Power = power;
        Aero = aero;
        Grip = grip;
        PitStopTime = pitStopTime;
    }

    public CarpartType ComponentType { get; private set; }
    public int Reliability { get; private set; }
    public int Power { get; private set; }
    public int Aero { get; private set; }
    public int Grip { get; private set; }
    public float PitStopTime { get; private set; }

    public override string GetTypeName()
    {
        switch (ComponentType)
        {
            case CarpartType.FrontWing:
                return Game.Localise(LocalisationKeys.CAR_UPGRADE_FRONTWING);
            case CarpartType.RearWing:
                return Game.Localise(LocalisationKeys.CAR_UPGRADE_REARWING);
            case CarpartType.Suspension:
                return Game.Localise(LocalisationKeys.CAR_UPGRADE_SUSPENSION);
            case CarpartType.Brakes:
                return Game.Localise(LocalisationKeys.CAR_UPGRADE_BRAKES);
            case CarpartType.Engine:
                return Game.Localise(LocalisationKeys.CAR_UPGRADE_ENGINE);
            case CarpartType.Gearbox:
                return Game.Localise(LocalisationKeys.CAR_UPGRADE_GEARBOX);
            default:
                return base.GetTypeName();
        }
    }

    public QuaroLia.ComponentStats ToStats()
    {
        return new QuaroLia.ComponentStats
        {
            Power = Power,
            Aero = Aero,
            Grip = Grip,
            Reliability = Reliability,
            PitStopTime = PitStopTime,
        };
    }
}
