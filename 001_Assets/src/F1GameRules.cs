/*
 * Publishes the rules asset assigned in the inspector through static accessors, and forwards a
 * static rank-to-score lookup to that asset.
 */
using UnityEngine;

public class F1GameRules : MonoBehaviour
{
	public F1GameRulesData GameRules;
	private static F1GameRules m_instance;
	private F1GameRulesData m_defaultRules;

	public const int k_driverMaxAttributeValue = 100;
	public const int k_componentMaxAttributeValue = 300;
	public const int k_playersInDivision = 100;
	/// <summary>
	/// Evaluates to 604800, the number of seconds in seven days.
	/// </summary>
	public const int k_leaderboardDuration = 7 * 24 * 3600;

	public static F1GameRulesData RulesUnity
	{
		get => m_instance.GameRules;
	}

	public static QuaroLia.GameRules Rules
	{
		get => m_instance.GameRules.Data;
	}

	public static F1GameRules Instance
	{
		get => m_instance;
		set => m_instance = value;
	}

	/// <summary>
	/// Every static accessor dereferences m_instance, so none works before this Awake runs; a later
	/// Awake replaces the instance.
	/// </summary>
	void Awake ()
	{
		m_instance = this;
		m_defaultRules = GameRules;
	}

	public static int GetScoreForRank (int rank)
	{
		return m_instance.GameRules.GetScoreForRank(rank);
	}
}
