/*
 * Runs the matchmaking screen. RefreshContent picks the wager from the race weekend difficulty or
 * the current series, and OnWillTransitionIn fills the player side and the wager counters and
 * resets the animator. OnHasTransitionedIn then starts the search: a server-side easy race while
 * the tutorial is on its easy races, otherwise normal matchmaking. OnMatchFound either plays the
 * opponent-found sequence or returns home. That sequence ends in OnMatchmakingAnimationFinished,
 * which sets FoundMatch and loads the track, or first waits for the tutorial to advance. The back
 * button cancels matchmaking.
 */
using System.Collections;
using Zalnovia;
using UnityEngine;

public class UIMatchmakingScreen : ZalnoviaScreenBase 
{
    /// <summary>
    /// Static, so it can be read without this screen instance; it is cleared when a search starts
    /// and set when the found animation finishes.
    /// </summary>
    public static bool FoundMatch = false;

	[Header("Matchmaking Screen")]
	[SerializeField]
    PlayerProfile m_player = null;
	[SerializeField]
    PlayerProfile m_rival = null;
	[SerializeField]
    AnimatedNumber m_totalWager = null;

	[Header("Race Weekend")]
    [SerializeField] GameObject m_raceWeekendRaceInfo = null;

	[Header("Series Info")]
	[SerializeField]
    ZalnoviaTextPro m_seriesTitle = null;
	[SerializeField]
    ZalnoviaImage m_seriesImage = null;

	[Header("Player")]
	[SerializeField]
    ZalnoviaTextPro m_playerName = null;
	[SerializeField]
    ZalnoviaText m_playerFlags = null;
    [SerializeField] ZalnoviaImage m_playerImage = null;
	[SerializeField]
    AnimatedNumber m_playerWager = null;

	[Header("Rival")]
	[SerializeField]
    ZalnoviaTextPro m_opponentName = null;
	[SerializeField]
    ZalnoviaText m_opponentFlags = null;
	[SerializeField]
    AnimatedNumber m_opponentWager = null;
    [SerializeField] ZalnoviaImage m_opponentImage = null;
	[SerializeField]
    GameObject[] m_showOnFoundOpponent = null;
	[SerializeField]
    GameObject[] m_hideOnFoundOpponent = null;

	[Header("Debug")]
	[SerializeField]
    ZalnoviaButton m_skipButton = null;

    /// <summary>
    /// Set by RefreshContent and read by setupText. If there is no current series it keeps its
    /// previous value.
    /// </summary>
    private int wager;
    ZalnoviaAnimatedUI m_animatedUI = null;

    protected override void Awake()
    {
        base.Awake();

        // The animated UI comes from the same GameObject; Start then keeps it from sleeping.
        m_animatedUI = GetComponent<ZalnoviaAnimatedUI>();
    }
    protected override void Start()
    {
        base.Start();
        m_animatedUI.PreventSleeping = true;
    }

    public override void RefreshContent(object payload)
    {
	    base.RefreshContent(payload);

	    bool raceWeekend = Game.SeriesList.IsRaceWeeekend;
        m_skipButton.gameObject.SetActive(false);

	    m_seriesTitle.gameObject.SetActive(!raceWeekend);
	    m_seriesImage.gameObject.SetActive(!raceWeekend);
	    m_raceWeekendRaceInfo.SetActive(raceWeekend);
        
	    if (raceWeekend)
	    {
	        wager = Game.RaceWeekend.PlayerSelectedDifficulty.PricePerRace;
	    }
	    else
	    {
	        Series series = Game.SeriesList.CurrentSeries;
	        if (series != null)
	        {
	            wager = series.m_wager;

	            m_seriesTitle.text = series.m_seriesTitle.ToUpper();
	            m_seriesImage.sprite = series.m_seriesImage;
            }
        }
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        setupText();

        // Clears Waiting and MatchFound so each entry starts the animator from the waiting state.
        m_animatedUI.ResetTrigger("Waiting");
        m_animatedUI.SetBool("MatchFound", false);
    }

    public override void OnHasTransitionedIn()
    {
        base.OnHasTransitionedIn();

        FoundMatch = false;

        bool easyRace = Game.FTUE.IsOnEasyRace;
        m_animatedUI.SetTrigger("Waiting");

        ZalnoviaSingleton<AnalyticsCollector>.Get.MatchMakingStartTracking();

        if (easyRace)
        {
            int easyRaceNum = Game.FTUE.EasyRaceIndex;
            Debug.Log("Easy mode, race " + easyRaceNum);

            // On server success, builds the easy match and reports success through the same
            // OnMatchFound path. A failure only logs, so the screen stays waiting.
            System.Action successCallback = () =>
            {
                Game.FTUE.CreateEasyMatch(0);
                OnMatchFound(true);
            };
            System.Action failureCallback = () =>
            {
                Debug.LogError("error starting easy race on the server?");
            };
            BackendAPI.StartEasyRace(easyRaceNum, successCallback, failureCallback);
        }
        else
        {
            Debug.Log("Finding match");

            // FindMatch reports back through OnMatchFound with a success flag.
            Game.MatchMaking.FindMatch(OnMatchFound);
        }
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        // Coroutines are stopped on both exit hooks so the found sequence cannot continue after
        // the screen leaves.
        StopAllCoroutines();
    }

