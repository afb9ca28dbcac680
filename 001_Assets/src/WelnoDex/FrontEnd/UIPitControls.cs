/*
 * Lets the player choose pit-stop tyres for one local car, picked by m_driverIndex. Show fills in
 * the tyre ranges, highlights the tyres already chosen and shows the cancel control only when a
 * pit is set for this lap. Each selection routes a selection event, then sends the pit command
 * with a confirm event, and then hides the panel.
 */
using UnityEngine;
using QuaroLia;

[RequireComponent(typeof(ZalnoviaAnimatedUI))]
public class UIPitControls : MonoBehaviour
{
	[SerializeField] private int m_driverIndex = 0;

	[SerializeField] private ZalnoviaText m_durabilitySoft;
	[SerializeField] private ZalnoviaText m_durabilityHard;
	[SerializeField] private ZalnoviaText m_durabilityWet;

	[SerializeField] private GameObject m_softHighlight;
	[SerializeField] private GameObject m_hardHighlight;
	[SerializeField] private GameObject m_wetHighlight;
	[SerializeField] private GameObject m_cancelParent;

	private ETyreType m_selectedTyreType = ETyreType.None;

	private ZalnoviaAnimatedUI m_animator;
	private bool m_isVisible;

	public bool IsVisible { get { return m_isVisible; } }

	private void Awake()
	{
		m_animator = GetComponent<ZalnoviaAnimatedUI>();
	}

	public void Dismiss()
	{
		Hide(false);
	}

	public void SelectNone()
	{
		// Cancelling needs this CanCnacelPit gate to pass as well as the CanPit check in Select.
		if (!Game.FTUE.CanCnacelPit) { return; }
		Select(ETyreType.None);
	}

	public void SelectSoft()
	{
		Select(ETyreType.Soft);
	}

	public void SelectHard()
	{
		Select(ETyreType.Hard);
	}

	public void SelectWet()
	{
		Select(ETyreType.Wet);
	}

	private void Select(ETyreType tyreType)
	{
		if (!Game.FTUE.CanPit) { return; }

		m_selectedTyreType = tyreType;
		// The selection event is routed before Confirm sends the command and its own event, so
		// listeners receive them in that order.
		EventRouter.Global.RouteEvent(MultiplayerEventCode.SelectPitStopTyre);

		Confirm();
	}

	private void Confirm()
	{
		Game.Race.CmdSetPitState(m_driverIndex, m_selectedTyreType);
		EventRouter.Global.RouteEvent(MultiplayerEventCode.ConfirmPitStopTyre, m_driverIndex, m_selectedTyreType);

		Hide(false);
	}

	public void Hide(bool instant = false)
	{
		// When instant is set, the Instant trigger is set before Hide, so both triggers are
		// pending together.
		if (instant) { m_animator.SetTrigger("Instant"); }

		m_animator.SetTrigger("Hide");
		m_isVisible = false;
	}

	public void Show(bool instant = false)
	{
		var car = Game.Race.Cars.GetLocalPlayerCar(m_driverIndex);

		// With no car, a retired car or a car that has finished, the panel stays hidden and
		// m_isVisible stays false, so Toggle can show nothing.
		if ((car == null) || car.Retired || car.FinishedRace) { return; }

		if (instant) { m_animator.SetTrigger("Instant"); }

		m_animator.SetTrigger("Show");
		m_isVisible = true;

		UpdateTyresState(car);

		m_cancelParent.SetActive(car.PittingThisLap);

		m_softHighlight.SetActive(car.NextPitTyres == ETyreType.Soft);
		m_hardHighlight.SetActive(car.NextPitTyres == ETyreType.Hard);
		// When NextPitTyres is None, no highlight is active.
		m_wetHighlight.SetActive(car.NextPitTyres == ETyreType.Wet);

	}

	public void Toggle()
	{
		if (m_isVisible)
		{
			Hide();
		}
		else
		{
			Show();
		}
	}

	private void UpdateTyresState(ClientCar car)
	{
		float trackDistance = Game.Race.Track.Layout.TrackDistance;

		float softLow = car.GetTyreRangeMeters(ETyreType.Soft, EDrivingStyle.Conserve);
		float softOvertake = car.GetTyreRangeMeters(ETyreType.Soft, EDrivingStyle.Attack);
		float hardLow = car.GetTyreRangeMeters(ETyreType.Hard, EDrivingStyle.Conserve);
		float hardOvertake = car.GetTyreRangeMeters(ETyreType.Hard, EDrivingStyle.Attack);
		float wetLow = car.GetTyreRangeMeters(ETyreType.Wet, EDrivingStyle.Conserve);
		float wetOvertake = car.GetTyreRangeMeters(ETyreType.Wet, EDrivingStyle.Attack);

		ShowTyreRange(m_durabilitySoft, softLow, softOvertake, trackDistance);
		ShowTyreRange(m_durabilityHard, hardLow, hardOvertake, trackDistance);
		ShowTyreRange(m_durabilityWet, wetLow, wetOvertake, trackDistance);
	}

	private void ShowTyreRange(ZalnoviaText zalnoviaText, float low, float overtake, float trackDistance)
	{
		// Shows the attack range and then the conserve range, each floored to whole laps: a 5000 m
		// track with 12400 m and 17800 m gives "2-3".
		zalnoviaText.text = string.Format("{0}-{1}", Mathf.Floor(overtake / trackDistance), Mathf.Floor(low / trackDistance));
	}
}
