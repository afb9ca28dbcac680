/*
 * Scroller row showing the car at race rank Index + 1: position, tag name, tyre, pit stops, and
 * time or gap to the leader. It refreshes on each index change while a race track exists, and
 * again every frame from Update, so the row follows overtakes live. Player and rival cars get a
 * portrait in a team-coloured frame; other cars get a team-coloured stripe.
 */
using UnityEngine;

public class UILiveRankingItem : ZalnoviaScrollerItem
{
    [SerializeField]
    private PlayerProfile m_player;

    [SerializeField]
    private PlayerProfile m_rival;

    [SerializeField]
    private ZalnoviaText m_positionLabel;

    [SerializeField]
    private ZalnoviaText m_nameLabel;

    [SerializeField]
    private UITyreIcon m_tyreIcon;

    [SerializeField]
    private ZalnoviaText m_stopsLabel;

    [SerializeField]
    private ZalnoviaText m_timeLabel;

    [SerializeField]
    private ZalnoviaImage m_teamStripe;

    [SerializeField]
    private ZalnoviaImage m_teamImageFrame;

    [SerializeField]
    private ZalnoviaImage m_teamImage;

    [SerializeField]
    private GameObject m_playerIndicator;

    [SerializeField]
    private GameObject m_rivalIndicator;

    private void Update()
    {
        refresh(Index);
    }

    protected override void OnIndexChanged(int index)
    {
        base.OnIndexChanged(index);

        if (RaceManager.HasInstance && RaceManager.ClientTrack != null)
        {
            refresh(index);
        }
    }

    private void ResetValues()
    {
        m_nameLabel.text = "-";
        m_tyreIcon.gameObject.SetActive(false);
        m_stopsLabel.text = "-";
        m_timeLabel.text = "-";
        m_teamImage.transform.parent.gameObject.SetActive(false);
    }

    public void refresh(int index)
    {
        if (Game.Race == null)
        {
            return;
        }

        // Relies on the enum order: any mode before Qualifying blanks the row.
        if (Game.RaceMode < QuaroLia.RaceMode.Qualifying)
        {
            ResetValues();
            return;
        }

        int pos = index + 1;
        // The car always comes from race rank, while the reference car for gaps is the qualifying
        // leader in Qualifying and the race leader otherwise.
        var car = Game.Race.Cars.GetCarAtRaceRank(pos);
        ClientCar lead = null;
        if (Game.RaceMode == QuaroLia.RaceMode.Qualifying)
        {
            lead = Game.Race.Cars.GetCarAtQualifyingRank(1);
        }
        else
        {
            lead = Game.Race.Cars.GetCarAtRaceRank(1);
        }

        m_positionLabel.text = pos.ToString();
        // Reset to white on every refresh so that a stripe tinted for a previous car does not
        // carry over to an empty row.
        m_teamStripe.color = Color.white;
        if (car == null)
        {
            ResetValues();
            return;
        }

        bool isPlayerOrRival = car.IsPlayerOrRival;

        m_nameLabel.text = car.DriverTagName;
        m_teamStripe.gameObject.SetActive(!isPlayerOrRival);

        m_teamImage.transform.parent.gameObject.SetActive(isPlayerOrRival);
        m_tyreIcon.TyreType = car.CurrentTyres;
        m_tyreIcon.TyreWear = car.TyreCondition;
        m_stopsLabel.text = car.NumPitStops.ToString();
        m_tyreIcon.gameObject.SetActive(true);

        if (isPlayerOrRival)
        {
            m_teamImage.sprite = car.IsLocalPlayer ? m_player.ProfilePic : m_rival.ProfilePic;
            m_teamImageFrame.color = Game.Palette.TeamColor(car);
        }
        else
        {
            m_teamStripe.color = Game.Palette.TeamColor(car);
        }

        m_playerIndicator.SetActive(car.IsLocalPlayer);
        m_rivalIndicator.SetActive(car.IsRival);

        // The time label changes only once the car has covered a sector or lap; before that it
        // keeps its earlier text.
        if (car.CurrentLap > 0 || car.CurrentSectorInLap > 0)
        {
            float diff = car.getGap(lead);
            string time = "+" + ((float)diff).ToString("0.000");
            // Priority is retired, then in the pit lane during a race, then leader. A car that is
            // none of these shows its gap, for example +1.234.
            if (car.Retired)
            {
                time = "RET";
            }
            else if (car.InPitLane && Game.RaceMode == QuaroLia.RaceMode.Race)
            {
                time = "PIT";
            }
            else if (lead == null || car.CarIndex == lead.CarIndex)
            {
                time = ((float)car.CurrentLap).ToString("0.000");
            }

            m_timeLabel.text = time;
        }
    }
}
