/*
 * Holds a race track as an ordered list of AI track points and bakes it into spans, which are
 * left-to-right cross-sections placed about every five units. The spans serve position lookups,
 * sector bounds, grid and pit placement, and tracking which cars occupy which spans. Import merges
 * freshly loaded points with the existing ones and fills in any missing pit, pit-box and sector
 * markers. Bake must then run to rebuild spans, span distances and TrackDistance, because the
 * distance, progress and span queries read what it sets. Each tick, UpdateTouchedSpans clears and
 * refills every span's car bitmask, and the converter methods pack lateral coordinates and span
 * offsets into bytes or shorts.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngineNetStandard;

namespace QuaroLia
{
	[Serializable]
	public class TrackLayout
	{
		/// <summary>
		/// Baked spans. Main-loop spans come first (indices 0 to NumMainLoopSpans-1), and Bake
		/// appends the pit-lane spans after them.
		/// </summary>
		public List<Span>			spans = new List<Span>();
		[Tooltip("How far into the race before running avoidance behaviour (ensures cars don't immediately turn at the start of the race)")]
		public float DriveStraightAtStartDistance = 50.0f;

		/// <summary>
		/// Number of sectors; the three constants below index them in the sector methods.
		/// </summary>
		public const int kNumberOfSectors = 3;
		public const int SECTOR_ONE = 0;
		public const int SECTOR_TWO = 1;
		public const int SECTOR_THREE = 2;

		/// <summary>
		/// Import treats an existing point as the same point as a loaded one only if it lies
		/// strictly closer than this distance.
		/// </summary>
		private const float kMatchPointDistanceThreshold = 10f;
		/// <summary>
		/// Target spacing between spans inside one point-to-point segment: a 12-unit segment gets
		/// (int)(12/5) = 2 spans.
		/// </summary>
		public const float kSpanSpacing = 5f;
		
		public bool GridStartOnRight;
		public float GridPositionSpacing = 6.0f;
		public float GridPositionDistanceFromMiddle;

		public float PitGarageDistance = 3.0f;
		public bool PitGarageOnLeft;

		/// <summary>
		/// Set by Bake to the number of spans built from the main loop; every span index at or
		/// above it belongs to the pit lane.
		/// </summary>
		public int NumMainLoopSpans;
		/// <summary>
		/// Span indices set by Bake, with -1 when the marker point is absent.
		/// </summary>
		public int			pitLaneStartSpan;
		public int			pitLaneEndSpan;
		public int			pitLaneStartLineSpan;

		/// <summary>
		/// Lap length set by Bake: the sum of distances between consecutive main-loop span
		/// midpoints plus the closing gap from the last midpoint back to the first.
		/// </summary>
		public float TrackDistance;

		/// <summary>
		/// Writes JSON/&lt;runtime type name&gt;/TrackLayout_&lt;filename&gt;.json relative to the
		/// working directory; CreateDirectory does nothing if the folder already exists.
		/// </summary>
		public void Export( string filename )
		{
			var json = JsonConvert.SerializeObject( this );
			Directory.CreateDirectory( string.Format( "JSON/{0}", GetType().Name ) );
			File.WriteAllText( string.Format( "JSON/{0}/TrackLayout_{1}.json", GetType().Name, filename ), json );
		}		
		
		/// <summary>
		/// Main-loop points come first, then pit-lane points; several methods rely on that order to
		/// tell the loop from the pit lane.
		/// </summary>
		public List<AITrackPoint>	TrackPoints = new List<AITrackPoint>();
		
		public int NumPoints => TrackPoints.Count;

		/// <summary>
		/// Counts the leading run of non-pit points and stops at the first pit-lane point, so pit
		/// points placed inside the loop would cut the count short.
		/// </summary>
		public int NumMainLoopPoints
		{
			get
			{
				int numPoints = 0;
				for( int i = 0; i < TrackPoints.Count; ++i )
				{
					if( TrackPoints[ i ].IsPitLane )
					{
						break;
					}
					++numPoints;
				}
				return numPoints;
			}
		}

		private int NumPointsOfType( List<AITrackPoint> points, AITrackPoint.EType type )
		{
			int count = 0;
			
			foreach( var point in points )
			{
				if( point.Type == type )
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Index of the first PitStart point, or -1 if there is none.
		/// </summary>
		public int PitStartPoint
        {
			get
            {
				for( int t = 0; t < TrackPoints.Count; ++t )
				{
					if( TrackPoints[ t ].Type == AITrackPoint.EType.PitStart )
					{
						return t;
					}
				}
				return -1;
			}
        }

		/// <summary>
		/// Index of the first PitEnd point, or -1 if there is none.
		/// </summary>
		public int PitEndPoint
        {
			get
            {
				for( int t = 0; t < TrackPoints.Count; ++t )
                {
					if( TrackPoints[ t ].Type == AITrackPoint.EType.PitEnd )
                    {
						return t;
                    }
                }
				return -1;
			}
        }

		/// <summary>
		/// The argument indexes TrackPoints. An out-of-range index is logged and reported as Normal
		/// instead of being thrown.
		/// </summary>
		public AITrackPoint.EType	GetPointType( int spanIndex )
		{
			try
			{
				return TrackPoints[ spanIndex ].Type;
			}
			catch( ArgumentOutOfRangeException ex )
			{
				HDebug.LogErrorFormat( "Invalid spanIndex: {0}\n{1}", spanIndex, ex.Message );
				return AITrackPoint.EType.Normal;
			}
		}
		
		/// <summary>
		/// Direction from point i to the next point. At the last point, looping wraps to point 0
		/// and otherwise reuses the previous segment. With 4 points and i = 3, looping gives P0-P3
		/// and non-looping gives P3-P2. With fewer than two points it returns +Z.
		/// </summary>
		public HVector3 GetPointDir( int i, bool pit, bool looping )
		{
			if( TrackPoints.Count < 2 )
			{
				return new HVector3( 0, 0, 1 );
			}

			int i0 = i;
			int i1 = i+1;
			if( i1 == TrackPoints.Count )
			{
				if( looping )
				{
					i1 = 0;
				}
				else
				{
					i1 = i0;
					--i0;
				}
			}
			return ( TrackPoints[ i1 ].Position - TrackPoints[ i0 ].Position ).Normalized();
		}

		/// <summary>
		/// Unit vector from the point's left edge to its right edge; a zero-width point returns the
		/// zero vector unnormalized.
		/// </summary>
		public HVector3 GetPointPerp( int i )
		{
			var point = TrackPoints[i];
			var midline = point.PositionRight - point.PositionLeft;
			if( midline.LengthSquared() > 0 )
			{
				midline.Normalize();
			}
			return midline;
		}

		/// <summary>
		/// Returns [0, first StartSector index, second StartSector index] and stops after the
		/// second marker. With fewer than two markers the list is shorter, which is why Import adds
		/// missing ones.
		/// </summary>
		public List<int> GetSectorPoints()
		{
			List<int> sectorPoints = new List<int>( 3 );

			int foundPointCount = 0;
			sectorPoints.Add( 0 );

			for( int i = 0; i < NumPoints; ++i )
			{
				if( GetPointType( i ) == AITrackPoint.EType.StartSector )
				{
					sectorPoints.Add( i );
					foundPointCount += 1;

					if( foundPointCount >= 2 )
					{
						break;
					}
				}
			}

			return sectorPoints;
		}

		/// <summary>
		/// Sector 2 runs from the second marker back to point 0. An index outside 0..2 leaves both
		/// outputs at -1.
		/// </summary>
		public void GetSectorPoints( int sectorIndex, out int startPoint, out int endPoint )
		{
			startPoint = -1;
			endPoint = -1;
			if( sectorIndex < 0 || sectorIndex > 2 )
			{
				return;
			}

			var sectors = GetSectorPoints();
			if( sectorIndex == 0 )
			{
				startPoint = sectors[ 0 ];
				endPoint = sectors[ 1 ];
			}
			else if( sectorIndex == 1 )
			{
				startPoint = sectors[ 1 ];
				endPoint = sectors[ 2 ];
			}
			else if( sectorIndex == 2 )
			{
				startPoint = sectors[ 2 ];
				endPoint = sectors[ 0 ]; // Wraps
			}
		}

		/// <summary>
		/// The last sector ends at the full lap distance; the others measure along the track to
		/// their end point.
		/// </summary>
		public float GetSectorEndPointDistance( int sectorIndex )
		{
			if( sectorIndex == TrackLayout.SECTOR_THREE )
			{
				return TrackDistance;
			}
			else
			{
				GetSectorPoints( sectorIndex, out int start, out int end );
				return GetPointDistanceAlongTrack( end );
			}
		}

		/// <summary>
		/// Progress fractions of the lap. With TrackDistance 1000 and sector 0 ending at 340,
		/// sector 1 starts at 0.34.
		/// </summary>
		public float GetSectorStartPointProgress( int sectorIndex )
		{
			if( sectorIndex == 0 )
			{
				return 0;
			}
			else
			{
				return GetSectorEndPointProgress( sectorIndex - 1 );
			}
		}

		public float GetSectorEndPointProgress( int sectorIndex )
		{
			return GetSectorEndPointDistance( sectorIndex ) / TrackDistance;
		}

		/// <summary>
		/// Concatenates the loaded track and pit points. Each one copies info from the nearest
		/// existing point within kMatchPointDistanceThreshold, and the number of such matches is
		/// returned. Missing markers are then auto-assigned. TrackPoints is replaced only at the
		/// end, so matching searches the old points.
		/// </summary>
		public int Import( List<AITrackPoint> trackAIPoints, List<AITrackPoint> pitLaneAIPoints )
		{
			List<AITrackPoint> loadedPoints = new List<AITrackPoint>( trackAIPoints.Count + pitLaneAIPoints.Count );
			loadedPoints.AddRange( trackAIPoints );
			loadedPoints.AddRange( pitLaneAIPoints );

			int unchangedPoints = 0;

			for( int i = 0; i < loadedPoints.Count; ++i )
			{
				AITrackPoint match = GetClosestPoint( TrackPoints, loadedPoints[ i ], null, kMatchPointDistanceThreshold );
				if( match != null )
				{
					loadedPoints[ i ].CopyInfoFrom( match );
					++unchangedPoints;
				}
			}

			// If no pit start line exists
			if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitLaneStartLine ) == 0 )
			{
				// Try and set it ourselves
				var candidatePoint = GetClosestPoint( loadedPoints, loadedPoints[ 0 ], AITrackPoint.EType.PitLane, float.MaxValue );
				// The candidate is the PitLane-typed point nearest the first loaded track point,
				// with no distance limit.
				if( candidatePoint != null )
				{
					candidatePoint.Type = AITrackPoint.EType.PitLaneStartLine;

					HDebug.Log( "No Pit Lane Start Line found, setting one automatically..." );
				}
			}

			// If no pit start exists
			if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitStart ) == 0 )
			{
				// Try and set it ourselves
				var candidatePoint = GetClosestPoint( loadedPoints, pitLaneAIPoints[ 0 ], AITrackPoint.EType.Normal, float.MaxValue );
				// PitStart goes two points before the Normal point nearest the first pit-lane
				// point (nearest at 40 marks 38), and PitEnd goes two points after the point
				// nearest the last pit-lane point. Both expect pitLaneAIPoints to be non-empty.
				if( candidatePoint != null )
				{
					int i = loadedPoints.IndexOf( candidatePoint );
					loadedPoints[ i - 2 ].Type = AITrackPoint.EType.PitStart;

					HDebug.Log( "No Pit Start found, setting one automatically..." );
				}
			}

			// If no pit end exists
			if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitEnd ) == 0 )
			{
				// Try and set it ourselves
				var candidatePoint = GetClosestPoint( loadedPoints, pitLaneAIPoints[ pitLaneAIPoints.Count - 1 ], AITrackPoint.EType.Normal, float.MaxValue );
				if( candidatePoint != null )
				{
					int i = loadedPoints.IndexOf( candidatePoint );
					loadedPoints[ i + 2 ].Type = AITrackPoint.EType.PitEnd;

					HDebug.Log( "No Pit End found, setting one automatically..." );
				}
			}

			// Index of the first PitLaneStartLine point, which anchors the pit-box markers below.
			int pitLeaveTrackIndex = -1;
			for( int i = 0; i < loadedPoints.Count; ++i )
			{
				if( loadedPoints[ i ].Type == AITrackPoint.EType.PitLaneStartLine )
				{
					pitLeaveTrackIndex = i;
					break;
				}
			}

			// Only on a first import (no existing points). Pit-box markers that are absent are
			// laid backwards from the start line, one per point: PitSafety at -1, PitPlayer1 at
			// -2, through PitTeam10 at -13. This needs at least 13 points before the start line.
			if( TrackPoints.Count == 0 && pitLeaveTrackIndex != -1 )
			{
				if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitSafety ) == 0 )
				{
					loadedPoints[ pitLeaveTrackIndex - 1 ].Type = AITrackPoint.EType.PitSafety;
				}
				if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitPlayer1 ) == 0 )
				{
					loadedPoints[ pitLeaveTrackIndex - 2 ].Type = AITrackPoint.EType.PitPlayer1;
				}
				if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitPlayer2 ) == 0 )
				{
					loadedPoints[ pitLeaveTrackIndex - 3 ].Type = AITrackPoint.EType.PitPlayer2;
				}
				if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitTeam1 ) == 0 )
				{
					loadedPoints[ pitLeaveTrackIndex - 4 ].Type = AITrackPoint.EType.PitTeam1;
				}
				if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitTeam2 ) == 0 )
				{
					loadedPoints[ pitLeaveTrackIndex - 5 ].Type = AITrackPoint.EType.PitTeam2;
				}
				if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitTeam3 ) == 0 )
				{
					loadedPoints[ pitLeaveTrackIndex - 6 ].Type = AITrackPoint.EType.PitTeam3;
				}
				if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitTeam4 ) == 0 )
				{
					loadedPoints[ pitLeaveTrackIndex - 7 ].Type = AITrackPoint.EType.PitTeam4;
				}
				if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitTeam5 ) == 0 )
				{
					loadedPoints[ pitLeaveTrackIndex - 8 ].Type = AITrackPoint.EType.PitTeam5;
				}
				if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitTeam6 ) == 0 )
				{
					loadedPoints[ pitLeaveTrackIndex - 9 ].Type = AITrackPoint.EType.PitTeam6;
				}
				if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitTeam7 ) == 0 )
				{
					loadedPoints[ pitLeaveTrackIndex - 10 ].Type = AITrackPoint.EType.PitTeam7;
				}
				if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitTeam8 ) == 0 )
				{
					loadedPoints[ pitLeaveTrackIndex - 11 ].Type = AITrackPoint.EType.PitTeam8;
				}
				if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitTeam9 ) == 0 )
				{
					loadedPoints[ pitLeaveTrackIndex - 12 ].Type = AITrackPoint.EType.PitTeam9;
				}
				if( NumPointsOfType( loadedPoints, AITrackPoint.EType.PitTeam10 ) == 0 )
				{
					loadedPoints[ pitLeaveTrackIndex - 13 ].Type = AITrackPoint.EType.PitTeam10;
				}
			}

			// Adds StartSector markers until two exist. The i-th added marker goes on the first
			// Normal point from (count/3)*(i+1)-1. With 300 track points and no markers, the
			// searches begin at 99 and 199. Only track (non-pit) indices are searched.
			int numSectors = NumPointsOfType( loadedPoints, AITrackPoint.EType.StartSector );
			for( int i = 0; i < 2 - numSectors; ++i )
			{
				int startSector = ( trackAIPoints.Count / 3 ) * ( i + 1 ) - 1;

				// take the first normal point from here onwards
				for( int j = startSector; j < trackAIPoints.Count; ++j )
				{
					if( loadedPoints[ j ].Type == AITrackPoint.EType.Normal )
					{
						loadedPoints[ j ].Type = AITrackPoint.EType.StartSector;
						break;
					}
				}
			}

			TrackPoints = loadedPoints;

			return unchangedPoints;
		}

		/// <summary>
		/// Linear scan for the nearest point strictly inside distanceThreshold that passes the
		/// optional type filter; returns null if none qualifies.
		/// </summary>
		private AITrackPoint GetClosestPoint( List<AITrackPoint> points, AITrackPoint point, AITrackPoint.EType? typeFilter = null, float distanceThreshold = 10f )
		{
			HVector3 position = point.Position;

			AITrackPoint closestPoint = null;
			float closestDistance = float.MaxValue;

			for( int i = 0; i < points.Count; ++i )
			{
				if( typeFilter.HasValue && typeFilter.Value != points[i].Type )
				{
					continue;
				}

				float distance = HVector3.Distance( points[ i ].Position, position );
				if( distance < distanceThreshold && distance < closestDistance )
				{
					closestPoint = points[ i ];
					closestDistance = distance;
				}
			}

			return closestPoint;
		}

		public int GetPitLaneStartSpan() { return pitLaneStartSpan; }
		public int GetPitLaneEndSpan() { return pitLaneEndSpan; }
		public int GetPitLaneStartLineSpan() { return pitLaneStartLineSpan; }

		public int		NumSpans => spans.Count;
		public int		NumSectors => kNumberOfSectors;

		/// <summary>
		/// Rethrows with the index and span count in the message.
		/// </summary>
		public Span GetSpan( int spanIndex )
		{
			try
			{
				return spans[ spanIndex ];
			}
			catch( ArgumentOutOfRangeException )
			{
				throw new ArgumentOutOfRangeException( string.Format( "Span index {0}/{1} is out of range", spanIndex, spans.Count ) );
			}
		}

		public void CacheSpanData()
		{
			for( int i = 0; i < spans.Count; ++i )
			{
				spans[ i ].Cache();
			}
		}

		/// <summary>
		/// Sets bit carIndex in the span's 32-bit Cars mask and writes the span back into the list.
		/// </summary>
		public void	AddSpanCar( int spanIndex, int carIndex )
		{
			Span span = GetSpan( spanIndex );
			span.Cars |= ( 1U << carIndex );
			spans[ spanIndex ] = span;
		}

		public int GetSpanStartTrackPoint( int spanIndex )
		{
			return GetSpan( spanIndex ).TrackPoint0;
		}

		public int GetSpanEndTrackPoint( int spanIndex )
		{
			return GetSpan( spanIndex ).TrackPoint1;
		}

		public int GetPointFirstSpan( int pointIndex )
		{
			return TrackPoints[ pointIndex ].FirstSpan;
		}

		public uint GetSpanCars( int spanIndex )
		{
			return GetSpan( spanIndex ).Cars;
		}

		public float GetSpanRacingLine( int spanIndex )
		{
			return GetSpan( spanIndex ).Line;
		}
		
		public HVector3 GetPointPosition( int pointIndex )
		{
			return TrackPoints[ pointIndex ].Position;
		}
		
		/// <summary>
		/// t = 0 gives the left edge, 1 the right edge and 0.5 the middle; values outside 0..1
		/// extrapolate.
		/// </summary>
		public HVector3 GetSpanPosition( int spanIndex, float t )
		{
			var span = GetSpan( spanIndex );
			return span.Left + ( t * ( span.Right - span.Left ) );
		}
		
		public HVector2 GetSpanPosition2d( int spanIndex, float t )
		{
			var span = GetSpan( spanIndex );
			return span.Left2d + ( t * ( span.Right2d - span.Left2d ) );
		}
		
		/// <summary>
		/// Projects pos onto the span's 2D left-to-right vector and scales it so the left edge is 0
		/// and the right edge is 1. On a 10-wide span, a point 4 units along from the left gives
		/// 0.4. A zero-width span makes mag infinite and throws.
		/// </summary>
		public float GetLRCoordinateOnSpan( int spanIndex, HVector2 pos )
		{
			var span = GetSpan( spanIndex );
			float	mag = 1.0f / ( span.Right2d - span.Left2d ).Length();
			if( float.IsInfinity( mag ) )
			{
				throw new DivideByZeroException( "Magnitude of left to right span vector is 0" );
			}
			return HVector2.Dot( pos - span.Left2d, ( span.Right2d - span.Left2d ) * mag ) * mag;
		}

		/// <summary>
		/// Maps -3..4 linearly onto 0..1, clamps, then truncates to a byte: 0.5 gives 3.5/7 = 0.5
		/// and then 127.
		/// </summary>
		public byte ConvertLRCoordinateToByte( float coordinate ) // {-3m, +4m} -> {0, 255}
		{
			coordinate = (coordinate + 3) / ( 7 );
			coordinate = Math.Min( Math.Max( coordinate, 0 ), 1f );
			return (byte)( coordinate * 255 );
		}
		
		// value {-range/2, +range/2} -> {0... 255}
		public byte ConvertSpanDistanceToByte( float value, float range )
		{
			// Unlike the lateral converters this does not clamp. With range 10, value 0 becomes
			// 5/10 = 0.5 and then 127.
			value += range / 2;
			value /= range;
			return (byte)( value * 255 );
		}

		/// <summary>
		/// Inverse of ConvertSpanDistanceToByte: byte 127 with range 10 gives 0.498*10 - 5, about
		/// -0.02.
		/// </summary>
		public float ConvertByteToSpanDistance( byte value, float range )
		{
			float returnValue = value / 255.0f;
			returnValue *= range;
			returnValue -= range / 2;
			return returnValue;
		}

		public float ConvertByteToLRCoordinate( short coord ) // {0, 256} -> {-3m, +4m}
		{
			// Divides by 256, so 0 gives -3 and 255 gives about 3.97.
			float fValue = coord / (float)( 256 );
			return fValue * ( 7 ) - 3;
		}
		
		public byte ConvertPositionToLRCoordinateByte( int spanIndex, HVector2 pos )
		{
			var coordinate = GetLRCoordinateOnSpan( spanIndex, pos );
			return ConvertLRCoordinateToByte( coordinate );
		}

		public ushort ConvertLRCoordinateToShort( float coordinate ) // {-3m, +4m} -> {0, 65535}
		{
			// Same mapping as the byte version, with 16-bit resolution.
			coordinate = (coordinate + 3) / ( 7 );
			coordinate = Math.Min( Math.Max( coordinate, 0 ), 1f );
			return (ushort)( coordinate * 65535 );
		}
		
		public float ConvertShortToLRCoordinate( ushort coord ) // {0, 65535} -> {-3m, +4m}
		{
			// Divides by 65536, so 65535 gives just under 4.
			float fValue = coord / (float)( 65536 );
			return fValue * ( 7 ) - 3;
		}

		public ushort ConvertPositionToLRCoordinateShort( int spanIndex, HVector2 pos )
		{
			var coordinate = GetLRCoordinateOnSpan( spanIndex, pos );
			return ConvertLRCoordinateToShort( coordinate );
		}

		public float GetDistanceToSpan( int spanIndex, HVector2 pos )
		{
			return GetSpan( spanIndex ).PointDistance( pos );
		}

		/// <summary>
		/// Searches only main-loop spans, comparing 2D distance to each span midpoint; returns 0
		/// when there are no main-loop spans.
		/// </summary>
		public int GetSpanFromPosition( HVector3 pos )
		{
			float closestSpanDistance = float.MaxValue;
			int closestSpan = 0;
			for( int spanIndex = 0; spanIndex < NumMainLoopSpans; spanIndex++ )
			{
				var span = GetSpan( spanIndex );
				var spanMidpoint = (HVector2)span.GetPosition2d( 0.5f );

				float dist = HVector2.Distance( spanMidpoint, (HVector2)pos );
				if( dist < closestSpanDistance )
				{
					closestSpanDistance = dist;
					closestSpan = spanIndex;
				}
			}

			return closestSpan;
		}

		/// <summary>
		/// Records the first new span index on p0. The segment is split into max(1,
		/// floor(length/5)) spans whose edges are lerped at p = k/n. A 17-unit segment gets spans
		/// at p = 0, 1/3 and 2/3, and p1 itself is left to the next segment's first span.
		/// </summary>
		protected void		AddSpans( int i0, int i1 )
		{
			var p0 = TrackPoints[ i0 ];
			var p1 = TrackPoints[ i1 ];

			p0.FirstSpan = spans.Count; // update span reference on point

			var l0 = p0.Position;
			var l1 = p1.Position;

			float l = ( l1 - l0 ).Length();
			int numSectionsToAdd = Math.Max( 1, (int)( l / kSpanSpacing ) );

			float sectionStep = 1f / numSectionsToAdd;
			float p = 0f;
			while( numSectionsToAdd-- > 0 )
			{
				HVector3 left = HVector3.Lerp( p0.PositionLeft, p1.PositionLeft, p );
				HVector3 right = HVector3.Lerp( p0.PositionRight, p1.PositionRight, p );

				spans.Add( new Span( left, right, 0.5f, i0, i1, p ) );

				p += sectionStep;
			}
		}

		/// <summary>
		/// Reset must come first; otherwise bits from the previous call would persist.
		/// </summary>
		public void	UpdateTouchedSpans( IEnumerable<ServerCar> cars )
		{
			resetSpans();
			foreach( var car in cars )
			{
				touchSpans( car );
			}
		}

		private void resetSpans()
		{
			for( int i = 0; i < spans.Count; ++i )
			{
				spans[ i ].Cars = 0;
			}
		}

		/// <summary>
		/// Marks the four spans around the car; if two of those indices are equal, the same bit is
		/// simply set again.
		/// </summary>
		private void touchSpans( ServerCar car )
		{
			if( car == null )
			{
				return;
			}

			AddSpanCar( car.PrevPrevSpan, car.CarIndex );
			AddSpanCar( car.PrevSpan, car.CarIndex );
			AddSpanCar( car.NextSpan, car.CarIndex );
			AddSpanCar( car.NextNextSpan, car.CarIndex );
		}

		public AITrackPoint GetPointFromDistance( float distance )
		{
			// Negative distances are always rejected; distances past the lap are rejected only
			// once Bake has set TrackDistance above zero.
			if( TrackDistance > 0f && distance > TrackDistance || distance < 0f )
			{
				throw new ArgumentException( "GetPointFromDistance does not loop round outside the range of 0->TrackDistance" );
			}

			// Accumulates main-loop segment lengths from point 0 and returns the end point whose
			// running total is nearest the requested distance. It returns null with fewer than two
			// points.
			AITrackPoint closest = null;
			float currentDistance = 0f;
			float closestDistance = float.MaxValue;

			// Find closest point
			// Start from 1, since we're working forward
			for( int i = 1; i < TrackPoints.Count; ++i ) 
			{
				AITrackPoint p0 = TrackPoints[ i - 1 ];
				AITrackPoint p1 = TrackPoints[ i ];

				if( p1.IsPitLane )
				{
					continue;
				}

				currentDistance += HVector3.Distance( p1.Position, p0.Position );
				float distanceDiff = HMathf.Abs(currentDistance - distance);
				if( distanceDiff < closestDistance )
				{
					closestDistance = distanceDiff;
					closest = p1;
				}
			}
			return closest;
		}

		/// <summary>
		/// Progress is a lap fraction: 0.5 with TrackDistance 1000 asks for 500.
		/// </summary>
		public HVector3 GetPositionFromProgress( float progress )
		{
			return GetPositionFromDistance( progress * TrackDistance );
		}

		/// <summary>
		/// Walks segments from point 0, subtracting each length until the remainder fits, then
		/// lerps inside that segment. With segments of 10 and 20 and a distance of 25, the
		/// remainder is 15 in the second segment, giving a lerp of 0.75. When the next point is
		/// pit-lane, p1 becomes point 0, so the closing segment is used and the walk continues from
		/// index 0.
		/// </summary>
		public HVector3 GetPositionFromDistance( float distance )
		{
			HVector3 result = HVector3.zero;
			float currentDistance = 0f;

			int startIndex = 0;

			startIndex++;

			AITrackPoint p0 = TrackPoints[ startIndex - 1 ];
			AITrackPoint p1 = TrackPoints[ startIndex ];
			currentDistance = HVector3.Distance( p1.Position, p0.Position );
			while( distance > currentDistance )
			{
				distance -= currentDistance;
				startIndex++;

				p1 = TrackPoints[ startIndex ];
				p0 = TrackPoints[ startIndex - 1 ];
				if( p1.IsPitLane )
				{
					startIndex = 0; // Move back to the first point
					p1 = TrackPoints[ startIndex ];
				}
				currentDistance = HVector3.Distance( p1.Position, p0.Position );
			}

			float lerp = distance / currentDistance;
			result = HVector3.Lerp( p0.Position, p1.Position, lerp );
			return result;
		}

		public HVector3 GetPositionFromDistance( float distance, float line )
		{
			// Reduces the distance modulo one lap and then adds one lap, so negatives land inside
			// the walk too: -10 with a lap of 1000 becomes 990, and 10 becomes 1010, which the
			// walk covers by wrapping past point 0.
			distance = distance % TrackDistance;
			distance += TrackDistance;

			HVector3 result = HVector3.zero;
			float currentDistance = 0f;

			int startIndex = 0;

			startIndex++;

			AITrackPoint p0 = TrackPoints[ startIndex - 1 ];
			AITrackPoint p1 = TrackPoints[ startIndex ];
			currentDistance = HVector3.Distance( p1.Position, p0.Position );
			while( distance > currentDistance )
			{
				distance -= currentDistance;
				startIndex++;

				p1 = TrackPoints[ startIndex ];
				p0 = TrackPoints[ startIndex - 1 ];
				if( p1.IsPitLane )
				{
					startIndex = 0; // Move back to the first point
					p1 = TrackPoints[ startIndex ];
				}
				currentDistance = HVector3.Distance( p1.Position, p0.Position );
			}

			// line picks the lateral position, 0 at the left edge and 1 at the right, on both
			// segment ends before lerping along the segment.
			HVector3 lerpLeft = HVector3.Lerp( p0.PositionLeft, p0.PositionRight, line );
			HVector3 lerpRight = HVector3.Lerp( p1.PositionLeft, p1.PositionRight, line );
			float lerp = distance / currentDistance;
			result = HVector3.Lerp( lerpLeft, lerpRight, lerp );
			return result;
		}

		public float GetPointDistanceAlongTrack( int pointIndex )
		{
			return GetPointDistanceAlongTrack( TrackPoints[ pointIndex ] );
		}

		/// <summary>
		/// Sums main-loop segment lengths from point 0 up to and including the segment that ends at
		/// the given point, matched by reference. Pit-lane segments are skipped. If the point is
		/// never reached (point 0 or a pit point), the full sum is returned.
		/// </summary>
		public float GetPointDistanceAlongTrack( AITrackPoint point )
		{
			float distance = 0f;

			// Start from 1, since we're working forward
			for( int i = 1; i < TrackPoints.Count; ++i )
			{
				AITrackPoint p0 = TrackPoints[i - 1];
				AITrackPoint p1 = TrackPoints[i];

				if( p1.IsPitLane )
				{
					continue;
				}

				distance += HVector3.Distance( p1.Position, p0.Position );

				if( ReferenceEquals( p1, point ) )
				{
					break;
				}
			}

			return distance;
		}

		/// <summary>
		/// Ranking 1 sits at the first Grid1 point and each later ranking sits GridPositionSpacing
		/// further back: grid distance 100, ranking 3 and spacing 6 give 88. Odd rankings go right
		/// of centre when GridStartOnRight is set, otherwise even ones do. If there is no Grid1
		/// point, the outputs are zero and identity.
		/// </summary>
		public void GetGridPositionAndRotation( int ranking, out HVector3 position, out HQuaternion rotation )
		{
			AITrackPoint gridPoint = null;

			for( int i = 0; i < TrackPoints.Count; ++i )
			{
				if( TrackPoints[ i ].Type == AITrackPoint.EType.Grid1 )
				{
					gridPoint = TrackPoints[ i ];
					break;
				}
			}

			if( gridPoint == null )
			{
				position = HVector3.zero;
				rotation = HQuaternion.identity;
				return;
			}

			float gridDistance = GetPointDistanceAlongTrack( gridPoint );

			float overallGridPosition = gridDistance - ( ranking - 1 ) * GridPositionSpacing;
			var startPoint = GetPointFromDistance( overallGridPosition );

			HVector3 perp = HVector3.zero;
			var line = startPoint.PositionRight - startPoint.PositionLeft;

			if( ranking % 2 == ( this.GridStartOnRight ? 1 : 0 ) )
			{
				perp = startPoint.Position - startPoint.PositionLeft;
			}
			else
			{
				perp = startPoint.Position - startPoint.PositionRight;
			}

			// perp is the half-width vector from an edge to the centre, so the offset is measured
			// in half-widths. The rotation faces along the across-track line, then turns -90
			// degrees about up.
			position = GetPositionFromDistance( overallGridPosition ) + perp * ( 0.5f + GridPositionDistanceFromMiddle );
			rotation = HQuaternion.LookRotation( line.Normalized(), HVector3.up ) * HQuaternion.Euler( HVector3.up * -90f );
		}

		/// <summary>
		/// Turns an absolute distance into lap progress before resolving it.
		/// </summary>
		public void GetWorldCoordinatesFromTrackCoordinates( float trackDistance, float line, out HVector3 position, out HQuaternion rotation )
		{
			float progress = trackDistance / TrackDistance;

			GetWorldCoordinatesFromLapProgressAndLine( progress, line, out position, out rotation );
		}

		public void GetWorldCoordinatesFromLapProgressAndLine( float progress, float line, out HVector3 position, out HQuaternion rotation )
		{
			// Wraps progress into one lap, including negatives: -0.25 gives -0.25*TD + TD =
			// 0.75*TD. The rotation comes from the nearest point's left-to-right line.
			float distance = ( progress % 1f ) * TrackDistance;
			distance += TrackDistance;
			distance %= TrackDistance;

			var point = GetPointFromDistance( distance );

			var dir = point.PositionRight - point.PositionLeft;

			position = GetPositionFromDistance( distance, line );
			rotation = HQuaternion.LookRotation( dir.Normalized(), HVector3.up ) * HQuaternion.Euler( HVector3.up * -90f );
		}

		/// <summary>
		/// Rebuilds every span from TrackPoints, so it must run after any point change. Main-loop
		/// point i is joined to i+1, and the last point wraps to 0. The pit start and end spans are
		/// the first spans of the first PitStart and PitEnd points.
		/// </summary>
		public void		Bake()
		{
			int numMainLoopPoints = NumMainLoopPoints;

			pitLaneStartSpan = -1;
			pitLaneEndSpan = -1;
			pitLaneStartLineSpan = -1;

			spans.Clear();

			// Main Loop
			for( int i = 0; i < numMainLoopPoints; ++i )
			{
				int nextIndex = ( i + 1 ) % numMainLoopPoints;

				if( pitLaneStartSpan < 0 && TrackPoints[ i ].Type == AITrackPoint.EType.PitStart )
				{
					pitLaneStartSpan = spans.Count;
				}
				else if( pitLaneEndSpan < 0 && TrackPoints[ i ].Type == AITrackPoint.EType.PitEnd )
				{
					pitLaneEndSpan = spans.Count;
				}

				AddSpans( i, nextIndex );
			}

			NumMainLoopSpans = spans.Count;

			// Update distances of all main loop track spans
			float distance = 0f;

			// Span distances accumulate midpoint-to-midpoint starting from span 1; span 0 keeps
			// the distance it was constructed with.
			for( int i = 1; i < NumMainLoopSpans; ++i )
			{
				var curr = GetSpan(i);
				distance += ( curr.GetPosition( 0.5f ) - GetSpan(i - 1).GetPosition( 0.5f ) ).Length();
				curr.Distance = distance;
				spans[ i ] = curr;
			}

			if( spans.Count == 0 )
			{
				throw new Exception( "Baking failed because no spans have been defined for this track" );
			}

			// Adds the closing gap so the lap includes the segment back to span 0.
			TrackDistance = distance + ( GetSpan( NumMainLoopSpans - 1 ).GetPosition( 0.5f ) - GetSpan( 0 ).GetPosition( 0.5f ) ).Length();

			if( pitLaneStartSpan >= 0 && pitLaneEndSpan >= 0 )
			{
				// Pit spans chain from the PitStart point through each pit point in order, then to
				// the PitEnd point. The start line span is the first span of the segment whose
				// starting point is a PitLaneStartLine.
				int pitStart = PitStartPoint;
				for( int i = numMainLoopPoints; i < TrackPoints.Count; ++i )
				{
					if( pitLaneStartLineSpan < 0 && TrackPoints[ pitStart ].Type == AITrackPoint.EType.PitLaneStartLine )
					{
						pitLaneStartLineSpan = spans.Count;
					}

					AddSpans( pitStart, i );
					pitStart = i;
				}

				AddSpans( pitStart, PitEndPoint );

				// If we weren't given a start line, use the middle of the pits as a default
				if( pitLaneStartLineSpan < 0 )
				{
					// Default is the middle of the pit spans: with 200 main spans and 260 in
					// total, 230.
					pitLaneStartLineSpan = ( NumMainLoopSpans + spans.Count ) >> 1;
				}

				// Update for p-lanes
				float startPitDistance = GetSpan( pitLaneStartSpan ).Distance;
				float endPitDistance = GetSpan( pitLaneEndSpan ).Distance;
				HVector3 startPitPos = GetSpan( pitLaneStartSpan ).GetPosition( 0.5f );
				HVector3 startPitLinePos = GetSpan( pitLaneStartLineSpan ).GetPosition( 0.5f );
				HVector3 endPitPos = GetSpan( pitLaneEndSpan ).GetPosition( 0.5f );
				HVector3 entryToStartLine = ( endPitPos - startPitPos ).Normalized();

				float invPitEntryLength = 1.0f / ( startPitLinePos - startPitPos ).Length();
				// Pit-entry spans lerp from the pit start distance up to TrackDistance, by
				// projection along the pit-start-to-pit-end direction over the entry length. Spans
				// after the start line run from 0 to the pit end distance, so distance wraps at
				// the pit start line just as it does on the main line.
				for( int i = NumMainLoopSpans; i < pitLaneStartLineSpan; ++i )
				{
					Span span = GetSpan( i );
					HVector3 pos = span.GetPosition( 0.5f );
					float lerp = HMathf.Clamp( HVector3.Dot( pos - startPitPos, entryToStartLine ) * invPitEntryLength, 0, 1f );
					span.Distance = HMathf.Lerp( startPitDistance, TrackDistance, lerp );
					spans[ i ] = span;
				}

				invPitEntryLength = 1.0f / ( endPitPos - startPitLinePos ).Length();

				for( int i = pitLaneStartLineSpan; i < spans.Count; ++i )
				{
					Span span = GetSpan( i );
					HVector3 pos = span.GetPosition( 0.5f );
					float lerp = HMathf.Clamp( HVector3.Dot( pos - startPitLinePos, entryToStartLine ) * invPitEntryLength, 0, 1f );
					span.Distance = endPitDistance * lerp;

					spans[ i ] = span;
				}
			}

			// Cached last so each span's cache sees its final positions and distances.
			CacheSpanData();
		}

		/// <summary>
		/// Starts at the edge on the garage side and pushes outward by PitGarageDistance, away from
		/// the other edge.
		/// </summary>
		public HVector3 GetPitStopPosition( AITrackPoint pitStopPoint )
		{
			var position = PitGarageOnLeft ? pitStopPoint.PositionLeft : pitStopPoint.PositionRight;

			if( PitGarageOnLeft )
			{
				position += ( pitStopPoint.PositionLeft - pitStopPoint.PositionRight ).Normalized() * PitGarageDistance;
			}
			else
			{
				position += ( pitStopPoint.PositionRight - pitStopPoint.PositionLeft ).Normalized() * PitGarageDistance;
			}
			return position;
		}

		/// <summary>
		/// Lateral line coordinate (0 left, 1 right) of the garage: a 6-wide point with distance 3
		/// gives -0.5 on the left or 1.5 on the right.
		/// </summary>
		public float GetPitStopLinePosition( AITrackPoint pitStopPoint )
		{
			var lineWidth = HVector3.Distance( pitStopPoint.PositionLeft, pitStopPoint.PositionRight );

			if( PitGarageOnLeft )
			{
				return -PitGarageDistance / lineWidth;
			}
			else
			{
				return 1 + PitGarageDistance / lineWidth;
			}
		}

		// Returns the next span for a car. Returns where the pit-lane entry is if the car needs to pit this lap.
		public int getNextSpan( int span, bool PittingThisLap )
		{
			// Order matters: pit entry is tested first, then the final pit span returns to the pit
			// end span, then pit spans step by one. Main-loop spans wrap modulo NumMainLoopSpans,
			// so with 200 spans, 199 leads to 0.
			AITrackPoint.EType p1Type = GetPointType( GetSpanEndTrackPoint( span ) );
			if( PittingThisLap && p1Type == AITrackPoint.EType.PitStart )
			{
				return NumMainLoopSpans;
			}
			else if( span == (NumSpans - 1) )
			{
				// If it's the last span return back to the pit end.
				return GetPitLaneEndSpan();
			}
			else if( span >= NumMainLoopSpans )
			{
				return span + 1;
			}

			return ( span + 1 ) % NumMainLoopSpans;
		}
	}
}
