/*
 * Client side of a UDP session: wraps a ZalnoviaUDPClient, keeps only incoming messages tagged
 * with this session's ID, and sends the base handler's queued messages. Redirect messages trigger
 * a callback. Messages that require proof of identity are checked by decrypting their proof with
 * the session secret.
 */
using Zalnovia.Core.UDP;
using System;
using System.Collections.Generic;
using System.Text;

public class ClientSessionMessageHandler : DefaultSessionMessageHandler, IUDPConnectionManager
{
    private ZalnoviaUDPClient client;
    private Action onRedirect;

    public ClientSessionMessageHandler(SessionInfo info, Action OnRedirect) : base(info)
    {
        this.onRedirect = OnRedirect;
    }

    /// <summary>
    /// Creates the UDP client, so it must run before Start, Receive, Send or Stop.
    /// </summary>
    public void Init(int protocolPort, ProtocolIds protId, UDPMessageFactory messageFactory)
    {
        client = new ZalnoviaUDPClient();
        client.Init(protocolPort, protId, messageFactory);
    }

    public void Receive()
    {
        var messages = client.GetMessages();
        foreach (var recievedMsg in messages)
        {
            //skip messages that don't relate to this session
            if (recievedMsg.message.Header.sessionID != sessionInfo.sessionID)
                continue;

            ReceiveMessage(recievedMsg);
        }
    }

    public void Send()
    {
        IList<UDPMessageBase> messagesToSend= GetMessagesToSend();

        if (messagesToSend.Count == 0)
            return;

        var info = GetSessionInfo();

        foreach (var message in messagesToSend)
        {
            // Each message is sent with the same session info, fetched once per call.
            client.Send(message, info);
        }
        
    }

    public void Start()
    {
        client.Start();
    }

    public void Stop()
    {
        client.Stop();
    }

    public override void ProccessBaseCommand(ReceivedMessage messageBase)
    {
        // The redirect callback runs before the base class processes the same message.
        if(messageBase.message.GetMessagePayloadType() == (ushort)EF1NetMessageType.MSG_REDIRECT)
        {
            this.onRedirect();
        }
        base.ProccessBaseCommand(messageBase);
    }

    public override bool ValidateMessage(ReceivedMessage messageBase)
    {
        if (!messageBase.message.RequiresProofOfIdentity())
            return true;

        if (this.sessionInfo.secret == String.Empty || this.sessionInfo.secret == null)
            return true;
        
        // The key is the ASCII secret with dashes removed; the 16-byte IV holds the ASCII server
        // ID at offset 0 and again at offset 8, with zeros elsewhere.
        byte[] secretBytes = Encoding.ASCII.GetBytes(this.sessionInfo.secret.Replace("-", string.Empty));
        byte[] remoteServerIDAsBytes = Encoding.ASCII.GetBytes(SessionInfo.serverId);
        byte[] iv = new byte[16];
        Array.Copy(remoteServerIDAsBytes, iv, remoteServerIDAsBytes.Length);
        Array.Copy(remoteServerIDAsBytes, 0, iv, 8, remoteServerIDAsBytes.Length);
        

        byte[] decrypted = AESCrypto.AES_Decrypt(messageBase.message.Header.proof, secretBytes, iv);

        if(decrypted.Length == 0)
        {
            //authentication failed!
            return false;
        }

        // The first four decrypted bytes, read as an integer, must equal the header's sequence
        // number for the message to pass.
        UInt32 decodedSequence = (UInt32)BitConverter.ToInt32(decrypted, 0);
        if (decodedSequence != messageBase.message.Header.sequence)
        {
            Console.WriteLine($"Failed to prove identity! Expected {decodedSequence} to be {messageBase.message.Header.sequence}");
            return false;
        }

        return true;
    }

}
