/// <summary>
/// Builds the card for a row of the car part and driver libraries.
/// </summary>
public static class CardDataExtensions
{
    public static ComponentCard ToCard(this CarComponent data)
    {
        if (data == null)
        {
            return null;
        }

        ComponentCard.CarpartType type = Game.CardManager.GetComponentType(data.Guid);

        return new ComponentCard(data.Guid, data.Name, string.Empty, data.Level, data.CardsToUpgrade, data.RARITY, data.CoinsToUpgrade, type,
            data.Reliability, data.Power, data.Aero, data.Grip, data.PitStopTime, data.Series);
    }

    public static DriverCard ToCard(this DriversData data)
    {
        if (data == null)
        {
            return null;
        }

        return new DriverCard(data.Guid, data.Name, data.Tagname, data.Level, data.Cardstoupgrade, data.RARITY, data.Coinstoupgrade, data.Icon,
            data.Overtaking, data.Blocking, data.Smoothness, data.Fueluse, data.Tyreuse, data.Wetweatherability, data.Series);
    }
}
