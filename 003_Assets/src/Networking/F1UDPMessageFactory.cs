/*
 * Turns a payload type number and a byte reader back into a typed message object, the inverse of
 * each message's Serialize. Message types with a payload are built through their reader
 * constructors, which read the fields in serialized order. Types without a payload are built
 * empty. Anything the switch does not map comes back as null.
 */
using System;
using Zalnovia.Core.UDP;
using QuaroLia.Messages;

namespace QuaroLia
{
    public class F1UDPMessageFactory
        : Zalnovia.Core.UDP.UDPMessageFactory
    {
        public const byte c_ProtocolVersion = 1;
        public F1UDPMessageFactory ()
        {
        }

        /// <summary>
        /// The reader must be positioned at the start of this message's payload bytes.
        /// </summary>
        public UDPMessageBase DeserializeMessage(int messageType, ByteArrayReader reader)
        {
            // Numbers outside F1MessageTypes give null here instead of an undefined enum value.
            if (!Enum.IsDefined(typeof(F1MessageTypes), messageType))
            {
                return null;
            }

            switch ((F1MessageTypes)messageType)
            {
                // Messages with no payload use parameterless constructors, and the reader is left
                // unread.
                case F1MessageTypes.QualifyingPlayerLoaded:
                    return new QualifyingPlayerLoaded();

                case F1MessageTypes.QualifyingPlayerFinishedAnim:
                    return new QualifyingPlayerFinishedAnim();

                case F1MessageTypes.QualifyingSendOut:
                    return new QualifyingSendOut(reader);

                case F1MessageTypes.QualifyingPlayerReadyUp:
                    return new QualifyingPlayerReadyUp(reader);

                case F1MessageTypes.SetBoost:
                    return new SetBoost(reader);

                case F1MessageTypes.SetPitState:
                    return new SetPitState(reader);

                case F1MessageTypes.SetDrivingStyle:
                    return new SetDrivingStyle(reader);

                case F1MessageTypes.SetStartingTyres:
                    return new SetStartingTyres(reader);

                case F1MessageTypes.ForfeitRace:
                    return new ForfeitRace();

                case F1MessageTypes.QualifyingResults:
                    return new QualifyingResults(reader);

                case F1MessageTypes.QualifyingFinishCountdown:
                    return new QualifyingFinishCountdown(reader);

                case F1MessageTypes.RaceReady:
                    return new RaceReady(reader);

                case F1MessageTypes.RaceCountdown:
                    return new RaceCountDown(reader);

                case F1MessageTypes.RaceStarted:
                    return new RaceStarted();

                case F1MessageTypes.RaceFinished:
                    return new RaceFinished(reader);

                case F1MessageTypes.CarRemoved:
                    return new CarRemoved(reader);
    
                case F1MessageTypes.CarOutOfFuel:
                    return new CarOutOfFuel(reader);
    
                case F1MessageTypes.CarBrokenDown:
                    return new CarBrokenDown(reader);

                case F1MessageTypes.CarHasFinishedSector:
                    return new CarFinishedSector(reader);

                case F1MessageTypes.CarHasFinishedLap:
                    return new CarFinishedLap(reader);

                case F1MessageTypes.ServerTick:
                    return new ServerTick(reader);

                case F1MessageTypes.TyresChanged:
                    return new TyresChanged(reader);

                case F1MessageTypes.TyresChangeStart:
                    return new TyresChangeStart(reader);

                case F1MessageTypes.DrivingStyleChanged:
                    return new DrivingStyleChanged(reader);

                // Case labels and class names do not always match: ScheduleWeatherChange builds a
                // WeatherUpdate, and CarHasFinishedLap builds a CarFinishedLap.
                case F1MessageTypes.ScheduleWeatherChange:
                    return new WeatherUpdate(reader);

                case F1MessageTypes.ComponentBrokenDown:
                    return new ComponentBrokenDown(reader);

                case F1MessageTypes.RaceModeSync:
                    return new RaceModeSync(reader);

                case F1MessageTypes.PlayerSwappedForBot:
                    return new PlayerSwappedForBot();

                case F1MessageTypes.DebugMakeThisFinalLap:
                    return new DebugMakeThisFinalLap();

                case F1MessageTypes.DebugEndMatch:
                    return new DebugEndMatch(reader);

                case F1MessageTypes.DebugCarBreakdown:
                    return new DebugCarBreakdown(reader);

                // Defined types with no case, such as Redirect, also end here and give null, so
                // callers must check the result.
                default:
                    return null;
            }
        }
    }
}
