/*
 * Asset holding the settings for a local race: custom rules, candidate tracks, whether a rival is
 * present, team loadouts, and multipliers for player, AI and rival driver and component stats.
 * Each multiplier defaults to 1, which leaves stats unchanged.
 */
using UnityEngine;

[CreateAssetMenu]
public class LocalRaceConfig : ScriptableObject
{
	public F1GameRulesData CustomRules;
	public F1TrackData[] Tracks;
	public bool HasRival;
	public TeamLoadout[] m_loadouts;

	[Header("Stats Modifiers")]
	[Tooltip("Modify all the Player Driver stats by this value")]
	public float m_playerDriverStatsModifier = 1f;
	[Tooltip("Modify all the Player Component stats by this value")]
	public float m_playerComponentsStatsModifier = 1f;
	[Tooltip("Modify all the AI Driver stats by this value")]
	public float m_aiDriverStatsModifier = 1f;
	[Tooltip("Modify all the AI Component stats by this value")]
	public float m_aiComponentsStatsModifier = 1f;
	[Tooltip("Modify all the Rival Driver stats by this value")]
	public float m_rivalDriverStatsModifier = 1f;
	[Tooltip("Modify all the Rival Component stats by this value")]
	public float m_rivalComponentsStatsModifier = 1f;

	/// <summary>
	/// The int overload of UnityEngine.Random.Range excludes the maximum, so any index from 0 to
	/// Length-1 can be picked; an empty array makes Range return 0 and the lookup throw.
	/// </summary>
	public F1TrackData GetRandomTrack()
	{
		return Tracks[Random.Range(0, Tracks.Length)];
	}
}
