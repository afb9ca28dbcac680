using UnityEngine;

/// <summary>
/// Objects with this component are not destroyed during scene changes.
/// </summary>
public class DontDestroy : MonoBehaviour
{
    void Awake()
    {
        // Passing the component keeps its whole GameObject alive across scene loads.
        DontDestroyOnLoad(this);
    }
}
