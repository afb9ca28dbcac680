using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A frosted backdrop made from a capture of the screen, shown while this component is enabled.
/// </summary>
public class UIScreenShotBlur : MonoBehaviour
{
    [SerializeField]
    private RawImage m_target;

    [SerializeField, Range(1, 16)]
    private int m_downsample = 4;

    private Texture2D m_capture;

    private void OnEnable()
    {
        if (m_target != null)
        {
            m_target.enabled = m_capture != null;
        }
    }

    private void OnDisable()
    {
        if (m_target != null)
        {
            m_target.enabled = false;
        }
    }

    /// <summary>Captures the screen at the end of this frame into a downsampled texture shown as the backdrop.</summary>
    public void CaptureBlur()
    {
        StartCoroutine(CaptureAtEndOfFrame());
    }

    private IEnumerator CaptureAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();

        int width = Mathf.Max(1, Screen.width / m_downsample);
        int height = Mathf.Max(1, Screen.height / m_downsample);
        if (m_capture == null || m_capture.width != width || m_capture.height != height)
        {
            m_capture = new Texture2D(width, height);
        }

        Texture2D screen = new Texture2D(Screen.width, Screen.height);
        screen.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
        Color[] pixels = new Color[width * height];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = screen.GetPixelBilinear((i % width + 0.5f) / width, (i / width + 0.5f) / height);
        }
        m_capture.SetPixels(pixels);
        m_capture.Apply();
        Destroy(screen);

        if (m_target != null)
        {
            m_target.texture = m_capture;
            m_target.enabled = enabled;
        }
    }
}
