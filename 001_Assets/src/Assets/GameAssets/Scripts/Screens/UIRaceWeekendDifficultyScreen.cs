/*
 * Shows the race weekend's difficulty options before joining. On entry it leaves for the game mode
 * screen if the weekend was already entered. Otherwise it rebuilds one tab per difficulty from a
 * template and shows the first difficulty's fees, winnings and prize list. Clicking a tab
 * re-renders that difficulty, and ClickContinue opens the join popup for whichever one was last
 * selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIRaceWeekendDifficultyScreen : ZalnoviaScreenBase {

	[Header("Race Weekend Difficulty Screen")]
	[SerializeField] ZalnoviaText m_feePerRace = null;
	[SerializeField] ZalnoviaText m_winningPerRace = null;
	[SerializeField] ZalnoviaText m_entryFee = null;

	[Header("Started Toggles")]
	[SerializeField] CountdownTimer m_startTimer = null;
	[SerializeField] GameObject m_started = null;
	[SerializeField] GameObject m_didntStart = null;

	[Header("Difficulty Tabs")]
	[SerializeField] Transform m_tabsParent = null;
	[SerializeField] GameObject m_tabTemplate = null;

	[Header("Prizes")]
	[SerializeField] Transform m_prizesParent = null;
	[SerializeField] GameObject m_prizeTemplate = null;


	/// <summary>
	/// The index into Game.RaceWeekend.Difficulties that ClickContinue uses.
	/// </summary>
	int m_selectedDifficulty = 0;
	/// <summary>
	/// One highlight object per tab, in the same order as the difficulties.
	/// </summary>
	GameObject[] m_tabHighlights;

	/// <summary>
	/// Both templates are moved under the first canvas and deactivated. Rebuilding empties the tab
	/// and prize parents completely, so templates left there would be destroyed.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		
		m_tabTemplate.transform.SetParent(Canvases[0].transform);
		m_tabTemplate.SetActive(false);

		m_prizeTemplate.transform.SetParent(Canvases[0].transform);
		m_prizeTemplate.SetActive(false);
	}
	
	public override void OnWillTransitionIn()
	{
		base.OnWillTransitionIn();

		RaceWeekendData raceWeekend = Game.RaceWeekend;

		// If the race weekend was already entered, leave this screen for the game mode screen
		if(EllaRiaManager<Save>.Current.m_didEnterRaceWeekend)
		{
			Close();
			ZalnoviaScreenManager.GoToScreen(ScreenNames.GameModeScreen);
			return;
		}


		
		// Screen state
		m_started.SetActive(raceWeekend.IsStarted);
		m_didntStart.SetActive(!raceWeekend.IsStarted);
		m_startTimer.TargetDate = raceWeekend.StartDate;


		CreateDifficultyTabs(raceWeekend);

		// This assumes at least one difficulty exists, since index 0 is read directly.
		ShowDifficulty(raceWeekend, 0);
	}

	void CreateDifficultyTabs(RaceWeekendData raceWeekend) {
		// Destroy old tabs
		while (m_tabsParent.childCount > 0) {
			DestroyImmediate(m_tabsParent.GetChild(0).gameObject);
		}

		// Create new tabs
		m_tabHighlights = new GameObject[raceWeekend.Difficulties.Length];

		for (int i = 0; i < raceWeekend.Difficulties.Length; i++) {
			RaceWeekendData.Difficulty diff = raceWeekend.Difficulties[i];
			GameObject tab = Instantiate(m_tabTemplate, m_tabsParent);
			ZalnoviaButton button = tab.GetComponentInChildren<ZalnoviaButton>(true);
			ZalnoviaText text = tab.GetComponentInChildren<ZalnoviaText>(true);
			// Each tab template needs a child named "Active Highlight", or .gameObject is read on
			// a null result.
			GameObject selectedHighlight = tab.transform.Find("Active Highlight").gameObject;

			// A per-iteration copy, so each click listener keeps its own index instead of the
			// shared loop variable.
			int difficultyIndex = i;
			text.text = Game.Localise(diff.Name.Value);
			m_tabHighlights[i] = selectedHighlight;
			
			tab.SetActive(true);

			button.onClick.AddListener(() => {
				ShowDifficulty(raceWeekend, difficultyIndex);
			});
		}
	}

	void ShowDifficulty(RaceWeekendData raceWeekend, int difficultyIndex) {
		RaceWeekendData.Difficulty diff = raceWeekend.Difficulties[difficultyIndex];
		
		m_selectedDifficulty = difficultyIndex;

		// "N0" prints whole numbers with group separators, so 12500 becomes "12,500" under an
		// English culture.
		m_feePerRace.text = diff.PricePerRace.ToString("N0");
		m_winningPerRace.text = diff.WinningPerRace.ToString("N0");
		m_entryFee.text = diff.EntryFee.ToString("N0");

		// Show highlight for selected tab
		for (int i = 0; i < m_tabHighlights.Length; i++) {
			m_tabHighlights[i].SetActive(i == difficultyIndex);
		}
		
		ShowPrizes(diff.Prizes);
	}

	/// <summary>
	/// Clears the previous prizes, then creates one item per prize and passes it its position in
	/// the list.
	/// </summary>
	void ShowPrizes(List<RaceWeekendData.Prize> prizes) {
		// Destroy old prizes
		while (m_prizesParent.childCount > 0) {
			DestroyImmediate(m_prizesParent.GetChild(0).gameObject);
		}

		// Instantiate new prizes
		for (int i = 0; i < prizes.Count; i++) {
			GameObject prize = Instantiate(m_prizeTemplate, m_prizesParent);
			UIRaceWeekendPrizeItem uiPrize = prize.GetComponent<UIRaceWeekendPrizeItem>();
			prize.SetActive(true);
			uiPrize.ShowPrize(i, prizes[i]);
		}
	}
	
	public void ClickContinue() {
		// Reads Game.RaceWeekend again rather than the instance passed to the tabs.
		RaceWeekendData.Difficulty diff = Game.RaceWeekend.Difficulties[m_selectedDifficulty];
		UIRaceWeekendJoinPopup.Data data = new UIRaceWeekendJoinPopup.Data(diff);
		ZalnoviaScreenManager.OpenPopup(PopupNames.RaceWeekendJoinPopup, data);
	}

}
