/*
 * Wraps a child FPSCounter: Awake hides it, MinFps and MaxFps expose its lowest and highest rates
 * since the last reset, and ResetFPS clears them. While enabled, it adds a "Diagnostics" debug
 * panel section with a button that shows or hides the counter.
 */
using UnityEngine;

public class Diagnostics : ZalnoviaSingleton<Diagnostics>
{
    private Camera mainCamera;
    private Transform cachedTransform;
    private FPSCounter fpsCounter;

    /// <summary>
    /// FPSCounter reads this as recalculations per second: its window is 1 / UpdateRate seconds, so
    /// 2 gives 0.5 s.
    /// </summary>
    public float UpdateRate;
    public float ZAxisOffset;

    public int MinFps
    {
        get
        {
            return fpsCounter.MinSinceLastReset;
        }
    }

    public int MaxFps
    {
        get
        {
            return fpsCounter.MaxSinceLastReset;
        }
    }

    private void Awake()
    {
        fpsCounter = GetComponentInChildren<FPSCounter>();

        // always hide the fps at startup
        fpsCounter.IsShowing = false;
    }

    private void OnEnable()
    {
        if (DebugPanel.Exists)
        {
            DebugPanel.RegisterSection("Diagnostics", 90, RenderDiagnosticsPanel);
        }
    }

    private void OnDisable()
    {
        if (DebugPanel.Exists)
        {
            DebugPanel.UnregisterSection("Diagnostics");
        }
    }

    private void Start()
    {
        cachedTransform = GetComponent<Transform>();
    }

    private void LateUpdate()
    {
    }

    private void RenderDiagnosticsPanel()
    {
        GUILayout.BeginHorizontal();
        // With no counter the button is greyed out, and GUI.enabled is restored afterwards so
        // later panel controls stay usable.
        if (fpsCounter == null)
        {
            GUI.enabled = false;
        }
        if (GUILayout.Button("Toggle FPS", GUILayout.Width(100)))
        {
            fpsCounter.IsShowing = !fpsCounter.IsShowing;
        }
        GUI.enabled = true;
        GUILayout.EndHorizontal();
    }

    public void ResetFPS()
    {
        if (fpsCounter == null)
        {
            fpsCounter = GetComponentInChildren<FPSCounter>();
        }
        fpsCounter.Reset();
    }
}
