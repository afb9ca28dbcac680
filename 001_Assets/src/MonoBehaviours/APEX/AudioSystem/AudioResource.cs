/*
 * Holds one sound's settings and lazily loads its AudioClip by name through ResourceManager, as a
 * coroutine hosted on the audio manager. Init must run before Load or a Clip read, because it
 * supplies the coroutine host and triggers the optional prewarm load. A caller that gets a null
 * Clip can queue a callback and slot index with NotifyWhenReady. OnResourceLoaded then runs the
 * queued callbacks in order and empties both queues.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AudioResource
{
    [SerializeField]
    string m_soundID = null;
    [SerializeField]
    string m_resourceName = null;
    [SerializeField]
    bool m_prewarm = false; // will load audio at startup, so no stutter when needed

    [SerializeField]
    float m_volume = 1.0f;
    [SerializeField]
    float m_pitch = 1.0f;

    [SerializeField]
    int m_channel = 0;

    AudioClip m_audioClip = null;
    /// <summary>
    /// Set when a load starts, not when it finishes, so Clip can return null while a load is still
    /// running.
    /// </summary>
    bool m_isLoaded = false;

    /// <summary>
    /// Parallel to m_channelIndicies: entry i of each list belongs to the same NotifyWhenReady
    /// call, and the two lists are always added to and cleared together.
    /// </summary>
    List<Action<AudioClip, int>> m_callbacks = new List<Action<AudioClip, int>>();
    List<int> m_channelIndicies = new List<int>();
    ZalnoviaAudioManager m_audioManager;

    public string Name { get { return m_soundID; } }
    public string ResourceName { get { return m_resourceName; } }
    public int Channel { get { return m_channel; } }

    public float Volume { get { return m_volume; } }
    public float Pitch { get { return m_pitch; } }

    public AudioClip Clip
    {
        get
        {
            if (!m_isLoaded)
            {
                Load();
            }
            return m_audioClip;
        }
    }

    public void Init(ZalnoviaAudioManager audioManager)
    {
        m_audioManager = audioManager;

        if (m_prewarm)
        {
            Load();
        }
    }

    public void Load()
    {
        if (!m_isLoaded)
        {
            // Setting the flag before the coroutine starts means repeated Clip reads during a load
            // do not start a second load.
            m_isLoaded = true;
			m_audioManager.StartCoroutine(
				ResourceManager.LoadResourceAsync<AudioClip>(
					m_resourceName, false,
					OnResourceLoaded));
        }
    }

    void OnResourceLoaded(AudioClip audioClip)
    {
        m_audioClip = audioClip;
        if (m_audioClip == null) // something went wrong, reset and wait for next loading call
        {
            Debug.LogWarning("Unable to find audio clip: " + m_resourceName);
            // On failure the queued callbacks are dropped without being invoked.
            m_callbacks.Clear();
            m_channelIndicies.Clear();
        }
        else
        {
            if (m_callbacks.Count > 0)
            {
                for (int i = 0; i < m_callbacks.Count; i++)
                {
                    // Each callback gets the index it was registered with, in registration order.
                    m_callbacks[i](audioClip, m_channelIndicies[i]);
                }
                m_callbacks.Clear();
                m_channelIndicies.Clear();
            }
        }
    }

    public void Unload()
    {
        // Only forgets the clip, so the next Clip read or Load starts a fresh load.
        m_isLoaded = false;
        m_audioClip = null;
    }

    public void NotifyWhenReady(Action<AudioClip, int> callback, int index)
    {
        m_callbacks.Add(callback);
        m_channelIndicies.Add(index);
    }
}
