/*
 * Runs a ServerRace locally inside the client. CreateRace splits the loadout into player, optional
 * rival and AI teams, fills an initialization object, builds the race and returns its RaceReady
 * message. StartRace then ticks that race once per fixed update until it reports over. When it
 * finishes, used player boosts are consumed from the card inventory, and an easy race's result is
 * sent through BackendAPI.EndEasyRace. Race is static, so all instances share one race.
 */
using System.Collections;
using System.Linq;
using QuaroLia;
using QuaroLia.Messages;
using UnityEngine;

public class FakeServer : MonoBehaviour
{
    public enum LoadoutOverride
    {
        Normal,
        Min,
        Max,
    }
    
    
    public static F1TrackData PlayTrack;
    public static LoadoutOverride ForceLoadout = LoadoutOverride.Normal;


    public static ServerRace Race { get; private set; }

    [Range(0, 1)] public float ChanceOfPacketLossGap = 0f;
    public int PacketLossGapLength = 10;

    public void DestroyRace()
    {
        Race = null;
    }

    public QuaroLia.Messages.RaceReady CreateRace(GameRules rules, F1TrackData trackData, TrackLayout layout, Weather weather, CarStats[] loadoutStats,
            bool hasRival)
    {
       
        // Order decides roles: index 0 is the player, index 1 is the rival when hasRival, and the
        // rest are AI. Six entries with a rival give four AI; without a rival, five. A rival with
        // only one entry throws IndexOutOfRangeException.
        CarStats[] playerTeam = new CarStats[1] {loadoutStats[0]};
        int playerPosition = 0;
        CarStats[] rivalTeam;
        CarStats[] AiTeams;
        int rivalPosition = -1;
        if (hasRival)
        {
            rivalPosition = 1;
            rivalTeam = new CarStats[1] {loadoutStats[1]};
            AiTeams = loadoutStats.Skip(2).Take(loadoutStats.Length-2).ToArray();
        }
        else
        {
            rivalTeam = new CarStats[0];
            AiTeams = loadoutStats.Skip(1).Take(loadoutStats.Length-1).ToArray();
        }
        
        // One boost array for the single player team, with Owned taken from the card inventory for
        // each boost.
        var boosts = new BoostRaceData[1][];
        boosts[0] = Game.CardManager.GetAllBoostModifierData();
        foreach (BoostRaceData boost in boosts[0])
        {
            boost.Owned = Game.CardManager.GetCardRecordAmount(boost.Guid);
        }

        var myRaceData = new F1ServerRaceInitializationObject();
        myRaceData.AllowDebugCommands = true;
        myRaceData.LiveMatch = false;
        myRaceData.Series = Game.SeriesList.CurrentSeriesIndex;
        myRaceData.layout = layout;
        myRaceData.weather = weather;
        myRaceData.gameRules = rules;
        myRaceData.TrackData = trackData.ToServerTrackData();
        myRaceData.players = playerTeam;
        myRaceData.botRivals = rivalTeam;
        myRaceData.aiTeams = AiTeams;
        myRaceData.boosts = boosts;
        myRaceData.secrets = new string[2];
        myRaceData.PlayerNames[0] = Game.PlayerName;
        // Slot 1 gets a generated name; it and PlayerSocialIDs[1] become the opponent passed to
        // RaceReady.
        myRaceData.PlayerNames[1] = UserData.FakeUserName();

        Race = new ServerRace(myRaceData);
        Race.Init();
        // Subscribed after Init; OnRaceFinished removes itself once it has run.
        Race.OnRaceFinished += OnRaceFinished;

        var raceEvents = new QuaroLia.Messages.RaceReady(myRaceData.PlayerNames[1], myRaceData.PlayerSocialIDs[1],
            playerPosition, rivalPosition, trackData.GUID, trackData.NumberOfLaps,
            Race.GetTeamSetups());

        return raceEvents;
    }
    
    private void delayedInvoke(System.Action action)
    {
        StartCoroutine(invokeDelayEnumerator(action));
    }
    
    IEnumerator invokeDelayEnumerator(System.Action action)
    {
        // Waits a random 0.2–2 s in real time, unaffected by Time.timeScale.
        yield return new WaitForSecondsRealtime(Random.Range(0.2f, 2f));
        action();
    }

    public void StartRace()
    {
        StartCoroutine(runRace());
    }

    /// <summary>
    /// Needs CreateRace first, otherwise Race is null. It ticks once per physics step, so race pace
    /// follows the fixed timestep.
    /// </summary>
    IEnumerator runRace()
    {
        Race.Start();
        while (!Race.IsRaceOver())
        {
            Race.UpdateTick();
            yield return new WaitForFixedUpdate();
        }
    }


    void OnRaceFinished()
    {
        Debug.Log("Race finished");
        MarkOffUsedBoosts();
        if (Race.IsEasyRace)
        {
            ReportEasyRace();
        }
        Race.OnRaceFinished -= OnRaceFinished;
    }

    // An easy race's result goes to the backend (BackendAPI.EndEasyRace), as the dedicated server reports a match's
    private void ReportEasyRace()
    {
        ServerCar[] cars = Race.Cars.GetTeamCars(0);
        string[] boostsEquipped = new string[2];
        int[] boostsUsed = new int[2];
        for (int i = 0; i < boostsEquipped.Length; i++)
        {
            // Pads to two slots: with one car on team 0, slot 1 gets an empty guid and 0 uses,
            // meeting EndEasyRace's two-slot rule.
            BoostRaceData boost = i < cars.Length ? cars[i].Boost : null;
            boostsEquipped[i] = boost != null ? boost.Guid : string.Empty;
            boostsUsed[i] = boost != null ? boost.Used : 0;
        }
        // won is true only when team 0 wins; the score sent is team 0's.
        BackendAPI.EndEasyRace(Race.GetWinningTeam() == 0, Race.Cars.GetTeam(0).Score, boostsEquipped, boostsUsed);
    }

    private void MarkOffUsedBoosts()
    {
        var numCars = Race.Cars.NumCars;
        for (var i = 0; i < numCars; i++)
        {
            var thisCar = Race.Cars.GetCar(i);
            // Only player cars spend boosts from the inventory; rival and AI boosts are left
            // alone.
            if (thisCar.Type == ECarType.Player && null != thisCar.Boost)
            {
                var boostGuid = thisCar.Boost.Guid;
                var boostUsedAmount = thisCar.Boost.Used;
                Game.CardManager.ConsumeBoosts(boostGuid, boostUsedAmount);
            }
        }
    }
}
