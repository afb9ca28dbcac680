using System;
using QuaroLia;

// DataStructure for holding info about a team
public class TeamInfo
{
	public bool m_readyToStartQualifying;
	public bool m_readyToStartQualifyingCountdown;
	public bool m_qualifyingReadiedUp;
	public int m_index = -1;
	protected Team m_team;         // Team
	protected ICar[] m_cars;     // These are the cars represented by this team

	public TeamInfo(int teamIndex, Team team, ICar[] cars)
	{
		// At least one car is required: Type reads m_cars[0], and Score and HighestRaceRank walk
		// the array.
		if (cars == null || cars.Length == 0)
		{
			throw new ArgumentNullException("No cars passed into new TeamInfo for team " + team);
		}
		m_index = teamIndex;
		m_team = team;
		m_cars = cars;
		// Only the Player team starts not ready, and the countdown flag starts with the same
		// value.
		m_readyToStartQualifying = !(m_team == Team.Player); // The player is never "ready" because we control that manually
		m_readyToStartQualifyingCountdown = m_readyToStartQualifying;
		// Only Player and Rival teams start without being readied up for qualifying.
		m_qualifyingReadiedUp = !IsPlayerOrRival;
	}

	public QuaroLia.ECarType Type { get { return m_cars[0].Type; } }

	// Score accumulation by team

	public int Score // Get the summed total score for this team
	{
		get
		{
			int sum = 0;
			foreach (QuaroLia.ICar c in m_cars)
			{
				sum += c.Score;
			}
			return sum;
		}
	}

	public int HighestRaceRank // Get the highest ranked (ie. lowest numbered rank) car from the ECarRank enum which this team is responsible for.
	{
		get
		{
			// Starts at 99 so that any lower car rank replaces it. A lower number means a better
			// placed car.
			int rank = 99;
			foreach (QuaroLia.ICar c in m_cars)
			{
				if (c.RaceRank < rank) // Note: Races currently use the qualification rank for in-race comparison.
				{
					rank = (int)c.RaceRank;
				}
			}
			return rank;
		}
	}

	public int Index
	{
		get { return m_index; }
	}

	public Team Team
	{
		get { return m_team; }
	}

	public bool IsPlayerOrRival
	{
		get { return m_team == Team.Rival || m_team == Team.Player; }
	}

	public string Name
	{
		get { return GetTeamName(m_team); }
	}

	public static string GetTeamName(Team team)
	{
		// Any Team value without a case here, such as Player or Rival, throws, and so does Name.
		switch (team)
		{
			case Team.Mercedes:     return "Schaffner Industries";
			case Team.Ferrari:      return "Treviso Corsa";
			case Team.Redbull:      return "Kowloon Motors";
			case Team.Forceindia:   return "Sabia Bank";
			case Team.Williams:     return "Windsor Engineering";
			case Team.Renault:      return "Elan Sport";
			case Team.Tororosso:    return "Apex MTR";
			case Team.Haas:         return "High Octane";
			case Team.Mclaren:      return "Richards Racing";
			case Team.Sauber:       return "Vision Telecoms";
			case Team.Safety:       return "Safety";
		}
		throw new ArgumentException("No name defined for team " + team);
	}

	public ICar[] Cars
	{
		get { return m_cars; }
	}
}
