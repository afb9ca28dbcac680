/*
 * Holds one cross-section of the track, running from a left edge point to a right edge point, with
 * the racing line stored as a fraction of the way across. Cache must run before anything that
 * reads the 2D or Width fields: AdjustLine divides by Width and the plane builders use Left2d and
 * Right2d. The forward direction is the perpendicular of the left-to-right vector. PointDistance
 * and WorldPositionFromSpanCoordinate move between world positions and (distance, line) span
 * coordinates. The wall and kerb methods use TrackPointLerp to blend widths from the two layout
 * track points, then return 2D planes beside each edge.
 */
using UnityEngineNetStandard;

namespace QuaroLia
{
	[System.Serializable]
	public class Span
	{
		public HVector3 Left;
		public HVector3 Right;
		public float Line; // Position on line between Left and Right
		public float Radius;
		public float Distance;
		public int TrackPoint0;
		public int TrackPoint1;
		public float TrackPointLerp;

		// Helper variables (cache at startup)
		public HVector2 Left2d;
		public HVector2 Right2d;
		public HVector3 LinePosition;
		public HVector2 LinePosition2d;
		public float Width;
		/// <summary>
		/// Occupancy is not serialized, so a deserialized span starts with no car bits set.
		/// </summary>
		[System.NonSerialized]
		public uint Cars;		// Bitmask (bit index = car index)

		// Constructor
		public Span(HVector3 left, HVector3 right, float line, int trackPoint0, int trackPoint1, float trackPointLerp)
		{
			Left = left;
			Right = right;
			Line = line;
			Radius = 0;
			Distance = 0;
			TrackPoint0 = trackPoint0;
			TrackPoint1 = trackPoint1;
			TrackPointLerp = trackPointLerp;
			Cars = 0;
		}

		// Fill in helper variables
		public void Cache()
		{
			Left2d = new HVector2(Left.x, Left.z);
			Right2d = new HVector2(Right.x, Right.z);
			LinePosition = HVector3.Lerp(Left, Right, Line);
			LinePosition2d = MathHelpers.Vector3dTo2d(LinePosition);
			Width = (Right - Left).Length();
		}

		public HVector2 Fwd2d
		{
			// Left (0,0) and Right (10,0) give the vector (10,0), its perpendicular (0,-10), and
			// so a forward direction of (0,-1).
			get { return Perp2d(Right2d - Left2d).Normalized(); }
		}

		public HVector3 GetPosition(float t)
		{
			return HVector3.Lerp(Left, Right, t);
		}

		public HVector3 GetPosition2d(float t)
		{
			return MathHelpers.Vector3dTo2d(Left + t * (Right - Left));
		}

		public float ClampLine(float t, float carHalfWidth)
		{
			// Recomputes the width here rather than reading Width, so this method does not need
			// Cache to have run.
			float width = (Right - Left).Length();
			float lineClamp = carHalfWidth / width;
			// Keeps the car's centre at least half a car width from each edge, measured as a
			// fraction of the width. With width 10 and half width 1 the fraction is 0.1, so t =
			// 0.95 becomes 0.9.
			return HMathf.Min(1 - lineClamp, HMathf.Max(lineClamp, t)); // Don't go off the edge of the track
		}

		public void AdjustLine(HVector3 offset, float carHalfWidth)
		{
			var span = (Right - Left).Normalized();
			// Projects the offset onto the left-to-right direction and divides by Width to turn
			// metres into a line fraction. With Width 10, a 2 m offset toward the right adds 0.2
			// before clamping.
			Line = ClampLine(Line + HVector3.Dot(span, offset) / Width, carHalfWidth);
		}

		public const float k_offTrackRange = 3;
		public const float k_maxLineRange = 7;
		public const float k_spanDistanceRange = 32;

		public float PointDistance(HVector2 pos)
		{
			// Gives the signed distance of pos from the edge-to-edge line, measured along the
			// forward direction.
			return HVector2.Dot(pos - Left2d, Perp2d(Right2d - Left2d).Normalized());
		}

		public HVector2 WorldPositionFromSpanCoordinate(float distance, float line)
		{
			HVector2 f0 = Right2d - Left2d;
			HVector2 f1 = Perp2d(f0).Normalized();

			f1 *= distance;
			// f0 is not normalized, so line is a fraction of the width. Distance is in world units
			// along the unit forward vector.
			f0 *= line;

			return Left2d + f1 + f0;
		}

		// Perpendicular to a 2d vector
		public static HVector2 Perp2d(HVector2 v)
		{
			return new HVector2(v.y, -v.x);
		}

