/*
 * Keeps a weekly division leaderboard inside the current save. CreateLeaderboard fills it with 99
 * generated rivals plus the player, sets a seven-day window, sorts by gold and saves. UpdateScores
 * recomputes rival gold from elapsed hours and rank, and ApplyPlayerWinnings adds to the player's
 * entry. Both re-sort, so a list index plus one is a position. Once HasEnded is true, Complete
 * moves the stored division index up or down by the division's promotion and relegation slots and
 * builds a new leaderboard. The division field is set only by LoadLeaderboard or
 * CreateLeaderboard, so one of them must run before Complete.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

[CreateAssetMenu(menuName = "F1/Prototype/Leaderboard Data")]
public class Leaderboard : ScriptableObject
{
	[SerializeField]
	private Divisions divisionLibrary;

	public DivisionsData[] Divisions => divisionLibrary.dataArray;

	private DivisionsData division;
	public DivisionsData CurrentDivisionsData => division;

	public List<LeaderboardEntry> GetEntries()
	{
		return EllaRiaManager<Save>.Current.m_leaderboard;
	}

	public static string GetDivisionName(int division)
	{
		return GetDivisionName((Division)division);
	}

	public static string GetDivisionName(Division division)
	{
		return Game.Localise($"DIVISION_{(int)division}_NAME");
	}

	/// <summary>
	/// Out-of-range indexes are logged and clamped instead of throwing; with five divisions, index
	/// 7 returns Divisions[4].
	/// </summary>
	public DivisionsData GetDivision(int index)
	{
		if (index < 0 || index >= Divisions.Length)
		{
			Debug.LogErrorFormat("Trying to get missing division {0}, clamping", index);
			index = Mathf.Clamp(index, 0, Divisions.Length -1);
		}

		return Divisions[index];
	}

	/// <summary>
	/// Returns null rather than throwing when the list is missing or the index is outside it.
	/// </summary>
	public LeaderboardEntry GetEntry(int index)
	{
		var list = GetEntries();

		if (list == null)
		{
			return null;
		}

		if (index < 0 || index >= list.Count)
		{
			return null;
		}

		return list[index];
	}

	/// <summary>
	/// Position is the 1-based index of the first entry flagged as the player, so it is only
	/// meaningful after Sort; returns -1 when no entry is flagged.
	/// </summary>
	public int GetPlayerPosition()
	{
		var list = GetEntries();
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i].m_isPlayer)
			{
				return i + 1;
			}
		}

		Debug.LogError("Couldn't find player in leaderboard");
		return -1;
	}

	public void LoadLeaderboard()
	{
		Division currentDivision = (Division)EllaRiaManager<Save>.Current.m_currentDivision;

		// Single throws unless exactly one library entry has the stored division, so each Division
		// value must appear once.
		division = divisionLibrary.dataArray.Single(x => x.DIVISION == currentDivision);
	}

	public void CreateLeaderboard(DivisionsData data)
	{
		// Generate new division ----

		List<LeaderboardEntry> newList = new List<LeaderboardEntry>();
		// Complete later uses this number directly as an index into dataArray, so the two agree
		// only when each entry's DIVISION equals its array position.
		EllaRiaManager<Save>.Current.m_currentDivision  = (int)data.DIVISION;
		division = data;
		// 99 rivals plus the player make 100 entries, all at zero gold; OrderByDescending is
		// stable, so after Sort the player stays last and the stored position is 100.
		for (int i = 0; i < 99; i++)
		{
			newList.Add(new LeaderboardEntry(UserData.FakeUserName(), 0, false));
		}

		newList.Add(new LeaderboardEntry(EllaRiaManager<Save>.Current.m_playerName, 0, true));
		EllaRiaManager<Save>.Current.m_leaderboard = newList;
		EllaRiaManager<Save>.Current.m_divisionStartTime = DateTime.Now;
		EllaRiaManager<Save>.Current.m_divisionEndTime = DateTime.Now + TimeSpan.FromDays(7);
		Sort();

		EllaRiaManager<Save>.Current.m_lastLeaderboardPosition = GetPlayerPosition();
		SaveManager.Save();
	}

	public void ApplyPlayerWinnings(int amount, int flags, int series)
	{
		// Position minus one gives the player's list index; a zero or negative amount leaves gold
		// unchanged but the list is still saved and re-sorted.
		int myIndex = GetPlayerPosition() - 1;

		if (amount > 0)
		EllaRiaManager<Save>.Current.m_leaderboard[myIndex].m_gold += amount;

		SaveManager.Save();
		Sort();
	}

	public void Complete()
	{
		// Nothing changes until the seven-day window has passed.
		if (!HasEnded)
		{
			return;
		}

		Debug.Log("Completed division");

		// Check what position you ended up in. if in the higher win area, promote.
		int position = GetPlayerPosition();

		// Promote
		if (division.Promotionslots > 0 && position <= division.Promotionslots)
		{
			if (EllaRiaManager<Save>.Current.m_currentDivision < divisionLibrary.dataArray.Length - 1)
			{
				EllaRiaManager<Save>.Current.m_currentDivision++;
			}
		}

		// Relegationslots works as the first relegated position: with 90, positions 90 to 100 drop
		// a division. If a position meets both tests, the index goes up and then down, so it ends
		// unchanged.
		if (division.Relegationslots > 0 && position >= division.Relegationslots)
		{
			// Relegate. Might be 0 for our bottom division (Which has no replacements to be relegated
			if (EllaRiaManager<Save>.Current.m_currentDivision > 0)
			{
				EllaRiaManager<Save>.Current.m_currentDivision--;
			}
		}

		// The index stays within 0 to Length-1 because both moves are bounded above.
		CreateLeaderboard(divisionLibrary.dataArray[EllaRiaManager<Save>.Current.m_currentDivision]);
	}

	public bool HasEnded
	{
		get
		{
			var time = DateTime.Now;
			// Compares local clock time with the stored end time, so changing the device clock
			// moves the end.
			return time >= EllaRiaManager<Save>.Current.m_divisionEndTime;
		}
	}

	private void Sort()
	{
		EllaRiaManager<Save>.Current.m_leaderboard = EllaRiaManager<Save>.Current.m_leaderboard.OrderByDescending(x => x.m_gold).ToList();
	}

	/// <summary>
	/// Rival gold is overwritten, not added to. The hourly rate is one point for each threshold
	/// above the rival's current index, times whole elapsed hours, times 20000. Index 0 gets 11,
	/// index 5 gets 7, index 69 gets 1 and 70 or more gets 0. After 3.9 hours, index 0 holds
	/// 11*3*20000 = 660000. The player's row is skipped but still takes up its index.
	/// </summary>
	public void UpdateScores()
	{
		var elapsedTime = DateTime.Now - EllaRiaManager<Save>.Current.m_divisionStartTime;
		int hours = (int)elapsedTime.TotalHours;

		for (int i = 0; i < EllaRiaManager<Save>.Current.m_leaderboard.Count; i++)
		{
			if (EllaRiaManager<Save>.Current.m_leaderboard[i].m_isPlayer)
			{
				continue;
			}

			int hourlyGoldEarned = 0;

			if (i < 70)
			{
				hourlyGoldEarned++;
			}

			if (i < 50)
			{
				hourlyGoldEarned++;
			}

			if (i < 40)
			{
				hourlyGoldEarned++;
			}

			if (i < 30)
			{
				hourlyGoldEarned++;
			}

			if (i < 20)
			{
				hourlyGoldEarned++;
			}

			if (i < 10)
			{
				hourlyGoldEarned++;
			}

			if (i < 6)
			{
				hourlyGoldEarned++;
			}

			if (i < 4)
			{
				hourlyGoldEarned++;
			}

			if (i < 3)
			{
				hourlyGoldEarned++;
			}

			if (i < 2)
			{
				hourlyGoldEarned++;
			}

			if (i < 1)
			{
				hourlyGoldEarned++;
			}

			hourlyGoldEarned *= hours;

			EllaRiaManager<Save>.Current.m_leaderboard[i].m_gold = hourlyGoldEarned * 20000;
		}

		Sort();
	}
}

/// <summary>
/// One leaderboard row; GetPlayerPosition finds the player's row through m_isPlayer.
/// </summary>
public class LeaderboardEntry
{
	/// <summary>
	/// Not set by the constructor, so it is null for entries built by CreateLeaderboard.
	/// </summary>
	public string m_zalnoviaUserId;
	public string m_playerName;
	public int m_gold;
	public bool m_isPlayer;

	public LeaderboardEntry(string name, int gold, bool isPlayer)
	{
		m_playerName = name;
		m_gold = gold;
		m_isPlayer = isPlayer;
	}
}
