/// <summary>
/// Follows a screen through its content refreshes and transitions in and out.
/// </summary>
public interface IScreenTransitionListener
{
    void RefreshContent(object payload);
    void OnWillTransitionIn();
    void OnHasTransitionedIn();
    void OnWillTransitionOut();
    void OnHasTransitionedOut();
}
