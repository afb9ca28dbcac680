using UnityEngine;

/// <summary>
/// The car exhibit in the menus, switched on and off from the debug panel.
/// </summary>
public class Showroom : MonoBehaviour
{
    public bool IsEnabled { get { return gameObject.activeSelf; } }

    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }
}
