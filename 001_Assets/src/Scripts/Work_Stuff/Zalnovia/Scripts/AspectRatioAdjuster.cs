/*
 * Picks a CanvasScaler width/height match value from the screen's aspect ratio and applies it to
 * every canvas of each screen created after Start. Awake sorts the settings and selects one. Start
 * subscribes to screen creation only if a setting matched, so with no match the canvases keep
 * their own values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AspectRatioAdjuster : MonoBehaviour
{
    [Serializable]
    public class AspectRatioSetting
    {
        [Tooltip("Only used to display in Editor")]
        public string Name = string.Empty;
        [Tooltip("Ratio of WIDTH to HEIGHT. So a screen with 1920x1080 will be 1.7, which is 16:9")]
        public float MinAspectRatio = 1.0f;

        [Tooltip("If the screen's aspect ratio is equal or greater to the above value, the Canvas will get this setting")]
        [Range(0.0f, 1.0f)]
        public float UnityCanvasScaleMatch = 1.0f;
    }

    [SerializeField]
    private List<AspectRatioSetting> m_settings = new List<AspectRatioSetting>();

    private AspectRatioSetting m_screenAspectRatioSetting = null;

    private RouterSubscription m_routerSubscription = null;

    void Awake()
    {
        // First, sort the settings by Ratio, largest first
        m_settings.Sort((AspectRatioSetting a, AspectRatioSetting b) => { return b.MinAspectRatio.CompareTo(a.MinAspectRatio); } );
        // The setting is fixed here from the screen size at Awake; later resolution changes do not
        // select a new one.
        m_screenAspectRatioSetting = GetSettings();
    }

    void Start()
    {
        if (m_screenAspectRatioSetting != null)
        {
            m_routerSubscription = EventRouter.Global.Subscribe(OnScreenCreated, ZalnoviaUIEventCode.ScreenCreated);
        }
    }

    void OnScreenCreated(Enum enumValue, object parameter)
    {
        ZalnoviaScreenBase screen = parameter as ZalnoviaScreenBase;
        if (screen != null)
        {
            SetScreenCavasScalerMatch(screen);
        }
    }

    /// <summary>
    /// Requires m_screenAspectRatioSetting to be non-null; canvases without a CanvasScaler are
    /// skipped.
    /// </summary>
    public void SetScreenCavasScalerMatch(ZalnoviaScreenBase screen)
    {
        Canvas[] canvases = screen.Canvases;
        foreach (var c in canvases)
        {
            CanvasScaler cs = c.GetComponent<CanvasScaler>();
            if (cs != null)
            {
                cs.matchWidthOrHeight = m_screenAspectRatioSetting.UnityCanvasScaleMatch;
            }
        }
    }

    public AspectRatioSetting GetSettings()
    {
        return GetSettings(Screen.width, Screen.height);
    }

    public AspectRatioSetting GetSettings(int screenWidth, int screenHeight)
    {
        // The long side is always divided by the short side, so portrait 1080x1920 and landscape
        // 1920x1080 both give about 1.78.
        float widthToHeight = screenWidth <= screenHeight ? (float)screenHeight / screenWidth : (float)screenWidth / screenHeight;

        foreach (var setting in m_settings)
        {
            // The list is sorted largest first, so the first match is the highest minimum not
            // above the ratio: with minimums 2.0, 1.7 and 1.0, a 1.78 screen gets 1.7. A ratio
            // below every minimum returns null.
            if (widthToHeight >= setting.MinAspectRatio)
            {
                return setting;
            }
        }

        return null;
    }
}
