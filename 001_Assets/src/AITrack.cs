/*
 * Turns imported track meshes and an optional racing-line spline into the AI track layout.
 * ImportFromMeshes processes both MeshTrack importers, tags their points with start-line and
 * pit-lane types and hands the two lists to layout.Import. ApplyCustomSplines needs the layout's
 * spans: it moves each span's Line to where the racing line crosses it, then stores a turning
 * radius per span. ApplyTransform bakes this object's local position, rotation and scale into
 * every track point and resets the transform.
 */
using QuaroLia;
using System;
using UnityEngine;
using UnityEngineNetStandard;

public class AITrack : MonoBehaviour
{
    public enum EEditMode
    {
        Road,
        Kerb,
        Asphalt,
        Gravel,
        RunOff,
        Altitude
    }

    [HideInInspector]
    public EEditMode EditMode;
    public WaypointSpline RacingLineSpline;

    public TrackLayout layout;

    #region Mesh import
    [UnityEngine.Header("Mesh Import")]
    public MeshTrack MeshTrackTrack;
    public MeshTrack MeshTrackPitLane;
    #endregion

    #region Applying Custom Splines

    public void ApplyCustomSplines()
    {
        // Spans come from baking the layout. This check also keeps the radius loop below from
        // reading span -1 or taking a modulo by zero.
        if(layout.spans.Count == 0)
        {
            throw new System.Exception("Track layout must be baked first to generate spans");
        }

        // Without a racing-line spline the spans keep their current Line, and only the radii are
        // recomputed.
        if(RacingLineSpline)
        {
            RacingLineSpline.Setup();
            // For each wall, find the intersection point with the racing line
            for (int wallIndex = 0; wallIndex < layout.spans.Count; wallIndex++)
            {
                Span wall = layout.GetSpan(wallIndex);
                HVector3 splinePoint0 = HClass.Convert(RacingLineSpline.GetSplinePoint(0));
                // The spline is walked in as many equal steps as there are spans. For example,
                // Dist 5000 over 100 spans gives steps of 50, at f = 50, 100, … up to 5000.
                var splineInterval = RacingLineSpline.Dist / (float)layout.spans.Count;
                for (float f = splineInterval; f < RacingLineSpline.Dist + splineInterval; f += splineInterval)
                {
                    HVector3 splinePoint1 = HClass.Convert(RacingLineSpline.GetSplinePoint(f));
                    if (MathHelpers.IntersectLines(splinePoint0, splinePoint1, wall.Left, wall.Right, out float s, out float w))
                    {
                        // A crossing counts only if it lies inside both the spline step (s) and
                        // the span's left-to-right line (w). The first such step wins and the
                        // search for this span stops.
                        if (w >= 0 && w <= 1 && s >= 0 && s <= 1)
                        {
                            // ClampLine receives the crossing position and the car half-width. The
                            // edited span is then assigned back into layout.spans at the same
                            // index.
                            wall.Line = wall.ClampLine(w, ServerCar.kCarHalfWidth);
                            layout.spans[wallIndex] = wall;
                            break;
                        }
                    }

                    splinePoint0 = splinePoint1;
                }
            }
        }

        // For each wall, calculate the radius of the next 3 lined up. 
        HVector2 prevPosition = layout.GetSpanPosition2d(layout.spans.Count - 1, layout.GetSpan(layout.spans.Count - 1).Line);
        // Positions start from the last span and span 0, so the first radius covers the wrap of
        // the lap; nextWallIndex wraps back to 0 at the end in the same way.
        HVector2 currentPosition = layout.GetSpanPosition2d(0, layout.GetSpan(0).Line);
        for (int wallIndex = 0; wallIndex < layout.spans.Count; wallIndex++)
        {
            int nextWallIndex = (wallIndex + 1) % layout.spans.Count;
            HVector2 nextPosition = layout.GetSpanPosition2d(nextWallIndex, layout.spans[nextWallIndex].Line);
            // Each span's radius passes through its own Line position and those of its two
            // neighbours. The three-point window then slides forward by one span.
            var radius = MathHelpers.RadiusOf3Points(prevPosition, currentPosition, nextPosition);
            Span wall = layout.GetSpan(wallIndex);
            wall.Radius = radius;
            layout.spans[wallIndex] = wall;
            
            prevPosition = currentPosition;
            currentPosition = nextPosition;
        }
    }

