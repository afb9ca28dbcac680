using System;
using System.Text;

namespace Zalnovia.Core.UDP
{
    public class ServerSessionMessageHandler : DefaultSessionMessageHandler
    {
        public ServerSessionMessageHandler(SessionInfo info) : base(info)
        {
        }



        /// <summary>
        /// Accepts a message when it needs no proof or no secret is set. Otherwise the proof must
        /// decrypt to the header's sequence.
        /// </summary>
        public override bool ValidateMessage(ReceivedMessage messageBase)
        {
            if (!messageBase.message.RequiresProofOfIdentity())
            {
                //App says we don't care! 
                return true;
            }

            if (sessionInfo.secret == "" || sessionInfo.secret == null)
            {
                //We have no (client) secret, so we don't care - this is just for checking who it is at the end of the day.
                return true;
            }


            //Needs to be a 32 byte key
            byte[] key = System.Text.Encoding.ASCII.GetBytes(sessionInfo.secret.Replace("-", ""));
            // The static serverId must be set before this runs. With dashes removed the secret
            // must give 16, 24 or 32 bytes, e.g. 36 characters with 4 dashes give 32.
            byte[] iv = System.Text.Encoding.ASCII.GetBytes(SessionInfo.serverId);
            byte[] iv2 = new byte[16];
            Array.Copy(iv, iv2, iv.Length);
            // The id fills both halves of the 16-byte IV. An id longer than 8 bytes does not fit
            // at offset 8, and Array.Copy throws.
            Array.Copy(iv, 0, iv2, 8, iv.Length); //And then again there!
            byte[] replyBuffer = AESCrypto.AES_Decrypt(messageBase.message.Header.proof, key, iv2);
            if (replyBuffer.Length == 0)
            {
                return false;
            }
            // Only the first 4 decrypted bytes are compared, read in machine byte order.
            uint remoteSecret = System.BitConverter.ToUInt32(replyBuffer, 0);
            if (remoteSecret != messageBase.message.Header.sequence)
            {
                Console.WriteLine("Failed to prove identity! Expected " + remoteSecret + " to be " + messageBase.message.Header.sequence);
                return false;
            }

            return true;
        }

        public override void ProccessBaseCommand(ReceivedMessage messageBase)
        {
        }

    }
}
