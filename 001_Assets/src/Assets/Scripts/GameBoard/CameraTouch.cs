/*
 * Drives the race's orbit camera from touch, mouse drag and scroll input. GameUpdate uses
 * Time.deltaTime and the touches kept from its previous call, so it is meant to run once per
 * frame. Each call compares this frame's touches with last frame's, after dropping any that land
 * on a ZalnoviaScreenBase UI. Two fingers pinch to change orbit distance, one finger drags yaw and
 * pitch, and a short release counts as a tap that asks the camera controller to switch views.
 * Input becomes a force, which is smoothed into a velocity and integrated into a 0..1 factor per
 * axis; the factors set the Cinemachine orbital follow offset. Restart must run first to fetch the
 * camera and seed the factors.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Cinemachine;
using System.Collections.Generic;
using System.Linq;

public class CameraTouch : MonoBehaviour
{
    /// <summary>
    /// Last yaw in degrees (-180..180) and orbit distance written to the camera. They only update
    /// when the Cinemachine body stage is an orbital transposer.
    /// </summary>
    public float CurrentYaw { get; private set; }
    public float CurrentZoom { get; private set; }

    protected float PPIScale;
    /// <summary>
    /// The Factor fields are each axis's normalized 0..1 position within its Min..Max range (yaw
    /// within -180..180), and the Vel fields are their smoothed rates of change per second.
    /// </summary>
    protected float ZoomVel;
    protected float ZoomFactor;
    public float ZoomMin = 100.0f;
    public float ZoomMax = 1000.0f;
    public float ZoomDefault = 200.0f;
    public float ZoomForce = 0.003f;
    /// <summary>
    /// Damping in 0..1 sets how much of last frame's velocity carries over (see
    /// GetTimeAdjustedFilterDamping). Yaw and pitch default to 0, so they follow the finger with no
    /// momentum.
    /// </summary>
    public float ZoomDamping = 0.7f;

    /// <summary>
    /// Force multipliers turn pixel motion into factor change: with zero damping, a one-finger drag
    /// of dx pixels moves YawFactor by dx*YawForce, so 100 px at 0.005 is 0.5 of a turn, 180
    /// degrees.
    /// </summary>
    public float YawForce = 0.005f;
    public float YawDefault = 0.0f;
    public float YawDamping = 0.0f;
    protected float YawVel;
    protected float YawFactor;

    public float PitchMin = -85.0f;
    public float PitchMax = -25.0f;
    public float PitchDefault = -70.0f;
    public float PitchForce = 0.01f;
    public float PitchDamping = 0.0f;
    protected float PitchVel;
    protected float PitchFactor;

    /// <summary>
    /// Touches from the previous GameUpdate call and from this one; matching them by fingerId gives
    /// each finger's motion between frames.
    /// </summary>
    protected List<Touch> LastTouches = new List<Touch>();
    protected List<Touch> FilteredTouches = new List<Touch>();
    /// <summary>
    /// Accumulated absolute movement in pixels since the current gesture began. A release with both
    /// components under 15 counts as a tap.
    /// </summary>
    protected Vector2 TouchMove;
    protected CinemachineVirtualCamera cineCamera;

    /// <summary>
    /// Seconds left during which input is ignored after a popup was open.
    /// </summary>
    private float m_popupOpenGravePeriod;

    private void Start()
    {
        PPIScale = 1.0f;
        if (Screen.dpi > 0.0f)
        {
            // Normalizes pinch and scroll zoom to a 300 dpi screen: at 600 dpi the same pixel
            // motion gives half the force. A dpi of 0 means unknown, so the scale stays 1.
            PPIScale = 300.0f / Screen.dpi;
        }

        Restart();
    }

    public void Restart()
    {
        cineCamera = gameObject.GetComponent<CinemachineVirtualCamera>();

        PitchVel = 0.0f;
        YawVel = 0.0f;
        ZoomVel = 0.0f;

        // Seed the factors from the defaults: zoom (200-100)/(1000-100)=0.11, yaw (0+180)/360=0.5,
        // pitch (-70+85)/(-25+85)=0.25.
        ZoomFactor = (ZoomDefault - ZoomMin) / (ZoomMax - ZoomMin);
        YawFactor = (YawDefault + 180.0f) / 360.0f;
        PitchFactor = (PitchDefault - PitchMin) / (PitchMax - PitchMin);

        // force skips the race and popup checks, so the default pose is written to the camera at
        // once.
        GameUpdate(true);
    }

    public void OnEnable()
    {
        // Car sprites are hidden whenever this component turns on or off. GameUpdate later decides
        // whether the entire-track view shows them.
        CarSprite.ShowAll(false, 0.0f);
    }

    public void OnDisable()
    {
        CarSprite.ShowAll(false, 0.0f);
    }

    public static float GetTimeAdjustedFilterDamping(float damping)
    {
        float frameTime = 1.0f / 60.0f;
        float rateReduction = frameTime * damping / (1.0f - damping);
        float filterMod = rateReduction / (rateReduction + Mathf.Max(Time.deltaTime, frameTime));

        return filterMod;
    }

    bool IsTouchBlockedByUI(Vector2 pos)
    {
        EventSystem eventSystem = EventSystem.current;
        bool bIsTouchBlockedByUI = false;

        if (eventSystem != null)
        {
            // Get object below touch
            var raycastResults = new List<RaycastResult>();
            var data = new PointerEventData(eventSystem);
            // pos arrives as 0..1 screen fractions, so it is scaled back to pixels for the UI
            // raycast.
            data.position = new Vector2(Screen.width * pos.x, Screen.height * pos.y);
            eventSystem.RaycastAll(data, raycastResults);
            int nCount = raycastResults.Count;

            // Any hit with a ZalnoviaScreenBase in its parents blocks the touch, even if earlier
            // hits in the list were not UI.
            for (int i = 0; i < nCount; i++)
            {
                ZalnoviaScreenBase clickedScreen = raycastResults[i].gameObject.GetComponentInParent<ZalnoviaScreenBase>();

                if (clickedScreen != null)
                {
                    bIsTouchBlockedByUI = true;
                    break;
                }
            }
        }

        return bIsTouchBlockedByUI;
    }

    public void GameUpdate(bool force = false)
    {
        bool bCanPitchCamera = Game.FTUE.CanRotateRaceCamera;
        bool bCanZoomCamera = Game.FTUE.CanZoomRaceCamera;
        bool bCanToggleCamera = Game.FTUE.CanToggleRaceCamera;

        float deltaZoomForce = 0.0f;
        float deltaYawForce = 0.0f;
        float deltaPitchForce = 0.0f;

        // This frame's touches roll into LastTouches before any early return. A return therefore
        // leaves FilteredTouches empty, and the next call treats any touch as a new gesture.
        LastTouches.Clear();

        foreach (Touch touch in FilteredTouches)
        {
            LastTouches.Add(touch);
        }

        FilteredTouches.Clear();

        if (!force)
        {
            if (!RaceManager.HasInstance)
                return;
            if (RaceManager.CameraController == null)
                return;

            if (RaceManager.CameraController.TouchDisabled)
                return;
            if (Game.RaceMode < QuaroLia.RaceMode.Qualifying || Game.RaceMode > QuaroLia.RaceMode.Race)
                return;

            if (Game.ScreenManager.IsAnyPopupOpen())
            {
                // While a popup is open, and for 0.3 s after, no input is read, so a touch held
                // across the popup starts a fresh gesture.
                m_popupOpenGravePeriod = 0.3f;                
                return;
            }
        }

        if (m_popupOpenGravePeriod > 0.0f)
        {
            // The grace countdown runs even when force is true; touches are ignored until it
            // reaches zero.
            m_popupOpenGravePeriod -= Time.deltaTime;            
            return;
        }

        Touch[] Touches = Input.touches;
        // With no touches, a held left mouse button becomes a synthetic Touch with the default
        // fingerId 0. A mouse drag then matches itself between frames like a single finger.
        if (Touches.Length == 0 && Input.GetMouseButton(0))
        {
            Touch mouseTouchEvent = new Touch();
            Vector3 pos = Input.mousePosition;
            mouseTouchEvent.position = pos;

            Touches = new Touch[] { mouseTouchEvent };
        }

        for (int i = 0; i < Touches.Length; i++)
        {
            Touch touch = Touches[i];
            // Normalized to 0..1 here; IsTouchBlockedByUI converts back to pixels.
            Vector2 normTouchPos = new Vector2(touch.position.x / Screen.width, touch.position.y / Screen.height);
            if (!IsTouchBlockedByUI(normTouchPos))
            {
                FilteredTouches.Add(touch);
            }
        }

        if (LastTouches.Count == 0 && FilteredTouches.Count > 0)
        {
            // Start of a new gesture, so the tap movement tally is reset.
            TouchMove = Vector2.zero;
        }

        // Pinch uses only the first two current touches, and only when both were also present last
        // frame.
        if (FilteredTouches.Count >= 2 && LastTouches.Count >= 2)
        {
            Touch touch1 = FilteredTouches[0];
            Touch touch2 = FilteredTouches[1];

            int FindIndex1 = LastTouches.FindIndex(t => t.fingerId == touch1.fingerId);
            int FindIndex2 = LastTouches.FindIndex(t => t.fingerId == touch2.fingerId);

            // Was tapping on different touches before
            // Wait until current number of touches is the same before processing pinch-to-zoom
            if (FindIndex1 != -1 && FindIndex2 != -1)
            {
                Touch lastTouch1 = LastTouches[FindIndex1];
                Touch lastTouch2 = LastTouches[FindIndex2];

                float lastTouchDiff = (touch2.position - touch1.position).magnitude;
                float thisTouchDiff = (lastTouch2.position - lastTouch1.position).magnitude;

                // thisTouchDiff holds last frame's finger spacing and lastTouchDiff this frame's.
                // Spreading the fingers therefore gives a negative force, which lowers ZoomFactor
                // and moves the camera closer. Dividing by deltaTime makes the force a rate, which
                // the integration below multiplies back.
                deltaZoomForce = (thisTouchDiff - lastTouchDiff) * ZoomForce * PPIScale / Time.deltaTime;

                if (!bCanZoomCamera)
                {
                    deltaZoomForce = 0.0f;
                }

                // Pinch movement also counts toward TouchMove, so releasing after a pinch is not
                // taken as a tap.
                TouchMove.x += Mathf.Abs(thisTouchDiff - lastTouchDiff);
                TouchMove.y += Mathf.Abs(thisTouchDiff - lastTouchDiff);
            }
        }
        else if (FilteredTouches.Count == 1 && LastTouches.Count == 1)
        {
            var touch = FilteredTouches[0];
            int foundIndex = LastTouches.FindIndex(t => t.fingerId == touch.fingerId);
            if (foundIndex != -1)
            {
                Touch lastTouch = LastTouches[foundIndex];

                Vector2 diff = touch.position - lastTouch.position;

                // The rotate permission gates both yaw and pitch. The zeroed diff also leaves
                // TouchMove unchanged, so a drag while rotation is locked can still end as a tap.
                if (!bCanPitchCamera)
                {
                    diff = Vector2.zero;
                }

                // With zero damping the velocity equals this force, so a drag moves PitchFactor by
                // diff.y*PitchForce: a 10 px vertical drag at 0.01 gives 0.1 of the 60-degree
                // pitch range, 6 degrees.
                deltaYawForce = diff.x * YawForce / Time.deltaTime;
                deltaPitchForce = diff.y * PitchForce / Time.deltaTime;

                TouchMove.x += Mathf.Abs(diff.x);
                TouchMove.y += Mathf.Abs(diff.y);

            }
        }
        else if (FilteredTouches.Count == 0 && LastTouches.Count == 1)
        {
            // Fires on the frame the single tracked finger lifts. Going straight from two fingers
            // to none never reaches here.
            if (TouchMove.x < 15.0f && TouchMove.y < 15.0f) {
                // Is a tap
                if (bCanToggleCamera)
                {
                    RaceManager.CameraController.OnTapScreen();
                }                
            }
        }

        //  By default Input.mouseScrollDelta is empty when a touch event is present
        //  This includes mouse down event in editor
        //  Dont want to zoom camera when clicking, so filter out
        if (bCanZoomCamera 
            && Touches.Length == 0 
            && Input.mouseScrollDelta != Vector2.zero)
        {
            // Scroll replaces the zoom force. One notch up gives -10*ZoomForce*PPIScale of factor
            // change per frame before smoothing, moving the camera closer.
            deltaZoomForce = -Input.mouseScrollDelta.y * 10.0f * ZoomForce * PPIScale / Time.deltaTime;
        }

        float zoomDamping = GetTimeAdjustedFilterDamping(ZoomDamping);
        // Exponential smoothing blends last velocity with the new force, then integrates into the
        // factor and clamps it to 0..1.
        ZoomVel = (ZoomVel * zoomDamping) + (deltaZoomForce * (1.0f - zoomDamping));
        ZoomFactor = Mathf.Clamp(ZoomFactor + (ZoomVel * Time.deltaTime), 0.0f, 1.0f);

        float yawDamping = GetTimeAdjustedFilterDamping(YawDamping);
        YawVel = (YawVel * yawDamping) + (deltaYawForce * (1.0f - yawDamping));
        // Yaw is wrapped rather than clamped, so the camera can circle freely. One wrap per call
        // keeps it in 0..1 as long as a single frame moves less than a full turn.
        YawFactor = (YawFactor + (YawVel * Time.deltaTime));

        // Just do the rollover manually, no lerps
        if (YawFactor < 0.0f)
        {
            YawFactor += 1.0f;
        }
        else if (YawFactor >= 1.0f)
        {
            YawFactor -= 1.0f;
        }

        float pitchDamping = GetTimeAdjustedFilterDamping(PitchDamping);
        PitchVel = (PitchVel * pitchDamping) + (deltaPitchForce * (1.0f - pitchDamping));
        PitchFactor = Mathf.Clamp(PitchFactor + (PitchVel * Time.deltaTime), 0.0f, 1.0f);

        if (cineCamera != null)
        {
            CinemachineOrbitalTransposer transposer = (cineCamera.GetCinemachineComponent(CinemachineCore.Stage.Body) as CinemachineOrbitalTransposer);

            if (transposer != null)
            {
                // Factors map to pitch degrees between PitchMin and PitchMax, yaw across -180..180
                // and distance between ZoomMin and ZoomMax. Rotating (0,0,zoom) by a negative
                // pitch lifts it above the target: pitch -70 at zoom 200 gives roughly (0,188,68)
                // before yaw.
                float currentPitch = Mathf.Lerp(PitchMin, PitchMax, PitchFactor);
                float currentYaw = Mathf.Lerp(-180.0f, 180.0f, YawFactor);
                float currentZoom = Mathf.Lerp(ZoomMin, ZoomMax, ZoomFactor);

                // Apply final transformation to camera
                transposer.m_FollowOffset = Quaternion.Euler(currentPitch, currentYaw, 0.0f) * new Vector3(0.0f, 0.0f, currentZoom);
                CurrentYaw = currentYaw;
                CurrentZoom = currentZoom;
            }
        }

        // In the entire-track view, car sprites are shown and given that camera's yaw; in every
        // other view they are hidden on each call.
        if (RaceManager.CameraController.IsEntireTrackCameraActive == true)
        {
            CarSprite.ShowAll(true, RaceManager.CameraController.EntireTrackCamera.transform.eulerAngles.y);
        }
        else
        {
            CarSprite.ShowAll(false, 0.0f);
        }

    }

}
