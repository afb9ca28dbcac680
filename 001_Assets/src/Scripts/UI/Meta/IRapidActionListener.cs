using UnityEngine;

/// <summary>
/// Receives the held/repeated actions of rapid action buttons through a ScreenEventCollector.
/// </summary>
public interface IRapidActionListener
{
    bool RapidActionStart(RapidActionType action, string custom, GameObject source);
    void RapidAction(RapidActionType action, string custom, GameObject source);
    void RapidActionEnd(RapidActionType action, string custom, GameObject source);
    void RapidActionPressure(RapidActionType action, float pressure, string custom, GameObject source);
}
