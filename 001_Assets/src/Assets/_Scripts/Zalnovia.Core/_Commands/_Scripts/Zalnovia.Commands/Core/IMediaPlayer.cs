using System;
using UnityEngine;
using UnityEngine.Events;

public interface IMediaPlayer
{
    bool IsPlaying { get; }
    long LengthInSeconds { get; }
    GameObject RenderTarget { get; set; }

    Action OnPlaybackComplete { get; set; }
    Action OnPlaybackStopped { get; set; }
    Action OnPlaybackPaused { get; set; }

    void Play(string path, bool loop, bool muteAudio);
    void Pause();
    void Resume();
    void Stop();
    void SetVolume(float value_01);

    void AddTimeChangedEventHandler(UnityAction<long> handler);
    void RemoveTimeChangedEventHandler(UnityAction<long> handler);
    void AddErrorEventHandler(UnityAction handler);
    void RemoveErrorEventHandler(UnityAction handler);
}