    public override void OnHasTransitionedOut()
    {
        base.OnHasTransitionedOut();

        StopAllCoroutines();
    }

    void setupText()
    {
        m_playerName.text = m_player.Current.UserName;
        m_playerImage.sprite = m_player.ProfilePic;

        if (Game.SeriesList.IsRaceWeeekend)
        {
            m_playerFlags.text = Game.RaceWeekend.GetPlayerScore(m_player.Current).ToString("N0");
        }
        else
        {
            m_playerFlags.text = m_player.Current.FlagCount.ToString();
        }

        m_opponentName.text = Game.Localise (LocalisationKeys.MATCHMAKING_FINDING_OPPONENT);

        // Each side counts down from the wager to 0 while the total counts up to twice it. With a
        // wager of 100, the sides go 100 to 0 and the total goes 0 to 200.
        m_playerWager.m_startValue = wager;
        m_playerWager.m_endValue = 0;

        m_opponentWager.m_startValue = wager;
        m_opponentWager.m_endValue = 0;

        m_totalWager.m_startValue = 0;
        m_totalWager.m_endValue = wager * 2;
    }

    private void OnMatchFound(bool success)
    {
        if (success)
        {
            ZalnoviaSingleton<AnalyticsCollector>.Get.MatchmakingFoundOpponent();
            StartCoroutine(PlayOpponentFoundAnimation());
        }
        else
        {
            Debug.LogError("Couldn't find opponent");
            GoToScreen(ScreenNames.HomeScreen);
        }
    }

    /// <summary>
    /// Shows the opponent at once, waits 1 s of scaled time, opens the loading header and sets
    /// MatchFound, then waits 3 s before finishing.
    /// </summary>
    System.Collections.IEnumerator PlayOpponentFoundAnimation ()
    {
        OnFoundOpponent();

        yield return new WaitForSeconds (1.0f);
        ZalnoviaScreenManager.OpenOverlay(OverlayNames.TrackLoadingHeaderOverlay);
        m_animatedUI.SetBool("MatchFound", true);

        yield return new WaitForSeconds (3.0f);

        OnMatchmakingAnimationFinished();
    }

    private void OnFoundOpponent()
    {
        if(Game.SeriesList.IsRaceWeeekend)
        {
            // Counts the race toward the weekend round and saves as soon as an opponent is found,
            // before the race loads.
            EllaRiaManager<Save>.Current.m_raceWeekendRacesInRound++;
            SaveManager.Save();
        }    
        
        m_opponentName.text = m_rival.Current.UserName;

        // The opponent picture is only set outside race weekends.
        if (Game.SeriesList.IsRaceWeeekend)
        {
            m_opponentFlags.text = Game.RaceWeekend.GetPlayerScore(m_rival.Current).ToString("N0");
        }
        else
        {
            m_opponentFlags.text = m_rival.Current.FlagCount.ToString();
            m_opponentImage.sprite = m_rival.ProfilePic;
        }
    }

    /// <summary>
    /// While matchmaking is frozen, it subscribes a handler that unsubscribes itself on the next
    /// tutorial step and calls this method again. That repeats until the freeze lifts. The handler
    /// variable is declared first so the lambda can refer to itself.
    /// </summary>
    public void OnMatchmakingAnimationFinished()
    {
        FoundMatch = true;

        // Freeze tutorial if we're in the tutorial, continue to game if we're not in the tutorial
        if (Game.FTUE.ShouldFreezeMatchmaking)
        {
            System.Action ftueCallback = null;
            ftueCallback = () =>
            {
                Game.FTUE.OnAdvancedStep -= ftueCallback;
                OnMatchmakingAnimationFinished();
            };
            Game.FTUE.OnAdvancedStep += ftueCallback;
        }
        else
        {
            LoadRace();
        }
    }

    public void LoadRace()
    {
        GoToScreen(ScreenNames.TrackLoadingScreen);
    }

    /// <summary>
    /// Swaps the loading header back for the top bar and cancels the pending search.
    /// </summary>
    public override void OnBackButton()
    {
        base.OnBackButton();

        ZalnoviaScreenManager.CloseOverlay(OverlayNames.TrackLoadingHeaderOverlay);
        ZalnoviaScreenManager.OpenOverlay(OverlayNames.TopBar);

        Game.MatchMaking.CancelMatchmake();
    }
}
