/*
 * Wraps a device media player in a Unity component so that scripts and UI can play video into a
 * render target object. Awake creates the underlying player, and every other member forwards to
 * it. The properties and callback setters forward directly, so they need Awake to have run first.
 * The methods check for a player and do nothing when there is none. Play first points the target's
 * RawImage at the buffer texture and then hands the target to the player. Clicks on this object
 * are reported through a separate callback.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ZalnoviaMediaPlayer : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private GameObject renderTarget;
    [SerializeField] private Texture2D bufferImage;
    
    private IMediaPlayer mediaPlayer;

    public bool IsPlaying
    {
        get { return mediaPlayer.IsPlaying; }
    }

    public long LengthInSeconds
    {
        get { return mediaPlayer.LengthInSeconds; }
    }

    public System.Action OnPlaybackComplete
    {
        set { mediaPlayer.OnPlaybackComplete = value; }
    }

    public System.Action OnPlaybackStopped
    {
        set { mediaPlayer.OnPlaybackStopped = value; }
    }

    public System.Action OnPlaybackPaused
    {
        set { mediaPlayer.OnPlaybackPaused = value; }
    }

    public System.Action OnPlaybackRegionClicked;

    void Awake()
    {
        mediaPlayer = new DeviceMediaPlayer();
    }

    public void Play(string path, bool loop = false, bool muteAudio = false)
    {
        // Without a render target, no texture is assigned and no playback starts, and the call
        // returns silently.
        if (renderTarget != null)
        {
            RawImage ri = renderTarget.GetComponent<RawImage>();
            // The target may lack a RawImage; playback still starts, only the buffer texture swap
            // is skipped.
            if (ri != null)
			{
				ri.texture = bufferImage;
			}
           
            mediaPlayer.RenderTarget = renderTarget;
            mediaPlayer.Play(path, loop, muteAudio);
        }
    }

    public void Resume()
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.Resume();
        }
    }

    public void Stop()
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.Stop();
        }
    }

    public void Pause()
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.Pause();
        }
    }

    public void SetVolume(float value_01)
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.SetVolume(value_01);
        }
    }

    public void AddTimeChangedEventHandler(UnityAction<long> handler)
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.AddTimeChangedEventHandler(handler);
        }
    }

    public void RemoveTimeChangedEventHandler(UnityAction<long> handler)
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.RemoveTimeChangedEventHandler(handler);
        }
    }

    public void AddErrorEventHandler(UnityAction handler)
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.AddErrorEventHandler(handler);
        }
    }

    public void RemoveErrorEventHandler(UnityAction handler)
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.RemoveErrorEventHandler(handler);
        }
    }

    /// <summary>
    /// Unity's event system calls this when the object is clicked. It only raises
    /// OnPlaybackRegionClicked and leaves playback unchanged.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (OnPlaybackRegionClicked != null)
        {
            OnPlaybackRegionClicked();
        }
    }
}
