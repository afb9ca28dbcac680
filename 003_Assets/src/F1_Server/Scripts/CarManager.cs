/*
 * Keeps the ordered list of registered cars, where each car's list position is its car index, and
 * a derived list of teams built from them. SetUpTeams groups non-safety cars by TeamIndex into
 * TeamInfo entries. updateTeamRankings then reorders those entries by score, so rank lookups
 * follow list order. UpdateRaceRank and UpdateQualifyRanks write ranks back onto the cars, and the
 * rank lookup methods search the cars for those values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace QuaroLia
{
    public abstract class CarManager<T> : IEnumerable<T> where T : ICar
    {
        protected List<T> cars = new List<T>();
        protected List<TeamInfo> m_teamInfo = new List<TeamInfo>();

        protected CarManager() {}

        public int NumCars { get { return cars.Count; } }
        
        public int NumTeams { get { return m_teamInfo.Count; } }

        public IEnumerator<T> GetEnumerator()
        {
            return cars.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return cars.GetEnumerator();
        }

        /// <summary>
        /// The returned index is the car's position in the list; nothing here removes cars, so it
        /// stays valid for GetCar.
        /// </summary>
        public int RegisterCar(T car)
        {
            if (car == null)
            {
                throw new NullReferenceException();
            }
            else
            {
                int controllerIndex = cars.Count;
                cars.Add(car);
                return controllerIndex;
            }
        }

        public T GetCar(int carIndex)
        {
            if (carIndex < 0 || carIndex >= cars.Count)
            {
                throw new ArgumentOutOfRangeException("Invalid car index: " + carIndex);
            }
            else
            {
                return cars[carIndex];
            }
        }

        public void ForEach(Action<T> action)
        {
            for (int i = 0; i < cars.Count; i++)
            {
                action(cars[i]);
            }
        }

        public IEnumerable<TeamInfo> Teams { get { return m_teamInfo; } }

        public T[] GetTeamCars(int team)
        {
            List<T> teamCars = new List<T>();
            for (int i = 0; i < NumCars; i++)
            {
                T car = GetCar(i);
                if (car.TeamIndex == team)
                {
                    teamCars.Add(car);
                }
            }
            return teamCars.ToArray();
        }

        /// <summary>
        /// Returns the zero-based position in the current team order, whereas GetTeamRank returns a
        /// one-based rank.
        /// </summary>
        public TeamInfo GetTeamAtRank(int rank) { return m_teamInfo[rank]; }

        public TeamInfo GetTeam(int teamIndex)
        {
            foreach(TeamInfo info in m_teamInfo)
            {
                if (info.Index == teamIndex)
                {
                    return info;
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the team list from scratch, so any earlier ordering from updateTeamRankings is
        /// lost and must be redone. The safety car is left out, and each team's Team value is taken
        /// from its first registered car.
        /// </summary>
        public void SetUpTeams()
        {
            //group cars by teams:
            Dictionary<int, List<ICar>> teamMapping = new Dictionary<int, List<ICar>>();
            foreach (T car in cars)
            {
                if (!car.IsSafetyCar)
                {
                    if (!teamMapping.ContainsKey(car.TeamIndex))
                    {
                        teamMapping.Add(car.TeamIndex, new List<ICar>());
                    }
                    teamMapping[car.TeamIndex].Add(car);
                }
            }
            m_teamInfo = new List<TeamInfo>(teamMapping.Count);

            //construct new team info for each team:
            foreach (KeyValuePair<int, List<ICar>> pair in teamMapping)
            {
                int teamIndex = pair.Key;
                List<ICar> teamCars = pair.Value;
                TeamInfo newTeamInfo = new TeamInfo(teamIndex, teamCars[0].Team, teamCars.ToArray());
                m_teamInfo.Add(newTeamInfo);
            }
        }

        public int GetTeamRank(int teamIndex)
        {
            for(int i=0; i < m_teamInfo.Count; i++)
            {
                if(m_teamInfo[i].Index == teamIndex)
                {
                    return i + 1;
                }
            }
            // 99 is returned for a team index not in the list.
            return 99;
        }

        public void updateTeamRankings()
        {
            // Higher Score sorts first. On equal scores, the team whose first two cars have the
            // lower summed RaceRank wins, e.g. ranks 2+3=5 beat 1+6=7. The tie-break reads Cars[0]
            // and Cars[1], so it expects at least two cars per team.
            m_teamInfo.Sort((a, b) =>
            {
                if(a.Score == b.Score)
                {
                    //return the first place team instead.
                    return (a.Cars[0].RaceRank + a.Cars[1].RaceRank).CompareTo(b.Cars[0].RaceRank + b.Cars[1].RaceRank);
                }
                else
                {
                    return b.Score.CompareTo(a.Score);
                }
            });
        }

        public int GetNumCarsWantingToPitForTeam(int team)
        {
            int num = 0;
            for (int i = 0; i < NumCars; i++)
            {
                var car = GetCar(i);
                if(car != null)
                {
                    if(car.TeamIndex == team)
                    {
                        if(car.PittingThisLap)
                        {
                            num++;
                        }
                    }
                }
            }
            return num;
        }

        public int GetPlayerCarIndex(ECarType carType, int driverIndex)
        {
            // driverIndex selects the first or second car of the given type in registration order;
            // e.g. matches at list positions 2 and 5 give 5 for driverIndex 1, and -1 is returned
            // when there are fewer matches.
            if(driverIndex < 0 || driverIndex > 1)
            {
                throw new ArgumentOutOfRangeException("Player only has 2 cars, tried to get player car " + driverIndex);
            }

            int startIndex = 0;
            for (int i = 0; i < NumCars; i++)
            {
                if (cars[i].Type == carType)
                {
                    if(startIndex++ == driverIndex)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }


        public void UpdateRaceRank()
        {
            List<int> sortedCarIndices = new List<int>(NumCars);
            // Only non-safety cars still racing are ranked, furthest TrackDistance first. Each is
            // then fetched by its CarIndex through GetCar, so CarIndex must equal its registration
            // position.
            sortedCarIndices = cars.Where(c => c.Type != ECarType.SafetyCar && !c.FinishedRace).OrderByDescending(c => c.TrackDistance).Select(c => c.CarIndex).ToList();
            int firstCarDistanceDone = 0;
            // Finished cars keep their rank and the highest of those becomes the offset, so with
            // finishers on 1 and 2 the running cars are ranked 3, 4 and onward.
            foreach (T car in cars)
            {
                if(car.FinishedRace && car.RaceRank > firstCarDistanceDone)
                {
                    firstCarDistanceDone = car.RaceRank;
                }
            }

            for (int i = 0; i < sortedCarIndices.Count; i++)
            {
                T car = GetCar(sortedCarIndices[i]);
                if(car != null)
                {
                    car.RaceRank = firstCarDistanceDone + 1 + i;
                }
            }
        }

        public void UpdateQualifyRanks()
        {
            // The lowest best qualifying lap time ranks first, with higher LapProgress breaking
            // ties; the safety car is skipped and keeps its ranks.
            var orderedCars = cars
                .Where(c => c.Type != ECarType.SafetyCar)
                .OrderBy(c => c.BestQualifyingLapTime)
                .ThenByDescending(c => c.LapProgress);
            int num = 1;
            foreach (T car in orderedCars)
            {
                int rank = num;
                // Both ranks are set to the same one-based value, so race order starts out as
                // qualifying order.
                car.RaceRank = rank;
                car.QualifyingRank = rank;
                num++;
            }
        }

        /// <summary>
        /// Returns the first match in registration order, or the default of T (null for reference
        /// types) when none matches.
        /// </summary>
        public T TryGetCar(Predicate<T> predicate)
        {
            foreach (T car in cars)
            {
                if (predicate(car))
                {
                    return car;
                }
            }
            return default(T);
        }

		public T GetSafetyCar()
		{
			foreach (T car in cars)
			{
				if (car.IsSafetyCar)
				{
					return car;
				}
			}
			return default(T);
		}

        public T GetCarAtQualifyingRank(int rank)
        {
            return TryGetCar(x =>
            {
                return x.QualifyingRank == rank;
            });
        }

        public T GetCarAtRaceRank(int rank)
        {
            return TryGetCar(x =>
            {
                return x.RaceRank == rank;
            });
        }

        /// <summary>
        /// Unlike TryGetCar, a missing team/driver pair throws instead of returning a default.
        /// </summary>
        public T GetCar(int teamIndex, int driverIndex)
        {
            foreach(T car in cars)
            {
                if(car.TeamIndex == teamIndex && car.DriverIndex == driverIndex)
                {
                    return car;
                }
            }

            throw new NullReferenceException($"No car controller found for team {teamIndex}, driver {driverIndex}");
        }
    }
}
