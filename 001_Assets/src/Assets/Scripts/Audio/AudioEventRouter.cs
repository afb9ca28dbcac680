using UnityEngine;

/// <summary>
/// Route animation events to the event bus. Animation systems require a method of the target
/// monobehaviour to send events to.
/// </summary>
[RequireComponent(typeof(Animator))]
public class AudioEventRouter : MonoBehaviour
{
    public void PlayOneShotSound(string soundName)
    {
        if (string.IsNullOrEmpty(soundName))
        {
            return;
        }
        // Only exact, case-sensitive member names pass this check, so Enum.Parse below never
        // throws; unknown names just log a warning.
        if (System.Enum.IsDefined(typeof(SoundClipNames), soundName))
        {
            SoundClipNames soundClipName = (SoundClipNames)System.Enum.Parse(typeof(SoundClipNames), soundName);
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, soundClipName);
        }
        else
        {
            Debug.LogWarning("Sound not found: " + soundName);
        }

    }
}