		// 2d Support info
		public Plane2d GetWallLeft(TrackLayout layout)
		{
			AITrackPoint t0 = layout.TrackPoints[TrackPoint0];
			AITrackPoint t1 = layout.TrackPoints[TrackPoint1];
			float width = HMathf.Lerp(t0.RunOffWidthLeft, t1.RunOffWidthLeft, TrackPointLerp);
			// The normal points from the left edge into the track. The wall sits the blended
			// run-off width outside Left2d.
			HVector2 normal = (Right2d - Left2d).Normalized();
			HVector2 posOnPlane = Left2d - normal * width;
			// d is chosen so that dot(normal, posOnPlane) + d is zero.
			float d = -HVector2.Dot(normal, posOnPlane);

			return new Plane2d()
			{
				Normal = normal,
				Distance = d
			};
		}

		public Plane2d GetWallRight(TrackLayout layout)
		{
			AITrackPoint t0 = layout.TrackPoints[TrackPoint0];
			AITrackPoint t1 = layout.TrackPoints[TrackPoint1];
			float width = HMathf.Lerp(t0.RunOffWidthRight, t1.RunOffWidthRight, TrackPointLerp);
			HVector2 normal = (Left2d - Right2d).Normalized();
			HVector2 posOnPlane = Right2d - normal * width;
			float d = -HVector2.Dot(normal, posOnPlane);

			return new Plane2d()
			{
				Normal = normal,
				Distance = d
			};
		}

		public void GetKerbLeft(out Plane2d inner, out Plane2d outer, out Plane2d asphalt, out Plane2d gravel, TrackLayout layout)
		{
			AITrackPoint t0 = layout.TrackPoints[TrackPoint0];
			AITrackPoint t1 = layout.TrackPoints[TrackPoint1];

			// All four planes share the inward normal, and inner passes through the left edge. A
			// positive Distance shift moves a plane outward, away from the track. Negative widths
			// are clamped to zero, so those planes collapse onto the edge.
			HVector2 normal = (Right2d - Left2d).Normalized();
			inner = new Plane2d()
			{
				Normal = normal,
				Distance = -HVector2.Dot(Left2d, normal)
			};
			outer = new Plane2d()
			{
				Normal = normal,
				Distance = -HVector2.Dot(Left2d, normal) + HMathf.Max(0, HMathf.Lerp(t0.KerbWidthLeft, t1.KerbWidthLeft, TrackPointLerp))
			};
			asphalt = new Plane2d()
			{
				Normal = normal,
				Distance = -HVector2.Dot(Left2d, normal) + HMathf.Max(0, HMathf.Lerp(t0.AsphaltWidthLeft, t1.AsphaltWidthLeft, TrackPointLerp))
			};
			gravel = new Plane2d()
			{
				Normal = normal,
				Distance = -HVector2.Dot(Left2d, normal) + HMathf.Max(0, HMathf.Lerp(t0.GravelWidthLeft, t1.GravelWidthLeft, TrackPointLerp))
			};
		}

		public void GetKerbRight(out Plane2d inner, out Plane2d outer, out Plane2d asphalt, out Plane2d gravel, TrackLayout layout)
		{
			AITrackPoint t0 = layout.TrackPoints[TrackPoint0];
			AITrackPoint t1 = layout.TrackPoints[TrackPoint1];

			// Mirrors the left side, with the normal pointing from the right edge back into the
			// track.
			HVector2 normal = (Left2d - Right2d).Normalized();
			inner = new Plane2d()
			{
				Normal = normal,
				Distance = -HVector2.Dot(Right2d, normal)
			};
			outer = new Plane2d()
			{
				Normal = normal,
				Distance = -HVector2.Dot(Right2d, normal) + HMathf.Max(0, HMathf.Lerp(t0.KerbWidthRight, t1.KerbWidthRight, TrackPointLerp))
			};
			asphalt = new Plane2d()
			{
				Normal = normal,
				Distance = -HVector2.Dot(Right2d, normal) + HMathf.Max(0, HMathf.Lerp(t0.AsphaltWidthRight, t1.AsphaltWidthRight, TrackPointLerp))
			};
			gravel = new Plane2d()
			{
				Normal = normal,
				Distance = -HVector2.Dot(Right2d, normal) + HMathf.Max(0, HMathf.Lerp(t0.GravelWidthRight, t1.GravelWidthRight, TrackPointLerp))
			};
		}
	}
} // Namespace
