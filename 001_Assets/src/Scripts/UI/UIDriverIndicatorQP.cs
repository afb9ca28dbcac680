using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class UIDriverIndicator : MonoBehaviour 
{
    // Tweakables
    private const float kHorizontalThreshold = 0.72f;
    private const float kVerticalThreshold = 0.85f;

	// To prevent the selection glow overlapping the label below it
	private const float kIndicatorHeight = 5f;

    [SerializeField] private PlayerProfile m_player;
    [SerializeField] private PlayerProfile m_rival;

    [SerializeField] private RectTransform m_driverInfo;
	[SerializeField] private ZalnoviaText m_driverNameLabel;
	[SerializeField] private ZalnoviaText m_positionLabel;
	[SerializeField] private UITyreIcon m_tyreIcon;
    [SerializeField] private GameObject m_selectedHighlight;

	[SerializeField] private bool m_isQualifing;

	[Header("Sectors")]
	[SerializeField] private ZalnoviaImage[] m_sectors;
	[SerializeField] private Color m_sectorActive;
	[SerializeField] private Color m_sectorInactive;

	[Header("Out of Screen Indicator")]
	[SerializeField] private RectTransform m_driverOutIndicator;
	[SerializeField] private RectTransform m_driverOutArrow;
	[SerializeField] private ZalnoviaImage m_driverProfilePhoto;
	[SerializeField] private Vector2 m_paddingX;   // Distance from different edges that is considered 'out' of the screen
	[SerializeField] private Vector2 m_paddingY;

    private UILineRenderer m_lineRenderer;
    private Camera m_camera; // Camera that we clamp to
	private ClientCar m_car; // Car that we're showing the indicator for
	private bool m_isTrackCamera;
	private static Vector3 kInfoOffsetFromCar = new Vector3(5, 5, 0);	// Default offset from the car for the driver indicator to adjust on screen
	private Camera m_worldCamera;
    /// <summary>
    /// This list is shared by all indicators. Each adds itself while shown, and the overlap check
    /// reads the other indicators' last TargetPosition.
    /// </summary>
    private static List<UIDriverIndicator> positions = new List<UIDriverIndicator>(); // Positions of indicators to check if this one is overlapping

    public Vector3 TargetPosition { get; protected set; }

    private void Awake()
    {
        m_lineRenderer = GetComponent<UILineRenderer>();
    }

    public void SetCarToFollow(ClientCar controller)
	{
        m_car = controller;

		if (m_car == null)
			return;

		// Enable driver profile pic and set for player/rival.
		if (m_driverProfilePhoto != null && m_car.IsPlayerOrRival)
		{
			m_driverProfilePhoto.sprite = m_car.IsLocalPlayer ? m_player.ProfilePic : m_rival.ProfilePic;
		}

		m_driverNameLabel.text = m_car.DriverTagName;
		
		// The safety car shows "!", and FixedUpdate never overwrites it with a rank.
		if (m_car.IsSafetyCar)
			m_positionLabel.text = "!";
	}

	public void SetCamera(Camera camera)
    {
        m_worldCamera = camera;
    }

    /// <summary>
    /// Positions and transforms the driver indicator
    /// </summary>
    private void FixedUpdate() 
    {
        // Hide if there is no visible car to follow.
        if (m_car == null || 
			!m_car.gameObject.activeInHierarchy ||
			RaceManager.CameraController == null ||
            (!RaceManager.CameraController.CameraEnabled && !m_isQualifing) ||
			(Game.RaceMode == QuaroLia.RaceMode.Race && !m_car.IsVisible) ||
			(Game.RaceMode == QuaroLia.RaceMode.Qualifying && !m_car.IsVisible))
        {
            m_lineRenderer.enabled = false;
            m_driverInfo.gameObject.SetActive(false);

			if (m_driverOutIndicator != null)
			{
				m_driverOutIndicator.gameObject.SetActive(false);
			}

			// Leaving the shared list keeps hidden indicators from pushing visible labels aside.
			if (positions.Contains(this))
				positions.Remove(this);

			if(m_selectedHighlight != null)
                m_selectedHighlight.SetActive(false);

			return;
        }

		bool isEntireTrackCameraActive = RaceManager.CameraController.IsEntireTrackCameraActive;

		if (m_worldCamera == null)
		{
			// Falls back to the main camera when SetCamera was not called.
			m_worldCamera = Camera.main;
		}
		if (!positions.Contains(this))
		{
			positions.Add(this);
		}

        // Ensures the driver indicator is active (just incase)
        m_lineRenderer.enabled = true;
        m_driverInfo.gameObject.SetActive(true);

		if (m_driverOutIndicator != null)
		{
			m_driverOutIndicator.gameObject.SetActive(false);
		}

		var position = m_car.transform.position + Vector3.up * 1f;
		var cullingPos = m_worldCamera.WorldToViewportPoint(position);
		// Used for track and default cameras
		var infoOffset = kInfoOffsetFromCar;
		var lineOffet = new Vector3(0f, 0f, 0f);
		// A negative viewport z means the point is behind the camera.
		if (cullingPos.z < 0) // In front or behind?
		{
			m_lineRenderer.enabled = false;
			m_driverInfo.gameObject.SetActive(false);

			if (m_selectedHighlight != null)
			{
				m_selectedHighlight.SetActive(false);
			}

			return;
		}
		
		// Get a position for the label
		cullingPos.z = 100;
		// Maps the game camera's viewport point into the UI camera's space, 100 units in front of
		// it.
		position = UICameraController.Camera.ViewportToWorldPoint(cullingPos);
		transform.position = position;
		
		// Offset adjustment to stop it going off screen
		if (isEntireTrackCameraActive && RaceManager.CameraController != null)
		{
			// With the whole-track camera, a label near the right or top edge flips to the other
			// side of the car. For example, x 0.8 > 0.72 turns the +5 offset into -5.
			if (cullingPos.x > kHorizontalThreshold)
				infoOffset.x = -infoOffset.x;

			if (cullingPos.y > kVerticalThreshold)
				infoOffset.y = -infoOffset.y;
		}

        // Adjust for overlapping indicators
        var targetPosition = position + infoOffset;

		// Three passes let a push away from one neighbour be checked again against the others;
		// labels can still overlap after them.
		var nbTries = 3;
		while (nbTries-- > 0)
		{
			for (var i = 0; i < positions.Count; ++i)
			{
				if (positions[i] == this)
					continue;

				var otherPosition = positions[i].TargetPosition;
				var yDiff = (Mathf.Abs(otherPosition.y) - Mathf.Abs(targetPosition.y));
				var xDiff = Mathf.Abs(Mathf.Abs(otherPosition.x) - Mathf.Abs(targetPosition.x));

				if (xDiff < 20 && Mathf.Abs(yDiff) < kIndicatorHeight)
				{
					// Absolute y values are compared to move the label kIndicatorHeight above or
					// below the other. For example, other 100 and this 102 give yDiff -2, so y
					// becomes 105.
					targetPosition.y = otherPosition.y + (yDiff < 0 ? kIndicatorHeight : -kIndicatorHeight);
				}
			}
		}

		TargetPosition = targetPosition;

		// Move driver info and line renderer
		var moveDriverInfoPosn = Vector3.Lerp(m_driverInfo.position, targetPosition, 0.05f);
		if (RaceManager.CameraController != null && m_isTrackCamera != isEntireTrackCameraActive)
		{
			// snap to the end position when the camera type change
			m_isTrackCamera = isEntireTrackCameraActive;
			moveDriverInfoPosn = targetPosition;

		}

		m_driverInfo.position = moveDriverInfoPosn;

        // Attach second point of the line renderer to the driver info.
        m_lineRenderer.Points[0] = Vector2.zero;
        // Draws the line from the indicator's origin, placed above the car, to the label, in local
        // space.
        m_lineRenderer.Points[1] = transform.InverseTransformPoint(moveDriverInfoPosn + lineOffet);
        m_lineRenderer.SetAllDirty();

		// Update driver stats
		if (!m_car.IsSafetyCar)
		{
			m_positionLabel.text = m_car.RaceRank.ToString();
		}

		if (m_tyreIcon != null)
		{
			m_tyreIcon.TyreType = m_car.CurrentTyres;
			m_tyreIcon.TyreWear = m_car.TyreCondition;
		}

		if (m_sectors != null && m_sectors.Length > 0)
		{
			var sector = m_car.CurrentSectorInLap;

			for (var i = 0; i < m_sectors.Length; ++i)
			{
				// Elements up to and including the current sector are active; sector 1 lights
				// elements 0 and 1.
				m_sectors[i].color = sector < i ? m_sectorInactive : m_sectorActive;
			}
		}

        if (m_selectedHighlight != null)
        {
            m_selectedHighlight.SetActive(m_car.CarIndex == RaceManager.SelectedPlayerCar.CarIndex);
        }
	}
}
