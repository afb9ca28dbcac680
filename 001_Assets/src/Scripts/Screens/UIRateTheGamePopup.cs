public class UIRateTheGamePopup : ZalnoviaScreenBase
{
    public void RateTheGame()
    {
        ZalnoviaSingleton<Game>.Get.GoToPlatformPage();
        BackendAPI.ClaimRatingReward();
        Save.Current.m_didGetRatePopupReward = true;
        SaveManager.Save();
        Close();
    }
}
