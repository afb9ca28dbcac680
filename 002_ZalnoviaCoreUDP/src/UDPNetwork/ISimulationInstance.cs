/*
 * Defines the states a simulation instance reports and the contract it fulfils. The contract
 * covers init, start, stop and abort, a per-tick update with a frequency given in milliseconds,
 * its session handlers, a byte id and a service token.
 */
using System.Collections.Generic;
using Zalnovia.Core.UDP;

namespace Zalnovia.Core.UDP
{
    public enum SimulationInstanceState
    {
        ReadyToStart,
        Starting,
        Running,
        ReadyToStop,
        Stopping,
        ReadyToQuit,
        Abort,
        Setup,
        Active,
        SetupFailed,
        Closed
    }

    public interface ISimulationInstance
    {
        void Init();
        void Start();
        void Stop();
        void Abort();
        void UpdateTick();
        IList<ISessionMessageHandler> GetSessions();
        SimulationInstanceState GetState();
        int GetUpdateFrequencyInMilliseconds();

        /// <summary>
        /// The id is a byte, so it ranges from 0 to 255.
        /// </summary>
        void SetId(byte id);
        byte GetId();

        string ServiceToken { get; set; }
    }
}
