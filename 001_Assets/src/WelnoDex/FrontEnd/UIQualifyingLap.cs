/*
 * Holds inspector references for one qualifying lap row's lap, tyre icon, aero, gears and gap,
 * with no behaviour of its own.
 */
using UnityEngine;

public class UIQualifyingLap : MonoBehaviour
{
	[SerializeField] private ZalnoviaText m_lap = null;
	[SerializeField] private UITyreIcon m_tyreIcon = null;
	[SerializeField] private ZalnoviaText m_aero = null;
	[SerializeField] private ZalnoviaText m_gears = null;
	[SerializeField] private ZalnoviaText m_gap = null;

}
