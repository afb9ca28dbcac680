/*
 * Deactivates its own GameObject each time it is enabled, so it never stays active.
 */
using UnityEngine;

public class OnlyEnabledDuringDevelopment : MonoBehaviour
{
    private void OnEnable()
    {
        gameObject.SetActive(false);
    }
}
