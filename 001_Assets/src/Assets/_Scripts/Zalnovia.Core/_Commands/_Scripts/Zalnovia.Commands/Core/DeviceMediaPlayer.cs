// Stands in for the device's video player: this machine decodes no video, so a video that is asked for doesn't play and the error handlers are told.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

public class DeviceMediaPlayer : IMediaPlayer
{
    private UnityAction m_onError;

    public bool IsPlaying
    {
        get { return false; }
    }

    public long LengthInSeconds
    {
        get { return 0; }
    }

    public GameObject RenderTarget { get; set; }

    public Action OnPlaybackComplete { get; set; }
    public Action OnPlaybackStopped { get; set; }
    public Action OnPlaybackPaused { get; set; }

    public void Play(string path, bool loop, bool muteAudio)
    {
        string file = Path.IsPathRooted(path) ? path : Path.Combine(Application.streamingAssetsPath, path);
        Debug.Log("[MediaPlayer] can't play " + file + (File.Exists(file) ? ": no video decoder on this device" : ": no such file"));
        m_onError?.Invoke();
    }

    public void Pause()
    {
    }

    public void Resume()
    {
    }

    public void Stop()
    {
    }

    public void SetVolume(float value_01)
    {
    }

    // Nothing plays, so the playback time never changes
    public void AddTimeChangedEventHandler(UnityAction<long> handler)
    {
    }

    public void RemoveTimeChangedEventHandler(UnityAction<long> handler)
    {
    }

    public void AddErrorEventHandler(UnityAction handler)
    {
        m_onError += handler;
    }

    public void RemoveErrorEventHandler(UnityAction handler)
    {
        m_onError -= handler;
    }
}
