/*
 * Describes one race weekend as serialized, inspector-edited data: five fixed rounds, each a time
 * window with its races, plus selectable difficulties with their costs and prize lists. The
 * current round is worked out on each read by testing the rounds' windows against the clock in a
 * fixed order. The next round, the round data and the localisation key all derive from that
 * result, so none of it is stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class RaceWeekendData
{
    [Serializable]
    public class Round
    {
        /// <summary>
        /// Both dates are offsets in seconds added to the clock at the moment they are read, so
        /// each read gives a new value; with StartDateSeconds -3600 and EndDateSeconds 3600 the
        /// round counts as running on every check.
        /// </summary>
        public int StartDateSeconds;
        public int EndDateSeconds;
        public List<RoundRace> Races;

        public int NumberOfRaces => Races.Count;
        public bool HasStarted => DateTime.Now >= StartDate;

        public DateTime StartDate => DateTime.Now.Add(new TimeSpan(0, 0, 0, StartDateSeconds));
        public DateTime EndDate => DateTime.Now.Add(new TimeSpan(0, 0, 0, EndDateSeconds));
    }
    
    [Serializable]
    public class RoundRace
    {
        public F1TrackData Track;
    }

    [Serializable]
    public class Difficulty
    {
        public LocalisationKeysClass Name;
        public Sprite Icon;
        
        [Header("Rewards")]
        public int EntryFee;
        public int PricePerRace;
        public int WinningPerRace;
        public List<Prize> Prizes;
    }
    
    /// <summary>
    /// One prize entry can carry a crate with card counts, up to two boosts given by GUID with
    /// their counts, and a coin amount, all in the same object.
    /// </summary>
    [Serializable]
    public class Prize
    {
        [Header("Crate Prizes")]
        public Crate.Type Crate;
        public int TotalCards;
        public int RareCards;
        public int EpicCards;

        [Header("Boost Prizes")]
        public string Boost1Guid;
        public int Boost1Count;
        public string Boost2Guid;
        public int Boost2Count;
        
        [Header("Tyre Pack")]
        public int Coins;
    }
    
    public bool IsVisible;

    [Header("Info")]
    public string Name;
    public Sprite Logo;
    public Sprite Header;
    public Sprite Track;
    
    [Header("Rounds")]
    public Round Qualifying1Round;
    public Round Qualifying2Round;
    public Round Qualifying3Round;
    public Round OpeningRound;
    public Round AllOutRound;
    
    [Header("Difficulties")]
    public Difficulty[] Difficulties;
    
    public bool IsStarted => CurrentRoundData != null;
    
    public DateTime StartDate => Qualifying1Round.StartDate;

    /// <summary>
    /// The score is the user object's hash code folded into 0–299: a hash of -1234 gives -1234 %
    /// 300 = -34, and the absolute value makes it 34.
    /// </summary>
    public int GetPlayerScore(UserData userData)
    {
        return Mathf.Abs(userData.GetHashCode() % 300);
    }


    /// <summary>
    /// Indexes Difficulties with the difficulty stored on the current save, so a saved value
    /// outside the array throws IndexOutOfRangeException.
    /// </summary>
    public Difficulty PlayerSelectedDifficulty => Difficulties[EllaRiaManager<Save>.Current.m_raceWeekendDifficulty];
    public bool IsQualifyingRound => CurrentRound == ERaceWeekendRound.Qualifying1 || CurrentRound == ERaceWeekendRound.Qualifying2 || CurrentRound == ERaceWeekendRound.Qualifying3;
    
    public ERaceWeekendRound CurrentRound
    {
        get
        {
            var time = DateTime.Now;

            // Windows are half-open, start inclusive and end exclusive, and are tested in this
            // order, so where two windows overlap the earlier round in the list wins; outside
            // every window the result is None.
            if (time >= Qualifying1Round.StartDate && time < Qualifying1Round.EndDate)
                return ERaceWeekendRound.Qualifying1;

            if (time >= Qualifying2Round.StartDate && time < Qualifying2Round.EndDate)
                return ERaceWeekendRound.Qualifying2;

            if (time >= Qualifying3Round.StartDate && time < Qualifying3Round.EndDate)
                return ERaceWeekendRound.Qualifying3;

            if (time >= OpeningRound.StartDate && time < OpeningRound.EndDate)
                return ERaceWeekendRound.Opening;

            if (time >= AllOutRound.StartDate && time < AllOutRound.EndDate)
                return ERaceWeekendRound.AllOut;
            
            return ERaceWeekendRound.None;
        }
    }

    public ERaceWeekendRound NextRound
    {
        get
        {
            // Every qualifying round leads to the Opening round and Opening leads to AllOut;
            // AllOut and None have no successor, which makes NextRoundData null.
            switch (CurrentRound)
            {
                case ERaceWeekendRound.Qualifying1: return ERaceWeekendRound.Opening;
                case ERaceWeekendRound.Qualifying2: return ERaceWeekendRound.Opening;
                case ERaceWeekendRound.Qualifying3: return ERaceWeekendRound.Opening;
                case ERaceWeekendRound.Opening: return ERaceWeekendRound.AllOut;
                default: return ERaceWeekendRound.None;
            }
        }
    }
    
    public Round CurrentRoundData => GetRound(CurrentRound);
    public Round NextRoundData => GetRound(NextRound);

    public Round GetRound(ERaceWeekendRound round)
    {
        switch (round)
        {
            case ERaceWeekendRound.Qualifying1: return Qualifying1Round;
            case ERaceWeekendRound.Qualifying2: return Qualifying2Round;
            case ERaceWeekendRound.Qualifying3: return Qualifying3Round;
            case ERaceWeekendRound.Opening: return OpeningRound;
            case ERaceWeekendRound.AllOut: return AllOutRound;
            default: return null;
        }
    }
    
    public LocalisationKeys CurrentRoundLocKey
    {
        get
        {
            // All three qualifying rounds share one localisation key.
            switch (CurrentRound)
            {
                case ERaceWeekendRound.Qualifying1:
                case ERaceWeekendRound.Qualifying2:
                case ERaceWeekendRound.Qualifying3:
                    return LocalisationKeys.RACE_WEEKEND_QUALIFYING_ROUND;
                case ERaceWeekendRound.Opening:
                    return LocalisationKeys.RACE_WEEKEND_OPENING_ROUND;
                case ERaceWeekendRound.AllOut:
                    return LocalisationKeys.RACE_WEEKEND_ALL_OUT_ROUND;
                default:
                    return LocalisationKeys.None;
            }
        }
    }
    
}
