/*
 * Shows a debug overlay for a running race. Each FixedUpdate rewrites the session text and the
 * selected car's text. When FakeServer.Race exists, it also draws the car's racing line, the track
 * line, and lines to the cars it is blocking, blocked by or slowing for, and it shows the speed
 * buttons. The selected car is held in m_car, which is set from RaceManager on SwitchDriver
 * events, lazily on the first update, or by NextCar and PrevCar. updateBlockingSlowingCars fills
 * otherCars from the server car, and both the line drawing and the OnGUI labels read that list.
 */
using QuaroLia;
using Zalnovia.Core.UDP;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class UIRaceDebugOverlay : ZalnoviaScreenBase
{
    [SerializeField] private ZalnoviaText m_sessionInfo = null;
    [SerializeField] private ZalnoviaText m_carInfo = null;

    [SerializeField] private UILineRenderer m_trackLineRenderer = null;
    [SerializeField] private UILineRenderer m_racingLineRenderer = null;
    [SerializeField] private UILineRenderer m_blockedLineRenderer = null;
    [SerializeField] private UILineRenderer m_blockingLineRenderer = null;
    [SerializeField] private UILineRenderer m_slowLineRenderer = null;
    [SerializeField] private ZalnoviaButton[] m_speedControls = null;
    
    /// <summary>
    /// The role another car plays relative to the selected car; each value picks one line renderer
    /// and one label colour.
    /// </summary>
    private enum CarDebugFlag
    {
        Blocking,
        Blocked,
        Slowing
    }
    
    private ClientCar m_car = null;
    /// <summary>
    /// Server-side state of m_car, refreshed each FixedUpdate while FakeServer.Race exists;
    /// updateBlockingSlowingCars returns early when it is null.
    /// </summary>
    private ServerCar m_servercar = default(ServerCar);
    /// <summary>
    /// Up to three (car index, flag) pairs, one per non-null target on the server car, rebuilt by
    /// updateBlockingSlowingCars.
    /// </summary>
    List<KeyValuePair<int, CarDebugFlag>> otherCars = new List<KeyValuePair<int, CarDebugFlag>>();

    private void OnEnable()
    {
        // The subscription is kept in m_eventSubscriptions, which OnDisable clears.
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnSelectDriver, MultiplayerEventCode.SwitchDriver));
    }

    private void OnDisable()
    {
        m_eventSubscriptions.Clear();
    }

    void OnSelectDriver(Enum enumvalue, object parameter)
    {
        m_car = RaceManager.GetSelectedCar();
    }

    private void FixedUpdate()
    {
        var info = Game.MatchMaking.GetSessionInfo();
        if (info != null)
        {
            m_sessionInfo.text = string.Format("Player {0} in Session {1}", info.playerId, info.sessionID);
            // The argument is the current UTC time as milliseconds since the Unix epoch.
            m_sessionInfo.text += info.DebugInfoToString((long) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds);
        }
        else
        {
            if (Game.FTUE.IsFTUEInPracticeRace)
            {
                m_sessionInfo.text = "FTUE Practice Race";
            }
            else if (Game.FTUE.IsOnEasyRace)
            {
                m_sessionInfo.text = "Easy Race";
            }
            else
            {
                m_sessionInfo.text = "Local Debug Race";
            }
        }

        if (Game.Race != null)
        {
            // Appended after both branches above, so it follows whichever session text was set.
            m_sessionInfo.text += string.Format("\nLocal: {0} / Remote: {1}", Game.RaceMode, Game.Race.ServerMode);
        }

        // Covers the case where no SwitchDriver event has arrived yet.
        if (m_car == null)
        {
            m_car = RaceManager.GetSelectedCar();
        }

        // All server-side display depends on this flag: the five line renderers and every speed
        // button are shown or hidden together.
        bool isServerInfoAvailable = FakeServer.Race != null;

        m_blockedLineRenderer.enabled = isServerInfoAvailable;
        m_blockingLineRenderer.enabled = isServerInfoAvailable;
        m_racingLineRenderer.enabled = isServerInfoAvailable;
        m_trackLineRenderer.enabled = isServerInfoAvailable;
        m_slowLineRenderer.enabled = isServerInfoAvailable;

        foreach (var control in m_speedControls)
        {
            control.gameObject.SetActive(isServerInfoAvailable);
        }
  
        // show extra stuff if local
        if (isServerInfoAvailable)
        {
            // The server car is looked up by the client car's index, so both describe the same
            // car.
            m_servercar = FakeServer.Race.Cars.GetCar(m_car.CarIndex);

            string infoString;

            if ( m_servercar.OnStartingStraight )
            {
                infoString = "On Starting Straight";
            }
            else
            {
                // Example: on a straight with Congestion 3 this gives "Straight (Cars: 3 Busy)";
                // with Congestion 1 or less the " Busy" suffix is left off.
                infoString = string.Format("{0} (Cars: {1}{2})", m_servercar.OnStraight ? "Straight" : "Corner", m_servercar.Congestion, m_servercar.Congestion <= 1 ? string.Empty : " Busy");
            }

            m_carInfo.text = string.Format("{0}\n{1}\nHealth: {2}\nDriving Mode: {3}\n{4}\nLine Deviance: {5}", 
                m_car.RaceRankString, m_car.ToString(), m_servercar.Health, m_car.DrivingStyle, infoString,
                m_servercar.LineDeviationAIDebug
            );

            DrawRacingLine();
            DrawBlockingSlowingLines();
            // This runs after DrawBlockingSlowingLines, so the lines drawn this tick use the list
            // filled during the previous FixedUpdate, while OnGUI uses the refreshed one.
            updateBlockingSlowingCars();
        }
        else
        {
            // Without server data, only client-side fields are shown.
            m_carInfo.text = string.Format("{0}\n{1}\nDriving Mode: {2}", m_car.RaceRankString, m_car.ToString(), m_car.DrivingStyle);
        }

        // DrawTrackLine is called outside the server branch, but it returns at once when
        // FakeServer.Race is null.
        DrawTrackLine();
    }

    private void OnGUI()
    {
        // OnGUI can run several times per frame; each pass redraws the labels from the current
        // otherCars list.
        DrawSlowingBlockingLabels();
    }

    void updateBlockingSlowingCars()
    {
        // The list is cleared first, so stale targets disappear when the server car has none or is
        // null.
        otherCars.Clear();

        if (m_servercar == null)
        {
            return;
        }
        
        // copy over 3 potential cars
        if (m_servercar.m_slowDownForCar != null)
        {
            otherCars.Add(new KeyValuePair<int, CarDebugFlag>(m_servercar.m_slowDownForCar.CarIndex, CarDebugFlag.Slowing));
        }

        if (m_servercar.m_carToOvertake != null)
        {
            otherCars.Add(new KeyValuePair<int, CarDebugFlag>(m_servercar.m_carToOvertake.CarIndex, CarDebugFlag.Blocked));
        }
        
        if (m_servercar.m_carToBlock != null)
        {
            otherCars.Add(new KeyValuePair<int, CarDebugFlag>(m_servercar.m_carToBlock.CarIndex, CarDebugFlag.Blocking));
        }
    }

    /// <summary>
    /// Draws the server car's planned racing line as a polyline that starts at the selected car and
    /// then visits each planned point in order.
    /// </summary>
    private void DrawRacingLine()
    {
        if (FakeServer.Race == null)
        {
            return;
        }

        var layout = FakeServer.Race.TrackLayout;

        // This places the renderer's origin at the car's projected position, which is why
        // Points[0] can be Vector2.zero.
        centreLineRendererOnCar(m_racingLineRenderer);

        if (m_racingLineRenderer.Points.Length != m_servercar.m_racingLine.Length)
        {
            // One extra slot holds the car's own position ahead of the planned points, so a
            // 20-point racing line uses 21 points.
            m_racingLineRenderer.Points = new Vector2[m_servercar.m_racingLine.Length + 1];
        }

        m_racingLineRenderer.Points[0] = Vector2.zero;

        for (int i = 0; i < m_servercar.m_racingLine.Length; i++)
        {
            // Each planned point is a track span plus a lateral line value. The layout turns that
            // into a 2D position, which is lifted to 3D and converted before projection.
            var channellisedLine = layout.GetSpanPosition2d(m_servercar.m_racingLine[i].TrackSpan, m_servercar.m_racingLine[i].Line);
            var linePosition = HClass.Convert(MathHelpers.Vector2dTo3d(channellisedLine));
        
            m_racingLineRenderer.Points[i + 1] = worldToLinePoint(m_racingLineRenderer, linePosition);
        }

        // Marking the renderer dirty makes the UI rebuild its mesh with the new points.
        m_racingLineRenderer.SetAllDirty();
    }


    /// <summary>
    /// Draws one point per main-loop span of the track layout, taken from each span's line
    /// position, in span order.
    /// </summary>
    private void DrawTrackLine()
    {
        if (FakeServer.Race == null)
        {
            return;
        }

        var layout = FakeServer.Race.TrackLayout;

        centreLineRendererOnCar(m_trackLineRenderer);

        if (m_trackLineRenderer.Points.Length != layout.NumMainLoopSpans)
        {
            // The array is reallocated only when the span count changes, so it is reused between
            // ticks.
            m_trackLineRenderer.Points = new Vector2[layout.NumMainLoopSpans];
        }

        for (int i = 0; i < layout.NumMainLoopSpans; i++)
        {
            var point = layout.GetSpan(i).LinePosition;
            var linePosition = HClass.Convert(point);

            m_trackLineRenderer.Points[i] = worldToLinePoint(m_trackLineRenderer, linePosition);
        }

        m_trackLineRenderer.SetAllDirty();
    }

    /// <summary>
    /// Maps a world position into the given renderer's local space. The point is moved to the car's
    /// height, projected into the main camera's viewport, pushed to depth 100 when in front of the
    /// camera, unprojected with the UI camera, and made local to the renderer.
    /// </summary>
    Vector3 worldToLinePoint(UILineRenderer lineRenderer, Vector3 pos)
    {
        var start = m_car.transform.position;

        // Flattening to the car's height puts track points and the car on one plane before
        // projection.
        pos.y = start.y;

        var viewport = Camera.main.WorldToViewportPoint(pos);
        // Points behind the main camera keep their zero or negative depth; only points in front
        // get the common depth of 100 that centreLineRendererOnCar also uses.
        if ( viewport.z > 0.0f )
        {
            viewport.z = 100.0f;
        }
        pos = UICameraController.Camera.ViewportToWorldPoint(viewport);

        return lineRenderer.transform.InverseTransformPoint(pos);
    }

    /// <summary>
    /// Moves the renderer to where the selected car appears in UI-camera space at depth 100, the
    /// same depth worldToLinePoint uses, so a point at the car maps near the local origin.
    /// </summary>
    void centreLineRendererOnCar( UILineRenderer lineRenderer )
    {
        var start = m_car.transform.position;

        var viewport = Camera.main.WorldToViewportPoint(start);

        viewport.z = 100.0f;
        start = UICameraController.Camera.ViewportToWorldPoint(viewport);

        lineRenderer.transform.position = start;
    }

    /// <summary>
    /// Each flagged car adds two points to the list for its flag: the selected car, then the other
    /// car. This gives one pair per target.
    /// </summary>
    void DrawBlockingSlowingLines()
    {
        List<Vector2> blockingpoints = new List<Vector2>();
        List<Vector2> blockedpoints = new List<Vector2>();
        List<Vector2> slowpoints = new List<Vector2>();

        foreach (var otherCar in otherCars)
        {
            // Positions come from the client-side cars in Game.Race, looked up by the index stored
            // in otherCars.
            var car = Game.Race.Cars.GetCar(otherCar.Key);

            switch (otherCar.Value)
            {
                case CarDebugFlag.Blocking:
                    blockingpoints.Add(worldToLinePoint(m_blockingLineRenderer, m_car.transform.position));
                    blockingpoints.Add(worldToLinePoint(m_blockingLineRenderer, car.transform.position));
                    break;
                case CarDebugFlag.Blocked:
                    blockedpoints.Add(worldToLinePoint(m_blockedLineRenderer, m_car.transform.position));
                    blockedpoints.Add(worldToLinePoint(m_blockedLineRenderer, car.transform.position));
                    break;
                case CarDebugFlag.Slowing:
                    slowpoints.Add(worldToLinePoint(m_slowLineRenderer, m_car.transform.position));
                    slowpoints.Add(worldToLinePoint(m_slowLineRenderer, car.transform.position));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        centreLineRendererOnCar( m_blockedLineRenderer );
        centreLineRendererOnCar( m_blockingLineRenderer );
        centreLineRendererOnCar( m_slowLineRenderer );

        // always set points - clear if empty
        m_blockedLineRenderer.Points = blockedpoints.ToArray();
        m_blockingLineRenderer.Points = blockingpoints.ToArray();
        m_slowLineRenderer.Points = slowpoints.ToArray();

        m_blockedLineRenderer.SetAllDirty();
        m_blockingLineRenderer.SetAllDirty();
        m_slowLineRenderer.SetAllDirty();
    }

    /// <summary>
    /// Draws a text label above each car in otherCars using immediate-mode GUI: a green BLOCK, a
    /// red BLOCKED, or an empty label for a car the selected car is slowing for.
    /// </summary>
    void DrawSlowingBlockingLabels()
    {
        var _style = new GUIStyle();
        _style.fontSize = 32;
        _style.fontStyle = FontStyle.Bold;
        _style.alignment = TextAnchor.MiddleCenter;

        foreach (var otherCar in otherCars)
        {
            var car = Game.Race.Cars.GetCar(otherCar.Key);
            Vector3 screenPos = Camera.main.WorldToScreenPoint(car.transform.position);
            float size = 30.0f;
            // GUI coordinates start at the top left while screen points start at the bottom left,
            // so y is flipped. The 60-by-60 box is centred horizontally on the car and ends at its
            // screen point; for example, a car at (400, 300) on a 1080-high screen gives a rect at
            // (370, 720).
            var rect = new Rect(screenPos.x - size, Screen.height - screenPos.y - size * 2, size * 2, size * 2);

            switch (otherCar.Value)
            {
                case CarDebugFlag.Blocking:
                    _style.normal.textColor = Color.green;
                    GUI.Label(rect, "BLOCK", _style);
                    break;
                case CarDebugFlag.Blocked:
                    _style.normal.textColor = Color.red;
                    GUI.Label(rect, "BLOCKED", _style);
                    break;
                case CarDebugFlag.Slowing:
                    _style.normal.textColor = Color.white;
                    GUI.Label(rect, string.Empty, _style);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Steps to the car one race rank lower, with wrapping: from rank 1 the target becomes NumCars
    /// - 1, so with 10 cars rank 1 goes to rank 9. The camera is then told to follow the new car.
    /// </summary>
    public void NextCar()
    {
        if (m_car == null)
        {
            m_car = RaceManager.GetSelectedCar();
        }

        var rank = m_car.RaceRank - 1;

        if (rank <= 0)
        {
            rank = Game.Race.Cars.NumCars - 1;
        }

        m_car = Game.Race.Cars.GetCarAtRaceRank(rank);
        RaceManager.CameraController.OnSwitchDrivers(m_car);
    }

    /// <summary>
    /// Steps to the car one race rank higher; once the value reaches NumCars it wraps to 1, so with
    /// 10 cars rank 9 goes to rank 1.
    /// </summary>
    public void PrevCar()
    {
        if (m_car == null)
        {
            m_car = RaceManager.GetSelectedCar();
        }

        var rank = m_car.RaceRank + 1;

        if (rank >= Game.Race.Cars.NumCars)
        {
            rank = 1;
        }

        m_car = Game.Race.Cars.GetCarAtRaceRank(rank);
        RaceManager.CameraController.OnSwitchDrivers(m_car);
    }

    /// <summary>
    /// Runs a single server tick at normal speed, then sets the speed to 0, so the race is left
    /// paused after the step.
    /// </summary>
    public void AdvanceOneTick()
    {
        FakeServer.Race.SetSpeed(1.0f);
        FakeServer.Race.UpdateTick();
        FakeServer.Race.SetSpeed(0);
    }

    public void Pause()
    {
        FakeServer.Race.SetSpeed(0.0f);
    }

    /// <summary>
    /// Quarter speed; Play and FastFwd set 1 and 2 on the same scale.
    /// </summary>
    public void SlowMo()
    {
        FakeServer.Race.SetSpeed(0.25f);
    }

    public void Play()
    {
        FakeServer.Race.SetSpeed(1.0f);
    }

    public void FastFwd()
    {
        FakeServer.Race.SetSpeed(2.0f);
    }
}
