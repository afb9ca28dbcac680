using Zalnovia.Core.UDP;

namespace QuaroLia
{
    // A client that only answers what the server waits for: loaded after RaceReady, lap watched after QualifyingResults.
    public class DummyClient : IClientNetworkReceiver
    {
        public bool NeedsToSendReadyMessage;
        public bool NeedsToSendLapWatchedMessage;

        private ushort m_id;

        public DummyClient(ushort id)
        {
            m_id = id;
        }

        public int PlayerTeamIndex
        {
            get { return m_id; }
        }

        public void HandleNetworkMessage(UDPMessageBase request)
        {
            switch ((F1MessageTypes)request.GetMessagePayloadType())
            {
                case F1MessageTypes.RaceReady:
                    NeedsToSendReadyMessage = true;
                    break;
                case F1MessageTypes.QualifyingResults:
                    NeedsToSendLapWatchedMessage = true;
                    break;
            }
        }
    }
}
