/*
 * Describes one cross-section of a track as a left and a right edge point, with widths per side
 * for run-off, kerb, asphalt and gravel, plus a type tag. The centre, interpolated and run-off
 * positions are all derived from the two edge points. Pit classification depends on the
 * declaration order of EType. FirstSpan links the point to a span index that IsSpanWithinRangeOf
 * checks.
 */
using System;
using UnityEngineNetStandard;
namespace QuaroLia
{
    [Serializable()]
    public class AITrackPoint
    {
        /// <summary>
        /// IsPitLane and IsPitLaneSlow test ordinal ranges from PitLane to PitLaneStartLine, so
        /// inserting or reordering values in that block changes which types count as pit lane.
        /// </summary>
        public enum EType
        {
            Normal,
            StartLine,
            PitStart,
            PitEnd,
            PitLane,
            PitLaneFast,
            PitPlayer1,
            PitPlayer2,
            PitTeam1,
            PitTeam2,
            PitTeam3,
            PitTeam4,
            PitTeam5,
            PitTeam6,
            PitTeam7,
            PitTeam8,
            PitTeam9,
            PitTeam10,
            PitSafety,
            PitLaneStartLine,
            Grid1,
            Grid2,
            StartSector
        }

        public EType Type;
        /// <summary>
        /// By default the edges sit 10 units apart on the x axis, centred on the origin.
        /// </summary>
        public HVector3 PositionLeft = new HVector3(-5, 0, 0);
        public HVector3 PositionRight = new HVector3(5, 0, 0);
        public float RunOffWidthLeft;
        public float RunOffWidthRight;
        public float KerbWidthLeft;
        public float KerbWidthRight;
        public float AsphaltWidthLeft;
        public float AsphaltWidthRight;
        public float GravelWidthLeft;
        public float GravelWidthRight;
        public int FirstSpan = -1;

        public HVector3 Position
        {
            get { return 0.5f * (PositionLeft + PositionRight); }
            set
            {
                // Both edges move by the same offset, so the width and direction between them are
                // kept; e.g. edges (-5,0,0) and (5,0,0) set to (0,0,3) become (-5,0,3) and
                // (5,0,3).
                HVector3 Offset = value - Position;
                PositionLeft += Offset;
                PositionRight += Offset;
            }
        }

        /// <summary>
        /// t = 0 gives PositionLeft, 1 gives PositionRight and 0.5 the centre; t is not clamped, so
        /// values outside 0..1 extrapolate past the edges.
        /// </summary>
        public HVector3 GetPosition(float t)
        {
            return PositionLeft + t * (PositionRight - PositionLeft);
        }

        /// <summary>
        /// Each edge is pushed further outward, away from the opposite edge, by that side's run-off
        /// width.
        /// </summary>
        public HVector3 RunOffPositionLeft { get { return PositionLeft + RunOffWidthLeft * (PositionLeft - PositionRight).Normalized(); } }
        public HVector3 RunOffPositionRight { get { return PositionRight + RunOffWidthRight * (PositionRight - PositionLeft).Normalized(); } }

        public AITrackPoint Duplicate()
        {
            AITrackPoint Copy = new AITrackPoint();

            Copy.PositionLeft = PositionLeft;
            Copy.PositionRight = PositionRight;
            // The copy's type collapses to PitLane for any pit-lane type or PitStart, and to
            // Normal otherwise; FirstSpan is not copied, so the copy keeps -1.
            if (IsPitLane || Type == EType.PitStart)
            {
                Copy.Type = EType.PitLane;
            }
            else
            {
                Copy.Type = EType.Normal;
            }

            Copy.KerbWidthLeft = KerbWidthLeft;
            Copy.KerbWidthRight = KerbWidthRight;
            Copy.RunOffWidthLeft = RunOffWidthLeft;
            Copy.RunOffWidthRight = RunOffWidthRight;
            Copy.AsphaltWidthLeft = AsphaltWidthLeft;
            Copy.AsphaltWidthRight = AsphaltWidthRight;
            Copy.GravelWidthLeft = GravelWidthLeft;
            Copy.GravelWidthRight = GravelWidthRight;
            return Copy;
        }

        /// <summary>
        /// Copies the type and all widths but leaves positions and FirstSpan unchanged.
        /// </summary>
        public void CopyInfoFrom(AITrackPoint closestPoint)
        {
            Type = closestPoint.Type;
            KerbWidthLeft = closestPoint.KerbWidthLeft;
            KerbWidthRight = closestPoint.KerbWidthRight;
            RunOffWidthLeft = closestPoint.RunOffWidthLeft;
            RunOffWidthRight = closestPoint.RunOffWidthRight;
            AsphaltWidthLeft = closestPoint.AsphaltWidthLeft;
            AsphaltWidthRight = closestPoint.AsphaltWidthRight;
            GravelWidthLeft = closestPoint.GravelWidthLeft;
            GravelWidthRight = closestPoint.GravelWidthRight;
        }

        public bool IsPitLane => Type >= EType.PitLane && Type <= EType.PitLaneStartLine;
        public bool IsPitLaneSlow => Type >= EType.PitLane && Type <= EType.PitLaneStartLine && Type != EType.PitLaneFast;
        public bool IsPitStop => Type == EType.PitPlayer1 || Type == EType.PitPlayer2 || Type == EType.PitTeam1 || Type == EType.PitTeam2 || Type == EType.PitTeam3 || Type == EType.PitTeam4 || Type == EType.PitTeam5 || Type == EType.PitTeam6 || Type == EType.PitTeam7 || Type == EType.PitTeam8 || Type == EType.PitTeam9 || Type == EType.PitTeam10;

        public bool IsSpanWithinRangeOf(int spanIndex, int inclusiveRange)
        {
            // Example: FirstSpan 5, spanIndex 3 and range 2 give a difference of 2, which is
            // within range.
            int dif = HMathf.Abs(FirstSpan - spanIndex);
            return dif <= inclusiveRange;
        }
    }


}
