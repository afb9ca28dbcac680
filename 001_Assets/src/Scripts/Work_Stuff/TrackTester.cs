/*
 * A test harness that, once the game has loaded, builds a track-testing match from inspector-set
 * loadouts, loads the track and goes straight into qualifying or a race without the normal
 * countdown. Update does the setup a single time, guarded by isLoadingTrack. The load callback
 * OnTrackLoaded then switches the fake server's race mode and the screens.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using QuaroLia;
using ExtensionMethods;
using System.Collections;

public class TrackTester  : MonoBehaviour
{
    public F1TrackData TrackData;

    [SerializeField]
    private TeamLoadout m_playerLoadout;

    [SerializeField]
    private TeamLoadout m_rivalLoadout;

    [SerializeField]
    private bool m_testQualifying;

    [FormerlySerializedAs("m_loadouts")]
    [SerializeField]
    private TeamLoadout[] m_aiLoadouts;

    [SerializeField]
    private bool m_includeRival;

    [SerializeField]
    private FakeServer.LoadoutOverride m_overrideLoadouts;

    QuaroLia.TrackLayout layout;

    bool isLoadingTrack = false;
    bool isTrackLoaded = false;

    void Update()
    {
        // isLoadingTrack becomes true right after the match is created, so this block runs on only
        // one frame.
        if (isLoadingTrack == false && Game.IsLoaded)
        {
            if (Game.FTUE.IsFTUEInProgress)
            {
                Game.FTUE.Skip();
            }

            // Setup Layout
            List<CarStats> loadouts = new List<CarStats>();

            if(m_playerLoadout == null)
            {
                // The player loadout is required, and the check throws before any match is
                // created.
                throw new System.NullReferenceException("No player loadout defined on TrackTester object");
            }

            // The order of the array is player first, then the rival when included, then each AI
            // loadout in inspector order.
            loadouts.Add(Game.CardManager.GetLoadout(m_playerLoadout.Data));

            if(m_includeRival)
            {
                loadouts.Add(Game.CardManager.GetLoadout(m_rivalLoadout.Data));
            }

            foreach(var l in m_aiLoadouts)
            {
                loadouts.Add(Game.CardManager.GetLoadout(l.Data));
            }

            Debug.Log("Using loadouts: " + m_overrideLoadouts);

            for(int i = 0; i < loadouts.Count; i++)
            {
                // With Max or Min, every collected loadout is replaced, the player's included; any
                // other value keeps the loadouts as set.
                if(m_overrideLoadouts == FakeServer.LoadoutOverride.Max)
                {
                    loadouts[i] = CarStats.MaxLoadout();
                }
                else if(m_overrideLoadouts == FakeServer.LoadoutOverride.Min)
                {
                    loadouts[i] = CarStats.MinLoadout();
                }
            }

            FakeServer.ForceLoadout = m_overrideLoadouts;

            Game.MatchMaking.CreateTrackTestingMatch(null, F1GameRules.Rules, TrackData.Weather, loadouts.ToArray(), TrackData, m_includeRival);

            isLoadingTrack = true;

            if(m_testQualifying)
            {
                TrackData.LoadQualifying(OnTrackLoaded);
            }
            else
            {
                TrackData.Load(OnTrackLoaded);
            }
        }
    }

    private void OnTrackLoaded()
    {
        if(m_testQualifying)
        {
            FakeServer.Race.ChangeMode(RaceMode.Qualifying);
            ZalnoviaScreenManager.GoToScreen(ScreenNames.QualifyingScreen);
        }
        else
        {
            //Override the grid positions to make them 1 - Count + x
            int[] positions = new int[FakeServer.Race.Cars.NumCars - 1];
            // The array has one entry fewer than the car count and holds 1 to NumCars-1 before
            // shuffling; with 6 cars it is a shuffle of 1, 2, 3, 4, 5.
            for (int i = 0; i < positions.Length; i++) positions[i] = i + 1;
            positions = positions.Shuffle().ToArray();

            FakeServer.Race.OverrideGridPositions(positions);

            //Simulate a race manager recieving an on Countdown Complete message from the server
            RaceManager.OnCountdownComplete();

            //Tell the server that the race has started
            FakeServer.Race.ChangeMode(RaceMode.Race);

            //Skip the countdown and go straight to the race
            RaceManager.CameraController.FakeStartRace();
            StartCoroutine(ShowRaceScreen());
        }
    }

    IEnumerator ShowRaceScreen()
    {
        // The race screen opens one frame after the race start, and the countdown overlay closes
        // half a second later in scaled time.
        yield return null;
        ZalnoviaScreenManager.GoToScreen(ScreenNames.RaceScreen);
        yield return new WaitForSeconds(0.5f);
        ZalnoviaScreenManager.CloseOverlay(OverlayNames.CountdownOverlay);
    }
}
