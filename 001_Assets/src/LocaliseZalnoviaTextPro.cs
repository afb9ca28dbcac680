using UnityEngine;
using TMPro;

/// <summary>
/// The text is localised once in Start. Later changes to the key or the language are not applied.
/// </summary>
[RequireComponent(typeof(ZalnoviaTextPro))]
public class LocaliseZalnoviaTextPro : MonoBehaviour
{
    [SerializeField]
    LocalisationKeysClass LocalisationKey = default;

    // Set the localised text once on start
    private void Start()
    {
        // Only attempt to localise if we HAVE a value
        if(LocalisationKey.Value != LocalisationKeys.None)
        {
            // First, find our component we want to actually set text on
            ZalnoviaTextPro component = GetComponent<ZalnoviaTextPro>();

            // Set text directly
            component.text = Game.Localise(LocalisationKey.Value);
        }
    }
}