    #endregion

    public void ApplyTransform() {

        // Scale is applied per axis first, then rotation, then the offset. For example, scale
        // (2,1,2) turns (1,0,3) into (2,0,6) before it is rotated and moved.
        var localPos = gameObject.transform.localPosition;
        var localScale = gameObject.transform.localScale;
        var localRot = gameObject.transform.localRotation;

        foreach (var trackPoint in layout.TrackPoints) {
            Vector3 point;

            point = HClass.Convert(trackPoint.PositionLeft);

            point.x *= localScale.x;
            point.y *= localScale.y;
            point.z *= localScale.z;

            trackPoint.PositionLeft = HClass.Convert(localRot * point + localPos);


            point = HClass.Convert(trackPoint.PositionRight);

            point.x *= localScale.x;
            point.y *= localScale.y;
            point.z *= localScale.z;

            trackPoint.PositionRight = HClass.Convert(localRot * point + localPos);

        }

        // Resetting to identity keeps the points and the transform from both applying the same
        // offset.
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = new Vector3(1, 1, 1);
        gameObject.transform.localRotation = Quaternion.identity;
    }

    #region Mesh Importer
    public bool ImportFromMeshes()
    {
        // Each failure logs with the relevant object as context and returns false before the
        // layout is touched.
        if(MeshTrackTrack == null)
        {
            Debug.LogError($"No Track importer set", this);
            return false;
        }

        if(MeshTrackPitLane == null)
        {
            Debug.LogError($"No Pit Lane importer set", this);
            return false;
        }

        // Process meshes
        MeshTrackTrack.Process();
        MeshTrackPitLane.Process();

        // Export points
        var points = MeshTrackTrack.ConvertToAITrackPoints();
        var pitLanePoints = MeshTrackPitLane.ConvertToAITrackPoints();

        if (points == null || points.Count == 0)
        {
            Debug.LogError($"Track doesn't contain any points, please set it up before creating an AI track", MeshTrackTrack);
            return false;
        }

        if (pitLanePoints == null || pitLanePoints.Count == 0)
        {
            Debug.LogError($"Pit Lane doesn't contain any points, please set it up before creating an AI track", MeshTrackPitLane);
            return false;
        }

        // Set track start end type
        for (int i = 0; i < points.Count; i++)
        {
            // Points that already have a non-Normal type keep it. Of the rest, only index 0
            // becomes StartLine.
            if (points[i].Type != AITrackPoint.EType.Normal)
                continue;

            var type = (i == 0)
                ? AITrackPoint.EType.StartLine
                : (i == points.Count - 1)
                    ? AITrackPoint.EType.Normal
                    : AITrackPoint.EType.Normal;

            points[i].Type = type;
        }

        // Set pit lane type
        var openPitCount = 5;
        // The first five and the last few pit points become PitLaneFast, and the last point
        // becomes PitEnd. With 20 points, indices 0–4 and 16–18 are fast, 5–15 are PitLane and 19
        // is PitEnd.
        for (int i = 0; i < pitLanePoints.Count; i++)
        {
            if (pitLanePoints[i].Type != AITrackPoint.EType.Normal)
                continue;

            var type = AITrackPoint.EType.PitLane;
            if (i < openPitCount || i > (pitLanePoints.Count - openPitCount))
            {
                type = AITrackPoint.EType.PitLaneFast;
            }

            if(i == pitLanePoints.Count - 1)
            {
                type = AITrackPoint.EType.PitEnd;
            }

            pitLanePoints[i].Type = type;
        }

        // Import
        var numMatchingPoints = layout.Import(points, pitLanePoints);
        layout.PitGarageOnLeft = MeshTrackPitLane.IsGarageOnTheLeft;

        Debug.LogFormat($"Successfully imported {layout.TrackPoints.Count} points! Found matching points for {numMatchingPoints}.");

        return true;
    }
    #endregion
}
