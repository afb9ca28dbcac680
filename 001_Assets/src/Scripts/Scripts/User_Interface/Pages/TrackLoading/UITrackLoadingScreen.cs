using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using TMPro;

/// <summary>
/// Shown while a track loads. It zooms from a world camera to the track's country marker, then
/// moves to qualifying or, in the FTUE practice race, straight to the race screen.
/// </summary>
public class UITrackLoadingScreen : ZalnoviaScreenBase
{
    [Header("Track Loading Screen")]
    [SerializeField]
    private GameObject m_parent;

    [SerializeField]
    private Transform m_countriesParent;

    [SerializeField]
    private CinemachineBrain m_cameraBrain;

    [SerializeField]
    private CinemachineVirtualCamera m_worldCamera;

    [SerializeField]
    private CinemachineVirtualCamera m_countryCamera;

    private bool m_isAnimatingMap = false;
    private bool m_isAnimatingCountry = false;
    private float m_mapAnimationTimer = 0f;
    private int m_trackIndex = 0;
    private Dictionary<string, Transform> m_countryMarkers;
    private bool m_startedLoad = true;

    protected override void Awake()
    {
        base.Awake();

        GetCountriesFromParent();
        HideAllCountryMarkers();

        // Start hidden
        m_parent.SetActive(false);

        // Bind to any Match Leave/Disconnect event here
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnDisconnect, MultiplayerEventCode.DisconnectedFromMatch));
    }

    /// <summary>
    /// Stops any coroutine running
    /// </summary>
    private void OnDisconnect()
    {
        // Ends WaitForAnimationToFinish so that no screen change is routed after a disconnect.
        StopAllCoroutines();
    }

    /// <summary>
    /// Adds all of the countries as a child of this parent to the lookup dictionary
    /// </summary>
    private void GetCountriesFromParent()
    {
        // Create a new dictionary with the right amount of countries
        m_countryMarkers = new Dictionary<string, Transform>(m_countriesParent.childCount);

        // Loop though all of the child transforms of the parent and put them into the dictionary
        // by using the first two letters of the gameobject name as the key. Hides each marker.
        for (int i = 0; i < m_countriesParent.childCount; i++)
        {
            Transform child = m_countriesParent.GetChild(i);

            // Child names need at least two characters or Substring throws. For example,
            // "fr_Marker" gives "FR". Keys are uppercase and GetCountryMarker applies the same
            // uppercasing and UK-to-GB remap, so both sides must change together.
            string countryCode = child.gameObject.name.Substring(0, 2).ToUpper();

			// Remap the UK to GB
			if (countryCode == "UK") { countryCode = "GB"; }

			// If it doesn't already exist, add it to the list of markers
			if (!m_countryMarkers.ContainsKey(countryCode))
            {
                m_countryMarkers.Add(countryCode, child);
            }
            else
            {
                // The first child with a code wins; later duplicates stay hidden and are never
                // looked up.
                Debug.LogWarning("Found the same country more than once (" + countryCode + ") - ignoring!");
            }

            child.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides all country markers on the map
    /// </summary>
    private void HideAllCountryMarkers()
    {
		foreach (var countryMarker in m_countryMarkers)
		{
			countryMarker.Value.gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// Gets a country's world map marker transform from the lookup dictionary 
    /// by using the country code
    /// </summary>
    private Transform GetCountryMarker(string countryCode)
    {
        // countryCode must not be null, since ToUpper is called on it.
        countryCode = countryCode.ToUpper();

		// Remap the UK to GB
		if(countryCode == "UK")
		{
			countryCode = "GB";
		}

		if (m_countryMarkers.ContainsKey(countryCode))
        {
            return m_countryMarkers[countryCode];
        }

        return null;
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // Reset variables on load
        m_isAnimatingMap = false;
        m_isAnimatingCountry = false;
        m_mapAnimationTimer = 0f;

        // Turn on the track preview object
        m_parent.SetActive(true);

        // Switch between two virtual cameras to start the zoom effect
        m_countryCamera.Priority = 0;
        m_worldCamera.Priority = 1;

        HideAllCountryMarkers();
    }

    public override void OnHasTransitionedIn()
    {
        base.OnHasTransitionedIn();

        if (Game.FTUE.IsFTUEInPracticeRace)
        {
            // Create a training match in the empty MatchData for the FTUE
            Game.FTUE.CreateTrainingMatch();

            Game.Race.TrackData.Load(OnTrackReady);
        }
        // Load the qualifying data
        else
        {
            Game.Race.TrackData.LoadQualifying(OnTrackReady);
        }

        // Clean up any old race instances
        RaceManager.DestroyInstance();

        // Unload the unused linked resources
        Resources.UnloadUnusedAssets();

        // Track the loading time of the qualifying
        ZalnoviaSingleton<AnalyticsCollector>.Get.TrackLoadStart();

        // This sets m_isAnimatingMap, which WaitForAnimationToFinish waits on. With no marker for
        // the code the flag stays false, no zoom happens, and that wait ends at once.
        AnimateToCountry(Game.Race.TrackData.CountryCode);
    }

    public override void OnHasTransitionedOut()
    {
        base.OnHasTransitionedOut();

        // Hide any track preview
        m_parent.SetActive(false);

        // Switch cameras back for the next enter 
        m_countryCamera.Priority = 0;
        m_worldCamera.Priority = 1;
    }

    private void Update()
    {
		// We are doing the zoom sequence
		if(m_isAnimatingMap)
		{
			// Increase the timer based on delta time
			m_mapAnimationTimer = m_mapAnimationTimer + Time.deltaTime;

			// Start animating the country 
			if(!m_isAnimatingCountry && m_mapAnimationTimer >= 1f)
			{
				m_isAnimatingCountry = true;

				// Animate the card in 
				AnimateCountryInfo(Game.Race.TrackData.CountryCode, true);
			}

			// Once the blending of cameras has finished, stop animating the map.
			if(m_mapAnimationTimer > 0.5f && !m_cameraBrain.IsBlending)
			{
				// Fallback
				if(!m_isAnimatingCountry)
				{
					m_isAnimatingCountry = true;

					// Animate the card in 
					AnimateCountryInfo(Game.Race.TrackData.CountryCode, true);
				}

				m_isAnimatingMap = false;
            }
		}
    }

    private void OnTrackReady()
    {
        StartCoroutine(WaitForAnimationToFinish());
    }

    /// <summary>
    /// Wait until that animation has finished playing before opening the next screen.
    /// </summary>
    private IEnumerator WaitForAnimationToFinish()
    {
        // Quick blind wait to get the country animating
        if (Game.FTUE.IsFTUEInPracticeRace)
        {
            yield return new WaitForSeconds(0.1f);

            // Open the loading header overlay as an overlay
            ZalnoviaScreenManager.OpenOverlay(OverlayNames.TrackLoadingHeaderOverlay);
        }

        // Wait until the map has stopped animating
        yield return new WaitWhile(() => m_isAnimatingMap);

        if (Game.FTUE.IsFTUEInPracticeRace)
        {
            // Close the loading header overlay again
            ZalnoviaScreenManager.CloseOverlay(OverlayNames.TrackLoadingHeaderOverlay);

            yield return new WaitForSeconds(0.2f);

            // Start the first lesson 
            Game.Race.FTUEStartRace();

            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.RaceScreen);
        }
        // Go to the qualifying screen
        else
        {
            yield return new WaitForSeconds(0.2f);

            // Animate the country off for the qualifying sequence
            AnimateCountryInfo(Game.Race.TrackData.CountryCode, false);

            // Go to the qualifying screen next
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.QualifyingScreen);
        }
    }

    /// <summary>
    /// Toggles the animation on the animator controller for a country marker
    /// </summary>
    /// <param name="countryCode"></param>
    /// <param name="isOn"></param>
    private void AnimateCountryInfo(string countryCode, bool isOn)
    {
        Transform countryMarker = GetCountryMarker(countryCode);

        if (countryMarker != null)
        {
            Animator animator = countryMarker.GetComponent<Animator>();

            if (animator != null)
                animator.SetBool("Selected", isOn);
        }
    }

    private void AnimateToCountry(string countryCode)
    {
        Transform countryMarker = GetCountryMarker(countryCode);

        if (countryMarker != null)
        {
            countryMarker.gameObject.SetActive(true);
            PerformCameraZoom(countryMarker);
        }
    }

    private void PerformCameraZoom(Transform countryMarker)
    {
        // Point cameras to the country
        m_countryCamera.LookAt = countryMarker;
        m_countryCamera.Follow = countryMarker;

        // Switch between two virtual cameras to start the zoom effect
        m_countryCamera.Priority = 1;
        m_worldCamera.Priority = 0;

        m_isAnimatingMap = true;
        m_mapAnimationTimer = 0f;
    }
}
