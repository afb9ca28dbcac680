using Zalnovia.Core.UDP;
using QuaroLia;

namespace Zalnovia.Core.NetworkProtocols
{
    public static class QuaroLiaProtocol
    {
        // Numbered as F1MessageTypes: F1UDPMessageFactory decodes a payload type by that enum.
        public enum MessageTypeEnum
        {
            QUALIFYING_RESULTS = F1MessageTypes.QualifyingResults,
            QUALIFYING_FINISH_COUNTDOWN = F1MessageTypes.QualifyingFinishCountdown,
            READY_TO_RACE = F1MessageTypes.RaceReady,
            RACE_COUNTDOWN = F1MessageTypes.RaceCountdown,
            RACE_START = F1MessageTypes.RaceStarted,
            RACE_FINISHED = F1MessageTypes.RaceFinished,
            SERVER_TICK = F1MessageTypes.ServerTick,
            TYRE_CHANGE_START = F1MessageTypes.TyresChangeStart,
            TYRES_CHANGED = F1MessageTypes.TyresChanged,
            DRIVING_STYLE_CHANGED = F1MessageTypes.DrivingStyleChanged,
            REMOVE_CAR = F1MessageTypes.CarRemoved,
            CAR_OUT_OF_FUEL = F1MessageTypes.CarOutOfFuel,
            CAR_FINISHED_SECTOR = F1MessageTypes.CarHasFinishedSector,
            WEATHER_UPDATE = F1MessageTypes.ScheduleWeatherChange,
            COMPONENT_BROKEN_DOWN = F1MessageTypes.ComponentBrokenDown,
            RACE_MODE_SYNC = F1MessageTypes.RaceModeSync,
            PLAYER_SWAPPED_FOR_BOT = F1MessageTypes.PlayerSwappedForBot,
            MATCHMAKE_REDIRECT = F1MessageTypes.Redirect,
        }
    }
}

namespace QuaroLia
{
    public enum F1ProtocolTypes
    {
        Game = ProtocolIds.QuaroLia,
    }
}

public enum EF1NetMessageType : ushort
{
    MSG_REDIRECT = UDPBaseMessageTypes.Redirect,
}
