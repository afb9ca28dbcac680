/*
 * Shows a speech bubble each time the overlay transitions in, and hides it when the global router
 * raises SwitchDriver.
 */
using UnityEngine;

public class UIFTUESwitchDriversOverlay : ZalnoviaScreenBase 
{
    [SerializeField] GameObject m_speechBubble = default;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        m_speechBubble.gameObject.SetActive(true);

        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(onSwitchDrivers, MultiplayerEventCode.SwitchDriver));
    }

    private void onSwitchDrivers()
    {
        m_speechBubble.gameObject.SetActive(false);
    }
}
