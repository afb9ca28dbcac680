/*
 * Runs one session between the UDP socket layer and the application. ReceiveMessage checks each
 * message through the subclass's ValidateMessage and follows the sender's endpoint. It passes the
 * header to SessionInfo.TrackReceive and fires the MessageHandle of each acknowledged sequence.
 * Protocol-0 messages are handled internally; other messages are kept as the newest unreliable
 * update per payload type or as a list of reliable commands, and GetReceivedMessages drains them.
 * On the sending side, queued messages get a header and are held until GetMessagesToSend drains
 * them. That method also resends timed-out reliables and lets the updates (or a keep-alive ping)
 * out once per update interval. Only the send-side collections are locked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Zalnovia.Core.UDP
{
    public abstract class DefaultSessionMessageHandler : ISessionMessageHandler, IBackendSessionMessageHandler, IFrontendSessionMessageHandler
    {
        public DefaultSessionMessageHandler(SessionInfo info)
        {
            sessionInfo = info;
        }

        public void ReceiveMessage(ReceivedMessage message)
        {
            if (!ValidateMessage(message))
            {
                //Not a valid message, ignore it
                return;
            }

                

            long currentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

            // The session follows whatever endpoint its latest valid message came from, so a peer
            // that changes address or port keeps its session. IPEndPoint has no != overload, so
            // this compares references.
            if (message.endpoint != sessionInfo.remoteAddress)
            {
                sessionInfo.remoteAddress = message.endpoint;
            }


            // The acks in the header may confirm reliable messages we sent. TrackReceive returns
            // only sequences that were still waiting in sentMessages.
            currentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            //== Update session information, generate ack messages for reliables and ack's!
            uint[] acknowledged = sessionInfo.TrackReceive(currentTime, message.message.Header);


            // Handles are keyed by the sequence their message was sent with. Each one is marked
            // received once and then removed.
            for (int i = 0; i < acknowledged.Length; i++)
            {
                if (messageHandles.ContainsKey(acknowledged[i]))
                {
                    messageHandles[acknowledged[i]].OnConfirmReceived();
                    messageHandles.Remove(acknowledged[i]);
                }
            }

            // Protocol id 0 is reserved for base messages such as redirect and ping. They are
            // consumed here and never show up in GetReceivedMessages.
            if (message.message.Header.protocolId == 0)
            {
                ProccessBaseCommand(message);
            }
            else
            {
                currentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                if (message.message.GetUDPMessageType() == UDPMessageBase.UDPMessageBaseType.Unreliable)
                {
                    if (updateReceivedMessageReccency.ContainsKey(message.message.GetMessagePayloadType()))
                    {
                        //If this doesn't get kicked in, it means that the message is either corrupt (duplicate), or sent in the wrong order.
                        //Will lose a tick, but just generally ignore
                        if (message.message.Header.sequence > updateReceivedMessageReccency[message.message.GetMessagePayloadType()])
                        {
                            updateReceivedMessageReccency[message.message.GetMessagePayloadType()] = message.message.Header.sequence;
                            updateReceivedMessages[message.message.GetMessagePayloadType()] = message.message;
                        }
                    }
                    else
                    {
                        updateReceivedMessageReccency.Add(message.message.GetMessagePayloadType(), message.message.Header.sequence);
                        updateReceivedMessages.Add(message.message.GetMessagePayloadType(), message.message);
                    }
                }
                else
                {
                    // Reliable messages are all kept, in arrival order.
                    recievedCommandMessages.Add(message.message);
                }
            }
        }

        public bool QueueSendMessage(UDPMessageBase originalMessage)
        {
            if (sessionInfo.remoteAddress == null)
            {
                return false;
            }

            if (originalMessage == null)
            {
                return false;
            }

            // This lock also guards toSendCommandMessages, which GetMessagesToSend reads under the
            // same lock.
            lock (updateToSendMessages)
            {
                UDPMessageBase toSend = originalMessage.Clone() as UDPMessageBase;
                toSend.CreateHeader(sessionInfo);

                if (toSend.GetUDPMessageType() == UDPMessageBase.UDPMessageBaseType.Unreliable)
                {
                    //Overrides the existing update, we only process it once.
                    updateToSendMessages[toSend.GetMessagePayloadType()] = toSend;
                }
                else
                {
                    toSendCommandMessages.Add(toSend);
                }

                return true;
            }
        }

        public MessageHandle QueueSendMessageWithHandle(UDPMessageBase originalMessage)
        {
            if (sessionInfo.remoteAddress == null)
            {
                return null;
            }

            if (originalMessage == null)
            {
                return null;
            }

            lock (updateToSendMessages)
            {
                UDPMessageBase toSend = originalMessage.Clone() as UDPMessageBase;
                MessageHandle handle = new MessageHandle();
                toSend.CreateHeader(sessionInfo);
                // CreateHeader has just given the clone its sequence. The handle is keyed by that
                // sequence, so the matching ack in ReceiveMessage can find it.
                handle.MessageSequence = toSend.Header.sequence;
                messageHandles.Add(handle.MessageSequence, handle);



                if (toSend.GetUDPMessageType() == UDPMessageBase.UDPMessageBaseType.Unreliable)
                {
                    //Overrides the existing update, we only process it once.
                    updateToSendMessages[toSend.GetMessagePayloadType()] = toSend;
                }
                else
                {
                    toSendCommandMessages.Add(toSend);
                }

                return handle;
            }
        }

        public IList<UDPMessageBase> GetReceivedMessages()
        {
            List<UDPMessageBase> combinedList = new List<UDPMessageBase>();
            // Commands come first, in arrival order, followed by at most one update per payload
            // type.
            combinedList.AddRange(recievedCommandMessages);
            recievedCommandMessages.Clear();

            //Fetching the most recent elements from each update type, if there are any.
            //The commands are then reset - they are only meant to be processed one time!
            foreach (var element in updateReceivedMessages.Values)
            {
                combinedList.Add(element);

            }

            updateReceivedMessages.Clear();
            // Clearing the recency map lets the next update of any sequence through, because
            // nothing is left to compare against.
            updateReceivedMessageReccency.Clear();
            return combinedList;
        }

        public IList<UDPMessageBase> GetMessagesToSend()
        {
            List<UDPMessageBase> combinedList = new List<UDPMessageBase>();

            lock (updateToSendMessages)
            {
                // With no known peer, the call returns empty and leaves every queue untouched.
                if (sessionInfo.remoteAddress == null)
                {
                    return combinedList;
                }

                combinedList.AddRange(toSendCommandMessages);
                toSendCommandMessages.Clear();

                //Resend messages
                var typesToRemove = new List<uint>();
                // Example: with retryTimeout 1000, a message sent at 5000 is resent once the clock
                // passes 6000. It gets a fresh header here, and Send's TrackSent files it again
                // under its new sequence if it should retry.
                foreach (var message in sessionInfo.sentMessages)
                {
                    if (message.Value.timeSent + sessionInfo.retryTimeout < DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())
                    {
                        //We HAVE to resend it!
                        UDPMessageBase toResend = message.Value.message;
                        toResend.CreateHeader(sessionInfo);
                        combinedList.Add(toResend);
                        typesToRemove.Add(message.Key);
                    }
                }

                for (int i = 0; i < typesToRemove.Count; i++)
                {
                    // Removal waits until after the loop because a SortedDictionary can't change
                    // while it is being enumerated.
                    sessionInfo.sentMessages.Remove(typesToRemove[i]);
                }


                //Send Updates

                long frequency = sessionInfo.updateFrequnecyInMilliseconds;
                long currentTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
#region
                // The first call always sends because timeLastUpdateSent is still 0. After that,
                // updates go out when the stopwatch plus the carried overshoot reaches the
                // interval.
                if (sendTimer.ElapsedMilliseconds + accumulatedWait >= frequency || sessionInfo.timeLastUpdateSent == 0)
                {
                    if (sessionInfo.timeLastUpdateSent != 0)
                    {
                        // This carries the overshoot forward. Example: with frequency 33, elapsed
                        // 40 and accumulatedWait 0, accumulatedWait becomes 7, so the next send
                        // fires at 26 ms elapsed.
                        accumulatedWait = Math.Abs(frequency - (sendTimer.ElapsedMilliseconds + accumulatedWait));
                    }

                    if (updateToSendMessages.Count > 0)
                    {
                        foreach (var element in updateToSendMessages.Values)
                        {
                            combinedList.Add(element);

                        }
                    }
                    else
                    {
                        // A tick with no updates still sends a ping, which keeps the peer's
                        // timeLastReceived fresh.
                        UDPBasePingMessage ping = new UDPBasePingMessage();
                        ping.CreateHeader(sessionInfo);
                        combinedList.Add(ping);

                        //Signal we are alive! We have no input to send, so it's time to send a ping
                    }

                    // Clearing means each queued update is sent at most once. A later
                    // QueueSendMessage is needed to send it again.
                    updateToSendMessages.Clear();
                    sessionInfo.timeLastUpdateSent = currentTime;
                    sendTimer.Restart();
                }

#endregion
            }

            return combinedList;
        }

        public SessionInfo GetSessionInfo()
        {
            return sessionInfo;
        }

        public virtual void Update()
        {

        }

        public bool ShouldUnregister { get; set; }
        public abstract bool ValidateMessage(ReceivedMessage messageBase);

        protected SessionInfo sessionInfo;

        /// <summary>
        /// Keyed by the sequence each handled message was sent with, and removed once that sequence
        /// is acknowledged.
        /// </summary>
        protected Dictionary<uint, MessageHandle> messageHandles = new Dictionary<uint, MessageHandle>();

        /// <summary>
        /// Holds one pending update per payload type, and a newer queue call overwrites the older
        /// one. It also serves as the send-side lock object.
        /// </summary>
        protected Dictionary<int, UDPMessageBase> updateToSendMessages = new Dictionary<int, UDPMessageBase>(); //Could make 2D for combining multiple messages on the same type, but its not very useful at the moment.
        IList<UDPMessageBase> toSendCommandMessages = new List<UDPMessageBase>();


        /// <summary>
        /// Holds the newest accepted sequence per payload type, used to drop stale or duplicate
        /// unreliable updates until the next drain.
        /// </summary>
        protected Dictionary<int, uint> updateReceivedMessageReccency = new Dictionary<int, uint>();
        protected Dictionary<int, UDPMessageBase> updateReceivedMessages = new Dictionary<int, UDPMessageBase>();
        IList<UDPMessageBase> recievedCommandMessages = new List<UDPMessageBase>();

        Stopwatch sendTimer = new Stopwatch();
        long accumulatedWait = 0;

        public virtual void ProccessBaseCommand(ReceivedMessage messageBase)
        {
            if (messageBase.message.GetMessagePayloadType() == 3 /*Redirect type*/)
            {
                var redirectMessage = messageBase.message as UDPBaseRedirectMessage;
                sessionInfo.playerId = redirectMessage.playerId;
                sessionInfo.sessionID = redirectMessage.instanceId;
                // serverId is static on SessionInfo, so a redirect changes it for every session in
                // the process. ServerSessionMessageHandler.ValidateMessage derives its IV from
                // that shared value.
                SessionInfo.serverId = redirectMessage.serverId.ToCharArray();
                sessionInfo.updateFrequnecyInMilliseconds = (int)redirectMessage.newMillisecondSendRate;
            }
        }
    }
}
