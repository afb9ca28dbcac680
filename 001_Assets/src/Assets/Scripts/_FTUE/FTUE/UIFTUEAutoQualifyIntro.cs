/*
 * As it transitions in, this intro screen for automatic qualifying fills two portraits with the
 * player's loadout drivers. Each portrait takes its frame from the card rarity, loads its icon
 * sprite from Resources by the driver's Icon path, and shows the driver's name.
 */
using UnityEngine;

public class UIFTUEAutoQualifyIntro : ZalnoviaScreenBase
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

    [Header("FTUE Auto Qualify Intro")]
    [SerializeField]
    private DriverPortrait m_driver0;

    [SerializeField]
    private DriverPortrait m_driver1;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        var loadout = Game.SeriesList.GetPlayerLoadout();
        m_driver0.SetDriver(loadout.Driver1);
        m_driver1.SetDriver(loadout.Driver2);
    }
}
