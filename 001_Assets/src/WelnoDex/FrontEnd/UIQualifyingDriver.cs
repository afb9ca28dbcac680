/*
 * Shows one car's qualifying panel: driver details, best and per-tyre lap times, rank, equipped
 * boost and a button for each tyre type to choose starting tyres. Show must be called with the car
 * first. A null car hides the panel, and every other method reads the stored car. Update refreshes
 * the boosts every frame, and the tyre buttons send the starting-tyre command and then redraw the
 * tyre ranges and active states.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuaroLia;
using ExtensionMethods;
using System;

public class UIQualifyingDriver : MonoBehaviour
{
	/// <summary>
	/// Groups one tyre type's button, range text, lap time and qualifying indicator; most of its
	/// members skip any part left unassigned in the inspector.
	/// </summary>
	[System.Serializable]
	struct QualifyingTyre
	{
		[SerializeField] private ZalnoviaButton m_button;
		[SerializeField] private ZalnoviaText m_durability;
		[SerializeField] private ZalnoviaText m_lapTime;
		[SerializeField] private GameObject m_qualifyingIndicator;

		public ZalnoviaButton Button { get { return m_button; } }
		public ZalnoviaText Durability { get { return m_durability; } }

		public void ToggleQualifyingTyres(bool didQualify)
		{
			if (m_qualifyingIndicator != null)
			{
				m_qualifyingIndicator.SetActive(didQualify);
			}
		}

		public void SetActive(bool isActive)
		{
			if (m_button != null)
			{
				var animator = m_button.GetComponent<ZalnoviaAnimatedUI>();
				if (animator != null)
				{
					// The button's animator On bool marks this tyre as the one currently fitted.
					animator.SetBool("On", isActive);
				}
			}
		}

		public void SetInteractable(bool interactable)
		{
			m_button.interactable = interactable;
		}

		public void SetLapTime(string lapTimeFormatted)
		{
			if (m_lapTime != null)
			{
				m_lapTime.text = lapTimeFormatted;
			}
		}
	}

	[Header("Driver")]
	[SerializeField] private ZalnoviaText m_name = null;
	[SerializeField] private ZalnoviaImage m_photo = null;
	[SerializeField] private ZalnoviaImage m_rarity = null;
	[SerializeField] private ZalnoviaText m_level = null;
	[Header("Results")]
	[SerializeField] private ZalnoviaText m_positionNumber = null;
	[SerializeField] private ZalnoviaText m_positionOrdinal = null;
	[SerializeField] private ZalnoviaText m_bestTime = null;
	[Header("Boosts")]
	[SerializeField] private GameObject m_noBoostEquipped = null;
	[SerializeField] private GameObject m_boostEquipped = null;
	[SerializeField] private ZalnoviaText m_equippedBoostName = null;
	[SerializeField] private UIButtonSpawner m_equippedBoostButton = null;
	[Header("Tyres")]
	[SerializeField] private QualifyingTyre m_softTyres = new QualifyingTyre();
	[SerializeField] private QualifyingTyre m_hardTyres = new QualifyingTyre();
	[SerializeField] private QualifyingTyre m_wetTyres = new QualifyingTyre();

	private ClientCar m_car;

	private void Start()
	{
		// Each tyre button sends its own tyre type to SetTyres, and buttons left unassigned get no
		// listener.
		if (m_softTyres.Button != null)
		{ m_softTyres.Button.onClick.AddListener(() => SetTyres(ETyreType.Soft)); }

		if (m_hardTyres.Button != null)
		{ m_hardTyres.Button.onClick.AddListener(() => SetTyres(ETyreType.Hard)); }

		if (m_wetTyres.Button != null)
		{ m_wetTyres.Button.onClick.AddListener(() => SetTyres(ETyreType.Wet)); }
	}

	private void Update()
	{
		// Polled every frame, so a change to the car's boost shows up without any callback.
		RefreshBoosts();
	}

	public void Show(ClientCar car)
	{
		m_car = car;

		if (m_car == null)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);

		ShowDriverInfo();
		SetLapResultsTime();
		SetLapResultsRank();
		UpdateTyresState();
		RefreshBoosts();

		// A coroutine cannot start on an inactive object, and this object or a parent can still be
		// inactive after SetActive(true), so in that case the delayed tyre pass is skipped.
		if (isActiveAndEnabled)
		{
			StartCoroutine(SetInitialTyresState());
		}
	}

	public void SetInteractable(bool interactable)
	{
		m_softTyres.SetInteractable(interactable);
		m_hardTyres.SetInteractable(interactable);
		m_wetTyres.SetInteractable(interactable);

		m_equippedBoostButton.Button.interactable = interactable;
	}

	private IEnumerator SetInitialTyresState()
	{
		// Each indicator is on only for the tyre the car has fitted at this moment.
		m_softTyres.ToggleQualifyingTyres(m_car.CurrentTyres == ETyreType.Soft);
		m_hardTyres.ToggleQualifyingTyres(m_car.CurrentTyres == ETyreType.Hard);
		m_wetTyres.ToggleQualifyingTyres(m_car.CurrentTyres == ETyreType.Wet);

		// After one frame the ranges and On bools are applied again, following the pass that Show
		// already made.
		yield return null;

		UpdateTyresState();
	}

	private void RefreshBoosts()
	{
		if (m_car == null) { return; }

		var boostData = m_car.Boost;
		// A null boost shows the no-boost object and hides the equipped one.
		bool hasBoost = boostData != null;

		if (m_noBoostEquipped != null)
		{
			m_noBoostEquipped.SetActive(!hasBoost);
		}

		if (m_boostEquipped != null)
		{
			m_boostEquipped.SetActive(hasBoost);
		}

		if (hasBoost && m_equippedBoostName != null)
		{
			var cards = Game.CardManager;
			// The boost's GUID looks up its card to get the localised name shown.
			var boostCard = cards.GetBoostCard(boostData.Guid);
			m_equippedBoostName.text = boostCard.LocalisedName;
		}
	}

	#region User interaction

	public void ShowBoostsPopup()
	{
		// Opens the boost popup through the event router and passes this car's driver index.
		EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, PopupNames.EquipBoostPopup, m_car.DriverIndex);
	}

	#endregion

	#region Tyres

	void SetTyres(ETyreType tyreType)
	{
		if (m_car != null)
		{
			// The command goes out first, and then the panel redraws from the car's CurrentTyres.
			Game.Race.CmdSetStartingTyres(m_car.DriverIndex, tyreType);
			UpdateTyresState();
		}
	}

	void UpdateTyresState()
	{
		float trackDistance = Game.Race.Track.Layout.TrackDistance;

		float softLow = m_car.GetTyreRangeMeters(ETyreType.Soft, EDrivingStyle.Conserve);
		float softOvertake = m_car.GetTyreRangeMeters(ETyreType.Soft, EDrivingStyle.Attack);
		float hardLow = m_car.GetTyreRangeMeters(ETyreType.Hard, EDrivingStyle.Conserve);
		float hardOvertake = m_car.GetTyreRangeMeters(ETyreType.Hard, EDrivingStyle.Attack);
		float wetLow = m_car.GetTyreRangeMeters(ETyreType.Wet, EDrivingStyle.Conserve);
		float wetOvertake = m_car.GetTyreRangeMeters(ETyreType.Wet, EDrivingStyle.Attack);

		ShowTyreRange(m_softTyres.Durability, softLow, softOvertake, trackDistance);
		ShowTyreRange(m_hardTyres.Durability, hardLow, hardOvertake, trackDistance);
		ShowTyreRange(m_wetTyres.Durability, wetLow, wetOvertake, trackDistance);

		m_softTyres.SetActive(m_car.CurrentTyres == ETyreType.Soft);
		m_hardTyres.SetActive(m_car.CurrentTyres == ETyreType.Hard);
		m_wetTyres.SetActive(m_car.CurrentTyres == ETyreType.Wet);
	}

	private void ShowTyreRange(ZalnoviaText zalnoviaText, float low, float overtake, float trackDistance)
	{
		if (zalnoviaText != null)
		{
			// Floors the attack range and the conserve range into whole laps: a 4000 m track with
			// 9000 m and 14500 m gives "2-3".
			zalnoviaText.text = string.Format("{0}-{1}", Mathf.Floor(overtake / trackDistance), Mathf.Floor(low / trackDistance));
		}
	}

	#endregion

	#region Driver Info

	void ShowDriverInfo()
	{
		// The card at level 1 supplies the rarity colour and the level label.
		DriverCard card = Game.CardManager.GetDriverCard(m_car.DriverGUID, 1);

		if (m_name != null) { m_name.text = m_car.DriverName; }

		if (m_rarity != null) { m_rarity.color = Game.Palette.CardRarity(card.Rarity); }

		if (m_photo != null)
		{
			Sprite s = Resources.Load<Sprite>(m_car.DriverIcon);
			// A missing sprite is logged, and null is still assigned, which clears the photo.
			if (s == null) { Debug.LogErrorFormat("No sprite found with filename {0}", m_car.DriverIcon); }
			m_photo.sprite = s;
		}

		if (m_level != null) { m_level.text = string.Format("{0}", card.Level); }
	}

	#endregion

	#region Lap Times

	void SetLapResultsTime()
	{
		if (m_car == null) { return; }

		// The placeholder text stays for any time that has no run yet.
		string bestTime = "--:--.---";
		string softLapTime = "--:--.---";
		string hardLapTime = "--:--.---";
		string wetLapTime = "--:--.---";

		// The best time needs at least one run, and the per-tyre times are filled in only once
		// exactly three runs exist.
		if (m_car.NumQualifyingRuns > 0)
		{
			bestTime = m_car.BestQualifyingLapTime.ToLapTimeString();
		}

		if (m_car.NumQualifyingRuns == 3)
		{
			for (int i = 0; i < m_car.NumQualifyingRuns; ++i)
			{
				QuaroLia.QualifyingRun run = m_car.GetQualifyingRun(i);
				switch (run.Tyres)
				{
					case ETyreType.Soft:
						softLapTime = run.Time.ToLapTimeString();
						break;
					case ETyreType.Hard:
						hardLapTime = run.Time.ToLapTimeString();
						break;
					case ETyreType.Wet:
						wetLapTime = run.Time.ToLapTimeString();
						break;
					default:
						// A run with any tyre type other than Soft, Hard or Wet throws here.
						throw new System.ArgumentOutOfRangeException();
				}
			}
		}

		if (m_bestTime != null)
		{
			m_bestTime.text = bestTime;
		}

		m_softTyres.SetLapTime(softLapTime);
		m_hardTyres.SetLapTime(hardLapTime);
		m_wetTyres.SetLapTime(wetLapTime);
	}

	void SetLapResultsRank()
	{
		if (m_car != null && m_car.DidQualify)
		{
			// Qualifying mode shows the qualifying rank and any other mode shows the race rank;
			// the number goes in one label and its ordinal suffix in the other.
			int rank = Game.RaceMode == RaceMode.Qualifying ? m_car.QualifyingRank : m_car.RaceRank;
			if (m_positionNumber != null)
			{
				m_positionNumber.text = rank.ToString();
			}
			if (m_positionOrdinal != null)
			{
				m_positionOrdinal.text = rank.OrdinalSuffix();
			}
		}
		else
		{
			// Cars that did not qualify show "--" and an empty ordinal.
			if (m_positionNumber != null)
			{
				m_positionNumber.text = "--";
			}
			if (m_positionOrdinal)
			{
				m_positionOrdinal.text = string.Empty;
			}
		}
	}

	#endregion
}
