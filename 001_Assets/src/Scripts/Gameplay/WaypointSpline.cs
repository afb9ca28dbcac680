using System;

using UnityEngine;

/// <summary>
/// Parent object containing waypoints that are connected via cubic splines
/// </summary>
public class WaypointSpline : MonoBehaviour
{
	/// <summary>
	/// Helper class for representing regions along a waypoint spline
	/// </summary>
	[Serializable]
	public class SplineRegion
	{
		public float m_start = 0;			// Progress from 0-1 along this spline
		public float m_end = 1;			// Progress from 0-1 along this spline
		public Color m_color = Color.white;	// Color of the region
		public string m_description = string.Empty; // Description of this region
	}

	/// <summary>
	/// Helper class for mapping a spline's progress between 0-1
	/// </summary>
	[Serializable]
	public class SplineMapping
	{
		/// <summary>
		/// Mapping is d' = (d - m_offset) * m_scale; with offset 10 and scale 0.5, 30 maps to 10.
		/// </summary>
		public float m_offset = 0;
		public float m_scale = 1;
	}

	// Constants
	public const float k_maxRadius = 9999.9f;

	// Properties
	public float Dist { get { return m_spline != null ? m_spline.Dist : 0; } }
	public int RegionCount { get { return m_splineRegions != null ? m_splineRegions.Length : 0; } }
	public bool IsSetup { get { return m_isSetup; } }
	public MeshFilter MeshFilter { get { return m_meshFilter; } set { m_meshFilter = value; } }

	// Fields
	[SerializeField]
	private MeshFilter m_meshFilter = null;    // An optional MeshFilter from which we parse vertices as the spline's points instead of the children
	[SerializeField]
	private bool m_isLooping = false;        // Loop back around to the beginning node?
	[SerializeField]
	private SplineRegion[] m_splineRegions = null;    // Set up custom points along the spline where we identify specific distances
	[SerializeField]
	private bool m_debug = false;        // Display debug
	[SerializeField]
	private Color m_color = Color.green; // Helper color for the waypoints
	[SerializeField]
	private bool m_useMapping = true;       // Whether mapping should be applied to the spline points
	[SerializeField]
	private SplineMapping m_splineMapping = new SplineMapping(); // Used to help map the progress along the spline to different values

	private Transform[] m_waypoints;         // The root nodes pointing to our waypoints
	[SerializeField]
	private CubicSpline m_spline;           // The spline by which we derive points given a valid progress along the spline
	private bool m_isSetup; // Has the spline been setup?

	/// <summary>
	/// When the game starts, we set up the spline
	/// </summary>
	void Start()
	{
		// Setup may already have run through GetSplinePoint or the context menu.
		if (m_isSetup == false)
		{
			Setup();
		}
	}

	[ContextMenu("Setup Spline")]
	public void Setup()
	{
		// A mesh filter takes precedence over the child waypoints.
		if (m_meshFilter != null)
		{
			SetupFromMesh(m_meshFilter);
			return;
		}
		// Reset vars
		m_isSetup = true;
		int childCount = transform.childCount;
		if (childCount <= 1)
		{
			m_waypoints = null;
			m_spline = null;
			return;
		}

		// Duplicate waypoint detection. Look for transitions where the next child node is on top of the previous child node
		System.Collections.Generic.List<int> removeIndices = new System.Collections.Generic.List<int>();
		// Only consecutive duplicates are dropped; coincident points that are not neighbours stay.
		// Index 0 is never removed.
		for (int i = 1; i < childCount; ++i)
		{
			Vector3 delta = transform.GetChild(i).position - transform.GetChild(i - 1).position;
			if (delta.sqrMagnitude <= Mathf.Epsilon)
			{
				removeIndices.Add(i);
			}
		}

		// Find the points that aren't duplicates
		int uniqueCount = childCount - removeIndices.Count;
		// removeIndices is ascending, so one walker follows it. Example: children A,A,B,C remove
		// index 1, and 0,2,3 land in slots 0,1,2.
		int removeWalker = 0;
		if (uniqueCount > 0)
		{
			m_waypoints = new Transform[uniqueCount];
			Vector3[] waypointPositions = new Vector3[uniqueCount];

			for (int i = 0; i < childCount; ++i)
			{
				bool keep = true;
				if (removeIndices.Count > 0 && removeWalker < removeIndices.Count &&
					i == removeIndices[removeWalker])
				{
					keep = false;
					removeWalker++;    // Found one to remove. Shift over
				}

				if (keep)
				{
					m_waypoints[i - removeWalker] = transform.GetChild(i);
					waypointPositions[i - removeWalker] = m_waypoints[i - removeWalker].position;
				}
			}

			// Create the spline
			if (uniqueCount > 1)
			{
				m_spline = new CubicSpline(waypointPositions, m_isLooping);
			}
			else
			{
				// Can't setup the spline
				m_spline = null;
			}
		}
		else
		{
			// No children?
			m_waypoints = null;
			return;
		}
	}

