using UnityEngine;

using QuaroLia;

public abstract class MultiplayerModeSyncedScreen : ZalnoviaScreenBase
{
    protected abstract RaceMode[] validModes { get; }
    
    private void Update()
    {
        // The check runs every frame, but only while this screen is current. The server's mode
        // wins over the screen.
        if (Game.Race != null && Game.ScreenManager.CurrentScreen == this)
        {
            // We're able to -inform- the server as to our wishes
            // but the server has final say, so here we update our UI to reflect that.
            foreach (RaceMode mode in validModes)
            {
                // Any valid mode that matches stops the check. An empty validModes array always
                // counts as a mismatch.
                if (Game.RaceMode == mode)
                {
                    return;
                }
            }

            Debug.LogFormat("Mismatch between race mode {0} and Current screen {1}, attempting to fix", Game.RaceMode, gameObject.name);

            // This is called again every frame until the mode and the screen agree.
            matchScreenToCurrentServerMode(Game.RaceMode);
        }
   }

    /// <summary>
    /// This screen is misaligned with the current mode.
    ///
    /// Your job: Match the screens in the nav bucket
    /// to the mode passed.
    /// </summary>
    /// <param name="mode"></param>
    protected abstract void matchScreenToCurrentServerMode(QuaroLia.RaceMode mode);

}
