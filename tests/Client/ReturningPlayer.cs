using UnityEngine;

namespace Tests.Client
{
    internal static class ReturningPlayer
    {
        // A new save in the data folder whose tutorial is done, so the next boot goes to the Home screen
        internal static void SaveWithTutorialDone(string dataFolder)
        {
            EngineHost.PersistentDataPath = dataFolder;
            EllaRiaManager<Save>.Create<SaveManager>();
            EllaRiaManager<Save>.ResetLocal(Game.k_saveName);
            Save.Current.m_currentFTUEStep = Resources.Load<FTUEConfiguration>("Data/FTUE/FTUEConfiguration").GetLastStep().Id;
            SaveManager.Save();
        }
    }
}
