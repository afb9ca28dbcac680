/*
 * Confirms that the player has joined a race weekend by showing its name. Continue stops the
 * particle effect, closes the popup and opens the race weekend screen.
 */
using UnityEngine;

public class UIRaceWeekendJoinConfirmPopup : ZalnoviaPopupBase<UIRaceWeekendJoinConfirmPopup.Data>
{
    [UnityEngine.Header("Race Weekend Join Confirm Popup")]
    [SerializeField] ParticleSystem m_particles;
    [SerializeField] ZalnoviaText m_raceName;

    //---------------------------------------------------------------------
    // Publics
    //---------------------------------------------------------------------
    public class Data : ZalnoviaPopupData
    {
        public Data() : base(LocalisationKeys.None, LocalisationKeys.None)
        {

        }
    }

    //---------------------------------------------------------------------
    // Overrides
    //---------------------------------------------------------------------

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        // The name is read from the game's current race weekend; Data itself carries nothing.
        m_raceName.text = Game.RaceWeekend.Name;
    }

    //---------------------------------------------------------------------
    // Privates / Protected
    //---------------------------------------------------------------------

    public void Continue()
    {
        // Stops the particle system and clears particles already emitted, so none are left on
        // screen after the popup closes.
        m_particles.Stop();
        m_particles.Clear();
        
        Close();
        
        ZalnoviaScreenManager.GoToScreen(ScreenNames.RaceWeekendScreen);
    }
}
