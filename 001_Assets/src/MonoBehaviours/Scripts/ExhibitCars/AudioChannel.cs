/*
 * Plays one-shot sounds on a pool of child AudioSources that Start collects, so Start must run
 * before any other call. PlayOneShotSound asks FindFreeSlot for a slot. The first slot that is
 * neither playing nor locked wins; otherwise the overflow policy picks the oldest or youngest
 * start time, or nothing. PlayAt plays at once if the clip is loaded. Otherwise it locks the slot
 * and registers DelayedPlayCallback, which starts the sound when the clip arrives unless
 * StopAllSounds has unlocked the slot first.
 */
using UnityEngine;

public class AudioChannel : MonoBehaviour
{
    private enum ChannelOverflowHandling
    {
        None = 0,       // sounds will be allowed to replace each other,
        KillOldest = 1, // if a new sound starts while old ones were still playing, we'll stop the oldest one (Good for impact sounds)
        KillYoungest = 2, // if a new sound starts while old ones were still playing, we'll stop the youngest one (Good for ui sounds)
    };

    AudioSource[] m_audioSources;
    float[] m_audioStartTimes;
    /// <summary>
    /// Marks slots that are waiting for a clip to load; a locked slot counts as busy even though it
    /// is not playing.
    /// </summary>
    bool[] m_isLocked;

    [SerializeField]
    ChannelOverflowHandling m_overflowHandling = ChannelOverflowHandling.KillOldest;

    void Start()
    {
        m_audioSources = GetComponentsInChildren<AudioSource>();
        m_audioStartTimes = new float[m_audioSources.Length];
        m_isLocked = new bool[m_audioSources.Length];
        for (int i = 0; i < m_isLocked.Length; i++)
        {
            m_isLocked[i] = false;
        }
    }

    public void PlayOneShotSound(AudioResource audioResource, float volume = 1.0f, float pitch = 1.0f)
    {
        int freeSlot = FindFreeSlot();
        // A result of -1 (policy None with every slot busy, or no child sources) silently drops
        // the sound.
        if (freeSlot >= 0)
        {
            PlayAt(audioResource, freeSlot, volume);
        }
    }

    public void StopAllSounds()
    {
        for (int i = 0; i < m_audioSources.Length; i++)
        {
            m_audioSources[i].Stop();
            // Clearing the lock turns any pending DelayedPlayCallback for this slot into a no-op.
            m_isLocked[i] = false;
        }
    }

    int FindFreeSlot()
    {
        int foundSlot = -1;

        // find earliest finsihed audio
        float earliestAudioStartTime = float.MaxValue;
        float latestAudioStartTime = float.MinValue;

        int oldestAudioIndex = -1;
        int youngestAudioIndex = -1;

        // Example: three busy slots with start times 3.0, 1.5 and 4.2 give oldest index 1 and
        // youngest index 2; a locked slot takes part with the time its play was requested.
        for (int i = 0; i < m_audioSources.Length; i++)
        {
            if (!m_audioSources[i].isPlaying && !m_isLocked[i])
            {
                foundSlot = i;
                break;
            }

            if (m_audioStartTimes[i] < earliestAudioStartTime)
            {
                earliestAudioStartTime = m_audioStartTimes[i];
                oldestAudioIndex = i;
            }
            if (m_audioStartTimes[i] > latestAudioStartTime)
            {
                latestAudioStartTime = m_audioStartTimes[i];
                youngestAudioIndex = i;
            }
        }

        if (foundSlot < 0) // we haven't found anything free
        {
            switch (m_overflowHandling)
            {
                // Any unrecognised enum value shares the None branch and returns -1.
                default:
                case ChannelOverflowHandling.None:
                    {
                        // Do nothing
                        break;
                    }
                case ChannelOverflowHandling.KillOldest:
                    {
                        foundSlot = oldestAudioIndex;
                        break;
                    }
                case ChannelOverflowHandling.KillYoungest:
                    {
                        foundSlot = youngestAudioIndex;
                        break;
                    }
            }
        }
        return foundSlot;
    }

    void PlayAt(AudioResource audioResource, int index, float volume)
    {
        var clip = audioResource.Clip;

        // Volume is set even when playback is deferred, so a delayed play uses it too.
        m_audioSources[index].volume = volume;

        // Unscaled time keeps the oldest/youngest ordering correct when Time.timeScale changes.
        m_audioStartTimes[index] = Time.unscaledTime;

        if (clip != null)
        {
            m_audioSources[index].clip = clip;
            m_audioSources[index].Play();
        }
        else
        {
            m_isLocked[index] = true;
            audioResource.NotifyWhenReady(DelayedPlayCallback, index);
        }
    }

    private void DelayedPlayCallback(AudioClip audioClip, int index)
    {
        // The lock check lets StopAllSounds cancel a play whose clip had not loaded yet.
        if (m_isLocked[index])
        {
            m_audioSources[index].clip = audioClip;
            m_isLocked[index] = false;
            m_audioSources[index].Play();
        }
    }
}
