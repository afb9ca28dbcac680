/*
 * Race widget with three fixed rows showing the local player's selected car and its neighbours in
 * race order. Each refresh picks a three-rank window and fetches the car at each rank. It
 * highlights the player's row with the second colour and fills in the name, time or gap, pit stops
 * and tyre icon.
 */
using UnityEngine;

public class UILiveRankings : UpdateDuringRace
{
    [SerializeField]
    private ZalnoviaText[] m_positionLabel;

    [SerializeField]
    private ZalnoviaText[] m_nameLabel;

    [SerializeField]
    private UITyreIcon[] m_tyreIcons;

    [SerializeField]
    private ZalnoviaText[] m_timeLabel;

    [SerializeField]
    private ZalnoviaText[] m_stopsLabel;

    [SerializeField]
    private ZalnoviaImage[] m_rowbgd;

    [SerializeField]
    private Color[] m_colors;

    protected override void refresh()
    {
        if (Game.RaceMode == QuaroLia.RaceMode.None)
        {
            return;
        }

        var localPlayerCar = Game.Race.Cars.GetLocalPlayerCar(RaceManager.SelectedDriver);
        var leadCar = Game.Race.Cars.GetCarAtRaceRank(1);
        // numCars is one less than the car count and serves as the last rank the window can end
        // on.
        int numCars = Game.Race.Cars.NumCars - 1;
        int[] idxs;
        // The window shifts at the ends so that all three rows stay filled. Rank 1 shows ranks
        // 1-3, rank numCars shows the three ranks ending there, and rank 5 shows ranks 4-6.
        if (localPlayerCar.RaceRank == 1)
        {
            idxs = new int[] { 1, 2, 3 };
        }
        else if (localPlayerCar.RaceRank == numCars)
        {
            idxs = new int[] { (numCars - 2), (numCars - 1), (numCars) };
        }
        else
        {
            idxs = new int[] { (localPlayerCar.RaceRank - 1), (localPlayerCar.RaceRank), (localPlayerCar.RaceRank + 1) };
        }
        for (int i = 0; i < 3; i++)
        {
            m_positionLabel[i].text = idxs[i].ToString();
            var car = Game.Race.Cars.GetCarAtRaceRank(idxs[i]);
            if (car != null)
            {
                m_nameLabel[i].text = car.DriverTagName;
                m_rowbgd[i].color = (car.CarIndex != localPlayerCar.CarIndex ? m_colors[0] : m_colors[1]);
                // Timing, stops and tyres are written only after the car has covered a sector or
                // lap. When no car is found, the row keeps its old labels except for the position.
                if (car.CurrentLap > 0 || car.CurrentSectorInLap > 0)
                {
                    float diff = car.getGap(leadCar);
                    string time = "+" + ((float)diff).ToString("0.000");
                    if (car.Retired)
                    {
                        time = "RET";
                    }
                    else if (car.InPitLane && Game.RaceMode == QuaroLia.RaceMode.Race)
                    {
                        time = "PIT";
                    }
                    else if (leadCar == null || car.CarIndex == leadCar.CarIndex)
                    {
                        time = ((float)car.CurrentLap).ToString("0.000");
                    }
                    m_timeLabel[i].text = time;
                    m_stopsLabel[i].text = car.NumPitStops.ToString();
                    m_tyreIcons[i].TyreType = car.CurrentTyres;
                    m_tyreIcons[i].TyreWear = car.TyreCondition;
                }
            }
        }
    }
}