	private void SetupFromMesh(MeshFilter meshFilter)
	{
		m_isSetup = true;
		m_waypoints = null;
		m_spline = null;

		Mesh mesh = meshFilter.sharedMesh;
		if (mesh == null)
		{
			Debug.LogWarning("Mesh doesn't exist on race line?", gameObject);
			return;
		}

		int vertexCount = mesh.vertexCount;
		Vector3[] vertices = mesh.vertices;
		// An identity index list lets GetUniques see every vertex in mesh order.
		int[] indices = new int[vertices.Length];
		for (int i = 0; i < vertexCount; ++i)
		{
			indices[i] = i;
		}

		// Get the unique waypoints from the list
		System.Collections.Generic.List<int> waypoints = MeshTrack.GetUniques(vertices, indices, 0.1f);

		Vector3[] waypointPositions = new Vector3[waypoints.Count];

		if (waypointPositions.Length <= 1)
		{
			Debug.LogWarningFormat("No points found in racing line! ({0} => {1})", vertexCount, waypointPositions.Length);
			return;
		}

		for (int vertIndex = 0; vertIndex < waypoints.Count; ++vertIndex)
		{
			Vector3 localV = vertices[waypoints[vertIndex]];
			// Vertices are local to the mesh filter's transform, not this object's.
			waypointPositions[vertIndex] = meshFilter.transform.TransformPoint(localV); // World space spline
		}

		// Create the spline
		m_spline = new CubicSpline(waypointPositions, m_isLooping);
	}

	/// <summary>
	/// Given an element distance and parent transform, derive its actual position along the spline
	/// </summary>
	/// <param name="d">Distance to travel</param>
	/// <returns>The position at the distance along this spline</returns>
	public Vector3 GetSplinePoint(float d, bool ignoreMapping = false)
	{
		if (!ignoreMapping)
			d = ApplyMapping(d);

		// Auto-setup the spline
		if (!m_isSetup)
		{
			Setup();
		}

		return m_spline.GetSplinePoint(d);
	}

	/// <summary>
	/// Is the specified distance within the specified region?
	/// </summary>
	/// <param name="index">The index of the region</param>
	/// <param name="d">The length into the spline</param>
	/// <param name="subRegionStart">The local start distance (0-1)</param>
	/// <param name="subRegionEnd">The local end distance (0-1)</param>
	/// <returns>Whether the specified distance is in the region</returns>
	public bool IsInRegion(int index, float d, float subRegionStart = 0, float subRegionEnd = 1)
	{
		// Derive this point in the spline using its distance around the spline
		d = ApplyMapping(d);
		// Wraps d into [0, Dist], which needs Dist > 0. Example: Dist 100, d -30 becomes 70.
		while (d < 0)
		{
			d += m_spline.Dist;
		}
		while (d > m_spline.Dist)
		{
			d -= m_spline.Dist;
		}

		if (m_splineRegions != null && m_splineRegions.Length > index)
		{
			float start = m_splineRegions[index].m_start;
			float end = m_splineRegions[index].m_end;

			// Example of a region that crosses the boundary: start 0.9, end 0.1, Dist 100. d 5
			// becomes 105 and end becomes 1.1, giving the range 90..110.
			if (end < start)
			{
				// Across the spline start/end boundary
				if (d < end * m_spline.Dist)
				{
					d += m_spline.Dist;
				}

				end += 1.0f;
			}

			// Sub-region fractions are relative to the region; start 0.2, end 0.6 with sub 0.5..1
			// tests 0.4..0.6 of Dist.
			return d >= (start + (end - start) * subRegionStart) * m_spline.Dist &&
				   d <= (start + (end - start) * subRegionEnd) * m_spline.Dist;
		}

		return false;
	}

	/// <summary>
	/// Get the region at the specified index
	/// </summary>
	/// <param name="i">The region index</param>
	/// <returns>The region at the specified index or null if it doesn't exist</returns>
	public SplineRegion GetRegion(int i)
	{
		if (m_splineRegions == null || i > m_splineRegions.Length - 1)
		{
			return null;
		}
		return m_splineRegions[i];
	}

	/// <summary>
	/// Interpolate N points along the spline
	/// </summary>
	public Vector3[] Interpolate(int N, float start = 0, float end = 1)
	{
		return m_spline.Interpolate(N, start, end);
	}

	// Map a length along the spline using the spline mapping properties
	private float ApplyMapping(float d)
	{
		if (m_useMapping)
		{
			d -= m_splineMapping.m_offset;
			d *= m_splineMapping.m_scale;
		}
		return d;
	}

	/// <summary>
	/// Inverse maps a value onto the spline
	/// </summary>
	/// <param name="d">The un-mapped length along the spline</param>
	/// <returns>The mapped progress along the spline</returns>
	private float ApplyInverseMapping(float d)
	{
		if (m_useMapping)
		{
			if (m_splineMapping.m_scale >= 0.0f)
			{
				d /= m_splineMapping.m_scale;
			}

			d += m_splineMapping.m_offset;
		}

		return d;
	}
}
