/*
 * As it transitions in, this screen fills four portraits: the player's two loadout drivers and the
 * AI rival's two. Each portrait takes its frame from the driver's card rarity, loads its icon
 * sprite from Resources by the Icon path, and shows the driver's name.
 */
using UnityEngine;

public class UIFTUEAutoQualifyRival : ZalnoviaScreenBase
{
    [System.Serializable]
    public class DriverPortrait
    {
        [SerializeField]
        private ZalnoviaImage m_frame;

        [SerializeField]
        private ZalnoviaImage m_image;

        [SerializeField]
        private ZalnoviaText m_name;

        public void SetDriver(DriverCard driver)
        {
            m_frame.sprite = Game.Palette.CardRarityImage(driver.Rarity, false);
            m_image.sprite = Resources.Load<Sprite>(driver.Icon);
            m_name.text = driver.Name;
        }
    }

    [Header("FTUE Auto Qualify Rival")]
    [SerializeField]
    private DriverPortrait m_playerDriver0;

    [SerializeField]
    private DriverPortrait m_playerDriver1;

    [SerializeField]
    private DriverPortrait m_rivalDriver0;

    [SerializeField]
    private DriverPortrait m_rivalDriver1;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        var playerLoadout = Game.SeriesList.GetPlayerLoadout();
        m_playerDriver0.SetDriver(playerLoadout.Driver1);
        m_playerDriver1.SetDriver(playerLoadout.Driver2);

        // The rival loadout is read again on every transition, so the portraits follow any change
        // made between showings.
        var rivalLoadout = Game.SeriesList.GetAIRivalLoadout();
        m_rivalDriver0.SetDriver(rivalLoadout.Driver1);
        m_rivalDriver1.SetDriver(rivalLoadout.Driver2);
    }
}
