/*
 * Rebuilds an ordered racing line from a vertex-coloured track mesh. It then measures how wide the
 * run-off bands are beside each point, using a second coloured mesh. Process splits the
 * de-duplicated track vertices into left and right edges by colour. It walks each edge from its
 * start-line vertex through shared triangles, and pairs the two walks index by index into
 * TrackPoint records. ProcessRunoffs then gives every run-off vertex's distance to its nearest
 * track edge point, patches gaps in tight corners, and folds each side's widths into the grass
 * value. ConvertToAITrackPoints finally turns the stored points into world-space AI points, with
 * garage slots handed out in track order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaroLia;
using UnityEngine;
using Random = System.Random;

public class MeshTrack : MonoBehaviour {
    /// <summary>
    /// One cross-section of the track. It holds the two edge positions in track-mesh local space,
    /// four outward run-off widths per side (zero means none), and a marker type per side.
    /// </summary>
    [Serializable]
    public class TrackPoint {
        public Vector3 Left;
        public Vector3 Right;

        public float KerbLeft;
        public float TarmacLeft;
        public float GravelLeft;
        public float GrassLeft;

        public float KerbRight;
        public float TarmacRight;
        public float GravelRight;
        public float GrassRight;

        public ECustomType TypeLeft;
        public ECustomType TypeRight;

        public TrackPoint() {
        }

        public TrackPoint(Vector3 left, Vector3 right, ECustomType typeLeft, ECustomType typeRight) {
            Left = left;
            Right = right;
            TypeLeft = typeLeft;
            TypeRight = typeRight;
        }

        /// <summary>
        /// Copies both edge positions and all eight run-off widths.
        /// </summary>
        public TrackPoint(TrackPoint trackPoint) {
            Left = trackPoint.Left;
            Right = trackPoint.Right;

            KerbLeft = trackPoint.KerbLeft;
            TarmacLeft = trackPoint.TarmacLeft;
            GravelLeft = trackPoint.GravelLeft;
            GrassLeft = trackPoint.GrassLeft;

            KerbRight = trackPoint.KerbRight;
            TarmacRight = trackPoint.TarmacRight;
            GravelRight = trackPoint.GravelRight;
            GrassRight = trackPoint.GrassRight;
        }

        /// <summary>
        /// True when either side is marked Garage, whereas IsStartLine below needs both sides to
        /// carry their matching start markers.
        /// </summary>
        public bool IsGarage {
            get { return TypeLeft == ECustomType.Garage || TypeRight == ECustomType.Garage; }
        }

        public bool IsStartLine {
            get { return TypeLeft == ECustomType.StartLineLeft && TypeRight == ECustomType.StartLineRight; }
        }

        /// <summary>
        /// Unit vector pointing from the left edge towards the right edge. GetPoint uses it to push
        /// offsets outward from the track.
        /// </summary>
        public Vector3 Direction {
            get { return (Right - Left).normalized; }
        }

        /// <summary>
        /// Writes a single width field picked by run-off type and side. An enum value outside the
        /// four cases changes nothing.
        /// </summary>
        public void SetRunoff(ETrackRunoffType type, bool isLeft, float value) {
            switch (type) {
                case ETrackRunoffType.Grass:
                    if (isLeft) GrassLeft = value;
                    else GrassRight = value;
                    break;
                case ETrackRunoffType.Gravel:
                    if (isLeft) GravelLeft = value;
                    else GravelRight = value;
                    break;
                case ETrackRunoffType.Kerb:
                    if (isLeft) KerbLeft = value;
                    else KerbRight = value;
                    break;
                case ETrackRunoffType.Tarmac:
                    if (isLeft) TarmacLeft = value;
                    else TarmacRight = value;
                    break;
            }
        }

        /// <summary>
        /// Reads the width field that SetRunoff writes, and returns 0 for an enum value outside the
        /// four cases.
        /// </summary>
        public float GetRunoff(ETrackRunoffType type, bool isLeft) {
            switch (type) {
                case ETrackRunoffType.Grass: return isLeft ? GrassLeft : GrassRight;
                case ETrackRunoffType.Gravel: return isLeft ? GravelLeft : GravelRight;
                case ETrackRunoffType.Kerb: return isLeft ? KerbLeft : KerbRight;
                case ETrackRunoffType.Tarmac: return isLeft ? TarmacLeft : TarmacRight;
            }
            return 0;
        }


        /// <summary>
        /// Position of the outer boundary of the given run-off band: the edge point pushed outward
        /// by that band's stored width.
        /// </summary>
        public Vector3 GetRunoffPosition(ETrackRunoffType type, bool isLeft) {
            float value = GetRunoff(type, isLeft);
            return GetPoint(isLeft ? ETrackPointType.Left : ETrackPointType.Right, value);
        }

        public bool HasAnyRunoff(bool isLeft) {
            return GetRunoff(ETrackRunoffType.Grass, isLeft) > 0 ||
                   GetRunoff(ETrackRunoffType.Gravel, isLeft) > 0 ||
                   GetRunoff(ETrackRunoffType.Kerb, isLeft) > 0 ||
                   GetRunoff(ETrackRunoffType.Tarmac, isLeft) > 0;
        }

        /// <summary>
        /// Offsets always push away from the track. Left subtracts Direction and Right adds it, so
        /// with Left (0,0,0), Right (10,0,0) and offset 2 the results are (-2,0,0) and (12,0,0).
        /// Mid ignores the offset. A near-zero offset skips the multiply and returns the raw edge.
        /// </summary>
        public Vector3 GetPoint(ETrackPointType type, float offset = 0f) {
            switch (type) {
                case ETrackPointType.Left:
                    return Left - (Mathf.Approximately(offset, 0f) ? Vector3.zero : Direction * offset);
                case ETrackPointType.Mid:
                    return Vector3.Lerp(Left, Right, 0.5f);
                case ETrackPointType.Right:
                    return Right + (Mathf.Approximately(offset, 0f) ? Vector3.zero : Direction * offset);
            }

            return Vector3.zero;
        }
    }

    /// <summary>
    /// Distance below which two positions count as the same point in GetVectorIndex and
    /// NullifyDuplicates.
    /// </summary>
    public const float kVerticesComparisonThreshold = 0.05f;

    public enum ECustomType {
        None = 0,
        StartLineLeft = 1,
        StartLineRight = 2,
        Garage = 3
    }

    public enum ETrackPointType {
        Left,
        Mid,
        Right
    }

    public enum ETrackRunoffType {
        Kerb,
        Grass,
        Gravel,
        Tarmac
    }

    /// <summary>
    /// Marker colours painted on the track mesh. Apart from kColorLeft, which Process requires to
    /// match exactly, they are matched through CompareColours with a tolerance of 16 per channel.
    /// That tolerance keeps the full, half and quarter intensity variants of each side apart.
    /// </summary>
    public static UnityEngine.Color32 kColorLeft = new Color(0, 0, 1);
    public static UnityEngine.Color32 kColorLeftStart = new Color(0, 0, 0.5f);
    public static UnityEngine.Color32 kColorLeftGarage = new Color(0, 0, 0.25f);
    public static UnityEngine.Color32 kColorRight = new Color(1, 0, 0);
    public static UnityEngine.Color32 kColorRightStart = new Color(0.5f, 0, 0);
    public static UnityEngine.Color32 kColorRightGarage = new Color(0.25f, 0, 0);

    /// <summary>
    /// Colours that mark the four kinds of run-off vertex on the run-off mesh.
    /// </summary>
    public static UnityEngine.Color32 kColorKerb = new Color(1, 0.5f, 0);
    public static UnityEngine.Color32 kColorGrass = new Color(0, 1, 0);
    public static UnityEngine.Color32 kColorGravel = new Color(1, 1, 0);
    public static UnityEngine.Color32 kColorTarmac = new Color(0.5f, 0.5f, 0.5f);

    private static Vector3 kRunoffGizmosOffset = Vector3.up * 0.3f;

    /// <summary>
    /// Static copies of AngleThreshold and DistanceThreshold that the static SortByAngle reads.
    /// Process overwrites them on every run, so until then they hold these defaults.
    /// </summary>
    private static float kAngleThreshold = 0.2f;
    private static float kDistanceThreshold = 50;
    public MeshFilter TrackMeshFilter;
    public MeshFilter RunOffMeshFilter;

    /// <summary>
    /// Ordered track points produced by Process. Index order is driving order, starting at the
    /// start line.
    /// </summary>
    [HideInInspector] public List<TrackPoint> MeshTrackPoints = new List<TrackPoint>();

    /// <summary>
    /// True as soon as any point has its left side marked Garage.
    /// </summary>
    public bool IsGarageOnTheLeft {
        get {
            foreach (TrackPoint trackPoint in MeshTrackPoints) {
                if (trackPoint.TypeLeft == ECustomType.Garage) {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Read by GetClosest: the angle-based choice is only applied when the nearest candidate is
    /// farther away than this.
    /// </summary>
    [Tooltip(
        "Vertices closer together than this value will also be considered consecutive.\n Increase if the track has very tight corners.")]
    public float MinDistanceToUseAngle;

    /// <summary>
    /// Outward offset applied to the left edge when exporting AI points; RightOffset does the same
    /// on the right.
    /// </summary>
    [Tooltip("Adjust the Left spline offset")]
    public float LeftOffset;

    [Tooltip("Adjust the Right spline offset")]
    public float RightOffset;

    /// <summary>
    /// When set, Process reverses the right-hand path while keeping its first point in place.
    /// </summary>
    [Tooltip("Potential fix if vertices of both side of the track are advancing in opposite directions")]
    public bool FixSidesDirections;

    /// <summary>
    /// When set, Process reverses the finished point list in the same way, so the start point stays
    /// first.
    /// </summary>
    [HideInInspector] public bool IsTrackFlipped;

    [Header("Importer Tweaks")]
    [Tooltip("Tweak when getting undesired results (lanes aren't constructed correctly)")]
    public int NumClosestPointsToCheck = 1;

    [Tooltip("Tweak when getting undesired results (lanes aren't constructed correctly)")] [Range(0.0f, 2 * Mathf.PI)]
    public float AngleThreshold = 0.2f;

    [Tooltip("Lower if the track has very tight corners and it looks wrong when importing")] [Range(0.0f, 100f)]
    public float DistanceThreshold = 10;

    [Tooltip("-----------")]
    public float DuplicateVerticesThreshold = 0.01f;

    [Header("Runoffs")]
    [Tooltip("Vertices closer than this threshold will feed into the \"tight corners correction\" algorithm")]
    public float TightCornerThreshold = 2;

    [Tooltip("How far along the track to travel when searching for the next runoff in tight corners")]
    public float RunoffTightCornerMaxDistance = 100;

    /// <summary>
    /// Builds one AI point per stored track point, in the same order. The edges are pushed outward
    /// by LeftOffset and RightOffset and then moved to world space by the track transform. Grass
    /// maps to RunOffWidth and tarmac to AsphaltWidth.
    /// </summary>
    public List<AITrackPoint> ConvertToAITrackPoints() {
        List<AITrackPoint> listResult = new List<AITrackPoint>(MeshTrackPoints.Count);
        // Twelve slots consumed front to back. The first garage point becomes PitPlayer1, the next
        // PitPlayer2, and so on up to Grid2. Garage points beyond the twelfth stay Normal.
        List<AITrackPoint.EType> garageTypeCodes = new List<AITrackPoint.EType> {
            AITrackPoint.EType.PitPlayer1,
            AITrackPoint.EType.PitPlayer2,
            AITrackPoint.EType.PitTeam1,
            AITrackPoint.EType.PitTeam2,
            AITrackPoint.EType.PitTeam3,
            AITrackPoint.EType.PitTeam4,
            AITrackPoint.EType.PitTeam5,
            AITrackPoint.EType.PitTeam6,
            AITrackPoint.EType.PitTeam7,
            AITrackPoint.EType.PitTeam8,
            AITrackPoint.EType.Grid1,
            AITrackPoint.EType.Grid2
        };

        foreach (TrackPoint trackPoint in MeshTrackPoints) {
            AITrackPoint point = new AITrackPoint {
                Type = AITrackPoint.EType.Normal,

                PositionLeft = TrackMeshFilter.transform.TransformPoint(trackPoint.GetPoint(ETrackPointType.Left, this.LeftOffset)).Convert(),
                PositionRight = TrackMeshFilter.transform.TransformPoint(trackPoint.GetPoint(ETrackPointType.Right, this.RightOffset)).Convert(),

                KerbWidthLeft = trackPoint.KerbLeft,
                KerbWidthRight = trackPoint.KerbRight,

                GravelWidthLeft = trackPoint.GravelLeft,
                GravelWidthRight = trackPoint.GravelRight,

                AsphaltWidthLeft = trackPoint.TarmacLeft,
                AsphaltWidthRight = trackPoint.TarmacRight,

                RunOffWidthLeft = trackPoint.GrassLeft,
                RunOffWidthRight = trackPoint.GrassRight
            };

            if (trackPoint.IsGarage && garageTypeCodes.Count > 0) {
                point.Type = garageTypeCodes[0];
                garageTypeCodes.RemoveAt(0);
            }

            listResult.Add(point);
        }


        return listResult;
    }

    /// <summary>
    /// Resets the extracted points and both direction flags so the next Process starts from
    /// scratch.
    /// </summary>
    public void Clear() {
        MeshTrackPoints.Clear();
        IsTrackFlipped = false;
        FixSidesDirections = false;
    }

    /// <summary>
    /// For each vertex, lists the triangles that use it. A triangle is identified by the offset of
    /// its first index in the triangle array (0, 3, 6, ...). Two vertices are neighbours when their
    /// lists share an entry. Indices beyond the vertex array are skipped.
    /// </summary>
    private List<List<int>> GetVerticesTriangles(Vector3[] vertices, int[] triangles) {
        List<List<int>> verticesTriangles = new List<List<int>>(vertices.Length);

        for (int i = 0; i < vertices.Length; i++) {
            verticesTriangles.Add(new List<int>());
        }

        for (int i = 0; i < triangles.Length; i += 3) {
            int t1 = triangles[i];
            int t2 = triangles[i + 1];
            int t3 = triangles[i + 2];

            if (t1 < verticesTriangles.Count) {
                verticesTriangles[t1].Add(i);
            }

            if (t2 < verticesTriangles.Count) {
                verticesTriangles[t2].Add(i);
            }

            if (t3 < verticesTriangles.Count) {
                verticesTriangles[t3].Add(i);
            }
        }

        return verticesTriangles;
    }


    /// <summary>
    /// Import entry point. It stops with a logged error when no start marker exists on either side,
    /// when either side has no vertices, or when the side counts differ. Equal counts are needed
    /// because the left and right paths are paired by index.
    /// </summary>
    public void Process() {
        Mesh trackMesh = TrackMeshFilter.sharedMesh;

        Vector3[] vertices = trackMesh.vertices;
        Color32[] colors = trackMesh.colors32;


        List<List<int>> vertTriangles = GetVerticesTriangles(vertices, trackMesh.triangles);
        // Merges vertices at identical positions. The survivors' triangle lists also gain their
        // duplicates' triangles, so the path walk can cross seams where the mesh split a vertex.
        List<int> uniqueVertexIndexes = GetUniques(vertices, ref vertTriangles);

        List<int> leftIndexes = new List<int>();
        List<int> rightIndexes = new List<int>();

        Dictionary<Vector3, ECustomType> pointTypes = new Dictionary<Vector3, ECustomType>();
        // Must happen before any use of SortByAngle, which reads these statics.
        kAngleThreshold = AngleThreshold;
        kDistanceThreshold = DistanceThreshold;

        if (vertices.Length != uniqueVertexIndexes.Count) {
            Debug.LogFormat("Removed duplicate vertices: {0} => {1}", vertices.Length, uniqueVertexIndexes.Count);
        }

        Debug.LogFormat("Splitting vertices by colour...");
        foreach (int index in uniqueVertexIndexes) {
            Color32 color = colors[index];
            Vector3 vertex = vertices[index];

            // The checks form a chain, so the first match wins and a vertex lands in at most one
            // side. Only the plain left colour is compared exactly, alpha included; the rest use
            // the per-channel tolerance.
            bool isLeftColor = color.Equals(kColorLeft);
            bool isLeftStart = !isLeftColor && CompareColours(color, kColorLeftStart);
            bool isLeftGarage = !isLeftColor && !isLeftStart && CompareColours(color, kColorLeftGarage);
            bool isRightColor = !isLeftColor && !isLeftStart && !isLeftGarage && CompareColours(color, kColorRight);
            bool isRightStart = !isLeftColor && !isLeftStart && !isLeftGarage && !isRightColor &&
                                CompareColours(color, kColorRightStart);
            bool isRightGarage = !isLeftColor && !isLeftStart && !isLeftGarage && !isRightColor && !isRightStart &&
                                 CompareColours(color, kColorRightGarage);

            if (isLeftStart || isLeftGarage || isLeftColor) {
                leftIndexes.Add(index);
            }
            else if (isRightStart || isRightGarage || isRightColor) {
                rightIndexes.Add(index);
            }

            // Every unique vertex gets an entry, including uncoloured ones marked None.
            // Dictionary.Add would throw on a repeated position, and the de-duplication above is
            // what keeps the keys distinct.
            if (isLeftStart) pointTypes.Add(vertex, ECustomType.StartLineLeft);
            else if (isRightStart) pointTypes.Add(vertex, ECustomType.StartLineRight);
            else if (isLeftGarage || isRightGarage) pointTypes.Add(vertex, ECustomType.Garage);
            else pointTypes.Add(vertex, ECustomType.None);
        }

        Debug.LogFormat("Found points: left: {0}, right: {1}", leftIndexes.Count, rightIndexes.Count);

        if (!pointTypes.ContainsValue(ECustomType.StartLineLeft)) {
            Debug.LogError("Could not find Left Start point, halting!");
            return;
        }

        if (!pointTypes.ContainsValue(ECustomType.StartLineRight)) {
            Debug.LogError("Could not find Right Start point, halting!");
            return;
        }

        if (leftIndexes.Count == 0) {
            Debug.LogError("Could not find any Left track points, halting!");
            return;
        }

        if (rightIndexes.Count == 0) {
            Debug.LogError("Could not find any Right track points, halting!");
            return;
        }

        if (leftIndexes.Count != rightIndexes.Count) {
            Debug.LogErrorFormat("Not the same number of Left and Right points! Left: {0}, Right: {1}", leftIndexes.Count,
                rightIndexes.Count);
            return;
        }

        // Each side is ordered by walking triangle adjacency from that side's start-line vertex.
        List<Vector3> left = GetPath(vertices, leftIndexes, vertTriangles, pointTypes, ECustomType.StartLineLeft);
        List<Vector3> right = GetPath(vertices, rightIndexes, vertTriangles, pointTypes, ECustomType.StartLineRight);

        if (this.FixSidesDirections) {
            // Reversal that keeps the first element: [a,b,c,d] becomes [a,d,c,b]. The right side
            // then runs the same way as the left while still starting at the start line.
            this.SortByIndex(ref right, 0, -1);
        }

        Debug.LogFormat("Aggregating everything and converting to Track Points (Left: {0}, Right: {1})...", left.Count,
            right.Count);
        // The left list drives the count. The custom types are looked up by exact position, which
        // works because the path vertices come straight from the same vertex array used as keys.
        List<TrackPoint> orderedPoints = left.Select((vertex, i) => new TrackPoint {
            Left = left[i],
            Right = right[i],
            TypeLeft = pointTypes[left[i]],
            TypeRight = pointTypes[right[i]]
        }).ToList();

        if (IsTrackFlipped) {
            this.SortByIndex(ref orderedPoints, 0, -1);
        }

        MeshTrackPoints = orderedPoints;
        Debug.LogFormat("Extracted {0} track points, calculating run-offs...", MeshTrackPoints.Count);

        // Needs MeshTrackPoints to be set already, since run-off widths are stored onto those
        // points.
        ProcessRunoffs();
        Debug.LogFormat("Track import completed!");
    }

    /// <summary>
    /// Each run-off vertex is classified by colour, then its distance to the nearest track edge
    /// point is stored on that point and side. The order matters: the tight-corner repair runs
    /// first and looks only at grass widths, and only then is each side's grass set to the largest
    /// of its four widths.
    /// </summary>
    private void ProcessRunoffs() {
        if (RunOffMeshFilter == null)
            return;

        Mesh mesh = RunOffMeshFilter.sharedMesh;
        Vector3[] vertices = mesh.vertices;
        Color32[] colors = mesh.colors32;

        List<int> kerbVertices = new List<int>();
        List<int> grassVertices = new List<int>();
        List<int> gravelVertices = new List<int>();
        List<int> tarmacVertices = new List<int>();

        for (int i = 0; i < colors.Length; i++) {
            Color32 color = colors[i];
            // The first matching colour wins, so a vertex is counted under at most one run-off
            // type.
            if (CompareColours(color, kColorKerb)) kerbVertices.Add(i);
            else if (CompareColours(color, kColorGrass)) grassVertices.Add(i);
            else if (CompareColours(color, kColorGravel)) gravelVertices.Add(i);
            else if (CompareColours(color, kColorTarmac)) tarmacVertices.Add(i);
        }

        Debug.LogFormat("Found run-off vertices. Kerb: {0}, Grass: {1}, Gravel: {2}, Tarmac: {3}", kerbVertices.Count,
            grassVertices.Count, gravelVertices.Count, tarmacVertices.Count);
        // An Epsilon threshold only merges vertices sitting at exactly the same position.
        kerbVertices = GetUniques(vertices, kerbVertices, Mathf.Epsilon);
        grassVertices = GetUniques(vertices, grassVertices, Mathf.Epsilon);
        gravelVertices = GetUniques(vertices, gravelVertices, Mathf.Epsilon);
        tarmacVertices = GetUniques(vertices, tarmacVertices, Mathf.Epsilon);
        Debug.LogFormat("Unique run-off vertices. Kerb: {0}, Grass: {1}, Gravel: {2}, Tarmac: {3}", kerbVertices.Count,
            grassVertices.Count, gravelVertices.Count, tarmacVertices.Count);

        SetRunoff(vertices, MeshTrackPoints, kerbVertices, ETrackRunoffType.Kerb);
        SetRunoff(vertices, MeshTrackPoints, grassVertices, ETrackRunoffType.Grass);
        SetRunoff(vertices, MeshTrackPoints, gravelVertices, ETrackRunoffType.Gravel);
        SetRunoff(vertices, MeshTrackPoints, tarmacVertices, ETrackRunoffType.Tarmac);

        FixTightCornersRunoff(MeshTrackPoints);

        // After this loop, grass holds the outermost extent of any run-off on that side. Kerb,
        // tarmac and gravel keep their own values.
        foreach (TrackPoint point in MeshTrackPoints) {
            float maxLeft = Mathf.Max(point.KerbLeft, point.TarmacLeft, point.GravelLeft, point.GrassLeft);
            float maxRight = Mathf.Max(point.KerbRight, point.TarmacRight, point.GravelRight, point.GrassRight);
            point.GrassLeft = maxLeft;
            point.GrassRight = maxRight;
        }
    }

    /// <summary>
    /// Works in place over interior points only, because each step reads both neighbours. Because
    /// of that, a value filled at index i is already visible when later indices search along the
    /// track. The orphan pass runs after the tight-corner pass.
    /// </summary>
    private void FixTightCornersRunoff(List<TrackPoint> points) {
        for (int i = 1; i < points.Count - 1; i++) {
            FixTightCornersRunoffForPoint(points, i, true);
            FixTightCornersRunoffForPoint(points, i, false);
        }

        for (int i = 1; i < points.Count - 1; i++) {
            FixOrphanMissingRunoff(points, i, true);
            FixOrphanMissingRunoff(points, i, false);
        }
    }

    /// <summary>
    /// Fills a single zero grass gap between two non-zero neighbours with their average. For
    /// example, neighbours 4 and 6 give 5.
    /// </summary>
    private void FixOrphanMissingRunoff(List<TrackPoint> points, int index, bool isLeft) {
        if (index <= 0 || index >= points.Count - 1)
            return;

        float current = points[index].GetRunoff(ETrackRunoffType.Grass, isLeft);
        float prev = points[index - 1].GetRunoff(ETrackRunoffType.Grass, isLeft);
        float next = points[index + 1].GetRunoff(ETrackRunoffType.Grass, isLeft);

        if (Mathf.Approximately(current, 0) && !Mathf.Approximately(prev, 0) && !Mathf.Approximately(next, 0)) {
            points[index].SetRunoff(ETrackRunoffType.Grass, isLeft, (prev + next) * 0.5f);
        }
    }

    /// <summary>
    /// Only a point with zero grass that sits within TightCornerThreshold of a neighbour is filled.
    /// It gets the average of the nearest non-zero grass found each way, provided both exist and
    /// the average is at least 1. For example, 3 and 1 give 2, but 1.2 and 0.6 give 0.9 and the
    /// point is left empty.
    /// </summary>
    private void FixTightCornersRunoffForPoint(List<TrackPoint> points, int index, bool isLeft) {
        TrackPoint trackPoint = points[index];

        ETrackPointType type = isLeft ? ETrackPointType.Left : ETrackPointType.Right;
        // Distances are compared in world space, so the track object's scale affects the
        // threshold.
        Vector3 vertex = TrackMeshFilter.transform.TransformPoint(trackPoint.GetPoint(type));
        float runoff = trackPoint.GetRunoff(ETrackRunoffType.Grass, isLeft);

        // If this point DOESN'T contain a runoff, but one/both of its neighbour points DO, then add an interpolated run-off
        if (Mathf.Approximately(runoff, 0)) {
            Vector3 prevVertex = TrackMeshFilter.transform.TransformPoint(points[index - 1].GetPoint(type));
            Vector3 nextVertex = TrackMeshFilter.transform.TransformPoint(points[index + 1].GetPoint(type));

            // However the distance between the vertices is close enough to be closely nested (e.g. tight corner)
            if (Vector3.Distance(vertex, prevVertex) <= TightCornerThreshold ||
                Vector3.Distance(vertex, nextVertex) <= TightCornerThreshold) {
                float closestRunoffPrev = GetClosestRunoff(points, index, -1, isLeft, ETrackRunoffType.Grass);
                float closestRunoffNext = GetClosestRunoff(points, index, 1, isLeft, ETrackRunoffType.Grass);

                float total = (closestRunoffPrev + closestRunoffNext) * 0.5f;

                if (closestRunoffPrev > 0 && closestRunoffNext > 0 && total >= 1f)
                    trackPoint.SetRunoff(ETrackRunoffType.Grass, isLeft, total);
            }
        }
    }

    /// <summary>
    /// Steps from the neighbour in the given direction and returns the first non-zero width. It
    /// subtracts each segment length from the budget after moving. With a budget of 100 and
    /// segments of 40, 40 and 30, the first three points are examined, the budget then drops to
    /// -10, and the fourth is never read. Returns 0 when nothing is found or the list end is
    /// reached.
    /// </summary>
    private float GetClosestRunoff(List<TrackPoint> points, int index, int direction, bool isLeft,
        ETrackRunoffType type) {
        float walkingDistance = RunoffTightCornerMaxDistance;

        index += direction;

        while (index >= 0
               && index < points.Count
               && walkingDistance > 0) {
            float runoff = points[index].GetRunoff(type, isLeft);

            if (!Mathf.Approximately(runoff, 0))
                return runoff;

            Vector3 vertex =
                TrackMeshFilter.transform.TransformPoint(
                    points[index].GetPoint(isLeft ? ETrackPointType.Left : ETrackPointType.Right));

            index += direction;

            if (index >= 0 && index < points.Count) {
                Vector3 nextVertex =
                    TrackMeshFilter.transform.TransformPoint(
                        points[index].GetPoint(isLeft ? ETrackPointType.Left : ETrackPointType.Right));

                walkingDistance -= Vector3.Distance(nextVertex, vertex);
            }
        }

        return 0;
    }

    /// <summary>
    /// Later vertices overwrite earlier ones for the same point and side, so the final width comes
    /// from whichever vertex was processed last. The result is written into MeshTrackPoints by the
    /// candidate index, which matches because the candidates are a copy of that same list.
    /// </summary>
    private void SetRunoff(Vector3[] runoffVertices, List<TrackPoint> points, List<int> runoffIndexes,
        ETrackRunoffType runoffType) {
        List<TrackPoint> candidates = new List<TrackPoint>(points);
        foreach (int runoffIndex in runoffIndexes) {
            Vector3 vertex = runoffVertices[runoffIndex];

            bool isLeft;
            float distance = float.MaxValue;
            int closestPoint = GetClosestPointToRunoff(candidates, vertex, runoffType, out isLeft, out distance);
            if (closestPoint != -1)
                MeshTrackPoints[closestPoint].SetRunoff(runoffType, isLeft, distance);
        }
    }

    /// <summary>
    /// Linear search over both edges of every point. It compares the run-off vertex, moved to world
    /// space by the run-off transform, against edge points moved by the track transform. Strict
    /// comparisons mean the earlier point wins ties, and within one point the left side wins. Null
    /// entries are skipped. Returns -1 only when no entry is usable.
    /// </summary>
    private int GetClosestPointToRunoff(List<TrackPoint> trackPoints, Vector3 runoffVertex,
        ETrackRunoffType runoffType, out bool isLeft, out float distance) {
        Vector3 val = RunOffMeshFilter.transform.TransformPoint(runoffVertex);
        int result = -1;
        distance = float.MaxValue;
        isLeft = false;

        for (int j = 0; j < trackPoints.Count; j++) {
            TrackPoint trackPoint = trackPoints[j];

            if (trackPoint == null)
                continue;

            Vector3 leftTrackPointVertex = TrackMeshFilter.transform.TransformPoint(trackPoint.GetPoint(ETrackPointType.Left));
            float distLeft = Vector3.Distance(val, leftTrackPointVertex);

            Vector3 rightTrackPointVertex = TrackMeshFilter.transform.TransformPoint(trackPoint.GetPoint(ETrackPointType.Right));
            float distRight = Vector3.Distance(val, rightTrackPointVertex);

            if (distLeft < distance) {
                result = j;
                distance = distLeft;
                isLeft = true;
            }

            if (distRight < distance) {
                result = j;
                distance = distRight;
                isLeft = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Greedy chain walk. Each pass scans all candidates and appends any unchosen vertex that
    /// shares a triangle with the current last vertex. Because the last vertex is re-read for every
    /// candidate, a single pass can extend the chain several steps. Passes are capped at n squared,
    /// so a broken chain ends early with a shorter path.
    /// </summary>
    private List<Vector3> GetPath(Vector3[] vertices, List<int> indexes, List<List<int>> vertTriangles,
        Dictionary<Vector3, ECustomType> pointTypes, ECustomType type) {
        List<Vector3> allCandidates = indexes.ConvertAll(index => vertices[index]);

        // Find the starting point
        Vector3 presetStartPoint = pointTypes.FirstOrDefault(keyValue => keyValue.Value == type).Key;

        // Falls back to the first candidate when no vertex lies within 0.05 of the start position.
        int vectorIndex = GetVectorIndex(allCandidates, presetStartPoint);

        List<int> chosenOnes = new List<int>();
        chosenOnes.Add(indexes[vectorIndex]);

        int fail = indexes.Count * indexes.Count;
        while (chosenOnes.Count < indexes.Count && fail-- > 0) {
            for (int i = 0; i < indexes.Count; i++) {
                int index = indexes[i];
                int lastChosen = chosenOnes[chosenOnes.Count - 1];

                if (index == lastChosen || chosenOnes.Contains(index))
                    continue;

                List<int> triangles = vertTriangles[index];
                List<int> chosenOnesTriangles = vertTriangles[lastChosen];

                for (int j = 0; j < triangles.Count; j++) {
                    if (chosenOnesTriangles.Contains(triangles[j])) {
                        chosenOnes.Add(index);
                        break;
                    }
                }
            }
        }

        Debug.LogFormat("Path ({0}) from triangles complete: {1} => {2}", type, indexes.Count, chosenOnes.Count);

        return chosenOnes.ConvertAll(index => vertices[index]);
    }

    /// <summary>
    /// Returns the first index within kVerticesComparisonThreshold of the vector, or 0 when none
    /// is.
    /// </summary>
    private int GetVectorIndex(List<Vector3> vertices, Vector3 vector) {
        for (int i = 0; i < vertices.Count; i++) {
            if (Vector3.Distance(vertices[i], vector) < kVerticesComparisonThreshold)
                return i;
        }

        return 0; // Return first element and hope for the best
    }

    /// <summary>
    /// Copies elements starting at start and stepping by direction, wrapping at both ends, until
    /// the count matches. Direction 1 with start 0 keeps the order, and -1 reverses everything
    /// after the first element.
    /// </summary>
    private void SortByIndex<T>(ref List<T> points, int start, int direction = 1) {
        List<T> result = new List<T>(points.Count);

        int index = start;
        while (result.Count < points.Count) {
            result.Add(points[index]);

            index += direction;

            if (index > points.Count - 1) {
                index = 0;
            }
            else if (index < 0) {
                index = points.Count - 1;
            }
        }

        points = result;
    }

    /// <summary>
    /// Greedy nearest-neighbour ordering from startIndex. The heading of each step is fed back so
    /// GetClosest can prefer continuing in the same direction. The caller's list is emptied as
    /// points are consumed.
    /// </summary>
    private List<Vector3> SortAsPath(List<Vector3> points, int startIndex) {
        if (points == null || points.Count == 0)
            return points;

        List<Vector3> path = new List<Vector3>(points.Count);

        float angle = 0;

        Vector3 start = points[startIndex];

        path.Add(start);
        points.RemoveAt(startIndex);

        while (points.Count > 0) {
            start = GetClosest(points, start, angle);

            path.Add(start);
            points.Remove(start);

            angle = rad_angle(start, path[path.Count - 2]);
        }

        return path;
    }

    /// <summary>
    /// Sorts the caller's list in place by distance to refPoint. It keeps up to
    /// NumClosestPointsToCheck of the nearest points, and re-ranks them by heading only when even
    /// the nearest is farther than MinDistanceToUseAngle.
    /// </summary>
    private Vector3 GetClosest(List<Vector3> points, Vector3 refPoint, float angle) {
        List<Vector3> checks = new List<Vector3>(NumClosestPointsToCheck);
        points.Sort((a, b) => SortByDistanceToPoint(a, b, refPoint));

        if (NumClosestPointsToCheck == 0)
            return points[0];

        for (int i = 0; i < Mathf.Min(NumClosestPointsToCheck, points.Count); i++) {
            checks.Add(points[i]);
        }

        Vector3 result = checks[0];

        if (Vector3.Distance(refPoint, result) > MinDistanceToUseAngle) {
            checks.Sort((a, b) => SortByAngle(a, b, refPoint, angle));
            result = checks[0];
        }

        return result;
    }

    private static int SortByDistanceToPoint(Vector3 a, Vector3 b, Vector3 reference) {
        return Vector3.Distance(a, reference).CompareTo(Vector3.Distance(b, reference));
    }

    /// <summary>
    /// Comparer for candidates around a reference point. Candidates at or beyond kDistanceThreshold
    /// sort last, and two such candidates count as equal. Among the others, heading wins only when
    /// the two angle differences are more than 0.1 rad apart but no more than kAngleThreshold
    /// apart; otherwise the nearer one wins. For example, differences of 0.05 and 0.3 (gap 0.25)
    /// fall back to distance at a threshold of 0.2, but prefer the first candidate at 0.3.
    /// </summary>
    private static int SortByAngle(Vector3 a, Vector3 b, Vector3 reference, float referenceAngle) {
        float angleA = rad_angle(a, reference);
        float angleB = rad_angle(b, reference);

        float angleDiffA = Mathf.Abs(angleA - referenceAngle);
        float angleDiffB = Mathf.Abs(angleB - referenceAngle);

        float yDirA = a.y <= 0 ? -1 : 1;
        float yDirB = b.y <= 0 ? -1 : 1;
        float yDirRef = reference.y <= 0 ? -1 : 1;

        // Cubing the height while keeping its sign stretches vertical gaps above 1 and shrinks
        // those below: y 2 becomes 8 and y 0.5 becomes 0.125. Stacked levels therefore look far
        // apart, while small bumps barely count. The change touches only these local copies.
        a.y = Mathf.Abs(a.y * a.y * a.y) * yDirA;
        b.y = Mathf.Abs(b.y * b.y * b.y) * yDirB;
        reference.y = Mathf.Abs(reference.y * reference.y * reference.y) * yDirRef;
        float distanceA = Vector3.Distance(a, reference);
        float distanceB = Vector3.Distance(b, reference);

        if (distanceA >= kDistanceThreshold && distanceB >= kDistanceThreshold)
            return 0;

        if (distanceA >= kDistanceThreshold)
            return 1;
        if (distanceB >= kDistanceThreshold)
            return -1;

        float angleDiff = Mathf.Abs(angleDiffA - angleDiffB);
        if (angleDiff > 0.1f && angleDiff <= kAngleThreshold)
            return angleDiffA.CompareTo(angleDiffB);

        return distanceA.CompareTo(distanceB);
    }

    /// <summary>
    /// Heading in the horizontal XZ plane from b to a, in radians within -π to π. Height is
    /// ignored.
    /// </summary>
    private static float rad_angle(Vector3 a, Vector3 b) {
        return (float) Math.Atan2(a.z - b.z, a.x - b.x);
    }

    /// <summary>
    /// Quadratic de-duplication that keeps the first index at each position. The ref list is never
    /// reassigned. Merging still shows through because the kept lists are the same List objects
    /// stored in verticesTriangles, so AddRange grows the survivor's entry in the caller's list.
    /// </summary>
    public static List<int> GetUniques(IList<Vector3> vertices, ref List<List<int>> verticesTriangles) {
        List<int> leftUniqueIndexes = new List<int>();
        List<List<int>> leftVerticesTriangles = new List<List<int>>();
        Dictionary<int, int> indexesRef = new Dictionary<int, int>();

        for (int i = 0; i < vertices.Count; i++) {
            bool found = false;
            foreach (int index in leftUniqueIndexes) {
                if (Vector3.Distance(vertices[i], vertices[index]) < UnityEngine.Mathf.Epsilon) {
                    leftVerticesTriangles[indexesRef[index]].AddRange(verticesTriangles[i]);
                    found = true;
                    break;
                }
            }

            if (!found) {
                leftVerticesTriangles.Add(verticesTriangles[i]);
                leftUniqueIndexes.Add(i);
                indexesRef.Add(i, leftVerticesTriangles.Count - 1);
            }
        }

        return leftUniqueIndexes;
    }

    /// <summary>
    /// Keeps the first index of each cluster, in input order. A point is dropped only when it lies
    /// within the threshold of an already-kept point, not of another dropped one.
    /// </summary>
    public static List<int> GetUniques(IList<Vector3> vertices, IList<int> indexes, float distanceThreshold) {
        List<int> leftUniqueIndexes = new List<int>();

        foreach (int index in indexes) {
            bool found = false;
            foreach (int uniqueIndex in leftUniqueIndexes) {
                if (Vector3.Distance(vertices[index], vertices[uniqueIndex]) < distanceThreshold) {
                    found = true;
                    break;
                }
            }

            if (!found) {
                leftUniqueIndexes.Add(index);
            }
        }

        return leftUniqueIndexes;
    }

    /// <summary>
    /// Returns a list of the same length where a vertex becomes null if any later vertex lies
    /// within 0.05. The last copy of each cluster is the one that survives.
    /// </summary>
    private static List<Vector3?> NullifyDuplicates(IList<Vector3> vertices) {
        int length = vertices.Count;
        Vector3? nullValue = null;
        List<Vector3?> vertex3s = new List<Vector3?>(length);

        for (int i = 0; i < length; i++) {
            bool found = false;
            Vector3 vertex = vertices[i];

            for (int j = i + 1; j < length; j++) {
                if (Vector3.Distance(vertex, vertices[j]) < kVerticesComparisonThreshold) {
                    found = true;
                    break;
                }
            }

            vertex3s.Add(found ? nullValue : vertex);
        }

        return vertex3s;
    }

    /// <summary>
    /// Snaps each channel to the nearest tenth, for example 0.47 to 0.5, and forces alpha to 1
    /// before converting back to Color32.
    /// </summary>
    public static UnityEngine.Color32 RoundColor(UnityEngine.Color32 color32) {
        Color color = color32;
        color.r = Mathf.Round(color.r * 10f) / 10f;
        color.g = Mathf.Round(color.g * 10f) / 10f;
        color.b = Mathf.Round(color.b * 10f) / 10f;
        color.a = 1;
        return color;
    }

    /// <summary>
    /// Per-channel tolerance of 16 on the 0 to 255 byte scale. Alpha is ignored. Byte differences
    /// are promoted to int, so they can go negative and Abs handles either order.
    /// </summary>
    public static bool CompareColours(Color32 a, Color32 b) {
        return Mathf.Abs(a.r - b.r) <= 16 && Mathf.Abs(a.g - b.g) <= 16 && Mathf.Abs(a.b - b.b) <= 16;
    }
}
